/*
 * Declares int-backed enumerations for values exchanged with COM code: a set of result codes, a
 * four-value status sequence and a two-value transport choice. The result codes follow the HRESULT
 * layout, where a set top bit marks failure. That makes every result member except the zero
 * success value negative when read as an int. All three enums use int as their underlying type, so
 * each member lines up with a 32-bit COM value. An int cast to one of these enums stays valid even
 * when it matches no member, and ToString then shows the bare number.
 */
namespace JalvoLio
{
    /// <summary>
    /// Members are HRESULTs: bit 31 set means failure, and the low 16 bits hold the code. The
    /// 0x8004 prefix places most of them in facility 4, the interface-defined range. For example,
    /// 0x80040301 is 2147746561 as an unsigned value, which is above int.MaxValue. So unchecked is
    /// required to reinterpret it as the negative int -2147220735.
    /// </summary>
    public enum __MIDL___MIDL_itf_DockingEngine_0000_0001 : int
    {
        ANOTO_E_PEN_NOT_CONNECTED = unchecked((int)0x80040301),
        ANOTO_E_DISK_FULL = unchecked((int)0x80040303),
        ANOTO_E_SHARE_VIOLATION = unchecked((int)0x80040304),
        ANOTO_E_NO_NETWORK = unchecked((int)0x80040306),
        ANOTO_E_SERVER_ERROR = unchecked((int)0x80040307),
        ANOTO_E_TEMPLATE_SERVICE_PACK_FORMAT = unchecked((int)0x80040309),
        ANOTO_E_TEMPLATE_SERVICE_PACK_FILE_NOT_FOUND = unchecked((int)0x8004030a),
        ANOTO_E_TEMPLATE_SERVICE_PACK_UNKNOWN = unchecked((int)0x8004030b),
        ANOTO_E_NOT_ALLOWED = unchecked((int)0x8004030c),
        ANOTO_E_SYNC_ALREADY_IN_PROGRESS = unchecked((int)0x8004030d),
        ANOTO_E_STROKE_STORAGE_VERSION_INVALID = unchecked((int)0x8004030e),
        ANOTO_E_PEN_VERSION = unchecked((int)0x8004030f),
        ANOTO_E_INTERNET_UNEXPECTED_ERROR = unchecked((int)0x80040310),
        ANOTO_E_INTERNET_CONNECTION_FAILED = unchecked((int)0x80040311),
        ANOTO_E_INTERNET_NAME_NOT_RESOLVED = unchecked((int)0x80040312),
        ANOTO_E_INTERNET_TIMEOUT = unchecked((int)0x80040313),
        ANOTO_E_INTERNET_MALFORMED_RESPONSE = unchecked((int)0x80040314),
        ANOTO_E_GPLS_SERVICE_NOT_FOUND = unchecked((int)0x80040315),
        ANOTO_E_GPLS_PEN_LOCKED_USER = unchecked((int)0x80040316),
        ANOTO_E_GPLS_ENCRYPTION_FAILED = unchecked((int)0x80040317),
        ANOTO_E_GPLS_SERVICE_NOT_COMPATIBLE = unchecked((int)0x80040318),
        ANOTO_E_GPLS_BUSY = unchecked((int)0x80040319),
        ANOTO_E_GPLS_AUTHENTICATION_FAILED = unchecked((int)0x8004031a),
        ANOTO_E_GPLS_MALFORMED_RESPONSE = unchecked((int)0x8004031b),
        ANOTO_E_GPLS_SERVICE_LOCKED = unchecked((int)0x8004031c),
        ANOTO_E_GPLS_SERVICE_INACTIVE = unchecked((int)0x8004031d),
        ANOTO_E_SERVICE_CONNECTION_FAILED = unchecked((int)0x8004031e),
        ANOTO_E_SERVICE_TIMEOUT = unchecked((int)0x8004031f),
        ANOTO_E_SERVICE_NAME_NOT_RESOLVED = unchecked((int)0x80040320),
        ANOTO_E_SERVICE_MALFORMED_RESPONSE = unchecked((int)0x80040321),
        ANOTO_E_SERVICE_ABORT = unchecked((int)0x80040322),
        ANOTO_E_EPLS_MUST_RESET_BEFORE_ACTIVATE = unchecked((int)0x80040323),
        ANOTO_E_EPLS_PATTERN_ALREADY_USED = unchecked((int)0x80040324),
        ANOTO_E_EPLS_PEN_NOT_ACTIVE = unchecked((int)0x80040325),
        ANOTO_E_EPLS_PROVIDER_ACCESS_DENIED = unchecked((int)0x80040326),
        ANOTO_E_GPLS_EPLS_ONLY = unchecked((int)0x80040327),
        ANOTO_E_GPLS_PEN_UNKNOWN = unchecked((int)0x80040328),
        ANOTO_E_PEN_ACCESS_NOT_ALLOWED = unchecked((int)0x8004032a),
        ANOTO_E_SERVICE_UNEXPECTED_ERROR = unchecked((int)0x8004032b),
        ANOTO_E_SERVICE_ENCRYPTION_FAILED = unchecked((int)0x8004032c),
        ANOTO_E_SERVICE_UNSUPPORTED_INSTRUCTION_AUTHENTICATE = unchecked((int)0x8004032d),
        ANOTO_E_SERVICE_UNSUPPORTED_INSTRUCTION_CONFIRM = unchecked((int)0x8004032e),
        ANOTO_E_SERVICE_UNSUPPORTED_INSTRUCTION_SHOWTEXT = unchecked((int)0x8004032f),
        ANOTO_E_GPLS_PEN_LOCKED_ADMIN = unchecked((int)0x80040330),
        ANOTO_E_REDIRECTION_NOT_ENABLED = unchecked((int)0x80040331),
        ANOTO_E_EPLS_INCORRECT_ACTIVATION_KEY = unchecked((int)0x80040332),
        ANOTO_E_STROKE_STORAGE_NOT_FOUND = unchecked((int)0x80040333),
        ANOTO_E_DISK_READ_ERROR = unchecked((int)0x80040334),
        ANOTO_E_DISK_WRITE_ERROR = unchecked((int)0x80040335),
        ANOTO_E_ACCESS_DENIED = unchecked((int)0x80040336),
        ANOTO_E_GPLS_PEN_LOCKED = unchecked((int)0x80040338),
        ANOTO_E_GPLS_HTTP_RESPONSE_ERROR = unchecked((int)0x8004033a),
        ANOTO_E_GPLS_SUBSCRIPTION_LOCKED = unchecked((int)0x8004033b),
        ANOTO_E_GPLS_PEN_HAS_NO_SUBSCRIPTION = unchecked((int)0x8004033c),
        ANOTO_E_SERVICE_HTTP_RESPONSE_ERROR = unchecked((int)0x8004033d),
        ANOTO_E_GPLS_UNEXPECTED_ERROR = unchecked((int)0x8004033e),
        ANOTO_E_NOSUCHPAGE = unchecked((int)0x8004033f),
        ANOTO_E_EPLS_PNP_ACTIVATION_NOT_SUPPORTED = unchecked((int)0x80040340),
        ANOTO_E_EPLS_PNP_ACTIVATION_SESSION_TIMEOUT = unchecked((int)0x80040341),
        ANOTO_E_EPLS_PNP_ACTIVATION_AUITHENTICATION_ERROR = unchecked((int)0x80040342),
        ANOTO_E_EPLS_PNP_ACTIVATION_XML_ERROR = unchecked((int)0x80040343),
        ANOTO_E_EPLS_PNP_ACTIVATION_ERROR = unchecked((int)0x80040345),
        ANOTO_E_GPLS_WRONG_CONTENT_TYPE = unchecked((int)0x80040346),
        ANOTO_E_GPLS_NO_REPORT = unchecked((int)0x80040347),
        ANOTO_E_SERVICE_WRONG_CONTENT_TYPE = unchecked((int)0x80040348),
        ANOTO_E_SERVICE_NO_REPORT = unchecked((int)0x80040349),
        ANOTO_E_PGC_FILE_NOT_FOUND = unchecked((int)0x8004034a),
        ANOTO_E_PGC_READ_ERROR = unchecked((int)0x8004034b),
        ANOTO_E_NOSUCHAREA = unchecked((int)0x8004034c),
        ANOTO_E_PEN_ACCESS_ALREADY_ALLOWED = unchecked((int)0x8004034d),
        /// <summary>
        /// Zero is the only non-failure value in this enum, so a sign test separates every listed
        /// failure from success.
        /// </summary>
        ANOTO_S_OK = (int)0x00000000,
        /// <summary>
        /// Unlike the members above, these four fall outside facility 4. They are the standard COM
        /// values for out-of-memory, invalid argument, unexpected failure and abort.
        /// </summary>
        ANOTO_E_OUTOFMEMORY = unchecked((int)0x8007000E),
        ANOTO_E_INVALIDARG = unchecked((int)0x80070057),
        ANOTO_E_UNEXPECTED = unchecked((int)0x8000FFFF),
        ANOTO_E_ABORT = unchecked((int)0x80004004),
    }

    /// <summary>
    /// Status values 0 through 3; they are not HRESULTs, so zero here names a status rather than
    /// meaning success.
    /// </summary>
    public enum __MIDL___MIDL_itf_DockingEngine_0000_0002 : int
    {
        MMI_PEN_CONTROLLED = 0x00000000,
        MMI_SENDING = 0x00000001,
        MMI_SUCCEEDED = 0x00000002,
        MMI_FAILED = 0x00000003,
    }

    /// <summary>
    /// Transport selector: 0 and 1 are the only named values. A default-initialised field of this
    /// type reads as BEARER_USB.
    /// </summary>
    public enum __MIDL___MIDL_itf_DockingEngine_0000_0003 : int
    {
        BEARER_USB = 0,
        BEARER_BLUETOOTH = 1,
    }
}
