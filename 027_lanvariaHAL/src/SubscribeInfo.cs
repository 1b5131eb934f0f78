/*
 * Holds the headers, body and response of a SIP subscribe exchange and converts them to and from
 * native memory. Read and Write on a raw IntPtr walk a fixed block of 512-byte UTF-16 string slots
 * and 4-byte integers. Read and Write on a SUBSCRIBE_INFO copy field by field. The raw layout is
 * positional, so both directions must keep the same order and sizes. Failures on the IntPtr path
 * are logged to LogServer, not thrown.
 */
using System;
using System.Runtime.InteropServices;

namespace lanvaria.HAL
{
    [Serializable]
    public class SubscribeInfo
    {
        /// <summary>
        /// CallId has no setter, so the call id is fixed by a constructor or a Read call.
        /// </summary>
        protected string _callId;
        protected int _expires;
        protected int _minExpires;

        protected string _toURI = string.Empty;
        protected string _fromURI = string.Empty;

        protected string _accept = string.Empty;
        protected string _acceptEncoding = string.Empty;
        protected string _acceptLanguage = string.Empty;

        protected string _alertInfo = string.Empty;
        protected string _retryAfter = string.Empty;

        protected string _event = string.Empty;
        protected string _allowEvents = string.Empty;
        protected string _subscriptionState = string.Empty;

        protected string _contentDisposition = string.Empty;
        protected string _contentEncoding = string.Empty;
        protected string _contentLanguage = string.Empty;
        protected string _contentType = string.Empty;

        /// <summary>
        /// _contentLength is the body length that Write(IntPtr) compares with the native buffer
        /// size. _contentSize is filled only by Read(IntPtr).
        /// </summary>
        protected int _contentLength;
        protected int _contentSize;
        protected byte[] _content;

        protected int _responseCode;
        protected string _responseText = string.Empty;

        /// <summary>
        /// All other strings stay empty, the integers 0 and _content null.
        /// </summary>
        public SubscribeInfo(string callId, string sipEvent) {
            _callId = callId;
            _event = sipEvent;
        }

        /// <summary>
        /// Read's bool result is discarded, so a failed read leaves a partly filled object with
        /// only the log entry as a trace.
        /// </summary>
        public SubscribeInfo(IntPtr memoryToRead) {
            Read(memoryToRead);
        }


        public string CallId {
            get { return _callId; }
        }

        public int Expires {
            get { return _expires; }
            set { _expires = value; }
        }

        public int MinExpires {
            get { return _minExpires; }
            set { _minExpires = value; }
        }

        public string ToURI {
            get { return _toURI; }
            set { _toURI = value; }
        }

        public string FromURI {
            get { return _fromURI; }
            set { _fromURI = value; }
        }

        public string Accept {
            get { return _accept; }
            set { _accept = value; }
        }

        public string AcceptEncoding {
            get { return _acceptEncoding; }
            set { _acceptEncoding = value; }
        }

        public string AcceptLanguage {
            get { return _acceptLanguage; }
            set { _acceptLanguage = value; }
        }

        public string AlertInfo {
            get { return _alertInfo; }
            set { _alertInfo = value; }
        }

        public string RetryAfter {
            get { return _retryAfter; }
            set { _retryAfter = value; }
        }

        public string Event {
            get { return _event; }
            set { _event = value; }
        }

        public string AllowEvents {
            get { return _allowEvents; }
            set { _allowEvents = value; }
        }

        public string SubscriptionState {
            get { return _subscriptionState; }
            set { _subscriptionState = value; }
        }

        public string ContentDisposition {
            get { return _contentDisposition; }
            set { _contentDisposition = value; }
        }

        public string ContentEncoding {
            get { return _contentEncoding; }
            set { _contentEncoding = value; }
        }

        public string ContentLanguage {
            get { return _contentLanguage; }
            set { _contentLanguage = value; }
        }

