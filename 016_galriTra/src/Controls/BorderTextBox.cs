/*
 * Draws its own one-pixel rectangular border and hosts a borderless multiline TextBox inside it.
 * Text, colors, focus, selection and read-only state are forwarded to that inner box. A resize
 * recomputes the inner box's bounds from the margins and repaints the border, and setting
 * BorderColor updates the pen that OnPaint draws with.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace galriTra.Controls 
{
	public class BorderTextBox : Control
	{
		private System.Windows.Forms.TextBox txt = new TextBox();
		private Pen m_BorderPen = new Pen(Color.Black, 1f);
		private int LeftMargin = 2; 
		private int TopMargin = 1; 
		private int RightMargin = 2;
		private int BottomMargin = 1;
		private Color m_BorderColor = Color.Black;
		public BorderTextBox()
		{

			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			m_BorderPen.Color = BorderColor;
			this.BackColor = Color.White;

			txt.Text = this.Text;
			txt.BorderStyle = BorderStyle.None;
			txt.Multiline = true;
			// These first bounds ignore the margins; OnResize applies them once the control gets
			// its real size.
			txt.Bounds = new Rectangle(1,1,this.Width - 2, this.Height - 2);
			txt.BackColor = BackColor;
			txt.Parent = this;
			txt.Visible = true;
			txt.TabStop = false;
			this.Font = new Font(this.Font.FontFamily, 11F, GraphicsUnit.Pixel);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(this.BackColor);
			// Width - 1 and Height - 1 keep the right and bottom edges of the one-pixel pen inside
			// the client area.
			e.Graphics.DrawRectangle(m_BorderPen, 0, 0, this.Width - 1, this.Height - 1);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			m_BorderPen.Dispose();
			txt.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Example: a 100x20 control gives inner bounds (3, 2, 94, 16), which is one pixel of
			// border plus each margin on every side.
			txt.Bounds = new Rectangle(1 + LeftMargin,1 + TopMargin,this.Width - 2 - LeftMargin - RightMargin, this.Height - 2 - TopMargin - BottomMargin);
			this.Invalidate();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			txt.BackColor = this.BackColor;
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged (e);
			txt.ForeColor = this.ForeColor;
		}

		public override string Text 
		{
			get 
			{
				return txt.Text;
			}
			set 
			{
				// A null value becomes an empty string in the inner box.
				if(value != null)
					txt.Text = value;
				else
					txt.Text = "";
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			// Focus on the outer control is handed on so that typing reaches the inner box.
			txt.Focus();
		}

		public void SelectAll()
		{
			txt.SelectAll();
		}

		public void Select(int start, int length)
		{
			txt.Select(start, length);
		}

		public bool ReadOnly 
		{ 
			get{ return txt.ReadOnly; }
			set{ txt.ReadOnly = value; }
		}

		[Category("Appearance")]
		public Color BorderColor 
		{
			get
			{
				return m_BorderColor;
			}
			set
			{
				// The pen and its backing field take the same value, and Invalidate repaints the
				// border in the new color.
				m_BorderPen.Color = m_BorderColor = value;
				this.Invalidate();
			}
		}
	}

}
