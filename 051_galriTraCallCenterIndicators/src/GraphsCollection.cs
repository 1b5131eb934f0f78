/*
 * Keeps an ordered, growable list of IndicatorsTimeGraphItemControl instances behind the
 * non-generic IList interface, backed by an ArrayList. The typed members reject null. The explicit
 * IList members also check the runtime type before forwarding to the typed ones, so only these
 * controls ever get in. Remove and Clear dispose the controls they take out, so the collection
 * acts as the owner of its items. Synchronization, enumeration and copying pass straight through
 * to the ArrayList.
 */
using System;
using System.Collections;

namespace galriTra.CallCenter.Indicators
{
	public class GraphsCollection : IList
	{		
		ArrayList list;
		
		public GraphsCollection()
		{
			// Capacity 100 is only the initial allocation and grows as needed.
			list = new ArrayList(100);	
		}
		
		public int Add(IndicatorsTimeGraphItemControl value)
		{  
			if(value == null)
			{
				throw new ArgumentNullException();
			}

			return list.Add((object)value);
		}

		public void Insert(int index, IndicatorsTimeGraphItemControl value)
		{
			if(value == null)
			{
				throw new ArgumentNullException();
			}

			list.Insert(index, (object)value);
		}

		public void Remove(IndicatorsTimeGraphItemControl value)
		{
			if(value == null)
			{
				throw new ArgumentNullException();
			}

			// The control is disposed before removal even if it is not in the list, so callers
			// must not use it after this call.
			value.Dispose();
            list.Remove((object)value);
		}

		public void RemoveAt(int index)
		{
			// Unlike Remove and Clear, this does not dispose the removed control.
			list.RemoveAt(index);
		}

		public bool Contains(IndicatorsTimeGraphItemControl value)
		{
			if(value == null)
			{
				return false;
			}

			return list.Contains((object)value);
		}

		public void Clear()
		{
			IndicatorsTimeGraphItemControl graph = new IndicatorsTimeGraphItemControl();
			// The iterator expression leaves i at 0, so each pass disposes and removes the current
			// first item until Count reaches 0. With 3 items, the loop runs three times at index
			// 0.
			for(int i=0; i<list.Count; i--, i++)
			{
				graph = list[i] as IndicatorsTimeGraphItemControl;
				graph.Dispose();
                list.Remove((object)graph);
			}
		}

		public int IndexOf(IndicatorsTimeGraphItemControl value)
		{
			if(value == null)
			{
				return -1;
			}

			return list.IndexOf((object)value);
		}

		public IndicatorsTimeGraphItemControl this[int index]
		{
			get
			{
				return (IndicatorsTimeGraphItemControl)list[index];
			}

			set
			{
				if(value == null)
				{
					throw new ArgumentNullException();
				}

				list[index] = (object)value;
			}
		}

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

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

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
				if(value == null)
				{
					throw new ArgumentNullException();
				}

				// A null value has already been rejected above, so only a wrong runtime type
				// reaches this check.
				if(!(value is IndicatorsTimeGraphItemControl))
				{
					throw new ArgumentException();	
				}

				this[index] = (IndicatorsTimeGraphItemControl)value;
			}
		}

		void IList.Insert(int index, object value)
		{  
			if(value == null)
			{
				throw new ArgumentNullException();
			}

			if(!(value is IndicatorsTimeGraphItemControl))
			{
				throw new ArgumentException();	
			}

			Insert(index, (IndicatorsTimeGraphItemControl)value);
		}

		void IList.Remove(object value)
		{  
			if(value == null)
			{
				throw new ArgumentNullException();
			}

			if(!(value is IndicatorsTimeGraphItemControl))
			{
				throw new ArgumentException();	
			}

			Remove((IndicatorsTimeGraphItemControl)value);
		}

		bool IList.Contains(object value)
		{  
			if(value == null)
			{
				return false;
			}

			// A value of another type throws here rather than returning false, unlike a null
			// value.
			if(!(value is IndicatorsTimeGraphItemControl))
			{
				throw new ArgumentException();	
			}

			return Contains((IndicatorsTimeGraphItemControl)value);
		}

		int IList.IndexOf(object value)
		{  
			if(value == null)
			{
				return -1;
			}

			if(!(value is IndicatorsTimeGraphItemControl))
			{
				throw new ArgumentException();	
			}

			return IndexOf((IndicatorsTimeGraphItemControl)value);
		}

		int IList.Add(object value)
		{  
			// A null value fails this type test, so it raises ArgumentException here, not
			// ArgumentNullException as in the typed Add.
			if(!(value is IndicatorsTimeGraphItemControl))
			{
				throw new ArgumentException();	
			}

			return Add((IndicatorsTimeGraphItemControl)value);
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
	}
}
