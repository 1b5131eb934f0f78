using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>Represents SIP start line.</summary>
	public class StartLine {
		/// <summary>Constructs new empty start line instance.</summary>
		public StartLine() {}

		/// <summary>Clears start line.</summary>
		public void Clear(){
			m_method     = "";
			m_requestUri.Clear();
			m_statusCode = EStatusCode.CODE_0_BAD_CODE;
			m_reasonPhrase = "";
		}

		/// <summary>Parses SIP start line from the specified string.</summary>
		/// <param name="str">String to parse.</param>
		/// <returns>returns true of string was parsed.</returns>
		/// <remarks>
		/// If the specified string is null or empty, the previous data is not changed.
		/// </remarks>
		public bool Parse(string str) {
			// Check that we have valid data.
			if(str == null || str.Length == 0){
				// Empty input returns before Clear, so the earlier start line stays.
				return false;
			}

			Clear();
			// A response.
			if (str.StartsWith("SIP/2.0 ")) {
				return ParseStatusLine(str);
			}
			// A request.
			else{
				return ParseRequestLine(str);
			}
		}

		/// <summary>Copies data from specified start line.</summary>
		/// <param name="startLine">Start line from where to copy data.</param>
		public void CopyFrom(StartLine startLine) {
			if (startLine == null) {
				throw new ArgumentNullException("startLine");
			}
			m_method       = startLine.m_method;
			m_requestUri.CopyFrom(startLine.m_requestUri);
			m_statusCode   = startLine.m_statusCode;
			m_reasonPhrase = startLine.m_reasonPhrase;
		}

		/// <summary>Converts SIP start line to it's string presentation.</summary>
		public override string ToString() {
			StringBuilder startLine = new StringBuilder();

			// Request.
			if (IsRequest) {
				// Append Method
				startLine.Append(m_method);
					startLine.Append(' ');
				// Append Request-URI
				startLine.Append(m_requestUri.ToString());
				startLine.Append(' ');
				// Append Version
				startLine.Append("SIP/2.0");
			}
				// Response.
			else {
				// Append Version
				startLine.Append("SIP/2.0 ");
				// Append Status-Code
				int code = (int)m_statusCode;
				// The numeric code is written as it stands, whether or not it has a name in
				// EStatusCode.
				startLine.Append(code.ToString());
				startLine.Append(' ');
				// Append Reason-Phrase
				startLine.Append(m_reasonPhrase);
			}

			return startLine.ToString();
		}
		
		#region Properties		
		/// <summary>Gets if start line contains request.</summary>
		public bool IsRequest {
			// A line is a request only when it has a method; a cleared line counts as a response.
			get {return m_method != "";}
		}

		/// <summary>Gets if start line contains 1xx response.</summary>
		public bool Is1xxResponse {
			get {
				if (IsRequest) {
					return false;
				}
				// Example: class 400 matches codes 400 through 499.
				return IsStatusCodeClass(100);			
			}
		}

		/// <summary>Gets if start line contains 2xx response.</summary>
		public bool Is2xxResponse {
			get {
				if (IsRequest) {
					return false;
				}
				return IsStatusCodeClass(200);
			}
		}

		/// <summary>Gets if start line contains 3xx response.</summary>
		public bool Is3xxResponse {
			get {
				if (IsRequest) {
					return false;
				}
				return IsStatusCodeClass(300);
			}
		}

		/// <summary>Gets if start line contains 4xx response.</summary>
		public bool Is4xxResponse {
			get {
				if (IsRequest) {
					return false;
				}
				return IsStatusCodeClass(400);
			}
		}

		/// <summary>Gets if start line contains 5xx response.</summary>
		public bool Is5xxResponse {
			get {
				if (IsRequest) {
					return false;
				}
				return IsStatusCodeClass(500);
			}
		}

		/// <summary>Gets if start line contains 6xx response.</summary>
		public bool Is6xxResponse {
			get {
				if (IsRequest) {
					return false;
				}
				return IsStatusCodeClass(600);
			}
		}

		/// <summary>Gets if start line contains negative response(3xx,4xx,5xx,6xx)</summary>
		public bool IsNegativeResponse {
			// A cleared line, with code 0, is not a negative response.
			get {return (Is3xxResponse || Is4xxResponse || Is5xxResponse || Is6xxResponse);}
		}

		/// <summary>Gets or sets request Method.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string Method {
			get {return m_method;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_method = value;
			}
		}

		/// <summary>Gets or sets request URI. Setting copies the specified URI.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public SipUri RequestUri {
			get {return m_requestUri;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				// The URI is copied, so later changes to the given object do not reach this start
				// line.
				m_requestUri.CopyFrom(value);
			}
		}

		/// <summary>Gets or sets response SipStatusCode.</summary>
		public EStatusCode StatusCode {
			get {return m_statusCode;}
			set {m_statusCode = value;}
		}

		/// <summary>Gets or sets response Reason-Phrase.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string ReasonPhrase {
			get {return m_reasonPhrase;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_reasonPhrase = value;
			}
		}

		#endregion


		#region Internal methods

		/// <summary>Parses SIP Request-Line from the specified string.</summary>
		/// <param name="str">String to parse.</param>
		/// <returns>Returns true if string was wel-formed and parsed.</returns> 
		private bool ParseRequestLine(string str) {
			if (!str.EndsWith(" SIP/2.0")) {
				return false;
			}
			// Parse Method
			int pos = str.IndexOf(' ');
			if (pos == -1) {
				return false;
			}

			// The method is everything before the first space, so a leading space leaves it empty
			// and fails.
			m_method = str.Substring(0,pos);
			if (m_method == "") {
				return false;
			}
			if (!SipMethod.IsMethod(m_method)) {
				return false;
			}
			pos++;

			// Parse Request-URI
			int uriLen = str.Length - 8;
			// Rejects a line where nothing lies between the method and the version.
			if (uriLen <= pos) {
				return false;
			}

			string uriString = str.Substring(pos,uriLen - pos);
			if (!m_requestUri.Parse(uriString)) {
				return false;
			}

			return true;
		}

		/// <summary>Parses SIP response start line.</summary>
		/// <param name="str">String to parse.</param>
		/// <returns>Returns true if string was wel-formed and parsed.</returns> 
		private bool ParseStatusLine(string str) {
			// Jumpt over SIP/2.0
			int pos = 8;
			if (pos >= str.Length) {
				return false;
			}
			// Parse Status-Code
			int codePos = str.IndexOf(' ',pos);
			// A status line with no space after the code, such as "SIP/2.0 200", is rejected.
			if (codePos == -1) {
				return false;
			}

			string codeStr = str.Substring(pos,codePos - pos);
			int code = 0;
			if(!Int32.TryParse(codeStr,out code)){
				return false;
			}			
			// Any integer is accepted and cast, even one that names no enum member.
			m_statusCode = (EStatusCode)code;

			// Parse Reason-Phrase
			codePos++;
			if(codePos < str.Length) {
				// With nothing after the code's space, the reason phrase stays empty.
				m_reasonPhrase = str.Substring(codePos);
			}

			return true;
		}

		/// <summary>Gets if status-code class matches specifyied code class.</summary>
		/// <param name="codeClass">Status-Code class. For example: If specifyied 300 and m_statusCode = 301 returned value is true.</param>
		/// <returns>Returns true if status-code is in the specified class.</returns>
		private bool IsStatusCodeClass(int codeClass) {
			int code = (int)m_statusCode;
			if (code < codeClass) {
				return false;
			}

			// Not in range
			if (code >= (codeClass + 100)) {
				return false;
			}

			return true;
		}

		#endregion


		#region Member Variables

		/// <summary>Holds request-URI.</summary>
		private SipUri m_requestUri = new SipUri();

		/// <summary>Holds method. If value is null empty string for compareability porposes.</summary>
		private string m_method = "";

		/// <summary>Holds status-code.</summary>
		private EStatusCode m_statusCode;

		/// <summary>Holds reason-phrase. If value is null empty string.</summary>
		private string m_reasonPhrase = "";

		#endregion
	}
}
