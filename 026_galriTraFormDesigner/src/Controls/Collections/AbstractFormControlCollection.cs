/*
 * Keeps an ordered list of form-designer controls that belong to one parent form element, and
 * implements the IList and collection members over an ArrayList. Add, Insert, Remove and Clear
 * each ask the parent, if there is one, to redo its layout after the list changes. RemoveAt,
 * RemoveAll and the index setters change the list without that call. Subclasses override Refresh
 * and add their own positioning of the stored controls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls.Collections
{
    public abstract class AbstractFormControlCollection: IFormControlCollection
    {
        /// <summary>
        /// Backing store; every insertion path checks that the value is an IFormControl, which the
        /// typed indexer's cast relies on.
        /// </summary>
        protected ArrayList List;
        /// <summary>
        /// May be null, in which case changes to the list trigger no layout update.
        /// </summary>
        protected IForm m_Parent;

        public AbstractFormControlCollection( IForm Parent )
        {
            List = new ArrayList();
            m_Parent = Parent;
        }

        public IFormControl this[int index]
        {
            get
            {
                // An out-of-range index throws from ArrayList itself, since only the setter checks
                // the range.
                return (IFormControl)List[index];
            }
            set
            {
                // Replacing an entry does not notify the parent, so the caller must refresh layout
                // if sizes change.
                if( index < 0 || index >= List.Count )
                {
                    throw new ArgumentOutOfRangeException();
                }
                if( value == null )
                {
                    throw new ArgumentNullException();
                }

                this.List[index] = value;
            }
        }

        /// <summary>
        /// Removes from the front once per original element through RemoveAt, so the parent's
        /// UpdateLayout is not called. Subclasses extend this to reset their own state.
        /// </summary>
        public virtual void RemoveAll()
        {
            int nCount = Count;
            for ( int i = 0; i < nCount; i++ )
                RemoveAt( 0 );            
        }

        /// <summary>
        /// Null gives false, while a value that is not an IFormControl makes IndexOf throw
        /// ArgumentException.
        /// </summary>
        public bool Exists( object SelectedObject ) 
        {
            return ( IndexOf( SelectedObject ) != -1 );
        }

        public IForm Parent
        {
            get { return m_Parent; }
        }

        /// <summary>
        /// Empty here; subclasses that position their controls override it.
        /// </summary>
        public virtual void Refresh()
        {
        }
        
        #region IFormControlCollection Members

        public bool IsSynchronized
        {
            get
            {
                return List.IsSynchronized;
            }
        }

        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        public void CopyTo( Array array, int index )
        {
            List.CopyTo( array, index );
        }

        public object SyncRoot
        {
            get
            {
                return List.SyncRoot;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        #endregion


        #region IList Members

        /// <summary>
        /// Both IsReadOnly and IsFixedSize report false, so callers may freely add and remove
        /// entries.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                if( value == null )
                {
                    throw new ArgumentNullException();
                }

                if( !( value is IFormControl ) )
                {
                    throw new ArgumentException();
                }

                this[index] = (IFormHolder)value;
            }
        }

        public void Insert( int index, object value )
        {
            if( value == null )
            {
                throw new ArgumentNullException();
            }

            if( !( value is IFormControl ) )
            {
                throw new ArgumentException();
            }
            List.Insert( index, value );

            // The layout update runs only after the list already holds the new entry, so the
            // parent sees the new order.
            if( m_Parent != null )
                m_Parent.UpdateLayout();
        }

        public void Remove( object value )
        {
            if( value == null )
            {
                throw new ArgumentNullException();
            }

            if( !( value is IFormControl ) )
            {
                throw new ArgumentException();
            }

            // A value not in the list is ignored by ArrayList, but the parent still gets a layout
            // update.
            List.Remove( value );

            if( m_Parent != null )
                m_Parent.UpdateLayout();
        }

        public void RemoveAt( int index )
        {
            // Unlike Remove, no layout update follows, which lets RemoveAll clear many entries
            // without repeated relayouts.
            List.RemoveAt( index );            
        }

        public void Clear()
        {
            List.Clear();

            if( m_Parent != null )
                m_Parent.UpdateLayout();
        }

        bool IList.Contains( object value )
        {
            // Null is reported as absent, while a value of the wrong type throws.
            if( value == null )
                return false;

            if( !( value is IFormControl ) )
            {
                throw new ArgumentException();
            }

            return List.Contains( value );
        }

        public int IndexOf( object value )
        {
            if( value == null )
                return -1;

            if( !( value is IFormControl ) )
            {
                throw new ArgumentException();
            }

            return List.IndexOf( value );
        }

        public int Add( object value )
        {
            // Null also fails this type test, so it raises ArgumentException rather than
            // ArgumentNullException.
            if( !( value is IFormControl ) )
            {
                throw new ArgumentException();
            }

            // The returned position is ArrayList's index of the new entry, which is the last one.
            int res = List.Add( value );

            if( m_Parent != null )
                m_Parent.UpdateLayout();

            return res;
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
