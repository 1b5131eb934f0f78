/*
 * Turns a status code into its reason-phrase text through one switch, grouped by status class from
 * provisional to global failure. Each case returns at once, so case order does not matter. Any
 * code that has no case gets an empty string rather than an exception.
 */
using System;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>Various SIP types.</summary>
	public static class SipTypes
	{
		/// <summary>
		/// Gets status code description.
		/// </summary>
		/// <param name="code">Status code.</param>
		/// <returns>Returns specified status code description.</returns>
		/// <remarks>If status code is unknown empty string is returned.</remarks>
		public static string StatusCodeToText(EStatusCode code) {
			// The switch matches exact enum values only; a code built by casting an integer that
			// has no case below falls through to the empty-string return instead of being mapped
			// by its class.
			switch (code) {
					// Provisional
				case EStatusCode.CODE_100_TRYING:									return "Trying";
				// The remaining 1xx codes; the enum holds no 1xx member between 100 and 180 that
				// is matched here.
				case EStatusCode.CODE_180_RINGING:								return "Ringing";
				case EStatusCode.CODE_181_CALL_IS_BEING_FORWARDED:				return "Call Is Being Forwarded";
				case EStatusCode.CODE_182_QUEUED:									return "Queued";
				case EStatusCode.CODE_183_SESSION_PROGRESS:						return "Session Progress";
					// Success.
				case EStatusCode.CODE_200_OK:										return "OK";

					// Redirection.
				case EStatusCode.CODE_300_MULTIPLE_CHOICES:					return "Multiple Choices";
				// 3xx redirection phrases; 300 sits directly above so the whole class is
				// contiguous in the switch.
				case EStatusCode.CODE_301_MOVED_PERMANENTLY:					return "Moved Permanently";
				case EStatusCode.CODE_302_MOVED_TEMPORARILY:					return "Moved Temporarily";
				case EStatusCode.CODE_305_USE_PROXY:							return "Use Proxy";
				case EStatusCode.CODE_380_ALTERNATIVE_SERVICE:					return "Alternative Service";

					// Request failure.
				case EStatusCode.CODE_400_BAD_REQUEST:							return "Bad Request";
				// 4xx phrases. CODE_406_NOT_ACCEPTABLE returns the same text as
				// CODE_606_NOT_ACCEPTABLE, so the returned text alone cannot tell which of the two
				// codes was passed.
				case EStatusCode.CODE_401_UNAUTHORIZED:							return "Unauthorized";
				case EStatusCode.CODE_402_PAYMENT_REQUIRED:						return "Payment Required";
				case EStatusCode.CODE_403_FORBIDDEN:							return "Forbidden";
				case EStatusCode.CODE_404_NOT_FOUND:							return "Not Found";
				case EStatusCode.CODE_405_METHOD_NOT_ALLOWED:					return "Method Not Allowed";
				case EStatusCode.CODE_406_NOT_ACCEPTABLE:						return "Not Acceptable";
				case EStatusCode.CODE_407_PROXY_AUTHENTICATION_REQUIRED:		return "Proxy Authentication Required";
				case EStatusCode.CODE_408_REQUEST_TIMEOUT:						return "Request Timeout";
				case EStatusCode.CODE_410_GONE:									return "Gone";
				case EStatusCode.CODE_413_REQUEST_ENTITY_TOO_LARGE:				return "Request Entity Too Large";
				case EStatusCode.CODE_414_REQUEST_URI_TOO_LONG:					return "Request-URI Too Long";
				case EStatusCode.CODE_415_UNSUPPORTED_MEDIA_TYPE:				return "Unsupported Media Type";
				case EStatusCode.CODE_416_UNSUPPORTED_URI_SCHEME:				return "Unsupported URI Scheme";
				case EStatusCode.CODE_420_BAD_EXTENSION:						return "Bad Extension";
				case EStatusCode.CODE_421_EXTENSION_REQUIRED:					return "Extension Required";
				case EStatusCode.CODE_423_INTERVAL_TOO_BRIEF:					return "Interval Too Brief";
				case EStatusCode.CODE_480_TEMPORARILY_UNAVAILABLE:				return "Temporarily Unavailable";
				case EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST:		return "Call/Transaction Does Not Exists";
				case EStatusCode.CODE_482_LOOP_DETECTED:						return "Loop Detected";
				case EStatusCode.CODE_483_TOO_MANY_HOPS:						return "Too Many Hops";
				case EStatusCode.CODE_484_ADDRESS_INCOMPLETE:					return "Address Incomplete";
				case EStatusCode.CODE_485_AMBIGUOUS:							return "Ambiguous";
				case EStatusCode.CODE_486_BUSY_HERE:							return "Busy Here";
				case EStatusCode.CODE_487_REQUEST_TERMINATED:					return "Request Terminated";
				case EStatusCode.CODE_488_NOT_ACCEPTABLE_HERE:					return "Not Acceptable Here";
				case EStatusCode.CODE_491_REQUEST_PENDING:						return "Request Pending";
				case EStatusCode.CODE_493_UNDECIPHERABLE:						return "Undecipherable";

					// Server failure.
				case EStatusCode.CODE_500_SERVER_INTERNAL_ERROR:				return "Server Internal Error";
				// 5xx phrases continue from 500 above; each returns the text of its own enum
				// member.
				case EStatusCode.CODE_501_NOT_IMPLEMENTED:						return "Not Implemented";
				case EStatusCode.CODE_502_BAD_GATEWAY:							return "Bad Gateway";
				case EStatusCode.CODE_503_SERVICE_UNAVAILABLE:					return "Service Unavailable";
				case EStatusCode.CODE_504_SERVER_TIMEOUT:						return "Server Timeout";
				case EStatusCode.CODE_505_VERSION_NOT_SUPPORTED:				return "Version Not Supported";
				case EStatusCode.CODE_513_MESSAGE_TOO_LARGE:					return "Message Too Large";

					// Global failure
				case EStatusCode.CODE_600_BUSY_EVERYWHERE:						return "Busy Everywhere";
				// 6xx phrases; 606 repeats the 406 text, as noted above.
				case EStatusCode.CODE_603_DECLINE:								return "Decline";
				case EStatusCode.CODE_604_DOES_NOT_EXIST_ANYWHERE:				return "Does Not Exists Anywhere";
				case EStatusCode.CODE_606_NOT_ACCEPTABLE:						return "Not Acceptable";
			}

			// Unknown codes return "" rather than null, so a caller can append the result to a
			// status line without a null check; an empty result is the only sign that the code was
			// not found.
			return "";
		}
	}
}
