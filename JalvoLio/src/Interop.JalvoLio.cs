/*
 * Declares managed views of a COM pen-manager engine: an event sink class, value enumerations, and
 * imported dual dispatch interfaces. Engine events arrive through the _IPenManagerEvents methods
 * on the sink, and each is forwarded to the delegate stored in its matching public field, or
 * dropped when that field is null. The interfaces carry no managed bodies, so every call goes to
 * the unmanaged object, with arguments marshaled as VARIANTs, BSTRs or interface pointers per
 * their attributes and members resolved by DispId. ErrorCodes lets callers classify a failed call
 * by the HRESULT it carries.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalvoLio
{
    /// <summary>
    /// With ClassInterfaceType.None, COM sees this class only through the interfaces it implements,
    /// so the engine reaches it as _IPenManagerEvents and no extra class interface is exposed.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IPenManagerEvents_SinkHelper : _IPenManagerEvents
    {
        /// <summary>
        /// Each delegate field handles one event; a multicast delegate assigned here calls all of
        /// its targets in order, and leaving a field null makes that event a silent no-op.
        /// </summary>
        public _IPenManagerEvents_UnsupportedPenDockedEventHandler m_UnsupportedPenDockedDelegate;

        public _IPenManagerEvents_LocalCopyProgressEventHandler m_LocalCopyProgressDelegate;

        public _IPenManagerEvents_PenUnlockedEventHandler m_PenUnlockedDelegate;

        public _IPenManagerEvents_PenUndockedEventHandler m_PenUndockedDelegate;

        public _IPenManagerEvents_PenDockedEventHandler m_PenDockedDelegate;

        /// <summary>
        /// Stays zero from construction until some caller stores a value; nothing in this class
        /// reads it.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Passes both strings through unchanged and in the same order; the sink neither checks nor
        /// copies them.
        /// </summary>
        public void UnsupportedPenDocked(string a, string b)
        {
            if (m_UnsupportedPenDockedDelegate != null)
            {
                m_UnsupportedPenDockedDelegate(a, b);
            }
        }

        /// <summary>
        /// The two integers are forwarded as received, so any meaning or range for them comes from
        /// the engine, not from this method.
        /// </summary>
        public void LocalCopyProgress(string a, int b, int c)
        {
            if (m_LocalCopyProgressDelegate != null)
            {
                m_LocalCopyProgressDelegate(a, b, c);
            }
        }

        public void PenUnlocked(string a)
        {
            if (m_PenUnlockedDelegate != null)
            {
                m_PenUnlockedDelegate(a);
            }
        }

         /// <summary>
         /// The four single-string events, including this one, share the same pattern: invoke the
         /// field's delegate if set, else return without effect.
         /// </summary>
         public void PenUndocked(string a)
        {
            if (m_PenUndockedDelegate != null)
            {
                m_PenUndockedDelegate(a);
            }
        }

        public void PenDocked(string a)
        {
            if (m_PenDockedDelegate != null)
            {
                m_PenDockedDelegate(a);
            }
        }

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create a sink; it starts
        /// with no handlers and a zero cookie.
        /// </summary>
        internal _IPenManagerEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_UnsupportedPenDockedDelegate = null;
            m_LocalCopyProgressDelegate = null;
            m_PenUnlockedDelegate = null;
            m_PenUndockedDelegate = null;
            m_PenDockedDelegate = null;
        }
    }

    /// <summary>
    /// Values are fixed integers exchanged with the engine, so renumbering a member changes what
    /// the engine receives.
    /// </summary>
    public enum ApplicationTypes
    {
        BOX_APPLICATION = 0,
        SDK_APPLICATION = 1,
    }

    /// <summary>
    /// Like ApplicationTypes, these integers must match the engine's numbering exactly.
    /// </summary>
    public enum BearerEnum
    {
        BEARER_USB = 0,
        BEARER_BLUETOOTH = 1,
    }

    /// <summary>
    /// These values are HRESULTs. Negative means the failure bit is set, and EVMETIX_S_OK is
    /// success. A failed engine call surfaces as a COMException whose ErrorCode can be cast to this
    /// enum. The numbering has gaps, so never derive a code by arithmetic.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Casting a code that is not listed here still succeeds in C#, and ToString then prints
        /// the raw number instead of a name.
        /// </summary>
        EVMETIX_E_PEN_NOT_CONNECTED = -2147220735,
        EVMETIX_E_DISK_FULL = -2147220733,
        EVMETIX_E_SHARE_VIOLATION = -2147220732,
        EVMETIX_E_NO_NETWORK = -2147220730,
        EVMETIX_E_SERVER_ERROR = -2147220729,
        EVMETIX_E_TEMPLATE_SERVICE_PACK_FORMAT = -2147220727,
        EVMETIX_E_TEMPLATE_SERVICE_PACK_FILE_NOT_FOUND = -2147220726,
        EVMETIX_E_TEMPLATE_SERVICE_PACK_UNKNOWN = -2147220725,
        EVMETIX_E_NOT_ALLOWED = -2147220724,
        EVMETIX_E_SYNC_ALREADY_IN_PROGRESS = -2147220723,
        EVMETIX_E_STROKE_STORAGE_VERSION_INVALID = -2147220722,
        EVMETIX_E_PEN_VERSION = -2147220721,
        EVMETIX_E_INTERNET_UNEXPECTED_ERROR = -2147220720,
        EVMETIX_E_INTERNET_CONNECTION_FAILED = -2147220719,
        EVMETIX_E_INTERNET_NAME_NOT_RESOLVED = -2147220718,
        EVMETIX_E_INTERNET_TIMEOUT = -2147220717,
        EVMETIX_E_INTERNET_MALFORMED_RESPONSE = -2147220716,
        EVMETIX_E_GPLS_SERVICE_NOT_FOUND = -2147220715,
        EVMETIX_E_GPLS_PEN_LOCKED_USER = -2147220714,
        EVMETIX_E_GPLS_ENCRYPTION_FAILED = -2147220713,
        EVMETIX_E_GPLS_SERVICE_NOT_COMPATIBLE = -2147220712,
        EVMETIX_E_GPLS_BUSY = -2147220711,
        EVMETIX_E_GPLS_AUTHENTICATION_FAILED = -2147220710,
        EVMETIX_E_GPLS_MALFORMED_RESPONSE = -2147220709,
        EVMETIX_E_GPLS_SERVICE_LOCKED = -2147220708,
        EVMETIX_E_GPLS_SERVICE_INACTIVE = -2147220707,
        EVMETIX_E_SERVICE_CONNECTION_FAILED = -2147220706,
        EVMETIX_E_SERVICE_TIMEOUT = -2147220705,
        EVMETIX_E_SERVICE_NAME_NOT_RESOLVED = -2147220704,
        EVMETIX_E_SERVICE_MALFORMED_RESPONSE = -2147220703,
        EVMETIX_E_SERVICE_ABORT = -2147220702,
        EVMETIX_E_EPLS_MUST_RESET_BEFORE_ACTIVATE = -2147220701,
        EVMETIX_E_EPLS_PATTERN_ALREADY_USED = -2147220700,
        EVMETIX_E_EPLS_PEN_NOT_ACTIVE = -2147220699,
        EVMETIX_E_EPLS_PROVIDER_ACCESS_DENIED = -2147220698,
        EVMETIX_E_GPLS_EPLS_ONLY = -2147220697,
        EVMETIX_E_GPLS_PEN_UNKNOWN = -2147220696,
        EVMETIX_E_PEN_ACCESS_NOT_ALLOWED = -2147220694,
        EVMETIX_E_SERVICE_UNEXPECTED_ERROR = -2147220693,
        EVMETIX_E_SERVICE_ENCRYPTION_FAILED = -2147220692,
        EVMETIX_E_SERVICE_UNSUPPORTED_INSTRUCTION_AUTHENTICATE = -2147220691,
        EVMETIX_E_SERVICE_UNSUPPORTED_INSTRUCTION_CONFIRM = -2147220690,
        EVMETIX_E_SERVICE_UNSUPPORTED_INSTRUCTION_SHOWTEXT = -2147220689,
        EVMETIX_E_GPLS_PEN_LOCKED_ADMIN = -2147220688,
        EVMETIX_E_REDIRECTION_NOT_ENABLED = -2147220687,
        EVMETIX_E_EPLS_INCORRECT_ACTIVATION_KEY = -2147220686,
        EVMETIX_E_STROKE_STORAGE_NOT_FOUND = -2147220685,
        EVMETIX_E_DISK_READ_ERROR = -2147220684,
        EVMETIX_E_DISK_WRITE_ERROR = -2147220683,
        EVMETIX_E_ACCESS_DENIED = -2147220682,
        EVMETIX_E_GPLS_PEN_LOCKED = -2147220680,
        EVMETIX_E_GPLS_HTTP_RESPONSE_ERROR = -2147220678,
        EVMETIX_E_GPLS_SUBSCRIPTION_LOCKED = -2147220677,
        EVMETIX_E_GPLS_PEN_HAS_NO_SUBSCRIPTION = -2147220676,
        EVMETIX_E_SERVICE_HTTP_RESPONSE_ERROR = -2147220675,
        EVMETIX_E_GPLS_UNEXPECTED_ERROR = -2147220674,
        EVMETIX_E_NOSUCHPAGE = -2147220673,
        EVMETIX_E_EPLS_PNP_ACTIVATION_NOT_SUPPORTED = -2147220672,
        EVMETIX_E_EPLS_PNP_ACTIVATION_SESSION_TIMEOUT = -2147220671,
        EVMETIX_E_EPLS_PNP_ACTIVATION_AUITHENTICATION_ERROR = -2147220670,
        EVMETIX_E_EPLS_PNP_ACTIVATION_XML_ERROR = -2147220669,
        EVMETIX_E_EPLS_PNP_ACTIVATION_ERROR = -2147220667,
        EVMETIX_E_GPLS_WRONG_CONTENT_TYPE = -2147220666,
        EVMETIX_E_GPLS_NO_REPORT = -2147220665,
        EVMETIX_E_SERVICE_WRONG_CONTENT_TYPE = -2147220664,
        EVMETIX_E_SERVICE_NO_REPORT = -2147220663,
        EVMETIX_E_PGC_FILE_NOT_FOUND = -2147220662,
        EVMETIX_E_PGC_READ_ERROR = -2147220661,
        EVMETIX_E_NOSUCHAREA = -2147220660,
        EVMETIX_E_PEN_ACCESS_ALREADY_ALLOWED = -2147220659,
        /// <summary>
        /// The success value sits among the failures; compare against it explicitly, because any
        /// negative code counts as failure, not just those named here.
        /// </summary>
        EVMETIX_S_OK = 0,
        /// <summary>
        /// These last four reuse the values of the standard Windows HRESULTs of the same names, so
        /// generic system failures also map onto this enum.
        /// </summary>
        EVMETIX_E_OUTOFMEMORY = -2147024882,
        EVMETIX_E_INVALIDARG = -2147024809,
        EVMETIX_E_UNEXPECTED = -2147418113,
        EVMETIX_E_ABORT = -2147467260,
    }

    /// <summary>
    /// ComImport with this GUID binds the interface to the engine's existing COM definition;
    /// changing the GUID or a DispId breaks calls to the real object.
    /// </summary>
    [Guid("5BAC7B53-038E-4921-B55B-F4E57398FABC")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IDataHandler
    {
        /// <summary>
        /// UnmanagedType.Struct marshals object as a VARIANT both ways, so inData and the result
        /// can carry any VARIANT-compatible value the engine accepts.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [TypeLibFunc(0x440)]
        object handleRequest([In][MarshalAs(UnmanagedType.Struct)] object inData);
        
        /// <summary>
        /// The pen id crosses as a BSTR; a null string becomes a null BSTR.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [TypeLibFunc(0x440)]
        void commitRequest([In][MarshalAs(UnmanagedType.BStr)] string penid);

        [TypeLibFunc(0x440)]
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void abortRequest([In][MarshalAs(UnmanagedType.BStr)] string penid);

        /// <summary>
        /// Takes and returns VARIANTs like handleRequest; CompleteUpload takes no arguments, so
        /// which upload it ends depends on state held by the engine.
        /// </summary>
        [TypeLibFunc(0x440)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object BeginUpload([In][MarshalAs(UnmanagedType.Struct)] object inData);

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CompleteUpload();

        [DispId(7)]
        [TypeLibFunc(0x440)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Notify();

        /// <summary>
        /// The bool return is marshaled as a COM boolean and arrives here as true or false.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool MissingPads();

        /// <summary>
        /// Read-only: only a getter is declared, so assigning penid does not compile.
        /// </summary>
        [DispId(11)]
        string penid
        {
            [DispId(11)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Returns a live interface pointer to the engine's subscriber object, marshaled as
        /// UnmanagedType.Interface.
        /// </summary>
        [DispId(12)]
        ISubscribers Subscribers
        {
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(13)]
        [TypeLibFunc(0x440)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void HandlePgc([In][MarshalAs(UnmanagedType.Struct)] object inData);
    }

    /// <summary>
    /// DefaultMember("Item") with DispId 0 makes Item the default member, so late-bound clients can
    /// index the list without naming Item.
    /// </summary>
    [Guid("E555A280-B764-40EA-9BC1-E2F83CE39948")]
    [DefaultMember("Item")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IPageList : System.Collections.IEnumerable
    {
        /// <summary>
        /// The index is passed straight to the engine; which values are valid is decided there.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object Item([In] int index);

        /// <summary>
        /// DispId -4 is the standard COM enumerator member; the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, which lets foreach walk the pages, and new hides the
        /// inherited IEnumerable.GetEnumerator.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc(0x1)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Unlike IPageList, this interface declares no enumerator and no default member, so callers
    /// reach devices only through Item.
    /// </summary>
    [Guid("3EABF436-A48E-4414-B0D5-13BE9C61FFC7")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IPairedDevices
    {
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object Item([In] int index);
    }
}
