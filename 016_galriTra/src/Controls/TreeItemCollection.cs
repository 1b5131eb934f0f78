using System;
using System.Collections;

namespace galriTra.Controls
{

	public class TreeItemCollection : IList
	{

		#region Constructors
		public TreeItemCollection()
		{
			// Starts with capacity for 100 items and grows as needed.
			list = new ArrayList(100);
		}
        #endregion
		#region Methods

		/// <summary>
		/// Implementation of IList - add a TreeItemInfo to the list
		/// </summary>
		/// <param name="value">TreeItemInfo to add</param>
		/// <returns>index of</returns>
		public int Add ( TreeItemInfo value ) 
		{
			if ( value == null )
				throw new ArgumentNullException();

			// Ownership is set before appending so RebuildParents can scan this collection. The
			// parent's Child list is rebuilt only if the parent is already here, so a parent must
			// be added before its children.
			value.ParentCollection = this;
			int RetVal = list.Add( value );

			// если добавленный элемент имеет родителя - устанавливаем ему принадлежность
			if ( value.Parent != Guid.Empty ) 
			{
				TreeItemInfo parent = this.GetById( value.Parent );
				if ( parent != null ) parent.RebuildParents();
			}

			return RetVal;
		}

		public int AddChild (TreeItemInfo value)
		{
			if ( value == null )
				throw new ArgumentNullException();

			// Appends only, with no ParentCollection or Child update, so filling a Child list
			// never re-links items.
			return list.Add( value );
		}

		/// <summary>
		/// Implementation of IList - insert a TreeItemInfo into the list
		/// </summary>
		/// <param name="index">index to insert</param>
		/// <param name="value">TreeItemInfo to add</param>
		public void Insert ( int index , TreeItemInfo value ) 
		{
			if ( value == null )
				throw new ArgumentNullException();

			// Insert, Remove, RemoveAt and the indexer setter change only this list. Parents'
			// Child lists keep their old entries until RebuildParents runs again, and the
			// descendants of a removed item stay.
			list.Insert( index, value );
		}

		/// <summary>
		/// Remove item from list
		/// </summary>
		public void Remove(TreeItemInfo value)
		{
			if ( value == null )
				throw new ArgumentNullException();

			list.Remove( value );
		}

		/// <summary>
		/// Remove item from list at index
		/// </summary>
		public void RemoveAt(int index)
		{
			list.RemoveAt( index );
		}

		/// <summary>
		/// does list contain item
		/// </summary>
		/// <param name="value">item to search for</param>
		public bool Contains(TreeItemInfo value)
		{
			if ( value == null )
				return false;

			return list.Contains( value );
		}

		/// <summary>
		/// проверка на присутствие в списке объекта с идентификатором
		/// </summary>
		public bool Contains(Guid id)
		{
			// Guid.Empty is never reported as present.
			if (id.CompareTo(Guid.Empty) == 0 ) return false; 

			for ( int i = 0; i < list.Count; i++ )
			{
				TreeItemInfo CurItem = (TreeItemInfo)list[i];
				if ( CurItem.ID.CompareTo( id ) == 0 )
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// получение объекта по идентификатору
		/// </summary>
		public TreeItemInfo GetById(Guid Id)
		{
			// Guid.Empty never matches. The scan is linear, and if IDs repeat the first matching
			// item wins.
			if ( Id.CompareTo(Guid.Empty) == 0 ) return null;

			for ( int i = 0; i < list.Count; i++ )
			{
				TreeItemInfo retVal = (TreeItemInfo)list[i];
				if ( retVal.ID.CompareTo( Id ) == 0 ) return retVal;
			}
			return null;
		}

		/// <summary>
		/// Получение наименования объекта по идентификатору
		/// </summary>
		public string GetNameById( Guid Id )
		{
			TreeItemInfo Item = this.GetById(Id);
			// Returns an empty string when no item has this ID.
			if ( Item == null ) return "";
			return Item.Text;
		}


		/// <summary>
		/// Remove item by its ID
		/// </summary>
		public void RemoveById( Guid id )
		{
			TreeItemInfo toDel = this.GetById(id);
			if ( toDel != null )
				this.Remove(toDel);
		}

		/// <summary>
		/// Empty the collection
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// get index of TreeItemInfo
		/// </summary>
		public int IndexOf (TreeItemInfo value)
		{
			if ( value == null )
				return -1;

			return list.IndexOf( value );
		}

		#endregion

		#region Indexer
		public TreeItemInfo this[int index] 
		{
			get { return((TreeItemInfo)list[index]); }
			set 
			{
				if ( value == null )
					throw new ArgumentNullException();

				list[index] = value;
			}
		}


		#endregion

		#region ICollection

		public bool IsSynchronized 
		{
			// No locking is done here; these only pass through the ArrayList's values.
			get { return list.IsSynchronized; }
		}

		public int Count 
		{
			get { return list.Count; }
		}

		public void CopyTo(Array array, int index) 
		{
			list.CopyTo( array, index );
		}

		public object SyncRoot 
		{
			get { return list.SyncRoot; }
		}
		#endregion

		#region IEnumerable
		public IEnumerator GetEnumerator() 
		{
			return list.GetEnumerator();
		}
		#endregion

		#region IList

		public bool IsReadOnly 
		{
			get { return false; }
		}

		object IList.this[int index] 
		{
			get { return( this[index]);}

			set 
			{
				if ( value == null )
					throw new ArgumentNullException();

				if ( !( value is TreeItemInfo ) )
					throw new ArgumentException();

				this[index] = (TreeItemInfo)value;
			}
		}

		void IList.Insert (int index , object value) 
		{
			if ( value == null )
				throw new ArgumentNullException();

			if ( !( value is TreeItemInfo ) )
				throw new ArgumentException();

			Insert( index, (TreeItemInfo)value );
		}

		void IList.Remove (object value) 
		{
			if ( value == null )
				throw new ArgumentNullException();

			if ( !( value is TreeItemInfo ) )
				throw new ArgumentException();

			Remove( (TreeItemInfo)value );
		}

		bool IList.Contains (object value) 
		{
			if ( value == null )
				return false;

			// Values that are not items throw instead of returning false.
			if ( !( value is TreeItemInfo ) )
				throw new ArgumentException();

			return Contains( (TreeItemInfo)value );
		}

		int IList.IndexOf (object value) 
		{
			if ( value == null )
				return -1;

			if ( !( value is TreeItemInfo ) )
				throw new ArgumentException();

			return IndexOf( (TreeItemInfo)value );
		}

		int IList.Add (object value) 
		{
			// A null value fails this check, so it raises ArgumentException here, not
			// ArgumentNullException.
			if ( !( value is TreeItemInfo ) )
				throw new ArgumentException();

			return Add( (TreeItemInfo)value );
		}

		public bool IsFixedSize 
		{
			get { return false; }
		}
		#endregion

        #region Variables
        private ArrayList list;
        #endregion
	}
}
