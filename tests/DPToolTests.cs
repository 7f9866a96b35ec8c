/*
 * Covers SymmetricEncrypt's byte, string and comma-hex round trips, its registry write and the
 * default of the two checks, then PadLicense's lookup of pad files. PadLicenseTests registers a
 * new scratch folder as CommonPadFolder for each test and fills it with one single-page pad and
 * two range pads; Dispose removes the key and the folder.
 */
using System;
using System.IO;
using DPTool;
using Microsoft.Win32;
using Xunit;

public class SymmetricEncryptTests
{
	[Fact]
	public void EncryptsAndDecryptsBytesStringsAndTheCommaHexForm()
	{
		SymmetricEncrypt sym = new SymmetricEncrypt();
		byte[] secret = { 1, 2, 3, 250 }, encrypted = null, decrypted = null;
		sym.EncryptData(secret, ref encrypted);
		Assert.NotEqual(secret, encrypted);
		sym.DecryptData(encrypted, ref decrypted);
		Assert.Equal(secret, decrypted);

		string cipher = null, plain = null;
		sym.EncryptData("pen-key", ref cipher);
		sym.DecryptData(cipher, ref plain);
		Assert.Equal("pen-key", plain);

		string com = sym.EncryptDataForCom("pen-key");
		// The COM form is uppercase hex bytes of one or two digits joined by commas, with at least
		// two of them.
		Assert.Matches("^[0-9A-F]{1,2}(,[0-9A-F]{1,2})+$", com);
		Assert.Equal("pen-key", sym.DecryptDataForCom(com));
		Assert.True(sym.IsValidKey("pen-key", com));
		Assert.False(sym.IsValidKey("other", com));
	}

	[Fact]
	public void WritesTheEncryptedFormToTheUserRegistry()
	{
		const string key = @"Software\NoteSuiteTests";
		SymmetricEncrypt sym = new SymmetricEncrypt();
		sym.WriteEncryptDataToHKCU("secret", key, "Password");
		string stored = (string)Registry.CurrentUser.OpenSubKey(key).GetValue("Password");
		Make.DeleteKey(Registry.CurrentUser, key);
		Assert.Equal(sym.EncryptDataForCom("secret"), stored);
		Assert.True(sym.IsValidKey("secret", stored));
	}

	[Fact]
	public void ChecksStayOnWhenTheRegistrySaysNothing()
	{
		// With the key gone neither class finds a setting, and both checks are expected to report
		// themselves as needed.
		Make.DeleteKey(Registry.LocalMachine, @"SOFTWARE\Norverix\DP-201(R4.1)");
		Assert.True(new SymmetricEncrypt().IsAuthenticationNeed());
		Assert.True(new PadLicense().IsLicenseCheckNeed());
	}
}

public class PadLicenseTests : IDisposable
{
	readonly string pads = Make.Folder();

	public PadLicenseTests()
	{
		Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Anoto\4.1").SetValue("CommonPadFolder", pads);
		File.WriteAllText(Path.Combine(pads, "11.22.33.44.pad"), "<pad expiryDate=\"2030-06-30\"/>");
		File.WriteAllText(Path.Combine(pads, "11.22.34.10-20.pad"), "<pad expiryDate=\"2000-01-31\"/>");
		File.WriteAllText(Path.Combine(pads, "11.22.35.0-36.5.pad"), "<pad expiryDate=\"2030-01-31\"/>");
	}

	public void Dispose()
	{
		Make.DeleteKey(Registry.LocalMachine, @"SOFTWARE\Anoto");
		Directory.Delete(pads, true);
	}

	[Fact]
	public void FindsThePadFileForAPageBySingleAndRangeNames()
	{
		PadLicense lic = new PadLicense();
		Assert.Equal(Path.Combine(pads, "11.22.33.44.pad"), lic.GetLicenseFileName("11.22.33.44"));
		// Page 34.15 falls in the range 10-20 of the same book, and 36.2 falls in the range from
		// 35.0 to 36.5, which spans two books; 34.21 and a different first number find nothing and
		// give an empty string.
		Assert.Equal(Path.Combine(pads, "11.22.34.10-20.pad"), lic.GetLicenseFileName("11.22.34.15"));
		Assert.Equal(Path.Combine(pads, "11.22.35.0-36.5.pad"), lic.GetLicenseFileName("11.22.36.2"));
		Assert.Equal("", lic.GetLicenseFileName("11.22.34.21"));
		Assert.Equal("", lic.GetLicenseFileName("12.22.33.44"));
	}

	[Fact]
	public void ExpiryDateDecidesAndNoPadIsValid()
	{
		PadLicense lic = new PadLicense();
		// The day before the pad's expiry day counts as valid, and the day after it does not.
		Assert.True(lic.IsValidLicenseFromLocalDay("11.22.33.44", 2030, 6, 29));
		Assert.False(lic.IsValidLicenseFromLocalDay("11.22.33.44", 2030, 7, 1));
		// An expired pad makes the page invalid, while a page with no pad file counts as valid.
		Assert.False(lic.IsValidLicense("11.22.34.12"));
		Assert.True(lic.IsValidLicense("11.22.33.45"));
	}
}
