/*
 * Tests the watcher's parts in-process and the watcher executable as a separate process.
 * PGCDecoder is checked for validating pen files and splitting their pages by pad file, Common for
 * registry defaults and precedence, setting files aside, deleting and rotating its log, and
 * ProgressDialog for how a dropped file is processed and how the dialog keeps its layout. The
 * start tests run the launcher with its own home folder and check the Enable setting, handling of
 * files already present and the -q and -f arguments. Every class cleans the registry or deletes
 * its folders before and after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using PGCWatcher;
using Xunit;

public class PGCDecoderTests : IDisposable
{
	readonly string dir = Make.Folder();
	public PGCDecoderTests() { Pgc.Clean(); }
	public void Dispose() { Pgc.Clean(); Directory.Delete(dir, true); }

	[Fact]
	public void ReadsAValidFileAndSplitsItsPagesByPadFile()
	{
		string pads = Make.Folder();
		// CommonPadFolder under this machine key tells the decoder where pad files live; one pad
		// names a single address, the other the range 0-50 of 11.22.33.
		Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Anoto\4.1").SetValue("CommonPadFolder", pads);
		File.WriteAllText(Path.Combine(pads, "11.22.40.1.pad"), "<pad/>");
		File.WriteAllText(Path.Combine(pads, "11.22.33.0-50.pad"), "<pad/>");

		string file = Path.Combine(dir, "pen.pgc");
		Pgc.Write(file, "PEN-1,VENDOR", "11.22.33.5", "99.1.1.1", "11.22.40.1", "11.22.33.6");
		PGCDecoder pgc = new PGCDecoder(file, new Common());
		Assert.True(pgc.IsValidPgc);
		Assert.False(pgc.NoPage);
		Assert.Equal("PEN-1,VENDOR", pgc.ManufactuarerData);

		string outDir = Make.Folder();
		pgc.SeparateByCategory(outDir);
		string[] split = Array.ConvertAll(Directory.GetFiles(outDir), Path.GetFileName);
		Array.Sort(split, StringComparer.Ordinal);
		Assert.Equal(new[] { "pen_0.pgc", "pen_1.pgc", "pen_2.pgc" }, split);
		Assert.Equal(new[] { "99.1.1.1" }, Pgc.Addresses(Path.Combine(outDir, "pen_0.pgc")));
		Assert.Equal(new[] { "11.22.33.5", "11.22.33.6" }, Pgc.Addresses(Path.Combine(outDir, "pen_1.pgc")));
		Assert.Equal(new[] { "11.22.40.1" }, Pgc.Addresses(Path.Combine(outDir, "pen_2.pgc")));
		// A split part keeps the manufacturer data of the source file.
		Assert.Equal("PEN-1,VENDOR", new PGCDecoder(Path.Combine(outDir, "pen_2.pgc"), new Common()).ManufactuarerData);
		Directory.Delete(outDir, true);
		Directory.Delete(pads, true);
	}

	[Fact]
	public void RefusesWhatIsNotAPenFileAndTellsAnEmptyOne()
	{
		string file = Path.Combine(dir, "x.pgc");
		// No addresses: still valid, but NoPage.
		Pgc.Write(file, "PEN-1,VENDOR");
		PGCDecoder empty = new PGCDecoder(file, new Common());
		Assert.True(empty.IsValidPgc);
		Assert.True(empty.NoPage);

		byte[] trailing = File.ReadAllBytes(file);
		// Any byte past the last page makes the file invalid.
		Array.Resize(ref trailing, trailing.Length + 1);   // a byte after the last page
		File.WriteAllBytes(file, trailing);
		Assert.False(new PGCDecoder(file, new Common()).IsValidPgc);
		// These bytes do not begin with the header Pgc.Write writes.
		File.WriteAllBytes(file, new byte[] { (byte)'P', (byte)'N', (byte)'G', 0, 0, 0 });
		Assert.False(new PGCDecoder(file, new Common()).IsValidPgc);
		Pgc.Write(file, "PEN-1,VENDOR", "1.2.3.4");
		byte[] truncated = File.ReadAllBytes(file);
		// Pgc.Write gives each page three data bytes, so dropping two leaves the page's data
		// short.
		Array.Resize(ref truncated, truncated.Length - 2);  // the page's data cut short
		File.WriteAllBytes(file, truncated);
		Assert.False(new PGCDecoder(file, new Common()).IsValidPgc);
		Assert.False(new PGCDecoder(Path.Combine(dir, "missing.pgc"), new Common()).IsValidPgc);
	}
}

public class CommonTests : IDisposable
{
	readonly string dir = Make.Folder();
	public CommonTests() { Pgc.Clean(); }
	public void Dispose() { Pgc.Clean(); Directory.Delete(dir, true); }

	[Fact]
	public void DefaultsAndTheUserOverTheMachine()
	{
		Common c = new Common();
		Assert.False(c.PGCWatcherEnable);
		Assert.True(c.LocalProcess);
		Assert.False(c.HttpPost);
		Assert.True(c.DelPgc);
		Assert.False(c.KeepDlgDisplay);
		Assert.False(c.PGCBoxEnable);
		Assert.Equal("", c.PostUrl);
		Assert.Equal("", c.WatchDir);

		using (RegistryKey lm = Registry.LocalMachine.CreateSubKey(Pgc.Watcher))
		{
			lm.SetValue("HttpPost", 1);
			lm.SetValue("PostUrl", "http://127.0.0.1:1/machine");
		}
		// A user value overrides the machine value of the same name, here turning HttpPost off,
		// while PostUrl, set only for the machine, is taken from there; WatchDir gains a trailing
		// backslash.
		Pgc.Set(Pgc.Watcher, "HttpPost", 0);
		Pgc.Set(Pgc.Watcher, "WatchingDir", dir);
		c = new Common();
		Assert.False(c.HttpPost);
		Assert.Equal("http://127.0.0.1:1/machine", c.PostUrl);
		Assert.Equal(dir + "\\", c.WatchDir);
	}

	[Fact]
	public void SetAsideNeverOverwritesAndNoDeletePgcKeepsFiles()
	{
		Pgc.Set(Pgc.Watcher, "WatchingDir", dir);
		Common c = new Common();
		string file = Path.Combine(dir, "a.pgc");
		File.WriteAllText(file, "first");
		// The second copy must not overwrite the first, so it gets another name that still ends in
		// a.pgc.
		c.LeavePGC(file);
		File.WriteAllText(file, "second");
		c.LeavePGC(file);
		string[] leftFiles = Directory.GetFiles(Path.Combine(dir, "未処理PGC"));
		Assert.Equal(2, leftFiles.Length);
		Assert.Contains(leftFiles, f => Path.GetFileName(f) == "a.pgc" && File.ReadAllText(f) == "first");
		Assert.Contains(leftFiles, f => Path.GetFileName(f) != "a.pgc" && f.EndsWith("a.pgc") && File.ReadAllText(f) == "second");

		File.WriteAllText(file, "kept");
		// NoDeletePgc is changed after Common was built and still takes effect, so DeletePGC reads
		// it at each call.
		Pgc.Set(Pgc.Watcher, "NoDeletePgc", 1);
		c.DeletePGC(file);
		Assert.True(File.Exists(file));
		Pgc.Set(Pgc.Watcher, "NoDeletePgc", 0);
		c.DeletePGC(file);
		Assert.False(File.Exists(file));
	}

	[Fact]
	public void NotifyLogRotatesPast20000Bytes()
	{
		string log0 = Path.Combine(Path.GetTempPath(), "PGCWatcher_0.log"), log1 = Path.Combine(Path.GetTempPath(), "PGCWatcher_1.log");
		File.Delete(log0);
		File.Delete(log1);
		Common c = new Common();
		c.NotifyLogOutput("short line");
		Assert.EndsWith(" short line", File.ReadAllText(log1).TrimEnd());
		// Going past 20000 bytes moves PGCWatcher_1.log to PGCWatcher_0.log and leaves no _1 until
		// the next line is written.
		c.NotifyLogOutput(new string('x', 20000));
		Assert.False(File.Exists(log1));
		Assert.Contains("short line", File.ReadAllText(log0));
		c.NotifyLogOutput("next");
		Assert.EndsWith(" next", File.ReadAllText(log1).TrimEnd());

		// DataLog 0 under DockingDirector stops a newly built Common from logging.
		Pgc.Set(Pgc.Settings + @"\DockingDirector", "DataLog", 0);
		new Common().NotifyLogOutput("not written");
		Assert.DoesNotContain("not written", File.ReadAllText(log1));
	}
}

public class ProgressDialogTests : IDisposable
{
	readonly string watch = Make.Folder();
	/// <summary>
	/// One name per test instance, so repeated Process calls in a test overwrite the same file.
	/// </summary>
	readonly string name = "t" + Guid.NewGuid().ToString("N");
	ProgressDialog dialog;

	public ProgressDialogTests()
	{
		Pgc.Clean();
		Pgc.Set(Pgc.Watcher, "WatchingDir", watch);
	}

	public void Dispose()
	{
		if (dialog != null) { dialog.Dispose(); }
		Pgc.Clean();
		Directory.Delete(watch, true);
	}

	/// <summary>
	/// Writes the pen file, runs a fresh dialog on it and returns the status label's text.
	/// </summary>
	string Process(string manufacturerData, params string[] addresses)
	{
		string file = Path.Combine(watch, name + ".pgc");
		Pgc.Write(file, manufacturerData, addresses);
		dialog = new ProgressDialog(new Common());
		dialog.StartProcess(name + ".pgc", file);
		Application.DoEvents();
		return ((Label)Pgc.Get(dialog, "CommentText")).Text;
	}

	string SetAside(string fileName)
	{
		return Path.Combine(Path.Combine(watch, "未処理PGC"), fileName);
	}

	[Fact]
	public void AnInvalidFileIsSetAside()
	{
		File.WriteAllText(Path.Combine(watch, name + ".pgc"), "not a pen file");
		dialog = new ProgressDialog(new Common());
		dialog.StartProcess(name + ".pgc", Path.Combine(watch, name + ".pgc"));
		Assert.Equal("PGCファイルが不正です。", ((Label)Pgc.Get(dialog, "CommentText")).Text);
		Assert.True(File.Exists(SetAside(name + ".pgc")));
		// The close button is enabled again once processing has failed.
		Assert.True(((Button)Pgc.Get(dialog, "CloseBtn")).Enabled);
	}

	[Fact]
	public void APenWhoseManufacturerDataIsNotAuthorisedIsSetAside()
	{
		Assert.Equal("このデジタルペンは利用できません。", Process("PEN-1,VENDOR", "1.2.3.4"));
		Assert.True(File.Exists(SetAside(name + ".pgc")));

		Pgc.AuthorisePen("PEN-1", "VENDOR");
		// With Key1 and Key2 registered, both parts of the manufacturer data must match them; a
		// different second part or a missing one is refused.
		Assert.Equal("このデジタルペンは利用できません。", Process("PEN-1,OTHER", "1.2.3.4"));
		Assert.Equal("このデジタルペンは利用できません。", Process("PEN-1", "1.2.3.4"));
	}

	[Fact]
	public void AnAuthorisedPensFileIsDeletedWhenEmptyAndSplitOtherwise()
	{
		Pgc.AuthorisePen("PEN-1", "VENDOR");
		// An authorised but empty file is only reported and deleted.
		Assert.Equal("PGCファイルにデータが含まれていません。", Process("PEN-1,VENDOR"));
		Assert.False(File.Exists(Path.Combine(watch, name + ".pgc")));

		// pages with no pad go to the web server; with HttpPost off they are set aside
		Assert.Equal("処理完了", Process("PEN-1,VENDOR", "1.2.3.4"));
		Assert.False(File.Exists(Path.Combine(watch, name + ".pgc")));
		Assert.Equal(new[] { "1.2.3.4" }, Pgc.Addresses(SetAside(name + "_0.pgc")));
		ListView results = (ListView)Pgc.Get(dialog, "ResultsView");
		Assert.Equal("不明", results.Items[0].SubItems[0].Text);
		Assert.Equal("対応するアプリケーションが見つかりません。", results.Items[0].SubItems[1].Text);
		// The result row is also written to the notify log.
		Assert.Contains("不明 対応するアプリケーションが見つかりません。", File.ReadAllText(Path.Combine(Path.GetTempPath(), "PGCWatcher_1.log")));
		Assert.True(dialog.Visible);   // an error keeps the dialog shown
	}

	[Fact]
	public void ResultsCopyClosingAndTheSavedLayout()
	{
		dialog = new ProgressDialog(new Common());
		dialog.Show();
		Application.DoEvents();
		Button results = (Button)Pgc.Get(dialog, "ResultBtn");
		Assert.False(dialog.ShowDetails);
		results.PerformClick();
		Assert.True(dialog.ShowDetails);
		Assert.Equal("<< 結果", results.Text);
		// A newly built dialog shows the same button text, so the details state is saved.
		Assert.Equal("<< 結果", ((Button)Pgc.Get(new ProgressDialog(new Common()), "ResultBtn")).Text);

		ListView view = (ListView)Pgc.Get(dialog, "ResultsView");
		view.Items.Add(new ListViewItem(new[] { "転送", "done" }));
		((Button)Pgc.Get(dialog, "CopyBtn")).PerformClick();
		// Copy writes each row's columns joined by a space, one line per row.
		Assert.Equal("転送 done" + Environment.NewLine, Clipboard.GetText());

		((Button)Pgc.Get(dialog, "CloseBtn")).Enabled = false;   // as while a file is processed
		dialog.Close();
		Assert.False(dialog.IsDisposed);
		((Button)Pgc.Get(dialog, "CloseBtn")).Enabled = true;
		dialog.Left = 40;
		dialog.Top = 30;
		view.Columns[0].Width = 123;
		dialog.Close();

		// Position and column width set before closing are restored by the next dialog.
		dialog = new ProgressDialog(new Common());
		dialog.Show();
		Application.DoEvents();
		Assert.Equal(new System.Drawing.Point(40, 30), dialog.Location);
		Assert.Equal(123, ((ListView)Pgc.Get(dialog, "ResultsView")).Columns[0].Width);
	}
}

public class PGCWatcherStartTests : IDisposable
{
	readonly string home = Make.Folder();
	public void Dispose() { Directory.Delete(home, true); }

	[Fact]
	public void EndsWhenNotEnabled()
	{
		// With Enable 0 the process ends on its own.
		Process p = Pgc.Start(home, "", Pgc.Watcher, Pgc.Int("Enable", 0) + Pgc.Str("WatchingDir", home));
		Assert.True(p.WaitForExit(20000));
	}

	[Fact]
	public void SetsAsideWhatIsThereAndWatchesTheFolder()
	{
		string watch = Path.Combine(home, "pen");
		Directory.CreateDirectory(watch);
		File.WriteAllText(Path.Combine(watch, "before.pgc"), "already there");
		Process p = Pgc.Start(home, "", Pgc.Watcher, Pgc.Int("Enable", 1) + Pgc.Int("LogMode", 1) + Pgc.Str("WatchingDir", watch));
		try
		{
			Assert.True(Pgc.WaitFor(() => File.Exists(Path.Combine(watch, "未処理PGC", "before.pgc")), 20));
			// Watching waits for a log line written after the files already present were handled.
			Assert.True(Pgc.Watching(home));   // the watcher starts only after the files already there are set aside
			File.WriteAllText(Path.Combine(watch, "dropped.pgc"), "not a pen file");
			Assert.True(Pgc.WaitFor(() => File.Exists(Path.Combine(watch, "未処理PGC", "dropped.pgc")), 20));
			Assert.False(p.HasExited);
		}
		finally
		{
			p.Kill();
		}
	}

	[Fact]
	public void ASecondStartStopsReplacesOrLeavesTheFirst()
	{
		string watch = Path.Combine(home, "pen"), aside = Path.Combine(watch, "未処理PGC");
		Directory.CreateDirectory(watch);
		string settings = Pgc.Int("Enable", 1) + Pgc.Int("LogMode", 1) + Pgc.Str("WatchingDir", watch);
		// Every start shares the home folder, hence the same registry and debug log; each start
		// deletes that log, so watching waits for the newest process's line.
		Func<string, Process> start = args => Pgc.Start(home, args, Pgc.Watcher, settings);
		Func<string, bool> watching = file =>
		{
			Assert.True(Pgc.Watching(home));
			File.WriteAllText(Path.Combine(watch, file), "not a pen file");
			return Pgc.WaitFor(() => File.Exists(Path.Combine(aside, file)), 20);
		};

		Process first = start("");
		Process replacing = null;
		try
		{
			Assert.True(watching("1.pgc"));
			// A second start with no argument ends and leaves the first running.
			Assert.True(start("").WaitForExit(20000));      // no argument: ends, the first runs on
			Assert.False(first.HasExited);
			Assert.True(start("-q").WaitForExit(20000));    // -q: stops the first and ends
			Assert.True(first.WaitForExit(10000));

			first = start("");
			Assert.True(watching("2.pgc"));
			// -f stops the running watcher and keeps watching itself.
			replacing = start("-f");                        // -f: stops the first and takes its place
			Assert.True(first.WaitForExit(20000));
			Assert.True(watching("3.pgc"));
			Assert.False(replacing.HasExited);
			replacing.Kill();
			replacing.WaitForExit();

			Assert.True(start("-q").WaitForExit(20000));    // -q with none running: ends
		}
		finally
		{
			if (!first.HasExited) first.Kill();
			if (replacing != null && !replacing.HasExited) replacing.Kill();
		}
	}
}
