/*
 * Passes notifications that COM clients deliver to this component on to a separate viewer process
 * over .NET Remoting, and starts that process when needed. The installer class registers the
 * assembly for COM. Each incoming Notify first runs StartNoteViewer, which pings the viewer and
 * launches its executable if the ping fails. It then registers a client channel, connects a proxy
 * to the URL from GetServerUrl, forwards the call and unregisters the channel in a finally block.
 * Named pipes are used on NT-family systems and TCP elsewhere, and logging, culture and viewer
 * options come from registry values.
 */
using System;
using System.Resources;
using System.ComponentModel;
using System.Configuration.Install;
using System.Threading;
using System.Windows.Forms;
using Anoto.Notification;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using System.IO;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;
using System.Diagnostics;

using System.Globalization;


namespace NoteViewer
{
    /// <summary>
    /// Marked RunInstaller so that installer tools pick this class up; it registers the whole
    /// assembly for COM on install and removes that registration on uninstall.
    /// </summary>
    [RunInstaller(true)]
    public class NoteLinkInstall : Installer
    {
		public override void Install( System.Collections.IDictionary stateSaver ) 
		{
			base.Install( stateSaver );

            RegistrationServices registration = new RegistrationServices();
            // SetCodeBase writes the assembly's file location into the COM registration, so COM
            // clients can load it from its install folder and not only from the global assembly
            // cache. A false result becomes an InstallException, which fails the install step.
            if ( false == registration.RegisterAssembly( this.GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase ) )
            {
                throw new InstallException( "Failed To Register NoteLink for COM" );
            }
		}
		public override void Uninstall( System.Collections.IDictionary savedState ) 
		{
            base.Uninstall( savedState );

            RegistrationServices registration = new RegistrationServices();
            // Mirrors Install: a false result also throws, so a failed unregistration stops the
            // uninstall.
            if ( false == registration.UnregisterAssembly( this.GetType().Assembly ) )
            {
                throw new InstallException( "Failed To Unregister NoteLink for COM" );
            }
		}						
    }
}

namespace NoteLink
{
    /// <summary>
    /// ClassInterfaceType.None generates no automatic class interface, so COM clients reach this
    /// object only through the interfaces it implements; the ProgId and Guid are the identities
    /// written by the installer's registration.
    /// </summary>
    [ClassInterface( ClassInterfaceType.None ),
    ProgId("NoteViewer.NoteLink"), Guid("888E7F92-0801-4c4d-A70B-3875DB5225F5")]	
    public class NoteLink : IDataReceiver, IServiceApplication 
    {
	    /// <summary>
	    /// Assigned only at the end of the constructor; both Notify methods read their error texts
	    /// from it.
	    /// </summary>
	    private ResourceManager notelinkStrings;
        /// <summary>
        /// Created only when file logging is enabled, and closed by the finalizer.
        /// </summary>
        public TextWriterTraceListener traceListener = null;

        //---------------------------------------------------
        // Constructor and destructor
        //---------------------------------------------------

