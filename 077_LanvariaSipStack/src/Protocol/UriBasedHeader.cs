using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>Base class for uri based headers.</summary>
	/// <remarks>
	/// From        =  ( "From" / "f" ) HCOLON from-spec
	/// </remarks>
	public abstract class UriBasedHeader : SipHeader {
		/// <summary>Copies data from specified header.</summary>
		public void CopyFrom(UriBasedHeader header) {
			if (header == null) {
				throw new ArgumentNullException("header");
			}
			m_headerName  = header.m_headerName;
			m_displayName = header.m_displayName;

			m_uri.CopyFrom(header.m_uri);
			m_headerParams.CopyFrom(header.m_headerParams);
		}

		#region Properties
		
		/// <summary>Gets or sets display name. Value cannot be null.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string DisplayName {
			get {return m_displayName;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
              m_displayName = value;
			}
		}

		/// <summary>Gets or sets URI. Value cannot be null.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public SipUri Uri {
			get {return m_uri;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				// The given URI is stored by reference, unlike StartLine.RequestUri, which copies
				// it.
				m_uri = value;
			}
		}
		
		#endregion

		#region Overrides
		
		/// <summary>Sets header value. Parses and stores it.</summary>
		/// <param name="headerValue">Header value what to set.</param>
		/// <returns>Returns true if header-value was parsed successfully, otherwise false.</returns>
		protected override bool SetHeaderValue(string headerValue) {
			// Start with a clean state.
			m_displayName = "";
			m_uri.Clear();

			// BNF:
			//		name-addr =  [ display-name ] LAQUOT addr-spec RAQUOT
			//		display-name = *(token LWS)/ quoted-string

			if (headerValue == null || headerValue.Length == 0) {
				return false;
			}

			string displayValue = null;
			string uriValue     = null;

			// <addr-spec>
			int uriStart = ParserTools.FindOutsideOfQuoted(headerValue,'<',0);
			if (uriStart != -1) {
				int uriEnd = uriStart;
				ParserTools.SkipQuoted(headerValue,ref uriEnd);
				// SkipQuoted is expected to move uriEnd just past the matching '>' at uriStart.
				if (headerValue[uriEnd - 1] != '>') {
					return false;
				}
				// At least "<>" must span two characters before the brackets are trimmed.
				if (uriEnd - uriStart < 2) {
					return false;
				}

				// Text before '<' is the display name; it may be quoted or a plain token list.
				displayValue = headerValue.Substring(0,uriStart).Trim();

				// Trim <>
				uriStart++;
				uriEnd--;
				uriValue = headerValue.Substring(uriStart,uriEnd - uriStart).Trim();
			}
			else {
				// Without angle brackets the whole value is the address, so no display name or
				// header parameters are split off.
				uriValue = headerValue;
			}
			
			// There may be display value.
			if (displayValue != null) {
				m_displayName = ParserTools.Unquote(displayValue);
			}

		
			// Parse URI
			if (uriValue != "*") {
				// A failed URI parse leaves the header with an empty display name and a cleared
				// URI.
				if(!m_uri.Parse(uriValue)){
					return false;
				}
			} else {
				// "*" is stored as the host so GetHeaderValue can write it back without brackets.
				m_uri.Host = "*";
			}

			return true;
		}

		/// <summary>Gets header value.</summary>
		/// <returns>Returns header value.</returns>
		protected override string GetHeaderValue() {
			// "*"
			if (m_uri.Host == "*") {
				// The "*" form carries no display name or URI parts when written.
				return m_uri.Host;
			}

			StringBuilder headerValue = new StringBuilder();
			// <display-name>
			if (m_displayName.Length > 0) {
				// The display name is always written quoted, but embedded quotes are not escaped.
				headerValue.Append('\"');
				headerValue.Append(m_displayName);
				headerValue.Append("\" ");
			}

			// Append URI
			headerValue.Append('<');
			headerValue.Append(m_uri.ToString());
			headerValue.Append('>');

			return headerValue.ToString();
		}
		
		#endregion
		
		
		#region Member variables
		/// <summary>Holds display name.</summary>
		protected string m_displayName = "";

		/// <summary>Holds URI.</summary>
		protected SipUri m_uri = new SipUri();
		#endregion
	}
}
