/*
 * Keeps lanvariaBoxDiagramm controls in an ArrayList and exposes them through a typed API and
 * through the non-generic IList interface. Each explicit IList member checks for null and for the
 * element type, then casts and forwards to its typed counterpart, so the list holds only non-null
 * lanvariaBoxDiagramm instances. Remove and Clear dispose the controls they take out, while
 * RemoveAt and the indexer setter do not.
 */
using System;
using System.Collections;

namespace galriTra.CallCenter.Indicators
{
    public class IconGraphsCollection : IList {

		/// <summary>
		/// Backing store that starts with room for 100 items and grows past that as ArrayList does.
		/// </summary>
		private ArrayList list;
		
		public IconGraphsCollection() {
            list = new ArrayList(100);
        }
		
		
		public int Add(Controls.lanvariaBoxDiagramm value) {
			if(value == null) {
				throw new System.ArgumentNullException();
			}
			else
			{
				return list.Add(value);
			}
		}

		/// <summary>
		/// A null value fails the type test, so it raises ArgumentException here rather than
		/// ArgumentNullException.
		/// </summary>
		int IList.Add(object value) {
			if(!(value is Controls.lanvariaBoxDiagramm)) { 
				throw new System.ArgumentException();
			}
			return Add((Controls.lanvariaBoxDiagramm)value);
		}

		void IList.Insert(int index, object value) {
			if(value == null) { 
				throw new System.ArgumentNullException();
			}
			
			if(!(value is Controls.lanvariaBoxDiagramm)) { 
				throw new System.ArgumentException();
			}
			Insert(index, (Controls.lanvariaBoxDiagramm)value);
		}

		public void Insert(int index, Controls.lanvariaBoxDiagramm value) {
			if(value == null) { 
				throw new System.ArgumentNullException();
			}
			else
			{
				list.Insert(index, value);
			}
		}

		void IList.Remove(object value) {
			if(value == null) { 
				throw new System.ArgumentNullException();
			}
			
			if(!(value is Controls.lanvariaBoxDiagramm)) { 
				throw new System.ArgumentException();
			}
			
			Remove((Controls.lanvariaBoxDiagramm)value);
		}

		public void Remove(Controls.lanvariaBoxDiagramm value) {
			if(value == null) {
				throw new System.ArgumentNullException();
			}
			else
			{
				// The value is disposed before removal, whether or not the list actually holds it.
				value.Dispose();
				list.Remove(value);
			}
		}

		/// <summary>
		/// Unlike Remove, this drops the entry without disposing it.
		/// </summary>
		public void RemoveAt(int index) {
			list.RemoveAt(index);
		}

		bool IList.Contains(object value) {
			if(value == null) { 
				return false;
			}
			
			// Null answers false above, but a non-null value of another type throws instead.
			if(!(value is Controls.lanvariaBoxDiagramm)) { 
				throw new System.ArgumentException(); 
			}
			return Contains((Controls.lanvariaBoxDiagramm)value);
		}

		public bool Contains(Controls.lanvariaBoxDiagramm value) {
			if(value == null) { 
				return false;
			}
			else
			{
				return list.Contains(value);
			}
		}
		
		public void Clear()
		{
			Controls.lanvariaBoxDiagramm iconGraph = new Controls.lanvariaBoxDiagramm();
			// Doing i-- and then i++ leaves i at 0, so each pass handles the current first item.
			// Removal shrinks Count, and the loop ends once the list is empty. With three items,
			// for example, three passes each dispose and remove index 0.
			for (int i=0; i<list.Count; i--, i++)
			{
				iconGraph = list[i] as Controls.lanvariaBoxDiagramm;
				iconGraph.Dispose();
				list.Remove(iconGraph);
			}
		}
		int IList.IndexOf(object value) {
			if(value == null) { 
				return -1;
			}
			
			if(!(value is Controls.lanvariaBoxDiagramm)) {
				throw new System.ArgumentException();
			}
			
			return IndexOf((Controls.lanvariaBoxDiagramm)value);
		}

		public int IndexOf(Controls.lanvariaBoxDiagramm value) {
			if(value == null) { 
				return -1;
			}
			else
			{
				return list.IndexOf(value);
			}
		}

		object IList.this[int index] { 
			get {
				// The get needs no type check, because every setter only stores lanvariaBoxDiagramm
				// instances.
				return this[index];
			}	
			set {
				if(value == null) {
					throw new System.ArgumentNullException();
				}
				else if(!(value is Controls.lanvariaBoxDiagramm)) {
					throw new System.ArgumentException();
				}
				this[index] = (Controls.lanvariaBoxDiagramm)value; }
		}

		public Controls.lanvariaBoxDiagramm this[int index] {
			get { return (Controls.lanvariaBoxDiagramm)list[index]; }
			set {
				if(value == null) {
					throw new System.ArgumentNullException();
				}
				else
				{
					// Replacing an entry does not dispose the item it overwrites.
					list[index] = value;
				}
			}
		}
		

		public bool IsFixedSize { 
			get { 
				return false;
			}
		}

		public bool IsReadOnly { 
			get { 
				return false;
			}
		}

		public bool IsSynchronized { 
			get { 
				return list.IsSynchronized;
			}
		}

		public int Count { 
			get { 
				return list.Count;
			}
		}

		public void CopyTo(System.Array array, int index) {
			list.CopyTo(array, index);
		}
		
		public object SyncRoot { 
			get { 
				return list.SyncRoot;
			}
		}

		/// <summary>
		/// Returns the ArrayList's own enumerator, so changing the collection while enumerating
		/// invalidates it as ArrayList does.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return list.GetEnumerator();
		}
    }
}
