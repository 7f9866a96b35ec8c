using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;
using Microsoft.Win32;
using AdapterUtils;
using EditAPI;

namespace NoteViewer
{
	/// <summary>
	/// The viewer that NoteLink starts. It publishes NoteViewerNotify on the channel NoteLink
	/// connects to, keeps each book it is handed as a book file in its notes folder and shows the
	/// pages of the books it keeps. Started with /hidden, it keeps the book it is handed and closes.
	/// </summary>
	public class NoteViewerForm : Form
	{
		private FlowLayoutPanel pagesPanel;
		private Timer closeTimer;
		private bool hidden;

		[STAThread]
		static void Main(string[] args)
		{
			bool hidden = (args.Length > 0 && args[0] == "/hidden");
			NoteViewerForm form = new NoteViewerForm(hidden);

			// The same platform test as NoteLink's, so both use one kind of channel.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				ChannelServices.RegisterChannel(new IpcServerChannel(Environment.UserName + "Dnv"), false);
			}
			else
			{
				int port = 55444;
				RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Norverix\\NoteViewer");
				if (key != null)
					port = (int)key.GetValue("port", 55444);
				Hashtable properties = new Hashtable();
				properties["port"] = port;
				properties["bindTo"] = "127.0.0.1";
				ChannelServices.RegisterChannel(new TcpServerChannel(properties, null), false);
			}
			RemotingServices.Marshal(new NoteViewerNotify(form), "NoteViewerNotify");

			if (hidden)
			{
				IntPtr handle = form.Handle;
				Application.Run();
			}
			else
			{
				Application.Run(form);
			}
		}

		/// <summary>
		/// The folder of the kept book files, under the user's local application data.
		/// </summary>
		public static string NotesFolder
		{
			get
			{
				return Path.Combine(Path.Combine(Environment.GetFolderPath(
					Environment.SpecialFolder.LocalApplicationData), "NoteViewer"), "Notes");
			}
		}

		public NoteViewerForm(bool hidden)
		{
			this.hidden = hidden;
			Text = "NoteViewer";
			ClientSize = new Size(680, 520);
			pagesPanel = new FlowLayoutPanel();
			pagesPanel.Dock = DockStyle.Fill;
			pagesPanel.AutoScroll = true;
			pagesPanel.BackColor = Color.Gainsboro;
			Controls.Add(pagesPanel);
			closeTimer = new Timer();
			closeTimer.Interval = 1000;
			closeTimer.Tick += delegate { Application.Exit(); };

			if (!hidden && Directory.Exists(NotesFolder))
			{
				foreach (string file in Directory.GetFiles(NotesFolder, "*.book"))
					ShowBook(CBook.Deserialize(file));
			}
		}

		public bool ShowsWindow
		{
			get { return !hidden; }
		}

		/// <summary>
		/// Keeps the book as a book file and shows its pages; a hidden viewer closes after it.
		/// Returns the kept file's path.
		/// </summary>
		public string Keep(CBook book)
		{
			Directory.CreateDirectory(NotesFolder);
			string file = Path.Combine(NotesFolder, DateTime.Now.Ticks + ".book");
			book.Serialize(file);
			Invoke((MethodInvoker)delegate
			{
				if (hidden)
					closeTimer.Start();
				else
					ShowBook(book);
			});
			return file;
		}

		private void ShowBook(CBook book)
		{
			foreach (CPage page in book)
			{
				PictureBox picture = new PictureBox();
				picture.Size = new Size(150, 200);
				picture.Image = PageRender.Instance().CreateThumbNailBMP(page, picture.Size);
				pagesPanel.Controls.Add(picture);
			}
		}
	}

	/// <summary>
	/// The object NoteLink reaches at NoteViewerNotify.
	/// </summary>
	public class NoteViewerNotify : MarshalByRefObject, IDataReceiver, IServiceApplication, IRemoteApplication
	{
		private NoteViewerForm form;

		public NoteViewerNotify(NoteViewerForm form)
		{
			this.form = form;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Ping(out bool visible)
		{
			visible = form.ShowsWindow;
		}

		void IDataReceiver.Notify(String service, Object data)
		{
			form.Keep((CBook)data);
		}

		Object IServiceApplication.Notify(String service, Object data)
		{
			return form.Keep((CBook)data);
		}
	}
}
