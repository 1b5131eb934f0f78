/*
 * Holds one tree node: its ID, the ID of its parent (Guid.Empty for a root), display text and
 * colours, state flags, and a Child collection of its direct children. RebuildParents refills
 * Child from the collection that holds this node, so ParentCollection must be set before it runs;
 * TreeItemCollection.Add sets it.
 */
using System;

namespace galriTra.Controls
{
	public class TreeItemInfo
	{

		#region тупопроцедура пересоздания потомков
		/// <summary>
		/// тупопроцедура пересоздания потомков
		/// </summary>
		public void RebuildParents()
		{
			// пересоздаем потомков
			m_Child.Clear();
			for( int i = 0; i < m_ParentCollection.Count; i++ )
			{
				// Children keep the order they have in the owning collection.
				if ( m_ParentCollection[i].Parent == ID )
				{
					// AddChild is used rather than Add, so the child's ParentCollection stays the
					// owning list and no further rebuild is started.
					m_Child.AddChild( m_ParentCollection[i] );
				}
			}
		}
		#endregion

		#region Propertyes
		public TreeItemCollection Child
		{
			get { return m_Child; }
		}


		public TreeItemCollection ParentCollection
		{
			set { m_ParentCollection = value; }
		}

		#endregion

		#region Variables
		public Guid ID = Guid.Empty;
		public Guid Parent = Guid.Empty;
		public string Text = "";
		public string SubText = "";
		public System.Drawing.Color Color = System.Drawing.Color.FromArgb( 185, 214, 153 );
		public System.Drawing.Color ForeColor = System.Drawing.Color.Black;
		public bool Selected = false;
		public bool Checked = false;
		public bool Opened = true;
		public bool Visible = true;
		public object Tag = null;

		/// <summary>
		/// Each node owns its own Child collection; the items in it are the same objects held by
		/// the owning collection.
		/// </summary>
		private TreeItemCollection m_Child = new TreeItemCollection();

		// ссылки на список, который содержит текущий объект
		private TreeItemCollection m_ParentCollection;


		#endregion
	}
}
