using System;
using System.Collections;
using System.Drawing;

namespace galriTra.Controls
{
	/// <summary>
	/// An item of lanvariaTreeSimple: its text, state and place in the hierarchy.
	/// </summary>
	public class TreeSimpleItemInfo
	{
		public string Text = "";
		public string SubText = "";
		public object Tag = null;
		public Color ForeColor = Color.Black;
		/// <summary>The item's text colour (ForeColor).</summary>
		public Color Color { get { return ForeColor; } set { ForeColor = value; } }
		public bool Gray = false;
		public bool Selected = false;
		public bool Checked = false;
		public bool Enabled = true;
		public bool Visible = true;
		public bool Opened = false;
		public TreeSimpleItemInfo Parent = null;
		public lanvariaTreeSimple ParentTree = null;
		public TreeSimpleItemCollection Children;

		public TreeSimpleItemInfo()
		{
			Children = new TreeSimpleItemCollection(this);
		}

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// A list of tree items. The tree's Items is the flat list of all its items (roots have a null
	/// Parent); an item's Children are its own: one added there gets the item as Parent and is listed
	/// in its ParentTree's Items too, one removed leaves them.
	/// </summary>
	public class TreeSimpleItemCollection : CollectionBase
	{
		private readonly TreeSimpleItemInfo m_Owner;

		public TreeSimpleItemCollection() { }

		public TreeSimpleItemCollection(TreeSimpleItemInfo owner) { m_Owner = owner; }

		protected override void OnInsertComplete(int index, object value)
		{
			if (m_Owner == null) return;
			TreeSimpleItemInfo item = (TreeSimpleItemInfo)value;
			item.Parent = m_Owner;
			if (item.ParentTree != null) item.ParentTree.Items.Add(item);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			TreeSimpleItemInfo item = (TreeSimpleItemInfo)value;
			if (m_Owner != null && item.ParentTree != null) item.ParentTree.Items.Remove(item);
		}

		protected override void OnClear()
		{
			for (int i = Count - 1; i >= 0; i--) OnRemoveComplete(i, InnerList[i]);
		}

		public TreeSimpleItemInfo this[int index]
		{
			get { return (TreeSimpleItemInfo)List[index]; }
			set { List[index] = value; }
		}

		public int Add(TreeSimpleItemInfo item)
		{
			return List.Add(item);
		}

		public void AddRange(TreeSimpleItemInfo[] items)
		{
			foreach (TreeSimpleItemInfo item in items) List.Add(item);
		}

		public void Insert(int index, TreeSimpleItemInfo item)
		{
			List.Insert(index, item);
		}

		public void Remove(TreeSimpleItemInfo item)
		{
			List.Remove(item);
		}

		public bool Contains(TreeSimpleItemInfo item)
		{
			return List.Contains(item);
		}

		public int IndexOf(TreeSimpleItemInfo item)
		{
			return List.IndexOf(item);
		}

		/// <summary>
		/// Sorts the items, and each item's children, by text.
		/// </summary>
		public void SortByName()
		{
			InnerList.Sort(new TextComparer());
			foreach (TreeSimpleItemInfo item in InnerList) item.Children.SortByName();
		}

		public void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}

		private class TextComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((TreeSimpleItemInfo)x).Text, ((TreeSimpleItemInfo)y).Text, StringComparison.CurrentCultureIgnoreCase);
			}
		}
	}
}
