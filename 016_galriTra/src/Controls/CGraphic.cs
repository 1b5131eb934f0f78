using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// The client's drawing and branding helpers: fonts, product name and icon, resource images,
	/// colours and screen bounds.
	/// </summary>
	public partial class CGraphic
	{
		private static string fontname = "Microsoft Sans Serif";
		private static FontFamily m_family = null;
		private static float m_sizecoef = 1f;
		private static string m_AppName = "lanvaria";

		public static float DefaultFontSize = 8.25f;
		public static TextRenderingHint TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

		#region Fonts
		/// <summary>
		/// Takes the font family of the client from the configuration ("FontName"); without one the
		/// default family stays.
		/// </summary>
		public static void InitFont()
		{
			try
			{
				string name = System.Configuration.ConfigurationManager.AppSettings["FontName"];
				if (!string.IsNullOrEmpty(name)) m_family = new FontFamily(name);
			}
			catch (Exception ex) { ClientStatic.Log(ex); }
		}

		/// <summary>A point size as pixels at 96 DPI, so 8.25pt becomes 11px.</summary>
		public static Font GetFont(float size)
		{
			return GetFont(size, FontStyle.Regular);
		}

		public static Font GetFont(float size, FontStyle style)
		{
			return GetFontInPixel(size * 96f / 72f, style);
		}

		public static Font GetFontInPixel(float pixels)
		{
			return GetFontInPixel(pixels, FontStyle.Regular);
		}

		public static Font GetFontInPixel(float pixels, FontStyle style)
		{
			if (m_family == null) return new Font(fontname, pixels, style, GraphicsUnit.Pixel);
			return new Font(m_family, m_sizecoef * pixels, style, GraphicsUnit.Pixel);
		}

		/// <summary>The client font of the given point size, keeping the style of the font given.</summary>
		public static Font UpdateFont(Font font, float size)
		{
			return GetFont(size, font != null ? font.Style : FontStyle.Regular);
		}
		#endregion

		#region Branding
		/// <summary>Takes the product name from the licence registration of this client.</summary>
		public static void InitProduct()
		{
			if (ClientStatic.CurrentLic != null && ClientStatic.CurrentLic.Registration != null
				&& !string.IsNullOrEmpty(ClientStatic.CurrentLic.Registration.GeneralProductName))
				m_AppName = ClientStatic.CurrentLic.Registration.GeneralProductName;
		}

		public static string GetAppName()
		{
			return m_AppName;
		}

		public static Icon GetAppIcon()
		{
			try { return Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? SystemIcons.Application; }
			catch { return SystemIcons.Application; }
		}

		public static string GetStatusCopyrightText()
		{
			return m_AppName + " \u00a9 " + DateTime.Now.Year;
		}

		/// <summary>Draws the product logo (resource "LOGO") at x, y in the header; a width of -1 keeps the picture's own size.</summary>
		public static void DrawLogo(Control header, Graphics g, int x, int y, int width)
		{
			Bitmap logo = XmlResource.GetImageByName("LOGO");
			if (logo == null) return;
			int w = width > 0 ? width : logo.Width;
			int h = width > 0 ? logo.Height * width / Math.Max(1, logo.Width) : logo.Height;
			DrawResourceImage(g, logo, new Rectangle(x, y, w, h));
		}
		#endregion

		#region Images
		/// <summary>Draws a shared resource image, locking it while drawing.</summary>
		public static void DrawResourceImage(Graphics g, Image image, Rectangle rect)
		{
			if (image == null) return;
			lock (image) g.DrawImage(image, rect);
		}

		public static void DrawResourceImage(Graphics g, Image image, Point point)
		{
			if (image == null) return;
			lock (image) g.DrawImage(image, point.X, point.Y, image.Width, image.Height);
		}

		private static readonly Hashtable m_Triangles = Hashtable.Synchronized(new Hashtable());

		/// <summary>A 16x16 picture of a small triangle of the given colour, pointing up or down.</summary>
		public static Image GetTriangePicture(bool up, Color color)
		{
			string key = (up ? "u" : "d") + color.ToArgb();
			Bitmap bmp = m_Triangles[key] as Bitmap;
			if (bmp != null) return bmp;
			bmp = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bmp))
			using (SolidBrush b = new SolidBrush(color))
			{
				Point[] pts = up
					? new Point[] { new Point(4, 10), new Point(12, 10), new Point(8, 6) }
					: new Point[] { new Point(4, 6), new Point(12, 6), new Point(8, 10) };
				g.FillPolygon(b, pts);
			}
			m_Triangles[key] = bmp;
			return bmp;
		}

		public static Image GetTriangePicture(bool up, EColorGroup group)
		{
			return GetTriangePicture(up, ClientColors.c_MainColor[(int)group]);
		}

		public static Bitmap CloneBitmap(Bitmap bmp)
		{
			if (bmp == null) return null;
			lock (bmp) return new Bitmap(bmp);
		}

		private static byte[] BmpToArray(Bitmap bmp)
		{
			int length = bmp.Width * bmp.Height * 4;
			byte[] destination = new byte[length];
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(data.Scan0, destination, 0, length);
			bmp.UnlockBits(data);
			return destination;
		}

		/// <summary>A 32bpp bitmap from a B, G, R, A byte buffer of width*height*4 bytes; null on failure.</summary>
		public static Bitmap ArrayToBmp(byte[] rgbValues, int width, int height)
		{
			try
			{
				Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				Marshal.Copy(rgbValues, 0, data.Scan0, width * height * 4);
				bitmap.UnlockBits(data);
				return bitmap;
			}
			catch { return null; }
		}

		/// <summary>A copy with the alpha of every pixel scaled by percent (0..1).</summary>
		public static Bitmap SetTransparent(Bitmap bmp, float percent)
		{
			if (bmp == null) return null;
			if (percent < 0f || percent > 1f) throw new ArgumentException();
			lock (bmp)
			{
				byte[] buffer = BmpToArray(bmp);
				for (int i = 0; i < buffer.Length; i += 4) buffer[i + 3] = (byte)(buffer[i + 3] * percent);
				return ArrayToBmp(buffer, bmp.Width, bmp.Height);
			}
		}
		#endregion

		#region Colours
		/// <summary>The colour moved toward white by part (0..1).</summary>
		public static Color GetLighterColor(Color color, double part)
		{
			return Color.FromArgb(color.A,
				(int)(color.R + (255 - color.R) * part),
				(int)(color.G + (255 - color.G) * part),
				(int)(color.B + (255 - color.B) * part));
		}

		/// <summary>The colour moved toward black by part (0..1).</summary>
		public static Color GetDarkerColor(Color color, double part)
		{
			return Color.FromArgb(color.A, (int)(color.R * (1 - part)), (int)(color.G * (1 - part)), (int)(color.B * (1 - part)));
		}
		#endregion

		#region Screen
		/// <summary>The bounds of all screens together.</summary>
		public static Rectangle ScreenBounds
		{
			get { return GetScreenBounds(); }
		}

		public static Rectangle GetScreenBounds()
		{
			Rectangle r = Rectangle.Empty;
			foreach (Screen s in Screen.AllScreens) r = r.IsEmpty ? s.Bounds : Rectangle.Union(r, s.Bounds);
			return r;
		}

		/// <summary>The working area of the screen that shows the main window.</summary>
		public static Rectangle GetScreenWorkingAreaOfMainform()
		{
			if (ClientStatic.MainForm != null) return Screen.FromControl(ClientStatic.MainForm).WorkingArea;
			return Screen.PrimaryScreen.WorkingArea;
		}
		#endregion

		/// <summary>The small HTML text layout of the UI library, under the client's name.</summary>
		public class LinkText : lanvaria.UI.Classes.CStatic.LinkText
		{
		}

		/// <summary>The GDI string measurer of the UI library, under the client's name.</summary>
		public class StrMeasure : lanvaria.UI.Classes.CStatic.StrMeasure
		{
			/// <summary>
			/// Draws the text at x, y within width, cut with "..." when it is longer; returns
			/// whether it fitted whole.
			/// </summary>
			public bool DrawStringDots(IntPtr hdc, string s, Color color, float x, float y, int width)
			{
				s = s ?? "";
				if (StrLen(s) <= width)
				{
					DrawString(hdc, s, color, x, y);
					return true;
				}
				int n = s.Length;
				while (n > 0 && StrLen(s.Substring(0, n) + "...") > width) n--;
				DrawString(hdc, s.Substring(0, n) + "...", color, x, y);
				return false;
			}
		}
	}
}
