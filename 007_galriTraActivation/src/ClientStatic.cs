using System.Windows.Forms;

namespace galriTra.Activation
{
	/// <summary>
	/// The few members of the client's galriTra.ClientStatic that this library's controls call; the
	/// client references this library, not the other way round, so they stand here.
	/// </summary>
	internal static class ClientStatic
	{
		public static void LogCommon(string sender, string text)
		{
			lanvaria.LogServer.CommonLog.Write(sender, text);
		}

		public static void BrowseWeb(string link)
		{
			Statics.BrowseWeb(link);
		}

		public static void CursorSetToControl(Cursor cursor, Control ctrl)
		{
			if (ctrl == null || ctrl.IsDisposed) return;
			if (ctrl.InvokeRequired) { ctrl.BeginInvoke(new MethodInvoker(() => ctrl.Cursor = cursor)); return; }
			ctrl.Cursor = cursor;
		}

		public static void CursorClearToControl(Control ctrl)
		{
			CursorSetToControl(Cursors.Default, ctrl);
		}
	}

	/// <summary>
	/// The client's colours that this library's controls use (the same values as the client's
	/// galriTra.ClientColors).
	/// </summary>
	internal static class ClientColors
	{
		public static System.Drawing.Color c_HeaderBack = System.Drawing.Color.FromArgb(23, 108, 167);
		public static System.Drawing.Color[] c_MainColor = new System.Drawing.Color[]
		{
			System.Drawing.Color.FromArgb(152, 192, 109),
			System.Drawing.Color.FromArgb(191, 186, 111),
			System.Drawing.Color.FromArgb(186, 74, 67),
			System.Drawing.Color.FromArgb(120, 133, 144),
			System.Drawing.Color.FromArgb(23, 108, 167)
		};
		public static System.Drawing.Color c_CorrectBackground = System.Drawing.Color.FromArgb(223, 254, 218);
		public static System.Drawing.Color c_IncorrectBackground = System.Drawing.Color.FromArgb(252, 203, 203);
	}
}
