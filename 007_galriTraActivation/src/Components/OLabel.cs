/*
 * A Label that paints itself. With NoWrap on, it draws Text in one DrawString call across the
 * client area, using CGraphicA.SF_NearNear_dots and the ForeColor; with NoWrap off, the base Label
 * paints. The TextRendering hint is applied in both cases.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace galriTra.Activation.Components
{
	public class OLabel : System.Windows.Forms.Label
	{
		public OLabel()
		{
			this.SetStyle(ControlStyles.UserPaint			|
				ControlStyles.Selectable						|
				ControlStyles.UserMouse						|
				ControlStyles.AllPaintingInWmPaint				|
				ControlStyles.DoubleBuffer, true);
			this.Font = CGraphicA.GetFont(CGraphicA.DefaultFontSize);
		}
		bool m_NoWrap = false;
		System.Drawing.Text.TextRenderingHint m_TextRendering = CGraphicA.CurrentTextRendering;
		/// <summary>
		/// The TextRendering and NoWrap setters do not invalidate the control, so a change shows at
		/// the next repaint.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.TextRenderingHint = m_TextRendering;
			if(this.m_NoWrap) {
				StringFormat sf = CGraphicA.SF_NearNear_dots;
				// A new brush is made on each paint and disposed right after the draw.
				Brush br = new SolidBrush(this.ForeColor);
                e.Graphics.DrawString(Text , Font , br , ClientRectangle , sf );
				br.Dispose();
    		}else{
				base.OnPaint (e);
			}
		}
		#region Dop Methods
		[DefaultValue (typeof(System.Drawing.Text.TextRenderingHint), "ClearTypeGridFit")]
		[Category("Appearance")]
		public System.Drawing.Text.TextRenderingHint TextRendering {
			set {this.m_TextRendering = value;}
			get {return this.m_TextRendering;}
		}
		
		[Category("Appearance")]
		[DefaultValue(false)]
		public bool NoWrap {
			get { return m_NoWrap;	}
			set	{	m_NoWrap = value; }
		}
		#endregion
	}
}
