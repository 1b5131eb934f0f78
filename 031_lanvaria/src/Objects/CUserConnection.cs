/*
 * A serializable data holder for one user connection: workplace Guid, a USB flag, internal line
 * Guid and number, user Guid, name and state, host name and connected time. Every member is a
 * plain get/set property over a private field, with no validation, so the string fields stay null
 * until assigned.
 */
namespace lanvaria.Objects
{
    using System;

    [Serializable]
    public class CUserConnection
    {
        private Guid m_IdWorkPlace;
        private bool m_HasUsb;
        private Guid m_IntLineId;
        private string m_IntLineNum;
        private Guid m_UserId;
        private string m_UserName;
        private EUserState m_UserState;
        private string m_HostName;
        /// <summary>
        /// The connected time is kept as free text, so no date format is parsed or enforced here.
        /// </summary>
        private string m_ConnectedTime;

        public Guid IdWorkplace
        {
            get { return m_IdWorkPlace; }
            set { m_IdWorkPlace = value; }
        }

        public bool HasUsb
        {
            get { return m_HasUsb; }
            set { m_HasUsb = value; }
        }

        public Guid IntLineId
        {
            get { return m_IntLineId; }
            set { m_IntLineId = value; }
        }

        public string IntLineNum
        {
            get { return m_IntLineNum; }
            set { m_IntLineNum = value; }
        }

        public Guid UserId
        {
            get { return m_UserId; }
            set { m_UserId = value; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public EUserState UserState
        {
            get { return m_UserState; }
            set { m_UserState = value; }
        }

        public string HostName
        {
            get { return m_HostName; }
            set { m_HostName = value; }
        }

        public string ConnectedTime
        {
            get { return m_ConnectedTime; }
            set { m_ConnectedTime = value; }
        }

    }
}
