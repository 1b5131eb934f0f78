using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;


namespace galriTra.Activation.Components
{
	public class OPanel : Panel
	{

		private SolidBrush gBrushBack;
		private SolidBrush gBrushFore;
		/// <summary>
		/// The shadow is black at alpha 20, drawn 1 px down and right of the text.
		/// </summary>
		private SolidBrush gBrushShadow = new SolidBrush(Color.FromArgb(20, 0, 0, 0));
		private StringFormat gSFTrimming = new StringFormat();
		private Boolean m_FillBackColor = true;
		private Rectangle Link;
		private bool linkdown;


		public OPanel()
		{
			//Стиль
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			//Кисть заднего фона
			gBrushBack = new SolidBrush(Color.FromArgb(55, this.BackColor));
			//Кисть переднего фона
			gBrushFore = new SolidBrush(this.ForeColor);
			//Шрифт
			Font = new Font("Tahoma", 17, FontStyle.Underline, GraphicsUnit.Pixel);
			// The caption stays on one line and ends in an ellipsis when it does not fit.
			gSFTrimming.FormatFlags = StringFormatFlags.NoWrap;
			gSFTrimming.Trimming = StringTrimming.EllipsisCharacter; 
		}

		/// <summary>
		/// The brushes and the string format are created here, so they are disposed here before the
		/// base cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (gBrushShadow != null) gBrushShadow.Dispose(); 
			gBrushShadow = null;

			if (gSFTrimming != null) gSFTrimming.Dispose(); 
			gSFTrimming = null;

			if (gBrushBack != null) gBrushBack.Dispose();
			gBrushBack = null;

			if (gBrushFore != null) gBrushFore.Dispose(); 
			gBrushFore = null;

         base.Dispose(disposing);
		}
		
		public event EventHandler OnLinkClick;

		[System.ComponentModel.Category("Appearance")]
		public Boolean FillBackColor
		{
			get { return m_FillBackColor; }
			set
			{
				if (m_FillBackColor != value)
				{
					m_FillBackColor = value;
					this.Invalidate();
				}
			}
		}	

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_FillBackColor)
				e.Graphics.FillRectangle(gBrushBack, ClientRectangle);
			e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			// рисуем текст элемента со смещением
			int left = 12;
			int top = 8;
			SizeF MsgSizeF = e.Graphics.MeasureString(Text, this.Font, this.Width - left);
			// The measured text bounds become the clickable link area. Because it is recomputed on
			// every paint, clicks before the first paint test against an empty rectangle.
			Link = new Rectangle(left, top, (int)System.Math.Ceiling((Double)MsgSizeF.Width), (int)System.Math.Ceiling((Double)MsgSizeF.Height));
			// The shadow is drawn first so that the foreground text paints over it.
			Rectangle shadowText = new Rectangle(left + 1, top + 1, Link.Width, Link.Height);

			e.Graphics.DrawString(Text, Font, gBrushShadow, shadowText, gSFTrimming);
			e.Graphics.DrawString(Text, Font, gBrushFore, Link, gSFTrimming);
			base.OnPaint(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			//Перерисовываем кисть заднего фона
			if (gBrushBack != null) gBrushBack.Dispose(); 
			gBrushBack = new SolidBrush(Color.FromArgb(55, this.BackColor));
			this.Invalidate();
			base.OnBackColorChanged(e);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			//Перерисовываем кисть переднего фона
			if (gBrushFore != null)
			{
				gBrushFore.Color = this.ForeColor;
				this.Invalidate();
			}
			base.OnForeColorChanged(e);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			this.Invalidate();
			base.OnLocationChanged(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{

			// Если нажатие кнопки мыши произошло в пределах линка, то пометим этот линк
			// как нажатый. Опрос флага происходит при отпускании
			// кнопки
			if (e.Button == MouseButtons.Left && Link.Contains(e.X, e.Y))
			{
				linkdown = true;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Если курсор находится внутри линка, то генерим событие нажатия

			if (e.Button == MouseButtons.Left && linkdown)
			{
				// Если отжата кнопка мыши, то флаг об нажатом линке страст
				// принимать значение false
				linkdown = false;

				// Если активировано событие, то излучаем его
				if (Link.Contains(e.X, e.Y))
				{
					if (OnLinkClick != null)
					{
						OnLinkClick(this, e);
					}
				}
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Если передвигаем курсор внутри линка и шрифт подчеркнут, то
			// устанавливаем курсор в вид ручки.

			if (Link.Contains(e.X, e.Y) && ((Font.Style & FontStyle.Underline) != 0))
			{
				ClientStatic.CursorSetToControl(Cursors.Hand, this);
			}
			else
			{
				ClientStatic.CursorClearToControl(this);
			}
			// Обрабатываем родительское событие
			base.OnMouseMove(e);
		}

		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Category("Appearance")]
		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				// The panel paints the caption itself, so a text change has to trigger a repaint.
				this.Invalidate();
			}
		}
	}
}
