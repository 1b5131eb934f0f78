using System;
using System.Drawing;

namespace galriTra.Admin.Workplaces
{
    /// <summary>
    /// Класс описывает комнату (онлайн-представительство и рабочие места сотрудников).
    /// Может содержать ссылки на рабочие объекты:
    ///     - телефоны (аналоговые, ip) 
    ///     - ноутбуки 
    ///     - компьютеры
    /// </summary>
    /// 
    [Serializable]
    public class CObjectWPRoom : CObjectWP
    {
        #region Data
        // Цвет заливки комнаты
        private Color m_BackColor;
        
        // Родительский регион
        private CObjectWPRegion m_ParentRegion;
        
        // Коллекция объектов в комнате
        private ObjectWPItemCollection m_ObjectColl; 
        #endregion

        #region Properties
        /// <summary>
        /// Цвет заливки комнаты
        /// </summary>
        public Color BackColor
        {
            get { return m_BackColor; }
            set { m_BackColor = value; }
        }

        /// <summary>
        /// Родительский регион
        /// </summary>
        public CObjectWPRegion ParentRegion
        {
            get { return m_ParentRegion; }
            set { m_ParentRegion = value; }
        }

        /// <summary>
        /// Коллекция объектов в комнате
        /// </summary>
        public ObjectWPItemCollection ObjectColl
        {
            get { return m_ObjectColl; }
            set { m_ObjectColl = value; }
        }
        #endregion

        #region Constructors
        public CObjectWPRoom()
            : base()
        {
            m_Type = EObjectWPType.wptypeRoom;
            m_ObjectColl = new ObjectWPItemCollection();
            m_BackColor = StaticWP.m_ColorRoomDefault;
        }

        public CObjectWPRoom(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeRoom;
            m_ObjectColl = new ObjectWPItemCollection();
            m_BackColor = StaticWP.m_ColorRoomDefault;
        } 
        #endregion

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPRoom obj)
        {
            // The base-typed alias is needed for the ref parameter of the base CopyTo.
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            obj.BackColor = m_BackColor;
            // Only the colour is copied; the copy gets an empty object collection and keeps its
            // own parent region.
            obj.ObjectColl.Clear();
        }
        /// <summary>
        /// Записывает объект в xml-строку
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="version"></param>
        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            // The colour is saved as a signed ARGB integer and read back with Color.FromArgb.
            writer.WriteElementString("Color", m_BackColor.ToArgb().ToString());
            ObjectWPItemCollection.WriteToXml(writer, m_ObjectColl, "Objects");
            // Closes the element opened by the base WriteToXml.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Читает объект из xml-строки
        /// </summary>
        /// <param name="reader">Читаемый объект</param>
        /// <param name="version">Версия сохраненного рабочего места</param>
        /// <param name="script">Рабочее место, из которого получает доступ к объектам сервера</param>
        public override void ReadFromXml(System.Xml.XmlTextReader reader, double version, CWPScript script)
        {
            base.ReadFromXml(reader, version, script);

            // Two reads step onto the text inside Color, relying on the element order WriteToXml
            // produces.
            reader.Read();
            reader.Read();
            // int.Parse throws on a missing or non-numeric colour value.
            m_BackColor = Color.FromArgb(int.Parse(reader.Value));

            reader.Read();
            m_ObjectColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            reader.Read();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            // Items are swapped for the live objects with the same id; items not found are
            // removed.
            for (int i = 0; i < m_ObjectColl.Count; i++)
            {
                if (m_ObjectColl[i] != null)
                {
                    CObjectWP objLogic = script.FindObjectById(m_ObjectColl[i].Id);
                    if (objLogic != null)
                    {
                        m_ObjectColl[i] = objLogic;
                    }
                    else
                    {
                        m_ObjectColl.RemoveAt(i);
                        // Steps back after a removal so the item that moved into this slot is
                        // checked too.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает true, если комната не содержит объектов. Иначе - false
        /// </summary>
        public bool IsEmpty
        {
            // Counts null entries as well, so a room holding only nulls is not empty.
            get { return m_ObjectColl.Count == 0; }   
        }
    }
}