        public NoteLink()
        {
            Trace.WriteLine("-->NoteLink.NoteLink");
            try
            {

                // Runs first so that the trace lines which follow reach the log file when logging
                // is turned on.
                InitLogFile();

                Trace.WriteLine("NoteLink started: " + DateTime.Now.ToString());
                Trace.WriteLine("OS: " + Environment.OSVersion.ToString());
                Trace.WriteLine("Runtime: " + Environment.Version.ToString());
                Trace.WriteLine("Machine: " + Environment.MachineName + " User: " + Environment.UserName);


                // Culture is set before the resource manager is created; GetString calls without
                // an explicit culture resolve against the calling thread's CurrentUICulture at
                // lookup time.
                SetCulture();
                
                notelinkStrings = 
                    new ResourceManager("NoteLink.NoteLinkStrings", typeof(NoteLink).Assembly);
            }
            catch(Exception e)
            {
                // Constructor failures are logged and shown but not rethrown, so the COM object is
                // still created.
                Trace.WriteLine("   Exception: " + e.ToString());
                MessageBox.Show(e.ToString(), "NoteLink Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Trace.WriteLine("<--NoteLink.NoteLink");
        }
        
        /// <summary>
        /// Runs at garbage collection, not at a fixed point; it writes a closing line, flushes, and
        /// closes the listener and the file stream it wraps.
        /// </summary>
        ~NoteLink()
        {
            Trace.WriteLine("-->NoteLink.~NoteLink");            
            Trace.WriteLine("NoteLink closed: " + DateTime.Now.ToString());            
            Trace.WriteLine("");
            Trace.Flush();
            if (null != traceListener) 
                traceListener.Close();
            Trace.WriteLine("<--NoteLink.~NoteLink");
        }

        //---------------------------------------------------
        // Implementation of IDataReceiver
        //---------------------------------------------------

        void IDataReceiver.Notify(String service, Object data) 
        {
            Trace.WriteLine("-->NoteLink.IDataReceiver.Notify");
            try
            {
                // The viewer is asked to be visible unless the registry option says otherwise. The
                // result of StartNoteViewer is not checked: if the viewer still does not answer,
                // the remote Notify below throws and ends in the error box.
                StartNoteViewer( GetShowDNVWhenLocalSyncDone(), 30 );                                

                IChannel channel;
                // StartNoteViewer has already unregistered the channels its pings used, so this
                // registration does not overlap them.
                RegisterChannel(out channel);
                try
                {
                    Trace.WriteLine("   Connect");

                    // Connect only builds a proxy for the URL; nothing is sent until the Notify
                    // call, which is where an unreachable viewer shows up as an exception.
                    MarshalByRefObject obj =
                        (MarshalByRefObject)RemotingServices.Connect
                        ( typeof(NoteViewer.IDataReceiver), GetServerUrl());

                    NoteViewer.IDataReceiver remDataReceiver = obj as NoteViewer.IDataReceiver;

                    Trace.WriteLine("   Call remote Notify");

                    remDataReceiver.Notify(service, data);
            
                    Trace.WriteLine("   Notify Ok");
                }
                finally
                {
                    // Unregistered in finally so that a failed remote call does not leave the
                    // channel registered for the next notification.
                    UnregisterChannel(channel);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("   Exception: " + e.ToString());
                // Errors reach the user as a message box with localized text plus the exception
                // message; nothing is rethrown to the COM caller.
                MessageBox.Show(notelinkStrings.GetString("DataErrorText") +
                    "\n" + e.Message, 
                    notelinkStrings.GetString("DataErrorCaption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Trace.WriteLine("<--NoteLink.IDataReceiver.Notify");
        }
        
        String IDataReceiver.Category 
        {
            get 
            {
                return "anoto::notepad";
            }
        }

        //---------------------------------------------------
        // Implementation of IServiceApplication
        //---------------------------------------------------

        Object IServiceApplication.Notify(String service, Object data) 
        {
            Trace.WriteLine("-->NoteLink.IServiceApplication.Notify");
            Object result = null;
            try
            {
                // Unlike the data path, this path always asks for a visible viewer.
                StartNoteViewer( true, 30 );                      

                IChannel channel;
                RegisterChannel(out channel);
                try
                {
                    Trace.WriteLine("   Connect");

                    MarshalByRefObject obj =
                        (MarshalByRefObject)RemotingServices.Connect
                        ( typeof(NoteViewer.IServiceApplication), GetServerUrl());

                    NoteViewer.IServiceApplication remServiceApplication = obj as NoteViewer.IServiceApplication;

                    Trace.WriteLine("   Call remote Notify");

                    // The viewer's return value is passed back to the caller; on any exception the
                    // method returns null.
                    result = remServiceApplication.Notify(service, data);
            
                    Trace.WriteLine("   Notify Ok");
                }
                finally
                {
                    UnregisterChannel(channel);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("   Exception: " + e.ToString());
                MessageBox.Show(notelinkStrings.GetString("ServiceErrorText") +
                    "\n" + e.Message, 
                    notelinkStrings.GetString("ServiceErrorCaption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            Trace.WriteLine("<--NoteLink.IServiceApplication.Notify");
            return result;
        }

        String IServiceApplication.Service
        {
            get 
            {
                return "anoto::all";
            }
        }

        //---------------------------------------------------
        // Ping, check if noteviewer is running
        //---------------------------------------------------

        public bool Ping(out bool visible)
        {
            Trace.WriteLine("-->NoteLink.Ping");
            // Returns true only when the remote Ping completes. Any failure in channel setup,
            // connection or the call leaves both success and visible false; otherwise visible
            // carries the viewer's own answer.
            bool success = false;
            visible = false;
            try
            {
                IChannel channel;
                RegisterChannel(out channel);
                try
                {
                    Trace.WriteLine("   Connect");
                    MarshalByRefObject obj =
                        (MarshalByRefObject)RemotingServices.Connect
                        ( typeof(NoteViewer.IRemoteApplication), GetServerUrl());

                    NoteViewer.IRemoteApplication remApp = obj as NoteViewer.IRemoteApplication;

                    Trace.WriteLine("   Call remote Ping");

                    remApp.Ping(out visible);
            
                    Trace.WriteLine("   Ping Ok");
                    success = true;
                }
                finally
                {
                    UnregisterChannel(channel);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("   Exception: " + e.Message + " " + e.ToString());
                success = false;
            }

            Trace.WriteLine("<--NoteLink.Ping");

            return success;
        }

        /// <summary>
        /// Reads a per-user option where a stored 0 gives false and any other integer gives true.
        /// An absent value is written back as 1. Any exception, including a missing key, yields
        /// true.
        /// </summary>
        private bool GetShowDNVWhenLocalSyncDone()
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser;                
                // Opened writable, so that a missing value can be written back.
                RegistryKey sk = rk.OpenSubKey("SOFTWARE\\Norverix\\Adapters", true);
                
                Object val = sk.GetValue("ShowDNVWhenLocalSyncDone");
                if (null == val)
                {
                    sk.SetValue("ShowDNVWhenLocalSyncDone", 1);
                    val = 1;
                }
                sk.Close();
                // The cast unboxes an int; a value stored as a string throws here and lands in the
                // catch, giving true.
                if ((int)val == 0)
                    return false;
                else
                    return true;
            }
            catch(Exception)
            {
                return true;
            }
        }
        //---------------------------------------------------
        // StartNoteViewer, if not running
        //---------------------------------------------------

        public bool StartNoteViewer(bool visible, int pingSec)
        {
            string noteViewerPath = "";

            Trace.WriteLine("-->NoteLink.StartNoteViewer");

            Trace.WriteLine("   ShowDNV: " + visible.ToString() + " PingSec: " + pingSec.ToString());       
     
            //----------------------------------------------
            // NoteViewer started?
            //----------------------------------------------      

            bool visiblePing;
            bool isRunning = Ping(out visiblePing);            

            if (isRunning == true)
            {
                if (visible == true && visiblePing == false)
                {
                    // NoteViewer start invisible in Tray. Wait for close.
                    Trace.WriteLine("   Noteviewer is running invisible, wait for shutdown");
                    // Forcing isRunning to false sends control into the start branch below once
                    // the 5-second pause ends.
                    isRunning = false;
                    Thread.Sleep(5000);
                }
            }

            if (isRunning == false)
            {
                //----------------------------------------------
                // Start NoteViewer
                //----------------------------------------------
                Process proc = null;
                Trace.WriteLine("   Noteviewer is not running");

                // Find install path
                // First default
                noteViewerPath = Path.GetDirectoryName(typeof(NoteLink).Assembly.Location);
                try 
                {		
                    RegistryKey regRK, regSK;
                    regRK = Registry.LocalMachine;	
                    regSK = regRK.OpenSubKey("SOFTWARE\\Norverix\\NoteViewer");
                    // The registry "path" value replaces the assembly-folder default; if the key
                    // is missing, the exception is logged and the default stays.
                    noteViewerPath = (string)(regSK.GetValue("path", noteViewerPath));
                    regSK.Close();
                }
                catch(Exception e) 
                {	        
                    Trace.WriteLine("   Exception: " + e.Message);                                
                }

                // Add NoteViewer.exe
                if (noteViewerPath.EndsWith(@"\"))
                    noteViewerPath += "NoteViewer.exe";
                else
                    noteViewerPath += @"\NoteViewer.exe";

                // For example, "C:\Apps\Viewer" becomes "C:\Apps\Viewer\NoteViewer.exe", while
                // "C:\Apps\Viewer\" only gets the file name appended.
                Trace.WriteLine("   Noteviewer path: " + noteViewerPath);

                // Start NoteViewer
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = noteViewerPath;                  
                // "/hidden" is passed only when a hidden start is requested.
                if (!visible) 
                    startInfo.Arguments = "/hidden";
                    
                Trace.WriteLine("   Start: " + startInfo.FileName + " " + startInfo.Arguments);
          
                // A failure to launch the executable throws out of this method to the calling
                // Notify, whose catch shows the error.
                proc = Process.Start(startInfo);
                // Blocks until the new process's message loop is idle; the handle is then closed,
                // which leaves the process itself running.
                bool waitSuccess = proc.WaitForInputIdle();
                Trace.WriteLine("   WaitForInputIdle: " + waitSuccess.ToString());
                proc.Close();
        
                Trace.WriteLine("   Wait 5 sec"); 
                // After this fixed pause the loop pings once a second, up to pingSec times. With
                // pingSec 30 the wait is at most about 35 seconds plus ping time; with 0 or less
                // no ping is made and false is returned.
                Thread.Sleep(5000); 
            
                // Wait a little longer, and try again
                while (pingSec-- > 0) 
                {
                    Trace.WriteLine("   Wait 1 sec"); 
                    Thread.Sleep(1000); 
                    isRunning = Ping(out visiblePing);
                    if (isRunning)
                        break;
                }
            }

            Trace.WriteLine("<--NoteLink.StartNoteViewer");
            // When no start was needed, this is the result of the first ping unchanged.
            return isRunning;
        }  

        //---------------------------------------------------
        // Culture from registry to current thread
        //---------------------------------------------------

        public void SetCulture()
        {
            // Only the thread's UI culture is changed, from the per-user AppCulture value; the
            // formatting culture is left alone and just logged. An empty value keeps the current
            // culture, an unknown name is caught as ArgumentException, and a missing key fails on
            // nk and lands in the outer catch.
            Trace.WriteLine("-->NoteLink.SetCulture");
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                RegistryKey nk =
                rk.OpenSubKey("SOFTWARE\\Norverix\\NoteViewer");

                string culture = "";

                if (nk.GetValue("AppCulture") != null)
                {
                    culture = nk.GetValue("AppCulture").ToString();
                    Trace.WriteLine("   Registry setting: " + culture);
                    if ( culture != "" )
                    {
                        try
                        {
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                        }
                        catch(ArgumentException e)
                        {
                            Trace.WriteLine("   Exception: " + e.Message);   
                        }
                    }
                }
                nk.Close();

            }
            catch(Exception e)
            {
                Trace.WriteLine("   Exception: " + e.Message);   
            }

            Trace.WriteLine("   Current ui culture: " + Thread.CurrentThread.CurrentUICulture.ToString());
            Trace.WriteLine("   Current culture: " + Thread.CurrentThread.CurrentCulture.ToString());

            Trace.WriteLine("<--NoteLink.SetCulture");
        }         

        //---------------------------------------------------
        // Logging
        //---------------------------------------------------

        private bool WriteLog()
        {
            // Logging is on when fileloglevel holds any nonzero integer, so 2 gives true and 0
            // gives false.
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                RegistryKey nk = rk.OpenSubKey("SOFTWARE\\Norverix\\NoteViewer\\Debug");
                int fileloglevel = (int)nk.GetValue("fileloglevel");
                nk.Close();
                if (fileloglevel != 0)
                    return true;
            }
            catch
            {
                /* If the log registry key is not present, there will be a null pointer * exception, so catch it and return false; */
            }
            return false;
        }

        private void InitLogFile()
        {
            if (WriteLog())
            {
                FileStream fs = null;
                // The temp folder is the fallback; filelogfolder replaces it only when that
                // directory exists.
                string folderName = System.IO.Path.GetTempPath();
                try
                {
                    RegistryKey rk = Registry.CurrentUser;
                    RegistryKey nk = rk.OpenSubKey("SOFTWARE\\Norverix\\NoteViewer\\Debug");
                    string rf = (string)nk.GetValue("filelogfolder");
                    nk.Close();
                    if (System.IO.Directory.Exists(rf))
                        folderName = rf;
                }
                catch
                {
                }

                // GetTempPath ends with a separator, so the fallback name contains a doubled
                // backslash, which Windows path handling accepts.
                string logFileName = folderName + @"\" + "NoteLink.log";
                try
                {
                    // Append creates the file if it is missing and otherwise writes at its end,
                    // which keeps lines from earlier sessions. The stream stays open for the
                    // listener's lifetime.
                    fs = new FileStream(logFileName, FileMode.Append);
                    traceListener = new TextWriterTraceListener(fs);
                    Trace.Listeners.Add(traceListener);
                    // Each trace line is written through at once, so the log holds everything up
                    // to a crash even if the finalizer never runs.
                    Trace.AutoFlush = true;
                }
                catch
                {

                    // Ignore, we dont want to break startup.
                }
            }
        }

        //---------------------------------------------------
        // Get url
        //---------------------------------------------------

	    private string GetServerUrl()
	    {
		    // Default TCP port, used unless the local-machine registry supplies another "port"
		    // value.
		    int port = 55444;
		    string pipeName =  Environment.UserName + "Dnv";
		    string serverUrl = "";

		    // This platform test matches the one in RegisterChannel, so the URL scheme fits the
		    // channel type that is registered.
		    if( Environment.OSVersion.Platform == PlatformID.Win32NT )
		    {
		        // Windows NT, use named pipes

                serverUrl = "pipe://" + pipeName + "/NoteViewerNotify";
		    }
		    else
		    {
                // Other platforms, use TCP
                try 
                {		
                    RegistryKey regRK, regSK;
                    regRK = Registry.LocalMachine;

                    regSK = regRK.OpenSubKey("SOFTWARE\\Norverix\\NoteViewer");
                    port = (int)(regSK.GetValue("port", 55444));
                    regSK.Close();
                }
                catch(Exception e) 
                {	        
                    Trace.WriteLine("   Exception: " + e.Message);
                }

                serverUrl = "tcp://localhost:" + port.ToString() + "/NoteViewerNotify";
            }

            Trace.WriteLine("   Server url: " + serverUrl);
		    return serverUrl;
	    }

        //---------------------------------------------------
        // Register channel based on OS platform
        //---------------------------------------------------

        private void RegisterChannel(out IChannel channel)
	    {
            // Creates a fresh client channel on each call, and callers pass it to
            // UnregisterChannel in a finally block. ChannelServices throws when a channel with the
            // same name is already registered, so these registrations must not nest.
            Trace.WriteLine("   Register channel");

		    if( Environment.OSVersion.Platform == PlatformID.Win32NT )
		    {
			    // Windows NT, use named pipes
                Trace.WriteLine("   Use named pipes");
			    channel = new PipeChannel();
		    }
		    else
		    {
	            // Other platforms, use TCP
                Trace.WriteLine("   Use TCP/IP");
	            channel = new TcpChannel();
            }

            if (null != channel)
                ChannelServices.RegisterChannel(channel);
            else
                Trace.WriteLine("   channel is null");
        }

        /// <summary>
        /// Counterpart of RegisterChannel; removing the channel lets the next call register a new
        /// one under the same name.
        /// </summary>
        private void UnregisterChannel(IChannel channel)
        {
            Trace.WriteLine("   Unregister channel");
            if (null != channel)
                ChannelServices.UnregisterChannel(channel);
            else
                Trace.WriteLine("   channel is null");
        }
    }
}
