/*
 * Models a computer on a workplace plan with a network address, a parent LAN object, a parent room
 * and a collection of logical objects. WriteToXml and ReadFromXml handle the same child elements
 * in the same order: Address, Room, ParentLAN, then LogicObjects. UpdateRelationObjects swaps each
 * stored link and collection entry for the script's object with the same Id. CopyTo copies the
 * base state and the address, but leaves the target with no room, LAN or logical objects.
 */
namespace galriTra.Admin.Workplaces
{
    /// <summary>
    /// Класс описывает персональный компьютер.
    /// Может содержать ссылки на логические компоненты - ассоциированные приложения.
    /// </summary>
    /// 
    [System.Serializable]
    public class CObjectWPComputer : CObjectWP, IWP, IWPLAN, IWPPC
    {
        #region Data
        // Адрес в сети
        private string m_Address = "";

        // Родительский сервер
        private IWPParentLAN m_ParentLAN = null;

        // Родительское помещение
        private CObjectWPRoom m_ParentRoom = null;

        // Логические компоненты - виртуальные телефоны
        private ObjectWPItemCollection m_LogicColl; 
        #endregion

        #region Properties
        /// <summary>
        /// Адрес в сети
        /// </summary>
        public string Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        /// <summary>
        /// Родительский сервер
        /// </summary>
        public IWPParentLAN ParentLAN
        {
            get { return m_ParentLAN; }
            set { m_ParentLAN = value; }
        }

        /// <summary>
        /// Родительское помещение
        /// </summary>
        public CObjectWPRoom ParentRoom
        {
            get { return m_ParentRoom; }
            set { m_ParentRoom = value; }
        }

        /// <summary>
        /// Логические компоненты - виртуальные телефоны
        /// </summary>
        public ObjectWPItemCollection LogicColl
        {
            get { return m_LogicColl; }
            set { m_LogicColl = value; }
        }
        #endregion

        #region Constructors
        public CObjectWPComputer()
            : base ()
        {
            m_Type = EObjectWPType.wptypeComputer;
            // Both constructors create an empty collection, so CopyTo, WriteToXml and
            // UpdateRelationObjects can use LogicColl without a null check unless the setter is
            // given null.
            m_LogicColl = new ObjectWPItemCollection();
        }

        public CObjectWPComputer(int id, string name, int top, int left, int layer)
            : base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeComputer;
            m_LogicColl = new ObjectWPItemCollection();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Заполняет свойства переданного объекта свойствами текущего
        /// </summary>
        /// <param name="obj"></param>
        public void CopyTo(ref CObjectWPComputer obj)
        {
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            // Clearing the target's collection means the copy starts with no logical objects
            // instead of sharing or duplicating the source's entries.
            obj.LogicColl.Clear();
            obj.ParentRoom = null;
            obj.ParentLAN = null;
            obj.Address = m_Address.ToString();
        }


        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            // The "_" prefix keeps text in the element even for an empty address. ReadFromXml
            // drops the first character, so "" is written as "_" and read back as "".
            writer.WriteElementString("Address", "_" + m_Address);
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            writer.WriteElementString("ParentLAN", GetIdCode(m_ParentLAN as CObjectWP));
            ObjectWPItemCollection.WriteToXml(writer, m_LogicColl, "LogicObjects");
            writer.WriteEndElement();
        }
        public override void ReadFromXml(System.Xml.XmlTextReader reader, double version, CWPScript script)
        {
            base.ReadFromXml(reader, version, script);

            // The two Reads advance to the node whose Value holds the prefixed address, and
            // Substring(1, Length-1) removes the leading "_": "_abc" gives "abc". The third Read
            // moves past it before the room code is read.
            reader.Read();
            reader.Read();
            m_Address = reader.Value.Substring(1, reader.Value.Length-1);
            reader.Read();

            // Room and ParentLAN are read in the order WriteToXml wrote them; swapping these calls
            // would read each code as the wrong type.
            m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
            m_ParentLAN = (IWPParentLAN)ReadObjectCodeFromXml(EObjectWPType.wptypeServer, reader, version);

            m_LogicColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            // Data saved with a version below 80507 carries a second object collection after
            // LogicObjects. Its entries are appended to LogicColl, so older data loads into the
            // single collection.
            if (version < 80507d)
            {
                ObjectWPItemCollection devCdfAnalog = ObjectWPItemCollection.ReadFromXml(reader, version);
                for (int i = 0; i < devCdfAnalog.Count; i++)
                {
                    m_LogicColl.Add(devCdfAnalog[i]);
                }
            }
            reader.Read();
        }

        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)(script.FindObjectById(m_ParentRoom.Id));
            if (m_ParentLAN != null)
                m_ParentLAN = (IWPParentLAN)(script.FindObjectById(m_ParentLAN.Id));

            // Entries the script cannot resolve are removed, and i-- keeps the loop from skipping
            // the entry that shifts into the freed slot. With [A, B, C] and B missing, B is
            // removed at i = 1, i drops to 0, and the next pass checks C at index 1. Null entries
            // stay in place untouched.
            for (int i = 0; i < m_LogicColl.Count; i++)
            {
                if (m_LogicColl[i] != null)
                {
                    CObjectWP objLogic = script.FindObjectById(m_LogicColl[i].Id);
                    if (objLogic != null)
                    {
                        m_LogicColl[i] = objLogic;
                    }
                    else
                    {
                        m_LogicColl.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        #endregion
    }
}
