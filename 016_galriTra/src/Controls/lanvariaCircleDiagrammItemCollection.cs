/*
 * Holds data points that each pair a CGuidString caption with a float value, an optional display
 * string, a color and a float Tag, and stores them in an ArrayList-backed list that accepts only
 * these items. The typed methods reject null on writes and answer false or -1 for null lookups.
 * The explicit IList members check the runtime type first and then forward to the typed ones, so
 * both paths keep nulls and objects of other types out of the list. MaxValue, MinValue and
 * SumValue walk the stored items in order to give the range and total of their values.
 */
using System.Collections;
using System.Drawing;
using lanvaria.Objects;

namespace galriTra.Controls
{
    /// <summary>
    /// A plain holder: no member checks its input, so Value may be negative or NaN and Caption may
    /// be set to null through its setter.
    /// </summary>
    public class lanvariaCircleDiagrammItem
    {
        private CGuidString m_Caption = null;
        private float m_Value = 0.0f;
        private Color m_ColorItem = Color.Empty;
        /// <summary>
        /// No constructor sets Tag, so it stays 0 until it is assigned through its property.
        /// </summary>
        private float m_Tag = 0.0f;
        /// <summary>
        /// Stays empty unless one of the constructors taking valstr or the setter fills it.
        /// </summary>
        private string m_ValueStr = "";

        public CGuidString Caption
        {
            get
            { return m_Caption; }
            set
            { m_Caption = value; }
        }
        public float Value
        {
            get
            { return m_Value; }
            set
            { m_Value = value; }
        }
        public string ValueStr
        {
            get { return m_ValueStr;}
            set { m_ValueStr = value;}
        }
        public Color ColorItem
        {
            get
            { return m_ColorItem; }
            set
            { m_ColorItem = value; }
        }
        public float Tag
        {
            get
            { return m_Tag; }
            set
            { m_Tag = value; }
        }

        /// <summary>
        /// Every other constructor chains here, directly or through the two-argument CGuidString
        /// overload, so the color is Color.Empty whenever none is passed.
        /// </summary>
        public lanvariaCircleDiagrammItem(CGuidString caption, float val, Color coloritem)
        {
            m_Caption = caption;
            m_Value = val;
            m_ColorItem = coloritem;
        }
        public lanvariaCircleDiagrammItem(CGuidString caption, float val, string valstr)
            : this(caption, val, Color.Empty)
        {
            m_ValueStr = valstr;
        }
        public lanvariaCircleDiagrammItem(CGuidString caption, float val)
            : this(caption, val, Color.Empty)
        {
        }
        /// <summary>
        /// A plain string caption is wrapped in a CGuidString built from Guid.Empty and that text.
        /// </summary>
        public lanvariaCircleDiagrammItem(string caption, float val)
            : this(new CGuidString(System.Guid.Empty, caption), val)
        {
        }
        public lanvariaCircleDiagrammItem(string caption, float val, string valstr)
            : this(new CGuidString(System.Guid.Empty, caption), val)
        {
            m_ValueStr = valstr;
        }
    }

    public class lanvariaCircleDiagrammItemCollection : IList
    {
       /// <summary>
       /// Every element is a lanvariaCircleDiagrammItem, which is why the readers below cast
       /// without checking.
       /// </summary>
       private ArrayList list;
        
       public lanvariaCircleDiagrammItemCollection()
        {
      // 100 is only the starting capacity, and Count still begins at 0.
      list = new ArrayList(100);
        }

        /// <summary>
        /// Returns the zero-based index the item was stored at, which equals the Count before the
        /// call.
        /// </summary>
        public int Add(lanvariaCircleDiagrammItem value)
        {
            if(value == null)throw new System.ArgumentNullException();
            return list.Add(value);
        }
        public void Insert(int index, lanvariaCircleDiagrammItem value)
        {
            if (value == null)throw new System.ArgumentNullException();
            list.Insert( index, value );
        }
        public void Remove(lanvariaCircleDiagrammItem value)
        {
            if(value==null)throw new System.ArgumentNullException();
            // An item that is not in the list is ignored. ArrayList.Remove matches with Equals,
            // which this class does not override, so only the first reference-equal entry is
            // dropped.
            list.Remove( value );
        }
        public void RemoveAt(int index)
        {
       list.RemoveAt( index );
        }
        public bool Contains(lanvariaCircleDiagrammItem value)
        {
            // Null is answered with false rather than an exception, just as IndexOf answers -1.
            if (value == null)return false;
            return list.Contains( value ); 
        }
        public void Clear()
        {
            list.Clear();
        }
        public int IndexOf(lanvariaCircleDiagrammItem value)
        {
            if (value == null) return -1;
           return list.IndexOf( value );
          }

