// Stand-in for the pen docking engine's PGC handler, a host that is not on these machines.
// It reads the page addresses in the .pgc data it is handed (PGCDecoder's layout) and the pad
// files in CommonPadFolder: one subscriber per pad file that covers a page, with the ProgId and
// paper category written in the pad file (progId="..." paperCategory="..."), and MissingPads
// when a page has none. Notify does not start the application behind the ProgId.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace JalvoLio
{
    public class PgcHandlerClass : IPgcHandler
    {
        public IDataHandler HandlePgc(object inData)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream((byte[])inData), Encoding.UTF8);
            reader.ReadBytes(4);
            reader.ReadString();
            int count = reader.ReadInt32();

            DPTool.PadLicense padLicense = new DPTool.PadLicense();
            DataHandler handler = new DataHandler();
            Hashtable byPad = new Hashtable();
            for (int i = 0; i < count; i++)
            {
                string address = reader.ReadString();
                reader.ReadBytes(reader.ReadInt32());

                string padFile = padLicense.GetLicenseFileName(address);
                if (padFile.Length == 0)
                {
                    handler.missingPads = true;
                    continue;
                }
                if (!byPad.ContainsKey(padFile))
                {
                    Subscriber subscriber = new Subscriber(File.ReadAllText(padFile));
                    byPad.Add(padFile, subscriber);
                    handler.subscribers.list.Add(subscriber);
                }
                ((Subscriber)byPad[padFile]).addresses.Add(address);
            }
            return handler;
        }
    }

    class DataHandler : IDataHandler
    {
        internal bool missingPads = false;
        internal Subscribers subscribers = new Subscribers();

        public bool MissingPads() { return missingPads; }
        public ISubscribers Subscribers { get { return subscribers; } }

        public object handleRequest(object inData) { throw new NotImplementedException(); }
        public void commitRequest(string penid) { throw new NotImplementedException(); }
        public void abortRequest(string penid) { throw new NotImplementedException(); }
        public object BeginUpload(object inData) { throw new NotImplementedException(); }
        public void CompleteUpload() { throw new NotImplementedException(); }
        public void Notify() { throw new NotImplementedException(); }
        public string penid { get { throw new NotImplementedException(); } }
        public void HandlePgc(object inData) { throw new NotImplementedException(); }
    }

    class Subscribers : ISubscribers
    {
        internal ArrayList list = new ArrayList();

        public int Count { get { return list.Count; } }
        // Indexed from 1, as the engine's collection is.
        public ISubscriber Item(int index) { return (ISubscriber)list[index - 1]; }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    class Subscriber : ISubscriber
    {
        internal ArrayList addresses = new ArrayList();
        private string progId;
        private string paperCategory;

        public Subscriber(string padText)
        {
            progId = Regex.Match(padText, "progId=\"([^\"]*)\"").Groups[1].Value;
            paperCategory = Regex.Match(padText, "paperCategory=\"([^\"]*)\"").Groups[1].Value;
        }

        public string ProgId { get { return progId; } }
        public string PaperCategory { get { return paperCategory; } }
        public Array PageAddresses { get { return addresses.ToArray(typeof(string)); } }
        public void Notify() { }
        public bool DefaultApplication { get { return false; } }
        public ApplicationTypes ApplicationType { get { return ApplicationTypes.SDK_APPLICATION; } }
    }
}
