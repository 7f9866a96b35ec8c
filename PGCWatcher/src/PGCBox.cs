/*
 * Downloads PGC files from a server by HTTP POST and saves them into the watched folder, using the
 * settings and logging of a shared Common instance. DownloadPGC keeps sending requests while the
 * server answers with a file and stops when it answers with a message. Missing settings, server
 * error messages and unexpected failures switch the feature off by writing Active = 0 under the
 * per-user PGCBox key, and most of them also show a warning box. Network failures are counted in
 * netErrCount across calls and reported only once the count passes 9. The settings properties read
 * the registry on each access and return empty values on error.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using DPTool;

namespace PGCWatcher
{
	/// <summary>
	/// PGCサーバーからのダウンロード用クラス
	/// </summary>
	public class PGCBox
	{
		Common common;
		// PGCBoxレジストリ
		private string boxSubKey;

		public PGCBox(Common c)
		{
			// PGCWatcher共通
			common = c;
			// All PGCBox settings, including the Active switch written on deactivation, are stored
			// under this subkey.
			boxSubKey = common.SubKey + "\\PGCBox";
		}

		/// <summary>
		/// PGCのダウンロード処理
		/// </summary>
		public void DownloadPGC()
		{
			try
			{
				common.DebugOutput("PGCBox:DownloadPGC...." );

				// 本体処理とPOSTの両方がOFFのときは終了
				if (!common.LocalProcess && !common.HttpPost)
				{
					common.DebugOutput("Local & Post OFF." );
					return;
				}
				else
				{
					common.DebugOutput("Start." );
				}

				// An empty URL is reported to the user, while an empty user ID below only switches
				// the feature off without a message.
				if ( this.BoxURL.Length == 0 )
				{
					common.DebugOutput("PGCBox:URL empty.");
					ShowMessage(TR.Box_Err_NoURL);
					this.DeactivatePGCBox();
					common.DebugOutput("WORNING:PGCBox:No URL setting." );
					return;
				}
				if ( this.BoxUserID.Length == 0 )
				{
					common.DebugOutput("PGCBox:UserID empty.");
					this.DeactivatePGCBox();
					common.DebugOutput("WORNING:PGCBox:No UserID setting." );
					return;
				}

				// Each branch in the loop sets endFlag, and only a received file sets it to false,
				// so the loop sends one request per file until the server returns a message.
				bool endFlag = true;

				do
				{
					// POSTデータの作成・PGC取得 Ver2.1.2.0から
					string postDataStr = 
						"mode=download" +
						"&user=" + Uri.EscapeDataString(this.BoxUserID) +
						"&pass=" + Uri.EscapeDataString(this.BoxPassword) +
						"&public=" + Uri.EscapeDataString(this.PublicBox);

					// The values are URL encoded (UTF-8), so the body is plain ASCII.
					byte[] postData = Encoding.ASCII.GetBytes(postDataStr);

					/////////////////////////////////////////////////
					// HttpWebRequestの作成

					WebRequest req = WebRequest.Create(BoxURL);

					/////////////////////////////////////////////////
					// メソッドにPOSTを指定

					req.Method = "POST";

					/////////////////////////////////////////////////
					// ContentTypeプロパティを"application/x-www-form-urlencoded"にする

					req.ContentType = "application/x-www-form-urlencoded";

					/////////////////////////////////////////////////
					// POST送信するデータの長さ

					req.ContentLength = postData.Length;

					/////////////////////////////////////////////////
					// POSTデータの送信
					using (Stream reqStream = req.GetRequestStream())
					{
						reqStream.Write(postData, 0, postData.Length);
					}

					/////////////////////////////////////////////////
					// HttpWebResponseの取得

					WebResponse res = req.GetResponse();

					/////////////////////////////////////////////////
					// レスポンスの読み込み

					// レスポンスバッファ
					byte[] responseBuffer;
					
					// レスポンスストリーム
					Stream resStream = res.GetResponseStream();
					// HTTPレスポンスヘッダ
					WebHeaderCollection whc = res.Headers;
				
					// レスポンスの内容を取得
					using (MemoryStream responseStream = new MemoryStream())
					{
						resStream.CopyTo(responseStream);
						responseBuffer = responseStream.ToArray();
					}
					// The body is read whole, so the response is done with before the file is
					// written or a message shown.
					resStream.Close();
					res.Close();

					// ヘッダを読み込む
					string httpHeaderStr = whc["PGC_MODE"];

					// The PGC_MODE header decides how the body is read: no header means no usable
					// reply, PGC means the body is a file, and any other value means the body is a
					// UTF-8 status message.
					if ( httpHeaderStr == null )
					{
						common.DebugOutput("ERROR:PGCBox:DownloadPGC:No response.") ;
						ShowMessage(TR.Box_Err_NoResponse);
						this.DeactivatePGCBox();
						endFlag = true;
					}
					else if (httpHeaderStr.Equals("PGC"))
					{ // PGCだった
						string pgcName = whc["PGC_NAME"];
						// A missing name still gives a file, named <ticks>_.pgc; otherwise only
						// the base name is kept, so sample.pgc becomes <ticks>_sample.pgc, and the
						// tick prefix keeps repeated names apart.
						if ( pgcName == null ) pgcName = "";

						//PGCファイルの作成
 
						string fileName = common.WatchDir + DateTime.Now.Ticks.ToString()
											+ "_" + Path.GetFileNameWithoutExtension(pgcName) + ".pgc";
						// 作成するのはローカルファイル
						using (FileStream pgcStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
						{
							// ファイルに書き込む
							pgcStream.Write(responseBuffer, 0, responseBuffer.Length);
						}
																			
						common.DebugOutput("PGCBox:DownloadPGC:Download ok. file name = " + fileName) ;
						// 次のPGCを取得する
						endFlag = false;
					}
					else
					{ // PGC以外のときはメッセージ
						//データを取得する
						string strGetData = System.Text.Encoding.UTF8.GetString(responseBuffer);
						common.DebugOutput("PGCBox:DownloadPGC:" + strGetData) ;
						// Status strings must match exactly, and only MESSAGE:NO_PGC ends the loop
						// without a warning or deactivation.
						if (strGetData.Equals("MESSAGE:NO_PGC"))
						{ // PGCが無い
							endFlag = true;
						}
						else if (strGetData.Equals("MESSAGE:NO_USERID"))
						{ // 無効なユーザID
							ShowMessage(TR.Box_Err_NoUserID);
							this.DeactivatePGCBox();
							endFlag = true;
						}
						else if (strGetData.Equals("MESSAGE:NO_USER_DIR"))
						{ // ユーザのフォルダが無い
							ShowMessage(TR.Box_Err_InvalidUserID);
							this.DeactivatePGCBox();
							endFlag = true;
						}
						else if (strGetData.Equals("MESSAGE:WRONG_PASSWORD"))
						{ // パスワード誤り
							ShowMessage(TR.Box_Err_WrongPassword);
							this.DeactivatePGCBox();
							endFlag = true;
						}
						else
						{ // 不明なメッセージ
							ShowMessage(TR.Box_Err_UnknownMessage);
							this.DeactivatePGCBox();
							endFlag = true;
						}
					}// end if if ( httpHeaderStr == null )

				} while(!endFlag);

				common.DebugOutput("PGCBox:DownloadPGC:finish.") ;

				// NETERRカウンタを0に
				netErrCount = 0;
			}
			catch(System.Net.WebException we)
			{
				// Both connection failures and HTTP error statuses from GetResponse arrive here.
				// The count is kept on this instance, so it grows over repeated calls until one
				// call completes, and the tenth failure warns, deactivates and resets the count.
				netErrCount ++;
				common.DebugOutput("ERROR:PGCBox:WebException:netErrCount=" + netErrCount) ;
				if ( netErrCount > 9 )
				{
					netErrCount = 0;
					this.ShowMessage(TR.Box_Err_NetworkErr);
					common.DebugOutput("ERROR:PGCBox:WebException:" + we.Message) ;
					this.DeactivatePGCBox();
				}
			}
			catch(System.UriFormatException ur)
			{
				// WebRequest.Create raises this for a malformed BoxURL; the feature is switched
				// off at once, without retry counting.
				this.ShowMessage(TR.Box_Err_InvalidURL);
				common.DebugOutput("ERROR:PGCBox:WebException:" + ur.Message) ;
				this.DeactivatePGCBox();
			}
			catch (Exception e)
			{
				this.ShowMessage(TR.Box_Err_UnkownErr);
				common.DebugOutput("ERROR:PGCBox:" + e.Message + e.StackTrace) ;
				this.DeactivatePGCBox();
			}
		}

		/// <summary>
		/// PGCBoxを非アクティブにする
		/// </summary>
		private void DeactivatePGCBox()
		{
			// The value goes to the per-user hive, which GetRegValue checks first, so Active reads
			// 0 afterwards even if the machine-wide key holds 1.
			Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(this.boxSubKey);
			regkey.SetValue("Active",0);
			regkey.Close();
			common.DebugOutput("DeactivatePGCBox.");
		}

		/// <summary>
		/// メッセージを表示する。
		/// </summary>
		/// <param name="msg"></param>
		private void ShowMessage(string msg)
		{				
			// MessageBox.Show is modal, so DownloadPGC waits on the calling thread until the user
			// closes the box.
			MessageBox.Show(msg,"PGCWatcher",MessageBoxButtons.OK,MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Active属性
		/// </summary>
		public bool Active
		{
			get
			{
				if ((int)common.GetRegValue(boxSubKey, "Active", 0) == 1)
					return true;
				return false;
			}
		}		

		/// <summary>
		/// ユーザーID
		/// </summary>
		public string BoxUserID
		{
			get
			{
				try{return (string)common.GetRegValue(this.boxSubKey, "UserID", "");}
				catch{return "";}
				
			}
		}

		/// <summary>
		/// パスワード
		/// </summary>
		public string BoxPassword
		{
			get
			{
				try
				{
					string encPwd = (string)common.GetRegValue(this.boxSubKey, "Password", "");
					if ( ! encPwd.Equals("") )
					{
						SymmetricEncrypt sym = new SymmetricEncrypt();
						// The stored value is a comma-separated list of hex bytes, so 0A,FF,3C
						// becomes {0x0A, 0xFF, 0x3C}; these bytes go to
						// SymmetricEncrypt.DecryptData and its output in decString is returned.
						string[] encArray = encPwd.Split(",".ToCharArray() );

						byte[] bytes = new byte[encArray.Length];
						for (int i = 0; i < encArray.Length; i++)
						{
							bytes[i] = Convert.ToByte(encArray[i], 16);
						}

						string decString = "";
						sym.DecryptData(bytes, ref decString);
	
						return decString;
					}
					else
					{
						return "";
					}
				}
				catch(Exception)
				{
					// Any parse or decryption failure gives an empty password, and the request is
					// then sent with an empty pass field.
					common.DebugOutput("PGCBox:BoxPassword: Invalid encrypt password string.." );
					return "";
				}			
			}
		}

		/// <summary>
		/// 定期チェックの間隔
		/// </summary>
		public int Interval
		{
			get
			{
				// A missing or non-DWORD Interval value gives 0.
				try{return (int)common.GetRegValue(this.boxSubKey, "Interval", 0);}
				catch{return 0;}
			}
		}

		/// <summary>
		/// PGCBox URL
		/// </summary>
		public string BoxURL
		{
			get
			{
				try{return (string)common.GetRegValue(this.boxSubKey, "BoxURL", "");}
				catch{return "";}				
			}
		}

		/// <summary>
		/// PGCBox PublicBox
		/// </summary>
		public string PublicBox
		{
			get
			{
				try{return (string)common.GetRegValue(this.boxSubKey, "PublicBox", "");}
				catch{return "";}				
			}
		}

		/// <summary>
		/// ネットワーク切断エラーカウンタ
		/// </summary>
		private int netErrCount = 0 ;

	}
}
