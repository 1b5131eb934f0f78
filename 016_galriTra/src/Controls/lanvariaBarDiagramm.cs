/*
 * Draws a scrolling bar chart of time-stamped values held in the public items list, with the
 * newest item at the right edge and older items stepping leftward until the control width is used
 * up. Each BarItem becomes a bar whose height and opacity scale with its value between MinValue
 * and MaxValue. Its time stamp decides whether a labelled time tick or a short dotted mark sits
 * beneath it. The bar colour is chosen once per paint from the average of the newest values
 * against the low and high alarm thresholds. Most setters repaint at once, and an optional caption
 * is drawn above the axis at the left.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for BarDiagramm.
	/// </summary>
	public class lanvariaBarDiagramm : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;
		private float _MinValue;
		private float _ItemMargin;
		private Color _NormalColor = Color.FromArgb(152, 192, 109);
		private Color _HighColor = Color.FromArgb(224, 7, 7);
		private Color _LowColor = Color.FromArgb(236, 224, 106);
		private Color _AxesColor = Color.FromArgb(191, 186, 111);
		private Color _AxesDotColor = Color.FromArgb(241, 241, 230);
		private Color _TextColor = Color.FromArgb(20, 21, 22);
		private float _MaxValue = 100;
		private float _HighAlarmValue = 80;
		private float _LowAlarmValue = 20;
		private float _ItemWidth = 10;
		private int _Interval = 10;
		private int _ReactionCount = 1;
		private string m_Caption = "";
		private string m_SubCaption = "";
		/// <summary>
		/// Holds BarItem objects in time order, oldest first, since painting reads from the end.
		/// Any other element type makes the paint handler stop at that element and log the
		/// exception.
		/// </summary>
		public ArrayList items = new ArrayList();

		public lanvariaBarDiagramm()
		{
			// With double buffering, all painting in WM_PAINT and redraw on resize, the Paint
			// handler repaints the whole client area whenever the size changes.
			SetStyle(ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, true);


			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// This assignment goes through the overriding Font setter below, so it is rescaled
			// only if the static family was already set by an earlier construction.
			this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);

			// add custom user control initialization here
			string fontname = Lang.Get("cli.font.fontfamily", "Microsoft Sans Serif");
			m_sizecoef = (float)Utils.IsNullDouble(Lang.Get("cli.font.sizecoef", "1"), 1);
			// A replacement family is made when the configured family or the size coefficient
			// differs from the default. For example, the family unchanged with coefficient 1.2
			// still sets it, so an 11px font becomes 13.2px.
			if(fontname.ToLower() != "microsoft sans serif" || !m_sizecoef.Equals(1f))
				m_family = new FontFamily(fontname);
		}
		/// <summary>
		/// Static, so shared by every instance and overwritten by each construction; while it is
		/// null the Font setter stores fonts unchanged.
		/// </summary>
		static FontFamily m_family = null;
		static float m_sizecoef = 1;
		[DefaultValueAttribute(typeof(Font), "Microsoft Sans Serif, 11px")]
		public override Font Font 
		{
			get { return base.Font; }
			set
			{
				// Rebuilds the font in the configured family with its size multiplied by the
				// coefficient, keeping style and unit; a null value passes through as given.
				if(m_family != null && value != null)
					base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
				else
					base.Font = value;
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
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
			this.Name = "lanvariaBarDiagramm";
			this.Size = new System.Drawing.Size(648, 72);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.BarDiagramm_Paint);

		}
		#endregion

		#region Public members
		public Color NormalColor
		{
			get
			{
				return this._NormalColor;
			}
			set
			{
				this._NormalColor = value;
				// Refresh repaints synchronously, so each change to these properties costs a full
				// redraw.
				this.Refresh();
			}
		}
		public Color HighColor
		{
			get
			{
				return this._HighColor;
			}
			set
			{
				this._HighColor = value;
				this.Refresh();
			}
		}
		public Color LowColor
		{
			get
			{
				return this._LowColor;
			}
			set
			{
				this._LowColor = value;
				this.Refresh();
			}
		}
		public Color AxesColor
		{
			get
			{
				return this._AxesColor;
			}
			set
			{
				this._AxesColor = value;
				this.Refresh();
			}
		}
		public Color AxesDotColor
		{
			get
			{
				return this._AxesDotColor;
			}
			set
			{
				this._AxesDotColor = value;
				this.Refresh();
			}
		}
		public Color TextColor
		{
			get
			{
				return this._TextColor;
			}
			set
			{
				this._TextColor = value;
				this.Refresh();
			}
		}
		public float MaxValue
		{
			get
			{
				return this._MaxValue;
			}
			set
			{
				this._MaxValue = value;
				this.Refresh();
			}
		}
		public float MinValue
		{
			get
			{
				return this._MinValue;
			}
			set
			{
				this._MinValue = value;
				this.Refresh();
			}
		}
		public float HighAlarmValue
		{
			get
			{
				return this._HighAlarmValue;
			}
			set
			{
				this._HighAlarmValue = value;
				this.Refresh();
			}
		}
		public float LowAlarmValue
		{
			get
			{
				return this._LowAlarmValue;
			}
			set
			{
				this._LowAlarmValue = value;
				this.Refresh();
			}
		}
		public float ItemWidth
		{
			get
			{
				return this._ItemWidth;
			}
			set
			{
				this._ItemWidth = value;
				this.Refresh();
			}
		}
		public float ItemMargin
		{
			get
			{
				return this._ItemMargin;
			}
			set
			{
				this._ItemMargin = value;
				this.Refresh();
			}
		}
		public int ItemsCount
		{
			get
			{
				// Counts slots across the main form's screen working area, not this control, with
				// each slot being ItemWidth plus twice ItemMargin plus a one-pixel gap, and keeps
				// 75%. Width 1280, ItemWidth 10 and margin 0 give 1280 / 11 = 116.4, times 0.75,
				// truncated to 87.
				return (int)((CGraphic.GetScreenWorkingAreaOfMainform().Width / (this._ItemWidth + (this._ItemMargin * 2) + 1)) * 0.75);
			}
		}
		public int Interval
		{
			get
			{
				return this._Interval;
			}
			set
			{
				this._Interval = value;
				this.Refresh();
			}
		}
		public int ReactionCount
		{
			get
			{
				return this._ReactionCount;
			}
			set
			{
				this._ReactionCount = value;

				// Zero or less becomes 1, which keeps the alarm average in the paint handler from
				// dividing by zero.
				if (this._ReactionCount <= 0)
				{
					this._ReactionCount = 1;
				}
				this.Refresh();
			}
		}
		public string Caption
		{
			get
			{
				return this.m_Caption;
			}
			set
			{
				// Unlike most setters this does not repaint; the new text appears at the next
				// paint.
				this.m_Caption = value;
			}
		}
		public string SubCaption
		{
			get
			{
				return this.m_SubCaption;
			}
			set
			{
				this.m_SubCaption = value;
			}
		}
		#endregion

		#region Private memebers

		private void BarDiagramm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
					Graphics g = e.Graphics;
					Rectangle r = this.ClientRectangle;

					// The whole client area is cleared first because AllPaintingInWmPaint skips
					// the separate background erase.
					Brush b = new SolidBrush(this.BackColor);
					g.FillRectangle(b, r);
					b.Dispose();

					// Number of items scanned, slightly more than fit, so the leftmost bar may be
					// cut off. Width 648 with an 11-pixel slot gives 58.9 + 0.5, rounded to 59,
					// plus 1, so 60.
					int n = (int)Math.Round((r.Width / (this._ItemWidth + (this._ItemMargin * 2) + 1) + 0.5)) + 1;
					// Values less MinValue are multiplied by d and read as a percentage of plot height. With Max
					// 100 and Min 0, d = 1.
					float d = 100 / (this._MaxValue - this._MinValue);
					// Pixels per percent of range, with the bottom 12 pixels kept for the axis
					// line and time labels; a height of 72 gives 0.6.
					float h = (r.Height - 12) / 100f;

					Pen axesline = new Pen(this._AxesColor, 1);
					g.DrawLine(axesline, 0, r.Height - 12, r.Width - 1, r.Height - 12);

					Color thiscolor = this._NormalColor;

					Pen AxesDotLine = new Pen(this._AxesDotColor, 1);

					e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
					Brush txtbrush = new SolidBrush(this._TextColor);
					Font mfont = CGraphic.GetFont(7);

					// Alarm colours apply only once at least ReactionCount items exist. The loop
					// reads the newest items from the end but never index 0. The thresholds compare
					// raw values, as in lanvariaBoxDiagramm, which gets the same thresholds.
					if (this._ReactionCount <= items.Count)
					{
						float avg = 0;
						for (int m = items.Count - 1; m > Math.Max((items.Count - 1) - this._ReactionCount, 0); m--)
						{
							avg += (float)(((BarItem)items[m]).Value);
						}
						// With 5 items and ReactionCount 3, indices 4, 3 and 2 are summed and
						// divided by 3.
						avg /= this._ReactionCount;
						if (avg <= this._LowAlarmValue)
						{
							thiscolor = this._LowColor;
						}
						// Checked after the low test, so if both thresholds match the high colour
						// wins.
						if (avg >= this._HighAlarmValue)
						{
							thiscolor = this._HighColor;
						}
					}
					int ind = 1;
					// Walks from the newest item backwards; ind counts slots from the right edge,
					// so item Count-1 lands in slot 1.
					for (int i = items.Count - 1; i > Math.Max((items.Count - 1) - n, 0); i--)
					{

						BarItem bi = items[i] as BarItem;
						// Opacity grows at 2 alpha units per percent of range and is clamped to
						// 0–255. So 40% gives 80, the full range gives 200, and only values above
						// 127.5% reach 255.
						int a = (int)((bi.Value - this._MinValue) * d * 2);
						if (a < 0)
							a = 0;
						if (a > 255)
							a = 255;
						Color c = Color.FromArgb(a, thiscolor);
						b = new SolidBrush(c);
						// Bar height in pixels: 50% of range on a 72-pixel control is 50 * 0.6 =
						// 30, drawn upward from the axis at Height - 12.
						float bh = (float)((bi.Value - this._MinValue) * d * h);
						// On a 648-pixel control with an 11-pixel slot, slot 1 starts at 637, and
						// the bar starts ItemMargin + 1 pixels further right.
						float x = r.Width - (ind * (this._ItemWidth + (this._ItemMargin * 2) + 1));
						g.FillRectangle(b, x + this._ItemMargin + 1, r.Height - 12 - bh, this._ItemWidth, bh);

						bool isminutesline = false;
						// Interval sets how often a labelled tick appears, judged on the item's
						// time stamp. Interval 1 gives every 10 minutes, 5 every 30 minutes, 10
						// each full hour, 20 each even hour, 30 every third hour and 60 every
						// sixth hour. Any other Interval gives only dotted marks.
						switch (this._Interval)
						{
							case 1:
								#region 1
								if ((bi.Date.Minute % 10) == 0)
								{
									isminutesline = true;
								}
								#endregion
								break;
							case 5:
								#region 5
								if ((bi.Date.Minute % 30) == 0)
								{
									isminutesline = true;
								}
								#endregion
								break;
							case 10:
								#region 10
								//hour
								if ((bi.Date.Minute % 60) == 0)
								{
									isminutesline = true;
								}
								#endregion
								break;
							case 20:
								#region 20
								//hour
								if ((bi.Date.Minute % 60) == 0)
								{
									if ((bi.Date.Hour % 2) == 0)
									{
										isminutesline = true;
									}

								}
								#endregion
								break;
							case 30:
								#region 30
								//hour
								if ((bi.Date.Minute % 60) == 0)
								{
									if ((bi.Date.Hour % 3) == 0)
									{
										isminutesline = true;
									}

								}
								#endregion
								break;
							case 60:
								#region 60
								//hour
								if ((bi.Date.Minute % 60) == 0)
								{
									if ((bi.Date.Hour % 6) == 0)
									{
										isminutesline = true;
									}

								}
								#endregion
								break;
						}
						if (isminutesline)
						{
							string text = bi.Date.Hour.ToString() + ":" + bi.Date.Minute.ToString("00");
							// The label is skipped when it would run past the right edge, but the
							// full tick line below is still drawn.
							if ((x + 3 + g.MeasureString(text, mfont).Width) < r.Width)
							{
								g.DrawString(text, mfont, txtbrush, x + 1, r.Height - 10);
							}
							g.DrawLine(axesline, x + 1, r.Height - 12, x + 1, r.Height);

						}
						else
						{
							// Items without a labelled tick get a 3-pixel mark in the dotted
							// colour just below the axis.
							g.DrawLine(AxesDotLine, x + 1, r.Height - 11, x + 1, r.Height - 8);
						}
						ind++;
					}
					//Draw a caption
					if (this.m_Caption != string.Empty || this.m_SubCaption != string.Empty)
					{
						e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
						// Measuring a sample string gives one line height of the current font,
						// used to place the caption 5 pixels above the axis.
						SizeF hh = e.Graphics.MeasureString("Ajfhg", this.Font);
						int top = r.Height - 12 - (int)hh.Height - 5;

						int left = 0;
						// Caption and subcaption are laid out within 200 pixels from the left.
						int mleft = 200;

						if (this.m_Caption != string.Empty)
						{
							hh = e.Graphics.MeasureString(this.m_Caption + " ", this.Font, mleft, ClientStatic.SF_NearNear_dots);
							Rectangle layoutRectangle = new Rectangle(
								0,
								top,
								mleft,
								(int)hh.Height + 1);

							g.DrawString(this.m_Caption + " ", this.Font, Brushes.Black, layoutRectangle, ClientStatic.SF_NearNear_dots);
							// The subcaption starts where the measured caption ends.
							left = (int)hh.Width;
						}
						// The subcaption is drawn only if at least 20 of the 200 pixels remain;
						// with no caption, hh still holds the sample line height used for its box.
						if (this.m_SubCaption != string.Empty && left < (mleft - 20))
						{
							Rectangle layoutRectangle = new Rectangle(
								left + 1,
								top,
								mleft - left,
								(int)hh.Height + 1);

							g.DrawString("(" + this.m_SubCaption + ")", this.Font, Brushes.DimGray, layoutRectangle, ClientStatic.SF_NearNear_dots);
						}
					}

					mfont.Dispose();
					axesline.Dispose();
					AxesDotLine.Dispose();
					b.Dispose();
					txtbrush.Dispose();
			}
			catch (Exception ex)
			{
				// Any exception while painting is logged and not rethrown, leaving whatever was
				// already drawn.
				ClientStatic.Log(ex);
			}
		}
		#endregion
	}

	/// <summary>
	/// A time stamp and value pair: Value sets bar height and opacity, and Date decides the tick
	/// under the bar.
	/// </summary>
	public class BarItem
	{
		private DateTime _Date;
		private float _Value;
		public DateTime Date
		{
			get
			{
				return this._Date;
			}
			set
			{
				this._Date = value;
			}
		}
		public float Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				this._Value = value;
			}
		}

		public BarItem()
		{

		}
		public BarItem(DateTime Date, float Value)
		{
			this._Date = Date;
			this._Value = Value;
		}
	}
}
