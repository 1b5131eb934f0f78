using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public partial class OGrid2
	{
		/// <summary>What a handler drawing an item of a combo box editor's list gets: the item, where and how to draw it.</summary>
		public class ListBoxDrawItemEventArgs : EventArgs
		{
			public ListBoxDrawItemEventArgs(Graphics graphics, Rectangle bounds, object item, DrawItemState state)
			{
				Graphics = graphics;
				Bounds = bounds;
				Item = item;
				State = state;
				Cache = new GraphicsCache();
			}

			public Graphics Graphics { get; private set; }
			public Rectangle Bounds { get; private set; }
			public object Item { get; private set; }
			public DrawItemState State { get; private set; }
			public GraphicsCache Cache { get; private set; }
			/// <summary>Set when the handler has drawn the item itself.</summary>
			public bool Handled { get; set; }
		}
	}
}
