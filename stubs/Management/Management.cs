// Stand-in for the members of System.Management (WMI) that PGCWatcher calls, which Mono does not
// implement: the query "SELECT * FROM Win32_Process" over this machine's own process list, each
// process with its ProcessId, its Name (the executable's file name) and GetOwner (user, domain).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path) { }

        public void Connect() { }
    }

    public class ObjectQuery
    {
        private string queryString;

        public ObjectQuery(string query)
        {
            queryString = query;
        }

        public string QueryString { get { return queryString; } }
    }

    public class ManagementObjectSearcher
    {
        private ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!query.QueryString.Trim().Equals("SELECT * FROM Win32_Process", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(query.QueryString);
            ArrayList objects = new ArrayList();
            foreach (Process p in Process.GetProcesses())
                objects.Add(new ManagementObject(p));
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private ArrayList objects;

        internal ManagementObjectCollection(ArrayList objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() { return objects.GetEnumerator(); }
    }

    public class ManagementObject
    {
        private int id;
        private string name;

        internal ManagementObject(Process process)
        {
            id = process.Id;
            try
            {
                name = Path.GetFileName(new Mono.Unix.UnixSymbolicLinkInfo("/proc/" + id + "/exe").ContentsPath);
            }
            catch (Exception)
            {
                name = process.ProcessName;
            }
        }

        public object this[string propertyName]
        {
            get
            {
                if (propertyName == "ProcessId") return (uint)id;
                if (propertyName == "Name") return name;
                throw new ArgumentException(propertyName);
            }
        }

        /// <summary>GetOwner fills the user name and the domain (this machine), and returns 0.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "GetOwner")
                throw new NotSupportedException(methodName);
            args[0] = new Mono.Unix.UnixFileInfo("/proc/" + id).OwnerUser.UserName;
            args[1] = Environment.MachineName;
            return (uint)0;
        }
    }
}
