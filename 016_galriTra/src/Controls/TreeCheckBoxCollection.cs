/*
 * Keeps the tree's row controls in an ArrayList and turns each row's events into index-based
 * events for the owner. Add, Insert and both indexer setters subscribe the collection's private
 * relay methods to the row's five events. Each relay looks up the row's current position with
 * IndexOf when the event fires and forwards that position. The untyped IList members check the
 * argument type and then call the typed members, so they share the same subscription path. Row
 * clicks surface as OnNodeSelect, and when there is no can-check listener the check is allowed.
 */
using System;
using System.Collections;
using galriTra.Controls.Tree;
namespace galriTra.Controls
{
	/// <summary>
	/// Index is the row's position in the collection at the moment the event fires.
	/// </summary>
	public delegate void NodeSelect(int Index);

	public delegate void NodeDblClick(int Index);

	public delegate void NodeCheck(int index, bool Value);

	public delegate void NodeExpand(int index, bool Value);

	/// <summary>
	/// Returning false cancels the check toggle on that row.
	/// </summary>
	public delegate bool NodeCanCheck(int index, bool Value);

	public class TreeCheckBoxCollection : IList, ICollection, IEnumerable
	{
		/// <summary>
		/// Holds only lanvariaTreeCheckBox items; every member that stores an item rejects null,
		/// and the IList ones also reject other types.
		/// </summary>
		private ArrayList list;

		private NodeSelect nodeSelectHandler;

		private NodeDblClick nodeDblClickHandler;

		private NodeCheck nodeCheckHandler;

		private NodeExpand nodeExpandHandler;

		private NodeCanCheck nodeCanCheckHandler;

		public TreeCheckBoxCollection()
		{
			// The initial capacity of 100 only reserves space; Count starts at 0.
			list = new ArrayList(100);
		}

		/// <summary>
		/// Returns the index from ArrayList.Add, which is the Count before the call.
		/// </summary>
		public int Add(lanvariaTreeCheckBox value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			// Add, Insert and the indexer setter subscribe to the node's events.
			value.OnNodeClick += value_OnNodeClick;
			value.OnNodeDblClick += value_OnNodeDblClick;
			value.OnNodeCheck += value_OnNodeCheck;
			value.OnNodeExpand += value_OnNodeExpand;
			value.OnNodeCanCheck += value_OnNodeCanCheck;
			return list.Add(value);
		}

		/// <summary>
		/// Same CompareExchange retry pattern as the row control's events, so concurrent
		/// subscribers are not lost.
		/// </summary>
		public event NodeCheck OnNodeCheck
		{
			add
			{
				NodeCheck onNodeCheck;
				NodeCheck nodeCheck = nodeCheckHandler;
				do
				{
					onNodeCheck = nodeCheck;
					NodeCheck updated = (NodeCheck)Delegate.Combine(onNodeCheck, value);
					nodeCheck = System.Threading.Interlocked.CompareExchange(ref nodeCheckHandler, updated, onNodeCheck);
				}
				while (nodeCheck != onNodeCheck);
			}
			remove
			{
				NodeCheck onNodeCheck;
				NodeCheck nodeCheck = nodeCheckHandler;
				do
				{
					onNodeCheck = nodeCheck;
					NodeCheck updated = (NodeCheck)Delegate.Remove(onNodeCheck, value);
					nodeCheck = System.Threading.Interlocked.CompareExchange(ref nodeCheckHandler, updated, onNodeCheck);
				}
				while (nodeCheck != onNodeCheck);
			}
		}

		public event NodeSelect OnNodeSelect
		{
			add
			{
				NodeSelect onNodeSelect;
				NodeSelect nodeSelect = nodeSelectHandler;
				do
				{
					onNodeSelect = nodeSelect;
					NodeSelect updated = (NodeSelect)Delegate.Combine(onNodeSelect, value);
					nodeSelect = System.Threading.Interlocked.CompareExchange(ref nodeSelectHandler, updated, onNodeSelect);
				}
				while (nodeSelect != onNodeSelect);
			}
			remove
			{
				NodeSelect onNodeSelect;
				NodeSelect nodeSelect = nodeSelectHandler;
				do
				{
					onNodeSelect = nodeSelect;
					NodeSelect updated = (NodeSelect)Delegate.Remove(onNodeSelect, value);
					nodeSelect = System.Threading.Interlocked.CompareExchange(ref nodeSelectHandler, updated, onNodeSelect);
				}
				while (nodeSelect != onNodeSelect);
			}
		}

