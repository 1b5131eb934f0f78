using System.Drawing;

namespace galriTra
{
	/// <summary>Client-wide display settings.</summary>
	public static class ClientSettings
	{
		/// <summary>The fixed-pitch font of the SQL and script text editors.</summary>
		public static Font font_SqlEditor = new Font(FontFamily.GenericMonospace, 10f);
	}
}
