using System;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The view of another user's screen (right CanWatchScreenShot). The screenshot is asked of the
	/// user's client through the server, which the stand-in does not relay: the request says so.
	/// </summary>
	public class SpyViewer
	{
		public void Request(Guid iduser)
		{
			ClientStatic.Notify.ShowWarning(Lang.Get("cli.notify.screenshotunavailable", "Просмотр экрана пользователя недоступен"));
		}
	}
}
