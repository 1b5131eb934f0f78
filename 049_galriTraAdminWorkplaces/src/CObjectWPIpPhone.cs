/*
 * Models an IP phone on a workplace plan. It holds account settings (enabled and registration
 * flags, account name and password), an address, a codec list, a line Guid and optional department
 * and user records, plus links to a parent LAN object, a logical parent phone and a room.
 * WriteToXml appends these after the base object's fields, encoding flags as "1"/"0", prefixing
 * strings with "_" and packing the codec list into one string. UpdateRelationObjects swaps each
 * non-null link for the script's object with the same Id. CopyTo copies the settings, department
 * and codecs to another IP phone but leaves it unlinked.
 */
using System;
using System.Collections.Generic;
using lanvaria.Objects;
using System.Collections;

namespace galriTra.Admin.Workplaces
{
    [Serializable]
    public partial class CObjectWPIpPhone : CObjectWP, IWP, IWPLAN, IWPPhone, IWPDefaultUser, IWPWebsockUser
    {
        #region Data
        private IWPParentLAN m_ParentLAN = null;

        /// <summary>
        /// Enabled and UseRegistration default to true and the strings to "", so a new phone writes
        /// "1", "1" and "_" for them.
        /// </summary>
        private bool m_Enabled = true;
        private bool m_UseRegistration = true;
        private string m_AccountName = "";
        private string m_AccountPass = "";
        private string m_Address = "";

        private Guid m_LineGuid = Guid.Empty;
        private CIntLine m_IntLine = null;

        private CObjectWP m_ParentLogic = null;
        private CObjectWPRoom m_ParentRoom = null;

        private CGuidString m_Department = null;
        private CGuidString m_DefaultUser = null;
        private CGuidString m_WebsockUser = null;

        /// <summary>
        /// Holds codec numbers as boxed ints. WriteToXml casts each entry to int, so any other
        /// element type makes it throw InvalidCastException.
        /// </summary>
        private ArrayList m_CodecList = null;
        #endregion

        #region Properties
        /// <summary>
        /// Родительский сервер
        /// </summary>
        public IWPParentLAN ParentLAN
        {
            get { return m_ParentLAN; }
            set { m_ParentLAN = value; }
        }

        /// <summary>
        /// Включен ли аккаунт
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
            }
        }

        /// <summary>
        /// Использовать регистрацию
        /// </summary>
        public bool UseRegistration
        {
            get { return m_UseRegistration; }
            set
            {
                m_UseRegistration = value;
            }
        }

        /// <summary>
        /// Имя для регистрации
        /// </summary>
        public string AccountName
        {
            get { return m_AccountName; }
            set
            {
                m_AccountName = value;
            }
        }

        /// <summary>
        /// Пароль для регистрации
        /// </summary>
        public string AccountPass
        {
            get { return m_AccountPass; }
            set {
                m_AccountPass = value;
            }
        }

        /// <summary>
        /// Адрес
        /// </summary>
        public string Address
        {
            get { return m_Address; }
            set
            {
                m_Address = value;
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

        /// <summary>
        /// Список доступных кодеков
        /// </summary>
        public ArrayList CodecList
        {
            get { return m_CodecList; }
            set
            {
                m_CodecList = value;
            }
        }
        #endregion

        #region Methods

        #region Constructors
        public CObjectWPIpPhone()
            : base ()
        {
            m_Type = EObjectWPType.wptypeIpPhone;
            // Both constructors seed the codec list with the single entry 0, so a new phone writes
            // its codec element as "_0;".
            m_CodecList = new ArrayList();
            m_CodecList.Add(0);
        }

        public CObjectWPIpPhone(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeIpPhone;
            m_CodecList = new ArrayList();
            m_CodecList.Add(0);
        } 
        #endregion

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPIpPhone obj)
        {
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            // Links and users are cleared on the target instead of copied, so the copy is attached
            // to no LAN, logical phone, room or user.
            obj.ParentLAN = null; 
            obj.ParentLogic = null;
            obj.ParentRoom = null;
            obj.DefaultUser = null;
            obj.WebsockUser = null;
            obj.Enabled = m_Enabled;
            obj.UseRegistration = m_UseRegistration;
            obj.AccountName = m_AccountName;
            obj.AccountPass = m_AccountPass;
            obj.Address = m_Address;
            // Department is passed to the CGuidString constructor, so the target gets its own new
            // instance built from the source's instead of the same reference.
            obj.Department = new CGuidString(m_Department);

            // The target's list is cleared and refilled in place, so it must not be null.
            // Afterwards it holds the same codecs in the same order without sharing the source's
            // list.
            obj.CodecList.Clear();
            obj.CodecList.AddRange(m_CodecList);
        }


        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            writer.WriteElementString("ParentLogic", GetIdCode(m_ParentLogic));
            writer.WriteElementString("ParentLAN", GetIdCode(m_ParentLAN as CObjectWP));

            writer.WriteElementString("LineGuid", m_LineGuid.ToString());

            // Booleans are written as "1" or "0". The three strings below get a leading "_", so
            // their elements have text even when a value is empty.
            writer.WriteElementString("Enabled", m_Enabled ? "1" : "0");
            writer.WriteElementString("UseRegistration", m_UseRegistration ? "1" : "0");
            writer.WriteElementString("AccountName", "_" + m_AccountName.ToString());
            writer.WriteElementString("AccountPass", "_" + m_AccountPass.ToString());

            writer.WriteElementString("Address", "_" + m_Address.ToString());

            writer.WriteElementString("DefaultUser", m_DefaultUser == null ? "-1" : m_DefaultUser.Id.ToString());
            writer.WriteElementString("WebsockUser", m_WebsockUser == null ? "-1" : m_WebsockUser.Id.ToString());

            // The codec element is "_" followed by each code and a ";". Codes [0, 8] give "_0;8;",
            // the default list gives "_0;", and an empty list gives just "_".
            string strCodecList = "_";
            for (int i = 0; i < m_CodecList.Count; i++)
            {
                strCodecList += ((int)m_CodecList[i]).ToString() + ";";
            }
            writer.WriteElementString("CodecList", strCodecList);

            // Closes the object's element left open after base.WriteToXml, so every field above
            // becomes its child.
            writer.WriteEndElement();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            // If the script has no object with a stored Id, that link becomes null. A found object
            // of the wrong type for the room or LAN link makes the cast throw
            // InvalidCastException.
            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)(script.FindObjectById(m_ParentRoom.Id));
            if (m_ParentLogic != null)
                m_ParentLogic = script.FindObjectById(m_ParentLogic.Id);
            if (m_ParentLAN != null)
                m_ParentLAN = (IWPParentLAN)(script.FindObjectById(m_ParentLAN.Id));
        }
        #endregion
    }
}
