/*
 * Declares the .NET view of a pen component's COM dual interfaces, one enum and two coclasses, so
 * managed code can call the unmanaged objects through runtime-callable wrappers. Each ComImport
 * type carries a fixed GUID that the runtime uses as the IID or CLSID when querying or creating
 * the unmanaged object. Calls bind to vtable slots in declaration order, while DispId values serve
 * late-bound IDispatch callers. Strings cross as BSTRs and objects as interface pointers or
 * VARIANTs. Collections expose item access at DISPID_VALUE and an enumerator at DISPID_NEWENUM,
 * which a custom marshaler bridges to IEnumerator.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Reflection;

namespace JalvoLio
{
    /// <summary>
    /// Main per-pen interface. The runtime dispatches by vtable slot, so reordering or inserting
    /// members would shift slots and invoke the wrong unmanaged method. DispIds must keep matching
    /// the unmanaged type library for late-bound callers.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("D2BC1E7D-A409-4FFB-83A3-ACEB7A665AE3")]
    public interface IPen
    {
        /// <summary>
        /// Interface-typed returns arrive as COM pointers wrapped in a runtime-callable wrapper
        /// rather than as copied managed objects.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        UserData GetUserData();
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDataHandler LocalCopy();
        /// <summary>
        /// Setter counterpart of GetUserData; the argument is passed as an interface pointer, so
        /// the unmanaged side receives a reference to the caller's object.
        /// </summary>
        [DispId(4)]
        void SetUserData([In][MarshalAs(UnmanagedType.Interface)] UserData pVal);
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        BatteryStatus GetBatteryStatus();
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MemoryStatus GetStrokeMemoryStatus();
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MemoryStatus GetParameterMemoryStatus();
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Revisions GetRevisions();
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PairedDevices GetPairedDevices();
        /// <summary>
        /// A bool in a COM interface method marshals by default as VARIANT_BOOL, so true crosses as
        /// -1, not 1.
        /// </summary>
        [DispId(10)]
        bool AllowAccess();
        [DispId(11)]
        bool AllowAccessWithPassword([In][MarshalAs(UnmanagedType.BStr)] string pass, [In]bool savePassword);
        [DispId(12)]
        bool LocalTemplateUpdateAvailable();
        [DispId(13)]
        void LocalTemplateUpdate();
        [DispId(14)]
        bool IsPasswordRegistered();
        [DispId(15)]
        void UnregisterPassword();
        [DispId(16)]
        bool IsPasswordSet();
        [DispId(17)]
        bool SetPassword([In][MarshalAs(UnmanagedType.BStr)] string newPassword);
        [DispId(18)]
        bool ChangePassword([In][MarshalAs(UnmanagedType.BStr)] string oldPassword, [In][MarshalAs(UnmanagedType.BStr)] string newPassword);
        [DispId(19)]
        bool RemovePassword([In][MarshalAs(UnmanagedType.BStr)] string pass);
        [DispId(20)]
        void SetPasswordHint([In][MarshalAs(UnmanagedType.BStr)] string passwordHint);
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPasswordHint();
        [DispId(22)]
        bool IsLocked();
        [DispId(24)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PageList GetPageList();
        [DispId(25)]
        void RemoveAllStrokes();
        [DispId(26)]
        void RemoveAllLocalStrokes();
        /// <summary>
        /// Together with GetPressureMax, this reports the integer pressure range the device uses,
        /// bounded at each end by the value the unmanaged object returns.
        /// </summary>
        [DispId(28)]
        int GetPressureMin();
        [DispId(29)]
        int GetPressureMax();
        [DispId(30)]
        int GetAutoPowerOff();
        [DispId(31)]
        void SetAutoPowerOff([In] int val);
        /// <summary>
        /// FHidden and FNonBrowsable only hide this member from type-library browsers. It stays
        /// callable through both the vtable and IDispatch.
        /// </summary>
        [DispId(34)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        void SetAllowPenDisconnectBt([In] bool value);
        [DispId(35)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        bool GetAllowPenDisconnectBt();
        [DispId(36)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        void SetAllowWrite([In] bool value);
        [DispId(37)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        bool GetAllowWrite();
        /// <summary>
        /// ComAliasName records the type-library alias, while the value itself crosses as the
        /// enum's underlying int.
        /// </summary>
        [DispId(38)]
        void SetMmiState([In][ComAliasName("JalvoLio.MmiState")] MmiState newState);
        [DispId(39)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        void DisconnectBt();
        [DispId(40)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Clocks GetClocks();
        [DispId(41)]
        void SetDasClock([In] int seconds, [In] int milliseconds);
        [DispId(42)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetBtPin();
        [DispId(43)]
        void SetBtPin([In][MarshalAs(UnmanagedType.BStr)] string pVal);
        /// <summary>
        /// Struct marshaling returns a VARIANT converted to object, so callers must test the
        /// runtime type of the result before using it.
        /// </summary>
        [DispId(44)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetManufacturerData();
        [DispId(45)]
        void SetDiscoverableAllowed([In] bool newVal);
        [DispId(46)]
        bool GetDiscoverableAllowed();
        [DispId(47)]
        void SetBtEnabled([In] bool newVal);
        [DispId(48)]
        bool GetBtEnabled();
    }

    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("23CE0720-099C-4F7C-8ADE-AD7765364687")]
    public interface IPenManager
    {
        /// <summary>
        /// The parameter lacks [In], but a by-value string is in-only by default, so it marshals
        /// exactly like the [In] BStr parameters elsewhere.
        /// </summary>
        [DispId(2)]
        void RegisterTemplateServicePack([MarshalAs(UnmanagedType.BStr)] string filename);
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Pen GetPen([In][MarshalAs(UnmanagedType.BStr)] string penSerial);
    }

    [Guid("0C6E618A-0D78-4177-98CA-961D3C5485DA")]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IPgcHandler
    {
        /// <summary>
        /// inData is passed as a VARIANT, so any value convertible to a VARIANT is accepted here.
        /// What the unmanaged handler does with it is decided on its side.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDataHandler HandlePgc([In][MarshalAs(UnmanagedType.Struct)] object inData);
    }

    /// <summary>
    /// Read-only view of a subscriber. Every property getter is InternalCall with runtime code
    /// type, so each read is forwarded to the COM object.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("951CC938-EDEB-4BFB-AB09-F378791F7697")]
    public interface ISubscriber
    {
        [DispId(1)]
        string ProgId
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(2)]
        string PaperCategory
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(3)]
        void Notify();

        /// <summary>
        /// The SAFEARRAY comes back as System.Array with no element type fixed here, so callers
        /// have to cast the elements.
        /// </summary>
        [DispId(4)]
        Array PageAddresses
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(5)]
        bool DefaultApplication
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(6)]
        [ComAliasName("JalvoLio.ApplicationTypes")]
        ApplicationTypes ApplicationType
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: ComAliasName("JalvoLio.ApplicationTypes")]
            get;
        }
    }

    /// <summary>
    /// DefaultMember("Item") together with DispId 0 (DISPID_VALUE) makes Item the default member
    /// for late-bound callers, for example collection(i) in scripting languages.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("DBDC5855-33CF-4A52-A012-89112C56DE50")]
    [DefaultMember("Item")]
    public interface IPens : IEnumerable
    {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Item([In] int index);

        /// <summary>
        /// DispId -4 is DISPID_NEWENUM. The custom marshaler wraps the returned IEnumVARIANT as an
        /// IEnumerator, so foreach works over the collection. The new modifier replaces
        /// IEnumerable.GetEnumerator, and FRestricted hides the member from scripting clients.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [Guid("96BC030C-5B59-414E-871B-547D237A4529")]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    [DefaultMember("Item")]
    public interface ISubscribers : IEnumerable
    {
        /// <summary>
        /// Unlike IPens.Item, which returns a VARIANT, this indexer returns a typed ISubscriber
        /// interface.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISubscriber Item([In] int index);

        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Count is read at DispId 1 through IDispatch. Valid indexes for Item follow from this
        /// count as the unmanaged collection defines them.
        /// </summary>
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// Each of the twelve members is hidden and nonbrowsable, yet all of them remain callable
    /// through this interface.
    /// </summary>
    [ComImport]
    [Guid("9F3A80B9-8B29-4116-B016-20914DD8F90E")]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ITestCommands
    {
        [DispId(1)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        void WritePidget([In][MarshalAs(UnmanagedType.BStr)] string PageAddress, [In] short PidgetId, [In] int StrokeCount);

        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(2)]
        void MasterReset();

        [DispId(3)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        int GetSegmentAttributes([In] int segment);

        /// <summary>
        /// All three sizes come back through out parameters, which marshal as pointers that the
        /// unmanaged method fills in.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(4)]
        void KHeapGetSizes(out int pSize, out int pUsed, out int pAvail);

        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(5)]
        void PageFillTest([In][MarshalAs(UnmanagedType.BStr)] string startPageAddress, [In] int toPercent);

        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(6)]
        void ProcDump();

        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(7)]
        void SoftDisconnect();

        [DispId(8)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        void WriteStroke([In][MarshalAs(UnmanagedType.BStr)] string PageAddress, [In][MarshalAs(UnmanagedType.BStr)] string strokeData);

        /// <summary>
        /// The five time values are returned through out ints, each in seconds as the parameter
        /// names state.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(11)]
        void GetTimeVerbose(out int pSystemTimeSecond, out int pLastStrokeTimeSecond, out int pLastKnownTimeSecond, out int pNbosDiffSecond, out int pDasDiffSecond);

        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(12)]
        void SoftDisconnect2([In] int millis);

        /// <summary>
        /// The nine arguments are positional on the vtable call. The six bools each marshal as
        /// VARIANT_BOOL, so their order must match the unmanaged signature exactly.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        [DispId(13)]
        void FillPagesAdvanced([In][MarshalAs(UnmanagedType.BStr)] string startPageAddress, [In] int level, [In] bool increnemtPage, [In] bool logicalPage, [In] bool eraseStrokes, [In] bool percent, [In] bool quickFill, [In] int eraseStrokeLevel, [In][MarshalAs(UnmanagedType.BStr)] string inputString);

        [DispId(14)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)]
        int SendPidgetEvent([In][MarshalAs(UnmanagedType.BStr)] string PageAddress, [In] short PidgetId);
    }

    /// <summary>
    /// Enumeration that represents the status types for the
    /// <see cref="IPen.SetMmiState"/> method.
    /// </summary>
    public enum MmiState
    {
        /// <summary>
        /// The values are implicit, so MMI_PEN_CONTROLLED is 0 and MMI_FAILED is 3. Reordering them
        /// would change the integer that SetMmiState passes to the unmanaged object.
        /// </summary>
        MMI_PEN_CONTROLLED,
        MMI_SENDING,
        MMI_SUCCEEDED,
        MMI_FAILED,
    }

    /// <summary>
    /// Coclass wrapper. FCanCreate together with the GUID as CLSID lets new PageListClass() create
    /// the unmanaged object. ClassInterfaceType.None stops the runtime from generating a class
    /// interface, so callers reach the object only through the interfaces it lists.
    /// </summary>
    [DefaultMember("Item")]
    [Guid("B8642428-73F1-43B1-BACD-D0F08C100EFE")]
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class PageListClass : IPageList, PageList, IEnumerable
    {
        /// <summary>
        /// Declared extern with InternalCall, so the body lives in the COM object and the runtime
        /// routes the call there.
        /// </summary>
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Item([In] int index);

        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public virtual extern IEnumerator GetEnumerator();
    }

    [Guid("907D2D83-5B22-4877-865E-9CCCB39D354D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    public class PairedDevicesClass : IPairedDevices, PairedDevices
    {
        /// <summary>
        /// Item here has DispId 2 rather than 0, and the class has no DefaultMember attribute, so
        /// late-bound callers must call Item by name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Item([In] int index);
    }
}
