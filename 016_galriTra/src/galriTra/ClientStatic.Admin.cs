using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra
{
	/// <summary>
	/// The administration's members of the client's static hub: the admin lock (a password set in
	/// the system settings that every admin change asks for) and the server's reload of its data.
	/// </summary>
	public static partial class ClientStatic
	{
		/// <summary>The server is of the Pridaro edition (the monitoring then shows no lines); set by nothing here, as no edition is licensed.</summary>
		public static bool IsPridaro;

		/// <summary>Asks for a view of a user's screen (the monitoring's connected clients).</summary>
		public static readonly SpyViewer spyViewer = new SpyViewer();

		public static readonly System.Drawing.StringFormat SF_NearCenter = SF(System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Center, false);

		/// <summary>Raised when a plugin of this client was updated (the admin's plugin list then refreshes).</summary>
		public static event MethodInvoker OnPluginUpdated;

		/// <summary>Tells the screens that a plugin was updated.</summary>
		public static void PluginUpdated()
		{
			MethodInvoker h = OnPluginUpdated;
			if (h != null) h();
		}

		/// <summary>The plugins as the server has them registered (what this client loads them from).</summary>
		public static ArrayList GetPluginInfos()
		{
			return CP.Admin_Plugins_GetAll();
		}

		/// <summary>Puts a cursor on the main window; CursorClear with the key puts back its own.</summary>
		public static Guid CursorSet(Cursor cursor)
		{
			return CursorSet(cursor, MainForm);
		}

		#region admin lock
		/// <summary>Set when the lock password was entered with "keep for the session".</summary>
		private static bool sm_BlockAdminUnlocked;

		/// <summary>The lock as the server's settings hold it: whether it is on and the MD5 of its password.</summary>
		private static bool BlockAdmin_Settings(out string passmd5)
		{
			passmd5 = "";
			IList common = CP.Admin_SettingsCommonGet();
			Hashtable ht = common == null || common.Count == 0 ? null : common[0] as Hashtable;
			if (ht == null || !(ht["b_BlockAdmin"] is int) || (int)ht["b_BlockAdmin"] == 0) return false;
			passmd5 = ht["s_BlockAdminPass"] as string ?? "";
			return true;
		}

		/// <summary>Whether admin changes are locked now (the lock is on and not opened for this session).</summary>
		public static bool BlockAdmin_IsBlocked()
		{
			string pass;
			return BlockAdmin_Settings(out pass) && !sm_BlockAdminUnlocked;
		}

		/// <summary>Locks admin changes again for this session.</summary>
		public static void BlockAdmin_Lock()
		{
			sm_BlockAdminUnlocked = false;
		}

		public static bool BlockAdmin_Check()
		{
			return BlockAdmin_Check(false);
		}

		/// <summary>
		/// Whether an admin change may go ahead: it may when the lock is off or opened for the
		/// session; otherwise the lock password is asked for. forsession presets "keep for the
		/// session" (the unlock button of the lock's setting).
		/// </summary>
		public static bool BlockAdmin_Check(bool forsession)
		{
			string pass;
			if (sm_BlockAdminUnlocked || !BlockAdmin_Settings(out pass)) return true;
			using (BlockAdminForm f = new BlockAdminForm())
			{
				f.CheckedSeanse = forsession;
				if (f.ShowDialog() != DialogResult.OK) return false;
				if (!String.Equals(Crypt.GetMD5_ANSI_1251(f.EnteredText), pass, StringComparison.OrdinalIgnoreCase))
				{
					lanvariaMB.ShowError(Lang.Get("cli.blockadmin.wrongpass", "Неверный пароль доступа"));
					return false;
				}
				if (f.CheckedSeanse) sm_BlockAdminUnlocked = true;
				return true;
			}
		}
		#endregion

		/// <summary>The address of the server the client works with (the base connection's).</summary>
		public static string ServerAddress
		{
			get { return Utils.IsNullString(AppConfiguration.AppSettings["LogicServerAddress"], "127.0.0.1"); }
		}

		/// <summary>Takes the server's settings (ServiceSettings) anew, as after they were changed.</summary>
		public static void MergeSettings()
		{
			try
			{
				MergeSettings(CP.GetSettings());
			}
			catch (Exception ex)
			{
				Log(ex);
			}
		}

		public static void MergeSettings(ServiceSettings settings)
		{
			if (settings != null) settings.Apply();
		}

		/// <summary>Waits for the event to be set.</summary>
		public static bool WaitForEvent(System.Threading.WaitHandle ev)
		{
			return WaitForEvent(ev, System.Threading.Timeout.Infinite);
		}

		/// <summary>A file of this machine as it is sent to the server.</summary>
		public static CFileData GetFileFromPath_PartialTemp_ClientToServer(string path, bool deleteafterupload, int storeinterval)
		{
			return FileOperator.GetFileFromPath(path);
		}

		/// <summary>Has the server reload its data of the direction from its database; report gets its message.</summary>
		public static bool Admin_ReloadServerFromDB(ESrvReloadDirection direction, ref string report)
		{
			try
			{
				return CP.Admin_ReloadServerFromDB(direction, ref report);
			}
			catch (Exception ex)
			{
				Log(ex);
				report = ex.Message;
				return false;
			}
		}
	}
}
