/*
 * Paints a button with an image, looked up by name through XmlResource, either alone and centred
 * when Text is empty or beside the text otherwise. The image name, optional size overrides and
 * placement are plain properties read only by OnPaint. OnPaint fills and outlines the base class
 * path, then lays out the image and text, then adds an optional dotted focus frame. Any exception
 * while painting is swallowed, leaving whatever was drawn so far.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using lanvaria.Objects;

namespace galriTra.Controls
{
	public class lanvariaButtonImage : lanvariaButton
	{
		public enum EImagePlace
		{
			None, Left, Right
		}

		protected string m_ResourceImage = "";
		/// <summary>
		/// A value of zero or less means the image's own width or height is used.
		/// </summary>
		protected int m_ResourceImageWidth, m_ResourceImageHeight;
		/// <summary>
		/// Used only when Text is non-empty; None draws centred text with no image.
		/// </summary>
		protected EImagePlace m_ImagePlace = EImagePlace.Left;

		public lanvariaButtonImage()
		{
		}

		public string ResourceImage
		{
			get
			{
				return m_ResourceImage;
			}
			set
			{
				m_ResourceImage = value;
			}
		}

		public int ResourceImageWidth
		{
			get
			{
				return m_ResourceImageWidth;
			}
			set
			{
				m_ResourceImageWidth = value;
			}
		}

		public int ResourceImageHeight
		{
			get
			{
				return m_ResourceImageHeight;
			}
			set
			{
				m_ResourceImageHeight = value;
			}
		}

		public EImagePlace ResourceImagePlace
		{
			get
			{
				return m_ImagePlace;
			}
			set
			{
				m_ImagePlace = value;
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			try
			{
				Rectangle rect = this.ClientRectangle;
				pe.Graphics.SmoothingMode = m_SmoothingMode;
				DisposePensBrushes();
				CreatePensBrushes();
				// The white fill first means a partly transparent body brush blends over white,
				// not over the parent's background.
				pe.Graphics.FillPath(Brushes.White, this.path);
				pe.Graphics.FillPath(m_BodyBrush, this.path);
				pe.Graphics.DrawPath(m_BorderPen, this.path);
				pe.Graphics.TextRenderingHint = m_TextRender;

				Image image = XmlResource.GetImageByName(m_ResourceImage);
				int wimg = 1, himg = 1;

				// Locks on the image object while reading its size, so this read is serialised
				// with any other code that locks the same image.
				lock (image)
				{
					wimg = image.Width;
					himg = image.Height;
				}

				if (m_ResourceImageWidth > 0)
				{
					wimg = m_ResourceImageWidth;
				}

				if (m_ResourceImageHeight > 0)
				{
					himg = m_ResourceImageHeight;
				}

				int interval = 0;
				int shift = 1;

				if (this.Text == "")
				{
					// Shrinks the client area to the image size, centred: for a 100x30 client and
					// a 16x16 image the rectangle becomes 16x16 at (42,7).
					rect.Inflate(-(rect.Width - wimg) / 2, -(rect.Height - himg) / 2);
					CGraphic.DrawResourceImage(pe.Graphics, image, rect);
				}
				else
				{
					rect.Inflate(-3, 0);

					switch (m_ImagePlace)
					{
						case EImagePlace.None:
							// When disabled, the text uses the fore colour at alpha 100.
							using (SolidBrush sbru = new SolidBrush(this.Enabled ? this.ForeColor : Color.FromArgb(100, this.ForeColor)))
							{
								pe.Graphics.DrawString(this.Text, this.Font, sbru, rect, ClientStatic.SF_CenterCenter_dots);
							}
							break;
						case EImagePlace.Left:
							using (SolidBrush sbru = new SolidBrush(this.Enabled ? this.ForeColor : Color.FromArgb(100, this.ForeColor)))
							{
								int width = 0;
								SizeF size = pe.Graphics.MeasureString(this.Text, this.Font, rect.Width - wimg - interval + shift, ClientStatic.SF_NearCenter_dots);
								width = (int)size.Width;

								// Narrows rect so the image and measured text are centred
								// together. With client width 100 (94 after the inset), image 16,
								// shift 1 and text 40 wide: (94-16+1-40-1)/2 = 19, so rect becomes
								// 56 wide at x=22. The image is drawn at x=21 and the text starts
								// at 37.
								rect.Inflate(-(rect.Width - wimg - interval + shift - width - 1) / 2, 0);
								Rectangle rimg = new Rectangle(rect.Left - shift, (rect.Height - himg) / 2, wimg, himg);
								CGraphic.DrawResourceImage(pe.Graphics, image, rimg);

								Rectangle rectText = new Rectangle(rimg.Right + interval, rect.Top, rect.Width - wimg - interval + shift, rect.Height);
								pe.Graphics.DrawString(this.Text, this.Font, sbru, rectText, ClientStatic.SF_NearCenter_dots);
							}
							break;
						case EImagePlace.Right:
							using (SolidBrush sbru = new SolidBrush(this.Enabled ? this.ForeColor : Color.FromArgb(100, this.ForeColor)))
							{
								int width = 0;
								SizeF size = pe.Graphics.MeasureString(this.Text, this.Font, rect.Width - wimg - interval + shift, ClientStatic.SF_NearCenter_dots);
								width = (int)size.Width;

								rect.Inflate(-(rect.Width - wimg - interval + shift - width - 1) / 2, 0);
								// Mirrors the Left case: the image sits at the right edge, moved
								// one pixel right, and the text is right-aligned in the span
								// before it.
								Rectangle rimg = new Rectangle(rect.Right - wimg + shift, (rect.Height - himg) / 2, wimg, himg);
								CGraphic.DrawResourceImage(pe.Graphics, image, rimg);

								Rectangle rectText = new Rectangle(rect.Left, rect.Top, rect.Width - wimg - interval + shift, rect.Height);
								pe.Graphics.DrawString(this.Text, this.Font, sbru, rectText, ClientStatic.SF_FarCenter_dots);
							}
							break;
					}
				}
				if (this.m_ShowFocusRect && this.Focused)
				{
					// Smoothing is turned off so the one-pixel dotted frame, inset two pixels from
					// each edge, stays sharp.
					pe.Graphics.SmoothingMode = SmoothingMode.None;
					Pen pen = new Pen(ControlPaint.Light(this.m_BorderColor), 1.0f);
					pen.DashStyle = DashStyle.Dot;
					pe.Graphics.DrawLine(pen, 3, 2, Width - 4, 2);
					pe.Graphics.DrawLine(pen, Width - 3, 3, Width - 3, Height - 4);
					pe.Graphics.DrawLine(pen, Width - 4, Height - 3, 3, Height - 3);
					pe.Graphics.DrawLine(pen, 2, Height - 4, 2, 3);
					pen.Dispose();
				}

				// Runs after all drawing.
				this.GenerateOnPaint(pe);
			}
			catch
			{
			}
		}
	}
}
