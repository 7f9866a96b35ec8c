using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

/// <summary>Pen files in PGCDecoder's layout, settings and watcher processes for the PGCWatcher tests.</summary>
static class Pgc
{
	public const string Settings = @"Software\Norverix\DP-201(R4.1)";
	public const string Watcher = Settings + @"\PGCWatcher";

	public static void Write(string path, string manufacturerData, params string[] addresses)
	{
		using (BinaryWriter w = new BinaryWriter(File.Create(path), Encoding.UTF8))
		{
			w.Write(Encoding.ASCII.GetBytes("PGC1"));
			w.Write(manufacturerData);
			w.Write(addresses.Length);
			foreach (string a in addresses)
			{
				w.Write(a);
				w.Write(3);
				w.Write(new byte[] { 1, 2, (byte)a.Length });
			}
		}
	}

	public static string[] Addresses(string path)
	{
		using (BinaryReader r = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
		{
			r.ReadBytes(4);
			r.ReadString();
			string[] addresses = new string[r.ReadInt32()];
			for (int i = 0; i < addresses.Length; i++)
			{
				addresses[i] = r.ReadString();
				r.ReadBytes(r.ReadInt32());
			}
			return addresses;
		}
	}

	/// <summary>Registers a pen's manufacturer data as the installer does: encrypted Key1 and Key2.</summary>
	public static void AuthorisePen(string key1, string key2)
	{
		DPTool.SymmetricEncrypt sym = new DPTool.SymmetricEncrypt();
		sym.WriteEncryptDataToHKCU(key1, Settings, "Key1");
		sym.WriteEncryptDataToHKCU(key2, Settings, "Key2");
	}

	public static void Set(string key, string name, object value)
	{
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key)) k.SetValue(name, value);
	}

	public static void Clean()
	{
		Make.DeleteKey(Registry.CurrentUser, @"Software\Norverix");
		Make.DeleteKey(Registry.LocalMachine, @"Software\Norverix");
		Make.DeleteKey(Registry.LocalMachine, @"SOFTWARE\Anoto");
	}

	public static object Get(object o, string field)
	{
		return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	public static object Call(object o, string method, params object[] args)
	{
		return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
	}

	/// <summary>
	/// Starts PGCWatcher (its launcher, which runs PGCWatcher.exe in Mono) with its own home folder, so its registry (Mono keeps
	/// HKCU in ~/.mono/registry) holds only the values given, as values.xml files the README's way;
	/// its logs and temporary files (TMPDIR) go there too, the debug log begun anew.
	/// </summary>
	public static Process Start(string home, string args, params string[] keyValues)
	{
		File.Delete(DebugLog(home));
		for (int i = 0; i < keyValues.Length; i += 2)
		{
			string dir = Path.Combine(home, ".mono/registry/CurrentUser/" + keyValues[i].Replace('\\', '/').ToLowerInvariant());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "values.xml"), "<values>" + keyValues[i + 1] + "</values>");
		}
		string bin = Path.GetDirectoryName(typeof(PGCWatcher.Common).Assembly.Location);
		ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(bin, "PGCWatcher"), args);
		psi.UseShellExecute = false;
		psi.EnvironmentVariables["HOME"] = home;
		psi.EnvironmentVariables["TMPDIR"] = home;
		psi.EnvironmentVariables["MONO_IOMAP"] = "all";
		psi.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "1";
		return Process.Start(psi);
	}

	/// <summary>Waits until a watcher started with LogMode 1 logs, in its TMPDIR, that it watches the folder.</summary>
	public static bool Watching(string home)
	{
		string log = DebugLog(home);
		return WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("PGCBox OFF."), 20);
	}

	static string DebugLog(string home) { return Path.Combine(home, "PGCWatcherDebug.log"); }

	public static string Int(string name, int value) { return "<value name=\"" + name + "\" type=\"int\">" + value + "</value>"; }
	public static string Str(string name, string value) { return "<value name=\"" + name + "\" type=\"string\">" + value + "</value>"; }

	public static bool WaitFor(Func<bool> condition, int seconds)
	{
		for (int i = 0; i < seconds * 10; i++)
		{
			if (condition()) return true;
			Thread.Sleep(100);
		}
		return condition();
	}
}
