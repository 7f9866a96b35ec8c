// Stand-in for the pen notification SDK's interfaces (Anoto.Notification), which are not to be
// had here: only the members NoteLink implements. The notification host calls them.
using System;

namespace Anoto.Notification
{
    public interface IDataReceiver
    {
        void Notify(String service, Object data);
        String Category { get; }
    }

    public interface IServiceApplication
    {
        Object Notify(String service, Object data);
        String Service { get; }
    }
}
