/*
 * Holds the description of one list column: its name, its role among the special columns, its data
 * type with an optional size, a description and a default value. Two pairs of values are kept in
 * step. The ColumnType setter rewrites the role's display string, and the Type setter maps a
 * display string back to ColumnType. The data-type setters rebuild a display name such as
 * "NVarchar (50)", and DataType parses such a name back into the enum. Because that name is built
 * from the stored size, the size should be set before the data type.
 */
using System;

namespace galriTra.CallCenter.Lists
{
	internal class CColumnProperty
    {
        #region Private Column Fields
        private string m_Name;
		private EColumnDataType m_СolumnDataType;
		private EColumnType m_Type;
		private object m_oDefaultValue;

        /// <summary>
        /// Size -1 means no explicit size and is shown as "auto".
        /// </summary>
        private int m_DataTypeSize = -1;
        /// <summary>
        /// Cached display form of the data type, rebuilt by the DataTypeSize and data-type setters
        /// rather than computed on read.
        /// </summary>
        private string m_DataTypeName = string.Empty;
        /// <summary>
        /// Cached display form of ColumnType. It is empty for None and is kept equal to one of the
        /// static marker strings otherwise.
        /// </summary>
        private string m_TypeName = string.Empty;
        
        private string m_Description = string.Empty;

        #endregion

        /// <summary>
        /// Имена описывающие какие специфические колонки пользователь может закрепить в таблице
        /// </summary>
        public static string IdString = "#Идентификатор";
        public static string PhoneString = "#Телефон";
        public static string NameString = "#Наименование";
        public static string InfoString = "#Информационное поле";
        public static string OperatorString = "#Закрепленный оператор";
        public static string SkillTagsString = "#Skill-тэги";

        #region Public Constructors
        public CColumnProperty() : this("")
		{
			
		}
        /// <summary>
        /// Defaults to NVarchar with role None. The size stays -1, so DataType reads "NVarchar
        /// (auto)".
        /// </summary>
        public CColumnProperty(string name): this(name, EColumnDataType.NVarchar, EColumnType.None, "")
		{	
		}
		
         public CColumnProperty(string name, EColumnDataType cdatatype,EColumnType ctype, string descr)
        {
            m_Name = name;
            // Goes through the property setter, not the field, so the role's display string is
            // filled in as well.
            ColumnType = ctype;
            СolumnDataType = cdatatype;
            m_Description = descr;
		}
        public CColumnProperty(string name, EColumnDataType cdatatype, EColumnType ctype, int nTypeSize, string sDefaultValue, string descr)
        {
            m_Name = name;
            ColumnType = ctype;
            // The size is written to the field before the data-type setter runs, so the display
            // name built there already shows this size. The 2000 → -1 rule in DataTypeSize is not
            // applied on this path.
            m_DataTypeSize = nTypeSize;
            СolumnDataType = cdatatype;
            m_oDefaultValue = sDefaultValue;
            m_Description = descr;
        }
        #endregion

        #region Public Properties
        public string Name
		{
			get {return m_Name;}
			set {m_Name = value;}
		}
		public string Type
		{
			get {return m_TypeName;}
			set {SetType(value);}
		}
        /// <summary>
        /// Compares exact strings, case-sensitive. Any string that matches no marker, including an
        /// empty one, yields role None and an empty Type.
        /// </summary>
        private void SetType(string s)
        {
            if (s == CColumnProperty.IdString)
            {
                ColumnType = EColumnType.Id;
                return;
            }
            if (s == CColumnProperty.NameString)
            {
                ColumnType = EColumnType.Name;
                return;
            }
            if (s == CColumnProperty.PhoneString)
            {
                ColumnType = EColumnType.Phone;
                return;
            }
            if (s == CColumnProperty.InfoString)
            {
                ColumnType = EColumnType.Information;
                return;
            }
            if (s == CColumnProperty.OperatorString)
            {
                ColumnType = EColumnType.Operator;
                return;
            }
             if (s == CColumnProperty.SkillTagsString)
            {
                ColumnType = EColumnType.SkillTags;
                return;
            }
            ColumnType = EColumnType.None;
        }
		public EColumnType ColumnType
		{
			get {return m_Type;}
			set	
			{
				m_Type = value;
				switch (m_Type) 
				{
				case EColumnType.Id:
					m_TypeName = IdString;
					break;
				case EColumnType.Name:
					m_TypeName = NameString;
					break;
				case EColumnType.Phone:
					m_TypeName = PhoneString;
					break;				
				case EColumnType.Information:
					m_TypeName = InfoString;
					break;
				case EColumnType.Operator:
                    m_TypeName = OperatorString;
					break;
                    case EColumnType.SkillTags:
                    m_TypeName = SkillTagsString;
                    break;
                case EColumnType.None:
					m_TypeName = "";
					break;
				}
			}
		}

        public int DataTypeSize
        {
            get { return m_DataTypeSize; }
            set
            {
                m_DataTypeSize = value;
                // A size of 2000 is stored as -1 and therefore shown as "auto".
                if (m_DataTypeSize == 2000)
                {
                    m_DataTypeSize = -1;
                }
                if (m_СolumnDataType == EColumnDataType.NVarchar)
                {
                    // Only NVarchar shows a size. For example, size 50 gives "NVarchar (50)" and
                    // size 2000 gives "NVarchar (auto)".
                    m_DataTypeName = string.Format("{0} ({1})", m_СolumnDataType.ToString(), m_DataTypeSize == -1 ? "auto" : Convert.ToString(m_DataTypeSize));
                }
                else
                {
                    m_DataTypeName = m_СolumnDataType.ToString();
                }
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
                {
                    m_DataTypeName = string.Format("{0} ({1})", m_СolumnDataType.ToString(), m_DataTypeSize == -1 ? "auto" : Convert.ToString(m_DataTypeSize));
                }
                else
                {
                    m_DataTypeName = m_СolumnDataType.ToString();
                }
            }
        }
        /// <summary>
        /// Accepts the display form built above. The text from the first "(" onward is cut, so
        /// "NVarchar (50)" becomes "NVarchar " before parsing, and the size in brackets is ignored,
        /// leaving DataTypeSize unchanged.
        /// </summary>
        private void SetDataType(string s)
        {
            int c = s.IndexOf("(");
            if(c != -1)
            {
                s = s.Remove(c, s.Length - c);
            }
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not an EColumnDataType member.
            СolumnDataType = (EColumnDataType) Enum.Parse(typeof(EColumnDataType), s);
        }
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        /// <summary>
        /// Typed as object, although the six-argument constructor stores a string here.
        /// </summary>
        public object DefaultValue
        {
            get { return m_oDefaultValue; }
            set { m_oDefaultValue = value; }
        }
        #endregion
    }
}