		public event NodeDblClick OnNodeDblClick
		{
			add
			{
				NodeDblClick onNodeDblClick;
				NodeDblClick nodeDblClick = nodeDblClickHandler;
				do
				{
					onNodeDblClick = nodeDblClick;
					NodeDblClick updated = (NodeDblClick)Delegate.Combine(onNodeDblClick, value);
					nodeDblClick = System.Threading.Interlocked.CompareExchange(ref nodeDblClickHandler, updated, onNodeDblClick);
				}
				while (nodeDblClick != onNodeDblClick);
			}
			remove
			{
				NodeDblClick onNodeDblClick;
				NodeDblClick nodeDblClick = nodeDblClickHandler;
				do
				{
					onNodeDblClick = nodeDblClick;
					NodeDblClick updated = (NodeDblClick)Delegate.Remove(onNodeDblClick, value);
					nodeDblClick = System.Threading.Interlocked.CompareExchange(ref nodeDblClickHandler, updated, onNodeDblClick);
				}
				while (nodeDblClick != onNodeDblClick);
			}
		}

		public event NodeExpand OnNodeExpand
		{
			add
			{
				NodeExpand onNodeExpand;
				NodeExpand nodeExpand = nodeExpandHandler;
				do
				{
					onNodeExpand = nodeExpand;
					NodeExpand updated = (NodeExpand)Delegate.Combine(onNodeExpand, value);
					nodeExpand = System.Threading.Interlocked.CompareExchange(ref nodeExpandHandler, updated, onNodeExpand);
				}
				while (nodeExpand != onNodeExpand);
			}
			remove
			{
				NodeExpand onNodeExpand;
				NodeExpand nodeExpand = nodeExpandHandler;
				do
				{
					onNodeExpand = nodeExpand;
					NodeExpand updated = (NodeExpand)Delegate.Remove(onNodeExpand, value);
					nodeExpand = System.Threading.Interlocked.CompareExchange(ref nodeExpandHandler, updated, onNodeExpand);
				}
				while (nodeExpand != onNodeExpand);
			}
		}

		public event NodeCanCheck OnNodeCanCheck
		{
			add
			{
				NodeCanCheck onNodeCanCheck;
				NodeCanCheck nodeCanCheck = nodeCanCheckHandler;
				do
				{
					onNodeCanCheck = nodeCanCheck;
					NodeCanCheck updated = (NodeCanCheck)Delegate.Combine(onNodeCanCheck, value);
					nodeCanCheck = System.Threading.Interlocked.CompareExchange(ref nodeCanCheckHandler, updated, onNodeCanCheck);
				}
				while (nodeCanCheck != onNodeCanCheck);
			}
			remove
			{
				NodeCanCheck onNodeCanCheck;
				NodeCanCheck nodeCanCheck = nodeCanCheckHandler;
				do
				{
					onNodeCanCheck = nodeCanCheck;
					NodeCanCheck updated = (NodeCanCheck)Delegate.Remove(onNodeCanCheck, value);
					nodeCanCheck = System.Threading.Interlocked.CompareExchange(ref nodeCanCheckHandler, updated, onNodeCanCheck);
				}
				while (nodeCanCheck != onNodeCanCheck);
			}
		}

		/// <summary>
		/// The node's events are subscribed here, as in Add.
		/// </summary>
		public void Insert(int index, lanvariaTreeCheckBox value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			// Inserting shifts later rows up by one. Because the relays call IndexOf when an event
			// fires, they report the new positions.
			list.Insert(index, value);
			value.OnNodeClick += value_OnNodeClick;
			value.OnNodeDblClick += value_OnNodeDblClick;
			value.OnNodeCheck += value_OnNodeCheck;
			value.OnNodeExpand += value_OnNodeExpand;
			value.OnNodeCanCheck += value_OnNodeCanCheck;
		}

		public void Remove(lanvariaTreeCheckBox value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			// Removes the first matching reference; ArrayList.Remove ignores a row that is not in
			// the list.
			list.Remove(value);
		}

		public void RemoveAt(int index)
		{
			// ArrayList throws ArgumentOutOfRangeException when index is outside 0 to Count - 1.
			list.RemoveAt(index);
		}

		public bool Contains(lanvariaTreeCheckBox value)
		{
			// Null gives false rather than an exception.
			if (value == null)
			{
				return false;
			}
			return list.Contains(value);
		}

		public void Clear()
		{
			list.Clear();
		}

		public int IndexOf(lanvariaTreeCheckBox value)
		{
			// Null gives -1; otherwise the result is the position of the first matching reference,
			// or -1 when there is none.
			if (value == null)
			{
				return -1;
			}
			return list.IndexOf(value);
		}

