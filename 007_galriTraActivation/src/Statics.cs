/*
 * Holds shared static helpers: two alpha constants, a colour blend, opening a resource through the
 * shell, and a settable working-directory string.
 */
using System;
using System.Drawing;


namespace galriTra.Activation
{
	public class Statics
	{
		public const byte Alpha = 55;
		public const byte ShadowAlpha = 20;
		private Statics()
		{
		}
		/// <summary>
		/// alpha weights color1 here, and the result is truncated, not rounded. With alpha 0.25, R
		/// 200 and R 100 give 125.
		/// </summary>
		public static Color ColorMix(System.Drawing.Color color1, System.Drawing.Color color2, float alpha)
		{
			byte a = (byte)(color1.A * alpha + color2.A * (1f - alpha));
			byte r = (byte)(color1.R * alpha + color2.R * (1f - alpha));
			byte g = (byte)(color1.G * alpha + color2.G * (1f - alpha));
			byte b = (byte)(color1.B * alpha + color2.B * (1f - alpha));
			return System.Drawing.Color.FromArgb(a, r, g, b);
		}

		/// <summary>
		/// Открыть в default web-browser некоторый ресурс
		/// </summary>
		/// <param name="link"></param>
		public static void BrowseWeb(string link)
		{
			// The link is started through the "Open" verb, and any exception is caught and
			// discarded.
			try
			{
                System.Diagnostics.Process f = new System.Diagnostics.Process();
				f.StartInfo.FileName = link;
				f.StartInfo.Verb = "Open";
				f.Start();
			}
			catch (Exception e)
			{
				e.ToString();
			}
		}

		/// <summary>
		/// рабочий каталог
		/// </summary>
		static string m_WorkDir = "";
		public static string WorkDir
		{
			get { return m_WorkDir; }
			set
			{
				m_WorkDir = value;
			}
		}

	}
}
