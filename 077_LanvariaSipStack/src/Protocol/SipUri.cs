using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>Provides functionality to parse, hold and write SIP/SIPS URI's.</summary>
	public class SipUri
	{
		/// <summary>Constructs {scheme}:///@:0.</summary>
		public SipUri() : this("","","",0) {}

		/// <summary>Constructs {scheme}://{user}@{host}:0.</summary>
		public SipUri(string scheme,string user,string host) : this(scheme,user,host,0) {}

		/// <summary>Constructs {scheme}://{user}@{host}:{port}.</summary>
		public SipUri(string scheme,string user,string host,int port)
		{
			m_host     = host;
			m_password = "";
			m_port     = port;
			m_scheme   = scheme;
			m_user     = user;
		}

		/// <summary>Constructs new SIP URI instance as copy of the specified URI.</summary>
		public SipUri(SipUri sipUri) {
			// CopyFrom throws on null, so this constructor rejects a null URI.
			CopyFrom(sipUri);
		}

		/// <summary>Removes all URI parts.</summary>
		public void Clear(){
			m_host     = "";
			m_password = "";
			m_port     = 0;
			m_scheme   = "";
			m_user     = "";

			m_paramCollection.Clear();
			m_headerCollection.Clear();
		}

		/// <summary>Parsers URI from specified string.</summary>
		/// <param name="str">String what contains URI.</param>
		/// <returns>Returns true if URI is valid and was successfully parsed.</returns>
		public bool Parse(string str) {
			// Clearing first means a failed parse never leaves parts of an earlier URI behind.
			Clear();
			if(str == null || str.Length == 0){
				return false;
			}

			int  pos = 0;

			// [user:password@]
			
			if(!ParseScheme(str,ref pos)){
				return false;
			}
			if(!ParseUserPassword(str,ref pos)){
				return false;
			}
			if(!ParseHostPort(str,ref pos)){
				return false;
			}
			// Parameters are optional, so their parsing cannot fail the whole URI.
			ParseParameters(str,pos);

			return true;
		}

		/// <summary>Copies SIP URI from specified uri.</summary>
		/// <exception cref="ArgumentNullException"><b>uri</b> is null.</exception>
		public void CopyFrom(SipUri uri) {
			if (uri == null) {
				throw new ArgumentNullException("uri");
			}
			m_scheme   = uri.m_scheme;
			m_user     = uri.m_user;
			m_password = uri.m_password;
			m_host     = uri.m_host;
			m_port     = uri.m_port;

			m_paramCollection.CopyFrom(uri.m_paramCollection);
			m_headerCollection.CopyFrom(uri.m_headerCollection);
		}

		/// <summary>Converts URI to it's string presentation.</summary>
		public override string ToString() {
			StringBuilder uri = new StringBuilder();

			// Scheme
			if (m_scheme.Length > 0) {
				uri.Append(m_scheme);
				uri.Append(':');
			}
			// User and password if any
			if (m_user.Length > 0) {
				uri.Append(m_user);
				if (m_password.Length > 0) {
					uri.Append(':');
					uri.Append(m_password);
				}
				uri.Append('@');
			}
			// Host
			uri.Append(m_host);
			// Port if any.
			if (m_port > 0) {
				uri.Append(':');
				// Port is read through the property, which returns m_port unchanged.
				uri.Append(Port);
			}

			// Parameters if any.
			if (m_paramCollection.Count > 0) {
				uri.Append(';');
				uri.Append(m_paramCollection.ToString(";"));
			}

			// Headers if any.
			if (m_headerCollection.Count > 0) {
				uri.Append('?');
				uri.Append(m_headerCollection.ToString("&"));
			}

			return uri.ToString();
		}

		/// <summary>Checks If this and specified URI are equal.</summary>
		/// <remarks>
		///	BNF:
		/// URI comparison:
		///		A SIP and SIPS URI are equivalent if they have the same
		//      scheme, userinfo and host components, and identical sets
		//      of URI parameters.
		/// URI parameters comparison:
		///		Two SIP or SIPS URIs are equivalent if both the userinfo
		//      and host part are identical and all the URI parameters
		//      appearing in both URIs are present in both and share the
		//      same value.
		//      Although an implementation may recognize values of these
		//      parameters, values of URI parameters not defined in this
		//      document MUST    be compared as case-sensitive strings.
		/// </remarks>
		/// <param name="uri">URI what to compare with.</param>
		/// <returns>Returns true if URI's are equal.</returns>
		public bool IsEqualTo(SipUri uri){
			if (uri == null) {
				return false;
			}

			// Scheme, user and password compare case-sensitively; host compares
			// case-insensitively.
			if (m_scheme != uri.m_scheme) {
				return false;
			}

			if (m_user != uri.m_user) {
				return false;
			}

			if (m_password != uri.m_password) {
				return false;
			}

			if (!ParserTools.StringsAreEqual(false,m_host,uri.m_host)) {
				return false;
			}

			if (m_port != uri.m_port) {
				return false;
			}

			// Must hold here all uri paramers.
			foreach (SipParameter param in m_paramCollection) {
				string paramValue = uri.m_paramCollection[param.Name];
				// If matching parameter exists, then compare param values, otherwise we must skip this.
				if (paramValue != null) {
					if (!ParserTools.StringsAreEqual(false,param.Value,paramValue)) {
						return false;
					}
				}
				else{
					// These parameters must be present in both URI's, other parameters are skipped.
					if(ParserTools.StringsAreEqual(false,param.Name,"user") ||
                       ParserTools.StringsAreEqual(false,param.Name,"ttl")||
                       ParserTools.StringsAreEqual(false,param.Name,"method")||
                       ParserTools.StringsAreEqual(false,param.Name,"maddr")){
						
						   return false;
					   }
				}
			}
			// Must hold here all what we have not matched.
			foreach (SipParameter param in uri.m_paramCollection) {
				string paramValue = m_paramCollection[param.Name];
				// If matching parameter exists, then compare param values, otherwise we must skip this.
				if (paramValue != null) {
					if (!ParserTools.StringsAreEqual(false,param.Value,paramValue)) {
						return false;
					}
				}
				else {
					// These parameters must be present in both URI's, other parameters are skipped.
					if(ParserTools.StringsAreEqual(false,param.Name,"user") ||
						ParserTools.StringsAreEqual(false,param.Name,"ttl") ||
                        ParserTools.StringsAreEqual(false,param.Name,"method")||
                        ParserTools.StringsAreEqual(false,param.Name,"maddr")){
						
                            return false;
					   }
				}
			}
			// Each uri header is matched to all headers of matching uri, but we must also check that
			// matching uri doesn't contain additional headers.
			if (m_headerCollection.Count != uri.m_headerCollection.Count) {
				return false;
			}
			
			foreach (SipParameter header in m_headerCollection) {
				string matchingHeaderValue = uri.m_headerCollection[header.Name];
				if (matchingHeaderValue == null) {
					return false;
				}
				if (!ParserTools.StringsAreEqual(false,header.Value,matchingHeaderValue)) {
					return false;
				}
			}

			return true;
		}

		#region Properties
		
		/// <summary>Gets or sets URI scheme. An example: 'sip','sips'. Value doesn't have ':'.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string Scheme {
			get {return m_scheme;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_scheme = value;
			}
		}

		/// <summary>Gets or sets user name.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string User {
			get {return m_user;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_user = value;
			}
		}

		/// <summary>Gets or sets the user password.</summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string Password {
			get {return m_password;}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_password = value;
			}
		}

		/// <summary>Gets or sets URI Host.</summary>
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

		/// <summary>Gets or sets the URI port.</summary>
		public int Port {
			get {return m_port;}
			set {
				if (value > 0) {
					m_port = value;
				}
				else{
					// Non-positive values are stored as -1 rather than 0, and ToString omits both.
					m_port = -1;
				}
			}
		}

		/// <summary>Gets URI paramers.</summary>
		public ParamCollection Params {
			get {return m_paramCollection;}
		}

		/// <summary>Gets URI headers.</summary>
		public ParamCollection Headers {
			get {return m_headerCollection;}
		}
		
		#endregion
		

		#region internal methods

		/// <summary>Parses URI scheme.</summary>
		/// <param name="str">URI string.</param>
		/// <param name="begin">Parsing pos from where to start parsing.</param> 
		/// <returns>Returns true if schame was parsed, otherwise false.</returns> 
		private bool ParseScheme(string str,ref int begin) {
			if(begin < 0 || begin >= str.Length){
				return false;
			}

			// The scheme ends at the first ':' anywhere in the string, so "user@host" with no
			// scheme fails here.
			begin = str.IndexOf(':',begin);
			if(begin == -1){
				return false;
			}
			m_scheme = str.Substring(0,begin).Trim();
			if(m_scheme.Length == 0){
				return false;
			}
			begin++;	// Skip delimiter

			return true;
		}

		/// <summary>Parses URI user and password.</summary>
		/// <param name="str">URI string.</param>
		/// <param name="begin">Parsing pos from where to start parsing.</param> 
		/// <returns>Returns true if user and password was parsed, otherwise false.</returns> 
		private bool ParseUserPassword(string str,ref int begin) {
			if(begin < 0 || begin >= str.Length){
				return false;
			}

			int tmpBegin = begin;
			// The '@' search stops at the first '?', so an '@' inside headers is not taken as the
			// user-info end; the user may hold ';', so an '@' inside parameters still is.
			int end = str.IndexOf('?',begin);
			begin = str.IndexOf('@',begin,(end == -1 ? str.Length : end) - begin);
			if(begin == -1){
				// With no '@' the position is restored, because user info is optional.
				begin = tmpBegin;
				return true;
			}
			else{
				string userPassword = str.Substring(tmpBegin,begin - tmpBegin).Trim();
				if(userPassword.Length == 0){
					return false;
				}

				// Only the first ':' splits user from password, so a password may contain ':'.
				int pos = userPassword.IndexOf(':');
				// User
				if(pos == -1){
					m_user = userPassword;
				}
				// User and password
				else{
					m_user = userPassword.Substring(0,pos).Trim();
					if(m_user.Length == 0){
						return false;
					}

					m_password = userPassword.Substring(++pos).Trim();
					if(m_password.Length == 0){
						return false;
					}
				}

				// Moves past the '@' so host parsing starts just after it.
				begin++; // Skip separator.
			}
		
			return true;
		}

		/// <summary>Parses URI host and port.</summary>
		/// <param name="str">URI string.</param>
		/// <param name="begin">Parsing pos from where to start parsing.</param> 
		/// <returns>Returns true if sucessful.</returns> 
		private bool ParseHostPort(string str,ref int begin) {
			if(begin == -1 || begin >= str.Length){
				return false;
			}

			// Host[:port]
			int  tmpBegin   = begin;
			string hostPort = null;
			// Host and port end at the first ';' or '?', where parameters or headers begin.
			begin = str.IndexOfAny(new char[]{';','?'},begin);
			if(begin == -1){
				hostPort = str.Substring(tmpBegin).Trim();
			}
			else{
				hostPort = str.Substring(tmpBegin,begin - tmpBegin).Trim();
			}
			if(hostPort.Length == 0){
				return false;
			}

			// Host
			int pos = hostPort.IndexOf(':',hostPort[0] == '[' ? Math.Max(hostPort.IndexOf(']'),0) : 0);
			if(pos == -1){
				m_host = hostPort;
			}
			// Host:port
			else{
				m_host = hostPort.Substring(0,pos).Trim();
				if(m_host.Length == 0){
					return false;
				}

				string port = hostPort.Substring(++pos).Trim();
				// A port that is not an integer fails the parse; a negative number still parses.
				if(!Int32.TryParse(port,out m_port)){
					return false;
				}
			}

			return true;
		}

		/// <summary>Parses URI params and headers.</summary>
		/// <param name="str">URI string.</param>
		/// <param name="begin">Parsing pos from where to start parsing.</param> 
		private void ParseParameters(string str,int begin) {
			if(begin < 0 || begin >= str.Length){
				return;
			}

			// parameters?headers

			string paramsStr  = str.Substring(begin).Trim();
			if(paramsStr.Length == 0){
				return;
			}

			string parameters = null;
			string headers    = null;

			// Headers follow the first '?', and everything before it is treated as parameters.
			int param = paramsStr.IndexOf('?');
			if(param == -1){
				parameters = paramsStr;
			}
			else{
				// A leading ';' is left on here; the collection parser drops the empty first
				// piece.
				parameters = paramsStr.Substring(0,param).Trim();
				headers    = paramsStr.Substring(++param).Trim();
			}

			if(parameters != null && parameters.Length > 0){
				m_paramCollection.Parse(parameters,';');
			}
			if(headers != null && headers.Length > 0){
				// URI headers are separated by '&', unlike parameters.
				m_headerCollection.Parse(headers,'&');
			}
		}

		#endregion
		
		#region member variables

		/// <summary>Holds scheme.</summary>
		private string m_scheme   = "";

		/// <summary>Holds user.</summary>
		private string m_user     = "";

		/// <summary>Holds password.</summary>
		private string m_password = "";

		/// <summary>Holds host name.</summary>
		private string m_host     = "";

		/// <summary>Holds port.</summary>
		private int    m_port;

		/// <summary>Holds URI parameters.</summary>
		private ParamCollection m_paramCollection = new ParamCollection();

		/// <summary>Holds URI headers.</summary>
		private ParamCollection m_headerCollection = new ParamCollection();

		#endregion
	}
}
