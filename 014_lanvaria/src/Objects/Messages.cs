/*
 * Defines two serializable data classes. CUserMessage carries two users' ids and names, the text,
 * several flags, send and view times and a list of files. CUserMessageFile holds an id, a path and
 * a size. Both are plain property bags with no checks, and CUserMessage can also be sorted by its
 * send time.
 */
using System;
using System.Collections;



namespace lanvaria.Objects
{
	[Serializable]
	public class CUserMessage : IComparable
	{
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
		/// <summary>
		/// An untyped list; no element type is enforced here, and it stays null until assigned.
		/// </summary>
		private ArrayList m_Files;
		public Guid Id
		{
			get
			{
				return this.m_Id;
			}
			set
			{
				this.m_Id = value;
			}
		}
		public DateTime SentDate
		{
			get
			{
				return this.m_SentDate;
			}
			set
			{
				this.m_SentDate = value;
			}
		}
		public Guid UserAId
		{
			get
			{
				return this.m_UserAId;
			}
			set
			{
				this.m_UserAId = value;
			}
		}
		public string UserAName
		{
			get
			{
				return this.m_UserAName;
			}
			set
			{
				this.m_UserAName = value;
			}
		}
		public Guid UserBId
		{
			get
			{
				return this.m_UserBId;
			}
			set
			{
				this.m_UserBId = value;
			}
		}
		public string UserBName
		{
			get
			{
				return this.m_UserBName;
			}
			set
			{
				this.m_UserBName = value;
			}
		}
		public bool IsMyMessage
		{
			get
			{
				return this.m_IsMyMessage;
			}
			set
			{
				this.m_IsMyMessage = value;
			}
		}
		public bool IsConferenceChat
		{
			get
			{
				return this.m_IsConferenceChat;
			}
			set
			{
				this.m_IsConferenceChat = value;
			}
		}
		public object SenderConfCompetitor
		{
			get
			{
				return this.m_SenderConfCompetitor;
			}
			set
			{
				this.m_SenderConfCompetitor = value;
			}
		}
		public bool IsOld
		{
			get
			{
				return this.m_IsOld;
			}
			set
			{
				this.m_IsOld = value;
			}
		}
		public string Text
		{
			get
			{
				return this.m_Text;
			}
			set
			{
				this.m_Text = value;
			}
		}
		public bool WasViewed
		{
			get
			{
				return this.m_WasViewed;
			}
			set
			{
				this.m_WasViewed = value;
			}
		}
		public DateTime ViewedDate
		{
			get
			{
				return this.m_ViewedDate;
			}
			set
			{
				this.m_ViewedDate = value;
			}
		}
		public ArrayList Files
		{
			get
			{
				return this.m_Files;
			}
			set
			{
				this.m_Files = value;
			}
		}
		/// <summary>
		/// Text and both names start empty rather than null. Files stays null, the Guids are
		/// Guid.Empty and the dates are DateTime.MinValue.
		/// </summary>
		public CUserMessage()
		{
			this.m_Text = "";
			this.m_UserAName = "";
			this.m_UserBName = "";
		}
		/// <summary>
		/// Shallow copy: the Files list and SenderConfCompetitor are shared with msg, so changing
		/// the list's contents through either copy shows in both. msg must not be null.
		/// </summary>
		public CUserMessage(CUserMessage msg)
		{
			this.m_Id = msg.Id;
			this.m_SentDate = msg.SentDate;
			this.m_UserAId = msg.UserAId;
			this.m_UserAName = msg.UserAName;
			this.m_UserBId = msg.UserBId;
			this.m_UserBName = msg.UserBName;
			this.m_IsMyMessage = msg.IsMyMessage;
			this.m_IsConferenceChat = msg.IsConferenceChat;
			this.m_IsOld = msg.IsOld;
			this.m_Text = msg.Text;
			this.m_WasViewed = msg.WasViewed;
			this.m_ViewedDate = msg.ViewedDate;
			this.m_Files = msg.Files;
			this.m_SenderConfCompetitor = msg.SenderConfCompetitor;
		}
		/// <summary>
		/// Orders by SentDate, earlier first, so a sorted list runs from oldest to newest; any
		/// argument that is not a message compares as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is CUserMessage)
			{
				return this.m_SentDate.CompareTo((obj as CUserMessage).SentDate);
			}
			return 0;
		}
	}
	/// <summary>
	/// Id starts as Guid.Empty, Path as an empty string and Size as 0.
	/// </summary>
	[Serializable]
	public class CUserMessageFile
	{
		private Guid m_Id = Guid.Empty;
		private string m_Path = "";
		private int m_Size;
		public Guid Id
		{
			get
			{
				return this.m_Id;
			}
			set
			{
				this.m_Id = value;
			}
		}
		public string Path
		{
			get
			{
				return this.m_Path;
			}
			set
			{
				this.m_Path = value;
			}
		}
		public int Size
		{
			get
			{
				return this.m_Size;
			}
			set
			{
				this.m_Size = value;
			}
		}
	}
}
