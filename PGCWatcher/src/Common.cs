/*
 * Reads PGCWatcher settings from the registry, checking the per-user hive before the machine-wide
 * one, and provides logging and file handling shared by the watcher. The constructor reads the log
 * switches, two registry strings and the watched folder once and caches them in fields, while the
 * properties read the registry again on each access. DebugOutput and NotifyLogOutput append to
 * files in the temporary folder only when their cached switch is on. The logging and file methods
 * catch their own exceptions, so failures are logged or traced instead of raised. DeletePGC and
 * LeavePGC dispose of processed files, the second by moving them into a subfolder of the watched
 * folder.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace PGCWatcher
{
	/// <summary>
	/// PGCWatcher用共通クラス
	/// </summary>
	[Guid("BC20454E-CFD6-48b0-8288-DD0BD9B41A64"), ClassInterface(ClassInterfaceType.None)]
	public class Common
	{		
		/// <summary>
		/// Root registry path: the PGCWatcher and DockingDirector keys below are built from it, and
		/// the constructor reads Key1 and Key2 directly from it.
		/// </summary>
		private static string r41SubKey = "Software\\Norverix\\DP-201(R4.1)";
		// PGCWatcher
		private string subKey = r41SubKey + "\\PGCWatcher";
		// DockingDirector
		private string ddSubKey = r41SubKey + "\\DockingDirector";

		// デバッグログファイル
		private static string debugLogFileDirPath = System.IO.Path.GetTempPath()  + System.IO.Path.DirectorySeparatorChar;
		private string debugLogFilePath = debugLogFileDirPath + "\\PGCWatcherDebug.log";
		/// <summary>
		/// Set by the constructor from LogMode; while it is false, DebugOutput writes nothing.
		/// </summary>
		private bool debugLogMode = false;

		// 通知ログファイル
		private static string notifyLogFileDirPath = System.IO.Path.GetTempPath()  + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// NotifyLogOutput appends to the _1 file and renames it to _0 once it passes 20000 bytes,
		/// so at most two notify log files exist.
		/// </summary>
		private string notifyLogFile0Path = notifyLogFileDirPath + "\\PGCWatcher_0.log";
		private string notifyLogFile1Path = notifyLogFileDirPath + "\\PGCWatcher_1.log";
		private bool notifyLogMode = false;

		// 監視対象のフォルダ
		private string watchDir = "";
		// PGCファイルを退避させるフォルダ
		private string pgcLeaveDirPath = "";
		/// <summary>
		/// Subfolder of the watched folder that LeavePGC moves files into.
		/// </summary>
		private string pgcLeaveDirName = "未処理PGC";

		// 一時ディレクトリ
		private string pgcTempDirPath = System.IO.Path.GetTempPath();

		/// <summary>
		/// Read once in the constructor from the root key values Key1 and Key2, and empty when they
		/// are absent.
		/// </summary>
		private string manufacturerData1;
		private string manufacturerData2;

		/// <summary> Registryのパス </summary>
		public string SubKey { get { return subKey; } }
		/// <summary> 監視フォルダ </summary>
		public string WatchDir { get { return watchDir; } }
		/// <summary> pgc格納場所 </summary>
		public string PgcTempDirPath { get { return pgcTempDirPath; } }
		/// <summary>登録データ1</summary>
		public string ManufacturerData1 { get { return manufacturerData1; } }
		/// <summary>登録データ2</summary>
		public string ManufacturerData2 { get { return manufacturerData2; } }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Common()
		{
			// Any exception during set-up is caught and only traced, so fields not yet assigned
			// keep their initial values (empty watched folder, notify log off) and construction
			// still succeeds.
			try
			{
				DebugOutput("Checking regkey ....  ");
				DebugOutput("RegiKey exsist.");

				// Debug用ログファイルをオープンする
				DebugOutput("Checking debug log mode ....  ");
				// GetRegValue returns the stored object, so a LogMode value that is not a DWORD
				// makes this cast throw and ends set-up in the catch below.
				if ((int)this.GetRegValue(subKey, "LogMode", 0) == 1)
				{
					debugLogMode = true;
					if (!System.IO.Directory.Exists(debugLogFileDirPath))
					{
						System.IO.Directory.CreateDirectory(debugLogFileDirPath);
						DebugOutput("DebugLog directory was created.");
					}
					DebugOutput("========================================");
					DebugOutput("PGCWatcher start!");
					DebugOutput(System.DateTime.Now.ToString());
				}
				else
				{
					debugLogMode = false;
				}

				// Notify用ログファイルをオープンする
				DebugOutput("Checking notify log mode ....  ");
				// The notify log defaults to on: it is off only when DataLog under the
				// DockingDirector key exists and is not 1.
				if ((int)this.GetRegValue(ddSubKey, "DataLog", 1) == 1)
				{
					notifyLogMode = true;
					if (!System.IO.Directory.Exists(notifyLogFileDirPath))
					{
						System.IO.Directory.CreateDirectory(notifyLogFileDirPath);
						DebugOutput("NotifyLog directory was created.");
					}
					DebugOutput("ON.");
				}
				else
				{
					notifyLogMode = false;
					DebugOutput("OFF.");
				}

				// Manufacturer Data
				manufacturerData1 = (string)GetRegValue(r41SubKey, "Key1", "");
				manufacturerData2 = (string)GetRegValue(r41SubKey, "Key2", "");
				
				DebugOutput("Checking Watching dir .... ");
				// 監視ディレクトリを取得する
				watchDir = (string)this.GetRegValue(subKey, "WatchingDir", "");
				// A trailing backslash is ensured so file names can be appended directly; for
				// example C:\Watch becomes C:\Watch\ and the leave folder becomes
				// C:\Watch\未処理PGC\.
				if (watchDir.Length > 0)
				{
					if (!watchDir.EndsWith("\\"))
						watchDir = watchDir + "\\";
					DebugOutput(watchDir);
					pgcLeaveDirPath = watchDir + pgcLeaveDirName + System.IO.Path.DirectorySeparatorChar;
				}
				else
				{
					DebugOutput("Regikey WatchingDir is not set.");
					// With no watched folder the leave path stays empty, so LeavePGC cannot create
					// its folder and logs an error instead of moving the file.
					pgcLeaveDirPath = "";
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("ERROR:NotifyLogOutput:" + e.Message + e.Source + e.StackTrace);
			}
		}

		/// <summary>
		/// 通知専用ログ出力
		/// </summary>
		/// <param name="logStr">出力する文字列</param>
		public void NotifyLogOutput(string logStr)
		{
			try
			{
				if (notifyLogMode == true)
				{
					// The file is opened for append and closed after each line, so no handle is
					// held between calls.
					System.IO.StreamWriter stw = new System.IO.StreamWriter(notifyLogFile1Path,true,Encoding.GetEncoding("utf-8"));
					//書き込む
					stw.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" "+logStr);
					//閉じる
					stw.Close();
					// 新ファイルのサイズを取得し必要ならばログファイルを入れ替える
					FileInfo fi = new FileInfo(notifyLogFile1Path);
					DebugOutput("LogFileSize="+fi.Length);
					// Rotation discards the older _0 file and gives the full _1 file its name; the
					// next call starts a new _1 file.
					if (fi.Length > 20000)
					{
						System.IO.File.Delete(notifyLogFile0Path);
						System.IO.File.Move(notifyLogFile1Path,notifyLogFile0Path);
						DebugOutput("LogFile was moved.");
					}
				}
			}
			catch (Exception e)
			{
				DebugOutput("ERROR:NotifyLogOutput:" + e.Message + e.Source + e.StackTrace);
			}
		}

		/// <summary>
		/// デバッグログ出力
		/// </summary>
		/// <param name="logStr">出力する文字列</param>
		public void DebugOutput(string logStr)
		{
			try
			{
				if (debugLogMode == true)
				{
					System.IO.StreamWriter stw = new System.IO.StreamWriter(debugLogFilePath,true,Encoding.GetEncoding("utf-8"));
					//書き込む
					stw.WriteLine(logStr);
					//閉じる
					stw.Close();
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("ERROR:NotifyLogOutput:" + e.Message + e.Source + e.StackTrace);
			}
		}

		/// <summary>
		/// PGC監視ソフトの稼動状態を検査するプロパティ
		/// </summary>
		public bool PGCWatcherEnable
		{
			get
			{				
				// A missing Enable value counts as disabled, while LocalProcess below defaults to
				// enabled.
				if ((int)this.GetRegValue(subKey, "Enable", 0) == 1)
					return true;
				return false;
			}
		}

		/// <summary>
		/// LocalProcessの稼動状態を検査するプロパティ
		/// </summary>
		public bool LocalProcess
		{
			get
			{				
				if ((int)this.GetRegValue(subKey, "LocalProcess", 1) == 1)
					return true;
				return false;
			}
		}

		/// <summary>
		/// HttpPostの稼動状態を検査するプロパティ
		/// </summary>
		public bool HttpPost
		{
			get
			{				
				if ((int)this.GetRegValue(subKey, "HttpPost", 0) == 1)
					return true;
				return false;
			}
		}

		/// <summary>
		/// PostUrlを取得するプロパティ
		/// </summary>
		public string PostUrl
		{
			get
			{
				return (string)GetRegValue(subKey, "PostUrl", "");
			}
		}

		/// <summary>
		/// PGCBoxの稼動状態を検査するプロパティ
		/// </summary>
		public bool PGCBoxEnable
		{
			get
			{
				if ((int)this.GetRegValue(subKey+"\\PGCBox", "Enable", 0) == 1)
					return true;
				return false;
			}
		}

		/// <summary>
		/// PGCWatcher.exeが処理したPGCファイルを削除しない
		/// のフラグの稼動状態を検査するプロパティ
		/// </summary>
		public bool DelPgc
		{
			get
			{				
				// Inverted flag: deletion is allowed unless NoDeletePgc is 1, so the default is to
				// delete.
				if ((int)this.GetRegValue(subKey, "NoDeletePgc", 0) == 1)
					return false;
				return true;
			}
		}

		/// <summary>
		/// PGCWatcherダイアログ表示保持が指定されているか検査するプロパティ
		/// </summary>
		public bool KeepDlgDisplay
		{
			get
			{
				if ((int)this.GetRegValue(subKey, "KeepDlgDisplay", 0) == 1)
					return true;
				return false;
			}
		}

		/// <summary>
		///  PGCファイルを削除するメソッド
		/// </summary>
		/// <param name="path"></param>
		public void DeletePGC(string path)
		{
			try
			{
				if (DelPgc)
				{
					File.Delete(path); // ファイルを削除する
				}
			}
			catch (System.IO.IOException ioe)
			{
				DebugOutput("ERROR:DeletePGC:IOException" + ioe.Message + ioe.Source + ioe.StackTrace);
			}
			catch(Exception e)
			{
				DebugOutput("ERROR:DeletePGC:Exception" + e.Message + e.Source + e.StackTrace);
			}		
		}

		/// <summary>
		///  PGCファイルを退避させるメソッド
		/// </summary>
		/// <param name="path"></param>
		public void LeavePGC(string path)
		{
			try
			{
				if (!System.IO.Directory.Exists(pgcLeaveDirPath))
				{
					System.IO.Directory.CreateDirectory(pgcLeaveDirPath);
				}
				// If a file of the same name already waits in the leave folder, the tick count is
				// prefixed to keep both; for example a second a.pgc is moved as <ticks>a.pgc.
				if (System.IO.File.Exists(pgcLeaveDirPath + System.IO.Path.GetFileName(path)))
				{
					System.IO.File.Move(path,pgcLeaveDirPath + System.DateTime.Now.Ticks.ToString() + System.IO.Path.GetFileName(path));
				}
				else
				{
					System.IO.File.Move(path,pgcLeaveDirPath + System.IO.Path.GetFileName(path));
				}
			}
			catch(Exception e)
			{
				DebugOutput("ERROR:LeavePGC:" + e.Message + e.Source + e.StackTrace);
			}
		}
		
		/// <summary>
		///  レジストリのキーを取得するメソッド。
		///  HKEY_CURRENT_USERとHKEY_LOCAL_MACHINEをチェックをした上で戻す。
		/// </summary>
		/// <param name="keyPath"></param>
		/// <param name="keyName"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
		public object GetRegValue(string keyPath, string keyName, object defValue)
		{
			// Local Machine
			Microsoft.Win32.RegistryKey lm_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
			// Current User
			Microsoft.Win32.RegistryKey cu_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
		
			// The per-user hive wins only when it holds this value itself; a key without the value
			// falls through to the machine-wide key, and if neither has it, defValue is returned.
			if ((cu_key != null) && (cu_key.GetValue(keyName) != null))
			{ // Current User
				return cu_key.GetValue(keyName, defValue);
			}
			else if ((lm_key != null) && (lm_key.GetValue(keyName) != null))
			{ // Local Machine
				return lm_key.GetValue(keyName, defValue);
			}
			else
			{
				return defValue;
			}
		}

		/// <summary>
		/// スレッドを待つメソッド
		/// </summary>
		/// <param name="sec"></param>
		public void WaitSec(int sec)
		{
			// Converts seconds to milliseconds, so WaitSec(2) blocks the calling thread for 2000
			// ms.
			System.Threading.Thread.Sleep(1000 * sec);
		}

		/// <summary>
		/// スレッドを待つメソッド
		/// </summary>
		/// <param name="msec"></param>
		public void WaitMsec(int msec)
		{
			System.Threading.Thread.Sleep(msec);
		}
	}
}
