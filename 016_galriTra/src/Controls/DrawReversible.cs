using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Drawing on the screen that a second identical call takes away again (reversible lines, as
	/// ControlPaint draws them); the calendars and the tab header draw their moving marks with it.
	/// Coordinates are screen coordinates and angles are in degrees, clockwise from 3 o'clock.
	/// </summary>
	public static class DrawReversible
	{
		/// <summary>The point at the angle and radius from the centre (0, 0).</summary>
		public static void GetCoordinatePointOfAngleAndRadiusLeft0(double angle, double radius, out int x, out int y)
		{
			double a = angle * Math.PI / 180.0;
			x = (int)Math.Round(radius * Math.Cos(a));
			y = (int)Math.Round(radius * Math.Sin(a));
		}

		/// <summary>A line of the given width, drawn as parallel one-pixel reversible lines.</summary>
		public static void DrawLine(int x1, int y1, int x2, int y2, int width, Color color)
		{
			width = Math.Max(1, width);
			bool steep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
			for (int i = 0; i < width; i++)
			{
				int d = i - width / 2;
				if (steep) ControlPaint.DrawReversibleLine(new Point(x1 + d, y1), new Point(x2 + d, y2), color);
				else ControlPaint.DrawReversibleLine(new Point(x1, y1 + d), new Point(x2, y2 + d), color);
			}
		}

		/// <summary>The outline of a pie of the ellipse in rect, from startAngle over sweepAngle.</summary>
		public static void DrawPie(RectangleF rect, float startAngle, float sweepAngle, Color color)
		{
			PointF c = new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
			int steps = Math.Max(2, (int)Math.Abs(sweepAngle) / 5);
			Point prev = Point.Round(c);
			for (int i = 0; i <= steps; i++)
			{
				double a = (startAngle + sweepAngle * i / steps) * Math.PI / 180.0;
				Point p = Point.Round(new PointF(c.X + (float)(rect.Width / 2 * Math.Cos(a)), c.Y + (float)(rect.Height / 2 * Math.Sin(a))));
				ControlPaint.DrawReversibleLine(prev, p, color);
				prev = p;
			}
			ControlPaint.DrawReversibleLine(prev, Point.Round(c), color);
		}
	}
}
