/*
 * A ListBox that paints its own rows, stacking each BarContainer by its TotalHeight. It asks
 * OnDrawItem to draw only rows that cross the clip rectangle, then fills the space left below them
 * with white. Hovered and active items are static members of BarContainer, and setting either
 * through this control repaints it right away.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Data;
using lanvaria;
using lanvaria.Client;
using lanvaria.Client.Phone;

namespace galriTra.Controls
{
	public class BarListBox : ListBox
	{
		public BarListBox()
		{
			// Opaque skips the background erase, so OnPaint must cover every pixel itself,
			// including the white fill below the rows.
			SetStyle(ControlStyles.UserPaint|ControlStyles.Opaque,true);
		}

		public BarContainer HoveredItem
		{
			get { return BarContainer.HoveredItem; }
			set
			{
				BarContainer.HoveredItem = value;
				Invalidate();
				Refresh();
			}
		}

		public BarContainer ActiveItem
		{
			get { return BarContainer.ActiveItem; }
			set
			{
				BarContainer.ActiveItem = value;
				Invalidate();
				Refresh();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			
			Rectangle r,rIntersect;
			int top = 0;

			int width = ClientRectangle.Width;

			for(int i = 0; i< Items.Count; i++)
			{
				BarContainer b = Items[i] as BarContainer;
				// Rows stack by height: heights 20 and 30 give rows spanning y 0–20 and 20–50.
				r = new Rectangle(0,top,width,b.TotalHeight);
				top += b.TotalHeight;
				
				rIntersect = r;

				if(rIntersect.IntersectsWith(e.ClipRectangle))
				{
					DrawItemEventArgs item = new DrawItemEventArgs(e.Graphics, Font, r, i, DrawItemState.None);
					OnDrawItem(item);
				}
			}

			r = new Rectangle(0, top, ClientRectangle.Width, ClientRectangle.Height - top);
                
			if(r.IntersectsWith(e.ClipRectangle))
			{
				r.Intersect(e.ClipRectangle);
				e.Graphics.FillRectangle(Brushes.White, r);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);

			for(int i = 0; i< Items.Count; i++)
			{
				BarContainer b = Items[i] as BarContainer;
				if(b.UserControl != null)
				{					
					// Each embedded UserControl is stretched to the list's new width so it keeps
					// spanning its row.
					b.UserControl.Width = this.Width;
				}
			}
		}
	}
}
