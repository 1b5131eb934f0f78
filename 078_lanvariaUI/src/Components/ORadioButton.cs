/*
 * A custom-drawn radio button. Mouse handlers track whether the pointer is over the control and
 * whether the left button is pressed. Releasing the left button inside the control sets Checked,
 * which unchecks every other ORadioButton under the same parent and raises CheckedChanged. OnPaint
 * copies the current state into a CRadioButtonProperties and passes it to the static
 * DrawRadioButton, then draws Text and an optional bracketed Subtext to the right of the circle.
 * Property setters and state changes call Invalidate so the next paint shows them.
 */
using System.Drawing;
using System;
using System.Windows.Forms;
using lanvaria;
using lanvaria.UI.Classes;
using System.ComponentModel.Design;

namespace lanvaria.UI.Components
{
    /// <summary>
    /// Control for UI
    /// </summary>
	public class ORadioButton : Control
	{
        #region Header
		/// <summary>
		/// Snapshot of drawing state for DrawRadioButton; client is the square the circle is drawn
		/// in.
		/// </summary>
		public class CRadioButtonProperties {
			public bool Checked   =  false;
			public bool Hover     =  false;
			public bool Down      =  false;
            public Rectangle client 
                                  =  new Rectangle(0,0,15,15);
            public Color BoxColor =  Color.FromArgb(20,20,20);
			public float Diam     = 3.0f;
		}
		
		private bool m_Checked = false;
		private bool down = false;
		private bool hover = false;
		private int m_BoxSize = 15;
		private Color m_BoxColor = Color.FromArgb(20,20,20);
        private string m_Subtext = "";
        private Font m_SubTextFont = CStatic.GetFont(11f);
		#endregion
		
		#region CNew
		/// <summary>
		/// Конструктор
		/// </summary>
		public ORadioButton(){
			// ResizeRedraw is needed because the circle is centred on Height and the text area
			// depends on Width.
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.DoubleBuffered = true;
		}
		#endregion
		
		#region Свойства
		/// <summary>
		/// Размер бокса
		/// </summary>
		public int BoxSize {
			get { return m_BoxSize; }
			set {
				// BoxSize sets both sides of the circle and, in OnPaint, where the text starts
				// (BoxSize + 5).
				if (m_BoxSize != value) {
					m_BoxSize = value;
					this.Invalidate();
				}
			}
		}	
		
		/// <summary>
		/// Цвет бокса
		/// </summary>
		public Color BoxColor {
			get { return m_BoxColor; }
			set { 
				if (m_BoxColor != value) {
					m_BoxColor = value;
					this.Invalidate();
				}
			}	
		}
		
		/// <summary>
		/// Вызывается при изменении Checked
		/// </summary>
		public event EventHandler CheckedChanged;
		/// <summary>
		/// Выбрана или нет
		/// </summary>
		public bool Checked {
			get { return m_Checked; }
			set {
				// Setting Checked from code does not raise CheckedChanged; only OnMouseUp raises
				// it.
				if (m_Checked!=value) {
					m_Checked = value;
					// Each sibling's setter receives false, so it clears nothing further. Only
					// direct children of the same Parent form a group, and a button with no Parent
					// clears nothing.
					if (value && this.Parent!=null) {
						// Снимаем выбор с остальных построенных кнопок
						foreach (Control x in this.Parent.Controls)
							if (x is ORadioButton && x!=this)
								(x as ORadioButton).Checked = false;
					}
					Invalidate();
				}
			}
		}


