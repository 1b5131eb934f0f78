using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A notice shown to the user (a popup): its text, sender, kind and time.
	/// </summary>
	[Serializable]
	public partial class CNotifyLogRecord
	{
		private Guid m_Id;
		private string m_TextInfo = "";
		private string m_TextSender = "";
		private ENotifyLogType m_LogType;
		private bool m_AutoHide = true;
		private DateTime m_NotifyDateTime;

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string TextInfo
		{
			get { return m_TextInfo; }
			set { m_TextInfo = value; }
		}

		public string TextSender
		{
			get { return m_TextSender; }
			set { m_TextSender = value; }
		}

		public ENotifyLogType LogType
		{
			get { return m_LogType; }
			set { m_LogType = value; }
		}

		public bool AutoHide
		{
			get { return m_AutoHide; }
			set { m_AutoHide = value; }
		}

		public DateTime NotifyDateTime
		{
			get { return m_NotifyDateTime; }
			set { m_NotifyDateTime = value; }
		}
	}
}
