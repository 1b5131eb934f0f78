/*
 * Describes one list column: its name, a role marker, a data type with an optional size, a
 * description and a default value. The role and the data type each exist as an enum and as a
 * display string, and the property setters keep each pair in step. Setting a string parses it into
 * the enum, and setting the enum rebuilds the string. For NVarchar the display string also carries
 * the size, shown as "auto" when the size is -1. Both the size setter and the data type setter
 * rebuild it, so they can be called in either order.
 */
using System;

namespace galriTra.CallCenter.Lists
{
    internal class CColumnProperty
    {
        /// <summary>
        /// Marker strings that the Type property maps to and from EColumnType; comparison is exact
        /// and case-sensitive.
        /// </summary>
        public static string IdString = "#Идентификатор";
        public static string PhoneString = "#Телефон";
        public static string NameString = "#Наименование";
        public static string InfoString = "#Информационное поле";

        string m_Name;
        string m_DataTypeName = string.Empty;
        EColumnDataType m_СolumnDataType;
        string m_TypeName = string.Empty;
        EColumnType m_Type;

        string m_Description = string.Empty;
        /// <summary>
        /// -1 means no explicit size and is displayed as "auto".
        /// </summary>
        int m_DataTypeSize = -1;
        object m_oDefaultValue;

        /// <summary>
        /// Gives an empty name, NVarchar and no role, so DataType reads "NVarchar (auto)".
        /// </summary>
        public CColumnProperty()
            : this("")
        {
        }
        public CColumnProperty(string name)
            : this(name, EColumnDataType.NVarchar, EColumnType.None, "")
        {
        }
        public CColumnProperty(string name, EColumnDataType cdatatype, EColumnType ctype, string descr)
        {
            m_Name = name;
            ColumnType = ctype;
            СolumnDataType = cdatatype;
            m_Description = descr;
        }
        public CColumnProperty(string name, EColumnDataType cdatatype, EColumnType ctype, int nTypeSize, string sDefaultValue, string descr)
        {
            m_Name = name;
            ColumnType = ctype;
            // Assigned to the field directly, so the 2000-to-auto rule in DataTypeSize does not
            // apply here. It is set before the data type so the display name built there includes
            // it.
            m_DataTypeSize = nTypeSize;
            СolumnDataType = cdatatype;

            m_oDefaultValue = sDefaultValue;
            m_Description = descr;
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Type
        {
            get { return m_TypeName; }
            set { SetType(value); }
        }
        /// <summary>
        /// Any string other than the four markers, null included, yields EColumnType.None and an
        /// empty Type.
        /// </summary>
        void SetType(string s)
        {
            if (s == IdString)
            {
                ColumnType = EColumnType.Id;
                return;
            }
            if (s == NameString)
            {
                ColumnType = EColumnType.Name;
                return;
            }
            if (s == PhoneString)
            {
                ColumnType = EColumnType.Phone;
                return;
            }
            if (s == InfoString)
            {
                ColumnType = EColumnType.Information;
                return;
            }
            ColumnType = EColumnType.None;
        }
        public EColumnType ColumnType
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                // An enum value outside these cases leaves the previous type name unchanged.
                switch (m_Type)
                {
                    case EColumnType.Id:
                        m_TypeName = IdString; break;
                    case EColumnType.Name:
                        m_TypeName = NameString; break;
                    case EColumnType.Phone:
                        m_TypeName = PhoneString; break;
                    case EColumnType.Information:
                        m_TypeName = InfoString; break;
                    case EColumnType.None:
                        m_TypeName = ""; break;
                }
            }
        }
        public int DataTypeSize
        {
            get { return m_DataTypeSize; }
            set
            {
                m_DataTypeSize = value;
                // Setting 2000 stores -1, so an NVarchar column then displays "NVarchar (auto)".
                if (m_DataTypeSize == 2000) m_DataTypeSize = -1; //специальный случай

                if (m_СolumnDataType == EColumnDataType.NVarchar)
                    m_DataTypeName = string.Format("{0} ({1})", m_СolumnDataType.ToString(), (m_DataTypeSize == -1) ? "auto" : Convert.ToString(m_DataTypeSize));
                else
                    m_DataTypeName = m_СolumnDataType.ToString();
            }
        }
        public string DataType
        {
            get { return m_DataTypeName; }
            set { SetDataType(value); }
        }
        public EColumnDataType СolumnDataType
        {
            get { return m_СolumnDataType; }
            set
            {
                m_СolumnDataType = value;
                if (m_СolumnDataType == EColumnDataType.NVarchar)
                    m_DataTypeName = string.Format("{0} ({1})", m_СolumnDataType.ToString(), (m_DataTypeSize == -1) ? "auto" : Convert.ToString(m_DataTypeSize));
                else
                    m_DataTypeName = m_СolumnDataType.ToString();
            }
        }
        /// <summary>
        /// Drops everything from the first "(" on. For example, "NVarchar (50)" becomes "NVarchar "
        /// before parsing. Enum.Parse throws ArgumentException for a name that matches no
        /// EColumnDataType member.
        /// </summary>
        void SetDataType(string s)
        {
            int n = s.IndexOf("(");
            if (n != -1)
                s = s.Remove(n, s.Length - n);

            СolumnDataType = (EColumnDataType)System.Enum.Parse(typeof(EColumnDataType), s);
        }
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        public object DefaultValue
        {
            get { return m_oDefaultValue; }
            set { m_oDefaultValue = value; }
        }
    }
}