        /// <summary>
        /// Дополнительный текст в скобках
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public string Subtext {
            get { return m_Subtext; }
            set {
                if (m_Subtext != value) {
                    m_Subtext = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// May be set to null; OnPaint then skips drawing the subtext.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public Font SubTextFont {
            get { return m_SubTextFont;}
            set { 
                if (m_SubTextFont !=value) {
                    m_SubTextFont = value;
                    Invalidate();
                }
            }
        }
		#endregion
		
		#region События
		/// <summary>
		/// Нажатие мыши
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e){
			base.OnMouseDown(e);
			// A press counts only for the left button inside the client area, and it is ignored
			// while a press is already tracked.
			if (!down && e.Button==MouseButtons.Left) {
				if (this.ClientRectangle.Contains(e.X, e.Y)) {
					hover = true; down = true;
					this.Invalidate();
				}
			}
		}
		/// <summary>
		/// Отпускание мыши
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e){
			base.OnMouseUp(e);
			// Checking and Click happen only when the left button is released inside the control.
			if (down && e.Button==MouseButtons.Left) {
				if (this.ClientRectangle.Contains(e.X, e.Y)) {
					hover = true; down = false;
					this.Invalidate();
					// An already checked button does not fire CheckedChanged again, but Click is
					// still raised.
					if (!this.Checked) {
						this.Checked = true;
						if (this.CheckedChanged!=null)
							this.CheckedChanged(this,e);
					}
					// This calls base.OnClick directly, which bypasses the empty override below,
					// so Click comes only from this path, after Checked is updated.
					base.OnClick(e);
				}
			}
		}
		
		/// <summary>
		/// Движение мыши
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e){
			base.OnMouseMove(e);
			// Runs on every move but repaints only when the pointer crosses the control's edge.
			var h = this.ClientRectangle.Contains(e.X, e.Y);
			if (h==hover)
				return;
			hover = h;
			this.Invalidate();
		}
		/// <summary>
		/// Мышь покинула конторл
		/// </summary>
		protected override void OnMouseLeave(EventArgs e){
			base.OnMouseLeave(e);
			// Leaving always clears hover; the comparison skips the repaint when hover was already
			// false.
			var h = false;
			if (h==hover)
				return;
			hover = h;
			this.Invalidate();
		}
        /// <summary>
        /// Click перед.скрыт
        /// </summary>
        protected override void OnClick(EventArgs e) {
        }
		#endregion
		
		#region Рисование
		/// <summary>
		/// Рисовалка
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			var p = new CRadioButtonProperties();
            p.Diam = 3f;
            // Left-aligned and vertically centred, for example Height 25 and BoxSize 15 give a top
            // of 5.
            p.client = new Rectangle(0, (this.Height - m_BoxSize) / 2, m_BoxSize, m_BoxSize);
            p.Hover = hover;
			p.Down = down;
			p.Checked = m_Checked;
			p.BoxColor = m_BoxColor;
            DrawRadioButton(e.Graphics, p);

            // Text begins 5 pixels right of the circle, and the top of -1 lifts it by one pixel.
            var r = (RectangleF)new Rectangle(m_BoxSize + 5, -1, this.Width - m_BoxSize - 5, this.Height);
           
