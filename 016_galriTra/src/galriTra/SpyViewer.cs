using System;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The view of another user's screen (ClientStatic.spyViewer). The window that shows the
	/// screenshot a user's client sends back is not in the sources: a request says so.
	/// </summary>
	public class SpyViewer
	{
		public void Request(Guid iduser)
		{
			ClientStatic.Log("Screen view of user " + iduser + " asked for: the screen view window is not in the client");
			ClientStatic.Notify.ShowWarning(Lang.Get("cli.spyviewer.notavailable", "Просмотр экрана недоступен"));
		}
	}
}
