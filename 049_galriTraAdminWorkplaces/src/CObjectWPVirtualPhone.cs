/*
 * Models a virtual phone on a workplace plan. It holds an account number, a list of channel Guids,
 * a line Guid, optional department and user records, and links to a room, a logical parent phone
 * and a parent virtual phone. The constructors size it from StaticWP and start with an empty
 * channel list. WriteToXml appends the links as id codes, the prefixed account number, the user
 * Ids and a nested StreamLines element. UpdateRelationObjects swaps each non-null link for the
 * script's object with the same Id, and CopyTo moves the base state and account number to another
 * virtual phone.
 */
using System;
using System.Collections.Generic;
using lanvaria.Objects;
using System.Collections;

namespace galriTra.Admin.Workplaces
{
    [Serializable]
    public class CObjectWPVirtualPhone : CObjectWP, IWP, IWPPhone, IWPDefaultUser, IWPWebsockUser
    {
        #region Data
        private CObjectWPRoom m_ParentRoom = null;
        private Guid m_LineGuid = Guid.Empty;
        private CIntLine m_IntLine = null;

        private CObjectWP m_ParentLogic = null;
        /// <summary>
        /// ParentVirtual lets one virtual phone point at another; it is rebound by Id like the
        /// other two links.
        /// </summary>
        private CObjectWP m_ParentVirtual = null;

        private string m_AccountNumber = "";

        private CGuidString m_Department = null;
        private CGuidString m_DefaultUser = null;
        private CGuidString m_WebsockUser = null;

        /// <summary>
        /// Each entry must be a boxed Guid: WriteToXml unboxes with (Guid), and any other type
        /// throws InvalidCastException.
        /// </summary>
        private ArrayList m_StreamLines = null;
        #endregion

        #region Properties
        /// <summary>
        /// Родительское помещение
        /// </summary>
        public CObjectWPRoom ParentRoom
        {
            get { return m_ParentRoom; }
            set
            {
                m_ParentRoom = value;
            }
        }

        /// <summary>
        /// Guid внутреннего локального номера
        /// </summary>
        public Guid LineGuid
        {
            get { return m_LineGuid; }
            set
            {
                m_LineGuid = value;
            }
        }

        /// <summary>
        /// Внутренний номер
        /// </summary>
        public CIntLine IntLine
        {
            get { return m_IntLine; }
            set
            {
                m_IntLine = value;
            }
        }

        /// <summary>
        /// Родительский логический телефон
        /// </summary>
        public CObjectWP ParentLogic
        {
            get { return m_ParentLogic; }
            set
            {
                m_ParentLogic = value;
            }
        }

        /// <summary>
        /// Родительский виртуальный телефон
        /// </summary>
        public CObjectWP ParentVirtual
        {
            get { return m_ParentVirtual; }
            set
            {
                m_ParentVirtual = value;
            }
        }

        /// <summary>
        /// Учетный номер
        /// </summary>
        public string AccountNumber
        {
            get { return m_AccountNumber; }
            set
            {
                m_AccountNumber = value;
            }
        }

        /// <summary>
        /// Отдел
        /// </summary>
        public CGuidString Department
        {
            get { return m_Department; }
            set
            {
                m_Department = value;
            }
        }

        /// <summary>
        /// Пользователь по умолчанию
        /// </summary>
        public CGuidString DefaultUser
        {
            get { return m_DefaultUser; }
            set
            {
                m_DefaultUser = value;
            }
        }

        /// <summary>
        /// Пользователь websocket-подключения
        /// </summary>
        public CGuidString WebsockUser
        {
            get { return m_WebsockUser; }
            set
            {
                m_WebsockUser = value;
            }
        }

        /// <summary>
        /// Список доступных каналов
        /// </summary>
        public ArrayList StreamLines
        {
            get { return m_StreamLines; }
            set
            {
                m_StreamLines = value;
            }
        }
        #endregion

        #region Methods

        #region Constructors
        public CObjectWPVirtualPhone()
            : base ()
        {
            m_Type = EObjectWPType.wptypeVirtualPhone;
            // Width and height come from the virtual phone sizes in StaticWP, overriding any size
            // set by the base constructor.
            m_Width = StaticWP.m_SizeVirtualPhoneX;
            m_Height = StaticWP.m_SizeVirtualPhoneY;
            m_ParentRoom = null;
            m_ParentLogic = null;
            m_ParentVirtual = null;
            m_StreamLines = new ArrayList();
        }

        public CObjectWPVirtualPhone(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeVirtualPhone;
            m_Width = StaticWP.m_SizeVirtualPhoneX;
            m_Height = StaticWP.m_SizeVirtualPhoneY;
            m_ParentRoom = null;
            m_ParentLogic = null;
            m_ParentVirtual = null;
            m_StreamLines = new ArrayList();
        } 
        #endregion

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPVirtualPhone obj)
        {
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            // All three links and both users are cleared on the target, so the copy starts
            // attached to no room, parent phone or user.
            obj.ParentRoom = null;
            obj.ParentLogic = null;
            obj.ParentVirtual = null;
            obj.DefaultUser = null;
            obj.WebsockUser = null;
            // The copy starts with an empty channel list; only the account number carries over.
            obj.StreamLines = new ArrayList();
            obj.AccountNumber = m_AccountNumber;
        }

        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            writer.WriteElementString("ParentLogic", GetIdCode(m_ParentLogic));
            writer.WriteElementString("ParentVirtual", GetIdCode(m_ParentVirtual));
            writer.WriteElementString("LineGuid", m_LineGuid.ToString());

            // The "_" prefix keeps the element non-empty, so an empty account number is written as
            // "_".
            writer.WriteElementString("AccountNumber", "_" + m_AccountNumber);

            // A null user is written as "-1", otherwise as its Id.
            writer.WriteElementString("DefaultUser", m_DefaultUser == null ? "-1" : m_DefaultUser.Id.ToString());
            writer.WriteElementString("WebsockUser", m_WebsockUser == null ? "-1" : m_WebsockUser.Id.ToString());

            // StreamLines records its entry count in the Quantity attribute and holds one child
            // per Guid. Each child is named "id" plus the index padded to at least three digits:
            // index 7 gives "id007", index 42 gives "id042", and index 1000 gives "id1000".
            writer.WriteStartElement("StreamLines");
            writer.WriteAttributeString("Quantity", m_StreamLines.Count.ToString());
            for (int i = 0; i < m_StreamLines.Count; i++)
            {
                Guid linegGuid = (Guid)m_StreamLines[i];
                writer.WriteElementString("id" + i.ToString("000"), linegGuid.ToString());
            }
            // This WriteEndElement closes StreamLines and the next one closes the object's element
            // left open by base.WriteToXml; dropping either would nest later output inside the
            // wrong element.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            // Each link is rebound separately. A missing Id leaves that link null, and a found
            // object that is not a CObjectWPRoom makes the ParentRoom cast throw
            // InvalidCastException.
            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)(script.FindObjectById(m_ParentRoom.Id));
            if (m_ParentLogic != null)
                m_ParentLogic = script.FindObjectById(m_ParentLogic.Id);
            if (m_ParentVirtual != null)
                m_ParentVirtual = script.FindObjectById(m_ParentVirtual.Id);
        }
        #endregion
    }
}
