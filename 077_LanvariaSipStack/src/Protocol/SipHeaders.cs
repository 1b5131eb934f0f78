using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
	#region Contact

	/// <summary>Represents SIP Contact header.</summary>
	/// <remarks>
	/// Contact        =  ("Contact" / "m" ) HCOLON
	///						( STAR / (contact-param *(COMMA contact-param)))
	/// </remarks>
	public class Contact : UriBasedHeader {
		/// <summary>Constructs new instance of this class.</summary>
		public Contact() { 
			m_headerName = "Contact"; 
		}
	} 

	#endregion


	#region From

	/// <summary>Represents SIP From header.</summary>
	/// <remarks>
	/// From        =  ( "From" / "f" ) HCOLON from-spec
	/// </remarks>
	public class From : UriBasedHeader {
		/// <summary>Constructs new instance of this class.</summary>
		public From() { 
			m_headerName = "From"; 
		}
	}

	#endregion


	#region To

	/// <summary>Represents SIP To header.</summary>
	/// <remarks>
	/// To        =  ( "To" / "t" ) HCOLON ( name-addr / addr-spec ) *( SEMI to-param )
	/// </remarks>
	public class To : UriBasedHeader {
		/// <summary>Constructs new instance of this class.</summary>
		public To() { 
			m_headerName = "To"; 
		}
	} 

	#endregion


	#region Route

	/// <summary>Represents SIP Route header.</summary>
	/// <remarks>
	/// Route        =  "Route" HCOLON route-param *(COMMA route-param)
	/// </remarks>
	public class Route : UriBasedHeader {
		/// <summary>Constructs new instance of this class.</summary>
		public Route() { 
			m_headerName = "Route"; 
		}
	}

	#endregion


	#region RecordRoute

	/// <summary>Represents SIP Record-Route header.</summary>
	/// <remarks>
	/// Record-Route      = "Record-Route" HCOLON rec-route *(COMMA rec-route)
	/// </remarks>
	public class RecordRoute : UriBasedHeader {
		/// <summary>Constructs new instance of this class.</summary>
		public RecordRoute() { 
			m_headerName = "Record-Route"; 
		}
	}

	#endregion


	#region ReplyTo

	/// <summary>Represents SIP ReplyTo header.</summary>
	/// <remarks>
	/// Reply-To  =  "Reply-To" HCOLON rplyto-spec
	/// </remarks>
	public class ReplyTo : UriBasedHeader {
		/// <summary>Constructs new ReplyTo header object.</summary>
		public ReplyTo() { 
			m_headerName = "Reply-To"; 
		}
	}

	#endregion


	#region Via

	/// <summary>Represents SIP Via header field.</summary>
	public class Via : SipHeader {
		/// <summary>Constructs new instance of this class.</summary>
		public Via() {
			m_headerName = "Via";
			// UDP is the default transport until a header value is parsed.
			m_protocol   = "UDP";
		}

		/// <summary>Copies data from specified Via to this object.</summary>
		public void CopyFrom(Via via) {
			if (via == null) {
				throw new ArgumentNullException("via");
			}
			// The header name is copied too, since a Via object may have been renamed.
			m_headerName   = via.m_headerName;
			m_protocol     = via.m_protocol;
			m_host         = via.m_host;
			m_port         = via.m_port;

			m_headerParams.CopyFrom(via.m_headerParams);
		}

		/// <summary>Gets if two Via's are considered equal.</summary>
		public bool IsEqualTo(Via via) {
			if (via == null) {
				return false;
			}
			
			if (m_protocol != via.m_protocol) {
				return false;
			}

			// Host compares case-sensitively here, unlike SipUri, where it does not.
			if (m_host != via.m_host) {
				return false;
			}

			if (m_port != via.m_port) {
				return false;
			}

			// Equal counts plus a match by name for each parameter give equal sets; parameter
			// names compare case-insensitively.
			if (m_headerParams.Count != via.m_headerParams.Count) {
				return false;
			}

			foreach (SipParameter param in m_headerParams.Collection) {
				string via2ParamValue = via.m_headerParams[param.Name];
				if (via2ParamValue == null) {
					return false;
				}

				if (!ParserTools.StringsAreEqual(false,param.Value,via2ParamValue)) {
					return false;
				}
			}

			return true;
		}

		#region Properies		

		/// <summary>Gets or sets transport protocol. Normally "UDP" or "TCP".</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string TransportProtocol {
			get {return m_protocol;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_protocol = value;
			}
		}

		/// <summary>Gets or sets sent-by host.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string Host {
			get {return m_host;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_host = value;
			}
		}

		/// <summary>Gets or sets sent-by port. If set to negative value,then excpetio is thrown.</summary>
		/// <exception cref="ArgumentException">Port is negative.</exception>
		public int Port {
			get {return m_port;}
			set {
				if (value < 0) {
					throw new ArgumentException();
				}
				m_port = value;
			}
		}
		
		#endregion
		
		
		#region Overrides
		
		/// <summary>Sets header value. Parses and stores it.</summary>
		/// <param name="headerValue">Header value what to set.</param>
		/// <returns>Returns true if header-value was parsed successfully, otherwise false.</returns>
		protected override bool SetHeaderValue(string headerValue) {
			// Start with a clean state.
			m_protocol = "";
			m_port     = 0;
			m_host     = "";

			if (headerValue == null || headerValue.Length == 0) {
				return false;
			}

			// BNF:
			//		sent-protocol = protocol-name SLASH protocol-version SLASH transport
			//		protocol-name = "SIP" / token
			//		protocol-version = token
			//		transport = "UDP" / "TCP" / "TLS" / "SCTP" / other-transport
			//		sent-by = host [COLON port]
			string[] viaStrings = headerValue.Split(new char[]{'/'},StringSplitOptions.RemoveEmptyEntries);
			if (viaStrings.Length != 3) {
				return false;
			}
			if (viaStrings[0].Trim().Length == 0 || viaStrings[1].Trim().Length == 0) {
				return false;
			}
			// The protocol name and version are checked for content but not kept; the output
			// always writes "SIP/2.0/".
			headerValue = viaStrings[2].Trim();

			// The transport and sent-by are separated by whitespace, as in "UDP host:5060".
			int pos = ParserTools.FindWhiteSpace(headerValue,0);
			if (pos == -1) {
				return false;
			}
			m_protocol = headerValue.Substring(0,pos).Trim();
			if (m_protocol.Length == 0) {
				return false;
			}

			if (++pos >= headerValue.Length) {
				return false;
			}
			m_host = headerValue.Substring(pos).Trim();
			if (m_host.Length == 0) {
				return false;
			}

			// The first ':' after any bracketed IPv6 literal splits host from port; the brackets
			// stay part of the host.
			pos = m_host.IndexOf(':',m_host[0] == '[' ? Math.Max(m_host.IndexOf(']'),0) : 0);
			if (pos != -1) {
				if (pos + 1 >= m_host.Length) {
					return false;
				}
				string portStr = m_host.Substring(pos + 1).Trim();
				if (portStr.Length == 0) {
					return false;
				}
				// A port that is not an integer fails the header.
				if (!Int32.TryParse(portStr,out m_port)) {
					return false;
				}
				m_host = m_host.Substring(0,pos).Trim();
				if (m_host.Length == 0) {
					return false;
				}
			}						

			return true;
		}

		/// <summary>Gets header value.</summary>
		/// <returns>Returns header value.</returns>
		protected override string GetHeaderValue() {
			// Without a host nothing is written, even when the transport is set.
			if (m_host.Length == 0) {
				return String.Empty;
			}

			StringBuilder headerValue = new StringBuilder();
			headerValue.Append("SIP/2.0/");
			// The transport is always written upper case, whatever case was parsed or set.
			headerValue.Append(m_protocol.ToUpper());
			headerValue.Append(' ');
			headerValue.Append(m_host);
			if (m_port > 0) {
				headerValue.Append(':');
				headerValue.Append(m_port.ToString());
			}

			return headerValue.ToString();
		}

		#endregion


		#region Member variables

		/// <summary>Branch magic cookie.</summary>
		public const string BRANCH_MAGIC_COOKIE = "z9hG4bK";
		
		
		/// <summary>Holds sent-by port.</summary>
		private int    m_port;

		/// <summary>Holds sent-protocol.</summary>
		private string m_protocol = "UDP";


		/// <summary>Holds sent-by host.</summary>
		private string   m_host   = "";

		#endregion
	}

	#endregion

}
