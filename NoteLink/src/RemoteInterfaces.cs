using System;

namespace NoteViewer
{
    /// <summary>
    /// The viewer's remoting interfaces, published at NoteViewerNotify by NoteViewer.exe and
    /// called by NoteLink.
    /// </summary>
    public interface IDataReceiver
    {
        void Notify(String service, Object data);
    }

    public interface IServiceApplication
    {
        Object Notify(String service, Object data);
    }

    public interface IRemoteApplication
    {
        void Ping(out bool visible);
    }
}
