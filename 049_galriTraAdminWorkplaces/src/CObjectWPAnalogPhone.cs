/*
 * Models an analog phone on a workplace plan. It keeps links to a parent FXS object, a logical
 * parent phone and a room, plus a line Guid and optional department and user records. WriteToXml
 * writes each link as an id code after the base object's fields. UpdateRelationObjects later swaps
 * each non-null link for the script's object with the same Id. CopyTo moves the base state to
 * another analog phone and leaves that phone detached from any parent or user.
 */
using System;
using System.Collections.Generic;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
    [Serializable]
    public partial class CObjectWPAnalogPhone : CObjectWP,IWP, IWPPhone, IWPDefaultUser, IWPWebsockUser
    {
        #region Data
        /// <summary>
        /// UpdateRelationObjects looks up the parent links by Id, so only the Id of whatever object
        /// is stored here is used there.
        /// </summary>
        private CObjectWP m_ParentFXS = null;
        private Guid m_LineGuid = Guid.Empty;
        private CIntLine m_IntLine = null;

        private CObjectWP m_ParentLogic = null;
        private CObjectWPRoom m_ParentRoom = null;

        private CGuidString m_Department = null;
        /// <summary>
        /// DefaultUser and WebsockUser are optional; WriteToXml stores "-1" for a null one and the
        /// record's Id otherwise.
        /// </summary>
        private CGuidString m_DefaultUser = null;
        private CGuidString m_WebsockUser = null;
        #endregion

        #region Properties

        /// <summary>
        /// Родительский сервер
        /// </summary>
        public CObjectWP ParentFXS
        {
            get { return m_ParentFXS; }
            set
            {
                m_ParentFXS = value;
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
        /// Отдел
        /// </summary>
        public CGuidString Department
        {
            get { return m_Department; }
            set {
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
        #endregion

        #region Methods

        #region Constructors
        /// <summary>
        /// Both constructors set only the type tag after the base constructor. All links start null
        /// and LineGuid starts as Guid.Empty.
        /// </summary>
        public CObjectWPAnalogPhone()
            : base ()
        {
            m_Type = EObjectWPType.wptypeAnalogPhone;
        }

        public CObjectWPAnalogPhone(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeAnalogPhone;
        } 
        #endregion

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPAnalogPhone obj)
        {
            // The target is passed as its base type so the base CopyTo can fill the shared fields.
            // The lines after reset the target's links, so the copy belongs to no FXS, logical
            // phone, room or user until they are set again. Its LineGuid, IntLine and Department
            // keep the values it already had.
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            obj.ParentFXS = null;
            obj.ParentLogic = null;
            obj.ParentRoom = null;
            obj.DefaultUser = null;
            obj.WebsockUser = null;
        }


        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            // Child elements follow the base fields in a fixed order: Room, ParentLogic,
            // ParentFXS, LineGuid, DefaultUser, WebsockUser.
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            writer.WriteElementString("ParentLogic", GetIdCode(m_ParentLogic));
            writer.WriteElementString("ParentFXS", GetIdCode(m_ParentFXS));
            writer.WriteElementString("LineGuid", m_LineGuid.ToString());
            writer.WriteElementString("DefaultUser", m_DefaultUser == null ? "-1" : m_DefaultUser.Id.ToString());
            writer.WriteElementString("WebsockUser", m_WebsockUser == null ? "-1" : m_WebsockUser.Id.ToString());
            // Closes the object's element, which is still open after base.WriteToXml, so
            // everything this override adds must be written before this call.
            writer.WriteEndElement();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            // Each non-null link is replaced by the script's object with the same Id, and becomes
            // null if the script has none. For the room, a found object that is not a
            // CObjectWPRoom makes the cast throw InvalidCastException.
            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)(script.FindObjectById(m_ParentRoom.Id));
            if (m_ParentLogic != null)
                m_ParentLogic = script.FindObjectById(m_ParentLogic.Id);
            if (m_ParentFXS != null)
                m_ParentFXS = script.FindObjectById(m_ParentFXS.Id);
        }
        #endregion
    }
}
