/*
 * Draws a scrollable list of phone book entries. Each row shows an icon chosen from the entry's
 * type or state, a number, a caption, a group name and a favorite star. PhoneBookItem holds one
 * entry and raises change events. PhoneBookItemCollection stores the entries, tracks the longest
 * number and keeps a reordered view in which entries matching the filter come first. Every item or
 * list change flows through the collection's OnChange into Redraw, which sets up the scrollbar and
 * repaints. OnPaint lays out and highlights text runs for each visible row, and the mouse handlers
 * map pointer positions back to rows.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
    /// <summary>
    /// Rows have a fixed height: row i starts at y = i * CellHeight - m_Top. Scrolling changes only
    /// m_Top, and every hit test below reverses the same formula.
    /// </summary>
    public class lanvariaPhoneBook : UserControl
    {        
        /// <summary>
        /// Shared signature of OnChangeItem, OnFavoriteChange and OnContextMenuPopup. The argument
        /// is null when the right button is pressed outside any row.
        /// </summary>
        public delegate void ChangeItemHandler(PhoneBookItem item);

        /// <summary>
        /// Each text property keeps two copies: the value as given, which the getter returns, and a
        /// lowercase copy with all spaces removed, which Filter searches. Setters update state and
        /// raise events only when the new value differs, so assigning the current value again has
        /// no side effects.
        /// </summary>
        public class PhoneBookItem
        {
            public delegate void ChangeHandler(PhoneBookItem item);

            private Guid m_ID = Guid.Empty;
            private string m_caption = "";
            private string m_Caption = "";
            private string m_groupname = "";
            private string m_GroupName = "";
            private string m_number = "";
            private string m_Number = "";
            private EUserState m_State;
            private bool m_Favorite;
            /// <summary>
            /// The value -1 matches none of the icon cases 0, 2, 3 or 4 in OnPaint, so a new item
            /// shows the icon for its State.
            /// </summary>
            private int m_NumberType = -1;


            /// <summary>
            /// Raised after any displayed property changes. The collection uses it to rebuild its
            /// filter view and to request a redraw.
            /// </summary>
            public event ChangeHandler OnChange;
            /// <summary>
            /// Raised only by Number, just before OnChange. The collection's number handler
            /// therefore updates its longest-number length before the OnChange chain asks for a
            /// redraw.
            /// </summary>
            public event ChangeHandler OnNumberChange;

            public PhoneBookItem()
            {
            }

            /// <summary>
            /// No handler can be attached yet, so these setters raise no events, but each one still
            /// fills the normalized search copies.
            /// </summary>
            public PhoneBookItem(Guid id, string caption, string groupname, string number, EUserState state, int numbertype, bool favorite)
            {
                NumberType = numbertype;
                ID = id;
                Caption = caption;
                GroupName = groupname;
                Number = number;
                State = state;
                Favorite = favorite;
            }

            /// <summary>
            /// Changing ID raises no event, so the display is not refreshed by it.
            /// </summary>
            public Guid ID
            {
                get => m_ID;
                set
                {
                    if (m_ID != value)
                    {
                        m_ID = value;
                    }
                }
            }
            public string Caption
            {
                get => m_Caption;
                set
                {
                    if (m_Caption != value)
                    {
                        m_Caption = value;
                        // The search copy: "Anna Maria" becomes "annamaria". This matches the
                        // normalization used in Filter and in the collection's filter.
                        m_caption = value.ToLower().Replace(" ", "");
                        if (OnChange != null)
                        {
                            OnChange(this);
                        }
                    }
                }
            }
            public string GroupName
            {
                get => m_GroupName;
                set
                {
                    if (m_GroupName != value)
                    {
                        m_GroupName = value;
                        m_groupname = value.ToLower().Replace(" ", "");
                        if (OnChange != null)
                        {
                            OnChange(this);
                        }
                    }
                }
            }
            public string Number
            {
                get => m_Number;
                set
                {
                    if (m_Number != value)
                    {
                        m_Number = value;
                        // Numbers are normalized the same way. A filter of "12 34" becomes "1234"
                        // and so finds the number "1234 5", whose search copy is "12345".
                        m_number = value.ToLower().Replace(" ", "");

                        // OnNumberChange runs first, so the collection's stored maximum is already
                        // current when OnChange triggers the repaint request.
                        if (OnNumberChange != null)
                        {
                            OnNumberChange(this);
                        }

                        if (OnChange != null)
                        {
                            OnChange(this);
                        }
                    }
                }
            }
            public EUserState State
            {
                get => m_State;
                set
                {
                    if (m_State != value)
                    {
                        m_State = value;
                        if (OnChange != null)
                        {
                            OnChange(this);
                        }
                    }
                }
            }
            public bool Favorite
            {
                get => m_Favorite;
                set
                {
                    if (m_Favorite != value)
                    {
                        m_Favorite = value;
                        if (OnChange != null)
                        {
                            OnChange(this);
                        }
                    }
                }
            }
            public int NumberType
            {
                get => m_NumberType;
                set
                {
                    if (m_NumberType != value)
                    {
                        m_NumberType = value;
                        if (OnChange != null)
                        {
                            OnChange(this);
                        }
                    }
                }
            }
            /// <summary>
            /// Normalizes the query the same way the setters normalize the fields, then looks for
            /// it as a substring of the caption, group or number. A query that is empty or only
            /// spaces matches every item. For example, "jo sm" becomes "josm" and matches the
            /// caption "Jo Smith". The control's InFilter relies on this to choose between normal
            /// and faded drawing.
            /// </summary>
            public bool Filter(string text)
            {
                var localText = text.ToLower().Replace(" ", "");
                return localText == "" || localText == null || m_caption.IndexOf(localText) != -1
                           || m_groupname.IndexOf(localText) != -1 || m_number.IndexOf(localText) != -1;
            }
        }

        /// <summary>
        /// A typed list over an ArrayList. It attaches its two handlers to every item it holds and
        /// detaches them on removal, so edits to an item reach the collection. It keeps
        /// m_MaxNumLength up to date step by step and, while a filter is set, keeps a reordered
        /// copy in FilterList. ItemChange rebuilds that copy and raises OnChange after every
        /// structural change.
        /// </summary>
        public class PhoneBookItemCollection : IList
        {
            public delegate void ChangeHandler();

            #region Private fields

            /// <summary>
            /// Stores items in insertion order. The sort methods replace this reference with a
            /// newly built sorted list.
            /// </summary>
            private ArrayList List;
            /// <summary>
            /// The same two delegate instances are attached to every item and removed again, so
            /// each -= takes away exactly what += added.
            /// </summary>
            private readonly PhoneBookItem.ChangeHandler m_changeHandler;
            private readonly PhoneBookItem.ChangeHandler m_numberchangeHandler;
            /// <summary>
            /// Null while no filter is set. Otherwise it is a shallow copy of List, taken when it
            /// was last rebuilt, with matching items moved to the front. No item is ever dropped,
            /// so it has as many entries as List had at that time.
            /// </summary>
            private ArrayList FilterList;

            public event ChangeHandler OnChange;
            /// <summary>
            /// Length in characters of the longest Number held, or zero for an empty collection.
            /// OnPaint uses it to place the caption column.
            /// </summary>
            private int m_MaxNumLength = 0;
            /// <summary>
            /// m_Filter keeps the filter text as it was set. m_filter is its lowercase, space-free
            /// form, used for matching and for deciding whether the view must be rebuilt.
            /// </summary>
            private string m_filter = "";
            private string m_Filter = "";
            #endregion

            #region Constructors
            public PhoneBookItemCollection()
            {
                m_changeHandler = ValueChange;
                m_numberchangeHandler = ValueNumberChange;
                List = new ArrayList();
                
            }
            #endregion

            #region System.Collections.ExtendedArrayList methods.
            /// <summary>
            /// Appends the item, raises the stored maximum if needed, subscribes to the item's
            /// events and then calls ItemChange so the filter view and listeners see the new item.
            /// Adding the same item twice stores it twice and attaches each handler twice, so one
            /// change to that item runs ValueChange twice.
            /// </summary>
            public int Add(PhoneBookItem value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                int ret = List.Add(value);
                // Adding can only lengthen the longest number, so a single comparison keeps the
                // maximum exact.
                if (m_MaxNumLength < value.Number.Length)
                {
                    m_MaxNumLength = value.Number.Length;
                }
                value.OnChange += m_changeHandler;
                value.OnNumberChange += m_numberchangeHandler;

                ItemChange();
                return ret;
            }
            /// <summary>
            /// Same bookkeeping as Add. An index outside 0..Count makes ArrayList.Insert throw
            /// before any subscription happens.
            /// </summary>
            public void Insert(Int32 index, PhoneBookItem value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                List.Insert(index, value);
                if (m_MaxNumLength < value.Number.Length)
                {
                    m_MaxNumLength = value.Number.Length;
                }
                value.OnChange += m_changeHandler;
                value.OnNumberChange += m_numberchangeHandler;
                ItemChange();
            }
            public void Remove(PhoneBookItem value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // ArrayList.Remove takes out only the first occurrence and ignores an item that is
                // not in the list. Either way, the handlers are detached and ItemChange still
                // fires.
                List.Remove(value);
                // Only removing an item whose number length equals the maximum can lower it, so
                // only then are the remaining items rescanned. Example: with lengths 3, 7 and 5,
                // removing the 7 triggers a rescan that gives 5, while removing the 3 leaves 7
                // untouched.
                if (m_MaxNumLength == value.Number.Length)
                {
                    m_MaxNumLength = 0;
                    PhoneBookItem l = null;
                    for (int i = 0; i < List.Count; i++)
                    {
                        l = List[i] as PhoneBookItem;
                        if (m_MaxNumLength < l.Number.Length)
                        {
                            m_MaxNumLength = l.Number.Length;
                        }
                    }
                }
                value.OnChange -= m_changeHandler;
                value.OnNumberChange -= m_numberchangeHandler;
                ItemChange();
            }
            public void RemoveAt(Int32 index)
            {
                // An index at or past Count is ignored, with no exception and no notification. A
                // negative index reaches the indexer, where ArrayList throws.
                if (index < List.Count)
                {
                    // The handlers are detached before the item leaves the list, and the maximum
                    // is rescanned only if the removed number was the longest.
                    var v = (this[index]);
                    v.OnChange -= m_changeHandler;
                    v.OnNumberChange -= m_numberchangeHandler;
                    List.RemoveAt(index);

                    if (m_MaxNumLength == v.Number.Length)
                    {
                        m_MaxNumLength = 0;
                        PhoneBookItem l = null;
                        for (int i = 0; i < List.Count; i++)
                        {
                            l = List[i] as PhoneBookItem;
                            if (m_MaxNumLength < l.Number.Length)
                            {
                                m_MaxNumLength = l.Number.Length;
                            }
                        }
                    }
                    ItemChange();
                }
            }
            public Boolean Contains(PhoneBookItem value)
            {
                if (value == null)
                {
                    // A null argument gives false instead of an exception.
                    return (false);
                }
                return (List.Contains(value));
            }
            public void Clear()
            {
                // An empty collection is left alone and raises no OnChange. Otherwise every item
                // is unsubscribed before the list is emptied, and listeners are notified once.
                if (List.Count > 0)
                {
                    for (int i = 0; i < List.Count; i++)
                    {
                        this[i].OnChange -= m_changeHandler;
                        this[i].OnNumberChange -= m_numberchangeHandler;
                    }
                    List.Clear();
                    m_MaxNumLength = 0;

                    ItemChange();
                }
            }
            #endregion

            /// <summary>
            /// Index of PhoneBookItem in List
            /// </summary>
            /// <param name="value">PhoneBookItem</param>
            /// <returns>Index in list</returns>
            public int IndexOf(PhoneBookItem value)
            {
                if (value == null)
                {
                    return -1;
                }
                return List.IndexOf(value);
            }
            /// <summary>
            /// Item on index
            /// </summary>
            public PhoneBookItem this[int index]
            {
                // Indexes List, not the filter view. Use FilterItem for the order the control
                // actually displays.
                get => (List[index] as PhoneBookItem);

                // Replaces the item at index. The old item is unsubscribed, and the maximum is
                // rescanned when the old item held it and the new number is shorter. The new
                // item's length can then raise the maximum, and the new item is subscribed before
                // ItemChange fires.
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException();
                    }
                    var v = this[index];
                    v.OnChange -= m_changeHandler;
                    v.OnNumberChange -= m_numberchangeHandler;
                    if (m_MaxNumLength == v.Number.Length && value.Number.Length < v.Number.Length)
                    {
                        m_MaxNumLength = 0;
                        PhoneBookItem l = null;
                        for (int i = 0; i < List.Count; i++)
                        {
                            l = List[i] as PhoneBookItem;
                            if (m_MaxNumLength < l.Number.Length)
                            {
                                m_MaxNumLength = l.Number.Length;
                            }
                        }
                    }
                    List[index] = value;
                    if (m_MaxNumLength < value.Number.Length)
                    {
                        m_MaxNumLength = value.Number.Length;
                    }
                    value.OnChange += m_changeHandler;
                    value.OnNumberChange += m_numberchangeHandler;
                    ItemChange();
                }
            }

            public bool IsSynchronized => (List.IsSynchronized);

            /// <summary>
            /// Return the list size
            /// </summary>
            public int Count => (List.Count);

            public void CopyTo(Array array, int index)
            {
                List.CopyTo(array, index);
            }
            /// <summary>
            /// Syncronize item of list
            /// </summary>
            public object SyncRoot => (List.SyncRoot);

            public IEnumerator GetEnumerator()
            {
                return List.GetEnumerator();
            }
            #region IList Members
            /// <summary>
            /// Return the readonly parameter 
            /// </summary>
            public bool IsReadOnly => (false);

            /// <summary>
            /// Object object on given index 
            /// </summary>
            object IList.this[int index]
            {
                // Both accessors forward to the typed indexer, so setting through IList keeps the
                // same subscription and maximum-length bookkeeping.
                get => (this[index]);

                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException();
                    }
                    if (!(value is PhoneBookItem))
                    {
                        throw new ArgumentException();
                    }

                    this[index] = (PhoneBookItem)value;
                }
            }
            /// <summary>
            /// Object insert into position
            /// </summary>
            void IList.Insert(int index, object value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (!(value is PhoneBookItem))
                {
                    throw new ArgumentException();
                }
                Insert(index, (PhoneBookItem)value);
            }

            /// <summary>
            /// Object removeing from List
            /// </summary>
            void IList.Remove(object value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (!(value is PhoneBookItem))
                {
                    throw new ArgumentException();
                }
                Remove((PhoneBookItem)value);
            }

            /// <summary>
            /// Determinate object exists in lise
            /// </summary>
            bool IList.Contains(object value)
            {
                // Returns false for null but throws for an object that is not a PhoneBookItem.
                if (value == null)
                {
                    return (false);
                }
                if (!(value is PhoneBookItem))
                {
                    throw new ArgumentException();
                }

                return (this.Contains((PhoneBookItem)value));
            }

            /// <summary>
            /// Return index of given object
            /// </summary>
            int IList.IndexOf(object value)
            {
                if (value == null)
                {
                    return -1;
                }
                if (!(value is PhoneBookItem))
                {
                    throw new ArgumentException();
                }

                return (this.IndexOf((PhoneBookItem)value));
            }

            /// <summary>
            /// Add new object of new list
            /// </summary>
            int IList.Add(object value)
            {
                // A null value fails the type test, so this throws ArgumentException rather than
                // ArgumentNullException.
                if (!(value is PhoneBookItem))
                {
                    throw new ArgumentException();
                }
                return (Add((PhoneBookItem)value));
            }

            /// <summary>
            /// never return true;
            /// </summary>
            public bool IsFixedSize => (false);
            #endregion
            /// <summary>
            /// Filter for view item in list
            /// </summary>
            public string Filter
            {
                get => m_Filter;
                set
                {
                    m_Filter = value;
                    // The view is rebuilt only when the normalized text changes. Switching from
                    // "jo" to "J o" stores the new raw text but keeps the current view. The setter
                    // raises no OnChange itself; the control's Filter setter does the redraw.
                    if (m_filter != value.ToLower().Replace(" ", ""))
                    {
                        m_filter = value.ToLower().Replace(" ", "");
                        SortByFilter();
                    }
                }
            }

            /// <summary>
            /// Read by OnPaint and OnMouseMove to place the caption column after the numbers.
            /// </summary>
            public int MaxNumLenght => m_MaxNumLength;

            /// <summary>
            /// A binary insertion sort. Items are taken from the old list in order, and each is
            /// inserted into the growing new list at a position found by bisection between left =
            /// -1 and right = j, where j is the number of items already placed. While
            /// TextFunctions.Compare(placed, new) is true the search moves right, so the new item
            /// lands after the placed items for which it holds. For the first item the loop is
            /// skipped and it goes to index 0.
            /// </summary>
            public void SortByCaption()
            {
                ArrayList l = List;
                List = new ArrayList();
                for (int j = 0; j < l.Count; j++)
                {
                    var c = l[j] as PhoneBookItem;
                    int left = -1;
                    int right = j;
                    while ((right - left) > 1)
                    {
                        int mid = (right + left) / 2;
                        if ((TextFunctions.Compare((List[mid] as PhoneBookItem).Caption, c.Caption)))
                        {
                            left = mid;
                        }
                        else
                        {
                            right = mid;
                        }
                    }
                    List.Insert(right, c);
                }
                // Only OnChange is raised; FilterList is not rebuilt here. While a filter is set,
                // the control keeps showing the order from the last SortByFilter call until the
                // next item change or filter edit.
                if (OnChange != null)
                {
                    OnChange();
                }
            }
            /// <summary>
            /// Same insertion sort as SortByCaption, ordered by the Number strings through
            /// TextFunctions.Compare.
            /// </summary>
            public void SortByNumber()
            {
                ArrayList l = List;
                List = new ArrayList();
                for (int j = 0; j < l.Count; j++)
                {
                    var c = l[j] as PhoneBookItem;
                    int left = -1;
                    int right = j;
                    while ((right - left) > 1)
                    {
                        int mid = (right + left) / 2;
                        if (TextFunctions.Compare((List[mid] as PhoneBookItem).Number, c.Number))
                        {
                            left = mid;
                        }
                        else
                        {
                            right = mid;
                        }
                    }
                    List.Insert(right, c);
                }

                if (OnChange != null)
                {
                    OnChange();
                }
            }
            /// <summary>
            /// Maps a display row to an item: the filtered order while a filter is set, otherwise
            /// the List order. Both lists hold every item, so the same row range works in either
            /// case.
            /// </summary>
            public PhoneBookItem FilterItem(int index)
            {
                if (FilterList == null)
                {
                    return List[index] as PhoneBookItem;
                }
                return FilterList[index] as PhoneBookItem;
            }

            #region Filter
            /// <summary>
            /// No item is dropped. The clone is reordered into bands: caption matches first, then
            /// group matches, then number matches, then the rest in their original order. Each
            /// counter marks where its band ends. A caption match moves all three ends forward,
            /// because it is inserted in front of the lower bands.
            /// </summary>
            private void SortByFilter()
            {
                if (m_filter == "" || m_filter == null)
                {
                    FilterList = null;
                    return;
                }
                FilterList = List.Clone() as ArrayList;

                int stop_caption = 0;
                int stop_group = 0;
                int stop_number = 0;
                // Moving item i to an earlier slot shifts the items in between up by one, so index
                // i then holds an item already visited and the loop can simply advance. Example: A
                // (caption match), B (no match), C (group match), D (caption match) becomes A, D,
                // C, B.
                for (int i = 0; i < FilterList.Count; i++)
                {
                    PhoneBookItem item = FilterList[i] as PhoneBookItem;
                    // Uses the same lowercase, space-free substring test as PhoneBookItem.Filter.
                    // A caption match wins over group and number matches, so each item lands in
                    // only one band.
                    if (item.Caption.ToLower().Replace(" ", "").IndexOf(m_filter) != -1)
                    {
                        FilterList.RemoveAt(i);
                        FilterList.Insert(stop_caption, item);
                        stop_caption++;
                        stop_group++;
                        stop_number++;
                    }
                    else
                    {
                        if (item.GroupName.ToLower().Replace(" ", "").IndexOf(m_filter) != -1)
                        {
                            FilterList.RemoveAt(i);
                            FilterList.Insert(stop_group, item);
                            stop_group++;
                            stop_number++;
                        }
                        else
                        {
                            if (item.Number.ToLower().Replace(" ", "").IndexOf(m_filter) != -1)
                            {
                                FilterList.RemoveAt(i);
                                FilterList.Insert(stop_number, item);
                                stop_number++;
                            }
                        }
                    }
                }
            }
            #endregion

            /// <summary>
            /// Runs after every structural change. It rebuilds the filter view first, so listeners
            /// that react to OnChange read rows from an up-to-date FilterItem.
            /// </summary>
            private void ItemChange()
            {
                SortByFilter();
                if (OnChange != null)
                {
                    OnChange();
                }
            }
            /// <summary>
            /// Keeps the maximum current when an item's Number changes. A new length at or above
            /// the maximum simply becomes the maximum. A shorter one triggers a full rescan,
            /// because the changed item may have been the one holding it. Example: with a maximum
            /// of 8, an item going from 8 to 3 characters makes the rescan find the next longest.
            /// </summary>
            private void ValueNumberChange(PhoneBookItem item)
            {
                if (m_MaxNumLength <= item.Number.Length)
                {
                    m_MaxNumLength = item.Number.Length;
                }
                else
                {
                    m_MaxNumLength = 0;
                    PhoneBookItem l = null;
                    for (int i = 0; i < List.Count; i++)
                    {
                        l = List[i] as PhoneBookItem;
                        if (m_MaxNumLength < l.Number.Length)
                        {
                            m_MaxNumLength = l.Number.Length;
                        }
                    }
                }
            }

            /// <summary>
            /// Any property change can move an item between filter bands, so the view is rebuilt
            /// before listeners are told.
            /// </summary>
            private void ValueChange(PhoneBookItem item)
            {
                SortByFilter();
                if (OnChange != null)
                {
                    OnChange();
                }
            }
        }

		/// <summary>
		/// One run of text laid out during OnPaint: the string, its x position in pixels, and
		/// whether it is a filter match drawn in white on the selection brush.
		/// </summary>
		private class EasyDrawingText
        {
            public float Left;
            public string Text = "";
            public bool Selected;

            public EasyDrawingText(string text, float left, bool selected)
            {
                Text = text;
                Left = left;
                Selected = selected;
            }
        }

        /// <summary>
        /// Width and height of the star in pixels. It also enters the column arithmetic in OnPaint
        /// and the star hit tests in the mouse handlers.
        /// </summary>
        private const int starSize = 12;
        /// <summary>
        /// One measurer shared by all instances. OnPaint sets its font before each measuring or
        /// drawing pass, because it switches between sizes 11 and 9 within a single paint.
        /// </summary>
        private static CGraphic.StrMeasure mes = new CGraphic.StrMeasure();

        /// <summary>
        /// Backing delegates for OnChangeItem, OnFavoriteChange and OnContextMenuPopup, in that
        /// order. The mouse handlers invoke them directly.
        /// </summary>
        private ChangeItemHandler eb = null;
        private ChangeItemHandler ec = null;
        private ChangeItemHandler ed = null;

        /// <summary>
        /// Raised by a double-click on a row anywhere outside its star square.
        /// </summary>
        [Category("PhoneBook Events")]
        public event ChangeItemHandler OnChangeItem
        {
            // Lock-free add: builds the combined delegate from a snapshot and publishes it with
            // CompareExchange. If another thread replaced the field in between, the loop retries
            // with the newer value, so no subscription is lost.
            add
            {
                ChangeItemHandler chb;
                ChangeItemHandler oldChb = eb;
                do
                {
                    chb = oldChb;
                    ChangeItemHandler newChb = (ChangeItemHandler)System.Delegate.Combine(chb, value);
                    oldChb = System.Threading.Interlocked.CompareExchange(ref eb, newChb, chb);
                }
                while (oldChb != chb);
            }
            // Removal uses the same retry loop with Delegate.Remove. Removing a handler that is
            // not subscribed leaves the field unchanged.
            remove
            {
                ChangeItemHandler chb;
                ChangeItemHandler oldChb = eb;
                do
                {
                    chb = oldChb;
                    ChangeItemHandler newChb = (ChangeItemHandler)System.Delegate.Remove(chb, value);
                    oldChb = System.Threading.Interlocked.CompareExchange(ref eb, newChb, chb);
                }
                while (oldChb != chb);
            }
        }
        /// <summary>
        /// Raised after a left click on a row's star has flipped that item's Favorite.
        /// </summary>
        [Category("PhoneBook Events")]
        public event ChangeItemHandler OnFavoriteChange
        {
            // Same compare-and-retry accessors as OnChangeItem, operating on the ec field.
            add
            {
                ChangeItemHandler chb;
                ChangeItemHandler oldChb = ec;
                do
                {
                    chb = oldChb;
                    ChangeItemHandler newChb = (ChangeItemHandler)System.Delegate.Combine(chb, value);
                    oldChb = System.Threading.Interlocked.CompareExchange(ref ec, newChb, chb);
                }
                while (oldChb != chb);
            }
            remove
            {
                ChangeItemHandler chb;
                ChangeItemHandler oldChb = ec;
                do
                {
                    chb = oldChb;
                    ChangeItemHandler newChb = (ChangeItemHandler)System.Delegate.Remove(chb, value);
                    oldChb = System.Threading.Interlocked.CompareExchange(ref ec, newChb, chb);
                }
                while (oldChb != chb);
            }
        }
        /// <summary>
        /// Raised on every right button press with the item under the pointer, or null outside the
        /// rows, before ContextMenu is shown.
        /// </summary>
        [Category("PhoneBook Events")]
        public event ChangeItemHandler OnContextMenuPopup
        {
            // Same compare-and-retry accessors, operating on the ed field.
            add
            {
                ChangeItemHandler chb;
                ChangeItemHandler oldChb = ed;
                do
                {
                    chb = oldChb;
                    ChangeItemHandler newChb = (ChangeItemHandler)System.Delegate.Combine(chb, value);
                    oldChb = System.Threading.Interlocked.CompareExchange(ref ed, newChb, chb);
                }
                while (oldChb != chb);
            }
            remove
            {
                ChangeItemHandler chb;
                ChangeItemHandler oldChb = ed;
                do
                {
                    chb = oldChb;
                    ChangeItemHandler newChb = (ChangeItemHandler)System.Delegate.Remove(chb, value);
                    oldChb = System.Threading.Interlocked.CompareExchange(ref ed, newChb, chb);
                }
                while (oldChb != chb);
            }
        }

        #region Private fields

        private System.ComponentModel.Container components = null;
        private lanvariaScrollV_up vScroll;
        private ImageAttributes transparent;
        private Pen m_Pen;
        private SolidBrush m_Brush;
        private SolidBrush m_SelBrush;
        /// <summary>
        /// Vertical scroll offset in pixels: how much content lies above the top edge. It is kept
        /// equal to vScroll.Value.
        /// </summary>
        private int m_Top;
        /// <summary>
        /// Set while the context menu opens, so that OnMouseLeave ignores the leave caused by the
        /// menu once.
        /// </summary>
        private bool m_MenuPopup;

        /// <summary>
        /// The control's own raw and normalized filter pair. m_filter drives the match highlighting
        /// and InFilter.
        /// </summary>
        private string m_filter = "";
        private string m_Filter = "";

        private PhoneBookItemCollection m_Items = new PhoneBookItemCollection();

        private int m_CellHeight = 36;

        private Color m_PenColor = Color.FromArgb(200, 205, 210);
        private Color m_BrushColor = Color.FromArgb(245, 247, 250);
        private Color m_SelectColor = Color.FromArgb(160, 180, 190);

        /// <summary>
        /// The row under the pointer, or -1. OnPaint fills and outlines this row.
        /// </summary>
        private int m_Selected = -1;

        private object m_lockobj = new object();

        private Color m_cRed = Color.FromArgb(204, 51, 51);
        private Color m_cBlack = Color.FromArgb(51, 51, 51);
        private Color m_cGray = Color.FromArgb(112, 112, 112);

        private Color m_cRed_gray = Color.FromArgb(245, 214, 214);
        private Color m_cBlack_gray = Color.FromArgb(214, 214, 214);
        private Color m_cGray_gray = Color.FromArgb(226, 226, 226);

        /// <summary>
        /// Cleared and refilled on each paint. It maps a visible row index to its full caption
        /// whenever the drawn caption had to be shortened, so OnMouseMove can show the full text as
        /// a tooltip.
        /// </summary>
        private readonly Hashtable CutCaptionsByIndex = new Hashtable();

        /// <summary>
        /// picLeft is the icon's x position. The Margin fields are y offsets from the top of a row
        /// for the icon, number, caption, group name and star.
        /// </summary>
        private int picLeft = 7;
        private int picMargin = 5;
        private int numMargin = 5;
        private int capMargin = 5;
        private int grpMargin = 17;
        private int starMargin = 11;
        private readonly ToolTip tool = new ToolTip();
        /// <summary>
        /// The row whose caption the tooltip currently shows, or -1, so moving within the same row
        /// does not reset the tooltip.
        /// </summary>
        private int m_ToolIndex = -1;
        /// <summary>
        /// The last width and height seen by OnResize. The starting value of -1 makes the first
        /// resize always take the full-redraw branch.
        /// </summary>
        private int m_w = -1;
        private int m_h = -1;
        /// <summary>
        /// False between BeginUpdate and EndUpdate, during which OnPaint and Redraw return without
        /// doing anything.
        /// </summary>
        private bool m_update = true;
        #endregion

        public lanvariaPhoneBook()
        {
            InitializeComponent();

            m_Pen = new Pen(m_PenColor);
            m_Pen.DashStyle = DashStyle.Dot;
            m_Brush = new SolidBrush(m_BrushColor);
            m_SelBrush = new SolidBrush(m_SelectColor);

            // User painting with double buffering: all drawing happens in OnPaint, into an
            // off-screen buffer.
            SetStyle((ControlStyles.UserPaint
                      | (ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer)
                      | ControlStyles.AllPaintingInWmPaint
                      | ControlStyles.DoubleBuffer | ControlStyles.UserPaint), true);

            // Every change in the collection, structural or inside an item, reaches Redraw through
            // this handler.
            m_Items.OnChange += m_Items_OnChange;

            // The control subscribes itself, so a right click always runs this handler, which
            // updates the highlighted row and sets m_MenuPopup.
            OnContextMenuPopup += lanvariaPhoneBook_OnContextMenuPopup;
            transparent = new ImageAttributes();
            // An identity colour matrix except that alpha is scaled to 0.2, so bitmaps drawn with
            // these attributes appear at one fifth opacity. The colour key also makes white pixels
            // fully transparent. OnPaint uses it for the icons and stars of rows outside the
            // filter.
            var cmPicture = new ColorMatrix();
            cmPicture[0, 0] = 1.0f;
            cmPicture[1, 1] = 1.0f;
            cmPicture[2, 2] = 1.0f;
            cmPicture[3, 3] = 0.2f;
            cmPicture[4, 4] = 1.0f;

            transparent.SetColorMatrix(cmPicture, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            transparent.SetColorKey(Color.White, Color.White, ColorAdjustType.Bitmap);
        }

        /// <summary>
        /// Releases the pen, brushes and image attributes created in the constructor, then the
        /// designer container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Pen.Dispose();
                m_Brush.Dispose();
                m_SelBrush.Dispose();
                transparent.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the scrollbar hidden and anchored to the right edge. Redraw later sets its range
        /// and shows it once the rows no longer fit.
        /// </summary>
        private void InitializeComponent()
        {
            vScroll = new lanvariaScrollV_up();
            SuspendLayout();
            // 
            // vScroll
            // 
            vScroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            vScroll.ArrowColor = Color.Empty;
            vScroll.BackColor = Color.FromArgb(240, 241, 245);
            vScroll.BarColor = Color.Empty;
            vScroll.ColorGroup = EColorGroup.cgCommon;
            vScroll.EmptyColor = Color.Empty;
            vScroll.ForeColor = Color.FromArgb(151, 158, 166);
            vScroll.FramesPerSecond = 15;
            vScroll.Horizontal = false;
            vScroll.LargeChange = 10;
            vScroll.Location = new Point(236, 0);
            vScroll.Maximum = 100;
            vScroll.Minimum = 0;
            vScroll.Name = "vScroll";
            vScroll.PageHeight = 100;
            vScroll.PageTop = 0;
            vScroll.ScreenHeight = 10;
            vScroll.ScrollBarAutoSize = true;
            vScroll.Size = new Size(13, 288);
            vScroll.SmallChange = 1;
            vScroll.TabIndex = 0;
            vScroll.Value = 0;
            vScroll.Visible = false;
            vScroll.Scroll += vScroll_Scroll;
            // 
            // lanvariaPhoneBook
            // 
            BackColor = Color.White;
            Controls.Add(vScroll);
            Name = "lanvariaPhoneBook";
            Size = new Size(248, 288);
            ResumeLayout(false);
        }

        #region Properties

        #region Public properties
        public string Filter
        {
            get => m_Filter;
            set
            {
                m_Filter = value;
                // The collection rebuilds its reordered view here. The control then keeps its own
                // normalized copy for highlighting.
                m_Items.Filter = value;
                // Only a change of the normalized text scrolls back to the top and redraws. Redraw
                // also reconfigures the scrollbar for the new position.
                if (m_filter != value.ToLower().Replace(" ", ""))
                {
                    m_filter = value.ToLower().Replace(" ",
                                                       "");
                    m_Top = 0;

                    Redraw(true);
                }
            }
        }
        /// <summary>
        /// Changes made through this collection repaint the control through its OnChange event.
        /// </summary>
        public PhoneBookItemCollection Items => m_Items;
        /// <summary>
        /// The setter only invalidates. The scrollbar range and m_Top keep values computed with the
        /// old height until the next Redraw, for example after a resize or an item change.
        /// </summary>
        public int CellHeight
        {
            get => m_CellHeight;
            set
            {
                if (m_CellHeight != value)
                {
                    m_CellHeight = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// The colour setters update the pen and brushes from the constructor in place, so Dispose
        /// still releases the objects in use.
        /// </summary>
        public Color PenColor
        {
            get => m_PenColor;
            set
            {
                if (m_PenColor != value)
                {
                    m_PenColor = value;
                    m_Pen.Color = value;
                    Invalidate();
                }
            }
        }
        public Color BrushColor
        {
            get => m_BrushColor;
            set
            {
                if (m_BrushColor != value)
                {
                    m_BrushColor = value;
                    m_Brush.Color = value;
                    Invalidate();
                }
            }
        }
        public Color SelectColor
        {
            get => m_SelectColor;
            set
            {
                if (m_SelectColor != value)
                {
                    m_SelectColor = value;
                    m_SelBrush.Color = value;
                    Invalidate();
                }
            }
        }
        #endregion

        #endregion

        #region Public methods
        protected override void OnPaint(PaintEventArgs e)
        {
            Bitmap syncImg;
            // Painting is suppressed between BeginUpdate and EndUpdate.
            if (!m_update)
            {
                return;
            }
            try
            {
                #region ALRIGHTNESS
                // Column positions in pixels. With picLeft 7 and starSize 12, caption_left is 27.
                // With a longest number of 4 characters, number_left is 27 + 24 + 8 = 59, and the
                // cap of 6 characters keeps it at 71 or less. At the default width of 248,
                // maxcaption is 248 - 16 - 12 - 7 = 213, where the star is drawn, and text may
                // extend to 207.
                int caption_left = picLeft + starSize + 8;
                int number_left = caption_left + (Math.Min(Items.MaxNumLenght, 6) * 6) + 8;
                int maxcaption = Width - 16 - starSize - picLeft;
                #endregion

                // The hovered row gets a filled background and a dotted outline. Drawing it first
                // keeps it behind the match highlights and the text.
                if (m_Selected != -1)
                {
                    e.Graphics.FillRectangle(m_Brush, 0, (m_CellHeight * m_Selected) - m_Top, Width, m_CellHeight);
                    e.Graphics.DrawRectangle(m_Pen, -1, m_CellHeight * m_Selected - m_Top, Width + 1, m_CellHeight - 1);
                }

                // The first row that reaches the visible area. The float result is truncated on
                // the cast: with CellHeight 36 and m_Top 50, 1 + 14 / 36 gives 1; with m_Top 0, 1
                // + (-1) gives 0.
                int startindex = (int)(1 + ((m_Top - m_CellHeight) / (float)m_CellHeight)); // first index
                // One past the last visible row, capped at the item count. With Height 288 and
                // m_Top 50, ceil(338 / 36) gives 10.
                int lastindex = Math.Min(m_Items.Count, (int)Math.Ceiling((float)(Height + m_Top) / m_CellHeight)); // last index
                CutCaptionsByIndex.Clear();
                // captionlist, numberlist and group each receive one list of EasyDrawingText per
                // visible row, in row order. Layout and highlight fills happen now; the text is
                // drawn later through the device context.
                ArrayList captionlist = new ArrayList();
                #region Drawing caption
                // Captions are measured at size 11. The text pass sets the same size again, so
                // measured and drawn widths agree.
                mes.SetFont(Font.FontFamily, 11, FontStyle.Regular);
                for (int i = startindex; i < lastindex; i++)
                {
                    PhoneBookItem item = m_Items.FilterItem(i);
                    string caption = item.Caption;
                    ArrayList splited_caption = new ArrayList();

                    int next_index = 0;
                    int last_index = 0;
                    string firstpart = null;
                    float left = number_left;
                    bool stop = false;

                    // With a filter set, the caption is split into alternating plain and matched
                    // runs, left to right. Each run is placed at the running x position left.
                    if ((m_filter != null) && (m_filter != ""))
                    {
                        while (next_index != -1)
                        {
                            string filterpart = "";
                            // FindFilter returns the next match at or after last_index, together
                            // with the matched text as it appears in the caption, spaces included.
                            next_index = FindFilter(caption, m_filter, last_index, out filterpart);
                            if (next_index != -1)
                            {
                                if (next_index != last_index)
                                {
                                    firstpart = caption.Substring(last_index, next_index - last_index);
                                    // If the plain run before a match leaves no room for even the
                                    // first character of the match, it is shortened. Characters
                                    // are removed from its end until the run plus "..." fits
                                    // before maxcaption - 6, and the row stops there. When earlier
                                    // runs exist, the shortened run is kept even if it is empty,
                                    // so the ellipsis still shows.
                                    if (left + mes.StrLen(firstpart + filterpart[0]) > maxcaption - 6)
                                    {
                                        while (((firstpart.Length > 0) && (left + mes.StrLen(firstpart + "...")) > (maxcaption - 6)))
                                        {
                                            firstpart = firstpart.Remove(firstpart.Length - 1, 1);
                                        }
                                        if ((firstpart != "") || (splited_caption.Count > 0))
                                        {
                                            splited_caption.Add(new EasyDrawingText(firstpart.TrimEnd(new char[0]) + "...", left, false));
                                        }
                                        stop = true;
                                        break;
                                    }
                                    else
                                    {
                                        // A match longer than one character also ends the row
                                        // after the shortened plain run, when neither the whole
                                        // match nor its first character plus "..." fits.
                                        if ((filterpart.Length > 1) && (left + mes.StrLen(firstpart + filterpart) > maxcaption - 6)
                                            && (left + mes.StrLen(firstpart + filterpart[0] + "...") > maxcaption - 6))
                                        {
                                            while (((firstpart.Length > 0) && (left + mes.StrLen(firstpart + "...")) > (maxcaption - 6)))
                                            {
                                                firstpart = firstpart.Remove(firstpart.Length - 1, 1);
                                            }
                                            if ((firstpart != "") || (splited_caption.Count > 0))
                                            {
                                                splited_caption.Add(new EasyDrawingText(firstpart.TrimEnd(new char[0]) + "...", left, false));
                                            }
                                            stop = true;
                                            break;
                                        }
                                        else
                                        {
                                            float strmeslength = mes.StrLen(firstpart);
                                            splited_caption.Add(new EasyDrawingText(firstpart, left, false));
                                            left += strmeslength;
                                        }
                                    }
                                }

                                // The selection brush is filled behind the matched run now; its
                                // text is drawn in white later.
                                if (!stop)
                                {
                                    float strmeslength = mes.StrLen(filterpart);
                                    // A match that runs past the limit is cut, and "..." follows
                                    // the highlighted part. If nothing of the match fits, only the
                                    // stop is recorded.
                                    if (left + mes.StrLen(filterpart) > maxcaption - 6)
                                    {
                                        while (((filterpart.Length > 0) && (left + mes.StrLen(filterpart + "...")) > (maxcaption - 6)))
                                        {
                                            filterpart = filterpart.Remove(filterpart.Length - 1, 1);
                                        }
                                        if (filterpart != "")
                                        {
                                            strmeslength = mes.StrLen(filterpart);
                                            splited_caption.Add(new EasyDrawingText(filterpart, left, true));
                                            e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + capMargin, strmeslength, (((14))));
                                            left += strmeslength;
                                            splited_caption.Add(new EasyDrawingText("...", left, false));

                                        }
                                        stop = true;
                                        break;
                                    }
                                    else
                                    {
                                        // Even when the match fits, the row ends here if the rest
                                        // of the caption from this match does not fit and the
                                        // match plus "..." does not fit either. The match is then
                                        // shortened so the ellipsis follows the highlight
                                        // directly.
                                        if ((left + mes.StrLen(caption.Substring(next_index))
                                            > maxcaption - 6) && (left + mes.StrLen(filterpart + "...") > maxcaption - 6))
                                        {
                                            while (((filterpart.Length > 0) && (left + mes.StrLen(filterpart + "...")) > ((maxcaption - 6))))
                                            {
                                                filterpart = filterpart.Remove(filterpart.Length - 1, 1);
                                            }
                                            if (filterpart != "")
                                            {
                                                strmeslength = mes.StrLen(filterpart);
                                                splited_caption.Add(new EasyDrawingText(filterpart, left, true));
                                                e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + capMargin, strmeslength, (((14))));
                                                left += strmeslength;
                                                splited_caption.Add(new EasyDrawingText("...", left, false));
                                            }
                                            stop = true;
                                            break;
                                        }
                                        else
                                        {
                                            splited_caption.Add(new EasyDrawingText(filterpart, left, true));
                                            e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + capMargin,
                                                                     strmeslength, ((((14)))));
                                            left += strmeslength;
                                        }
                                    }
                                }
                                // Continues after the matched text. Because the match keeps the
                                // caption's spaces, last_index also skips the spaces inside it.
                                last_index = next_index + filterpart.Length;
                            }
                        }
                    }
                    // The text after the last match, or the whole caption when there is no filter,
                    // is added as is or shortened with "...". Example: with left at 59 and a limit
                    // of 207, a tail measuring 160 reaches 219, so it is trimmed until the tail
                    // plus "..." measures at most 148.
                    if (!stop)
                    {
                        string lastpart = caption.Substring(last_index);
                        float strmeslength = mes.StrLen(lastpart);
                        if (left + strmeslength > maxcaption - 6)
                        {
                            while (((lastpart.Length > 0) && (left + mes.StrLen(lastpart + "...")) > (maxcaption - 6)))
                            {
                                lastpart = lastpart.Remove(lastpart.Length - 1, 1);
                            }
                            if ((lastpart != "") || (splited_caption.Count > 0))
                            {
                                splited_caption.Add(new EasyDrawingText(lastpart + "...", left, false));
                            }
                            stop = true;
                        }
                        else
                        {
                            splited_caption.Add(new EasyDrawingText(lastpart, left, false));
                        }
                    }

                    // Any shortening records the full caption for the tooltip in OnMouseMove.
                    if (stop)
                    {
                        CutCaptionsByIndex[i] = caption;
                    }
                    captionlist.Add(splited_caption);
                }
                #endregion

                #region Drawing numbers 
                ArrayList numberlist = new ArrayList();
                for (int i = startindex; i < lastindex; i++)
                {
                    PhoneBookItem item = m_Items.FilterItem(i);
                    string number;
                    // Numbers longer than five characters show their first four plus "...". So
                    // "123456" is drawn as "1234...", while "12345" is drawn whole. Only the shown
                    // part is searched for highlights.
                    if (item.Number.Length > 5)
                    {
                        number = item.Number.Substring(0, 4);
                    }
                    else
                    {
                        number = item.Number;
                    }

                    ArrayList splited_number = new ArrayList();

                    int next_index = 0;
                    int last_index = 0;
                    string firstpart = null;
                    // Number runs start at caption_left, between the icon and number_left, and are
                    // not limited by width.
                    float left = caption_left;

                    if (m_filter != null && m_filter != "")
                    {
                        while (next_index != -1)
                        {
                            string filterpart = "";
                            next_index = FindFilter(number, m_filter, last_index, out filterpart);
                            if (next_index != -1)
                            {
                                if (next_index != last_index)
                                {
                                    firstpart = item.Number.Substring(last_index, next_index - last_index);
                                    splited_number.Add(new EasyDrawingText(firstpart, left, false));
                                    left += mes.StrLen(firstpart);
                                }
                                splited_number.Add(new EasyDrawingText(filterpart, left, true));
                                float strmeslength = mes.StrLen(filterpart);
                                e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + numMargin, strmeslength, (((14))));
                                left += strmeslength;
                                last_index = next_index + filterpart.Length;
                            }
                        }
                    }

                    // The ellipsis is added only when the number was shortened, after whatever
                    // part follows the last match.
                    if (number == item.Number)
                    {
                        string lastpart = number.Substring(last_index);
                        splited_number.Add(new EasyDrawingText(lastpart, left, false));
                    }
                    else
                    {
                        string lastpart = number.Substring(last_index) + "...";
                        splited_number.Add(new EasyDrawingText(lastpart, left, false));
                    }
                    numberlist.Add(splited_number);
                }
                #endregion

                #region Getting group name
                // Group names are laid out like captions, but at size 9 and on the line at
                // grpMargin. Their highlights sit one pixel lower and are 12 pixels tall.
                mes.SetFont(Font.FontFamily, 9, FontStyle.Regular);
                ArrayList group = new ArrayList();
                for (int i = startindex; i < lastindex; i++)
                {
                    PhoneBookItem item = m_Items.FilterItem(i);
                    string groupname = item.GroupName;
                    ArrayList splited_group = new ArrayList();

                    int next_index = 0;
                    int last_index = 0;
                    string firstpart = null;
                    float left = number_left;
                    bool stop = false;

                    if ((m_filter != null) && (m_filter != ""))
                    {
                        while (next_index != -1)
                        {
                            string filterpart = "";
                            next_index = FindFilter(groupname, m_filter, last_index, out filterpart);
                            if (next_index != -1)
                            {
                                if (next_index != last_index)
                                {
                                    firstpart = groupname.Substring(last_index, next_index - last_index);
                                    if (left + mes.StrLen(firstpart + filterpart[0]) > (maxcaption - 6))
                                    {
                                        while (((firstpart.Length > 0) && (left + mes.StrLen(firstpart + "...")) > (maxcaption - 6)))
                                        {
                                            firstpart = firstpart.Remove(firstpart.Length - 1, 1);
                                        }
                                        if ((firstpart != "") || (splited_group.Count > 0))
                                        {
                                            splited_group.Add(new EasyDrawingText(firstpart.TrimEnd(new char[0]) + "...", left, false));
                                        }
                                        stop = true;
                                        break;
                                    }
                                    else
                                    {
                                        if ((filterpart.Length > 1)
                                            && (left + mes.StrLen(firstpart + filterpart) > (maxcaption - 6))
                                            && (left + mes.StrLen(firstpart + filterpart[0] + "...") > (maxcaption - 6)))
                                        {
                                            while (((firstpart.Length > 0) && (left + mes.StrLen(firstpart + "...")) > (maxcaption - 6)))
                                            {
                                                firstpart = firstpart.Remove(firstpart.Length - 1, 1);
                                            }
                                            if ((firstpart != "") || (splited_group.Count > 0))
                                            {
                                                splited_group.Add(new EasyDrawingText(firstpart.TrimEnd(new char[0]) + "...", left, false));
                                            }
                                            stop = true;
                                            break;
                                        }
                                        else
                                        {
                                            float strmeslength = mes.StrLen(firstpart);
                                            splited_group.Add(new EasyDrawingText(firstpart, left, false));
                                            left += strmeslength;
                                        }
                                    }
                                }

                                if (!stop)
                                {
                                    float strmeslength = mes.StrLen(filterpart);
                                    // Unlike the caption pass, the highlighted run and the "..."
                                    // are added here even when the shortened match is empty.
                                    if (left + mes.StrLen(filterpart) > (maxcaption - 6))
                                    {
                                        while (((filterpart.Length > 0) && (left + mes.StrLen(filterpart + "...")) > (maxcaption - 6)))
                                        {
                                            filterpart = filterpart.Remove(filterpart.Length - 1, 1);
                                        }
                                        strmeslength = mes.StrLen(filterpart);
                                        splited_group.Add(new EasyDrawingText(filterpart, left, true));
                                        e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + grpMargin + 1, strmeslength, 12);
                                        left += strmeslength;
                                        splited_group.Add(new EasyDrawingText("...", left, false));
                                        stop = true;
                                        break;
                                    }
                                    else
                                    {
                                        if ((left + mes.StrLen(groupname.Substring(next_index))
                                            > (maxcaption - 6)) && (left + mes.StrLen(filterpart + "...") > (maxcaption - 6)))
                                        {
                                            while (((filterpart.Length > 0) && (left + mes.StrLen(filterpart + "...")) > ((maxcaption - 6))))
                                            {
                                                filterpart = filterpart.Remove(filterpart.Length - 1, 1);
                                            }
                                            strmeslength = mes.StrLen(filterpart);
                                            splited_group.Add(new EasyDrawingText(filterpart, left, true));
                                            e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + grpMargin + 1,
                                                                     strmeslength, 12);
                                            left += strmeslength;
                                            splited_group.Add(new EasyDrawingText("...", left, false));
                                            stop = true;
                                            break;
                                        }
                                        else
                                        {
                                            splited_group.Add(new EasyDrawingText(filterpart, left, true));
                                            e.Graphics.FillRectangle(m_SelBrush, left, (i * m_CellHeight) - m_Top + grpMargin + 1,
                                                                     strmeslength, 12);
                                            left += strmeslength;
                                        }
                                    }
                                }
                                last_index = next_index + filterpart.Length;
                            }
                        }
                    }
                    if (!stop)
                    {
                        string lastpart = groupname.Substring(last_index);
                        float strmeslength = mes.StrLen(lastpart);
                        if (left + strmeslength > maxcaption - 6)
                        {
                            while (((lastpart.Length > 0) && (left + mes.StrLen(lastpart + "...")) > (maxcaption - 6)))
                            {
                                lastpart = lastpart.Remove(lastpart.Length - 1, 1);
                            }
                            if ((lastpart != "") || (splited_group.Count > 0))
                            {
                                splited_group.Add(new EasyDrawingText(lastpart + "...", left, false));
                            }
                            stop = true;
                        }
                        else
                        {
                            splited_group.Add(new EasyDrawingText(lastpart, left, false));
                        }
                    }
                    group.Add(splited_group);
                }
                #endregion

                #region Drawing image in state
                // When NumberType is 0, 2, 3 or 4, that type picks the icon. Any other type,
                // including the default -1, uses the icon for the contact's State. Rows that match
                // the filter draw the icon normally at picLeft; the others draw it at x 8 through
                // the fading attributes.
                for (int i = startindex; i < lastindex; i++)
                {
                    if (InFilter(m_Items.FilterItem(i)))
                    {
                        string iconname = "";
                        switch (m_Items.FilterItem(i).NumberType)
                        {
                            case 0:
                                iconname = "ICON_personal_small_group";
                                break;
                            case 2:
                                iconname = "ICON_personal_small_fast";
                                break;
                            case 3:
                                iconname = "ICON_personal_small_ivr";
                                break;
                            case 4:
                                iconname = "ICON_personal_small_fast";
                                break;
                            default:
                                {
                                    switch (m_Items.FilterItem(i).State)
                                    {
                                        case EUserState.Offline:
                                            iconname = "ICON_personal_small_cross";
                                            break;
                                        case EUserState.ChatBusy:
                                            iconname = "ICON_personal_small_red";
                                            break;
                                        case EUserState.Away:
                                            iconname = "ICON_personal_small_yellow";
                                            break;
                                        case EUserState.Invisible:
                                            iconname = "ICON_personal_small_gray";
                                            break;
                                        case EUserState.Online:
                                            iconname = "ICON_personal_small_green";
                                            break;
                                        case EUserState.ChatFree:
                                            iconname = "ICON_personal_small_greencross";
                                            break;
                                        case EUserState.Busy:
                                            iconname = "ICON_personal_small_red";
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                }
                        }
                        Bitmap img = XmlResource.GetImageByName(iconname);
                        CGraphic.DrawResourceImage(e.Graphics, img, new Rectangle(picLeft,
                                                                                  (i * m_CellHeight) - m_Top + picMargin, img.Width, img.Height));
                    }
                    else
                    {
                        string iconname = "";
                        switch (m_Items.FilterItem(i).NumberType)
                        {
                            case 0:
                                iconname = "ICON_personal_small_group";
                                break;
                            case 2:
                                iconname = "ICON_personal_small_fast";
                                break;
                            case 3:
                                iconname = "ICON_personal_small_ivr";
                                break;
                            case 4:
                                iconname = "ICON_personal_small_fast";
                                break;
                            default:
                                {
                                    switch (m_Items.FilterItem(i).State)
                                    {
                                        case EUserState.Offline:
                                            iconname = "ICON_personal_small_cross";
                                            break;
                                        case EUserState.ChatBusy:
                                            iconname = "ICON_personal_small_red";
                                            break;
                                        case EUserState.Away:
                                            iconname = "ICON_personal_small_yellow";
                                            break;
                                        case EUserState.Invisible:
                                            iconname = "ICON_personal_small_gray";
                                            break;
                                        case EUserState.Online:
                                            iconname = "ICON_personal_small_green";
                                            break;
                                        case EUserState.ChatFree:
                                            iconname = "ICON_personal_small_greencross";
                                            break;
                                        case EUserState.Busy:
                                            iconname = "ICON_personal_small_red";
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                }
                        }
                        Bitmap img = XmlResource.GetImageByName(iconname);
                        // The bitmap instance serves as the lock object while it is drawn, so this
                        // drawing is serialized with any other code that locks the same bitmap.
                        lock (syncImg = img)
                        {
                            e.Graphics.DrawImage(img, new Rectangle(8, (i * m_CellHeight) - m_Top + picMargin, img.Width,
                                                                    img.Height),
                                                 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, transparent);
                        }
                    }
                }
                #endregion

                #region Drawing Text
                // The text is drawn with GDI on the device context of the Graphics. Highlight
                // fills and icons are drawn before GetHdc and the stars after ReleaseHdc, because
                // a Graphics cannot be drawn on while its HDC is held.
                IntPtr dc = e.Graphics.GetHdc();
                CGraphic.StrMeasure.SetBkMode(dc, 0);
                mes.SetFont(Font.FontFamily, 11, FontStyle.Regular);
                for (int i = startindex; i < lastindex; i++)
                {
                    // Row i's runs sit at index i - startindex in the lists built above, because
                    // each list received exactly one entry per visible row.
                    ArrayList l = numberlist[i - startindex] as ArrayList;
                    for (int j = 0; j < l.Count; j++)
                    {
                        EasyDrawingText text = l[j] as EasyDrawingText;
                        Color color;
                        // Matched runs are white on the highlight. Other runs use m_cRed for Busy
                        // or ChatBusy contacts and m_cBlack otherwise, switching to the _gray
                        // variants when the row does not match the filter.
                        if (text.Selected)
                        {
                            color = Color.White;
                        }
                        else
                        {
                            if (InFilter(m_Items.FilterItem(i)))
                            {
                                switch (m_Items.FilterItem(i).State)
                                {
                                    case EUserState.ChatBusy:
                                    case EUserState.Busy:
                                        color = m_cRed;
                                        break;
                                    default:
                                        color = m_cBlack;
                                        break;
                                }
                            }
                            else
                            {
                                switch (m_Items.FilterItem(i).State)
                                {
                                    case EUserState.ChatBusy:
                                    case EUserState.Busy:
                                        color = m_cRed_gray;
                                        break;
                                    default:
                                        color = m_cBlack_gray;
                                        break;
                                }
                            }
                        }
                        mes.DrawString(dc, text.Text, color, text.Left,
                                       (i * m_CellHeight) - m_Top + numMargin);
                    }
                }
                // Captions use the same colour rule without the busy red, drawn on the line at
                // capMargin.
                for (int i = startindex; i < lastindex; i++)
                {

                    ArrayList l = captionlist[i - startindex] as ArrayList;
                    for (int j = 0; j < l.Count; j++)
                    {
                        EasyDrawingText text = l[j] as EasyDrawingText;
                        if (text.Selected)
                        {
                            mes.DrawString(dc, text.Text, Color.White, text.Left,
                                           (i * m_CellHeight) - m_Top + capMargin);
                        }
                        else if (InFilter(m_Items.FilterItem(i)))
                        {
                            mes.DrawString(dc, text.Text, m_cBlack, text.Left,
                                           (i * m_CellHeight) - m_Top + capMargin);
                        }
                        else
                        {
                            mes.DrawString(dc, text.Text, m_cBlack_gray, text.Left, (i * m_CellHeight) - m_Top + capMargin);
                        }
                    }
                }
                // Group names switch back to size 9, the size they were measured at.
                mes.SetFont(Font.FontFamily, 9, FontStyle.Regular);
                for (int i = startindex; i < lastindex; i++)
                {
                    ArrayList l = group[i - startindex] as ArrayList;
                    for (int j = 0; j < l.Count; j++)
                    {
                        EasyDrawingText text = l[j] as EasyDrawingText;
                        if (text.Selected)
                        {
                            mes.DrawString(dc, text.Text, Color.White, text.Left,
                                           (i * m_CellHeight) - m_Top + grpMargin);
                        }
                        else if (InFilter(m_Items.FilterItem(i)))
                        {
                            mes.DrawString(dc, text.Text, m_cGray, text.Left,
                                           (i * m_CellHeight) - m_Top + grpMargin);
                        }
                        else
                        {
                            mes.DrawString(dc, text.Text, m_cGray_gray, text.Left,
                                           (i * m_CellHeight) - m_Top + grpMargin);
                        }
                    }
                }
                e.Graphics.ReleaseHdc(dc);
                #endregion

                #region Drawing Start
                // The star is drawn at x = maxcaption in every row, filled when Favorite is set.
                // Rows outside the filter draw it faded, like their icon.
                for (int i = startindex; i < lastindex; i++)
                {
                    if (InFilter(m_Items.FilterItem(i)))
                    {

                        Bitmap image = null;
                        if (m_Items.FilterItem(i).Favorite)
                        {
                            image = XmlResource.GetImageByName("ICON_personal_star");
                        }
                        else
                        {
                            image = XmlResource.GetImageByName("ICON_personal_starempty");
                        }
                        CGraphic.DrawResourceImage(e.Graphics, image,
                                                   new Rectangle(maxcaption, (i * m_CellHeight) - m_Top + starMargin, starSize,
                                                                 starSize));
                    }
                    else
                    {
                        Bitmap image = null;
                        if (m_Items.FilterItem(i).Favorite)
                        {
                            image = XmlResource.GetImageByName("ICON_personal_star");
                        }
                        else
                        {
                            image = XmlResource.GetImageByName("ICON_personal_starempty");
                        }
                        lock (syncImg = image)
                        {
                            e.Graphics.DrawImage(image, new Rectangle(maxcaption, (i * m_CellHeight) - m_Top + starMargin, starSize, starSize),
                                                 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, transparent);
                        }
                    }

                }
                #endregion
            }
            catch { }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The row under the pointer becomes m_Selected, and only a change of row repaints.
            int itemno = CalculateSelItemNumber(new Point(e.X, e.Y));
            if (m_Selected != itemno)
            {
                m_Selected = itemno;
                Invalidate();
            }
            // Recomputes the same columns as OnPaint to test whether the pointer is over the
            // caption line of a shortened caption.
            int caption_left = picLeft + starSize + 8;
            int number_left = caption_left + (Math.Min(Items.MaxNumLenght, 6) * 6) + 8;
            int maxcaption = Width - 16 - starSize - picLeft;
            // The vertical test uses the offset inside the row. With m_Top 0 and CellHeight 36, y
            // 40 gives offset 4, and offsets up to capMargin + 12 = 17 count as the caption line.
            // Row -1 is never in CutCaptionsByIndex.
            if ((e.X >= number_left) && (e.X <= (maxcaption - 6)) && (((e.Y + m_Top) % m_CellHeight) >= 0)
                && (((e.Y + m_Top) % m_CellHeight) - 2) < (capMargin + 11) && CutCaptionsByIndex.Contains(itemno))
            {
                // The tooltip text is set again only when the pointer reaches a different
                // shortened caption. Active is toggled off and on before SetToolTip.
                if (m_ToolIndex != itemno)
                {
                    m_ToolIndex = itemno;
                    tool.Active = false;
                    tool.Active = true;
                    tool.SetToolTip(this, CutCaptionsByIndex[itemno] as string);

                }
            }
            else
            {
                // Leaving the caption area hides the tooltip and forgets its row, so returning to
                // the same row sets the text again.
                if (tool.Active)
                {
                    m_ToolIndex = -1;
                    tool.Active = false;
                }
            }

        }
        /// <summary>
        /// The first leave after a context menu popup is ignored and clears the flag, so the row
        /// the menu was opened for stays highlighted. Any other leave clears the hover.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (m_MenuPopup)
            {
                m_MenuPopup = false;
                return;
            }
            if (m_Selected != -1)
            {
                m_Selected = -1;
                Invalidate();
            }
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (vScroll.Visible)
            {
                // Each wheel event moves the view by one SmallChange, which Redraw sets to one
                // row, in the direction given by the sign of Delta. The result is clamped to
                // 0..Maximum - LargeChange + 1. With 20 rows of 36 and Height 288 that range is
                // 0..432, the same limit Redraw puts on m_Top.
                int val = Math.Max(0, Math.Min(vScroll.Maximum - vScroll.LargeChange + 1,
                                               vScroll.Value - (vScroll.SmallChange * Math.Sign(e.Delta))));
                if (vScroll.Value != val)
                {
                    m_Top = vScroll.Value = val;
                    // The content moved under a pointer that stayed still, so the hovered row is
                    // recomputed from the current mouse position.
                    m_Selected = CalculateSelItemNumber(PointToClient(MousePosition));
                    Invalidate();
                }
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int itemnum = CalculateSelItemNumber(PointToClient(MousePosition));

			switch (e.Button)
            {
                case MouseButtons.Left:
                    {
                        // Star hit test: x from Width - 16 - starSize - picLeft, the star's left
                        // edge at maxcaption, across 12 pixels, and a row offset from starMargin
                        // 11 up to 22.
                        if ((itemnum != -1) && (e.X >= (Width - 16 - starSize - picLeft)) && (e.X < (Width - 16 - picLeft))
                            && ((((e.Y + m_Top) % m_CellHeight) >= starMargin)
                                && (((e.Y + m_Top) % m_CellHeight)) < (starMargin + starSize)))
                        {
                            // Flipping Favorite makes the item raise OnChange, which rebuilds the
                            // collection's filter view and redraws. ec is then called with
                            // FilterItem(itemnum), read after that rebuild.
                            m_Items.FilterItem(itemnum).Favorite = !m_Items.FilterItem(itemnum).Favorite;
                            if (ec != null)
                            {
                                ec(m_Items.FilterItem(itemnum));
                            }
                        }
                        break;
                    }
                case MouseButtons.Right:
                    {
                        // Raised with null when the press is below the last row. The constructor
                        // subscribes the control's own handler, so ed is set here.
                        if (ed != null)
                        {
                            ed(itemnum != -1 ? m_Items.FilterItem(itemnum) : null);
                        }
                        if (ContextMenu != null)
                        {
                            ContextMenu.Show(this, new Point(e.X, e.Y));
                        }
                        break;
                    }
            }
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A change of width, or growth in height, can change which rows fit, so the scroll
            // state is recomputed and the control repainted. Shrinking in height only recomputes
            // the scroll state. Because m_w and m_h start at -1, the first resize takes the first
            // branch.
            if (Width != m_w || Height > m_h)
            {
                Redraw(true);
            }
            else
            {
                if (Height < m_h)
                {
                    Redraw(false);
                }
            }
            m_w = Width;
            m_h = Height;
        }
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            Point m_p = PointToClient(MousePosition);
            int row = CalculateSelItemNumber(m_p);
            if (row != -1 && eb != null)
            {
                // Double-clicks inside the star square, where each click toggles Favorite, do not
                // raise OnChangeItem. Anywhere else on a row raises it with the displayed item.
                if ((m_p.X < Width - 16 - starSize - picLeft) || (m_p.X >= ((Width - 16 - starSize - picLeft) + starSize))
                    || (((((m_p.Y + m_Top) % m_CellHeight) < starMargin)
                         || ((((m_p.Y + m_Top) % m_CellHeight)) >= (starMargin + starSize)))))
                {
                    eb(m_Items.FilterItem(row));
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Case-insensitive search that ignores spaces in the input but returns the match as
        /// written. It compares the space-free lowercase filter character by character, skips
        /// spaces in the text between matched characters, and returns the start index together with
        /// the original substring. Example: for input "Jo hn Smith" and filter "john", the space
        /// after "Jo" is skipped, so it returns 0 with matchtext "Jo hn". An empty or null input or
        /// filter returns -1 with an empty matchtext.
        /// </summary>
        private int FindFilter(string input, string filter, int startindex, out string matchtext)
        {
            matchtext = "";
            if (filter == "" || filter == null || input == "" || input == null)
            {
                return -1;
            }
            filter = filter.ToLower().Replace(" ", "");
            string text = input.ToLower();
            int Textlength = text.Length;
            int Filterlength = filter.Length;
            for (int i = startindex; i < Textlength; i++)
            {
                if (filter[0] == text[i])
                {
                    bool find = true;
                    int start = i;
                    for (int j = 1; j < Filterlength; j++)
                    {
                        // Skipping a space advances i, so the match length is (i - start) +
                        // Filterlength. One skipped space makes "Jo hn" five characters long for a
                        // four-letter filter.
                        while (((i + j) < Textlength) && (text[i + j] == ' '))
                        {
                            i++;
                        }
                        if (((i + j) >= Textlength) || (filter[j] != text[i + j]))
                        {
                            find = false;
                            break;
                        }
                    }
                    if (find)
                    {
                        matchtext = input.Substring(start, (i - start) + Filterlength);
                        return start;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Decides whether a row is drawn normally or faded. It is true for every item while no
        /// filter is set.
        /// </summary>
        private bool InFilter(PhoneBookItem item)
        {
            return item.Filter(m_filter);
        }
        /// <summary>
        /// Inverts the row layout: with m_Top 50 and CellHeight 36, y 100 maps to row 150 / 36 = 4.
        /// Points outside the client area or below the last row give -1. The result is a display
        /// row, to be read through FilterItem.
        /// </summary>
        private int CalculateSelItemNumber(Point mouse)
        {
            if (ClientRectangle.Contains(mouse.X, mouse.Y))
            {
                int mindex = (mouse.Y + m_Top) / m_CellHeight;
                if (mindex < Items.Count)
                {
                    return (mindex);
                }
                else
                {
                    return (-1);
                }
            }
            else
            {
                return (-1);
            }
        }

        private void Redraw(bool invalidate)
        {
            if (m_update)
            {
                // When the rows are taller than the control, m_Top is clamped so the last row ends
                // at the bottom edge. The scrollbar then spans the full content, with one page per
                // Height and one step per row. Example: 20 rows of 36 in a control 288 high give
                // content of 720, so m_Top is at most 432, Maximum is 719 and LargeChange is 288.
                if ((m_Items.Count * m_CellHeight) > Height)
                {
                    m_Top = Math.Min(m_Top, (m_Items.Count * m_CellHeight) - Height);
                    vScroll.Maximum = (m_Items.Count * m_CellHeight) - 1;
                    vScroll.LargeChange = Height;
                    vScroll.SmallChange = m_CellHeight;
                    vScroll.Value = m_Top;

                    if (!vScroll.Visible)
                    {
                        vScroll.Visible = true;
                    }
                }
                else
                {
                    if (vScroll.Visible)
                    {
                        m_Top = 0;
                        vScroll.Visible = false;
                    }
                }

                // Redraw(false), called after a height shrink, updates the scrollbar without
                // requesting a repaint here.
                if (invalidate)
                {
                    Invalidate();
                }

            }
        }

        /// <summary>
        /// Suspends painting and scroll recalculation. Item changes made meanwhile still update the
        /// collection, but do not reach the screen until EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            m_update = false;
        }

        /// <summary>
        /// Re-enables painting and recomputes the scroll state once for all changes made while
        /// updates were suspended.
        /// </summary>
        public void EndUpdate()
        {
            m_update = true;
            Redraw(true);
        }

        #region Events

        private void m_Items_OnChange()
        {
            Redraw(true);
        }
        /// <summary>
        /// Keeps m_Top in step with the scrollbar. Unlike OnMouseWheel, it does not recompute the
        /// hovered row.
        /// </summary>
        private void vScroll_Scroll(object sender,
                                    ScrollEventArgs e)
        {
            if (m_Top != vScroll.Value)
            {
                m_Top = vScroll.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Runs before the context menu is shown. It selects the row under the pointer and sets the
        /// popup flag, so OnMouseLeave keeps that highlight once.
        /// </summary>
        private void lanvariaPhoneBook_OnContextMenuPopup(PhoneBookItem item)
        {
            int itemno = CalculateSelItemNumber(PointToClient(MousePosition));
            if (m_Selected != itemno)
            {
                m_Selected = itemno;
                Invalidate();
            }
            m_MenuPopup = true;
        }
        #endregion

        #endregion
    }
}
