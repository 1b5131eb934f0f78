/*
 * Keeps an ordered, growable list of CObjectWP items behind the non-generic IList interface. Every
 * typed and untyped path that adds or replaces an item rejects nulls, and reads cast back to
 * CObjectWP. The typed public members do the work, while the explicit IList members only check the
 * argument type and forward to them. Beyond plain list operations, it looks items up by Guid or
 * integer id and picks items under a point or inside a rectangle through each item's InSelection.
 * It also saves and loads the collection as one XML element whose Quantity attribute gives how
 * many child entries follow.
 */
#region using

using System;
using System.Collections;
using System.Xml;

#endregion

namespace galriTra.Admin.Workplaces
{
    #region public class ObjectWPItemCollection : IList

    [Serializable]
    public class ObjectWPItemCollection : IList
    {
        #region private fields

        /// <summary>
        /// Backing store for every member; only non-null CObjectWP entries reach it, because each
        /// add or replace path checks null and type first.
        /// </summary>
        private ArrayList list;

        #endregion

        #region public constructors

        public ObjectWPItemCollection()
        {
            // Capacity 100 only presizes the array; Count starts at zero and the list still grows
            // past 100.
            list = new ArrayList(100);
        }
            
        #endregion


        #region public methods


        /// <summary>
        /// Returns the index the item landed at, which equals the Count before the call.
        /// </summary>
        public int Add(CObjectWP value)
        {
            if(value == null) {throw new ArgumentNullException();}
            return list.Add(value);
        }

        public void Insert(int index, CObjectWP value)
        {
            if(value == null) {throw new ArgumentNullException();}
            list.Insert(index, value);
        }

