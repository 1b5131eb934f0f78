using System;
using System.Net;
using System.Windows.Forms;
using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra
{
	public partial class LoginForm
	{
		/// <summary>
		/// Fetches the files the server has newer into LiveUpdate; when it did, the start ends with
		/// code 5 so that the starter puts them in place.
		/// </summary>
		static partial void CheckLiveUpdate(SCProvider_B cp, ref bool updated)
		{
			if (!Utils.IsNullBool(AppConfiguration.AppSettings["UseLiveUpdate"], true)) return;
			try
			{
				if (!Updater.CheckUpdates(cp, Dns.GetHostName()) || !Updater.GetUpdates()) return;
			}
			catch (Exception ex)
			{
				ClientStatic.Log("Live update failed", ex);
				return;
			}
			Log.Write("Live update files were fetched, restarting");
			SetReturnCode(5);
			LiveUpdateEvent.Set();
			LoginForm lf = LF;
			if (lf != null && lf.IsHandleCreated)
			{
				lf.BeginInvoke(new MethodInvoker(lf.Close));
			}
			updated = true;
		}
	}
}