        public float MaxValue()
        {
            // Starts at 0, so an empty list gives 0, and so does a list of only negative values:
            // for {-3, -1} the test Max < Value never holds.
            float Max = 0.0f;
            for (int i = 0; i < list.Count; i++ )
            {
                lanvariaCircleDiagrammItem TempItem = (lanvariaCircleDiagrammItem)list[i];
                if (Max < TempItem.Value) Max = TempItem.Value;
            }
            return Max;
        }
        public float MinValue()
        {
            // Starts at float.MaxValue, so an empty list returns float.MaxValue; for {5, 2} it
            // drops to 5 on the first item and then to 2.
            float Min = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                lanvariaCircleDiagrammItem TempItem = (lanvariaCircleDiagrammItem)list[i];
                if (Min > TempItem.Value) Min = TempItem.Value;
            }
            return Min;
        }

        //Возвращает сумму всех данных
        public float SumValue()
        {
            // Adds in list order in single precision; {2.5, 4} gives 6.5 and an empty list gives
            // 0.
            float Sum = 0.0f;
            for (int i = 0; i < list.Count; i++)
            {
                lanvariaCircleDiagrammItem TempItem = (lanvariaCircleDiagrammItem)list[i];
                Sum += TempItem.Value;
            }
            return Sum;
        }

        public lanvariaCircleDiagrammItem this[int index]  
        {
            get
            { return (lanvariaCircleDiagrammItem)list[index]; }
            set
            {
                // Keeps the same no-null rule that Add and Insert enforce.
                if (value == null) throw new System.ArgumentNullException();
                list[index] = value; 
            }
        }
        public bool IsSynchronized
           { get { return list.IsSynchronized; } }
        public int Count
           { get { return list.Count; } }
        public void CopyTo(System.Array array, int index)
           { list.CopyTo(array, index); }
           public object SyncRoot
           { get { return list.SyncRoot; } }
        /// <summary>
        /// The enumerator yields items as object, so foreach loops must name the item type to get
        /// the cast.
        /// </summary>
        public IEnumerator GetEnumerator()
           { return list.GetEnumerator(); }
        // -----  IList  -----
        public bool IsReadOnly
           { get { return false; } }


        /// <summary>
        /// Object-typed access for IList callers; the setter checks for null and for the type, then
        /// goes through the typed indexer.
        /// </summary>
        object System.Collections.IList.this[int index]
        {
            get { return this[index]; }
            set
         { 
          if(value==null)
            throw new System.ArgumentNullException();
          if(!(value is lanvariaCircleDiagrammItem))
            throw new System.ArgumentException();
          this[index]=(lanvariaCircleDiagrammItem)value; 
               }
        }
        void System.Collections.IList.Insert(int index, object value)
        {
            if(value==null)
                throw new System.ArgumentNullException();
            if(!(value is lanvariaCircleDiagrammItem))
                throw new System.ArgumentException();
            Insert(index,(lanvariaCircleDiagrammItem)value );
        }
        void System.Collections.IList.Remove(object value)
        {
            if(value==null)
                throw new System.ArgumentNullException();
            if(!(value is lanvariaCircleDiagrammItem))
                throw new System.ArgumentException();
            Remove( (lanvariaCircleDiagrammItem)value );
        }
        bool System.Collections.IList.Contains(object value)
        {
            if(value==null)
                return  false;
            // Unlike the typed overload, a non-null object of another type throws
            // ArgumentException instead of returning false.
            if(!(value is lanvariaCircleDiagrammItem))
                throw new System.ArgumentException();
            return Contains( (lanvariaCircleDiagrammItem)value ); 
        }
        int System.Collections.IList.IndexOf(object value)
        {
            if(value==null)                return -1;
            if(!(value is lanvariaCircleDiagrammItem))
                throw new System.ArgumentException();
            return IndexOf((lanvariaCircleDiagrammItem)value);
        }
        int System.Collections.IList.Add(object value)
        {
            // There is no separate null test: null fails the is check, so this path throws
            // ArgumentException where the typed Add throws ArgumentNullException.
            if(!(value is lanvariaCircleDiagrammItem))
                throw new System.ArgumentException();
            return Add((lanvariaCircleDiagrammItem)value);
        }
        public bool IsFixedSize
        {
            get { return false; }
        }
    }
}
