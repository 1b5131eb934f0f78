/*
 * Holds the user name, password, server host and port for a POP3 login, all changeable after
 * construction; the port defaults to 110, the standard POP3 port.
 */
namespace lanvaria.Objects.Mail.Pop3
{
	public class Pop3Credential
	{
		/// <summary>
		/// These are the two command words, in the order user then pass, that go with the user name
		/// and password.
		/// </summary>
		string[] m_sendStrings = new string[] {"user","pass"};
		string	m_user	= null;
		string	m_pass	= null;
		string	m_server= null;
		int	m_port	= 110;

		public string[] SendStrings
		{
			get{ return m_sendStrings; }
		}

		public string User
		{
			get
			{
				return m_user;
			}
			set
			{
				m_user = value;
			}
		}
		public string Pass
		{
			get
			{
				return m_pass;
			}
			set
			{
				m_pass = value;
			}
		}
		public string Server
		{
			get
			{
				return m_server;
			}
			set
			{
				m_server = value;
			}
		}
		public int ServerPort
		{
			get
			{
				return m_port;
			}
			set
			{
				m_port = value;
			}
		}

		public Pop3Credential(string user, string pass, string server, int port)
		{
			m_user	= user;
			m_pass	= pass;
			m_server= server;
			m_port	= port;
		}

		/// <summary>
		/// Leaves the name, password and server null, and sets the port to 110, the same default as
		/// the field initializer.
		/// </summary>
		public Pop3Credential()
		{
			m_user	= null;
			m_pass	= null;
			m_server= null;
			m_port	= 110;
		}
	}
}
