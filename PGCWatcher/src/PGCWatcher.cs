/*
 * Runs one folder watcher per user and hands every .pgc file placed in a watched directory to a
 * progress dialog. Main checks running processes with the same name and uses WMI GetOwner to find
 * another instance owned by the current user. With "-q" it stops that instance and quits, with
 * "-f" it stops it and takes over, and with no argument it starts only if no such instance exists.
 * MainProcess handles .pgc files already present, then polls a flag set by FileSystemWatcher
 * events every 50 ms and rescans the folder. When enabled, a background thread repeatedly calls
 * PGCBox downloads.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using System.Diagnostics;
using System.Security.Principal;

using System.Management;

namespace PGCWatcher {
	[Guid("2169BA3A-A0AB-4a35-A5A4-F51E27A4998F"),
		ClassInterface(ClassInterfaceType.None)] 
	class PGCWatcher {
		private static Common         common;
		private static ProgressDialog prgDlg;
		[STAThread]
			private static void Main(string[] args) {
			try {
				string appName = Process.GetCurrentProcess().ProcessName;
				// All StartupDebugOutput calls go to an empty method, so they have no effect.
				StartupDebugOutput("DEBUG:appName="+appName);

				// プロセス名からすでに起動しているプロセスを調べる
				if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1 ) {

					// 自分自身のプロセスID
					int procId=Process.GetCurrentProcess().Id;

					// This branch runs when more than one process has this name, which may include
					// other users' sessions.
					StartupDebugOutput("Another PGCWatcher is running");
					StartupDebugOutput("This procId="+procId);
					StartupDebugOutput("Login User="+Environment.UserName);

					// ゲストユーザーでは利用できないようにする。
					if (Environment.UserName.Equals("Guest")) {
						// Only this branch checks for the Guest account; a Guest with no other
						// instance running is not stopped here.
						MessageBox.Show("PGCWatcherはゲストユーザーでは利用できません。", "PGCWatcher", MessageBoxButtons.OK,
										MessageBoxIcon.Information);
						return;
					}

					// 自分のプロセスが起動しているのであれば、そのプロセスを終了させる。
					Trace.WriteLine("Pickup All Processes.");

					// Holds the PID of another instance owned by the current user. If several
					// match, the last one seen wins; empty means none.
					string procIdOtherPgc="";

					// Queries all local processes through WMI because Process does not expose the
					// owning user.
					ManagementScope scope = new ManagementScope("\\\\.\\ROOT\\CIMV2");
					scope.Connect();
					ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Process");
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope,query);
					ManagementObjectCollection procList = searcher.Get();

					foreach (ManagementObject item in procList) {
						string pid   = item["ProcessId"].ToString();
						string name  = item["Name"].ToString();

						try {
							// StartsWith is used because the WMI Name includes the ".exe"
							// extension, while ProcessName does not.
							if (name.StartsWith(appName)) {
								
								object[] ownerArgs = new Object[2];
								// GetOwner fills its out arguments: index 0 receives the user
								// name.
								item.InvokeMethod("GetOwner",ownerArgs);							
								string userName=(string)ownerArgs[0];
								
								if (!pid.Equals(procId.ToString())) {

									if (userName.Equals(Environment.UserName)) {
										  procIdOtherPgc = pid;
									}
								}

								StartupDebugOutput("DEBUG:pid="+pid+ 
															" DEBUG:UserName="+userName);
							}
						} catch (Exception ex) {
							StartupDebugOutput("ERROR:"+ex.Message);
						}
					}
					StartupDebugOutput("DEBUG:OtherPgcPid="+procIdOtherPgc);

					Process [] procs = Process.GetProcessesByName(
						Process.GetCurrentProcess().ProcessName);
				
					// "-q" stops the current user's other instance and ends without starting. "-f"
					// stops it and then runs. Any other argument does nothing in this branch.
					if (args.Length > 0) {
						if (args[0].Equals("-q")){
							foreach (Process p in procs) {
								if (p.Id!=procId){
									if (p.Id.ToString().Equals(procIdOtherPgc)) {
										StartupDebugOutput("Kill process : "+p.Id);
										p.Kill();
									} 
								}
							}
						} else if(args[0].Equals("-f")) {
							foreach (Process p in procs) {
								Trace.WriteLine("p.id="+p.Id);
								if (p.Id!=procId){
									if (p.Id.ToString().Equals(procIdOtherPgc)) {
										StartupDebugOutput("Kill process : "+p.Id);
										p.Kill();
									} 
								}
							}
							MainProcess();
						}
					} else {
						StartupDebugOutput("No command.");
						// 自分のプロセスが起動していない場合は処理を実行する
						if (procIdOtherPgc.Length <= 0) {
							MainProcess();
						}
					}
				} else {
					StartupDebugOutput("DEBUG:No other PGCWatcher.");
					if (args.Length > 0) {
						// With no other instance, every argument except "-q" still starts
						// watching.
						if (!args[0].Equals("-q")){
							MainProcess();
						} 
					} else {
						MainProcess();
					}
				}
			} catch(Exception ex) {
				Trace.WriteLine(ex.Message+ex.StackTrace+ex.Source);
			}
			StartupDebugOutput("Quit.");
		}

		private static void StartupDebugOutput(string log)
		{
		}

		/// <summary>
		/// Set by watcher callbacks and cleared by the main loop, so a burst of events results in a
		/// single folder rescan.
		/// </summary>
		private static bool dirChanged = false;
		private static void MainProcess() {
			common = new Common();            
			// There is no message loop running, so after Application.Exit this method simply
			// returns and Main ends.
			if (!common.PGCWatcherEnable) {
				common.DebugOutput("PGCWatcher is not ENABLE.");
				// No process continuance .
				System.Windows.Forms.Application.Exit();
			} else {
				prgDlg = new ProgressDialog(common);

				// WatchDir が取れなかった時は処理を中止。
				if (common.WatchDir.Length > 0) {
					common.DebugOutput("Checking Watching dir .... ");
					if (Directory.Exists(common.WatchDir)) {
						common.DebugOutput("Exsist.");
						// Files already in the folder at startup are passed to common.LeavePGC and
						// are not processed.
						string []files=Directory.GetFiles(common.WatchDir);
						// 起動時に取得するファイルをリーブする。
						foreach(string file in files){
							if (file.EndsWith(".pgc")){
								common.LeavePGC(file);
							}
						}
		
						// Only Created and Renamed events are wired, so a file that is only
						// modified in place does not trigger a scan.
						FileSystemWatcher watcher = new FileSystemWatcher();
						watcher.Path = common.WatchDir;
						watcher.IncludeSubdirectories = false;
						watcher.Created  += new FileSystemEventHandler(OnCreated);
                        watcher.Renamed  += new RenamedEventHandler(OnRenamed);
						watcher.EnableRaisingEvents = true;
	
						if (common.PGCBoxEnable) { // PGC Box ON のとき
							common.DebugOutput("PGCBox ON.");
							Thread boxThread = new Thread(new ThreadStart(PGCBoxThread));
							boxThread.Name = "BoxThread";
							boxThread.IsBackground=true;
							boxThread.Start();
						}else{
							common.DebugOutput("PGCBox OFF.");
						}
		
						// This loop never returns. DoEvents keeps the dialog responsive on this
						// STA thread. The flag is cleared before the scan so events that arrive
						// during the scan cause another pass.
						while (true) {
							System.Windows.Forms.Application.DoEvents();
							common.WaitMsec(50);
							if(dirChanged){
								dirChanged=false;
								PickupFile();
							}
						}
					} else {
						common.DebugOutput("ERROR:Watching directory doesn't exist.");
						System.Windows.Forms.Application.Exit();
					}					
				} else {
					common.DebugOutput("ERROR:Watching directory wasn't defined.");
					System.Windows.Forms.Application.Exit();
				}
			}
		}
        
		private static void OnCreated(Object source, FileSystemEventArgs e){
				dirChanged=true;
		}
		private static void OnRenamed(Object source, RenamedEventArgs e){
				dirChanged=true;
		}
		
		/// <summary>
		/// Each pass rescans the whole folder and sends every .pgc file still present to
		/// StartProcess. File.Exists skips files removed after the listing, and a closed dialog is
		/// recreated first.
		/// </summary>
		private static void PickupFile(){
			string []files=Directory.GetFiles(common.WatchDir);
			foreach(string file in files){
				if (file.EndsWith(".pgc")&&File.Exists(file)){
                    if (prgDlg.IsDisposed) {
                        prgDlg = new ProgressDialog(common);
                    }
					prgDlg.StartProcess(Path.GetFileName(file), file);
					GC.Collect();
				}
			}
		}
        
		/// <summary>
		/// Runs on a background thread, so it does not keep the process alive. Interval is read in
		/// seconds on each pass. When it is 0, the thread only rechecks once a minute and never
		/// downloads.
		/// </summary>
		private static void PGCBoxThread() {
			common.DebugOutput("PGCBoxThread.");
			PGCBox pgcBox = new PGCBox(common);

			if (pgcBox.Active) {
				common.DebugOutput("PGCBoxThread:Active.");
			} else {
				common.DebugOutput("PGCBoxThread:NOT Active.");
			}
			while (true) {
				if (pgcBox.Interval == 0) {
					Thread.Sleep(60000);
				} 
				else {
					if (pgcBox.Active) {
						pgcBox.DownloadPGC();							
						Thread.Sleep(pgcBox.Interval*1000);
					} else {
						Thread.Sleep(pgcBox.Interval*1000);
					}
				}
			}
		}
	}
}