        /// <summary>
        /// Removes the first entry equal to value; a value that is not present leaves the list
        /// unchanged and raises no error.
        /// </summary>
        public  void Remove(CObjectWP value)
        {
            if(value == null) {throw new ArgumentNullException();}
            list.Remove(value);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public  bool Contains(CObjectWP value)
        {
            if(value == null) {return false;}
            return list.Contains(value);
        }

        /// <summary>
        /// Matches on WorkPlaceId, not on Id. Guid.Empty is answered false without scanning, so an
        /// item whose WorkPlaceId is empty is never reported.
        /// </summary>
        public bool Contains(Guid id)
        {
            if(id.CompareTo(Guid.Empty)==0) {return false;}
            for(int i=0; i<list.Count; i++)
            {
                CObjectWP item=(CObjectWP)list[i];
                if(item.WorkPlaceId.CompareTo(id)==0) {return true;}
            }
            return false;
        }
        
        /// <summary>
        /// Matches on the integer Id; zero is treated as no id and gives false without scanning.
        /// </summary>
        public bool Contains(int id)
        {
            if(id==0) {return false;}
            for(int i=0; i<list.Count; i++)
            {
                CObjectWP item=(CObjectWP)list[i];
                if(item.Id==id) {return true;}
            }
            return false;
        }
        
        /// <summary>
        /// Returns the hit item with the highest Layer, or null. Because maxlayer starts at 0 and
        /// the test is strictly greater, an item on layer 0 or below is never returned, and on
        /// equal layers the earliest in list order wins. For hits on layers 2, 5 and 5, the first
        /// layer-5 item is returned.
        /// </summary>
        public CObjectWP GetTopByCoordinates(int offsetx, int offsety, int x, int y)
        {
            CObjectWP temp=null;
            int maxlayer=0;
            for(int i=0; i<list.Count; i++)
            {
                CObjectWP item=(CObjectWP)list[i];
                if(item.InSelection(offsetx, offsety, x,y))
                {
                    if(item.Layer>maxlayer)
                    {
                        maxlayer=item.Layer;
                        temp=item;
                    }
                }
            }
            return temp;
        }
        
        /// <summary>
        /// Collects every item whose InSelection accepts the rectangle spanned by two corners,
        /// keeping this list's order. An empty collection, never null, means nothing matched.
        /// </summary>
        public ObjectWPItemCollection GetSelectedByCoordinates(int offsetx, int offsety, int x1, int y1, int x2, int y2)
        {
            ObjectWPItemCollection temp=new ObjectWPItemCollection();
            for(int i=0; i<list.Count; i++)
            {
                CObjectWP item=(CObjectWP)list[i];
                if(item.InSelection(offsetx,offsety,x1,y1,x2,y2))
                {
                    temp.Add(item);
                }
            }
            return temp;
        }

        /// <summary>
        /// Same match as Contains(Guid), but returns the first matching item, or null for
        /// Guid.Empty or when nothing matches.
        /// </summary>
        public CObjectWP GetById(Guid Id)
        {
            if(Id.CompareTo(Guid.Empty)==0) { return null;}
            for(int i=0; i<list.Count; i++)
            {
                CObjectWP item=(CObjectWP)list[i];
                if(item.WorkPlaceId.CompareTo(Id)==0) {return item;}
            }
            return null;
        }

        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Null gives -1 instead of searching.
        /// </summary>
        public int IndexOf(CObjectWP value)
        {
            if(value == null) {return -1;}
            return list.IndexOf(value);
        }

        #endregion
        
        #region public properties

        /// <summary>
        /// The getter casts back to CObjectWP; an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from ArrayList.
        /// </summary>
        public CObjectWP this[int index]
        {
            get
            {
                return (CObjectWP)list[index];
            }
            set
            {
                if(value == null)  {throw new ArgumentNullException();}
                list[index]=value;
            }
        }
        
        #endregion
        
        #region public static methods

        /// <summary>
        /// Writes one element called name with a Quantity attribute and one Object child per item,
        /// whose text is CObjectWP.GetIdCode of that item. A null coll is written as Quantity 0
        /// with no children, which XmlTextWriter emits as a self-closing element. ReadFromXml
        /// expects exactly this layout.
        /// </summary>
        public static void WriteToXml(XmlTextWriter writer, ObjectWPItemCollection coll, string name)
        {
            writer.WriteStartElement(name);
            int count=0;
            if(coll!=null) {count=coll.Count;}
            writer.WriteAttributeString("Quantity", count.ToString());
            for(int i=0; i<count; i++)
            {
                CObjectWP o=coll[i];
                writer.WriteElementString("Object", CObjectWP.GetIdCode(o));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads back the WriteToXml layout. Read moves onto the collection element and
        /// MoveToNextAttribute onto its first attribute, which must be Quantity; int.Parse throws
        /// FormatException on a non-numeric value. CObjectWP.ReadObjectCodeFromXml is called once
        /// per counted entry, and each result goes through Add, so a null result throws
        /// ArgumentNullException.
        /// </summary>
        public static ObjectWPItemCollection ReadFromXml(XmlTextReader reader, double version)
        {
            ObjectWPItemCollection newcoll=new ObjectWPItemCollection();
            reader.Read();
            reader.MoveToNextAttribute();
            int count=int.Parse(reader.Value);
            if(count>0)
            {
                for(int i=0; i<count; i++)
                {
                    CObjectWP o=CObjectWP.ReadObjectCodeFromXml(reader, version);
                    newcoll.Add(o);
                }
                // Done only when entries were read, because a zero count was written as a
                // self-closing element with no separate end tag to step over.
                reader.Read();
            }
            return newcoll;
        }

        #endregion

        #region public properties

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
        /// Untyped indexer seen through IList; the setter reports a wrong type with
        /// ArgumentException and otherwise forwards to the typed setter.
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
                if(!(value is CObjectWP)) {throw new ArgumentException();}
                this[index]=(CObjectWP)value;
            }
        }

        void IList.Insert(int index, Object value)
        {
            if(value == null) {throw new ArgumentNullException();}
            if(!(value is CObjectWP)) {throw new ArgumentException();}
            Insert(index, (CObjectWP)value);
        }

        void IList.Remove(Object value)
        {
            if(value == null) {throw new ArgumentNullException();}
            if(!(value is CObjectWP)) {throw new ArgumentException();}
            Remove((CObjectWP)value);
        }

        /// <summary>
        /// Unlike a null, a value of another type throws ArgumentException rather than returning
        /// false.
        /// </summary>
        bool IList.Contains(Object value)
        {
            if(value == null) {return false;}
            if(!(value is CObjectWP)) {throw new ArgumentException();}
            return Contains((CObjectWP)value);
        }

        int IList.IndexOf(Object value)
        {
            if(value == null) {return -1;}
            if(!(value is CObjectWP)) {throw new ArgumentException();}
            return IndexOf((CObjectWP)value);
        }

        /// <summary>
        /// A null fails the type test, so here it is reported as ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        int IList.Add(Object value)
        {
            if(!(value is CObjectWP)) {throw new ArgumentException();}
            return Add((CObjectWP)value);
        }

        #endregion

        #region ICollection Members


        public bool IsFixedSize
        {
            get {return false;}
        }

        #endregion
    }

    #endregion }
}
