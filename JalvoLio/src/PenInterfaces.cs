using System;
using System.Runtime.InteropServices;

namespace JalvoLio
{
    // Types that IPen's methods take or return; the files call none of their members.
    public interface UserData { }
    public interface BatteryStatus { }
    public interface MemoryStatus { }
    public interface Revisions { }
    public interface Clocks { }

    // The coclass interfaces over IPen, IPageList and IPairedDevices.
    [ComImport]
    [Guid("D2BC1E7D-A409-4FFB-83A3-ACEB7A665AE3")]
    public interface Pen : IPen { }

    [ComImport]
    [Guid("E555A280-B764-40EA-9BC1-E2F83CE39948")]
    [CoClass(typeof(PageListClass))]
    public interface PageList : IPageList { }

    [ComImport]
    [Guid("3EABF436-A48E-4414-B0D5-13BE9C61FFC7")]
    [CoClass(typeof(PairedDevicesClass))]
    public interface PairedDevices : IPairedDevices { }
}
