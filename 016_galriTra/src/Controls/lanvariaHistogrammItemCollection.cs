/*
 * Keeps histogram items in a typed list backed by an ArrayList and exposes it through IList. Typed
 * public members do the work, and the explicit object-taking IList members check the type and then
 * forward to them. Null is refused by Add, Insert, Remove and the indexer setter, while Contains
 * and IndexOf treat null as not present. MaxValue and MinValue scan the stored float values,
 * either across all columns or within one column.
 */
using System;
using System.Collections;

namespace galriTra.Controls
{
	public class lanvariaHistogrammItemCollection : IList
	{
		private ArrayList list;

		public lanvariaHistogrammItemCollection()
		{
			list = new ArrayList( 100 );
		}

		// возвращает индекс добавленного элемента
		public int Add( lanvariaHistogrammItem value ) 
		{
			if( value == null )
				throw new ArgumentNullException();

			return list.Add( value );
		}

		public void Insert( int index, lanvariaHistogrammItem value ) 
		{
			if( value == null )
				throw new ArgumentNullException();

			list.Insert( index, value );
		}

		public void Remove( lanvariaHistogrammItem value ) 
		{
			if( value == null )
				throw new ArgumentNullException();

			list.Remove( value );
		}

		public void RemoveAt( int index )
		{
			list.RemoveAt( index );
		}

		public bool Contains( lanvariaHistogrammItem value ) 
		{
			if( value == null )
				return false;

			return list.Contains( value );
		}

		public void Clear()
		{
			list.Clear();
		}

		public int IndexOf( lanvariaHistogrammItem value ) 
		{
			if( value == null )
				return -1;

			return list.IndexOf( value );
		}

		public lanvariaHistogrammItem this[int index] 
		{
			get 
			{
				return (lanvariaHistogrammItem)list[index];
			}

			set 
			{
				if( value == null )
					throw new ArgumentNullException();

				list[index] = value;
			}
		}

		public float MaxValue()
		{
			// Starting from 0 means an empty collection, or one holding only negative values,
			// yields 0. Each value is unboxed with a float cast, which throws if a stored value is
			// not a boxed float. Example: items {3,5} and {2,7} give 7.
			float max = 0;

			for( int i = 0; i < list.Count ; i++ )
			{
				lanvariaHistogrammItem item = (lanvariaHistogrammItem)list[i];
				for( int j = 0; j < item.Values.Count; j++ )
				{
					if( max < (float)item.Values[j] )
						max = (float)item.Values[j];
				}
			}

			return max;
		}

		public float MinValue()
		{
			// Starting from float.MaxValue means an empty collection yields float.MaxValue; items
			// {3,5} and {2,7} give 2.
			float min = float.MaxValue;

			for( int i = 0; i < list.Count ; i++ )
			{
				lanvariaHistogrammItem item = (lanvariaHistogrammItem)list[i];
				for( int j = 0; j < item.Values.Count; j++ )
				{
					if( min > (float)item.Values[j] )
						min = (float)item.Values[j];
				}
			}

			return min;
		}

		public float MaxValue( int index )
		{
			// Only column index of each item is read, so every item needs at least index+1 values
			// or the lookup throws; like MaxValue() it never returns less than 0. For {3,5} and
			// {2,7}, index 1 gives 7.
			float max = 0;

			for( int i = 0; i < list.Count ; i++ )
			{
				lanvariaHistogrammItem item = (lanvariaHistogrammItem)list[i];
				if( max < (float)item.Values[index] )
					max = (float)item.Values[index];
			}

			return max;
		}

		public float MinValue( int index )
		{
			// Returns float.MaxValue when the collection is empty. For {3,5} and {2,7}, index 0
			// gives 2.
			float min = float.MaxValue;

			for( int i = 0; i < list.Count ; i++ )
			{
				lanvariaHistogrammItem item = (lanvariaHistogrammItem)list[i];
				if( min > (float)item.Values[index] )
					min = (float)item.Values[index];
			}

			return min;
		}

		#region ICollection Members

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
			list.CopyTo( array, index );
		}

		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#endregion

		#region IList Members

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
			// Null and objects of other types are rejected here before forwarding to the typed
			// indexer, which checks null again.
			set
			{
				if( value == null )
					throw new ArgumentNullException();

				if( !( value is lanvariaHistogrammItem ) )
					throw new ArgumentException();

				this[index] = (lanvariaHistogrammItem)value;
			}
		}

		void IList.Insert(int index, object value)
		{
			if( value == null )
				throw new ArgumentNullException();

			if( !( value is lanvariaHistogrammItem ) )
				throw new ArgumentException();

			Insert( index, (lanvariaHistogrammItem)value );
		}

		void IList.Remove(object value)
		{
			if( value == null )
				throw new ArgumentNullException();

			if( !( value is lanvariaHistogrammItem ) )
				throw new ArgumentException();

			Remove( (lanvariaHistogrammItem)value );
		}

		bool IList.Contains(object value)
		{
			if( value == null )
				return false;

			// Unlike the typed overload, an object of another type throws ArgumentException
			// instead of returning false.
			if( !( value is lanvariaHistogrammItem ) )
				throw new ArgumentException();

			return Contains( (lanvariaHistogrammItem)value );
		}

		int IList.IndexOf(object value)
		{
			if( value == null )
				return -1;

			if( !( value is lanvariaHistogrammItem ) )
				throw new ArgumentException();

			return IndexOf( (lanvariaHistogrammItem)value );
		}

		int IList.Add(object value)
		{
			// There is no separate null check: null fails the type test, so it throws
			// ArgumentException rather than ArgumentNullException.
			if( !( value is lanvariaHistogrammItem ) )
				throw new ArgumentException();

			return Add( (lanvariaHistogrammItem)value );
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
