using System;

namespace lanvaria.Objects
{
	public partial class CNotifyLogRecord
	{
		public CNotifyLogRecord()
		{
		}

		/// <summary>
		/// A notice of a kind from a sender to a user, made at a time; focus and color add the
		/// kind's modifiers (nltFocus, nltColor).
		/// </summary>
		public CNotifyLogRecord(Guid id, Guid iduser, DateTime time, ENotifyLogType type, string sender, string text, bool autohide, bool focus, bool color)
		{
			m_Id = id;
			IdUser = iduser;
			m_NotifyDateTime = time;
			m_LogType = type | (focus ? ENotifyLogType.nltFocus : 0) | (color ? ENotifyLogType.nltColor : 0);
			m_TextSender = sender ?? "";
			m_TextInfo = text ?? "";
			m_AutoHide = autohide;
		}

		/// <summary>The user the notice is for.</summary>
		public Guid IdUser { get; set; }
	}
}
