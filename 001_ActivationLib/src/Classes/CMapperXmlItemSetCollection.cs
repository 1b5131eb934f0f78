/*
 * Holds an ordered list of CMapperXmlItemSet objects behind the non-generic IList interface,
 * together with a name and a parent set, and converts the whole collection to and from XML through
 * CMapperXmlTransformer. The typed members do the null checks and forward to a private ArrayList.
 * The explicit IList members check the element type first and then call the typed ones, so every
 * insertion path rejects both null and foreign types.
 */
using System;
using System.Collections;

using ActivationLib.Objects.Static;

namespace ActivationLib.Classes
{
	/// Adapter for save/load support
	[Serializable()]
	internal class CMapperXmlItemSetCollection : IList
	{
		#region Local variables
		/// <summary>
		/// Kept non-null by the Name setter, but the named constructor assigns it directly, so a
		/// null passed there is stored as null.
		/// </summary>
		private string m_Name = "";

		/// <summary>
		/// Backing store for every IList and ICollection member. ReadFromXml swaps in the parsed
		/// collection's list, so SyncRoot values and enumerators obtained earlier still refer to
		/// the old list after that call.
		/// </summary>
		private ArrayList list;
		private CMapperXmlItemSet m_ParentSet;
		#endregion

		#region Properties
		public string Name
		{
			get {return m_Name;}
			set {m_Name = value != null ? value : "";}
		}

		public CMapperXmlItemSet ParentSet
		{
			get {return m_ParentSet;}
			set {m_ParentSet = value;}
		}
		#endregion

		#region Constructors
		public CMapperXmlItemSetCollection()
		{
			this.list = new ArrayList();
		}

		public CMapperXmlItemSetCollection(string name) : this()
		{
			m_Name = name;
		}
		#endregion

		
		#region XML handling
        public static string ToXml(string description, CMapperXmlItemSetCollection coll)
        {
            return CMapperXmlTransformer.GetXmlString(description, coll);
        }

        public static void ToXmlFile(string description, CMapperXmlItemSetCollection coll, string path)
        {
            CMapperXmlTransformer.CreateXmlFile(description, coll, path);
        }

        public static CMapperXmlItemSetCollection FromXml(string xml)
        {
            return CMapperXmlTransformer.ParseXmlString(xml);
        }

        public static CMapperXmlItemSetCollection FromXmlFile(string path)
        {
            return CMapperXmlTransformer.ParseXmlFile(path);
        }

        public string WriteToXml(string description)
        {
            return CMapperXmlTransformer.GetXmlString(description, this);
        }

        /// <summary>
        /// Parses into a temporary collection and adopts its name and its list instance. The old
        /// items are dropped and ParentSet keeps its current value.
        /// </summary>
        public void ReadFromXml(string xml)
        {
            CMapperXmlItemSetCollection tmpitem = CMapperXmlTransformer.ParseXmlString(xml);
            this.m_Name = tmpitem.Name;
            this.list = tmpitem.list;
        }
		#endregion

		#region IList interface
		public int Add(CMapperXmlItemSet value) 
		{
			if (value == null) { throw new ArgumentNullException(); }
			return this.list.Add(value);
		}
		public void Insert(int index, CMapperXmlItemSet value)
		{
			if(value == null) {throw new ArgumentNullException();}
			this.list.Insert(index, value);
		}
		public void Remove(CMapperXmlItemSet value)
		{
			if (value == null) { throw new ArgumentNullException(); }
			this.list.Remove(value);
		}
		public void RemoveAt(int index)
		{
			this.list.RemoveAt(index);	
		}
		public bool Contains(CMapperXmlItemSet value)
		{
			// Null counts as absent here and in IndexOf, whereas Add, Insert, Remove and the
			// indexer setter throw ArgumentNullException for it.
			if(value == null) {return false;}
			return list.Contains(value);
		}
		public void Clear()
		{
			list.Clear();
		}
		public int IndexOf(CMapperXmlItemSet value)
		{
			if(value == null){return -1;}
			return list.IndexOf(value);
		}
		public CMapperXmlItemSet this[int index]
		{
			get
			{
				return (CMapperXmlItemSet)this.list[index];
			}
			set
			{
				if(value == null) {throw new ArgumentNullException();}
				this.list[index] = value;
			}
		}
		/// <summary>
		/// Untyped indexer: the getter returns the typed item. The setter throws
		/// ArgumentNullException for null and ArgumentException for any other type, then delegates
		/// to the typed setter.
		/// </summary>
		object IList.this [int index]
		{
			get
			{
				return this[index];
			}
			set 
			{
				if(value == null) {throw new ArgumentNullException();}
				if(!(value is CMapperXmlItemSet)) { throw new ArgumentException(); }
				this[index] = (CMapperXmlItemSet)value;
			}
		}
		void IList.Insert(int index,object value)
		{
			if (value == null) {throw new ArgumentNullException(); }
			if (!(value is CMapperXmlItemSet)) { throw new ArgumentException();}
			Insert(index, (CMapperXmlItemSet)value);
		}
		void IList.Remove(object value)
		{
			if (value == null) {	throw new ArgumentNullException(); }
			if (!(value is CMapperXmlItemSet)) { throw new ArgumentException(); }	
			Remove((CMapperXmlItemSet)value);
		}

		/// <summary>
		/// Null gives false like the typed Contains, but a value of another type throws instead of
		/// returning false; IList.IndexOf behaves the same way with -1.
		/// </summary>
		bool IList.Contains(object value)
		{
			if (value == null) { return false; } 
			if (!(value is CMapperXmlItemSet)) { throw new ArgumentException(); }
			return Contains((CMapperXmlItemSet)value);
		}
		int IList.IndexOf(object value)
		{
			if (value == null) { return -1; } 
			if (!(value is CMapperXmlItemSet)) { throw new ArgumentException(); }
			return IndexOf((CMapperXmlItemSet)value);
		}
		/// <summary>
		/// There is no separate null test, so a null value fails the type test and raises
		/// ArgumentException rather than ArgumentNullException.
		/// </summary>
		int IList.Add(object value)
		{
			if (!(value is CMapperXmlItemSet)) { throw new ArgumentException(); }
			return Add((CMapperXmlItemSet)value);
		}
		public bool IsFixedSize{ get { return false; } }
		public bool IsReadOnly{ get { return false; } }
		#endregion

		#region ICollection Members

		public bool IsSynchronized
		{
			get
			{
				return this.list.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return this.list.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this.list.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				return this.list.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		#endregion
	}
}
