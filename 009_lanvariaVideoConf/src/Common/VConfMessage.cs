/*
 * Represents a text conference message as fixed USER_ID, CONF_ID, REQUEST and RESPONSE headers
 * plus any other headers, kept in order in Params. Parse reads the text line by line through
 * VConfHeader.Parse, and ToString writes the same layout back with each line ended by CRLF.
 * CreateResponse starts a reply that carries over the identity and request of the message it
 * answers.
 */
using System;
using System.Text;
using System.Collections;
using System.Net;

namespace lanvaria.VideoConf.Common
{
	public class VConfMessage
	{
		#region Private fields

		private string m_userId = "";
		private string m_conferenceId = "";
		private EVConfMethod m_request;
		private EVConfMethod m_response;
		private ArrayList m_params = new ArrayList();
		private IPAddress m_recvAddress = null;

		#endregion

		#region Public interface

		/// <summary>
		/// The reply keeps user, conference and request; Response stays at the enum default, Params
		/// starts empty and RecvAddress stays null.
		/// </summary>
		public VConfMessage CreateResponse()
		{
			VConfMessage resp = new VConfMessage();
			resp.m_userId = m_userId;
			resp.m_conferenceId = m_conferenceId;
			resp.m_request = m_request;
			return resp;
		}

		#region Parse

		/// <summary>
		/// Parse string to message
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static VConfMessage Parse(string str)
		{
			// CR and LF each split on their own, so every CRLF leaves an empty piece, and the
			// length check below counts these; "A: 1" CRLF "B: 2" gives three pieces and is
			// rejected.
			string[] lines = str.Split(new char[] { '\r', '\n' });
		   
            if (lines.Length < 4)
				return null; // min 4 lines

			VConfMessage msg = new VConfMessage();
			for (int i = 0; i < lines.Length; i++)
			{
                // skip empty lines
                if (lines[i].Length == 0)
                    continue;
                
                VConfHeader hdr = VConfHeader.Parse(lines[i]);
                if (hdr == null)
                    continue;
				if (hdr.Name == "USER_ID")
				{
					msg.UserID = hdr.Value;
				}
				else if (hdr.Name == "CONF_ID")
				{
					msg.ConferenceID = hdr.Value;
				}
				else if (hdr.Name == "REQUEST")
				{
					// Enum.Parse throws for a name that is not an EVConfMethod member, and that
					// exception leaves Parse; a repeated known header overwrites the earlier
					// value.
					msg.Request = (EVConfMethod)Enum.Parse(typeof(EVConfMethod), hdr.Value);
				}
				else if (hdr.Name == "RESPONSE")
				{
					msg.Response = (EVConfMethod)Enum.Parse(typeof(EVConfMethod), hdr.Value);
				}
				else
				{
					msg.Params.Add(hdr);
				}
			}
			return msg;
		}
		#endregion

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("USER_ID: ");
			sb.Append(m_userId);
			sb.Append("\r\n");
			sb.Append("CONF_ID: ");
			sb.Append(m_conferenceId);
			sb.Append("\r\n");
			sb.Append("REQUEST: ");
			// The enum is appended by name, which is the form Parse reads back.
			sb.Append(m_request);
			sb.Append("\r\n");
			sb.Append("RESPONSE: ");
			sb.Append(m_response);
			sb.Append("\r\n");
			foreach (VConfHeader hdr in m_params)
			{
				sb.Append(hdr.ToString());
				sb.Append("\r\n");
			}
			return sb.ToString();
		}
		#endregion

		#region Public fields are

		public string UserID
		{
			get
			{
				return m_userId;
			}
			set
			{
				m_userId = value;
			}
		}

		public string ConferenceID
		{
			get
			{
				return m_conferenceId;
			}
			set
			{
				m_conferenceId = value;
			}
		}

		public EVConfMethod Request
		{
			get
			{
				return m_request;
			}
			set
			{
				m_request = value;
			}
		}

		public EVConfMethod Response
		{
			get
			{
				return m_response;
			}
			set
			{
				m_response = value;
			}
		}

		public ArrayList Params
		{
			get
			{
				return m_params;
			}
			set
			{
				m_params = value;
			}
		}

		public IPAddress RecvAddress
		{
			get
			{
				return m_recvAddress;
			}
			set
			{
				m_recvAddress = value;
			}
		}

		#endregion
	}
}
