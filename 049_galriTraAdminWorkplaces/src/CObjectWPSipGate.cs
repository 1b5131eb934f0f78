using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Security.AccessControl;
using System.Xml;

using lanvaria.Objects;
using System.Globalization;

namespace galriTra.Admin.Workplaces
{
    #region CObjectWPSipGate
    [Serializable]
    public partial class CObjectWPSipGate : CObjectWP, IWP, IWPLAN, IWPParentLAN
    {
        private IWPParentLAN m_ParentLAN = null;
        private CObjectWPRoom m_ParentRoom = null;
        private System.Guid m_GUID;
        private string m_Address = "";
        private lanvaria.Objects.ESipGateRegType m_RegType = 0;
        private bool m_HandleUnknownIncoming = false;
        private int m_RegistrationExpireTimeout = 3600;
        private CSipChannelStreamCollection m_SipStreams;
        private System.Collections.ArrayList m_Aliases;
        private string m_SipProxyAddress = "";
        private string m_SipProxyLogin = "";
        private string m_SipProxyPassword = "";
        private ObjectWPItemCollection m_TCPColl;

        public IWPParentLAN ParentLAN
        {
            get { return m_ParentLAN; }
            set { m_ParentLAN = value; }
        }

        public CObjectWPRoom ParentRoom
        {
            set { m_ParentRoom = value; }
            get { return m_ParentRoom; }
        }

        public System.Guid GUID
        {
            set { m_GUID = value; }
            get { return m_GUID; }
        }

        public string Address
        {
            set { m_Address = value; }
            get { return m_Address; }
        }

        public lanvaria.Objects.ESipGateRegType RegType
        {
            set { m_RegType = value; }
            get { return m_RegType; }
        }

        public bool HandleUnknownIncoming
        {
            set { m_HandleUnknownIncoming = value; }
            get { return m_HandleUnknownIncoming; }
        }

        public int RegistrationExpireTimeout
        {
            set { m_RegistrationExpireTimeout = value; }
            get { return m_RegistrationExpireTimeout; }
        }

        public CSipChannelStreamCollection SipStreams
        {
            set { m_SipStreams = value; }
            get { return m_SipStreams; }
        }

        public System.Collections.ArrayList Aliases
        {
            set { m_Aliases = value; }
            get { return m_Aliases; }
        }

        public string SipProxyAddress
        {
            set { m_SipProxyAddress = value; }
            get { return m_SipProxyAddress; }
        }

        public string SipProxyLogin
        {
            set { m_SipProxyLogin = value; }
            get { return m_SipProxyLogin; }
        }

        public string SipProxyPassword
        {
            set { m_SipProxyPassword = value; }
            get { return m_SipProxyPassword; }
        }

        public ObjectWPItemCollection TCPColl
        {
            set { m_TCPColl = value; }
            get { return m_TCPColl; }
        }
        public CObjectWPSipGate() : base()
        {
            m_Type = EObjectWPType.wptypeSipGate;
            m_Aliases = new System.Collections.ArrayList();
            m_SipStreams = new CSipChannelStreamCollection();
            m_TCPColl = new ObjectWPItemCollection();
            m_GUID = System.Guid.NewGuid();
        }

        public CObjectWPSipGate(int id, string name, int top, int left, int layer) : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeSipGate;
            m_Aliases = new System.Collections.ArrayList();
            m_SipStreams = new CSipChannelStreamCollection();
            m_TCPColl = new ObjectWPItemCollection();
            m_GUID = System.Guid.NewGuid();
        }

        /// <summary>
        /// GUID is not copied, so the copy keeps the one from its own constructor. Aliases are
        /// copied entry by entry into the target's existing list. The room and parent LAN are reset
        /// to null.
        /// </summary>
        public void CopyTo(ref CObjectWPSipGate obj)
        {
            CObjectWP l_obj = obj;
            base.CopyTo(ref l_obj);
            obj.ParentLAN = null;
            obj.ParentRoom = null;
            obj.Aliases.Clear();
            obj.Aliases.AddRange(m_Aliases);
            obj.Address = m_Address;
            obj.RegType = m_RegType;
            obj.RegistrationExpireTimeout = m_RegistrationExpireTimeout;
            obj.SipProxyAddress = m_SipProxyAddress;
            obj.SipProxyLogin = m_SipProxyLogin;
            obj.SipProxyPassword = m_SipProxyPassword;
            obj.HandleUnknownIncoming = m_HandleUnknownIncoming;
        }

        public override void WriteToXml(XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            writer.WriteElementString("GUID", m_GUID.ToString());
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            // A parent LAN that is not a CObjectWP is written as "-1", the same as null.
            writer.WriteElementString("ParentLAN", GetIdCode(m_ParentLAN as CObjectWP));
            writer.WriteElementString("Address", "_" + m_Address);
            writer.WriteElementString("RegType", ((int)m_RegType).ToString());
            writer.WriteElementString("HandleUnknownIncoming", m_HandleUnknownIncoming ? "1" : "0");
			writer.WriteElementString("RegistrationExpireTimeout", RegistrationExpireTimeout.ToString());
            writer.WriteElementString("SipProxyAddress", "_" + m_SipProxyAddress.ToString());
            writer.WriteElementString("SipProxyLogin", "_" + m_SipProxyLogin.ToString());
            writer.WriteElementString("SipProxyPassword", "_" + m_SipProxyPassword.ToString());

            // The Quantity attribute records the alias count so that a reader knows how many Alias
            // elements follow.
            writer.WriteStartElement("Aliases");
            writer.WriteAttributeString("Quantity", m_Aliases.Count.ToString());
            for (int i = 0; i < m_Aliases.Count; i++)
            {
                writer.WriteStartElement("Alias");
                // Every alias must be a string, or this cast throws InvalidCastException.
                writer.WriteAttributeString("Address", (string)m_Aliases[i]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            CSipChannelStreamCollection.WriteToXml(writer, m_SipStreams, "SipStreams");
            ObjectWPItemCollection.WriteToXml(writer, m_TCPColl, "LANObjects");

            // Closes the element that the base WriteToXml opened.
            writer.WriteEndElement();

        }

        /// <summary>
        /// Same resolution as for the server: the room, the parent LAN and the LAN objects are
        /// looked up by id. Entries that are not found are removed from TCPColl.
        /// </summary>
        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)script.FindObjectById(m_ParentRoom.Id);
            if (m_ParentLAN != null)
                m_ParentLAN = (IWPParentLAN)script.FindObjectById(m_ParentLAN.Id);

            for (int i = 0; i < m_TCPColl.Count; i++)
            {
                if (m_TCPColl[i] == null)
                    continue;

                CObjectWP l_new = script.FindObjectById(m_TCPColl[i].Id);
                if (l_new != null)
                    m_TCPColl[i] = l_new;
                else
                {
                    m_TCPColl.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    #endregion
}
