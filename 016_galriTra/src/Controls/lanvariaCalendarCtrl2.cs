using System;
using System.Drawing;

namespace galriTra.Controls
{
	/// <summary>
	/// The second popup style of the calendar combos (calendar view 2): the month calendar of
	/// lanvariaCalendarCtrl, with the colour mixing the combos use for the popup background.
	/// </summary>
	public class lanvariaCalendarCtrl2 : lanvariaCalendarCtrl
	{
		/// <summary>color1 weighted by part (0..1) against color2; 0.3 toward White gives a light tint.</summary>
		public static Color ColorMix(Color color1, Color color2, float part)
		{
			float f1 = Math.Max(0f, Math.Min(1f, part)), f2 = 1f - f1;
			return Color.FromArgb((int)Math.Round(color1.R * f1 + color2.R * f2),
				(int)Math.Round(color1.G * f1 + color2.G * f2),
				(int)Math.Round(color1.B * f1 + color2.B * f2));
		}
	}
}
