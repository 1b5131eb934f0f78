using System;
using System.Drawing;

namespace galriTra.Admin.Workplaces
{
    /// <summary>
    /// Класс описывает регион (территориально-географический).
    /// Может содержать ссылки на объекты-комнаты.
    /// </summary>
    /// 
    [Serializable]
    public class CObjectWPRegion : CObjectWP
    {
        #region Data
        // Цвет заливки региона
        private Color m_BackColor;
        
        // Коллекция комнат в регионе
        private ObjectWPItemCollection m_RoomColl; 
        #endregion

        #region Properties
        /// <summary>
        /// Цвет заливки региона
        /// </summary>
        public Color BackColor
        {
            get { return m_BackColor; }
            set { m_BackColor = value; }
        }

        /// <summary>
        /// Коллекция комнат в регионе
        /// </summary>
        public ObjectWPItemCollection RoomColl
        {
            get { return m_RoomColl; }
            set { m_RoomColl = value; }
        }
        #endregion

        #region Constructors
        public CObjectWPRegion()
            : base()
        {
            m_Type = EObjectWPType.wptypeRegion;
            m_BackColor = StaticWP.m_ColorRegionDefault;
            m_RoomColl = new ObjectWPItemCollection();
        }

        public CObjectWPRegion(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeRegion;
            m_BackColor = StaticWP.m_ColorRegionDefault;
            m_RoomColl = new ObjectWPItemCollection();
        } 
        #endregion

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPRegion obj)
        {
            // The base-typed alias is needed for the ref parameter of the base CopyTo.
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            // The rooms are not touched: the target keeps whatever room collection it already had.
            obj.BackColor = m_BackColor;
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
            ObjectWPItemCollection.WriteToXml(writer, m_RoomColl, "RoomObjects");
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
            m_RoomColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            reader.Read();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            // Rooms are swapped for the live objects with the same id; rooms not found in the
            // script are removed.
            for (int i = 0; i < m_RoomColl.Count; i++)
            {
                if (m_RoomColl[i] != null)
                {
                    CObjectWP objLogic = script.FindObjectById(m_RoomColl[i].Id);
                    if (objLogic != null)
                    {
                        m_RoomColl[i] = objLogic;
                    }
                    else
                    {
                        m_RoomColl.RemoveAt(i);
                        // Steps back after a removal so the shifted item is not skipped.
                        i--;
                    }
                }
            }
        }
    }
}
