/*
 * Models a USB phone on a workplace plan with a line Guid, an optional department and links to a
 * room and a logical parent phone. Its constructors size it from StaticWP. WriteToXml appends the
 * room and parent codes and the line Guid after the base fields. UpdateRelationObjects rebinds
 * each non-null link by Id against the script, and CopyTo leaves the target's links empty.
 */
using System;
using System.Collections.Generic;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
    [Serializable]
    public partial class CObjectWPUSBPhone : CObjectWP, IWP, IWPPhone
    {
        #region Data
        private CObjectWPRoom m_ParentRoom = null;
        private Guid m_LineGuid = Guid.Empty;
        private CIntLine m_IntLine = null;

        private CObjectWP m_ParentLogic = null;

        private CGuidString m_Department = null;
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
        #endregion

        #region Methods

        #region Constructors
        public CObjectWPUSBPhone()
            : base ()
        {
            m_Type = EObjectWPType.wptypeUSBPhone;
            // Width and height come from the USB phone sizes in StaticWP, overriding any size set
            // by the base constructor.
            m_Width = StaticWP.m_SizeUSBPhoneX;
            m_Height = StaticWP.m_SizeUSBPhoneY;
            m_ParentRoom = null;
            m_ParentLogic = null;
        }

        public CObjectWPUSBPhone(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeUSBPhone;
            m_Width = StaticWP.m_SizeUSBPhoneX;
            m_Height = StaticWP.m_SizeUSBPhoneY;
            m_ParentRoom = null;
            m_ParentLogic = null;
        } 
        #endregion

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPUSBPhone obj)
        {
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            // Only the links are reset on the target. Its LineGuid, IntLine and Department keep
            // the values it already had, because the base CopyTo is the only other copy step.
            obj.ParentRoom = null;
            obj.ParentLogic = null;
        }

        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            // Child elements follow the base fields in the order Room, ParentLogic, LineGuid. The
            // final WriteEndElement then closes the object's element left open by the base call.
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            writer.WriteElementString("ParentLogic", GetIdCode(m_ParentLogic));
            writer.WriteElementString("LineGuid", m_LineGuid.ToString());
            writer.WriteEndElement();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            // A link whose Id the script cannot find becomes null. For the room, a found object
            // that is not a CObjectWPRoom makes the cast throw InvalidCastException.
            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)(script.FindObjectById(m_ParentRoom.Id));
            if (m_ParentLogic != null)
                m_ParentLogic = script.FindObjectById(m_ParentLogic.Id);
        }
        #endregion
    }
}
