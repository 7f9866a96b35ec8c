// Stand-in for the outside sample code Microsoft.Samples.Runtime.Remoting.Channels.Pipe.PipeChannel,
// which NoteLink uses on Windows NT only: a client channel for pipe://pipename/uri addresses, sent
// over the framework's named-pipe remoting (IpcChannel, where the same address reads ipc://pipename/uri).
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Messaging;

namespace Microsoft.Samples.Runtime.Remoting.Channels.Pipe
{
    public class PipeChannel : IChannelSender
    {
        private const string Scheme = "pipe://";
        private IpcClientChannel ipc = new IpcClientChannel();

        public string ChannelName { get { return "pipe"; } }
        public int ChannelPriority { get { return ipc.ChannelPriority; } }

        public string Parse(string url, out string objectURI)
        {
            return ipc.Parse(ToIpc(url), out objectURI);
        }

        public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
        {
            objectURI = null;
            if (url == null || !url.StartsWith(Scheme))
                return null;
            return ipc.CreateMessageSink(ToIpc(url), remoteChannelData, out objectURI);
        }

        private static string ToIpc(string url)
        {
            return url.StartsWith(Scheme) ? "ipc://" + url.Substring(Scheme.Length) : url;
        }
    }
}
