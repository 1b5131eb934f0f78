/*
 * Holds one message between two users, each given by a Guid and a display name, with flags, text,
 * view state and an attached file list. The copy constructor builds a second instance from an
 * existing one field by field. CompareTo orders messages by SentDate alone, so sorting a list of
 * them puts the oldest first.
 */
using System;
using System.Collections;

namespace Lanvaria.WebServerLibrary.Objects {
	[Serializable]
	public class CUserMessage : IComparable {
		private Guid m_Id;
		private DateTime m_SentDate;
		private Guid m_UserAId;
		private string m_UserAName;
		private Guid m_UserBId;
		private string m_UserBName;
		private bool m_IsMyMessage;
		private bool m_IsConferenceChat;
		private object m_SenderConfCompetitor;

		private bool m_IsOld;
		private string m_Text;
		private bool m_WasViewed;
		private DateTime m_ViewedDate;

		private ArrayList m_Files;

		public Guid Id{
			get{ return m_Id; }
			set{ m_Id = value; }
		}

		public DateTime SentDate{
			get{ return m_SentDate; }
			set{ m_SentDate = value; }
		}

		public Guid UserAId{
			get{ return m_UserAId; }
			set{ m_UserAId = value; }
		}

		public string UserAName{
			get{ return m_UserAName; }
			set{ m_UserAName = value; }
		}

		public Guid UserBId{
			get{ return m_UserBId; }
			set{ m_UserBId = value; }
		}

		public string UserBName{
			get{ return m_UserBName; }
			set{ m_UserBName = value; }
		}

		public bool IsMyMessage{
			get{ return m_IsMyMessage; }
			set{ m_IsMyMessage = value; }
		}

		public bool IsConferenceChat{
			get{ return m_IsConferenceChat; }
			set{ m_IsConferenceChat = value; }
		}

		public object SenderConfCompetitor{
			get{ return m_SenderConfCompetitor; }
			set{ m_SenderConfCompetitor = value; }
		}

		public bool IsOld{
			get{ return m_IsOld; }
			set{ m_IsOld = value; }
		}

		public string Text{
			get{ return m_Text; }
			set{ m_Text = value; }
		}

		public bool WasViewed{
			get{ return m_WasViewed; }
			set{ m_WasViewed = value; }
		}

		public DateTime ViewedDate{
			get{ return m_ViewedDate; }
			set{ m_ViewedDate = value; }
		}

		public ArrayList Files{
			get{ return m_Files; }
			set{ m_Files = value; }
		}

		/// <summary>
		/// Only the three strings are set here; the Guids and dates keep their default values, the
		/// flags are false, and m_Files stays null until assigned.
		/// </summary>
		public CUserMessage():base(){
			m_Text = "";
			m_UserAName = "";
			m_UserBName = "";
		}

		/// <summary>
		/// Files and SenderConfCompetitor are copied as references, so the new message shares the
		/// same ArrayList and object with msg; adding a file to one shows in the other.
		/// </summary>
		public CUserMessage( CUserMessage msg ):this(){
			m_Id = msg.Id;
			m_SentDate = msg.SentDate;
			m_UserAId = msg.UserAId;
			m_UserAName = msg.UserAName;
			m_UserBId = msg.UserBId;
			m_UserBName = msg.UserBName;
			m_IsMyMessage = msg.IsMyMessage;
			m_IsConferenceChat = msg.IsConferenceChat;
			m_IsOld = msg.IsOld;
			m_Text = msg.Text;
			m_WasViewed = msg.WasViewed;
			m_ViewedDate = msg.ViewedDate;
			m_Files = msg.Files;
			m_SenderConfCompetitor = msg.SenderConfCompetitor;
		}

		/// <summary>
		/// Any argument that is not a CUserMessage compares as 0, the same result as an equal date.
		/// </summary>
		public int CompareTo( object obj ) {
			if( obj is CUserMessage )
				return m_SentDate.CompareTo( ( (CUserMessage)obj ).SentDate );
			else
				return 0;
		}
	}
}
