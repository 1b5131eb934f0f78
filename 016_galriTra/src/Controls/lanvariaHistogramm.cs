using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// A chart of the values of its items (one group a category, its Values a series each, named by
	/// Legend): as bars, vertical or horizontal, as lines or as spots, on one scale (JoinedScale) or on
	/// a scale a series. The picture drawn is kept in Image; RefreshControl redraws it.
	/// </summary>
	public class lanvariaHistogramm : UserControl
	{
		private lanvariaHistogrammItemCollection m_Items = new lanvariaHistogrammItemCollection();
		private StringCollection m_Legend = new StringCollection();
		private Bitmap m_Bitmap;

		public event ItemSelectedHistogramm_handler OnItemDblClicked;

		public lanvariaHistogramm()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			FontText = Font;
			FontTextTitle = Font;
			FontCoord = Font;
		}

		public lanvariaHistogrammItemCollection Items { get { return m_Items; } set { m_Items = value ?? new lanvariaHistogrammItemCollection(); } }
		/// <summary>The names of the series.</summary>
		public StringCollection Legend { get { return m_Legend; } set { m_Legend = value ?? new StringCollection(); } }
		public EHistogrammType Type { get; set; }
		public bool JoinedScale { get; set; }
		public string CaptionText { get; set; } = "";
		public bool ShowCaption { get; set; } = true;
		/// <summary>The caption of the categories' axis.</summary>
		public string Description { get; set; } = "";
		public Color ColorMain { get; set; } = Color.FromArgb(175, 206, 143);
		public Color ColorMain2 { get; set; } = Color.FromArgb(250, 249, 135);
		public Color ColorMain3 { get; set; } = Color.FromArgb(152, 194, 225);
		public Color ColorMain4 { get; set; } = Color.FromArgb(230, 127, 122);
		public Color ColorMain5 { get; set; } = Color.FromArgb(209, 227, 222);
		public Color ColorBorder { get; set; } = Color.Black;
		public Color ColorBoxBorder { get; set; } = Color.DarkGray;
		public Color ColorCoordinatesLine { get; set; } = Color.Green;
		public Color ColorGrid { get; set; } = Color.LightGray;
		public Color ColorText { get; set; } = Color.Gray;
		public Font FontText { get; set; }
		public Font FontTextTitle { get; set; }
		public Font FontCoord { get; set; }
		/// <summary>The room under the chart for the categories' names, pixels.</summary>
		public float BottomOffset { get; set; } = 60;
		/// <summary>The side margins, in bar widths.</summary>
		public float LeftRightFieldCoef { get; set; } = 2;
		/// <summary>The room between categories, in bar widths.</summary>
		public float WidthEmptyToBoxCoef { get; set; } = 1.3f;
		/// <summary>How much lighter the second half of a bar is, percent.</summary>
		public int LighterPercent { get; set; } = 20;

		/// <summary>The picture last drawn.</summary>
		public Image Image { get { if (m_Bitmap == null) Draw(); return m_Bitmap; } }

		public Image GetImage()
		{
			return Image;
		}

		public void RefreshControl()
		{
			Draw();
			Invalidate();
		}

		private Color SeriesColor(int k)
		{
			Color[] c = { ColorMain, ColorMain2, ColorMain3, ColorMain4, ColorMain5 };
			return c[k % c.Length];
		}

		private void Draw()
		{
			int w = Math.Max(Width, 10), h = Math.Max(Height, 10);
			Bitmap b = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(BackColor);
				int top = ShowCaption && CaptionText != "" ? 24 : 8;
				if (top > 8)
					using (Brush tb = new SolidBrush(ColorText)) g.DrawString(CaptionText, FontTextTitle ?? Font, tb, 8, 4);
				int series = 0;
				foreach (lanvariaHistogrammItem it in m_Items) series = Math.Max(series, it.Values.Count);
				bool horizontal = Type == EHistogrammType.BarsHorizontal;
				Rectangle area = new Rectangle(40, top, w - 48, (int)(h - top - BottomOffset));
				if (area.Width <= 0 || area.Height <= 0 || m_Items.Count == 0 || series == 0)
				{
					Swap(b);
					return;
				}
				float[] max = new float[series];
				for (int k = 0; k < series; k++)
				{
					max[k] = JoinedScale || series == 1 ? m_Items.MaxValue() : MaxOf(k);
					if (max[k] <= 0) max[k] = 1;
				}
				using (Pen grid = new Pen(ColorGrid))
				using (Pen axis = new Pen(ColorCoordinatesLine))
				using (Brush text = new SolidBrush(ColorText))
				{
					for (int i = 0; i <= 4; i++)
					{
						int y = area.Bottom - area.Height * i / 4;
						g.DrawLine(grid, area.Left, y, area.Right, y);
						g.DrawString((max[0] * i / 4).ToString("0.##"), FontCoord ?? Font, text, 2, y - 6);
					}
					g.DrawLine(axis, area.Left, area.Top, area.Left, area.Bottom);
					g.DrawLine(axis, area.Left, area.Bottom, area.Right, area.Bottom);
					float slot = (horizontal ? area.Height : area.Width) / (float)(m_Items.Count + 2 * LeftRightFieldCoef / (series + WidthEmptyToBoxCoef));
					float bar = slot / (series + WidthEmptyToBoxCoef);
					float start = bar * LeftRightFieldCoef;
					PointF[] last = new PointF[series];
					for (int i = 0; i < m_Items.Count; i++)
					{
						lanvariaHistogrammItem it = m_Items[i];
						float x0 = (horizontal ? area.Top : area.Left) + start + i * slot;
						for (int k = 0; k < it.Values.Count; k++)
						{
							float v = (float)it.Values[k] / max[k];
							using (Brush fill = new SolidBrush(SeriesColor(k)))
							using (Pen line = new Pen(SeriesColor(k), 2))
							using (Pen border = new Pen(ColorBoxBorder))
							{
								if (horizontal)
								{
									RectangleF r = new RectangleF(area.Left, x0 + k * bar, v * area.Width, bar);
									g.FillRectangle(fill, r);
									g.DrawRectangle(border, r.X, r.Y, r.Width, r.Height);
									continue;
								}
								float x = x0 + k * bar, y = area.Bottom - v * area.Height;
								switch (Type)
								{
									case EHistogrammType.Lines:
										PointF p = new PointF(x0 + slot / 2, y);
										if (i > 0) g.DrawLine(line, last[k], p);
										last[k] = p;
										break;
									case EHistogrammType.Spots:
										g.FillEllipse(fill, x0 + slot / 2 - 4, y - 4, 8, 8);
										break;
									default:
										g.FillRectangle(fill, x, y, bar, area.Bottom - y);
										g.DrawRectangle(border, x, y, bar, area.Bottom - y);
										break;
								}
							}
						}
						string name = it.Caption == null ? "" : it.Caption.Name;
						if (horizontal) g.DrawString(name, FontText ?? Font, text, 2, x0);
						else g.DrawString(name, FontText ?? Font, text, new RectangleF(x0, area.Bottom + 2, slot, BottomOffset - 4));
					}
					float lx = area.Left;
					for (int k = 0; k < m_Legend.Count; k++)
					{
						using (Brush fill = new SolidBrush(SeriesColor(k))) g.FillRectangle(fill, lx, h - 14, 10, 10);
						g.DrawString(m_Legend[k], FontText ?? Font, text, lx + 12, h - 16);
						lx += 24 + g.MeasureString(m_Legend[k], FontText ?? Font).Width;
					}
				}
			}
			Swap(b);
		}

		private float MaxOf(int k)
		{
			float m = 0;
			foreach (lanvariaHistogrammItem it in m_Items)
				if (k < it.Values.Count) m = Math.Max(m, (float)it.Values[k]);
			return m;
		}

		private void Swap(Bitmap b)
		{
			Bitmap old = m_Bitmap;
			m_Bitmap = b;
			if (old != null) old.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			RefreshControl();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_Bitmap == null) Draw();
			e.Graphics.DrawImage(m_Bitmap, 0, 0);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			if (OnItemDblClicked == null || m_Items.Count == 0) return;
			// The category under the mouse, by its slot across the chart.
			Point p = PointToClient(MousePosition);
			bool horizontal = Type == EHistogrammType.BarsHorizontal;
			float pos = horizontal ? p.Y / (float)Math.Max(Height, 1) : (p.X - 40) / (float)Math.Max(Width - 48, 1);
			int i = Math.Min(m_Items.Count - 1, Math.Max(0, (int)(pos * m_Items.Count)));
			OnItemDblClicked(m_Items[i], i);
		}
	}
}
