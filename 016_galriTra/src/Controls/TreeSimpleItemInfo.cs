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
		public TreeSimpleItemCollection Children = new TreeSimpleItemCollection();

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// A list of tree items; the tree's Items holds the roots (items whose Parent is null).
	/// </summary>
	public class TreeSimpleItemCollection : CollectionBase
	{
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
