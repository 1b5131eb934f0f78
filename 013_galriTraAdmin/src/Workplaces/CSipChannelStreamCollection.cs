/*
 * Stores CSipChannelStream items in order behind the non-generic IList interface. Every add or
 * replace path refuses nulls, and the explicit IList members also refuse wrong types before
 * forwarding to the typed members. Lookups scan from a caller-given start index and match either
 * through the item's Equals or by its Guid Id. WriteToXml and ReadFromXml save and load the list
 * as one element whose Quantity attribute gives the number of entries. They hand each entry to
 * CSipChannelStream's own WriteToXml and ReadFromXml.
 */
#region Using

using System;
using System.Collections;
using System.Xml;

#endregion

namespace galriTra.Admin.Workplaces
{
    #region public class CSipChannelStreamCollection : IList

    [Serializable]
    public class CSipChannelStreamCollection : IList
    {
        #region private fields

        /// <summary>
        /// Backing store; only non-null CSipChannelStream entries reach it.
        /// </summary>
        private ArrayList list;

        #endregion

        #region public constructors

        public CSipChannelStreamCollection()
        {
            // Presizes room for 100 entries; Count still starts at zero.
            list = new ArrayList(100);
        }
            
        #endregion


        #region public methods
        /// <summary>
        /// Returns the index the stream landed at, which equals the Count before the call.
        /// </summary>
        public int Add(CSipChannelStream value)
        {
            if(value == null) {throw new ArgumentNullException();}
            return list.Add(value);
        }

        public void Insert(int index, CSipChannelStream value)
        {
            if(value == null) {throw new ArgumentNullException();}
            list.Insert(index, value);
        }

        /// <summary>
        /// A stream that is not present leaves the list unchanged and raises no error.
        /// </summary>
        public  void Remove(CSipChannelStream value)
        {
            if(value == null) {throw new ArgumentNullException();}
            list.Remove(value);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public  bool Contains(CSipChannelStream value)
        {
            if(value == null) {return false;}
            return list.Contains(value);
        }

        /// <summary>
        /// Calls Equals on each stored item with o as the argument, so the stored item's Equals
        /// decides the match. Returns the first index at or after startindex, or -1; a negative
        /// startindex throws from the list indexer.
        /// </summary>
        public int GetIndexByObject(CSipChannelStream o, int startindex)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CSipChannelStream value=(CSipChannelStream)list[i];
                if(value.Equals(o)) {return i;}
            }
            return -1;
        }

        /// <summary>
        /// Returns the first item at or after startindex whose Guid Id equals id, or null. Unlike
        /// the workplace lookups, Guid.Empty is not special-cased, so it matches an item whose Id
        /// is empty.
        /// </summary>
        public CSipChannelStream GetObjectById(Guid id, int startindex)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CSipChannelStream value=(CSipChannelStream)list[i];
                if(value.Id.Equals(id)) {return value;}
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetObjectById, but returns the position, or -1.
        /// </summary>
        public int GetIndexById(Guid id, int startindex)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CSipChannelStream value=(CSipChannelStream)list[i];
                if(value.Id.Equals(id)) {return i;}
            }
            return -1;
        }

        public void Clear()
        {
            list.Clear();
        }

        public int IndexOf(CSipChannelStream value)
        {
            if(value == null) {return -1;}
            return list.IndexOf(value);
        }

        #endregion
        
        #region public properties

        /// <summary>
        /// The getter casts back to CSipChannelStream; an out-of-range index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public CSipChannelStream this[int index]
        {
            get
            {
                return (CSipChannelStream)list[index];
            }
            set
            {
                if(value == null)  {throw new ArgumentNullException();}
                list[index]=value;
            }
        }
        
        public bool IsSynchronized 
        {
            get {return list.IsSynchronized;}
        }

        public int Count 
        {
            get {return list.Count;}
        }

        public void CopyTo(Array array, int index) 
        {
            list.CopyTo(array, index);
        }

        public object SyncRoot 
        {
            get {return list.SyncRoot;}
        }

        public IEnumerator GetEnumerator() 
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IList Members

        public bool IsReadOnly
        {
            get {return false;}
        }

        /// <summary>
        /// Untyped indexer seen through IList; a wrong type gives ArgumentException before the
        /// typed setter runs.
        /// </summary>
        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                if(value == null) {throw new ArgumentNullException();}
                if(!(value is CSipChannelStream)) {throw new ArgumentException();}
                this[index]=(CSipChannelStream)value;
            }
        }

        void IList.Insert(int index, Object value)
        {
            if(value == null) {throw new ArgumentNullException();}
            if(!(value is CSipChannelStream)) {throw new ArgumentException();}
            Insert(index, (CSipChannelStream)value);
        }

        void IList.Remove(Object value)
        {
            if(value == null) {throw new ArgumentNullException();}
            if(!(value is CSipChannelStream)) {throw new ArgumentException();}
            Remove((CSipChannelStream)value);
        }

        /// <summary>
        /// A non-null value of another type throws ArgumentException instead of returning false.
        /// </summary>
        bool IList.Contains(Object value)
        {
            if(value == null) {return false;}
            if(!(value is CSipChannelStream)) {throw new ArgumentException();}
            return Contains((CSipChannelStream)value);
        }

        int IList.IndexOf(Object value)
        {
            if(value == null) {return -1;}
            if(!(value is CSipChannelStream)) {throw new ArgumentException();}
            return IndexOf((CSipChannelStream)value);
        }

        /// <summary>
        /// A null fails the type test, so it is reported as ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        int IList.Add(Object value)
        {
            if(!(value is CSipChannelStream)) {throw new ArgumentException();}
            return Add((CSipChannelStream)value);
        }

        #endregion

        #region ICollection Members


        public bool IsFixedSize
        {
            get {return false;}
        }

        #endregion

        #region public static methods

        /// <summary>
        /// Writes an element called name with a Quantity attribute, then one entry per item through
        /// CSipChannelStream.WriteToXml. A null coll gives Quantity 0 and a self-closing element.
        /// </summary>
        public static void WriteToXml(XmlTextWriter writer, CSipChannelStreamCollection coll, string name)
        {
            writer.WriteStartElement(name);
            int count=0;
            if(coll!=null) {count=coll.Count;}
            writer.WriteAttributeString("Quantity", count.ToString());
            for(int i=0; i<count; i++)
            {
                CSipChannelStream o=coll[i];
                if(o!=null) {CSipChannelStream.WriteToXml(writer,o);}
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Mirrors WriteToXml. Read moves onto the collection element and MoveToNextAttribute onto
        /// Quantity, which int.Parse converts. CSipChannelStream.ReadFromXml is called once per
        /// counted entry and a null result is dropped, so the returned Count can be below Quantity.
        /// </summary>
        public static CSipChannelStreamCollection ReadFromXml(XmlTextReader reader, double version)
        {
            CSipChannelStreamCollection newcoll=new CSipChannelStreamCollection();
            reader.Read();
            reader.MoveToNextAttribute();
            int count=int.Parse(reader.Value);
            if(count>0)
            {
                for(int i=0; i<count; i++)
                {
                    CSipChannelStream o=CSipChannelStream.ReadFromXml(reader,version);
                    if(o!=null) {newcoll.Add(o);}
                }
                // Done only when entries were read, because a zero count was written as a
                // self-closing element with no separate end tag.
                reader.Read();
            }
            return newcoll;
        }

        #endregion

    }

    #endregion }
}
