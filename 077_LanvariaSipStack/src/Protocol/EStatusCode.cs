/*
 * Enumerates SIP response status codes, with each member's integer value equal to its numeric
 * code, so a parsed status number casts straight to EStatusCode and a member casts back to int
 * with no lookup table. Members are grouped by the hundreds digit that classes a response. A
 * number outside the list still casts but matches no name.
 */
namespace Lanvaria.SipStack.Protocol
{
    public enum EStatusCode : int
    {
        /// <summary>
        /// Zero is the default of any EStatusCode field, so an unset status reads as this member
        /// rather than as a real code.
        /// </summary>
        CODE_0_BAD_CODE = 0,

        /// <summary>
        /// 1xx provisional responses leave the request still pending.
        /// </summary>
        CODE_100_TRYING = 100,
        CODE_180_RINGING = 180,
        CODE_181_CALL_IS_BEING_FORWARDED = 181,
        CODE_182_QUEUED = 182,
        CODE_183_SESSION_PROGRESS = 183,
        /// <summary>
        /// 2xx success; only 200 is listed.
        /// </summary>
        CODE_200_OK = 200,
        CODE_300_MULTIPLE_CHOICES = 300,
        CODE_301_MOVED_PERMANENTLY = 301,
        CODE_302_MOVED_TEMPORARILY = 302,
        CODE_305_USE_PROXY = 305,
        CODE_380_ALTERNATIVE_SERVICE = 380,
        /// <summary>
        /// 4xx request failures run from 400 to 493.
        /// </summary>
        CODE_400_BAD_REQUEST = 400,
        CODE_401_UNAUTHORIZED = 401,
        CODE_402_PAYMENT_REQUIRED = 402,
        CODE_403_FORBIDDEN = 403,
        CODE_404_NOT_FOUND = 404,
        CODE_405_METHOD_NOT_ALLOWED = 405,
        CODE_406_NOT_ACCEPTABLE = 406,
        CODE_407_PROXY_AUTHENTICATION_REQUIRED = 407,
        CODE_408_REQUEST_TIMEOUT = 408,
        CODE_410_GONE = 410,
        CODE_413_REQUEST_ENTITY_TOO_LARGE = 413,
        CODE_414_REQUEST_URI_TOO_LONG = 414,
        CODE_415_UNSUPPORTED_MEDIA_TYPE = 415,
        CODE_416_UNSUPPORTED_URI_SCHEME = 416,
        CODE_420_BAD_EXTENSION = 420,
        CODE_421_EXTENSION_REQUIRED = 421,
        CODE_423_INTERVAL_TOO_BRIEF = 423,
        CODE_480_TEMPORARILY_UNAVAILABLE = 480,
        CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST = 481,
        CODE_482_LOOP_DETECTED = 482,
        CODE_483_TOO_MANY_HOPS = 483,
        CODE_484_ADDRESS_INCOMPLETE = 484,
        CODE_485_AMBIGUOUS = 485,
        CODE_486_BUSY_HERE = 486,
        CODE_487_REQUEST_TERMINATED = 487,
        CODE_488_NOT_ACCEPTABLE_HERE = 488,
        CODE_491_REQUEST_PENDING = 491,
        CODE_493_UNDECIPHERABLE = 493,
        CODE_500_SERVER_INTERNAL_ERROR = 500,
        CODE_501_NOT_IMPLEMENTED = 501,
        CODE_502_BAD_GATEWAY = 502,
        CODE_503_SERVICE_UNAVAILABLE = 503,
        CODE_504_SERVER_TIMEOUT = 504,
        CODE_505_VERSION_NOT_SUPPORTED = 505,
        CODE_513_MESSAGE_TOO_LARGE = 513,
        CODE_600_BUSY_EVERYWHERE = 600,
        CODE_603_DECLINE = 603,
        CODE_604_DOES_NOT_EXIST_ANYWHERE = 604,
        CODE_606_NOT_ACCEPTABLE = 606,

    }
}
