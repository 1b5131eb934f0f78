using System;
using System.Runtime.InteropServices;

namespace lanvaria.UI.Classes
{
	public partial class CStatic
	{
		/// <summary>
		/// The caret calls of the Windows API that the editors use.
		/// </summary>
		public static class User32
		{
			[DllImport("user32.dll")]
			public static extern bool CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);
			[DllImport("user32.dll")]
			public static extern bool DestroyCaret();
			[DllImport("user32.dll")]
			public static extern bool ShowCaret(IntPtr hWnd);
			[DllImport("user32.dll")]
			public static extern bool HideCaret(IntPtr hWnd);
			[DllImport("user32.dll")]
			public static extern bool SetCaretPos(int x, int y);
		}

		/// <summary>
		/// The GDI calls the multi-line editor paints its background and selection with.
		/// </summary>
		public static class Gdi32
		{
			public enum PenStyles
			{
				PS_SOLID = 0
			}

			[DllImport("gdi32.dll")]
			public static extern IntPtr CreatePen(PenStyles fnPenStyle, int nWidth, int crColor);
			[DllImport("gdi32.dll")]
			public static extern IntPtr CreateSolidBrush(int crColor);
			[DllImport("gdi32.dll")]
			public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
			[DllImport("gdi32.dll")]
			public static extern bool DeleteObject(IntPtr hObject);
			[DllImport("gdi32.dll")]
			public static extern bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
		}
	}
}
