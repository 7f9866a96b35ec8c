/*
 * Drives NoteLink against real NoteViewer processes run with mono from the test assembly's folder.
 * Each test gets a scratch data home with no user settings, and the viewer's path and port are put
 * in the machine key; Dispose kills every viewer and removes the keys and the folder. Kept lists
 * the book files the viewer stored, and Ping tells whether a viewer answers and whether it shows.
 * MessageBoxes closes and records the message boxes shown along the way. Viewers reads the /proc
 * file system to find the viewer processes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Anoto.Notification;
using EditAPI;
using Microsoft.Win32;
using DragStrokes = NoteViewer.DragStrokes;
using NoteViewerNotify = NoteViewer.NoteViewerNotify;
using Xunit;

/// <summary>Closes the message boxes a call shows, and keeps their captions and texts.</summary>
class MessageBoxes : IDisposable
{
	/// <summary>
	/// Filled from the polling thread and read by the test, hence the lock on each add.
	/// </summary>
	public readonly System.Collections.Generic.List<string> Shown = new System.Collections.Generic.List<string>();
	volatile bool done;
	readonly Thread thread;

	public MessageBoxes()
	{
		thread = new Thread(() =>
		{
			while (!done)
			{
				foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
				{
					// Takes forms of type MessageBoxForm whose handle exists, reads their text
					// from the private msgbox_text field and closes them through BeginInvoke on
					// their own thread.
					if (f.GetType().Name != "MessageBoxForm" || !f.IsHandleCreated) continue;
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					lock (Shown) Shown.Add(f.Text + ": " + text.GetValue(f));
					f.BeginInvoke((MethodInvoker)f.Close);
				}
				Thread.Sleep(100);
			}
		});
		thread.IsBackground = true;
		thread.Start();
	}

	/// <summary>
	/// Stops the loop and waits for it, so no polling outlives the test.
	/// </summary>
	public void Dispose() { done = true; thread.Join(); }
}

public class NoteLinkTests : IDisposable
{
	const string Viewer = @"SOFTWARE\Norverix\NoteViewer";
	readonly string data = Make.Folder();
	readonly string bin = Path.GetDirectoryName(typeof(NoteViewerNotify).Assembly.Location);

	public NoteLinkTests()
	{
		// the viewer keeps its books under the local application data that it inherits
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
		// Each test starts without user settings, so the ShowDNVWhenLocalSyncDone default applies
		// unless the test writes the value.
		Make.DeleteKey(Registry.CurrentUser, @"SOFTWARE\Norverix");
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Viewer))
		{
			k.SetValue("path", bin + "/");
			k.SetValue("port", 55471);
			k.Flush();   // the viewer process reads it from Mono's registry files
		}
	}

	public void Dispose()
	{
		foreach (Process p in Viewers()) { p.Kill(); p.WaitForExit(); }
		Make.DeleteKey(Registry.CurrentUser, @"SOFTWARE\Norverix");
		Make.DeleteKey(Registry.LocalMachine, @"SOFTWARE\Norverix");
		Registry.LocalMachine.Flush();
		Directory.Delete(data, true);
	}

	/// <summary>The running viewers, by their command line (Mono names a child of the test host mono-sgen).</summary>
	static Process[] Viewers()
	{
		return Array.FindAll(Process.GetProcesses(), p =>
		{
			// A cmdline that fails to read with an IOException counts as no viewer.
			try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("NoteViewer.exe"); }
			catch (IOException) { return false; }
		});
	}

	string[] Kept() { string d = Path.Combine(data, "NoteViewer/Notes"); return Directory.Exists(d) ? Directory.GetFiles(d) : new string[0]; }

	static CBook Book(string id)
	{
		CBook book = new CBook();
		book.AddPage(Make.Page(id, Make.Stroke(1, 10, 10, 50, 60)));
		return book;
	}

	Process StartViewer(string args)
	{
		ProcessStartInfo psi = new ProcessStartInfo("mono", "NoteViewer.exe " + args);
		psi.WorkingDirectory = bin;
		psi.UseShellExecute = false;
		Process p = Process.Start(psi);
		bool visible;
		// Returns only once a new NoteLink's Ping succeeds, within the limit of 20 given to
		// Pgc.WaitFor.
		Assert.True(Pgc.WaitFor(() => new NoteLink.NoteLink().Ping(out visible), 20));
		return p;
	}

	[Fact]
	public void DataNotificationStartsAHiddenOrAVisibleViewerThatKeepsTheBook()
	{
		// With 0 the viewer starts hidden: it keeps the book and then closes, which the Ping loop
		// below waits for.
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Norverix\Adapters")) k.SetValue("ShowDNVWhenLocalSyncDone", 0);
		IDataReceiver link = new NoteLink.NoteLink();
		bool visible;
		link.Notify(link.Category, Book("1.1.1.1"));
		Assert.Equal("1.1.1.1", CBook.Deserialize(Assert.Single(Kept())).GetPage(0).Id);
		Assert.True(Pgc.WaitFor(() => !new NoteLink.NoteLink().Ping(out visible), 10));   // the hidden viewer closed

		// without the setting the viewer is shown, and the setting is written with that default
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Norverix\Adapters")) k.DeleteValue("ShowDNVWhenLocalSyncDone");
		link.Notify(link.Category, Book("2.2.2.2"));
		Assert.Equal(2, Kept().Length);
		Assert.True(new NoteLink.NoteLink().Ping(out visible));
		Assert.True(visible);
		// The shown viewer keeps running, and NoteLink has written the setting as 1.
		using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Norverix\Adapters")) Assert.Equal(1, k.GetValue("ShowDNVWhenLocalSyncDone"));

		// a second notification reaches the running viewer
		link.Notify(link.Category, Book("3.3.3.3"));
		Assert.Equal(3, Kept().Length);
		// The third book reaches that same viewer: three files are kept and there is one viewer
		// process.
		Assert.Single(Viewers());
	}

	[Fact]
	public void ServiceNotificationStartsAVisibleViewerAndAnswersWithTheKeptFile()
	{
		IServiceApplication link = new NoteLink.NoteLink();
		// The service answer is the path of the file the viewer kept.
		string kept = (string)link.Notify(link.Service, Book("4.4.4.4"));
		Assert.Equal(Assert.Single(Kept()), kept);
		Assert.Equal("4.4.4.4", CBook.Deserialize(kept).GetPage(0).Id);
		bool visible;
		Assert.True(new NoteLink.NoteLink().Ping(out visible));
		Assert.True(visible);
	}

	[Fact]
	public void PingTellsWhetherAViewerRunsAndShows()
	{
		bool visible;
		Assert.False(new NoteLink.NoteLink().Ping(out visible));
		Process hidden = StartViewer("/hidden");
		Assert.True(new NoteLink.NoteLink().Ping(out visible));
		// /hidden gives a viewer that answers Ping but is not visible; with no argument the viewer
		// is visible.
		Assert.False(visible);
		hidden.Kill();
		hidden.WaitForExit();
		StartViewer("");
		Assert.True(new NoteLink.NoteLink().Ping(out visible));
		Assert.True(visible);
	}

	[Fact]
	public void AViewerThatCannotStartShowsTheMessageAndTheCallReturns()
	{
		// The viewer path points at a missing folder, so no viewer can start; both calls must
		// still return, the service call with null, and each shows one box.
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Viewer)) k.SetValue("path", Path.Combine(data, "missing/"));
		using (MessageBoxes boxes = new MessageBoxes())
		{
			((IDataReceiver)new NoteLink.NoteLink()).Notify("anoto::notepad", Book("1.1.1.1"));
			Assert.Null(((IServiceApplication)new NoteLink.NoteLink()).Notify("anoto::all", Book("1.1.1.1")));
			// The boxes are caught on another thread, so the test waits until both are recorded.
			Assert.True(Pgc.WaitFor(() => boxes.Shown.Count == 2, 5));
			Assert.StartsWith("NoteLink Error: The notes could not be handed to NoteViewer.", boxes.Shown[0]);
			Assert.StartsWith("NoteLink Error: The service request could not be handed to NoteViewer.", boxes.Shown[1]);
		}
	}

	[Fact]
	public void AppCultureAndTheLogSettings()
	{
		CultureInfo before = Thread.CurrentThread.CurrentUICulture;
		// NoteLink's constructor is expected to set the thread's UI culture from AppCulture and,
		// given the Debug file log values, to write NoteLink.log into the data folder.
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Norverix\NoteViewer")) k.SetValue("AppCulture", "ja-JP");
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Norverix\NoteViewer\Debug"))
		{
			k.SetValue("fileloglevel", 1);
			k.SetValue("filelogfolder", data);
		}
		NoteLink.NoteLink link = new NoteLink.NoteLink();
		try
		{
			Assert.Equal("ja-JP", Thread.CurrentThread.CurrentUICulture.Name);
			Assert.Contains("NoteLink started", File.ReadAllText(Path.Combine(data, "NoteLink.log")));
		}
		finally
		{
			// Removes and closes the listener and restores the culture, so later tests on this
			// thread neither log to the file nor run in ja-JP.
			Trace.Listeners.Remove(link.traceListener);
			link.traceListener.Close();
			Thread.CurrentThread.CurrentUICulture = before;
		}
	}
}

public class DragStrokesTests
{
	[Fact]
	public void CarriesThePageTheSelectionTheOffsetAndTheSender()
	{
		Bitmap selected = new Bitmap(4, 3);
		// One red pixel in a 4x3 bitmap lets the round trip show both content and size; a null
		// bitmap must stay null.
		selected.SetPixel(1, 2, Color.Red);
		DragStrokes drag = new DragStrokes(Make.Page("1.2.3.4", Make.Stroke(1, 1, 1)), selected, new SizeF(2.5f, -1), "page view");

		BinaryFormatter f = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();
		f.Serialize(ms, drag);
		ms.Position = 0;
		DragStrokes back = (DragStrokes)f.Deserialize(ms);

		Assert.Equal("1.2.3.4", back.Page.Id);
		Assert.Equal(new SizeF(2.5f, -1), back.DragOffset);
		Assert.Equal("page view", back.Sender);
		Assert.Equal(Color.Red.ToArgb(), back.SelectedBitmap.GetPixel(1, 2).ToArgb());
		Assert.Equal(new Size(4, 3), back.SelectedBitmap.Size);
		Assert.Null(new DragStrokes(null, null, SizeF.Empty, null).SelectedBitmap);
	}
}
