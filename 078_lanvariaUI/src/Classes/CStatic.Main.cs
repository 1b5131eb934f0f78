using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace lanvaria.UI.Classes
{
	/// <summary>
	/// The main body of CStatic: the shared helpers its nested classes and the controls call.
	/// </summary>
	public partial class CStatic
	{
		private static Hashtable m_Brushes = new Hashtable();
		private static Hashtable m_Pens = new Hashtable();
		private static StringFormat m_StringFormatCC;

		/// <summary>
		/// Converts a point size to pixels at 96 DPI, so 8.25pt becomes 11px.
		/// </summary>
		public static Font GetFont(float size)
		{
			return new Font("Microsoft Sans Serif", (size * 96f) / 72f, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// One shared brush per colour; callers do not dispose it.
		/// </summary>
		public static SolidBrush GetBrush(Color color)
		{
			SolidBrush brush = (SolidBrush)m_Brushes[color.ToArgb()];
			if (brush == null)
			{
				brush = new SolidBrush(color);
				m_Brushes[color.ToArgb()] = brush;
			}
			return brush;
		}

		public static SolidBrush GetBrush(byte alpha, Color color)
		{
			return GetBrush(Color.FromArgb(alpha, color));
		}

		/// <summary>
		/// A brush that tiles the bitmap from the point left, top.
		/// </summary>
		public static TextureBrush GetBrush(Bitmap bitmap, int left, int top)
		{
			TextureBrush brush = new TextureBrush(bitmap);
			brush.TranslateTransform(left, top);
			return brush;
		}

		public static Pen GetPen(byte alpha, Color color)
		{
			Color c = Color.FromArgb(alpha, color);
			Pen pen = (Pen)m_Pens[c.ToArgb()];
			if (pen == null)
			{
				pen = new Pen(c);
				m_Pens[c.ToArgb()] = pen;
			}
			return pen;
		}

		/// <summary>
		/// Centred both ways.
		/// </summary>
		public static StringFormat StringFormatCC
		{
			get
			{
				if (m_StringFormatCC == null)
				{
					m_StringFormatCC = new StringFormat();
					m_StringFormatCC.Alignment = StringAlignment.Center;
					m_StringFormatCC.LineAlignment = StringAlignment.Center;
				}
				return m_StringFormatCC;
			}
		}

		/// <summary>
		/// koef 0 gives color1 and 1 gives color2; each channel, alpha too, is mixed and rounded.
		/// </summary>
		public static Color ColorMix(Color color1, Color color2, float koef)
		{
			return Color.FromArgb(
				(byte)Math.Round(color1.A * (1f - koef) + color2.A * koef),
				(byte)Math.Round(color1.R * (1f - koef) + color2.R * koef),
				(byte)Math.Round(color1.G * (1f - koef) + color2.G * koef),
				(byte)Math.Round(color1.B * (1f - koef) + color2.B * koef));
		}

		/// <summary>
		/// Mixed by koef toward white, alpha kept.
		/// </summary>
		public static Color ColorLight(Color color, float koef)
		{
			return ColorMix(color, Color.FromArgb(color.A, Color.White), koef);
		}

		/// <summary>
		/// Mixed by koef toward black, alpha kept.
		/// </summary>
		public static Color ColorDark(Color color, float koef)
		{
			return ColorMix(color, Color.FromArgb(color.A, Color.Black), koef);
		}

		/// <summary>
		/// over laid on under by its alpha, as painting one on the other gives.
		/// </summary>
		public static Color ColorOver(Color over, Color under)
		{
			float a = over.A / 255f;
			float ua = under.A / 255f * (1f - a);
			float outA = a + ua;
			if (outA <= 0) return Color.Transparent;
			return Color.FromArgb(
				(byte)Math.Round(outA * 255f),
				(byte)Math.Round((over.R * a + under.R * ua) / outA),
				(byte)Math.Round((over.G * a + under.G * ua) / outA),
				(byte)Math.Round((over.B * a + under.B * ua) / outA));
		}

		/// <summary>
		/// A width x height bitmap of the glassy button fill: from the top to split the colour
		/// runs from minColor a step of jump toward maxColor, there it jumps, and it ends in
		/// maxColor at the bottom.
		/// </summary>
		public static Bitmap GetCalridexBitmap(int width, int height, Color minColor, Color maxColor, float split, float jump)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			int middle = (int)Math.Round(bitmap.Height * split);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				if (middle > 0)
					using (LinearGradientBrush top = new LinearGradientBrush(new Rectangle(0, 0, bitmap.Width, middle + 1), minColor, ColorMix(minColor, maxColor, jump), LinearGradientMode.Vertical))
						g.FillRectangle(top, 0, 0, bitmap.Width, middle);
				if (middle < bitmap.Height)
					using (LinearGradientBrush bottom = new LinearGradientBrush(new Rectangle(0, middle - 1, bitmap.Width, bitmap.Height - middle + 2), ColorMix(minColor, maxColor, 1f - jump), maxColor, LinearGradientMode.Vertical))
						g.FillRectangle(bottom, 0, middle, bitmap.Width, bitmap.Height - middle);
			}
			return bitmap;
		}

		/// <summary>
		/// Reads a whole XML file into CXMLNode form and returns its root element; null when the
		/// file is missing or is not XML.
		/// </summary>
		public static CXMLNode ParseXML(string filename)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(filename);
				return new CXMLNode(doc.DocumentElement);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The number in s, or def when s is null or no integer.
		/// </summary>
		public static int IntParse(string s, int def)
		{
			int value;
			return int.TryParse(s, out value) ? value : def;
		}

		/// <summary>
		/// Milliseconds since Start, as a double that a caller may also set to rewind or advance
		/// a running animation.
		/// </summary>
		public class CStopwatch
		{
			private readonly Stopwatch m_Watch = new Stopwatch();
			private double m_Offset = 0;

			public bool IsRunning
			{
				get { return m_Watch.IsRunning; }
			}

			public double Elapsed
			{
				get { return m_Offset + m_Watch.Elapsed.TotalMilliseconds; }
				set { m_Offset = value - m_Watch.Elapsed.TotalMilliseconds; }
			}

			public void Start()
			{
				m_Offset = 0;
				m_Watch.Reset();
				m_Watch.Start();
			}

			public void Stop()
			{
				m_Watch.Stop();
			}
		}
	
		/// <summary>
		/// The main body of CCaret: a system caret of the control's window, moved and shown
		/// within a screen rectangle.
		/// </summary>
		public partial class CCaret
		{
			public void Show()
			{
				if (m_CaretCreated && !m_IsVisible)
				{
					User32.ShowCaret(m_Control.Handle);
					m_IsVisible = true;
				}
			}

			public void Hide()
			{
				if (m_CaretCreated && m_IsVisible)
				{
					User32.HideCaret(m_Control.Handle);
					m_IsVisible = false;
				}
			}

			/// <summary>
			/// Places the caret at rect, made again when its size or colour changed; it shows only
			/// while rect lies inside screen.
			/// </summary>
			public void Set(Rectangle rect, Color color, Rectangle screen)
			{
				if (!m_CaretCreated || rect.Size != m_Bounds.Size || color != m_Color)
					Create(rect.Size, color);
				m_Bounds = rect;
				if (screen.Contains(rect))
				{
					User32.SetCaretPos(rect.X, rect.Y);
					Show();
				}
				else
				{
					Hide();
				}
			}
		}
	}
}
