using System;
using System.Drawing;

namespace galriTra.Controls
{
	public partial class CGraphic
	{
		/// <summary>
		/// Draws text in r with each place that holds search (any case) marked: filled with back and
		/// written with marked; the rest written with fore. An empty search draws plain text.
		/// </summary>
		public static void DrawHighlightedText(Graphics g, string text, string search, Font font, Rectangle r,
			Brush fore, Brush marked, Brush back, StringFormat sf)
		{
			text = text ?? "";
			int at = String.IsNullOrEmpty(search) ? -1 : text.IndexOf(search, StringComparison.CurrentCultureIgnoreCase);
			if (at < 0)
			{
				g.DrawString(text, font, fore, r, sf);
				return;
			}
			// Left to right, piece by piece: the text before a match, the match, and so on.
			StringFormat one = new StringFormat(sf);
			one.Trimming = StringTrimming.None;
			one.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
			float x = r.Left;
			int pos = 0;
			while (pos < text.Length && x < r.Right)
			{
				bool match = at == pos;
				int end = match ? pos + search.Length : (at < 0 ? text.Length : at);
				string piece = text.Substring(pos, end - pos);
				float w = g.MeasureString(piece, font, new PointF(0, 0), one).Width;
				RectangleF pr = new RectangleF(x, r.Top, Math.Min(w, r.Right - x), r.Height);
				if (match) g.FillRectangle(back, pr);
				g.DrawString(piece, font, match ? marked : fore, pr, one);
				x += w;
				pos = end;
				if (match) at = text.IndexOf(search, pos, StringComparison.CurrentCultureIgnoreCase);
			}
		}
	}
}
