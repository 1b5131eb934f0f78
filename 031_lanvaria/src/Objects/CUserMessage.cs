namespace lanvaria.Objects
{
    using System;
    using System.Collections;

    /// <summary>
    /// Serializable chat message; instances sort by SentDate through CompareTo.
    /// </summary>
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
        /// Stays null unless copied from another message or set through Files.
        /// </summary>
        private ArrayList m_Files;

        /// <summary>
        /// ID сообщения
        /// </summary>
        public Guid Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// Дата отправки
        /// </summary>
		public DateTime SentDate
		{
			get { return m_SentDate; }
			set { m_SentDate = value; }
		}

        /// <summary>
        /// ID Отправителя сообщения
        /// </summary>
        public Guid UserAId
        {
            get { return m_UserAId; }
            set { m_UserAId = value; }
        }

        /// <summary>
        /// Имя отправителя сообщения
        /// </summary>
        public string UserAName
        {
            get { return m_UserAName; }
            set { m_UserAName = value; }
        }

        /// <summary>
        /// ID Получателя сообщения
        /// </summary>
        public Guid UserBId
        {
            get { return m_UserBId; }
            set { m_UserBId = value; }
        }

        /// <summary>
        /// Имя получателя сообщения
        /// </summary>
        public string UserBName
        {
            get { return m_UserBName; }
            set { m_UserBName = value; }
        }

        /// <summary>
        /// Свойство указывающее на то, является ли текущий пользователь отправителем сообщения
        /// </summary>
        public bool IsMyMessage
        {
            get { return m_IsMyMessage; }
            set { m_IsMyMessage = value; }
        }
        /// <summary>
        /// Свойство указывающее на то, явзлется ли передаваемое сообщение чатом конференциии (т.е. нет конкретного получателя)
        /// </summary>
        public bool IsConferenceChat
        {
            get { return m_IsConferenceChat; }
            set { m_IsConferenceChat = value; }
        }

        public object SenderConfCompetitor
        {
            get { return m_SenderConfCompetitor; }
            set { m_SenderConfCompetitor = value; }
        }

        /// <summary>
        /// Свойство указывающее на то, является ли сообщение устаревшим
        /// </summary>
		public bool IsOld
		{
			get { return m_IsOld; }
			set { m_IsOld = value; }
		}

        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        /// <summary>
        /// Было ли сообщение просмотрено получателем
        /// </summary>
		public bool WasViewed
		{
			get { return m_WasViewed; }
			set { m_WasViewed = value; }
		}

        /// <summary>
        /// Дата просмотра
        /// </summary>
		public DateTime ViewedDate
		{
			get { return m_ViewedDate; }
			set { m_ViewedDate = value; }
		}

        /// <summary>
        /// Файлы с изображениями которые содержаться в сообщении
        /// </summary>
		public ArrayList Files
		{
			get { return m_Files; }
			set { m_Files = value; }
		}


        /// <summary>
        /// Only the three strings are set. Id stays Guid.Empty, both dates stay DateTime.MinValue
        /// and Files stays null.
        /// </summary>
        public CUserMessage()
        {
            m_Text = "";
            m_UserAName = "";
            m_UserBName = "";
        }
        /// <summary>
        /// Копирует в новый обьект передаваемое в конструктор
        /// </summary>
        public CUserMessage(CUserMessage msg)
        {
            // Shallow copy: Files and SenderConfCompetitor refer to the same objects as in msg, so
            // editing the list through one message changes the other. A null msg throws
            // NullReferenceException.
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
        /// Реализует интерфейс <see cref="IComparable"/>
        /// Используется для сортировки сообщений по полю SentDate 
        /// </summary>
        public int CompareTo(object obj)
        {
            // Non-messages, null included, compare as 0. Messages with equal SentDate also compare
            // as 0, so their relative order after an unstable sort is not fixed.
            if (!(obj is CUserMessage))
                return 0;
            return m_SentDate.CompareTo((obj as CUserMessage).SentDate);
        }
    }
}
