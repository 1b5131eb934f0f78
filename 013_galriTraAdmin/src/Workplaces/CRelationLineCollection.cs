/*
 * Holds CRelationLine items in order behind the non-generic IList interface. Every add or replace
 * path refuses nulls, and the explicit IList members also refuse non-CRelationLine values before
 * forwarding to the typed members. Its lookups find lines attached to a given object, either by
 * the object itself or by its integer Id, optionally narrowed to one ERelationType. It can also
 * find the line under a screen point. The index lookups take a start position, so a caller can
 * walk every matching line by restarting one past the last hit.
 */
#region using

using System;
using System.Collections;

#endregion

namespace galriTra.Admin.Workplaces
{
    #region public class RelationLineItemCollection : IList

    [Serializable]
    public class RelationLineItemCollection : IList
    {
        #region private fields

        /// <summary>
        /// Backing store; only non-null CRelationLine entries reach it.
        /// </summary>
        private ArrayList list;

        #endregion

        #region public constructors

        public RelationLineItemCollection()
        {
            // Presizes room for 100 entries; Count still starts at zero.
            list = new ArrayList(100);
        }
            
        #endregion


        #region public methods
        /// <summary>
        /// Returns the index the line landed at, which equals the Count before the call.
        /// </summary>
        public int Add(CRelationLine value)
        {
            if(value == null) {throw new ArgumentNullException();}
            return list.Add(value);
        }

        public void Insert(int index, CRelationLine value)
        {
            if(value == null) {throw new ArgumentNullException();}
            list.Insert(index, value);
        }

        /// <summary>
        /// A line that is not present leaves the list unchanged and raises no error.
        /// </summary>
        public  void Remove(CRelationLine value)
        {
            if(value == null) {throw new ArgumentNullException();}
            list.Remove(value);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public  bool Contains(CRelationLine value)
        {
            if(value == null) {return false;}
            return list.Contains(value);
        }

        public int GetIndexByObject(CObjectWP o, int startindex)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CRelationLine line=(CRelationLine)list[i];
                if(line.Object2==o || line.Object1==o) {return i;}
            }
            return -1;
        }

        /// <summary>
        /// Same scan, but matches on the Id of either end object, so different objects that share
        /// an Id are treated alike.
        /// </summary>
        public int GetIndexByObjectId(int id, int startindex)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CRelationLine line=(CRelationLine)list[i];
                if(line.Object1.Id==id || line.Object2.Id==id) {return i;}
            }
            return -1;
        }
                                                      
        /// <summary>
        /// Adds a filter on Type: a line that touches o but has another type is skipped, and the
        /// scan continues.
        /// </summary>
        public int GetIndexByObject(CObjectWP o, int startindex, ERelationType type)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CRelationLine line=(CRelationLine)list[i];
                if(line.Object2==o || line.Object1==o)
                {
                    if(line.Type==type) {return i;}
                }
            }
            return -1;
        }

        /// <summary>
        /// Id-based variant with the same Type filter.
        /// </summary>
        public int GetIndexByObjectId(int id, int startindex, ERelationType type)
        {
            for(int i=startindex; i<list.Count; i++)
            {
                CRelationLine line=(CRelationLine)list[i];
                if(line.Object1.Id==id || line.Object2.Id==id) 
                {
                    if(line.Type==type) {return i;}
                }
            }
            return -1;
        }

        /// <summary>
        /// Makes two full passes. Any line whose InSelectionPoint hits wins over every line hit
        /// only by InSelectionInterval, even one earlier in the list. A result of zero or more
        /// counts as a hit, and within a pass the first line in list order is returned. Null means
        /// neither pass hit.
        /// </summary>
        public CRelationLine GetByCoordinates(int offsetx, int offsety, int x, int y)
        {
            for(int i=0; i<list.Count; i++)
            {
                CRelationLine rel=(CRelationLine)list[i];
                if(rel.InSelectionPoint(offsetx,offsety,x,y)>=0)
                {
                    return rel;
                }
            }
            for(int i=0; i<list.Count; i++)
            {
                CRelationLine rel=(CRelationLine)list[i];
                if(rel.InSelectionInterval(offsetx,offsety,x,y)>=0)
                {
                    return rel;
                }
            }
            return null;
        }

        public void Clear()
        {
            list.Clear();
        }

        public int IndexOf(CRelationLine value)
        {
            if(value == null) {return -1;}
            return list.IndexOf(value);
        }

        #endregion
        
        #region public properties

        /// <summary>
        /// The getter casts back to CRelationLine; an out-of-range index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public CRelationLine this[int index]
        {
            get
            {
                return (CRelationLine)list[index];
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
                if(!(value is CRelationLine)) {throw new ArgumentException();}
                this[index]=(CRelationLine)value;
            }
        }

        void IList.Insert(int index, Object value)
        {
            if(value == null) {throw new ArgumentNullException();}
            if(!(value is CRelationLine)) {throw new ArgumentException();}
            Insert(index, (CRelationLine)value);
        }

        void IList.Remove(Object value)
        {
            if(value == null) {throw new ArgumentNullException();}
            if(!(value is CRelationLine)) {throw new ArgumentException();}
            Remove((CRelationLine)value);
        }

        /// <summary>
        /// A non-null value of another type throws ArgumentException instead of returning false.
        /// </summary>
        bool IList.Contains(Object value)
        {
            if(value == null) {return false;}
            if(!(value is CRelationLine)) {throw new ArgumentException();}
            return Contains((CRelationLine)value);
        }

        int IList.IndexOf(Object value)
        {
            if(value == null) {return -1;}
            if(!(value is CRelationLine)) {throw new ArgumentException();}
            return IndexOf((CRelationLine)value);
        }

        /// <summary>
        /// A null fails the type test, so it is reported as ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        int IList.Add(Object value)
        {
            if(!(value is CRelationLine)) {throw new ArgumentException();}
            return Add((CRelationLine)value);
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
