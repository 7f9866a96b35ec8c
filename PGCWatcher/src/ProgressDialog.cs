/*
 * Runs a received PGC pen-data file through validation, splitting and delivery, and shows progress
 * and per-item results in a Windows Forms dialog. StartProcess filters on the file suffix and the
 * settings in common, then StartProcess2 validates the file and splits it into numbered category
 * files in a temp folder. StartProcess2 posts the "_0" file over HTTP and passes each remaining
 * file to ProcessLocalApplication, which notifies COM subscribers. Every outcome becomes a row
 * through ShowAndStoreNotifyLog. While a run is active, CloseBtn.Enabled is false and the Closing
 * handler refuses to close. Window bounds, column widths and the expanded or collapsed state are
 * saved under a current-user registry subkey.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using System.Drawing;
using System.Threading;
using JalvoLio;

namespace PGCWatcher
{
	/// <summary>
	/// With ClassInterfaceType.None, COM gets a fixed GUID for the class but no generated class
	/// interface.
	/// </summary>
	[GuidAttribute("E234AA5E-33A1-4ddc-A117-428FAEE18E5F"), ClassInterface(ClassInterfaceType.None)]
	public class ProgressDialog : System.Windows.Forms.Form
	{

		/// <summary>
		/// Shared settings, logging and file disposal (LeavePGC/DeletePGC) used by every step; it
		/// is set once in the constructor.
		/// </summary>
		private Common common;

		public System.Windows.Forms.ProgressBar ProgressBar;
		private System.Windows.Forms.Button StartBtn;
		private System.Windows.Forms.Button CloseBtn;
		private System.Windows.Forms.Button ResultBtn;
		private System.Windows.Forms.ListView ResultsView;
		private System.Windows.Forms.ColumnHeader DataColumn;
		private System.Windows.Forms.ColumnHeader MessageColumn;
		private System.Windows.Forms.Label CommentText;
		private System.Windows.Forms.Button CopyBtn;
		// 2004/06/30 dialog's height control
		private int minimumDlgHight = 0;
		/// <summary>
		/// Height of the expanded dialog. It is kept while collapsed so SetDetailMode and
		/// SaveDialogPosition can restore or save the full height.
		/// </summary>
		private int dlgHeightBuf = 0;

		[DllImport("user32.dll")]
		private static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();
		[DllImport("user32.dll")]
		private static extern bool AttachThreadInput(Int32 idAttach, Int32 idAttachTo, bool fAttach);

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent sets the English captions, so they are replaced afterwards. The
		/// results button caption follows the ShowDetails state saved in the registry.
		/// </summary>
		public ProgressDialog(Common c)
		{
			InitializeComponent();

			this.Text = "受信ファイル処理";
			CloseBtn.Text = "閉じる";
			CopyBtn.Text = "コピー";
			ResultsView.Columns[0].Text = "データ";
			ResultsView.Columns[1].Text = "メッセージ";

			common = c;

			if (this.ShowDetails) ResultBtn.Text = "<< 結果";
			else ResultBtn.Text = "結果 >>";
		}

		/// <summary>
		/// LoadDialogPosition runs last, so restored bounds and the expanded or collapsed mode are
		/// applied on top of the designer layout.
		/// </summary>
		private void ProgressDialog_Load(object sender, System.EventArgs e)
		{
			try
			{
				this.BackColor = Color.FromArgb(236, 214, 220);

				ProgressBar.Value = 0;

				// 2004/06/30 dialog's height control
				this.LoadDialogPosition();
			}
			catch(Exception ex)
			{
				common.DebugOutput("ERROR:ProgressDialog_Load:" + ex.Message + ex.StackTrace + ex.Source);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProgressDialog));
			this.ProgressBar = new System.Windows.Forms.ProgressBar();
			this.StartBtn = new System.Windows.Forms.Button();
			this.CloseBtn = new System.Windows.Forms.Button();
			this.ResultsView = new System.Windows.Forms.ListView();
			this.DataColumn = new System.Windows.Forms.ColumnHeader();
			this.MessageColumn = new System.Windows.Forms.ColumnHeader();
			this.CommentText = new System.Windows.Forms.Label();
			this.ResultBtn = new System.Windows.Forms.Button();
			this.CopyBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ProgressBar
			// 
			this.ProgressBar.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ProgressBar.Location = new System.Drawing.Point(16, 40);
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new System.Drawing.Size(528, 20);
			this.ProgressBar.TabIndex = 0;
			// 
			// StartBtn
			// 
			this.StartBtn.Enabled = false;
			this.StartBtn.Location = new System.Drawing.Point(16, 76);
			this.StartBtn.Name = "StartBtn";
			this.StartBtn.Size = new System.Drawing.Size(96, 22);
			this.StartBtn.TabIndex = 1;
			this.StartBtn.Text = "Start";
			this.StartBtn.Visible = false;
			// 
			// CloseBtn
			// 
			this.CloseBtn.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.CloseBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CloseBtn.Location = new System.Drawing.Point(368, 76);
			this.CloseBtn.Name = "CloseBtn";
			this.CloseBtn.Size = new System.Drawing.Size(80, 22);
			this.CloseBtn.TabIndex = 2;
			this.CloseBtn.Text = "Close";
			this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
			// 
			// ResultsView
			// 
			this.ResultsView.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ResultsView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.DataColumn,
																						   this.MessageColumn});
			this.ResultsView.FullRowSelect = true;
			this.ResultsView.Location = new System.Drawing.Point(16, 112);
			this.ResultsView.Name = "ResultsView";
			this.ResultsView.Size = new System.Drawing.Size(528, 180);
			this.ResultsView.TabIndex = 4;
			this.ResultsView.View = System.Windows.Forms.View.Details;
			// 
			// DataColumn
			// 
			this.DataColumn.Text = "Data";
			this.DataColumn.Width = 180;
			// 
			// MessageColumn
			// 
			this.MessageColumn.Text = "Message";
			this.MessageColumn.Width = 400;
			// 
			// CommentText
			// 
			this.CommentText.Location = new System.Drawing.Point(16, 16);
			this.CommentText.Name = "CommentText";
			this.CommentText.Size = new System.Drawing.Size(480, 16);
			this.CommentText.TabIndex = 5;
			// 
			// ResultBtn
			// 
			this.ResultBtn.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.ResultBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ResultBtn.Location = new System.Drawing.Point(464, 76);
			this.ResultBtn.Name = "ResultBtn";
			this.ResultBtn.Size = new System.Drawing.Size(80, 22);
			this.ResultBtn.TabIndex = 6;
			this.ResultBtn.Text = "<< Results";
			this.ResultBtn.Click += new System.EventHandler(this.ResultBtn_Click);
			// 
			// CopyBtn
			// 
			this.CopyBtn.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.CopyBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CopyBtn.Location = new System.Drawing.Point(456, 304);
			this.CopyBtn.Name = "CopyBtn";
			this.CopyBtn.Size = new System.Drawing.Size(88, 22);
			this.CopyBtn.TabIndex = 7;
			this.CopyBtn.Text = "Copy";
			this.CopyBtn.Click += new System.EventHandler(this.CopyBtn_Click);
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(560, 342);
			this.Controls.Add(this.CopyBtn);
			this.Controls.Add(this.ResultBtn);
			this.Controls.Add(this.CommentText);
			this.Controls.Add(this.ResultsView);
			this.Controls.Add(this.CloseBtn);
			this.Controls.Add(this.StartBtn);
			this.Controls.Add(this.ProgressBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.Text = "File Processing";
			this.Resize += new System.EventHandler(this.ProgressDialog_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProgressDialog_Closing);
			this.Load += new System.EventHandler(this.ProgressDialog_Load);
			this.Move += new System.EventHandler(this.ProgressDialog_Move);
			this.ResumeLayout(false);

		}

		// Start processing
		public void StartProcess(string name, string path)
		{
			// The finally clause re-enables CloseBtn on every path, including the skip paths and
			// exceptions, so the dialog can always be closed after a run.
			try
			{
				common.DebugOutput("==========");

				common.DebugOutput(DateTime.Now.ToString());
				common.DebugOutput("File name:" + name);
				common.DebugOutput("LocalProcess = " + common.LocalProcess);
				common.DebugOutput("HttpPost = " + common.HttpPost);

				if(common.LocalProcess || common.HttpPost)
				{
					// The suffix test is case-sensitive, so a name ending in ".PGC" is only logged
					// and left untouched.
					if(name.EndsWith(".pgc"))
					{
						// 処理中(CloseBtnが非活性化状態)で、
						// A-scanPlusボタンの押下がシステム状態の不整合を招くため
						// CloseBtnで再出力していないときは、A-scanplusボタンを押下できないようにする。
						CloseBtn.Enabled = false;
						StartProcess2(name, path);
					}
					else common.DebugOutput("Postfix missmatch.");
				}
				else
				{
					// With both local processing and HTTP posting off, the file is handed to
					// LeavePGC and nothing else happens.
					common.LeavePGC(path);
					common.DebugOutput("PGCWatcher OFF.");
				}
			}
			catch(Exception ex)
			{
				common.DebugOutput("ERROR:StartProcess:" + ex.Message + ex.StackTrace + ex.Source);
			}
			finally
			{
				CloseBtn.Enabled = true;
			}
		}

		// Start processing
		private void StartProcess2(string name, string path)
		{
			// Any failure sets this flag, and then the dialog stays on screen at the end instead
			// of hiding.
			bool isError = false;

			try
			{
				common.DebugOutput("StartProcess2.");

				PGCDecoder pgcFile = new PGCDecoder(path, common);

				int returnCode = 0;
				string postMessage = "";

				// Captions are reset and old rows cleared before Show, so results from an earlier
				// run do not stay visible.
				Text = "受信ファイル処理(" + name + ")";

				CommentText.Text = "受信ファイルを処理中";
				ResultsView.Items.Clear();
				Show();

				// 2004/08/23
				// マルチモニタで横長に表示する
				int winThreadId = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
				int dlgThreadID = AppDomain.GetCurrentThreadId();
				AttachThreadInput(dlgThreadID, winThreadId, true);
				this.Activate();
				AttachThreadInput(dlgThreadID, winThreadId, false);
				Update();

				BringToFront();

				// Early exits: an invalid file or an unsupported pen leaves the original through
				// LeavePGC, and an empty file is deleted. All three return before the final
				// DeletePGC(path).
				if(!pgcFile.IsValidPgc)
				{
					common.LeavePGC(path);

					common.DebugOutput("Invalid PGC.");

					ProgressBar.Value = 0;

					CommentText.Text = "PGCファイルが不正です。";

					return;
				}
				else
				{
					// 2004/12/14 新メカニズム
					if(!CheckManufacturerData(pgcFile.ManufactuarerData))
					{
						common.LeavePGC(path);

						common.DebugOutput("ERROR:Unsupported pen.");

						ProgressBar.Value = 0;

						CommentText.Text = "このデジタルペンは利用できません。";

						return;
					}

					if(pgcFile.NoPage)
					{
						common.DeletePGC(path);

						common.DebugOutput("Empty PGC.");

						ProgressBar.Value = 100;

						CommentText.Text = "PGCファイルにデータが含まれていません。";

						return;
					}
					else
					{
						// Progress budget: 10 after splitting, +10 after the HTTP step, up to 70
						// across local categories, then a forced 100.
						ProgressBar.Value = 10;
						Update();

						if(!System.IO.Directory.Exists(common.PgcTempDirPath))
						{
							// ディレクトリが無ければ作る
							System.IO.Directory.CreateDirectory(common.PgcTempDirPath);
						}

						// Separete pgc file by category.
						pgcFile.SeparateByCategory(common.PgcTempDirPath);

						// ちゃんと解放しないとファイルを処理できない。
						pgcFile = null;
						GC.Collect();

						// The "_0" file is the only one sent over HTTP. Files "_1" and up go to
						// local processing below.
						string pgcFilePath = common.PgcTempDirPath + System.IO.Path.GetFileNameWithoutExtension(name) + "_0.pgc";
						if(System.IO.File.Exists(pgcFilePath))
						{
							if(common.HttpPost)
							{
								postMessage = PostPGCFile(common.PostUrl, pgcFilePath);

								// Reply handling: an empty reply or "PGC_OK:" counts as success
								// and the file is deleted. Text after the prefix, if any, is shown
								// instead of the URL.
								if(postMessage.Length == 0)
								{
									this.ShowAndStoreNotifyLog("転送", common.PostUrl);

									common.DeletePGC(pgcFilePath);
								}
								else if(postMessage.StartsWith("PGC_OK:"))
								{
									if(postMessage.Length > "PGC_OK:".Length)
									{
										this.ShowAndStoreNotifyLog("転送", postMessage.Substring("PGC_OK:".Length));
									}
									else
									{
										this.ShowAndStoreNotifyLog("転送", common.PostUrl);
									}

									common.DeletePGC(pgcFilePath);
								}
								else if(postMessage.StartsWith("PGC_OKMSG:"))
								{
									// "PGC_OKMSG:" with text still deletes the file, but it sets
									// isError so the dialog stays up and the message can be read.
									if(postMessage.Length > "PGC_OKMSG:".Length)
									{
										isError = true;

										this.ShowAndStoreNotifyLog("転送", postMessage.Substring("PGC_OKMSG:".Length));
									}
									else
									{
										this.ShowAndStoreNotifyLog("転送", common.PostUrl);
									}

									common.DeletePGC(pgcFilePath);
								}
								else if(postMessage.StartsWith("PGC_NGMSG:"))
								{
									// "PGC_NGMSG:", or any reply without a known prefix, is an
									// error, and the file is kept through LeavePGC.
									isError = true;

									if(postMessage.Length > "PGC_NGMSG:".Length)
									{
										this.ShowAndStoreNotifyLog("転送", postMessage.Substring("PGC_NGMSG:".Length));
									}
									else
									{
										this.ShowAndStoreNotifyLog("転送", "転送先でアプリケーションエラーが発生しました。");
									}
									
									common.LeavePGC(pgcFilePath);
								}
								else
								{
									// サーバ側で例外が発生してしまった･･･
									isError = true;

									this.ShowAndStoreNotifyLog("転送", postMessage);
				
									common.LeavePGC(pgcFilePath);
								}
							}
							else
							{
								isError = true;

								this.ShowAndStoreNotifyLog("不明", "対応するアプリケーションが見つかりません。");

								common.LeavePGC(pgcFilePath);

								common.DebugOutput("PGC not posted. HttpPost OFF.");
							}
						}

						ProgressBar.Increment(10);

						// pgcをパースして、カテゴリの数を知る
						int categoryCnt = 0;
						while(true)
						{
							// Probes "_1", "_2", … until one is missing. With three files the
							// probe stops at 4, so categoryCnt ends one above the real count.
							if(!System.IO.File.Exists(common.PgcTempDirPath + System.IO.Path.GetFileNameWithoutExtension(name) + "_" + (++categoryCnt) + ".pgc")) break;
						}

						int incVal;
						if(categoryCnt > 1)
						{
							// Example: categoryCnt 4 (three files) gives 70/3 = 23 per file, for
							// 20 + 69 = 89. With no category files, categoryCnt is 1 and the loop
							// below never runs.
							incVal = 70 / (categoryCnt - 1);
						}
						else incVal = 70;

						// Pre-decrement walks the files from the highest number down to "_1" and
						// stops before 0, which was handled by the HTTP step.
						while(--categoryCnt > 0)
						{
							// DoEvents keeps the dialog painting and responsive between
							// categories.
							System.Windows.Forms.Application.DoEvents();

							string pgcPath = common.PgcTempDirPath + System.IO.Path.GetFileNameWithoutExtension(name) + "_" + categoryCnt + ".pgc";

							if(common.LocalProcess)
							{
								returnCode = ProcessLocalApplication(pgcPath);

								common.DebugOutput("localErrorCode = " + returnCode);

								// Any non-zero code from ProcessLocalApplication marks the run as
								// failed and keeps that category file.
								if(returnCode == 0)
								{
									common.DeletePGC(pgcPath);
								}
								else
								{
									isError = true;

									common.LeavePGC(pgcPath);
								}
							}
							else
							{
								common.LeavePGC(pgcPath);

								common.DebugOutput("PGC not processed. Local OFF.");
							}

							ProgressBar.Increment(incVal);
							Update();

							// 2004/06/30 error handring
							if(ProgressBar.Value > 90)
							{
								ProgressBar.Value = 90;

								// Invalid progress bar value.
								common.DebugOutput("ERROR:Invalid progress bar value.");
							}
						}

						ProgressBar.Value = 100;

						CommentText.Text = "処理完了";

						Update();
						// After a clean run the dialog hides unless the KeepDlgDisplay setting
						// keeps it on screen.
						if(!isError)
						{
							if(!common.KeepDlgDisplay)
							{
								Hide();
							}
						}
					}
				}
				// 処理が終わったので、受信したデータを消去する。
				common.DeletePGC(path);
			}
			catch(Exception ex)
			{
				// An unexpected exception keeps the dialog visible with a generic message, and it
				// skips the deletion of the original file.
				isError = true;

				common.DebugOutput("ERROR:StartProcess2:" + ex.Message + ex.StackTrace + ex.Source);

				CommentText.Text = "原因不明のエラーが発生しました。";
				ProgressBar.Value = 100;
			}
		}

		// Process local application
		private int ProcessLocalApplication(string pgcPath)
		{
			// A missing file returns 0, which the caller treats as success and passes to
			// DeletePGC.
			if(!System.IO.File.Exists(pgcPath))
			{
				common.DebugOutput("ERROR:ProcessLocalApplication:File not found.");

				return 0;
			}

			// Return codes: 0 success or nothing to do, 1 at least one Notify failed, 2 no
			// subscribers and pads missing, 7 local processing off, 8 ArgumentException, 9 retries
			// exhausted or another failure.
			IDataHandler dataHandler;

			bool isCOMError = false;
			bool isPADNotFound = false;
			int errorCode = 0;

			// An IOException waits 1 s and retries, up to 10 attempts, each with a new handler since
			// the finally below releases it. A COMException or any other exception sets errorCode
			// to 10 and ends the loop at once. Either way the result is 9.
			do
			{
				PgcHandlerClass pgcHandlerClass = new PgcHandlerClass();
				try
				{
					System.IO.FileStream fs = new System.IO.FileStream(pgcPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					// Reads the whole file into one buffer and closes the stream before the COM
					// handler parses it.
					byte [] data = new byte[fs.Length];				
					fs.Read(data, 0, data.Length);
					fs.Close();
					dataHandler = pgcHandlerClass.HandlePgc(data);

					if(dataHandler.MissingPads())
					{
						common.DebugOutput("MissingPad = true.");

						isPADNotFound = true;
					}

					if(dataHandler.Subscribers.Count == 0)
					{
						common.DebugOutput("Subscribers.Count = 0");
						System.Runtime.InteropServices.Marshal.ReleaseComObject(dataHandler);
		
						// No subscribers is success when no pads are missing, and code 2 when some
						// are.
						if(isPADNotFound == false)
						{
							common.DebugOutput("Empty PGC.");

							return 0;
						}
						else
						{
							common.DebugOutput("PAD not found.");

							return 2;				
						}
					}

					if(common.LocalProcess)
					{
						ISubscribers subscribers = dataHandler.Subscribers;

						// The subscriber collection is indexed from 1, so the loop runs from 1
						// through Count inclusive.
						for(int i = 1; i <= subscribers.Count; i++)
						{
							ISubscriber subscriber = subscribers.Item(i);

							// isComplete starts true and nothing sets it false, so the do-while
							// body runs once for each subscriber.
							bool isComplete = true;
							do
							{
								System.Windows.Forms.Application.DoEvents();

								common.DebugOutput("----------");
								common.DebugOutput("Page address = " + subscriber.PageAddresses.GetValue(0));
								common.DebugOutput("ProgId = " + subscriber.ProgId);
								common.DebugOutput("Notify to " + subscriber.PaperCategory);
							
								// A-scanPlus：TEL:番号 P:1/1というようにスペース付で送られてくる数字形式。
								string pageAddress = (string)subscriber.PageAddresses.GetValue(0);
							
								// 2004/04/05 A-scan Plus FAX share
								// 番号は半角コロンで区切られ、#をセパレータとしている
								// だから"#"でsplitすれば番号を得られます。
								if(pageAddress.IndexOf("#") != -1)
								{
									// Keeps only the text before the first "#". For example,
									// "12#34" becomes "12".
									pageAddress = pageAddress.Substring(0, pageAddress.IndexOf("#"));
									common.DebugOutput("Fixed Page address = " + pageAddress);
								}

								DPTool.PadLicense padLicense = new DPTool.PadLicense();
								// An expired license only shows a warning box; Notify is still
								// called afterwards.
								if(padLicense.IsLicenseCheckNeed() && !padLicense.IsValidLicense(pageAddress))
								{
									common.DebugOutput("WORNING:ProcessLocalApplication:Out of date PAD." + subscriber.PaperCategory);
									System.Windows.Forms.MessageBox.Show(this, "ライセンスの有効期限が過ぎています。プロバイダーに連絡してください。(" + subscriber.PaperCategory + ")", "PGCWatcher", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
								}
							
								try
								{
									common.DebugOutput("BEFORE NOTIFY");

									subscriber.Notify();

									common.DebugOutput("AFTER NOTIFY");

									this.ShowAndStoreNotifyLog(subscriber.PaperCategory, "処理完了");

									isComplete = true;
								}
								catch(COMException cex)
								{
									// A failed Notify is recorded and the loop goes on to the next
									// subscriber, so one failure does not block the others. The
									// method then returns 1.
									isCOMError = true;

									this.ShowAndStoreNotifyLog(subscriber.PaperCategory, "アプリケーションの起動に失敗しました。");

									common.DebugOutput("ERROR:ProcessLocalApplication:NotifyError:" + subscriber.PaperCategory + cex.Message + cex.StackTrace);
								}
								finally
								{
									// Each subscriber is released right after its notify attempt,
									// whether or not it succeeded.
									Marshal.ReleaseComObject(subscriber);
								}
							}
							while(!isComplete);
						}

						Marshal.ReleaseComObject(subscribers);
					}
					else
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(dataHandler);
						return 7;
					}

					System.Runtime.InteropServices.Marshal.ReleaseComObject(dataHandler);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(pgcHandlerClass);

					if(isCOMError)
					{
						return 1;
					}
					else
					{
						return 0;
					}
				}
				catch(System.IO.IOException ioex)
				{
					common.DebugOutput("WORNING:ProcessLocalApplication:IOException:Wait1sec!:" + ioex.Message);
			
					common.WaitSec(1);
					errorCode++;
				}
				catch(System.Runtime.InteropServices.COMException cex)
				{
					common.DebugOutput("ERROR:ProcessLocalApplication:COMException:" + cex.Message + cex.Source + cex.StackTrace);
					errorCode = 10;
				}
				catch(System.ArgumentException aex)
				{
					common.DebugOutput("ERROR:ProcessLocalApplication:ArgumentException:" + aex.Message + aex.Source + aex.StackTrace);
					return 8;
				}
				catch(Exception ex)
				{
					common.DebugOutput("ERROR:ProcessLocalApplication:" + ex.Message + ex.Source + ex.StackTrace);
					errorCode = 10;
				}
				finally
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(pgcHandlerClass);
				}
			}
			while (errorCode < 10);

			return 9;
		}

		// 2004/12/14 Pen manufacturer's data check
		private bool CheckManufacturerData(string penManuData)
		{
			// The result stays false unless every check below passes. Any exception also gives
			// false.
			bool isValidPen = false;

			try
			{
				DPTool.SymmetricEncrypt symEncrypt = new DPTool.SymmetricEncrypt();

				// When authentication is not required, every pen is accepted without looking at
				// its data.
				if(symEncrypt.IsAuthenticationNeed())
				{
					if(penManuData.Length == 0)
					{
						common.DebugOutput("WORNING:CheckManufacturerData:Pen manufacturer data is empty");
					}
					else if(penManuData.IndexOf(symEncrypt.DelimiterStr) == -1)
					{
						common.DebugOutput("WORNING:CheckManufacturerData:Pen manufacturer data has no delimiter");
					}
					else
					{
						// Splits on the first character of the delimiter. The first two parts are
						// checked against ManufacturerData1 and ManufacturerData2, in that order.
						string [] manuData = penManuData.Split(new char[] { symEncrypt.DelimiterStr[0] });

						if(!symEncrypt.IsValidKey(manuData[0], common.ManufacturerData1))
						{
							common.DebugOutput("WORNING:CheckManufacturerData:Pen manufacturer data1 is invalid.");
						}
						else if(!symEncrypt.IsValidKey(manuData[1], common.ManufacturerData2))
						{
							common.DebugOutput("WORNING:CheckManufacturerData:Pen manufacturer data2 is invalid.");
						}
						else
						{
							isValidPen = true;
						}
					}
				}
				else
				{
					isValidPen = true;
				}
			}
			catch(Exception ex)
			{
				common.DebugOutput("ERROR:CheckManufacturerData" + ex.Message + ex.StackTrace + ex.Source);

				isValidPen = false;
			}

			return isValidPen;
		}	

		// Post processed PGC file
		private string PostPGCFile(string url, string filePath)
		{
			if(common.HttpPost)
			{
				PGCPost post = new PGCPost();
				// The server's reply text is returned unchanged, and StartProcess2 reads its
				// prefix to decide the outcome.
				string resultText = post.PostPGC(url, filePath);

				common.DebugOutput("PostPGCFile......");
				if(resultText.Length > 0) common.DebugOutput("PostMessage:" + resultText);
				else common.DebugOutput("PostMessage=non.");

				return resultText;
			}
			else
			{
				// A non-empty reply without a known prefix falls into the caller's error branch.
				return "HttpPost = false.";
			}
		}

		private void ShowAndStoreNotifyLog(string data, string message)
		{
			// Both columns are cut to 256 characters, so a 300-character message shows and logs
			// only its first 256.
			if(data.Length > 256) data = data.Substring(0, 256);
			if(message.Length > 256) message = message.Substring(0, 256);

			ResultsView.Items.Add(new System.Windows.Forms.ListViewItem(new string[]{data, message}));

			// The same pair also goes to the notify log through common, so the log matches the
			// list rows.
			common.NotifyLogOutput(data + " " + message);
		}

		//2004/06/30 Form position and shape control
		private void SaveDialogPosition()
		{
			try
			{
				// form parameters
				string SubKey = common.SubKey + "\\Windows\\Progress";
				RegistryKey winRegKey = Registry.CurrentUser.CreateSubKey(SubKey);	

				// While collapsed, Bottom is saved as Top plus the remembered expanded height, so
				// the full size is restored next time. Example: Top 100 and buffer 342 give Bottom
				// 442.
				if(this.ShowDetails)
				{
					winRegKey.SetValue("Bottom", Bottom);
				}
				else
				{
					winRegKey.SetValue("Bottom", Top+dlgHeightBuf);
				}
				winRegKey.SetValue("Left", Left);
				winRegKey.SetValue("Right", Right);
				winRegKey.SetValue("Top", Top);

				winRegKey.Close();

				// listview parameters
				SubKey = common.SubKey + "\\Windows\\Progress\\OutBox";
				winRegKey = Registry.CurrentUser.CreateSubKey(SubKey);	
				// Column widths go to a child "OutBox" key, next to the window bounds.
				winRegKey.SetValue("Data", ResultsView.Columns[0].Width);
				winRegKey.SetValue("Message", ResultsView.Columns[1].Width);
				winRegKey.Close();
			}
			catch(Exception ex)
			{
				common.DebugOutput("ERROR:SaveDialogPosition:" + ex.Message + ex.Source + ex.StackTrace);
			}
		}

		private void LoadDialogPosition()
		{
			try
			{
				/*Load Window Position*/
				string SubKey = common.SubKey + "\\Windows\\Progress";
				RegistryKey winRegKey = Registry.CurrentUser.OpenSubKey(SubKey);
				if(winRegKey != null)
				{
					// A stored zero counts as "not saved", so a coordinate of 0 is never restored.
					// Height and width come from Bottom−Top and Right−Left.
					if((int)winRegKey.GetValue("Top", 0) != 0)
					{
						Top = (int)winRegKey.GetValue("Top");
						if((int)winRegKey.GetValue("Bottom", 0) != 0)
						{
							dlgHeightBuf = (int)winRegKey.GetValue("Bottom") - (int)winRegKey.GetValue("Top");
							Height = dlgHeightBuf;
						}
						else
						{
							dlgHeightBuf = Height;
						}
					}

					if((int)winRegKey.GetValue("Left",0) != 0)
					{
						Left = (int)winRegKey.GetValue("Left");
						if((int)winRegKey.GetValue("Right", 0) != 0)
						{
							Width = (int)winRegKey.GetValue("Right") - (int)winRegKey.GetValue("Left");
						}
					}
					winRegKey.Close();
				}
				else dlgHeightBuf = Height;

				/*Load ListView Position*/
				SubKey = common.SubKey + "\\Windows\\Progress\\OutBox";
				winRegKey = Registry.CurrentUser.OpenSubKey(SubKey);
				if(winRegKey != null)
				{
					if((int)winRegKey.GetValue("Data", 0) != 0)
					{
						ResultsView.Columns[0].Width = (int)winRegKey.GetValue("Data");
					}
					if((int)winRegKey.GetValue("Message", 0) != 0)
					{
						ResultsView.Columns[1].Width = (int)winRegKey.GetValue("Message");
					}
					winRegKey.Close();
				}

				/*Set initial Dialog height*/
				if(this.ShowDetails)
				{
					this.SetDetailMode();
				}
				else
				{
					this.ReleaseDetailMode();
				}
			}
			catch(Exception ex)
			{
				common.DebugOutput("ERROR:LoadDialogPosition:" + ex.Message + ex.Source + ex.StackTrace);
			}
		}

		/// <summary>
		/// Reads the registry on every access; only a stored value of 1 counts as expanded. The
		/// setter writes 1 or 0 under the same subkey.
		/// </summary>
		public bool ShowDetails
		{
			get
			{
				string SubKey = common.SubKey + "\\Windows\\Progress";
				if((int)common.GetRegValue(SubKey, "ShowDetails", 0) == 1)
				{
					return true;
				}
				return false;
			}
			set
			{
				string SubKey = common.SubKey + "\\Windows\\Progress";
				RegistryKey winRegKey = Registry.CurrentUser.CreateSubKey(SubKey);	
				
				if(value)
				{
					winRegKey.SetValue("ShowDetails", 1);
				}
				else
				{
					winRegKey.SetValue("ShowDetails", 0);
				}
				winRegKey.Close();
			}
		}

		private void CloseBtn_Click(object sender, System.EventArgs e)
		{
			// Close raises Closing, which may cancel it while a run is active.
			Close();
		}

		private void ProgressDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A disabled CloseBtn means a run is still active, so closing is cancelled and nothing
			// is saved.
			if(!CloseBtn.Enabled)
			{
				e.Cancel = true;
				return;
			}
			// Bounds and column widths are saved only when the close is allowed.
			this.SaveDialogPosition();
		}

		// Copy the output data to the clipboard.
		private void CopyBtn_Click(object sender, System.EventArgs e)
		{
			StringBuilder sb = new StringBuilder("");
			
			foreach(System.Windows.Forms.ListViewItem lvi in ResultsView.Items)
			{				
				System.Windows.Forms.ListViewItem.ListViewSubItemCollection collect = lvi.SubItems;
				
				// Each row is copied as "data message" on its own line.
				sb.Append(collect[0].Text + " " + collect[1].Text + Environment.NewLine);
			}
			// The second argument keeps the text on the clipboard after the application exits.
			System.Windows.Forms.Clipboard.SetDataObject(sb.ToString(), true);
		}

		private void ProgressDialog_Move(object sender, System.EventArgs e)
		{

		}

		private void ProgressDialog_Resize(object sender, System.EventArgs e)
		{
			// 2004/06/30 resolve windows position problem
			if(!this.ShowDetails)
			{
				// While collapsed, any resize snaps the height back to the collapsed value, so
				// only the width can change.
				this.Height = this.minimumDlgHight;
			}
		}

		private void ResultBtn_Click(object sender, System.EventArgs e)
		{
			// Toggles from the saved state, which the two mode methods also update.
			if(this.ShowDetails)
			{
				ReleaseDetailMode();
			}
			else
			{
				SetDetailMode();
			}
		}

		private void SetDetailMode()
		{
			// 2004/06/30 history of this.Height
			CopyBtn.Visible = true;
			ResultBtn.Text = "<< 結果";
			ResultsView.Visible = true;
			// 2004/06/30 saving dlg status
			this.ShowDetails = true;

			// ShowDetails is already true here, so the Resize handler does not snap this new
			// height back to the collapsed one.
			Height = dlgHeightBuf;
			// A 300-pixel minimum height keeps the results list usable while expanded.
			this.MinimumSize = new Size (300, 300);
		}

		private void ReleaseDetailMode()
		{
			// 2004/06/30 history of this.Height
			CopyBtn.Visible = false;
			ResultsView.Visible = false;
			ResultBtn.Text = "結果 >>";

			// The expanded height is kept only when leaving detail mode. ShowDetails is read here
			// before it is set false at the end.
			if(this.ShowDetails)
			{
				this.dlgHeightBuf = this.Height;
			}

			// The minimum height is lowered to 0 first, or the old 300-pixel minimum would block
			// the shrink.
			this.MinimumSize = new Size (300, 0);
			// The collapsed height sits 45 pixels below the results button. Example: 76 + 22 = 98
			// gives a height of 143 with the designer layout.
			this.minimumDlgHight = ResultBtn.Bottom + 45;
			this.Height = this.minimumDlgHight;

			// 2004/06/30 saving dlg status
			this.ShowDetails = false;
		}

		/// <summary>
		/// Runs forever and is meant for a worker thread. With Interval 0 it checks again every 60
		/// s; otherwise it sleeps Interval seconds between passes.
		/// </summary>
		private void PGCBoxThread()
		{
			common.DebugOutput("PGCBoxThread.");

			PGCBox pb = new PGCBox(common);

			if(pb.Active)
			{
				common.DebugOutput("PGCBoxThread:Active.");
			}
			else
			{
				common.DebugOutput("PGCBoxThread:NOT Active.");
			}

			while(true)
			{
				if(pb.Interval == 0)
				{
					// Interval 0 is non
					Thread.Sleep(60000);
				}
				else if(pb.Active)
				{
					// A download happens only while Active is true, and that flag is read again on
					// every pass.
					pb.DownloadPGC();
					Thread.Sleep(pb.Interval * 1000);
				}
				else
				{
					Thread.Sleep(pb.Interval * 1000);
				}
			}
		}

	}
}
