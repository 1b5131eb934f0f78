/*
 * Defines the map objects of a workplace editor: a base class holding position, size, name, layer,
 * level and selection state, and two subclasses for servers and SIP gates that add addresses, line
 * collections and links to other map objects. Objects serialize to XML as an element named from
 * their id. Links to rooms, LANs and collections are written as ids, read back as id-only objects,
 * and then relinked to the real instances by UpdateRelationObjects. The base class also gives hit
 * tests for mouse clicks and rubber-band selection, and a name comparison that orders trailing
 * numbers by value.
 */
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
	#region CObject
	/// <summary>
	/// Summary description for CObject.
	/// </summary>
	[Serializable]
	public partial class CObjectWP : IConvertible, IComparable
	{
		#region Fields
		/// <summary>
		/// Coordinates are in map space. The hit tests subtract the caller's scroll offsets from
		/// m_Top and m_Left before comparing them with screen points.
		/// </summary>
		protected int m_Top;
		protected int m_Left;
		protected int m_Width;
		protected int m_Height;
		protected string m_Name;
		protected string m_Info;
		protected int m_Id;
		protected int m_Layer;
		protected DateTime m_CreationDate;
		protected EObjectWPType m_Type;

		protected bool m_Selected = false;
		protected bool m_PrevSelected = false;
		/// <summary>
		/// Both constructors replace this Empty initializer with a fresh Guid. The value is written
		/// to XML as WPID.
		/// </summary>
		protected Guid m_WorkPlaceId = Guid.Empty;
		/// <summary>
		/// InSelectionFull compares this against the current level, and servers are exempt from
		/// that check.
		/// </summary>
		protected int m_Level = 0;
		#endregion

		#region Properties
		
		public int Top
		{
			set {m_Top = value;}
			get {return m_Top;}
		}

		public int Left
		{
			set {m_Left = value;}
			get {return m_Left;}
		}

		public int Width
		{
			set {m_Width = value;}
			get {return m_Width;}
		}

		public int Height
		{
			set {m_Height = value;}
			get {return m_Height;}
		}

		public string Name
		{
			set {m_Name = value;}
			get {return m_Name;}
		}

		public string Info
		{
			set {m_Info = value;}
			get {return m_Info;}
		}

		public int Id
		{
			set {m_Id = value;}
			get {return m_Id;}
		}

		public int Layer
		{
			set {m_Layer = value;}
			get {return m_Layer;}
		}

		public bool Selected
		{
			set {m_Selected = value;}
			get {return m_Selected;}
		}

		public bool PrevSelected
		{
			set {m_PrevSelected = value;}
			get {return m_PrevSelected;}
		}

		public DateTime CreationDate
		{
			set {m_CreationDate = value;}
			get {return m_CreationDate;}
		}

		public EObjectWPType Type
		{
			set {m_Type = value;}
			get {return m_Type;}
		}

		public System.Guid WorkPlaceId
		{
			set {m_WorkPlaceId = value;}
			get {return m_WorkPlaceId;}
		}

		public int Level
		{
			set {m_Level = value;}
			get {return m_Level;}
		}
		#endregion

        /// <summary>
        /// m_Layer and m_Type keep their zero defaults here. Subclass constructors set m_Type
        /// themselves.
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
			m_WorkPlaceId = System.Guid.NewGuid();
            m_CreationDate = DateTime.Now;
			m_Level = 0;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="id">код объекта</param>
		/// <param name="name">имя объекта</param>
		public CObjectWP(int id, string name, int top, int left, int layer)
		{
			// Parameter order is top then left, while SetMainParams takes left then top. Swapping
			// them silently moves the object.
			m_Id = id;
            m_WorkPlaceId = System.Guid.NewGuid();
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
		/// Only identity, name, position and layer change. Size, Info, WorkPlaceId and selection
		/// state keep their current values.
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
		/// Copies every base field except CreationDate, and that includes Id and WorkPlaceId, so
		/// the target takes the source's identity. ref is used so subclass CopyTo methods can pass
		/// a base-typed local.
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

		#region Default names functions

		/// <summary>
		/// Looks up localized text under the wponames key prefix, with a built-in fallback text for
		/// each type. Any type not listed returns an empty string. Every fallback ends with a
		/// space.
		/// </summary>
		public static string GetDefaultName(EObjectWPType obj)
		{
			string l_prefix = "cli.modules.admin.map.sets.wponames.";
			string l_name = "";
			switch (obj)
			{
                case EObjectWPType.wptypeServer:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "server", "Сервер ");
                    break;
                case EObjectWPType.wptypeComputer:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "computer", "Компьютер ");
                    break;
                case EObjectWPType.wptypeAnalogPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "fxs", "FXS телефон ");
                    break;
                case EObjectWPType.wptypeUSBPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "usb", "USB телефон ");
                    break;
                case EObjectWPType.wptypeIpPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "ip", "IP телефон ");
                    break;
                case EObjectWPType.wptypeSipGate:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "gate", "SIP шлюз ");
                    break;
                case EObjectWPType.wptypeRoom:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "room", "Комната ");
                    break;
                case EObjectWPType.wptypeRegion:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "region", "Регион ");
                    break;
                case EObjectWPType.wptypeVirtualPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "virtual", "Вирт. телефон ");
                    break;
			}
			return l_name;
		}

		/// <summary>
		/// Same lookup pattern as GetDefaultName, but under the wpohints prefix, with longer
		/// descriptions and no trailing space. Unlisted types return an empty string.
		/// </summary>
		public static string GetDefaultHint(EObjectWPType obj)
		{
			string l_prefix = "cli.modules.admin.map.sets.wpohints.";
			string l_name = "";
			switch (obj)
			{
                case EObjectWPType.wptypeServer:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "server", "Сервер телефонии с платой CTI");
                    break;
                case EObjectWPType.wptypeComputer:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "computer", "Компьютер");
                    break;
                case EObjectWPType.wptypeAnalogPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "fxs", "FXS телефон (аналоговый телефонный аппарат)");
                    break;
                case EObjectWPType.wptypeUSBPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "usb", "USB телефон или USB//jack гарнитура");
                    break;
                case EObjectWPType.wptypeIpPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "ip", "IP телефон");
                    break;
                case EObjectWPType.wptypeVirtualPhone:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "virtual", "Виртуальный телефон");
                    break;
                case EObjectWPType.wptypeSipGate:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "gate", "SIP шлюз");
                    break;
                case EObjectWPType.wptypeRoom:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "room", "Комната");
                    break;
                case EObjectWPType.wptypeRegion:
                    l_name = lanvaria.Objects.Lang.Get(l_prefix + "region", "Регион");
                    break;
			}
			return l_name;
		}

		#endregion

		#region System convert functions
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

		public System.TypeCode GetTypeCode()
		{
			return new TypeCode();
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

        #region Object XML IO functions
        /// <summary>
        /// Opens an element named "O" plus the id, for example O15, and writes the base fields as
        /// child elements. The element is left open: each override appends its own children and
        /// then calls WriteEndElement.
        /// </summary>
        public virtual void WriteToXml(XmlTextWriter writer, double version)
        {
            writer.WriteStartElement("O" + Id.ToString());
            writer.WriteAttributeString("Type", ((int)m_Type).ToString());
            
            writer.WriteElementString("Id", m_Id.ToString());
			writer.WriteElementString("WPID", m_WorkPlaceId.ToString());
            // The leading underscore means the element always has a text node, even when the
            // string is empty. ReadFromXml drops that first character again with Substring(1).
            writer.WriteElementString("Name", "_" + m_Name);
            writer.WriteElementString("Info", "_" + m_Info);
            writer.WriteElementString("Layer", m_Layer.ToString());
            writer.WriteElementString("Left", m_Left.ToString());
            writer.WriteElementString("Top", m_Top.ToString());
            writer.WriteElementString("Width", m_Width.ToString());
            writer.WriteElementString("Height", m_Height.ToString());
            // Stored as 14 digits with no separators. CreationDate comes from DateTime.Now, so the
            // value is local time.
            writer.WriteElementString("CreationDate", m_CreationDate.ToString("yyyyMMddHHmmss"));
            writer.WriteElementString("Level", m_Level.ToString());
        }

        /// <summary>
        /// Expects the reader to sit just before an id element such as Room. The first Read lands
        /// on the start tag and the second on its text, which is parsed as an int, so non-numeric
        /// text throws. The last Read consumes the end tag.
        /// </summary>
        public static CObjectWP ReadObjectCodeFromXml(XmlTextReader reader, double version)
        {
            reader.Read();
            reader.Read();
            
            int l_objid = int.Parse(reader.Value);
            CObjectWP l_ocode = null;
            // A negative id, such as the -1 that GetIdCode writes for a missing link, gives null
            // and no object.
            if (l_objid >= 0)
                l_ocode = new CObjectWP(l_objid, "", 0, 0, 0);
            reader.Read();
            return l_ocode;
        }

		/// <summary>
		/// Same reading steps as the untyped overload, but it creates the subclass that matches
		/// type. Only the id is filled in; UpdateRelationObjects later replaces the object with the
		/// real instance that has that id.
		/// </summary>
		public static CObjectWP ReadObjectCodeFromXml(EObjectWPType type, XmlTextReader reader, double version)
		{
			reader.Read();
			reader.Read();

			int l_objid = int.Parse(reader.Value);
			CObjectWP l_ocode = null;
			if (l_objid >= 0)
			{
				// Types not listed here leave l_ocode null even when the id is valid.
				switch (type)
				{
					case EObjectWPType.wptypeRoom:
						l_ocode = new CObjectWPRoom(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeRegion:
						l_ocode = new CObjectWPRegion(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeSipGate:
						l_ocode = new CObjectWPSipGate(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeServer:
						l_ocode = new CObjectWPServer(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeComputer:
						l_ocode = new CObjectWPComputer(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeAnalogPhone:
						l_ocode = new CObjectWPAnalogPhone(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeUSBPhone:
						l_ocode = new CObjectWPUSBPhone(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeIpPhone:
						l_ocode = new CObjectWPIpPhone(l_objid, "", 0, 0, 0);
						break;
					case EObjectWPType.wptypeVirtualPhone:
						l_ocode = new CObjectWPVirtualPhone(l_objid, "", 0, 0, 0);
						break;
				}
			}
			reader.Read();
			return l_ocode;
		}

		/// <summary>
		/// Gives "-1" for null so the readers above return null for a missing link.
		/// </summary>
		public static string GetIdCode(CObjectWP obj)
		{
			if (obj == null)
				return "-1";
			return obj.Id.ToString();
		}

		/// <summary>
		/// No-op in the base class. Overrides call it first, then swap each stored id-only
		/// reference for the object the script finds by that Id.
		/// </summary>
		public virtual void UpdateRelationObjects(CWPScript script)
		{
        }
        #endregion IO XML Functions

		#region ICompare functions
		/// <summary>
		/// Compares display names, and gives number suffixes numeric order after a shared prefix.
		/// For "Room 10" against "Room 9", the shared prefix grows to "Room " and stops at "Room
		/// 1". "10" and "9" then parse as 10 &gt; 9, so the result is positive, whereas plain
		/// string order would put "Room 10" first. obj must not be null.
		/// </summary>
		public int CompareTo(object obj)
		{
			string l_str = this.ToString();
			string l_strobj = obj.ToString();

			// Only names longer than one character whose first character matches the other name
			// take the numeric path.
			if (l_str.Length > 1 && l_strobj.StartsWith(l_str.Substring(0, 1)))
			{
				string l_cmpstr = l_str.Substring(0, 1);
				// Grows the shared prefix one character at a time, up to one character short of
				// this name's full length.
				for(int i = 2; i < l_str.Length; i++)
				{
					if (!l_strobj.StartsWith(l_str.Substring(0, i)))
						break;
					l_cmpstr = l_str.Substring(0, i);
				}
				// Trailing digits are cut from the prefix so whole numbers are compared. For
				// "PC12" against "PC15" the shared prefix "PC1" becomes "PC", and then 12 is
				// compared with 15.
				while (l_cmpstr.Length > 0 && char.IsDigit(l_cmpstr[l_cmpstr.Length - 1]))
					l_cmpstr = l_cmpstr.Substring(0, l_cmpstr.Length - 1);

				// Both names must have text left after the prefix. Otherwise the method falls back
				// to plain string comparison.
				if (l_strobj.Length > l_cmpstr.Length && l_str.Length > l_cmpstr.Length)
				{
					l_str = l_str.Remove(0, l_cmpstr.Length);
					l_strobj = l_strobj.Remove(0, l_cmpstr.Length);
					double l_d1, l_d2;
					// NumberStyles.Any with a null provider uses the current culture. If either
					// remainder fails to parse, for example "5a", the plain string comparison
					// below decides.
					if (double.TryParse(l_str, NumberStyles.Any, null, out l_d1) && double.TryParse(l_strobj, NumberStyles.Any, null, out l_d2))
						return l_d1.CompareTo(l_d2);
				}
			}
			// Uses culture-sensitive string comparison of the two names.
			return this.ToString().CompareTo(obj.ToString());
		}
		#endregion
		/// <summary>
		/// Point hit test with inclusive edges. With Top 100, Height 40 and offsety 20, the object
		/// covers screen rows 80 to 120, and both of those rows count as a hit.
		/// </summary>
		public bool InSelection(int offsetx, int offsety, int x, int y)	
		{ 
			int realtop = m_Top - offsety, realleft = m_Left - offsetx;
            return ((realleft <= x) && ((realleft + m_Width) >= x) && (realtop <= y) && ((realtop + m_Height) >= y));
		}

        /// <summary>
        /// Rectangle-overlap test for rubber-band selection. It expects x1 &lt;= x2 and y1 &lt;=
        /// y2.
        /// </summary>
        public bool InSelection(int offsetx, int offsety, int x1, int y1, int x2, int y2)
        {
			int realtop = m_Top - offsety, realleft = m_Left - offsetx;
            // The vertical range matches when the top edge or the bottom edge lies inside y1..y2,
            // or when the object spans the whole band. The horizontal test applies the same three
            // cases to x.
            if ((realtop >= y1 && realtop <= y2) || (realtop + m_Height >= y1 && realtop + m_Height <= y2) || (realtop <= y1 && realtop + m_Height >= y2))
                if ((realleft >= x1 && realleft <= x2) || (realleft + m_Width >= x1 && realleft + m_Width <= x2) || (realleft <= x1 && realleft + m_Width >= x2))
                    return true;
            return false;
        }

        /// <summary>
        /// Stricter selection: the whole object must lie inside the rectangle, and it must be on
        /// currentlevel.
        /// </summary>
        public bool InSelectionFull(int offsetx, int offsety, int x1, int y1, int x2, int y2, int currentlevel)
        {
            // Servers pass the level filter on any level. Every other type is rejected when its
            // m_Level differs from currentlevel.
            if (m_Level != currentlevel && m_Type != EObjectWPType.wptypeServer)
                return false;
			
			int realtop = m_Top - offsety, realleft = m_Left - offsetx;
            return (realtop >= y1 && (realtop + m_Height) <= y2 &&
                realleft >= x1 && ((realleft + m_Width) <= x2));
        }

		#region Relation objects functions

		/// <summary>
		/// Получение/установка родительской комнаты, если тип объекта поддерживает взаимодействие с комнатой
		/// </summary>
		public CObjectWPRoom ParentRoom
		{
			// Dispatches on m_Type and casts this to the matching subclass to read its own
			// ParentRoom. It depends on m_Type agreeing with the runtime class, as the subclass
			// constructors set it. Types with no room link, such as rooms and regions, give null.
			get
			{
				switch (m_Type)
				{
					case EObjectWPType.wptypeServer:
						return ((CObjectWPServer)this).ParentRoom;
					case EObjectWPType.wptypeSipGate:
						return ((CObjectWPSipGate)this).ParentRoom;
					case EObjectWPType.wptypeComputer:
						return ((CObjectWPComputer)this).ParentRoom;
					case EObjectWPType.wptypeAnalogPhone:
						return ((CObjectWPAnalogPhone)this).ParentRoom;
					case EObjectWPType.wptypeUSBPhone:
						return ((CObjectWPUSBPhone)this).ParentRoom;
					case EObjectWPType.wptypeIpPhone:
						return ((CObjectWPIpPhone)this).ParentRoom;
					case EObjectWPType.wptypeVirtualPhone:
						return ((CObjectWPVirtualPhone)this).ParentRoom;
					default:
						return null;
				}
			}
			// Same dispatch as the getter. For types without a room link the value is discarded.
			set
			{
				switch (m_Type)
				{
					case EObjectWPType.wptypeServer:
                        ((CObjectWPServer)this).ParentRoom = value;
						break;
					case EObjectWPType.wptypeSipGate:
						((CObjectWPSipGate)this).ParentRoom = value;
						break;
					case EObjectWPType.wptypeComputer:
						((CObjectWPComputer)this).ParentRoom = value;
						break;
					case EObjectWPType.wptypeAnalogPhone:
						((CObjectWPAnalogPhone)this).ParentRoom = value;
						break;
					case EObjectWPType.wptypeUSBPhone:
						((CObjectWPUSBPhone)this).ParentRoom = value;
						break;
					case EObjectWPType.wptypeIpPhone:
						((CObjectWPIpPhone)this).ParentRoom = value;
						break;
					case EObjectWPType.wptypeVirtualPhone:
						((CObjectWPVirtualPhone)this).ParentRoom = value;
						break;
				}
			}
		}

		/// <summary>
		/// Получение коллекции привязанных объектов (пользователи и комнаты), если тип объекта поддерживает вязанные объекты
		/// </summary>
		public ObjectWPItemCollection LogicColl
		{
			// Only servers and computers carry a logic collection, so every other type returns
			// null.
			get
			{
				switch (m_Type)
				{
					case EObjectWPType.wptypeServer:
						return ((CObjectWPServer)this).LogicColl;
					case EObjectWPType.wptypeComputer:
						return ((CObjectWPComputer)this).LogicColl;
					default:
						return null;
				}
			}
		}

		#endregion
	}
	#endregion

    #region CObjectWPServer
    /// <summary>
    /// A server on the map. It keeps its own line collections, a parent room, and three collections
    /// of linked map objects. All collections are created by the constructors, so they are not null
    /// after construction.
    /// </summary>
    [Serializable]
    public class CObjectWPServer : CObjectWP, IWP, IWPLAN, IWPPC, IWPParentLAN
    {
        private string m_Address = "";
        lanvaria.Objects.ExtLineItemCollection m_ExtLines;
        lanvaria.Objects.IntLineItemCollection m_IntLines;
        lanvaria.Objects.GSMLineItemCollection m_GsmLines;
        /// <summary>
        /// TCPColl, FXSColl and LogicColl are written as ids and relinked by UpdateRelationObjects
        /// after loading.
        /// </summary>
        ObjectWPItemCollection m_TCPColl;
        ObjectWPItemCollection m_FXSColl;
        ObjectWPItemCollection m_LogicColl;
        CObjectWPRoom m_ParentRoom = null;
        /// <summary>
        /// Serialized as "1" or "0" and read back by comparing against "1".
        /// </summary>
        private bool m_PBXSS = false;
        private int m_ServerNum = 0;

        public string Address
        {
            set { m_Address = value; }
            get { return m_Address; }
        }

        /// <summary>
        /// A server reports no parent LAN, and any value assigned here is discarded.
        /// </summary>
        public IWPParentLAN ParentLAN
        {
            set { }
            get { return null; }
        }

        public lanvaria.Objects.ExtLineItemCollection ExtLines
        {
            set { m_ExtLines = value; }
            get { return m_ExtLines; }
        }

        public lanvaria.Objects.IntLineItemCollection IntLines
        {
            set { m_IntLines = value; }
            get { return m_IntLines; }
        }

        public lanvaria.Objects.GSMLineItemCollection GsmLines
        {
            set { m_GsmLines = value; }
            get { return m_GsmLines; }
        }

        public CObjectWPRoom ParentRoom
        {
            set { m_ParentRoom = value; }
            get { return m_ParentRoom; }
        }

        public ObjectWPItemCollection TCPColl
        {
            set { m_TCPColl = value; }
            get { return m_TCPColl; }
        }
        public ObjectWPItemCollection FXSColl
        {
            set { m_FXSColl = value; }
            get { return m_FXSColl; }
        }
        public ObjectWPItemCollection LogicColl
        {
            set { m_LogicColl = value; }
            get { return m_LogicColl; }
        }

        public bool PBXSS
        {
            set { m_PBXSS = value; }
            get { return m_PBXSS; }
        }

        public int ServerNum
        {
            set { m_ServerNum = value; }
            get { return m_ServerNum; }
        }

        /// <summary>
        /// Sets the type tag, which the base ParentRoom and LogicColl dispatch depend on, and
        /// creates empty collections.
        /// </summary>
        public CObjectWPServer() : base()
        {
            m_Type = EObjectWPType.wptypeServer;
            m_TCPColl = new ObjectWPItemCollection();
            m_FXSColl = new ObjectWPItemCollection();
            m_LogicColl = new ObjectWPItemCollection();
            m_IntLines = new lanvaria.Objects.IntLineItemCollection();
            m_ExtLines = new lanvaria.Objects.ExtLineItemCollection();
            m_GsmLines = new lanvaria.Objects.GSMLineItemCollection();
        }

        public CObjectWPServer(int id, string name, int top, int left, int layer) : base(id, name, top, left, layer)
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
        /// Copies the base fields and the address. The target's object links are cleared and its
        /// room is detached. Its line collections, ServerNum and PBXSS keep their existing values.
        /// </summary>
        public void CopyTo(ref CObjectWPServer obj)
        {
            // A ref argument must match the parameter type exactly, hence the base-typed local. It
            // still refers to the same object as obj.
            CObjectWP l_obj = obj;
            base.CopyTo(ref l_obj);
            obj.LogicColl.Clear();
            obj.TCPColl.Clear();
            obj.FXSColl.Clear();
            obj.ParentRoom = null;
            obj.Address = m_Address.ToString();
        }

        /// <summary>
        /// Child elements follow the base ones in a fixed order that ReadFromXml reads back by
        /// position. The final WriteEndElement closes the element the base opened.
        /// </summary>
        public override void WriteToXml(XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            writer.WriteElementString("Address", "_" + m_Address);
            writer.WriteElementString("ServerNum", m_ServerNum.ToString());
            writer.WriteElementString("PBXSS", m_PBXSS ? "1" : "0");
            // The room link is stored only as its id, or -1 when there is none.
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));

            lanvaria.Objects.ExtLineItemCollection.WriteToXml(writer, m_ExtLines, "ExtLines");
            lanvaria.Objects.IntLineItemCollection.WriteToXml(writer, m_IntLines, "IntLines");
            lanvaria.Objects.GSMLineItemCollection.WriteToXml(writer, m_GsmLines, "GsmLines");
            ObjectWPItemCollection.WriteToXml(writer, m_TCPColl, "TCPObjects");
            ObjectWPItemCollection.WriteToXml(writer, m_FXSColl, "FXSObjects");
            ObjectWPItemCollection.WriteToXml(writer, m_LogicColl, "LogicObjects");

            // Closes the "O" element started in the base WriteToXml.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the children in exactly the order WriteToXml wrote them, advancing with fixed Read
        /// calls. Adding or reordering elements must be done in both methods together, with a
        /// version check.
        /// </summary>
        public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
        {
            base.ReadFromXml(reader, version, script);

            // Two Reads move onto the Address text node; the Substring drops the underscore prefix
            // the writer added.
            reader.Read();
            reader.Read();
            m_Address = reader.Value.Substring(1, reader.Value.Length - 1);
            reader.Read();
            // ServerNum is read only when the version is 60606 or later. For older files it keeps
            // its default of 0.
            if (version >= 60606)
            {
                reader.Read();
                reader.Read();
                m_ServerNum = int.Parse(reader.Value);
                reader.Read();
            }
            reader.Read();
            reader.Read();
            m_PBXSS = (reader.Value.CompareTo("1") == 0);
            reader.Read();

            // Loads the room as an id-only object, or null for -1. UpdateRelationObjects replaces
            // it with the real room.
            m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
            m_ExtLines = lanvaria.Objects.ExtLineItemCollection.ReadFromXml(reader, version);
            m_IntLines = lanvaria.Objects.IntLineItemCollection.ReadFromXml(reader, version);
            m_GsmLines = lanvaria.Objects.GSMLineItemCollection.ReadFromXml(reader, version);
            m_TCPColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            m_FXSColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            m_LogicColl = ObjectWPItemCollection.ReadFromXml(reader, version);
            // Files older than version 80507 carry one more object collection after LogicObjects.
            // Its items are merged into LogicColl.
            if (version < 80507)
            {
                ObjectWPItemCollection l_oldcol = ObjectWPItemCollection.ReadFromXml(reader, version);
                for (int i = 0; i < l_oldcol.Count; i++)
                    m_LogicColl.Add(l_oldcol[i]);
            }
            // Consumes the end tag of the object element.
            reader.Read();
        }

        /// <summary>
        /// Resolves the parent room and each entry of the three collections to the script's live
        /// objects by Id. Entries the script cannot find are removed; null entries are skipped and
        /// kept.
        /// </summary>
        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)script.FindObjectById(m_ParentRoom.Id);

            // After RemoveAt the next item slides into index i, so i-- makes the loop look at that
            // slot again. For example, with ids [3, 7, 9] and 7 missing, index 1 is checked again
            // and finds 9.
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
                    // Without this step the item after each removed one would be skipped.
                    i--;
                }
            }

            for (int i = 0; i < m_FXSColl.Count; i++)
            {
                if (m_FXSColl[i] == null)
                    continue;

                CObjectWP l_new = script.FindObjectById(m_FXSColl[i].Id);
                if (l_new != null)
                    m_FXSColl[i] = l_new;
                else
                {
                    m_FXSColl.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < m_LogicColl.Count; i++)
            {
                if (m_LogicColl[i] == null)
                    continue;

                CObjectWP l_new = script.FindObjectById(m_LogicColl[i].Id);
                if (l_new != null)
                    m_LogicColl[i] = l_new;
                else
                {
                    m_LogicColl.RemoveAt(i);
                    i--;
                }
            }
        }
    }
	#endregion

    #region CObjectWPSipGate
    /// <summary>
    /// A SIP gate on the map, with links to a parent room and a parent LAN, connection settings,
    /// aliases, SIP streams and a collection of linked LAN objects.
    /// </summary>
    [Serializable]
    public class CObjectWPSipGate : CObjectWP, IWP, IWPLAN, IWPParentLAN
    {
        /// <summary>
        /// Stored through the interface. WriteToXml writes its id only when the value is a
        /// CObjectWP, and writes -1 otherwise.
        /// </summary>
        private IWPParentLAN m_ParentLAN = null;
        private CObjectWPRoom m_ParentRoom = null;
        private System.Guid m_GUID;
        private string m_Address = "";
        private lanvaria.Objects.ESipGateRegType m_RegType = 0;
        private bool m_HandleUnknownIncoming = false;
        /// <summary>
        /// Defaults to 3600 and is written as a plain integer.
        /// </summary>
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
        /// <summary>
        /// Each instance gets a fresh GUID of its own, apart from the base WorkPlaceId.
        /// </summary>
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
        /// Copies the base fields, aliases and connection settings. The room and LAN links on the
        /// target are cleared. GUID, SipStreams and TCPColl are not copied. Aliases are cleared and
        /// refilled, so the two lists stay separate objects.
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

        /// <summary>
        /// Writes the gate's children after the base ones, then closes the object element. String
        /// settings carry the underscore prefix, as the base Name and Info do.
        /// </summary>
        public override void WriteToXml(XmlTextWriter writer, double version)
        {
            base.WriteToXml(writer, version);
            writer.WriteElementString("GUID", m_GUID.ToString());
            writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
            // The "as" cast turns a parent LAN that is not a CObjectWP into null, which GetIdCode
            // writes as -1.
            writer.WriteElementString("ParentLAN", GetIdCode(m_ParentLAN as CObjectWP));
            writer.WriteElementString("Address", "_" + m_Address);
            writer.WriteElementString("RegType", ((int)m_RegType).ToString());
            writer.WriteElementString("HandleUnknownIncoming", m_HandleUnknownIncoming ? "1" : "0");
			writer.WriteElementString("RegistrationExpireTimeout", RegistrationExpireTimeout.ToString());
            writer.WriteElementString("SipProxyAddress", "_" + m_SipProxyAddress.ToString());
            writer.WriteElementString("SipProxyLogin", "_" + m_SipProxyLogin.ToString());
            writer.WriteElementString("SipProxyPassword", "_" + m_SipProxyPassword.ToString());

            // The aliases go in an Aliases element with a Quantity attribute, holding one Alias
            // child per entry with the address in an attribute. Every entry must be a string, or
            // the cast throws.
            writer.WriteStartElement("Aliases");
            writer.WriteAttributeString("Quantity", m_Aliases.Count.ToString());
            for (int i = 0; i < m_Aliases.Count; i++)
            {
                writer.WriteStartElement("Alias");
                // Aliases are written as attributes, so they need no underscore prefix.
                writer.WriteAttributeString("Address", (string)m_Aliases[i]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            CSipChannelStreamCollection.WriteToXml(writer, m_SipStreams, "SipStreams");
            ObjectWPItemCollection.WriteToXml(writer, m_TCPColl, "LANObjects");

            // Closes the "O" element the base WriteToXml opened.
            writer.WriteEndElement();

        }

        /// <summary>
        /// Relinks the room and the LAN by Id, and drops LANObjects entries the script cannot find,
        /// using the same index-stepping loop as the server.
        /// </summary>
        public override void UpdateRelationObjects(CWPScript script)
        {
            base.UpdateRelationObjects(script);

            if (m_ParentRoom != null)
                m_ParentRoom = (CObjectWPRoom)script.FindObjectById(m_ParentRoom.Id);
            // The object found by this Id is cast to IWPParentLAN, so the Id must belong to an
            // object that implements that interface.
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
