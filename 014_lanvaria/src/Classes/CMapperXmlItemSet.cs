/*
 * Holds a named, ordered list of CMapperXmlItem entries plus a collection of child sets, making
 * one node of a tree that CMapperXmlTransformer turns into XML and parses back. Each set owns a
 * CMapperXmlItemSetCollection of sub-sets whose ParentSet points back to it, and a
 * ParentCollection slot serves as the upward link. The typed IList members wrap a private
 * ArrayList: writes reject null, and lookups of null return false or -1. The object-typed explicit
 * members also reject anything that is not a CMapperXmlItem. The XML helpers delegate to the
 * transformer, and reading replaces this set's state with the first parsed set.
 */
using System;
using System.Collections;

namespace lanvaria.Classes
{
	/// <summary>
	/// Наборы элементов записываемых в Xml
	/// </summary>
	[Serializable]
	public class CMapperXmlItemSet : IList
	{
		/// <summary>
		/// Имя набора
		/// </summary>
		private string m_Name = "";
		/// <summary>
		/// Null is stored as "", so Name never returns null; IdName below follows the same rule.
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value == null ? "" : value; }
		}
		
		
		/// <summary>
		/// Поле для ссылки на элемент элемент Id
		/// </summary>
		private string m_IdName = "";
		public string IdName
		{
			get { return m_IdName; }
			set { m_IdName = value == null ? "" : value; }
		}
		
		
		/// <summary>
		/// Ссылка для чайлдов
		/// </summary>
		private CMapperXmlItemSetCollection m_ParentCollection;
		/// <summary>
		/// No code in this class assigns it; it stays null unless it is set from outside.
		/// </summary>
		public CMapperXmlItemSetCollection ParentCollection
		{
			get { return m_ParentCollection; }
			set { m_ParentCollection = value; }
		}


		/// <summary>
		/// Дочерние наборы (например Users/User)
		/// </summary>
		private CMapperXmlItemSetCollection m_SubSets;
		/// <summary>
		/// Replacing SubSets does not point the new collection's ParentSet at this set.
		/// </summary>
		public CMapperXmlItemSetCollection SubSets
		{
			get { return m_SubSets; }
			set { m_SubSets = value; }
		}


		/// <summary>
		/// Список элементов
		/// </summary>
		private ArrayList list;



		/// <summary>
		/// Links the empty sub-set collection back to this set, so a child collection can find its
		/// owner.
		/// </summary>
		public CMapperXmlItemSet()
		{
			list = new ArrayList();
			m_SubSets = new CMapperXmlItemSetCollection();
			m_SubSets.ParentSet = this;
		}

		#region Операции с XML
		/// <summary>
		/// Создаёт Xml строку из набора
		/// </summary>
		/// <param name="description"></param>
		/// <param name="iset"></param>
		/// <returns></returns>
		public static string ToXml(string description, CMapperXmlItemSet iset)
		{
			return CMapperXmlTransformer.GetXmlString(description, iset);
		}

		/// <summary>
		/// Создаёт набор из строки Xml
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static CMapperXmlItemSet FromXml(string xml)
		{
			// Only the first parsed set is returned, and any further sets are dropped; null comes
			// back when the XML yields none.
			CMapperXmlItemSetCollection coll = CMapperXmlTransformer.ParseXmlString(xml);
			
			if(coll.Count > 0)
				return coll[0];
			return null;
		}

		/// <summary>
		/// Создаёт строку Xml из экземпляра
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
			// When the XML yields no sets, this instance is left unchanged. Otherwise it takes the
			// first set's id name, name, sub-sets and item list by reference, and keeps its own
			// ParentCollection.
			CMapperXmlItemSetCollection coll = CMapperXmlTransformer.ParseXmlString(xml);

			if(coll.Count > 0)
			{
				CMapperXmlItemSet iset =coll[0];
				m_IdName = iset.IdName;
				m_Name = iset.Name;
				m_SubSets = iset.SubSets;
				list = iset.list;
			}
		}
		#endregion


		#region IList implementation
		/// <summary>
		/// Returns the position given by ArrayList.Add, which is the new item's index.
		/// </summary>
		public int Add(CMapperXmlItem value)
		{
			if( value == null )
				throw new ArgumentNullException();
			return list.Add(value);
		}
		public void Insert(int index, CMapperXmlItem value)
		{
			if( value == null )
				throw new ArgumentNullException();
			list.Insert(index,value);
		}
		public void Remove(CMapperXmlItem value)
		{
			if( value == null )
				throw new ArgumentNullException();
			// CMapperXmlItem does not override Equals, so this removes the first entry that is the
			// same object; an item that is not in the list is ignored.
			list.Remove(value);
		}
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}
		public bool Contains(CMapperXmlItem value)
		{
			if( value == null )
				return false;
			return list.Contains(value);
		}
		public void Clear()
		{
			list.Clear();
		}
		public int IndexOf(CMapperXmlItem value)
		{
			if( value == null )
				return -1;
			return list.IndexOf(value);
		}
		public CMapperXmlItem this[int index]
		{
			get
			{
				return (CMapperXmlItem)list[index];
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException();
				list[index] = value;
			}
		}

		/// <summary>
		/// метод возвращает первый элемент с указанным ключем
		/// </summary>
		public object this[string key] 
		{
			// Scans for the first item whose Key equals key, comparing case-sensitively. GetItem
			// lowercases keys, so looking up "Name" misses an item created with key "Name".
			// Returns null when nothing matches.
			get  
			{ 
				for(int t = 0; t < this.list.Count; t++)
				{
					CMapperXmlItem item = list[t] as CMapperXmlItem;
					if(item.Key == key)
						return item;
				}

				return null;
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
		/// The object-typed members below check the type before delegating to the typed ones, and
		/// throw ArgumentException for anything that is not a CMapperXmlItem.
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
				if( ( value is CMapperXmlItem) == false )
					throw new ArgumentException();
				this[index] = (CMapperXmlItem)value;
			}
		}
		void IList.Insert(int index, object value)
		{
			if( value == null )
				throw new ArgumentNullException();
			if( ( value is CMapperXmlItem) == false )
				throw new ArgumentException();
			Insert(index,(CMapperXmlItem)value);
		}


		void IList.Remove(object value)
		{
			if( value == null )
				throw new ArgumentNullException();
			if( ( value is CMapperXmlItem) == false )
				throw new ArgumentException();
			Remove((CMapperXmlItem)value);
		}
		/// <summary>
		/// A value of another type throws instead of returning false.
		/// </summary>
		bool IList.Contains(object value)
		{
			if( value == null )
				return false;
			if( ( value is CMapperXmlItem) == false )
				throw new ArgumentException();
			return Contains((CMapperXmlItem)value);
		}
		int IList.IndexOf(object value)
		{
			if( value == null )
				return -1;
			if( ( value is CMapperXmlItem) == false )
				throw new ArgumentException();
			return IndexOf((CMapperXmlItem)value);
		}
		/// <summary>
		/// Null fails the is test, so it throws ArgumentException rather than the
		/// ArgumentNullException thrown by the typed Add.
		/// </summary>
		int IList.Add(object value)
		{
			if( ( value is CMapperXmlItem) == false )
				throw new ArgumentException();
			return Add((CMapperXmlItem)value);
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