            // When not hovered, the text alpha is scaled by 230/255, so an opaque ForeColor (A =
            // 255) is drawn at alpha 230.
            Color c = hover ? ForeColor : Color.FromArgb((byte)(ForeColor.A * 230 / 255), ForeColor);
            using (var b = new SolidBrush(c))
            {
                using (var f = new StringFormat(StringFormat.GenericTypographic)) {
                    f.LineAlignment = StringAlignment.Center;
                    e.Graphics.DrawString(Text, Font, b, r, f);
                    if (m_SubTextFont != null && Subtext != null && Subtext.Trim() != "") {

                        // Measured with the same typographic format so the subtext starts right
                        // after the main text's width.
                        var sz = e.Graphics.MeasureString(Text, Font, 0, f);

                        r.Offset(sz.Width, 0);
                        e.Graphics.DrawString(" (" + Subtext + ")", SubTextFont, b, r, f);

                    }
                }
            }

		}
        public static void DrawRadioButton(Graphics graphics, CRadioButtonProperties radio) {
            int x=0,y;
            int w,h;
            var circle = new System.Drawing.Drawing2D.GraphicsPath();
            RectangleF r;
            byte aa;


            // These modes are set on the caller's Graphics and not restored, so later drawing on
            // it keeps them.
            graphics.TextRenderingHint       = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            graphics.InterpolationMode       = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode         = System.Drawing.Drawing2D.PixelOffsetMode.None;
            graphics.SmoothingMode           = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;



            x       = radio.client.Left  ;
            y       = radio.client.Top   ;
            w       = radio.client.Width ;
            h       = radio.client.Height;
            var Checked  = radio.Checked;
            var BoxColor = radio.BoxColor;
            var R        = radio.Diam;

            //	Белый фон
            circle.AddEllipse(x, y, w - 1, h - 1);
            graphics.FillPath(Brushes.White, circle);

            //	Hover
            if (radio.Hover && radio.Down) {
                // The pressed overlay applies only while the pointer is also over the control;
                // down without hover gets no overlay.
                graphics.FillPath(CStatic.GetBrush(55, Color.Black), circle);
            } else if (radio.Hover) {
                graphics.FillPath(CStatic.GetBrush(25, Color.Black), circle);
            }

            //	Делаем блик сверху
            circle.Reset();
            // The arc from -180 with a 180 sweep is the upper half of the circle. Its gradient
            // covers the top half of the box and fades from black at alpha 40 (60 on hover) to
            // transparent.
            circle.AddArc(x, y, w - 1, h - 1, -180, 180);
            r = new RectangleF(x, y, w, h / 2f);
            aa = radio.Hover ? (byte)60 : (byte)40;
            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
                r,
                Color.FromArgb(aa, Color.Black),
                Color.FromArgb(0, Color.Black),
                System.Drawing.Drawing2D.LinearGradientMode.Vertical 
                )) {
                graphics.FillPath(brush, circle);
            }

            //	Обводка
            circle.Reset();
            circle.AddEllipse(x, y, w - 1, h - 1);
            circle.CloseFigure();
            // Outline alpha is scaled by BoxColor.A. An opaque colour gives 240 hovered and 200
            // otherwise, and A = 128 gives 120 hovered.
            aa = radio.Hover ? (byte)(240 * BoxColor.A / 255f) : (byte)(200 * BoxColor.A / 255f);
            graphics.DrawPath(CStatic.GetPen(aa, BoxColor), circle);

            //	Если стоит точка
            if (Checked) {

                //	Отступы
                x += 3;
                // A 3-pixel inset on every side, so a 15-pixel box gives a 9-pixel dot.
                y += 3;
                w -= 6;
                h -= 6;
                R = R > 2 ? R - 2 : 1;

                //	Составляем точку
                circle.Reset();
                // The half-pixel shift lines the dot up with the outline, which is drawn with
                // width and height minus 1.
                circle.AddEllipse(x-0.5f, y-0.5f, w, h);
                circle.CloseFigure();

                //	И заполняем
                r = new RectangleF(x,y,w,h);
                // Inflating by 1 keeps the whole shifted dot inside the gradient's rectangle.
                r.Inflate(1, 1);
                // The dot shades from a fainter top (80, or 100 on hover) to a stronger bottom
                // (200, or 240 on hover), both scaled by BoxColor.A.
                var topAlpha = radio.Hover ? (byte)(100 * BoxColor.A / 255f) : (byte)(80 * BoxColor.A / 255f);
                var bottomAlpha = radio.Hover ? (byte)(240 * BoxColor.A / 255f) : (byte)(200 * BoxColor.A / 255f);
                using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    r,
                    Color.FromArgb(topAlpha, BoxColor),
                    Color.FromArgb(bottomAlpha, BoxColor),
                    System.Drawing.Drawing2D.LinearGradientMode.Vertical
                    )) {
                    graphics.FillPath(brush, circle);
                }

            }



            // The path is reused for every shape above, so it is disposed once at the end.
            circle.Dispose();
        }
		#endregion

    
	}
	
	


	
}
