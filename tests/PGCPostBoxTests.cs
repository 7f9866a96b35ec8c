/*
 * Tests the HTTP posting of pen files and the mailbox download against a local PenServer that
 * stores posted files under its "received" folder and serves per-user "box" folders. Each test
 * instance gets fresh server and watch folders, a free loopback port and a cleaned registry with
 * WatchingDir pointing at the watch folder, and Dispose undoes all of it. PGCPost.PostPGC is
 * checked for the message it returns for each server reply. ProgressDialog is checked for posting
 * a processed file, and PGCBox for downloading, turning itself off and being driven by a
 * separately started watcher process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using PGCWatcher;
using Xunit;

public class PGCPostBoxTests : IDisposable
{
	/// <summary>
	/// Registry key of the mailbox settings, nested under the watcher's own key.
	/// </summary>
	const string Box = Pgc.Watcher + @"\PGCBox";
	readonly string server = Make.Folder();
	readonly string watch = Make.Folder();
	readonly int port = FreePort();
	readonly HttpListener listener;
	readonly string url;

	public PGCPostBoxTests()
	{
		// Cleaning before the server starts keeps registry values left by an earlier test from
		// changing this one.
		Pgc.Clean();
		listener = PenServer.PenServer.Start(port, server);
		url = "http://127.0.0.1:" + port;
		Pgc.Set(Pgc.Watcher, "WatchingDir", watch);
	}

	public void Dispose()
	{
		listener.Close();
		Pgc.Clean();
		Directory.Delete(server, true);
		Directory.Delete(watch, true);
	}

	/// <summary>
	/// Binding to port 0 lets the system pick an unused loopback port, which is then released, so
	/// the number serves both for the server and as an address nobody listens on.
	/// </summary>
	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	string PenFile()
	{
		// A fresh name for each call keeps files from repeated Process calls in one test apart.
		string file = Path.Combine(watch, "p" + Guid.NewGuid().ToString("N") + ".pgc");
		Pgc.Write(file, "PEN-1,VENDOR", "1.2.3.4");
		return file;
	}

	[Fact]
	public void PostPGCTurnsEachReplyIntoItsMessage()
	{
		PGCPost post = new PGCPost();
		string file = PenFile();
		// A plain /post is answered with success, for which PostPGC returns an empty string, and
		// the server keeps exactly one copy.
		Assert.Equal("", post.PostPGC(url + "/post", file));
		Assert.Single(Directory.GetFiles(Path.Combine(server, "received")));

		// Each row pairs a reply the server is told to give, through the path after /post/, with
		// what PostPGC must return: known error codes, an empty reply and unknown codes each map
		// to a fixed message, while PGC_OK, PGC_OKMSG and PGC_NGMSG replies come back verbatim.
		string[,] replies = {
			{ "PGC_APPLICATION_ERROR", "転送先でアプリケーションエラーが発生しました。" },
			{ "PGC_NO_APPLICATION", "転送先に対応するアプリケーションが存在しません。" },
			{ "PGC_INVALID_PEN", "転送先はこのペンには対応していません。" },
			{ "PGC_UNKNOWN_ERROR", "転送先で原因不明のエラーが発生しました。" },
			{ "", "転送先から応答がありません。" },
			{ "PGC_OK:saved", "PGC_OK:saved" },
			{ "PGC_OKMSG:read it", "PGC_OKMSG:read it" },
			{ "PGC_NGMSG:full", "PGC_NGMSG:full" },
			{ "PGC_MAYBE", "転送先から認識できない応答を受信しました。" } };
		// The reply is escaped because it may hold a colon, a space or be empty.
		for (int i = 0; i < replies.GetLength(0); i++)
			Assert.Equal(replies[i, 1], post.PostPGC(url + "/post/" + Uri.EscapeDataString(replies[i, 0]), file));

		// The server refuses a file that is no pen file, which gives a message of its own.
		File.WriteAllText(file, "not a pen file");
		Assert.Equal("転送先でファイルを認識できませんでした。", post.PostPGC(url + "/post", file));
		Assert.Equal("ネットワークエラーが発生しました。URLを確認してください。", post.PostPGC("", file));
		Assert.Equal("ファイルが存在しません。", post.PostPGC(url + "/post", Path.Combine(watch, "missing.pgc")));
		// A closed port yields the same network message as an empty URL.
		Assert.Equal("ネットワークエラーが発生しました。URLを確認してください。", post.PostPGC("http://127.0.0.1:" + FreePort() + "/post", file));
	}

	/// <summary>
	/// Authorises the pen and turns HttpPost on before the dialog exists, then processes one file;
	/// DoEvents lets queued UI work run, and the source file must have left the watch folder
	/// whatever the outcome.
	/// </summary>
	ProgressDialog Process(string postUrl)
	{
		Pgc.AuthorisePen("PEN-1", "VENDOR");
		Pgc.Set(Pgc.Watcher, "HttpPost", 1);
		Pgc.Set(Pgc.Watcher, "PostUrl", postUrl);
		string file = PenFile();
		ProgressDialog dialog = new ProgressDialog(new Common());
		dialog.StartProcess(Path.GetFileName(file), file);
		Application.DoEvents();
		Assert.False(File.Exists(file));
		return dialog;
	}

	/// <summary>
	/// Joins both columns of the first result row with a space.
	/// </summary>
	static string Result(ProgressDialog dialog)
	{
		ListViewItem item = ((ListView)Pgc.Get(dialog, "ResultsView")).Items[0];
		return item.SubItems[0].Text + " " + item.SubItems[1].Text;
	}

	[Fact]
	public void TheWebServersPartIsPostedThenDeletedOrSetAside()
	{
		using (ProgressDialog ok = Process(url + "/post"))
		{
			// For a plain success the second column shows the posted URL, whereas a PGC_OK reply
			// shows only the text after its colon.
			Assert.Equal("転送 " + url + "/post", Result(ok));
			Assert.False(ok.Visible);   // a clean run hides the dialog
			Assert.False(Directory.Exists(Path.Combine(watch, "未処理PGC")));
			Assert.Equal(new[] { "1.2.3.4" }, Pgc.Addresses(Assert.Single(Directory.GetFiles(Path.Combine(server, "received")))));
		}

		// This value stays set for the remaining Process calls of this test.
		Pgc.Set(Pgc.Watcher, "KeepDlgDisplay", 1);
		using (ProgressDialog kept = Process(url + "/post/PGC_OK:stored"))
		{
			Assert.Equal("転送 stored", Result(kept));
			Assert.True(kept.Visible);
		}

		using (ProgressDialog ng = Process(url + "/post/PGC_NGMSG:full"))
		{
			Assert.Equal("転送 full", Result(ng));
			// A PGC_NGMSG reply sets the part aside under its split name, ending in _0.
			Assert.Single(Directory.GetFiles(Path.Combine(watch, "未処理PGC"), "*_0.pgc"));
		}
	}

	/// <summary>
	/// Writes the mailbox settings before constructing PGCBox; the password is stored encrypted
	/// with EncryptDataForCom.
	/// </summary>
	PGCBox MailBox(string boxUrl, string user)
	{
		Pgc.Set(Box, "BoxURL", boxUrl);
		Pgc.Set(Box, "UserID", user);
		// a password with the characters that a form body escapes
		Pgc.Set(Box, "Password", new DPTool.SymmetricEncrypt().EncryptDataForCom("s&c=r+t"));
		Pgc.Set(Box, "Active", 1);
		return new PGCBox(new Common());
	}

	/// <summary>
	/// On the test server a user's mailbox is a folder holding a password file next to the pen
	/// files waiting for download.
	/// </summary>
	string UserBox(string user, string password)
	{
		string dir = Path.Combine(server, "box", user);
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "password"), password);
		return dir;
	}

	[Fact]
	public void DownloadsEachFileOfTheMailboxOnceOldestFirst()
	{
		string dir = UserBox("alice", "s&c=r+t");
		Pgc.Write(Path.Combine(dir, "second.pgc"), "PEN-1,VENDOR", "2.2.2.2");
		Pgc.Write(Path.Combine(dir, "first.pgc"), "PEN-1,VENDOR", "1.1.1.1");
		// first.pgc is made a minute older although written later, so download order differs from
		// write order.
		File.SetLastWriteTimeUtc(Path.Combine(dir, "first.pgc"), DateTime.UtcNow.AddMinutes(-1));

		PGCBox box = MailBox(url + "/box", "alice");
		Assert.True(box.Active);
		using (MessageBoxes boxes = new MessageBoxes())
		{
			box.DownloadPGC();
			Assert.Empty(boxes.Shown);
		}
		// Ordinal sorting puts _first before _second only through the prefix added on download,
		// which checks oldest-first order.
		string[] got = Directory.GetFiles(watch, "*.pgc");
		Array.Sort(got, StringComparer.Ordinal);
		Assert.Equal(2, got.Length);
		Assert.EndsWith("_first.pgc", got[0]);
		Assert.EndsWith("_second.pgc", got[1]);
		Assert.Equal(new[] { "2.2.2.2" }, Pgc.Addresses(got[1]));
		Assert.Empty(Directory.GetFiles(dir, "*.pgc"));
		Assert.True(box.Active);
	}

	[Fact]
	public void EachMessageOfTheServerSwitchesTheBoxOff()
	{
		// alice's password differs from the one MailBox sends, bob has no folder, and /post is not
		// a mailbox.
		UserBox("alice", "other");
		string[][] cases = {
			new[] { url + "/box", "alice", TR.Box_Err_WrongPassword },
			new[] { url + "/box", "bob", TR.Box_Err_InvalidUserID },
			new[] { url + "/post", "alice", TR.Box_Err_NoResponse },
			new[] { "", "alice", TR.Box_Err_NoURL },
			new[] { "not a url", "alice", TR.Box_Err_InvalidURL } };
		foreach (string[] c in cases)
		{
			using (MessageBoxes boxes = new MessageBoxes())
			{
				PGCBox box = MailBox(c[0], c[1]);
				box.DownloadPGC();
				// The message may appear after DownloadPGC returns, hence the wait.
				Assert.True(Pgc.WaitFor(() => boxes.Shown.Count == 1, 5));
				Assert.Equal("PGCWatcher: " + c[2], boxes.Shown[0]);
				Assert.False(box.Active);
			}
		}

		using (MessageBoxes boxes = new MessageBoxes())
		{
			// An empty user ID turns the box off without any message.
			PGCBox box = MailBox(url + "/box", "");
			box.DownloadPGC();
			Assert.False(box.Active);
			Assert.Empty(boxes.Shown);
		}
	}

	[Fact]
	public void TenFailedConnectionsInARowSwitchTheBoxOff()
	{
		using (MessageBoxes boxes = new MessageBoxes())
		{
			PGCBox box = MailBox("http://127.0.0.1:" + FreePort() + "/box", "alice");
			// Nine failed connections in a row leave the box on; the tenth shows the network
			// message and turns it off.
			for (int i = 0; i < 9; i++) box.DownloadPGC();
			Assert.True(box.Active);
			box.DownloadPGC();
			Assert.True(Pgc.WaitFor(() => boxes.Shown.Count == 1, 5));
			Assert.Equal("PGCWatcher: " + TR.Box_Err_NetworkErr, boxes.Shown[0]);
			Assert.False(box.Active);
		}
	}

	/// <summary>
	/// Runs a real watcher with a one-step interval whose registry holds only these values, so the
	/// fetched mail is processed there.
	/// </summary>
	[Fact]
	public void AWatcherWithTheBoxOnFetchesAndProcessesMail()
	{
		string home = Make.Folder();
		Pgc.Write(Path.Combine(UserBox("alice", "secret"), "mail.pgc"), "PEN-1,VENDOR", "1.2.3.4");
		System.Diagnostics.Process watcher = Pgc.Start(home, "",
			Pgc.Watcher, Pgc.Int("Enable", 1) + Pgc.Str("WatchingDir", watch),
			Box, Pgc.Int("Enable", 1) + Pgc.Int("Active", 1) + Pgc.Int("Interval", 1) + Pgc.Str("BoxURL", url + "/box")
				+ Pgc.Str("UserID", "alice") + Pgc.Str("Password", new DPTool.SymmetricEncrypt().EncryptDataForCom("secret")));
		try
		{
			// the pen is not authorised there, so the processed file is set aside
			Assert.True(Pgc.WaitFor(() => Directory.Exists(Path.Combine(watch, "未処理PGC"))
				&& Directory.GetFiles(Path.Combine(watch, "未処理PGC"), "*_mail.pgc").Length == 1, 30));
		}
		finally
		{
			// The process is ended and awaited before its home folder is deleted.
			watcher.Kill();
			watcher.WaitForExit();
			Directory.Delete(home, true);
		}
	}
}
