using System;
using System.Drawing;

namespace galriTra
{
	/// <summary>The colours the form designer derives from a group's colour for its elements.</summary>
	public static partial class StaticFunctions
	{
		/// <summary>The colour darkened by a share (0..1) towards black.</summary>
		public static Color GetDarkerColor(this Color c, double share)
		{
			return Mix(c, Color.Black, share);
		}

		/// <summary>The colour lightened by a share (0..1) towards white.</summary>
		public static Color GetLighterColor(this Color c, double share)
		{
			return Mix(c, Color.White, share);
		}

		/// <summary>The colour greyed by a share (0..1) towards its grey of the same brightness.</summary>
		public static Color GetGrayerColor(this Color c, double share)
		{
			int g = (int)Math.Round(c.R * 0.299 + c.G * 0.587 + c.B * 0.114);
			return Mix(c, Color.FromArgb(g, g, g), share);
		}

		private static Color Mix(Color c, Color to, double share)
		{
			share = Math.Max(0, Math.Min(1, share));
			Func<int, int, int> m = (a, b) => (int)Math.Round(a + (b - a) * share);
			return Color.FromArgb(c.A, m(c.R, to.R), m(c.G, to.G), m(c.B, to.B));
		}
	}
}
