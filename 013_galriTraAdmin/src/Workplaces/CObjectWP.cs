/*
 * Keeps the position, size, identity, layer, level, selection state and type tag of one object on
 * a scheme, plus a server subclass that adds an address, line collections and links to other
 * objects. WriteToXml writes one element per object with child elements in a fixed order. The
 * matching ReadFromXml steps through them with a fixed count of Read calls, and version thresholds
 * decide which fields are present. Links to other objects are read back as id-only placeholders,
 * so UpdateRelationObjects must run afterwards against a CWPScript that already holds every loaded
 * object. The base ParentRoom and LogicColl properties switch on the type tag to reach the
 * subclass fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
    /// <summary>
    /// Класс, описывающий логический объект на мнемосхеме
    /// </summary>
    [Serializable]
    public class CObjectWP : IConvertible, IComparable
    {
        protected int m_Top;
        public int Top
        {
            get { return m_Top; }
            set { m_Top = value; }
        }

        protected int m_Left;
        public int Left
        {
            get { return m_Left; }
            set { m_Left = value; }
        }

        protected int m_Width;
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        protected int m_Height;
        public int Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        protected string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        protected string m_Info;
        public string Info
        {
            get { return m_Info; }
            set { m_Info = value; }
        }

        protected int m_Id;
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        protected int m_Layer;
        public int Layer
        {
            get { return m_Layer; }
            set { m_Layer = value; }
        }

        protected bool m_Selected;
        public bool Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }

        protected bool m_PrevSelected;
        public bool PrevSelected
        {
            get { return m_PrevSelected; }
            set { m_PrevSelected = value; }
        }

        protected DateTime m_CreationDate;
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { m_CreationDate = value; }
        }

        protected EObjectWPType m_Type;
        public EObjectWPType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Both constructors overwrite this Guid.Empty initializer with a fresh Guid.
        /// </summary>
        protected Guid m_WorkPlaceId = Guid.Empty;
        public Guid WorkPlaceId
        {
            get { return m_WorkPlaceId; }
            set { m_WorkPlaceId = value; }
        }

        /// <summary>
        /// Compared with the current level in InSelectionFull; servers skip that test.
        /// </summary>
        protected int m_Level;
        public int Level
        {
            get { return m_Level; }
            set { m_Level = value; }
        }

        /// <summary>
        /// Layer and Type keep their default values here, and every new instance gets its own Guid
        /// and the current local time as creation date.
        /// </summary>
        public CObjectWP()
        {
            m_Name = "";
            m_Info = "";
            m_Top = 0;
            m_Left = 0;
            m_Height = 0;
            m_Width = 0;
            m_Id = 0;
            m_WorkPlaceId = Guid.NewGuid();
            m_CreationDate = DateTime.Now;
            m_Level = 0;
        }

        /// <summary>
        /// The argument order is top, then left; SetMainParams takes left, then top.
        /// </summary>
        public CObjectWP(int id, string name, int top, int left, int layer)
        {
            m_Id = id;
            m_WorkPlaceId = Guid.NewGuid();
            m_Name = name;
            m_Info = "";
            m_Top = top;
            m_Left = left;
            m_Height = 0;
            m_Width = 0;
            m_Layer = layer;
            m_CreationDate = DateTime.Now;
            m_Level = 0;
        }

        /// <summary>
        /// Unlike the constructors, this leaves WorkPlaceId, CreationDate, size and Info unchanged.
        /// </summary>
        public void SetMainParams(int id, string name, int left, int top, int layer)
        {
            m_Id = id;
            m_Name = name;
            m_Left = left;
            m_Top = top;
            m_Layer = layer;
        }

        public override string ToString()
        {
            return m_Name;
        }

        /// <summary>
        /// Copies every base field except CreationDate, so the target also takes this object's
        /// WorkPlaceId. The ref parameter is never reassigned; only its fields change.
        /// </summary>
        public void CopyTo(ref CObjectWP obj)
        {
            obj.Type = m_Type;
            obj.Name = m_Name;
            obj.Left = m_Left;
            obj.Top = m_Top;
            obj.Width = m_Width;
            obj.Height = m_Height;
            obj.Layer = m_Layer;
            obj.Id = m_Id;
            obj.Info = m_Info;
            obj.Selected = m_Selected;
            obj.PrevSelected = m_PrevSelected;
            obj.WorkPlaceId = m_WorkPlaceId;
            obj.Level = m_Level;
        }

        /// <summary>
        /// Builds a localization key from the prefix and the type's suffix, with Russian default
        /// text. Each name default ends with a space, while the hint defaults below do not. A type
        /// not listed returns an empty string.
        /// </summary>
        public static string GetDefaultName(EObjectWPType obj)
        {
            string nPrefix = "cli.modules.admin.map.sets.wponames.";
            string sName = "";
            switch (obj)
            {
                case EObjectWPType.wptypeServer:
                    sName = Lang.Get(nPrefix + "server", "Сервер ");
                    break;
                case EObjectWPType.wptypeComputer:
                    sName = Lang.Get(nPrefix + "computer", "Компьютер ");
                    break;
                case EObjectWPType.wptypeAnalogPhone:
                    sName = Lang.Get(nPrefix + "fxs", "FXS телефон ");
                    break;
                case EObjectWPType.wptypeUSBPhone:
                    sName = Lang.Get(nPrefix + "usb", "USB телефон ");
                    break;
                case EObjectWPType.wptypeIpPhone:
                    sName = Lang.Get(nPrefix + "ip", "IP телефон ");
                    break;
                case EObjectWPType.wptypeSipGate:
                    sName = Lang.Get(nPrefix + "gate", "SIP шлюз ");
                    break;
                case EObjectWPType.wptypeRoom:
                    sName = Lang.Get(nPrefix + "room", "Комната ");
                    break;
                case EObjectWPType.wptypeRegion:
                    sName = Lang.Get(nPrefix + "region", "Регион ");
                    break;
                case EObjectWPType.wptypeVirtualPhone:
                    sName = Lang.Get(nPrefix + "virtual", "Вирт. телефон ");
                    break;
                default:
                    break;
            }
            return sName;
        }

        /// <summary>
        /// Same key scheme as GetDefaultName under the hints prefix; a type not listed returns an
        /// empty string.
        /// </summary>
        public static string GetDefaultHint(EObjectWPType obj)
        {
            string nPrefix = "cli.modules.admin.map.sets.wpohints.";
            string sHint = "";
            switch (obj)
            {
                case EObjectWPType.wptypeServer:
                    sHint = Lang.Get(nPrefix + "server", "Сервер телефонии с платой CTI");
                    break;
                case EObjectWPType.wptypeComputer:
                    sHint = Lang.Get(nPrefix + "computer", "Компьютер");
                    break;
                case EObjectWPType.wptypeAnalogPhone:
                    sHint = Lang.Get(nPrefix + "fxs", "FXS телефон (аналоговый телефонный аппарат)");
                    break;
                case EObjectWPType.wptypeUSBPhone:
                    sHint = Lang.Get(nPrefix + "usb", "USB телефон или USB//jack гарнитура");
                    break;
                case EObjectWPType.wptypeIpPhone:
                    sHint = Lang.Get(nPrefix + "ip", "IP телефон");
                    break;
                case EObjectWPType.wptypeVirtualPhone:
                    sHint = Lang.Get(nPrefix + "virtual", "Виртуальный телефон");
                    break;
                case EObjectWPType.wptypeSipGate:
                    sHint = Lang.Get(nPrefix + "gate", "SIP шлюз");
                    break;
                case EObjectWPType.wptypeRoom:
                    sHint = Lang.Get(nPrefix + "room", "Комната");
                    break;
                case EObjectWPType.wptypeRegion:
                    sHint = Lang.Get(nPrefix + "region", "Регион");
                    break;
                default:
                    break;
            }
            return sHint;
        }

        #region IConvertible Members

        /// <summary>
        /// Each IConvertible member returns a fixed value whatever the provider: zero, false, '\0',
        /// a default DateTime or null, and GetTypeCode reports TypeCode.Empty.
        /// </summary>
        public ulong ToUInt64(IFormatProvider provider)
        {
            return 0;
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return 0;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return 0;
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return new DateTime();
        }

        public float ToSingle(IFormatProvider provider)
        {
            return 0;
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return false;
        }

        public int ToInt32(IFormatProvider provider)
        {
            return 0;
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return 0;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return 0;
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return null;
        }

        public byte ToByte(IFormatProvider provider)
        {
            return 0;
        }

        public char ToChar(IFormatProvider provider)
        {
            return '\0';
        }

        public long ToInt64(IFormatProvider provider)
        {
            return 0;
        }

        public TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return 0;
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return null;
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return 0;
        }

        #endregion

        #region"История"

        /// <summary>
        /// Leaves the object's element open so a subclass can append its own children; the server
        /// override closes it with WriteEndElement. The element name carries the id, so id 5 gives
        /// an element named O5.
        /// </summary>
        public virtual void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            writer.WriteStartElement("O" + Id.ToString());
            writer.WriteAttributeString("Type", ((int)Type).ToString());
            writer.WriteElementString("Id", m_Id.ToString());
            writer.WriteElementString("WPID", m_WorkPlaceId.ToString());
            // Name and Info get a one-character prefix that ReadFromXml strips with Substring(1,
            // Length - 1), so the text always has at least one character for that call; the two
            // sides must change together.
            writer.WriteElementString("Name", "_" + m_Name);
            writer.WriteElementString("Info", "_" + m_Info);
            writer.WriteElementString("Layer", m_Layer.ToString());
            writer.WriteElementString("Left", m_Left.ToString());
            writer.WriteElementString("Top", m_Top.ToString());
            writer.WriteElementString("Width", m_Width.ToString());
            writer.WriteElementString("Height", m_Height.ToString());
            // Written in the fixed pattern that ReadFromXml passes to ParseExact.
            writer.WriteElementString("CreationDate", m_CreationDate.ToString("yyyyMMddHHmmss"));
            writer.WriteElementString("Level", m_Level.ToString());
        }

        /// <summary>
        /// Expects the reader on the object's start element. Each field costs three Read calls
        /// (start tag, text, end tag) and the value is taken on the text node, so any extra node
        /// between them would shift every later field.
        /// </summary>
        public virtual void ReadFromXml(System.Xml.XmlTextReader reader, double version, CWPScript script)
        {
            reader.Read();
            reader.Read();
            Id = int.Parse(reader.Value);
            reader.Read();
            // The WPID element is read only when version is strictly above the threshold. At
            // exactly 60606 the next three reads go straight to Name.
            if (version > 60606)
			{
                reader.Read();
                reader.Read();
                WorkPlaceId = new Guid(reader.Value);
                reader.Read();
			}
            reader.Read();
            reader.Read();
            Name = reader.Value.Substring(1, reader.Value.Length - 1);
            reader.Read();
            reader.Read();
            reader.Read();
            Info = reader.Value.Substring(1, reader.Value.Length - 1);
            reader.Read();
            reader.Read();
            reader.Read();
            Layer = int.Parse(reader.Value);
            reader.Read();
            reader.Read();
            reader.Read();
            Left = int.Parse(reader.Value);
            reader.Read();
            reader.Read();
            reader.Read();
            Top = int.Parse(reader.Value);
            reader.Read();
            reader.Read();
            reader.Read();
            Width = int.Parse(reader.Value);
            reader.Read();
            reader.Read();
            reader.Read();
            Height = int.Parse(reader.Value);
            reader.Read();
            reader.Read();
            reader.Read();
            // The CreationDate element is still stepped over for older versions, but its text is
            // ignored and the load time is used instead.
            if (version >= 60724)
                CreationDate = DateTime.ParseExact(reader.Value, "yyyyMMddHHmmss", null);
            else
                CreationDate = DateTime.Now;
            // After this Read the reader is on the CreationDate end tag; the Level block moves it
            // to the Level end tag.
            reader.Read();
            if (version >= 110420)
            {
                reader.Read();
                reader.Read();
                Level = int.Parse(reader.Value);
                reader.Read();	// Level
            }
        }

        /// <summary>
        /// Reads one id element written by GetIdCode and returns a bare CObjectWP with that id and
        /// zero geometry, or null for a negative id such as the "-1" written for a null link. It
        /// leaves the reader on the element's end tag.
        /// </summary>
        public static CObjectWP ReadObjectCodeFromXml(System.Xml.XmlTextReader reader, double version)
        {
            reader.Read();
            reader.Read();
            int id = int.Parse(reader.Value);
            CObjectWP obj;
            if (id >= 0)
                obj = new CObjectWP(id, "", 0, 0, 0);
            else
                obj = null;
            reader.Read();
            return obj;
        }

        /// <summary>
        /// Same id handling, but the placeholder's class is chosen by the type argument. For a type
        /// not listed in the switch it returns null even when the id is not negative.
        /// </summary>
        public static CObjectWP ReadObjectCodeFromXml(EObjectWPType type, System.Xml.XmlTextReader reader, double version)
        {
            reader.Read();
            reader.Read();
            int idRead = int.Parse(reader.Value);
            CObjectWP objTmp = null;
            if (idRead >= 0)
            {
                switch (type)
                {
                    case EObjectWPType.wptypeRoom:
                        objTmp = new CObjectWPRoom(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeRegion:
                        objTmp = new CObjectWPRegion(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeSipGate:
                        objTmp = new CObjectWPSipGate(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeServer:
                        objTmp = new CObjectWPServer(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeComputer:
                        objTmp = new CObjectWPComputer(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeAnalogPhone:
                        objTmp = new CObjectWPAnalogPhone(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeUSBPhone:
                        objTmp = new CObjectWPUSBPhone(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeIpPhone:
                        objTmp = new CObjectWPIpPhone(idRead, "", 0, 0, 0);
                        break;
                    case EObjectWPType.wptypeVirtualPhone:
                        objTmp = new CObjectWPVirtualPhone(idRead, "", 0, 0, 0);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                objTmp = null;
            }
            reader.Read();
            return objTmp;
        }

        /// <summary>
        /// Writes "-1" for a missing link so the ReadObjectCodeFromXml overloads turn it back into
        /// null.
        /// </summary>
        public static string GetIdCode(CObjectWP obj)
        {
            if (obj == null)
                return "-1";
            else
                return obj.Id.ToString();
        }

        #endregion

        /// <summary>
        /// Empty here; the server override resolves its placeholder links against the script.
        /// </summary>
        public virtual void UpdateRelationObjects(CWPScript script)
        {

        }

        #region IComparable Members

        /// <summary>
        /// Sorts by name word by word. Two names whose differing words both parse as numbers
        /// compare by value, so "Room 10" follows "Room 9". A
        /// name that is a prefix of another in words sorts first. Names of one character or less
        /// compare ordinally. obj must not be null.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Both sides go through ToString, so the comparison works on Name; obj may be any
            // object whose ToString gives text.
            string thisObj = ToString().Trim();
            string otherObj = obj.ToString().Trim();
            if ((thisObj.Length > 1) && (otherObj.Length > 1))
            {
                // Consecutive spaces produce empty words, which take part in the comparison like
                // any other word.
                string[] s1 = thisObj.Split(' ');
                string[] s2 = otherObj.Split(' ');
                for (int i = 0; i < s1.Length; ++i)
                {
                    // This name has more words than the other and matched so far, so it sorts
                    // after it; for example "Room 1 a" against "Room 1" returns 1.
                    if (s2.Length <= i)
                        return 1;
                    if (!s1[i].Equals(s2[i]))
                    {
                        double buffer1;
                        double buffer2;
                        // Parses the differing words. Parsing with
                        // NumberStyles.Any and a null provider follows the current culture.
                        if (Double.TryParse(s1[i], System.Globalization.NumberStyles.Any, null, out buffer1) &&
                            Double.TryParse(s2[i], System.Globalization.NumberStyles.Any, null, out buffer2))
                            return buffer1.CompareTo(buffer2);
                        else
                            return s1[i].CompareTo(s2[i]);
                    }
                }
                // Every word matched; equal counts mean equal names, otherwise the other name is
                // longer and this one sorts first.
                if (s1.Length == s2.Length)
                    return 0;
                return -1;
            }
            // Reached when either trimmed name has one character or fewer; string.CompareTo
            // compares using the current culture.
            return thisObj.CompareTo(otherObj);
        }

        #endregion

        #region Old functions

        /// <summary>
        /// Offsets are subtracted to get the on-screen position, and all edges are inclusive. Left
        /// 100, offsetx 20 and Width 30 accept x from 80 through 110.
        /// </summary>
        public bool InSelection(int offsetx, int offsety, int x, int y)
        {
            int TopReal = m_Top - offsety;
            int LeftReal = m_Left - offsetx;
            return ((LeftReal <= x) && (LeftReal + m_Width >= x) && (TopReal <= y) && (TopReal + m_Height >= y));
        }

        /// <summary>
        /// True when the object's box and the rectangle overlap on both axes: an edge falls inside
        /// the range, or the box spans it. The checks assume x1 &lt;= x2 and y1 &lt;= y2.
        /// </summary>
        public bool InSelection(int offsetx, int offsety, int x1, int y1, int x2, int y2)
        {
            int TopReal = m_Top - offsety;
            int LeftReal = m_Left - offsetx;
            if (((TopReal >= y1) && (TopReal <= y2)) ||
                ((TopReal + m_Height >= y1) && (TopReal + m_Height <= y2)) ||
                ((TopReal <= y1) && (TopReal + m_Height >= y2)))
            {
                if (((LeftReal >= x1) && (LeftReal <= x2)) ||
                    ((LeftReal + m_Width >= x1) && (LeftReal + m_Width <= x2)) ||
                    ((LeftReal <= x1) && (LeftReal + m_Width >= x2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike InSelection, this needs the box to lie wholly inside the rectangle. Objects on
        /// another level are excluded, except servers, which match on any level.
        /// </summary>
        public bool InSelectionFull(int offsetx, int offsety, int x1, int y1, int x2, int y2, int currentlevel)
        {
            if ((m_Level != currentlevel) && (m_Type != EObjectWPType.wptypeServer)) return false;
            int TopReal = m_Top - offsety;
            int LeftReal = m_Left - offsetx;
            return ((TopReal >= y1) && (TopReal + m_Height <= y2) && (LeftReal >= x1) && (LeftReal + m_Width <= x2));
        }

        #endregion
        
        #region abstract members

        /// <summary>
        /// Subclasses hide this with their own ParentRoom, so a call through a CObjectWP reference
        /// lands here and is routed by m_Type. It relies on m_Type matching the runtime class.
        /// Rooms, regions and other types read null, and the setter ignores them.
        /// </summary>
        public CObjectWPRoom ParentRoom
        {
            get
            {
                switch (m_Type)
                {
                    case EObjectWPType.wptypeServer:
                        return (this as CObjectWPServer).ParentRoom;
                    case EObjectWPType.wptypeSipGate:
                        return (this as CObjectWPSipGate).ParentRoom;
                    case EObjectWPType.wptypeComputer:
                        return (this as CObjectWPComputer).ParentRoom;
                    case EObjectWPType.wptypeAnalogPhone:
                        return (this as CObjectWPAnalogPhone).ParentRoom;
                    case EObjectWPType.wptypeUSBPhone:
                        return (this as CObjectWPUSBPhone).ParentRoom;
                    case EObjectWPType.wptypeIpPhone:
                        return (this as CObjectWPIpPhone).ParentRoom;
                    case EObjectWPType.wptypeVirtualPhone:
                        return (this as CObjectWPVirtualPhone).ParentRoom;
                    default:
                        return null;
                }
            }
            set
            {
                switch (m_Type)
                {
                    case EObjectWPType.wptypeServer:
                        (this as CObjectWPServer).ParentRoom = value;
                        break;
                    case EObjectWPType.wptypeSipGate:
                        (this as CObjectWPSipGate).ParentRoom = value;
                        break;
                    case EObjectWPType.wptypeComputer:
                        (this as CObjectWPComputer).ParentRoom = value;
                        break;
                    case EObjectWPType.wptypeAnalogPhone:
                        (this as CObjectWPAnalogPhone).ParentRoom = value;
                        break;
                    case EObjectWPType.wptypeUSBPhone:
                        (this as CObjectWPUSBPhone).ParentRoom = value;
                        break;
                    case EObjectWPType.wptypeIpPhone:
                        (this as CObjectWPIpPhone).ParentRoom = value;
                        break;
                    case EObjectWPType.wptypeVirtualPhone:
                        (this as CObjectWPVirtualPhone).ParentRoom = value;
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Only servers and computers carry a logic collection; every other type reads null.
        /// </summary>
        public ObjectWPItemCollection LogicColl
        {
            get
            {
                switch (m_Type)
                {
                    case EObjectWPType.wptypeServer:
                        return (this as CObjectWPServer).LogicColl;
                    case EObjectWPType.wptypeComputer:
                        return (this as CObjectWPComputer).LogicColl;
                    default:
                        return null;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Класс, описывающий объект сервер на мнемосхеме
    /// </summary>
    [Serializable]
    public class CObjectWPServer : CObjectWP, IWP, IWPLAN, IWPPC, IWPParentLAN
    {
        public string Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        /// <summary>
        /// Always reads null, and assigned values are discarded.
        /// </summary>
        public IWPParentLAN ParentLAN
        {
            get { return null; }
            set { }
        }

        private lanvaria.Objects.ExtLineItemCollection m_ExtLines;
        public lanvaria.Objects.ExtLineItemCollection ExtLines
        {
            get { return m_ExtLines; }
            set { m_ExtLines = value; }
        }

        private lanvaria.Objects.IntLineItemCollection m_IntLines;
        public lanvaria.Objects.IntLineItemCollection IntLines
        {
            get { return m_IntLines; }
            set { m_IntLines = value; }
        }

        private lanvaria.Objects.GSMLineItemCollection m_GsmLines;
        public lanvaria.Objects.GSMLineItemCollection GsmLines
        {
            get { return m_GsmLines; }
            set { m_GsmLines = value; }
        }

        private CObjectWPRoom m_ParentRoom;
        /// <summary>
        /// Hides the base ParentRoom; the base getter and setter forward here when m_Type is
        /// wptypeServer.
        /// </summary>
        public new CObjectWPRoom ParentRoom
        {
            get { return m_ParentRoom; }
            set { m_ParentRoom = value; }
        }

        private ObjectWPItemCollection m_TCPColl;
        public ObjectWPItemCollection TCPColl
        {
            get { return m_TCPColl; }
            set { m_TCPColl = value; }
        }

        private ObjectWPItemCollection m_FXSColl;
        public ObjectWPItemCollection FXSColl
        {
            get { return m_FXSColl; }
            set { m_FXSColl = value; }
        }

        private ObjectWPItemCollection m_LogicColl;
        public new ObjectWPItemCollection LogicColl
        {
            get { return m_LogicColl; }
            set { m_LogicColl = value; }
        }

        private bool m_PBXSS;
        public bool PBXSS
        {
            get { return m_PBXSS; }
            set { m_PBXSS = value; }
        }
        /// <summary>
        /// Номер задвоенного сервера
        /// </summary>
        private int m_ServerNum;	
        public int ServerNum
        {
            get { return m_ServerNum; }
            set { m_ServerNum = value; }
        }

        /// <summary>
        /// Starts empty, so an unset address is written as the bare prefix character.
        /// </summary>
        private string m_Address = "";

        /// <summary>
        /// Both constructors set the type tag that the base ParentRoom and LogicColl dispatch on,
        /// and create empty collections, so the collections are never null after construction.
        /// </summary>
        public CObjectWPServer() :
            base()
        {
            m_Type = EObjectWPType.wptypeServer;
            m_TCPColl = new ObjectWPItemCollection();
            m_FXSColl = new ObjectWPItemCollection();
            m_LogicColl = new ObjectWPItemCollection();
            m_IntLines = new lanvaria.Objects.IntLineItemCollection();
            m_ExtLines = new lanvaria.Objects.ExtLineItemCollection();
            m_GsmLines = new lanvaria.Objects.GSMLineItemCollection();
        }

        public CObjectWPServer(int id, string name, int top, int left, int layer) :
            base(id, name, top, left, layer)
        {
            m_Type = EObjectWPType.wptypeServer;
            m_TCPColl = new ObjectWPItemCollection();
            m_FXSColl = new ObjectWPItemCollection();
            m_LogicColl = new ObjectWPItemCollection();
            m_IntLines = new lanvaria.Objects.IntLineItemCollection();
            m_ExtLines = new lanvaria.Objects.ExtLineItemCollection();
            m_GsmLines = new lanvaria.Objects.GSMLineItemCollection();
        }

        /// <summary>
        /// Copies the base fields, then empties the target's TCP, FXS and logic collections and
        /// clears its room link. The target keeps its own ExtLines, IntLines, GsmLines, ServerNum
        /// and PBXSS.
        /// </summary>
        public void CopyTo(ref CObjectWPServer obj)
        {
            CObjectWP baseObj = obj;
            base.CopyTo(ref baseObj);
            obj.LogicColl.Clear();
            obj.TCPColl.Clear();
            obj.FXSColl.Clear();
            obj.ParentRoom = null;
            obj.Address = m_Address.ToString();
        }

        public override void WriteToXml(System.Xml.XmlTextWriter writer, double version)
        {
            // Appends to the element the base call left open, in the order ReadFromXml expects,
            // and closes it at the end.
            base.WriteToXml(writer, version);
            writer.WriteElementString("Address", "_" + m_Address);
            writer.WriteElementString("ServerNum", m_ServerNum.ToString());
            writer.WriteElementString("PBXSS", m_PBXSS ? "1" : "0");
            // Only the room's id is written, or "-1" when there is none.
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            lanvaria.Objects.ExtLineItemCollection.WriteToXml(writer, m_ExtLines, "ExtLines");
            lanvaria.Objects.IntLineItemCollection.WriteToXml(writer, m_IntLines, "IntLines");
            lanvaria.Objects.GSMLineItemCollection.WriteToXml(writer, m_GsmLines, "GsmLines");
            ObjectWPItemCollection.WriteToXml(writer, m_TCPColl, "TCPObjects");
            ObjectWPItemCollection.WriteToXml(writer, m_FXSColl, "FXSObjects");
            ObjectWPItemCollection.WriteToXml(writer, m_LogicColl, "LogicObjects");
            writer.WriteEndElement();
        }

        /// <summary>
        /// Continues from the base reader's position on the end tag of its last field and reads the
        /// server fields in the order WriteToXml writes them.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlTextReader reader, double version, CWPScript script)
        {
            base.ReadFromXml(reader, version, script);
            reader.Read();
            reader.Read();
            m_Address = reader.Value.Substring(1, reader.Value.Length - 1);
            reader.Read();
            // ServerNum is expected from this version on, with >=, while the base WPID check uses
            // > against the same number.
            if (version >= 60606)
            {
                reader.Read();
                reader.Read();
                m_ServerNum = int.Parse(reader.Value);
                reader.Read();
            }
            reader.Read();
            reader.Read();
            m_PBXSS = reader.Value.CompareTo("1") == 0;
            reader.Read();
            // Gives a room placeholder carrying only the id, or null; UpdateRelationObjects swaps
            // it for the loaded room.
            m_ParentRoom = (CObjectWPRoom)CObjectWP.ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
            m_ExtLines = ExtLineItemCollection.ReadFromXml(reader, version);
            m_IntLines = lanvaria.Objects.IntLineItemCollection.ReadFromXml(reader, version);
            m_GsmLines = lanvaria.Objects.GSMLineItemCollection.ReadFromXml(reader, version);
            m_TCPColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            m_FXSColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            m_LogicColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            // Streams older than this threshold hold a second logic collection, and its items are
            // appended to m_LogicColl.
            if (version < 80507)
            {
                ObjectWPItemCollection LogicColl2 = ObjectWPItemCollection.ReadFromXml(reader, version);
                for (int i = 0; i < LogicColl2.Count; i++)
                {
                    m_LogicColl.Add(LogicColl2[i]);
                }
            }
            // Moves past the last server node read.
            reader.Read();
        }

        /// <summary>
        /// Replaces each id-only placeholder with the object the script finds under that id; it
        /// must run after the script holds every loaded object.
        /// </summary>
        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);
            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)script.FindObjectById(m_ParentRoom.Id);
            for (int i = 0; i < m_TCPColl.Count; ++i)
            {
                if (m_TCPColl[i] != null)
                {
                    CObjectWP obj = script.FindObjectById(m_TCPColl[i].Id);
                    if (obj != null)
                        m_TCPColl[i] = obj;
                    else
                    {
                        // Entries whose id the script no longer knows are dropped; the index steps
                        // back so the shifted entry is not skipped. Null entries are left in
                        // place.
                        m_TCPColl.RemoveAt(i);
                        --i;
                    }
                }
            }
            for (int i = 0; i < m_FXSColl.Count; ++i)
            {
                if (m_FXSColl[i] != null)
                {
                    CObjectWP obj = script.FindObjectById(m_FXSColl[i].Id);
                    if (obj != null)
                        m_FXSColl[i] = obj;
                    else
                    {
                        m_FXSColl.RemoveAt(i);
                        --i;
                    }
                }
            }
            for (int i = 0; i < m_LogicColl.Count; ++i)
            {
                if (m_LogicColl[i] != null)
                {
                    CObjectWP obj = script.FindObjectById(m_LogicColl[i].Id);
                    if (obj != null)
                        m_LogicColl[i] = obj;
                    else
                    {
                        m_LogicColl.RemoveAt(i);
                        --i;
                    }
                }
            }
        }
    }
}
