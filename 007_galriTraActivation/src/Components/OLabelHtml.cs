/*
 * Shows Text through a CGraphicA.LinkText object set to HTMLOnly, and keeps the control's text,
 * font, colors and size in step with it. Each paint hands it the event's Graphics, can fit the
 * control height to the text, draws, then clears the Graphics. Mouse moves hit-test links to
 * switch a hand cursor and a title tooltip, and a click on a link raises LinkClick with its
 * position, href and title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
	public class OLabelHtml : System.Windows.Forms.UserControl
	{
		CGraphicA.LinkText lt = new CGraphicA.LinkText();
		private System.Windows.Forms.ToolTip hint;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public OLabelHtml()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.TabStop = false;

			this.SetStyle(ControlStyles.UserPaint						|
				ControlStyles.ResizeRedraw						|
				ControlStyles.AllPaintingInWmPaint				|
				ControlStyles.DoubleBuffer, true);
			
			lt.HTMLOnly = true;
			lt.Font = this.Font;
			// The tooltip appears 50 ms after the pointer rests, so link titles show almost at
			// once.
			hint.InitialDelay = 50;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.hint = new System.Windows.Forms.ToolTip(this.components);
			// 
			// OLabelHtml
			// 
			this.Name = "OLabelHtml";
			this.Size = new System.Drawing.Size(272, 96);

		}
		#endregion
		#region Dop Methods
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public override string Text {
			get {
				return base.Text; 
			}
			set {
				base.Text = value;
				lt.Text = value;
				this.Invalidate();
			}
		}

		#region public Font Font {...}
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Visible), Browsable (true)]
		public override  Font Font		{
			get { return base.Font;								}
			set{
				base.Font = value;
				lt.Font = base.Font;
				this.Invalidate();
			}
		}
		#endregion
		bool m_AutoHeight = false;

		public bool AutoHeight { 
			get { return m_AutoHeight;	}
			set	{	
				// An equal value returns early, and only switching on triggers a repaint, which is
				// where the height is fitted. Switching off keeps the last fitted height.
				if(m_AutoHeight == value) return;
				m_AutoHeight = value;
				if(m_AutoHeight) {
					this.Invalidate();
				}
			}
		}

		public override System.Drawing.Color ForeColor {
			set {
				base.ForeColor = value;
				lt.ColorDefaultText = value;

				this.Invalidate();
			}
			get { 
				return base.ForeColor; 
			}
		}
		
		[Category("Appearance")]
		public System.Drawing.Color LinkColor {
			get { return lt.ColorDefaultLink;}
			set { lt.ColorDefaultLink = value; this.Invalidate(); }
		}

		public int RealHeight {
			get {
				int th = (int)Math.Ceiling(lt.TextHeight());
				return th;
			}
		}
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			// The layout area is inset by one pixel on each side, so the designer size 272x96
			// gives the rectangle (1, 1, 270, 94).
			lt.Rectangle = new Rectangle(1,1,this.Width-2,this.Height-2);
		}
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			lt.Graphics = e.Graphics;
			// The height is fitted here by truncating the measured height, so 37.6 gives 37, while
			// RealHeight rounds up to 38. Changing Height triggers OnResize, which recomputes the
			// layout rectangle.
			if(this.m_AutoHeight) {
				int th = (int)lt.TextHeight();
				if(this.Height != th) {
					this.Height = th;
				}
			}
			// Any exception from drawing is swallowed. The Graphics reference is then cleared
			// because it is valid only during this paint event.
			try
			{
				lt.Draw();
			}
			catch {}
			lt.Graphics = null;
		}
		private string hintTitle = "";
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			string href = "";
			string title = "";
			if(lt.IsLink(e.X,e.Y,ref href,ref title))
			{
				// The tooltip is reset only when the title differs from the last one shown. An
				// empty title leaves the tooltip as it was, though the cursor still turns to a
				// hand.
				if(title != "" && (this.hintTitle != title)) {this.hintTitle = title;this.hint.SetToolTip(this,title);this.hint.Active = true;}
				ClientStatic.CursorSetToControl(Cursors.Hand,this);
			}
			else
			{
				this.hintTitle = ""; this.hint.Active = false;
				ClientStatic.CursorClearToControl(this);
			}
		}
		public class LinkEventArgs {public int X; public int Y; public string Href=""; public string Title = "";}
		public delegate void LinkClickHandler(object sender,LinkEventArgs e);
		public event LinkClickHandler LinkClick;
		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
			string href = "";
			string title = "";
			// Click arguments carry no coordinates, so the current cursor position is mapped into
			// client space and hit-tested again.
			Point pnt = this.PointToClient(System.Windows.Forms.Cursor.Position);
			if(lt.IsLink(pnt.X, pnt.Y ,ref href, ref title))
			{
				this.hintTitle = ""; this.hint.Active = false;
				if(this.LinkClick != null)
				{
					LinkEventArgs le = new LinkEventArgs();
					le.X = pnt.X;
					le.Y = pnt.Y;
					le.Href = href;
					le.Title = title;
					this.LinkClick.Invoke(this,le);
				}
			}
		}
		#endregion
	}
}
