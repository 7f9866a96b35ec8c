/*
 * Encrypts and decrypts data with RC2, using one static key and IV shared by every instance, and
 * converts results between byte arrays, strings and a comma-separated hex text form. The string
 * overloads map one character to one byte, so their text may only use characters up to U+00FF.
 * EncryptDataForCom and WriteEncryptDataToHKCU produce the hex form, which IsValidKey and
 * DecryptDataForCom parse back, decrypt, and then compare or return. IsAuthenticationNeed
 * separately reads a local-machine registry flag that defaults to true.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DPTool
{
	/// <summary>
	/// Pens validtyの計算に必要な暗号化/復号化をしたり、Registraykeyを利用しcheckしたりするクラス
	/// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [GuidAttribute("A7D0E42C-FEE3-41ef-9AE4-6B12DB651DB5")]
    public class SymmetricEncrypt:ISymmetricEncrypt
	{
		#region privateフィールド

		/// <summary>
		/// 暗号化/復号化に利用する共通鍵
		/// </summary>
		private static byte[] mDesKey = new byte[]
										{
											0, 0, 0, 0, 
											0, 0, 0
										};
		/// <summary>
		/// 暗号化/復号化に利用するIV(Init vectors)
		/// </summary>
		private static byte[] mDesIV = new byte[]
									   { 	
										 0, 0, 0, 0,
										 0, 0, 0, 0
									   };
        #endregion
        #region publicプロパティ
        /// <summary>
		/// libusbinterfaceｌから利用するときに、区切る文字を取得（Delimiter）
		/// </summary>
		public string DelimiterStr
		{
			// Both producing and parsing the hex form use this delimiter; Convert.ToChar on it
			// requires exactly one character.
			get{return ",";}

		}
        #endregion
        #region publicクラス

        /// <summary>
		/// インスタンスを初期化
		/// </summary>
		public SymmetricEncrypt()
		{
		}
		/// <summary>
		/// libusbinterfaceｌから利用する暗号化Methodで暗号化する
		/// </summary>
		/// <param name="source">暗号化で変換される文字列</param>
		/// <returns>暗号化ｄした文字列（デリミタ形式）</returns>
		public string EncryptDataForCom(string source)
		{
			string delimiterStr = "";

			byte[] destDes = null;
			string comparedContentStr = "";
			// Throws OverflowException when source has a character above U+00FF.
			EncryptData(source,ref destDes);
			for(int i = 0; i < destDes.Length; i ++)
			{							
				if(i != 0)
					delimiterStr += DelimiterStr;
							
				// "X" writes hex without zero padding, so bytes 0x0A, 0xFF, 0x3C become "A,FF,3C";
				// the delimiter keeps the parsing unambiguous.
				comparedContentStr = destDes[i].ToString("X");
				delimiterStr += comparedContentStr;
			}
			return delimiterStr;
		}
		/// <summary>
		/// HKEY_CURRENT_USERのTest Keyに暗号化した値を書き込む
		/// </summary>
        /// <param name="sr">暗号化で変換されるStringをこ</param>
		public void WriteEncryptDataToHKCU(string sr,string keyname,string valuename)
		{
			string source = sr;
			byte[] dest=null;
			EncryptData(source, ref dest);

			//Test Key（HKCU）に書き込む
			RegistryKey macCheckUserKey = Registry.CurrentUser;
			// CreateSubKey opens the subkey under HKEY_CURRENT_USER, or creates it when it does
			// not exist.
			RegistryKey rk269User = macCheckUserKey.CreateSubKey(keyname);
			string regValue = "";
			string compare = "";
			for(int i = 0; i < dest.Length; i ++)
			{							
				if(i != 0)
					regValue += DelimiterStr;
							
				compare = dest[i].ToString("X");
				regValue += compare;
			}
			// The value is stored in the same hex form as EncryptDataForCom, so IsValidKey(string,
			// string) can check it.
			rk269User.SetValue(valuename,regValue);
		}

		/// <summary>
		/// 暗号化した値を複合化し、キーと一致するかどうか比較する
		/// </summary>
		/// <param name="regKey">暗号化したバイト配列</param>
		private bool IsValidKey(string pensKey, byte[] regKey)
		{
			
			string source = null;
			// Decrypts and turns each byte into the character with the same code.
			DecryptData(regKey,ref source);
			//Test Keyと一致かどうか見る
			int rs = source.CompareTo(pensKey);
			// String.CompareTo compares using the current culture; only a result of 0 counts as a
			// match, and a null pensKey never matches.
			if( 0 != rs)
			{
				//インストールキーが一致していない場合
				return false;
			}
			return true;
		}

		/// <summary>
		/// 暗号化した値（デリミタ形式）を複合化し、キーと一致するかどうか比較する
		/// </summary>
		/// <param name="regKey">暗号化した文字列（デリミタ形式）</param>
		public bool IsValidKey( string pensKey, string regKey)
		{
			
			// Turns "A,FF,3C" back into bytes 0x0A, 0xFF, 0x3C; each part must be hex from 0 to FF
			// or Convert.ToByte throws.
			string[] strStrings = regKey.Split(Convert.ToChar(DelimiterStr));
			byte[] dest = new byte[strStrings.Length];
			for(int i = 0 ; i< strStrings.Length; i++)
			{
				dest[i] = Convert.ToByte(strStrings[i],16);
			}
			return IsValidKey(pensKey, dest);
		}
		
		/// <summary>
		/// 共通鍵で暗号化する
		/// </summary>
		/// <param name="source">暗号化で変換されるデータがされるバイト配列</param>
		/// <param name="dest">暗号化した版のバイト配列</param>
		public void
			EncryptData(byte[] source, ref byte[] dest)
		{
			MemoryStream ToEncrypt = new MemoryStream();
			ToEncrypt.Write(source,0,source.GetLength(0));
			ToEncrypt.Close();
			MemoryStream Encrypted=new MemoryStream();
			// Uses the RC2 defaults of CBC mode and PKCS7 padding, so the output is a whole number
			// of 8-byte blocks: 5 input bytes give 8, and 8 give 16.
			RC2CryptoServiceProvider desEncrypt = new RC2CryptoServiceProvider();
			CryptoStream DesStream=new CryptoStream(Encrypted,
				desEncrypt.CreateEncryptor(mDesKey,mDesIV),
				CryptoStreamMode.Write);
			DesStream.Write(source, 0, source.Length);
			// Closing the CryptoStream writes the final padded block, so it must happen before
			// ToArray, which still works on a closed MemoryStream.
			DesStream.Close();
			Encrypted.Close();
			dest = Encrypted.ToArray();
		}

		/// <summary>
		/// 共通鍵で暗号化する
		/// </summary>
		/// <param name="source">暗号化で変換される文字列</param>
		/// <param name="dest">文字列に改めて暗号化された値を変換する</param>
		public void
			EncryptData(string source, ref string dest)
		{
			// 文字を数値に変換する 
			byte[] src =new byte[source.Length];
			// Convert.ToByte(char) throws OverflowException for characters above 255.
			for (int i=0; i<src.Length; i++)
				src[i] = Convert.ToByte(source[i]);

			// データを暗号化が実行される 
			byte [] destDes = null;
			EncryptData(src, ref destDes);

			// 数値を文字列に戻る 
			char [] c = new char[destDes.Length];
			// Each byte becomes the character with the same code, including control characters, so
			// DecryptData(string, ref string) restores the exact bytes.
			for (int i=0; i< c.Length; i++)
				c[i] = (char)destDes[i];
			dest = new string(c);
		}

		/// <summary>
		/// 共通鍵で暗号化する
		/// </summary>
		/// <param name="source">暗号化で変換される文字列</param>
		/// <param name="dest">暗号化したバイト配列</param>
		public void
			EncryptData(string source, ref byte[] dest)
		{
			// 文字を数値に変換する 
			byte[] src =new byte[source.Length];
			for (int i=0; i<src.Length; i++)
				src[i] = Convert.ToByte(source[i]);

			// データを暗号化が実行される 
			EncryptData(src, ref dest);
		}
		/// <summary>
		/// 共通鍵で複合化する
		/// </summary>
		/// <param name="source">複合化で変換するされるバイト配列</param>
		/// <param name="dest">複合化すれた版のバイト配列</param>
		public void
			DecryptData(byte[] source, ref byte[] dest)
		{
		
			// Must use the same static key and IV as EncryptData, or the result will not match the
			// original.
			RC2CryptoServiceProvider desEncrypt = new RC2CryptoServiceProvider();
			MemoryStream ToEncrypt = new MemoryStream();
			ToEncrypt.Write(source,0,source.GetLength(0));
			ToEncrypt.Close();

			MemoryStream Encrypted=new MemoryStream();
			// Write the encrypted data to the stream.
			CryptoStream DesStream=new CryptoStream(Encrypted,
				desEncrypt.CreateDecryptor(mDesKey,mDesIV),
				CryptoStreamMode.Write);
			DesStream.Write(source, 0, source.GetLength(0));
			// Closing strips the padding; input that was not produced by EncryptData can make this
			// throw a CryptographicException.
			DesStream.Close();
			Encrypted.Close();
			dest = Encrypted.ToArray();
		}
		/// <summary>
		/// 共通鍵で複合化する
		/// </summary>
		/// <param name="source">複合化で変換される文字列</param>
		/// <param name="dest">文字列に改めて複合化された値を変換する</param>
		public void
			DecryptData(string source, ref string dest)
		{
			// 文字を数値に変換する 
			byte [] src =new byte[source.Length];
			for (int i=0; i<src.Length; i++)
				src[i] = Convert.ToByte(source[i]);

			// データを複合化が実行される 
			byte [] destDes = null;
			DecryptData(src, ref destDes);

			// 数値を文字列に戻る 
			char [] c = new char[destDes.Length];
			for (int i=0; i< c.Length; i++)
				c[i] = (char)destDes[i];
			dest = new string(c);
		}
		/// <summary>
		/// 共通鍵で複合化する
		/// </summary>
		/// <param name="source">複合化で変換するされるバイト配列</param>
		/// <param name="dest">文字列に改めて複合化された値を変換する</param>
		public void
			DecryptData(byte[] source, ref string dest)
		{
			byte [] destDes = null;
			DecryptData(source, ref destDes);

			// 数値を文字列に戻る 
			char [] c = new char[destDes.Length];
			for (int i=0; i< c.Length; i++)
				c[i] = (char)destDes[i];
			dest = new string(c);
		}
		/// <summary>
		/// libusbinterfaceｌから利用する暗号化Methodを複号化する
		/// </summary>
		/// <param name="source">icrxで変換した一つの文字列</param>
		/// <returns>複合化した文字列</returns>
		public string DecryptDataForCom(string source)
		{
			// Reverses EncryptDataForCom: parses the hex parts, decrypts them and maps each byte
			// to a character.
			string comparedContentStr = null;
			string[] strStrings = source.Split(Convert.ToChar(DelimiterStr));
			byte[] dest = new byte[strStrings.Length];
			for(int i = 0 ; i< strStrings.Length; i++)
			{
				dest[i] = Convert.ToByte(strStrings[i],16);
			}
			DecryptData(dest,ref comparedContentStr);
			return comparedContentStr;
		}
        #endregion

		/// <summary>
		/// ドットが作成する回数を制限するかどうかよう暗号化される認証回数を取得する
		/// </summary>
		/// <returns>認証デデータ（trueで暗号化する、falseで暗号化しないで使用)</returns>
        public bool IsAuthenticationNeed()
        {
            // Stays true when the key or value is missing or unreadable; otherwise the value is
            // read the same way as in PadLicense.IsLicenseCheckNeed.
            bool result = true;
            try
            {
                RegistryKey macCheckUserKey = Registry.LocalMachine;
                string keyName = @"SOFTWARE\Norverix\DP-201(R4.1)";
                string valueName = @"PCK";
                RegistryKey rk269User = macCheckUserKey.OpenSubKey(keyName);
                object oRegist = null;
                oRegist = rk269User.GetValue(valueName);
                if (oRegist != null)
                {
                    result =  Convert.ToBoolean(oRegist);
                }
                else
                {
                    result =  true;
                }
            }
            catch
            {

            }
            return result;
        }


	}
}
