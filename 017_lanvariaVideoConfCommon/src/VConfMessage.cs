/*
 * Models a text message made of "Name: value" lines ended by CRLF. USER_ID, CONF_ID, REQUEST and
 * RESPONSE map to fixed fields, and every other header goes into Params in arrival order. ToString
 * writes the layout that Parse reads back. CreateResponse starts a reply for the same user,
 * conference and request.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;

namespace lanvaria.VideoConf.Common
{
	public class VConfHeader
	{
		private string	m_name  = "";
		private string  m_value = "";

		public VConfHeader()
		{
		}

		public VConfHeader( string name , string value )
		{
			m_name = name;
			m_value = value;
		}

		/// <summary>
		/// Splits at the first colon followed by a space, so "A: b: c" gives name "A" and value "b:
		/// c". Text without that separator, such as "A:b", returns null.
		/// </summary>
		public static VConfHeader	Parse( string str )
		{
			int i = str.IndexOf( ": " );
			if ( -1 == i )
			{
				return null;
			}
			VConfHeader h = new VConfHeader();
			h.m_name = str.Substring( 0 , i );
			h.m_value = str.Substring( i + 2 );
			return h;
		}

		public override string	ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( m_name);
			sb.Append( ": " );
			sb.Append( m_value );
			return sb.ToString();
		}

		public	string	Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public	string	Value
		{
			get { return m_value; }
			set { m_value = value; }
		}


	}

		
	public class VConfMessage
	{
		private String m_userId = "";
		private String m_conferenceId = "";
		private EVConfMethod m_request = EVConfMethod.NONE;
		private EVConfMethod m_response = EVConfMethod.NONE;
		private ArrayList m_params = new ArrayList();

		/// <summary>
		/// Neither ToString nor Parse uses this; the receiver sets it after parsing.
		/// </summary>
		private IPAddress m_recvAddress = null;

		public VConfMessage()
		{
		}

		/// <summary>
		/// Response stays NONE, Params stay empty and RecvAddress stays null, so the caller fills
		/// these in before sending.
		/// </summary>
		public VConfMessage	CreateResponse()
		{
			VConfMessage msg = new VConfMessage();
			msg.m_userId = m_userId;
			msg.m_conferenceId = m_conferenceId;
			msg.m_request = m_request;
			return msg;
		}

		public static VConfMessage	Parse( String str )
		{
			// '\r' and '\n' split separately, so each CRLF leaves an empty entry, which the loop
			// skips. The length check counts those empty entries: "a\r\nb" gives 3 pieces and is
			// rejected, while four CRLF-ended lines give 9.
			string [] s = str.Split( new char[]{'\r','\n'} );
			if ( s.Length < 4 )
			{
				return null;
			}
			VConfMessage msg = new VConfMessage();
			for ( int i = 0; i < s.Length; i++ )
			{
				if ( 0 == s[i].Length )
				{
					continue;
				}
				VConfHeader h = VConfHeader.Parse( s[i] );
				if ( null == h )
				{
					continue;
				}
				// Names match exactly and are case-sensitive. A repeated fixed header overwrites
				// the earlier value.
				if ( "USER_ID" == h.Name )
				{
					msg.UserID = h.Value;
				}
				else if ( "CONF_ID" == h.Name )
				{
					msg.ConferenceID = h.Value;
				}
				else if ( "REQUEST" == h.Name )
				{
					// Enum.Parse throws ArgumentException for a name that is not in EVConfMethod,
					// and the exception leaves Parse.
					msg.Request = (EVConfMethod) Enum.Parse( typeof(EVConfMethod) , h.Value );
				}
				else if ( "RESPONSE" == h.Name )
				{
					msg.Response = (EVConfMethod) Enum.Parse( typeof(EVConfMethod) , h.Value );
				}
				else
				{
					msg.Params.Add( h );
				}
			}
			return msg;
		}

		/// <summary>
		/// Always writes all four fixed headers, even when they are empty or NONE. Enum values are
		/// written by name, so Parse can read them back.
		/// </summary>
		public override string	ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( "USER_ID: " );
			sb.Append( m_userId );
			sb.Append( "\r\n" );
			sb.Append( "CONF_ID: " );
			sb.Append( m_conferenceId );
			sb.Append( "\r\n" );
			sb.Append( "REQUEST: " );
			sb.Append( m_request );
			sb.Append( "\r\n" );
			sb.Append( "RESPONSE: " );
			sb.Append( m_response );
			sb.Append( "\r\n" );
			foreach ( VConfHeader h in m_params )
			{
				sb.Append( h.ToString() );
				sb.Append( "\r\n" );
			}
			return sb.ToString();
		}

		public String UserID
		{
			get { return m_userId; }
			set { m_userId = value; }
		}

		public String ConferenceID
		{
			get { return m_conferenceId; }
			set { m_conferenceId = value; }
		}

		public EVConfMethod Request
		{
			get { return m_request; }
			set { m_request = value; }
		}

		public EVConfMethod	Response
		{
			get { return m_response; }
			set { m_response = value; }

		}

		public ArrayList	Params
		{
			get { return m_params; }
			set { m_params = value; }
		}

		public IPAddress	RecvAddress
		{
			get { return m_recvAddress; }
			set { m_recvAddress = value; }
		}
	}
}