        public string ContentType {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public byte[] Content {
            get { return _content; }
            // Assigning null sets the length to 0, so after this setter the length matches the
            // array.
            set { _content = value; _contentLength = (value != null ? value.Length : 0); }
        }

        public int ResponseCode {
            get { return _responseCode; }
            set { _responseCode = value; }
        }

        public string ResponseText {
            get { return _responseText; }
            set { _responseText = value; }
        }


        /// <summary>
        /// Reads the block in the order Write uses. The call id is at 0, expires at 512 and
        /// min-expires at 516. Fourteen 512-byte string slots follow from 520, ending where the
        /// body pointer sits at 7688; then come the buffer size, body length, response code and
        /// response text. Returns false after logging if any access throws, and fields read before
        /// that point keep their new values.
        /// </summary>
        public bool Read(IntPtr memoryToRead) {
            try {
                int offset = 0;
                // Each 512-byte slot holds up to 255 UTF-16 chars plus the terminator that
                // WriteString puts there.
                _callId = ReadString(memoryToRead, offset);
                offset += 512;

                _expires = ReadInt(memoryToRead, offset);
                offset += 4;

                _minExpires = ReadInt(memoryToRead, offset);
                offset += 4;

                _toURI = ReadString(memoryToRead, offset);
                offset += 512;

                _fromURI = ReadString(memoryToRead, offset);
                offset += 512;

                _accept = ReadString(memoryToRead, offset);
                offset += 512;

                _acceptEncoding = ReadString(memoryToRead, offset);
                offset += 512;

                _acceptLanguage = ReadString(memoryToRead, offset);
                offset += 512;

                _alertInfo = ReadString(memoryToRead, offset);
                offset += 512;

                _retryAfter = ReadString(memoryToRead, offset);
                offset += 512;

                _event = ReadString(memoryToRead, offset);
                offset += 512;

                _allowEvents = ReadString(memoryToRead, offset);
                offset += 512;

                _subscriptionState = ReadString(memoryToRead, offset);
                offset += 512;

                _contentDisposition = ReadString(memoryToRead, offset);
                offset += 512;

                _contentEncoding = ReadString(memoryToRead, offset);
                offset += 512;

                _contentLanguage = ReadString(memoryToRead, offset);
                offset += 512;

                _contentType = ReadString(memoryToRead, offset);
                offset += 512;

                // IntPtr.Size makes the later offsets depend on bitness. On 64-bit the size is at
                // 7696 and the response text at 7708; on 32-bit these are 7692 and 7704.
                IntPtr bufPtr = Marshal.ReadIntPtr(memoryToRead, offset);
                offset += IntPtr.Size;

                _contentSize = ReadInt(memoryToRead, offset);
                offset += 4;

                _contentLength = ReadInt(memoryToRead, offset);
                offset += 4;

                _responseCode = ReadInt(memoryToRead, offset);
                offset += 4;

                _responseText = ReadString(memoryToRead, offset);
                offset += 512;

                // The body is copied last, from the pointer read above. With a zero length or a
                // zero pointer, _content is left as it was: null for a new object.
                if (_contentLength > 0 && bufPtr != IntPtr.Zero) {
                    _content = new byte[_contentLength];
                    Marshal.Copy(bufPtr, _content, 0, _contentLength);
                }
            } catch (Exception ex) {
                LogServer.Log.Write("HALService", "Reading subscribe info failed with exception", ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes into a block whose body pointer and buffer size are already set. Strings and
        /// integers are overwritten, but those two slots are only read, and the body goes into that
        /// buffer. Exceptions are logged, not rethrown, so the caller cannot tell a partial write
        /// from a full one.
        /// </summary>
        public void Write(IntPtr memoryToWrite) {
            try {
                int offset = 0;
                WriteString(memoryToWrite, offset, _callId);
                offset += 512;

                WriteInt(memoryToWrite, offset, _expires);
                offset += 4;

                WriteInt(memoryToWrite, offset, _minExpires);
                offset += 4;

                WriteString(memoryToWrite, offset, _toURI);
                offset += 512;

                WriteString(memoryToWrite, offset, _fromURI);
                offset += 512;

                WriteString(memoryToWrite, offset, _accept);
                offset += 512;

                WriteString(memoryToWrite, offset, _acceptEncoding);
                offset += 512;

                WriteString(memoryToWrite, offset, _acceptLanguage);
                offset += 512;

                WriteString(memoryToWrite, offset, _alertInfo);
                offset += 512;

                WriteString(memoryToWrite, offset, _retryAfter);
                offset += 512;

                WriteString(memoryToWrite, offset, _event);
                offset += 512;

                WriteString(memoryToWrite, offset, _allowEvents);
                offset += 512;

                WriteString(memoryToWrite, offset, _subscriptionState);
                offset += 512;

                WriteString(memoryToWrite, offset, _contentDisposition);
                offset += 512;

                WriteString(memoryToWrite, offset, _contentEncoding);
                offset += 512;

                WriteString(memoryToWrite, offset, _contentLanguage);
                offset += 512;

                WriteString(memoryToWrite, offset, _contentType);
                offset += 512;

                // Same offset as Read's bufPtr; this slot and the size slot after it are left
                // untouched.
                IntPtr bufPtr = Marshal.ReadIntPtr(memoryToWrite, offset);
                offset += IntPtr.Size;

                int bufSize = ReadInt(memoryToWrite, offset);
                offset += 4;


                // With bufSize 256, a 200-byte body writes 200 and a 300-byte body writes 0.
                WriteInt(memoryToWrite, offset, _contentLength <= bufSize ? _contentLength : 0);
                offset += 4;

                // Bytes are copied only when they fit; an oversized body is skipped and its
                // length is written as 0 above.
                if (_contentLength > 0 && _contentLength <= bufSize && bufPtr != IntPtr.Zero) {
                    Marshal.Copy(_content, 0, bufPtr, _contentLength);
                }

                // The body copy does not move offset, so the response code lands right after the
                // length slot, where Read expects it.
                WriteInt(memoryToWrite, offset, _responseCode);
                offset += 4;

                WriteString(memoryToWrite, offset, _responseText);
            } catch (Exception ex) {
                LogServer.Log.Write("HALService", "Writing subscribe info failed with exception", ex.ToString());
            }
        }



        /// <summary>
        /// Copies the struct's fields one to one. The body is copied only when dwContentLength is
        /// positive and pContent is set.
        /// </summary>
        public void Read(ref SUBSCRIBE_INFO info) {
            _callId = info.szCallId;

            _expires = info.dwExpires;
            _minExpires = info.dwMinExpires;

            _toURI = info.szToURI;
            _fromURI = info.szFromURI;

            _accept = info.szAccept;
            _acceptLanguage = info.szAcceptLanguage;
            _acceptEncoding = info.szAcceptEncoding;

            _alertInfo = info.szAlertInfo;
            _retryAfter = info.szRetryAfter;

            _event = info.szEvent;
            _allowEvents = info.szAllowEvents;
            _subscriptionState = info.szSubscriptionState;

            _contentDisposition = info.szContentDisposition;
            _contentEncoding = info.szContentEncoding;
            _contentLanguage = info.szContentLanguage;
            _contentType = info.szContentType;

            if (info.dwContentLength > 0 && info.pContent != IntPtr.Zero) {
                _content = new byte[info.dwContentLength];
                Marshal.Copy(info.pContent, _content, 0, info.dwContentLength);
            }

            _responseCode = info.dwResponseCode;
            _responseText = info.szResponseText;
        }


        /// <summary>
        /// Fills the struct from the fields, overwriting each string and integer it carries.
        /// </summary>
        public void Write(ref SUBSCRIBE_INFO subscribeInfo) {
            subscribeInfo.szCallId = _callId;

            subscribeInfo.dwExpires = _expires;
            subscribeInfo.dwMinExpires = _minExpires;

            subscribeInfo.szToURI = _toURI;
            subscribeInfo.szFromURI = _fromURI;

            subscribeInfo.szAccept = _accept;
            subscribeInfo.szAcceptLanguage = _acceptLanguage;
            subscribeInfo.szAcceptEncoding = _acceptEncoding;

            subscribeInfo.szAlertInfo = _alertInfo;
            subscribeInfo.szRetryAfter = _retryAfter;

            subscribeInfo.szEvent = _event;
            subscribeInfo.szAllowEvents = _allowEvents;
            subscribeInfo.szSubscriptionState = _subscriptionState;

            subscribeInfo.szContentDisposition = _contentDisposition;
            subscribeInfo.szContentEncoding = _contentEncoding;
            subscribeInfo.szContentLanguage = _contentLanguage;
            subscribeInfo.szContentType = _contentType;

            // проверяем размер буфера
            if (_content != null && _content.Length < subscribeInfo.dwContentSize) {
                Marshal.Copy(_content, 0, subscribeInfo.pContent, _content.Length);
                subscribeInfo.dwContentLength = _content.Length;
            } else {
                subscribeInfo.dwContentLength = 0;
            }


            subscribeInfo.dwResponseCode = _responseCode;
            subscribeInfo.szResponseText = _responseText;
        }

        private void SetResponse(int code, string text) {
            _responseCode = code;
            _responseText = text;
        }


        /// <summary>
        /// Writes a null-terminated UTF-16 string into a 512-byte slot at ptr+offset. A string of
        /// 256 chars or more is cut to 255 so the terminator fits: a 300-char value writes 255
        /// chars and puts the zero char at byte 510. Null or empty writes only the terminator at
        /// the slot start.
        /// </summary>
        protected void WriteString(IntPtr ptr, int offset, string val) {
            IntPtr ManagedBuffer = IntPtr.Add(ptr, offset);
            if (val != null && val != string.Empty) {
                char[] chars = val.ToCharArray();
                int len = (chars.Length >= 256 ? 255 : chars.Length);
                Marshal.Copy(chars, 0, ManagedBuffer, len);
                // len * 2 turns the char count into the terminator's byte offset.
                Marshal.WriteInt16(ManagedBuffer, len * 2, 0);
            } else
                Marshal.WriteInt16(ManagedBuffer, 0);
        }


        protected void WriteInt(IntPtr ptr, int offset, int val) {
            Marshal.WriteInt32(ptr, offset, val);
        }


        /// <summary>
        /// Reads up to the first zero char with no length limit, so the slot must hold a terminator
        /// within its 512 bytes.
        /// </summary>
        protected string ReadString(IntPtr ptr, int offset) {
            IntPtr ManagedBuffer = IntPtr.Add(ptr, offset);
            return Marshal.PtrToStringUni(ManagedBuffer);
        }


        /// <summary>
        /// Offsets are in bytes, matching the 4-byte integer slots of the layout.
        /// </summary>
        protected int ReadInt(IntPtr ptr, int offset) {
            return Marshal.ReadInt32(ptr, offset);
        }
    }
}
