using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

namespace lanvaria.UI.Classes
{
	public partial class CStatic
	{
		/// <summary>
		/// The main body of StrMeasure, as the activation pages' CGraphicA.StrMeasure: fonts made
		/// through GDI and cached by family, pixel size and style; one table of character widths
		/// per font, measured on first use; text drawn with ExtTextOut on the caller's DC.
		/// </summary>
		public partial class StrMeasure
		{
			[DllImport("gdi32.dll")]
			public static extern int SetBkMode(IntPtr hdc, int iBkMode);

			[DllImport("gdi32.dll")]
			private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

			[DllImport("gdi32.dll")]
			private static extern bool GetCharABCWidthsFloatW(IntPtr hdc, uint iFirstChar, uint iLastChar, [Out] ABCFLOAT[] lpABCF);

			[DllImport("gdi32.dll")]
			private static extern int SetTextColor(IntPtr hdc, int crColor);

			[DllImport("gdi32.dll", EntryPoint = "ExtTextOutW", CharSet = CharSet.Unicode)]
			private static extern bool ExtTextOut(IntPtr hdc, int nXStart, int nYStart, uint fuOptions, ref RECT lprc, string lpszString, int cbString, int[] lpDx);

			[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
			private static extern IntPtr CreateFontIndirectW(ref LOGFONT lplf);

			private struct ABCFLOAT
			{
				public float abcfA;
				public float abcfB;
				public float abcfC;
			}

			private const int ETO_CLIPPED = 0x0004;
			private const int ETO_GLYPH_INDEX = 0x0010;
			private const byte CLEARTYPE_NATURAL_QUALITY = 6;
			private const int FW_NORMAL = 400;
			private const int FW_BOLD = 700;

			/// <summary>
			/// Characters up to LastChar are measured one by one; those past it count as one em
			/// wide, as wide glyphs of other scripts are.
			/// </summary>
			public static int LastChar = 0x04FF;

			// Word breaks of DrawStringMultiline: a wrapped row ends just after one of these.
			private static readonly char[] separators = new char[] { ' ', '\t', '-', ',', '.', ';', ':', '!', '?' };

			private static Hashtable hashFont = new Hashtable();
			private static Hashtable hashWidths = new Hashtable();

			private IntPtr m_Hfont = IntPtr.Zero;
			private float m_FontSize;
			private float[] m_Widths = null;
			private bool m_IsDisposed = false;
			private RECT r = new RECT();

			/// <summary>
			/// Starts with 11px Microsoft Sans Serif, so measuring works before the first SetFont.
			/// </summary>
			public StrMeasure()
				: this(new FontFamily("Microsoft Sans Serif"), 11, FontStyle.Regular)
			{
			}

			public StrMeasure(FontFamily fontFamily, float fontSize, FontStyle fontStyle)
			{
				SetFont(fontFamily, fontSize, fontStyle);
			}

			/// <summary>
			/// fontSize is the character height in pixels. The same combination always reuses one
			/// font handle; the widths are measured again on next use.
			/// </summary>
			public void SetFont(FontFamily fontFamily, float fontSize, FontStyle fontStyle)
			{
				string key = fontFamily.Name + "_" + fontSize + "_" + (int)fontStyle;
				if (hashFont.Contains(key))
				{
					m_Hfont = (IntPtr)hashFont[key];
				}
				else
				{
					LOGFONT lplf = new LOGFONT();
					lplf.lfQuality = CLEARTYPE_NATURAL_QUALITY;
					lplf.lfFaceName = fontFamily.Name;
					// A negative height asks for this character height in pixels.
					lplf.lfHeight = -(int)fontSize;
					lplf.lfWeight = ((fontStyle & FontStyle.Bold) != 0) ? FW_BOLD : FW_NORMAL;
					lplf.lfItalic = ((fontStyle & FontStyle.Italic) != 0) ? (byte)1 : (byte)0;
					lplf.lfUnderline = ((fontStyle & FontStyle.Underline) != 0) ? (byte)1 : (byte)0;
					lplf.lfStrikeOut = ((fontStyle & FontStyle.Strikeout) != 0) ? (byte)1 : (byte)0;
					m_Hfont = CreateFontIndirectW(ref lplf);
					hashFont[key] = m_Hfont;
				}
				m_FontSize = fontSize;
				m_Widths = (float[])hashWidths[m_Hfont];
			}

			/// <summary>
			/// Fills the width table of the current font, on hdc or, when it is zero, on a DC of
			/// its own. Tables are shared by every StrMeasure of the same font.
			/// </summary>
			private void InitWidths(IntPtr hdc)
			{
				float[] widths = new float[char.MaxValue + 1];
				ABCFLOAT[] abc = new ABCFLOAT[LastChar + 1];
				Bitmap bmp = null;
				Graphics gr = null;
				if (hdc == IntPtr.Zero)
				{
					bmp = new Bitmap(1, 1);
					gr = Graphics.FromImage(bmp);
					hdc = gr.GetHdc();
				}
				try
				{
					SelectObject(hdc, m_Hfont);
					GetCharABCWidthsFloatW(hdc, 0, (uint)LastChar, abc);
				}
				finally
				{
					if (gr != null)
					{
						gr.ReleaseHdc(hdc);
						gr.Dispose();
						bmp.Dispose();
					}
				}
				for (int i = 0; i < widths.Length; i++)
					widths[i] = (i <= LastChar) ? abc[i].abcfA + abc[i].abcfB + abc[i].abcfC : m_FontSize;
				m_Widths = widths;
				hashWidths[m_Hfont] = widths;
			}

			public float CharLen(char c)
			{
				if (m_Widths == null) InitWidths(IntPtr.Zero);
				return m_Widths[c];
			}

			/// <summary>
			/// The sum of the character widths; no kerning.
			/// </summary>
			public float StrLen(string s)
			{
				return SubStrLen(s, 0, s.Length);
			}

			public float SubStrLen(string s, int start, int length)
			{
				if (m_Widths == null) InitWidths(IntPtr.Zero);
				float f = 0;
				for (int i = start; i < start + length; i++)
					f += m_Widths[s[i]];
				return f;
			}

			/// <summary>
			/// Width of the part of s, starting at x position left, where a tab moves on to the
			/// next multiple of tabWidth (eight widths of 'x' when not positive).
			/// </summary>
			public float SubStrLenTabs(string s, int start, int length, float tabWidth, float left)
			{
				if (m_Widths == null) InitWidths(IntPtr.Zero);
				if (tabWidth <= 0) tabWidth = 8 * m_Widths[120];
				float x = left;
				for (int i = start; i < start + length; i++)
				{
					if (s[i] == '\t')
						x = ((int)((x + tabWidth) / tabWidth)) * tabWidth;
					else
						x += m_Widths[s[i]];
				}
				return x - left;
			}

			/// <summary>
			/// Draws on the given DC with the current font. Colours go as GDI's 0x00BBGGRR; alpha
			/// is ignored.
			/// </summary>
			public void DrawString(IntPtr hdc, string s, Color color, float x, float y)
			{
				SelectObject(hdc, m_Hfont);
				SetTextColor(hdc, color.R + (color.G << 8) + (color.B << 16));
				ExtTextOut(hdc, (int)x, (int)y, 0, ref r, s, s.Length, null);
			}

			/// <summary>
			/// As DrawString, clipped to clip.
			/// </summary>
			public void DrawString(IntPtr hdc, string s, Color color, float x, float y, Rectangle clip)
			{
				RECT rc = new RECT();
				rc.left = clip.Left; rc.top = clip.Top; rc.right = clip.Right; rc.bottom = clip.Bottom;
				SelectObject(hdc, m_Hfont);
				SetTextColor(hdc, color.R + (color.G << 8) + (color.B << 16));
				ExtTextOut(hdc, (int)x, (int)y, ETO_CLIPPED, ref rc, s, s.Length, null);
			}
		}
	}
}
