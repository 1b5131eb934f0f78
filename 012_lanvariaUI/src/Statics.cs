using System.Drawing;

namespace lanvaria.UI
{
	/// <summary>
	/// The colour mix OTextBox fades its scrolled edge with, as the activation pages' Statics has
	/// it: alpha 1 gives color1 and 0 gives color2, truncated.
	/// </summary>
	internal class Statics
	{
		private Statics()
		{
		}

		public static Color ColorMix(Color color1, Color color2, float alpha)
		{
			byte a = (byte)(color1.A * alpha + color2.A * (1f - alpha));
			byte r = (byte)(color1.R * alpha + color2.R * (1f - alpha));
			byte g = (byte)(color1.G * alpha + color2.G * (1f - alpha));
			byte b = (byte)(color1.B * alpha + color2.B * (1f - alpha));
			return Color.FromArgb(a, r, g, b);
		}
	}
}
