/*
 * Holds a named, ordered list of CMapperXmlItemSet nodes. It serves both as the top level that
 * CMapperXmlTransformer writes to and parses from a string or file, and as the SubSets list inside
 * each set. ParentSet points back to the owning set when the collection is such a child list. The
 * IList members wrap a private ArrayList under the same rules as the item set: typed writes reject
 * null, lookups of null return false or -1, and the object-typed members reject other types.
 */
using System;
using System.Collections;

namespace lanvaria.Classes
{
	/// <summary>
	/// Коллекция наборов для записи в XML
	/// </summary>
	[Serializable]
	public class CMapperXmlItemSetCollection : IList
	{

		/// <summary>
		/// Имя коллекции наборов
		/// </summary>
		private string m_Name = "";
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value == null ? "" : value; }
		}


		/// <summary>
		/// Ссылка для чайлдов
		/// </summary>
		private CMapperXmlItemSet m_ParentSet;
		/// <summary>
		/// CMapperXmlItemSet's constructor sets this for its own SubSets; a collection built
		/// directly keeps null unless it is assigned.
		/// </summary>
		public CMapperXmlItemSet ParentSet
		{
			get { return m_ParentSet; }
			set { m_ParentSet = value; }
		}

		/// <summary>
		/// Список наборов
		/// </summary>
		private ArrayList list;


		public CMapperXmlItemSetCollection()
		{
			list = new ArrayList();
		}
		/// <summary>
		/// Writes the field directly and bypasses the property's null check, so a null name is kept
		/// as null.
		/// </summary>
		public CMapperXmlItemSetCollection(string name) : this()
		{
			m_Name = name;
		}


		#region Операции с Xml
		/// <summary>
		/// Создаёт Xml строку из коллекции наборов
		/// </summary>
		/// <param name="description"></param>
		/// <param name="coll"></param>
		/// <returns></returns>
		public static string ToXml(string description, CMapperXmlItemSetCollection coll)
		{
			return CMapperXmlTransformer.GetXmlString(description, coll);
		}


		/// <summary>
		/// создаёт  файл из коллекции наборов, затирает уже существующий
		/// </summary>
		/// <param name="description"></param>
		/// <param name="coll"></param>
		/// <param name="path"></param>
		public static void ToXmlFile(string description, CMapperXmlItemSetCollection coll, string path)
		{
			CMapperXmlTransformer.CreateXmlFile(description, coll, path);
		}

		/// <summary>
		/// Создаёт экземпляр из строки Xml
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static CMapperXmlItemSetCollection FromXml(string xml)
		{
			// Returns the whole parsed collection, unlike CMapperXmlItemSet.FromXml, which keeps
			// only the first set.
			return CMapperXmlTransformer.ParseXmlString(xml);
		}

		/// <summary>
		/// Создаёт экземпляр из файла Xml
		/// </summary>
		/// <param name="path">путь к файлу Xml</param>
		/// <returns></returns>
		public static CMapperXmlItemSetCollection FromXmlFile(string path)
		{
			return CMapperXmlTransformer.ParseXmlFile(path);
		}

		/// <summary>
		/// Создаёт строку Xml из экземпляра коллекции наборов
		/// </summary>
		/// <param name="description"></param>
		/// <returns></returns>
		public string WriteToXml(string description)
		{
			return CMapperXmlTransformer.GetXmlString(description, this);
		}

		/// <summary>
		/// заполняет себя данными из строки Xml
		/// </summary>
		/// <param name="xml"></param>
		public void ReadFromXml(string xml)
		{
			// Takes the parsed name and list by reference with no emptiness check, so XML with no
			// sets leaves this collection empty; ParentSet is kept.
			CMapperXmlItemSetCollection coll = CMapperXmlTransformer.ParseXmlString(xml);

			m_Name = coll.Name;
			list = coll.list;
		}
		#endregion

		#region IList implementation
		public int Add(CMapperXmlItemSet value)
		{
			if( value == null )
				throw new ArgumentNullException();
			return list.Add(value);
		}
		public void Insert(int index, CMapperXmlItemSet value)
		{
			if( value == null )
				throw new ArgumentNullException();
			list.Insert(index,value);
		}
		public void Remove(CMapperXmlItemSet value)
		{
			if( value == null )
				throw new ArgumentNullException();
			// CMapperXmlItemSet does not override Equals, so removal matches by reference.
			list.Remove(value);
		}
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}
		public bool Contains(CMapperXmlItemSet value)
		{
			if( value == null )
				return false;
			return list.Contains(value);
		}
		public void Clear()
		{
			list.Clear();
		}
		public int IndexOf(CMapperXmlItemSet value)
		{
			if( value == null )
				return -1;
			return list.IndexOf(value);
		}
		/// <summary>
		/// The getter's cast holds because every entry arrives through a typed or type-checked
		/// member, or with a parsed list.
		/// </summary>
		public CMapperXmlItemSet this[int index]
		{
			get
			{
				return (CMapperXmlItemSet)list[index];
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException();
				list[index] = value;
			}
		}


		#region ICollection implementation
		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}
		#endregion

		#region IEnumerable implementation
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// These explicit members accept object but throw ArgumentException for anything that is
		/// not a CMapperXmlItemSet before delegating.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException();
				if( ( value is CMapperXmlItemSet) == false )
					throw new ArgumentException();
				this[index] = (CMapperXmlItemSet)value;
			}
		}
		void IList.Insert(int index, object value)
		{
			if( value == null )
				throw new ArgumentNullException();
			if( ( value is CMapperXmlItemSet) == false )
				throw new ArgumentException();
			Insert(index,(CMapperXmlItemSet)value);
		}


		void IList.Remove(object value)
		{
			if( value == null )
				throw new ArgumentNullException();
			if( ( value is CMapperXmlItemSet) == false )
				throw new ArgumentException();
			Remove((CMapperXmlItemSet)value);
		}
		/// <summary>
		/// Null gives false, but a value of another type throws.
		/// </summary>
		bool IList.Contains(object value)
		{
			if( value == null )
				return false;
			if( ( value is CMapperXmlItemSet) == false )
				throw new ArgumentException();
			return Contains((CMapperXmlItemSet)value);
		}
		int IList.IndexOf(object value)
		{
			if( value == null )
				return -1;
			if( ( value is CMapperXmlItemSet) == false )
				throw new ArgumentException();
			return IndexOf((CMapperXmlItemSet)value);
		}
		/// <summary>
		/// Null throws ArgumentException here, not ArgumentNullException, because null fails the is
		/// test.
		/// </summary>
		int IList.Add(object value)
		{
			if( ( value is CMapperXmlItemSet) == false )
				throw new ArgumentException();
			return Add((CMapperXmlItemSet)value);
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
}