		public lanvariaTreeCheckBox this[int index]
		{
			get
			{
				// The cast holds because every storing path accepts only rows.
				return (lanvariaTreeCheckBox)list[index];
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				// The replaced node loses its subscriptions, and the new node gets them.
				lanvariaTreeCheckBox oldValue = (lanvariaTreeCheckBox)list[index];
				oldValue.OnNodeClick -= value_OnNodeClick;
				oldValue.OnNodeDblClick -= value_OnNodeDblClick;
				oldValue.OnNodeCheck -= value_OnNodeCheck;
				oldValue.OnNodeExpand -= value_OnNodeExpand;
				oldValue.OnNodeCanCheck -= value_OnNodeCanCheck;
				value.OnNodeClick += value_OnNodeClick;
				value.OnNodeDblClick += value_OnNodeDblClick;
				value.OnNodeCheck += value_OnNodeCheck;
				value.OnNodeExpand += value_OnNodeExpand;
				value.OnNodeCanCheck += value_OnNodeCanCheck;
				list[index] = value;
			}
		}

		/// <summary>
		/// The synchronisation members pass through to the inner ArrayList.
		/// </summary>
		public bool IsSynchronized => list.IsSynchronized;

		public int Count => list.Count;

		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		public object SyncRoot => list.SyncRoot;

		public IEnumerator GetEnumerator()
		{
			// Enumerates the inner list directly, so changing the collection during enumeration
			// makes the ArrayList enumerator throw.
			return list.GetEnumerator();
		}

		public bool IsReadOnly => false;

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				if (!(value is lanvariaTreeCheckBox))
				{
					throw new ArgumentException();
				}
				this[index] = (lanvariaTreeCheckBox)value;
			}
		}

		void IList.Insert(int index, object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			if (!(value is lanvariaTreeCheckBox))
			{
				throw new ArgumentException();
			}
			Insert(index, (lanvariaTreeCheckBox)value);
		}

		void IList.Remove(object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			if (!(value is lanvariaTreeCheckBox))
			{
				throw new ArgumentException();
			}
			Remove((lanvariaTreeCheckBox)value);
		}

		/// <summary>
		/// Null yields false, but a non-null value of another type throws ArgumentException.
		/// </summary>
		bool IList.Contains(object value)
		{
			if (value == null)
			{
				return false;
			}
			if (!(value is lanvariaTreeCheckBox))
			{
				throw new ArgumentException();
			}
			return Contains((lanvariaTreeCheckBox)value);
		}

		int IList.IndexOf(object value)
		{
			if (value == null)
			{
				return -1;
			}
			if (!(value is lanvariaTreeCheckBox))
			{
				throw new ArgumentException();
			}
			return IndexOf((lanvariaTreeCheckBox)value);
		}

		int IList.Add(object value)
		{
			// There is no separate null check here: the is-test is false for null, so null raises
			// ArgumentException rather than the typed Add's ArgumentNullException.
			if (!(value is lanvariaTreeCheckBox))
			{
				throw new ArgumentException();
			}
			return Add((lanvariaTreeCheckBox)value);
		}

		public bool IsFixedSize => false;

		/// <summary>
		/// Each relay turns the sending row into its current index; all five relays follow this
		/// shape.
		/// </summary>
		private void value_OnNodeCheck(lanvariaTreeCheckBox s, bool Value)
		{
			if (nodeCheckHandler != null)
			{
				nodeCheckHandler(IndexOf(s), Value);
			}
		}

		private void value_OnNodeExpand(lanvariaTreeCheckBox s, bool Value)
		{
			if (nodeExpandHandler != null)
			{
				nodeExpandHandler(IndexOf(s), Value);
			}
		}

		private void value_OnNodeClick(lanvariaTreeCheckBox s)
		{
			if (nodeSelectHandler != null)
			{
				nodeSelectHandler(IndexOf(s));
			}
		}

		private void value_OnNodeDblClick(lanvariaTreeCheckBox s)
		{
			if (nodeDblClickHandler != null)
			{
				nodeDblClickHandler(IndexOf(s));
			}
		}

		private bool value_OnNodeCanCheck(lanvariaTreeCheckBox s, bool Value)
		{
			// With no listener the method returns true, so the row goes ahead with the toggle.
			if (nodeCanCheckHandler == null)
			{
				return true;
			}
			return nodeCanCheckHandler(IndexOf(s), Value);
		}
	}
}
