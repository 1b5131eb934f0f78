using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace galriTra
{
	/// <summary>
	/// The client's static hub: the members the control kit calls (log, string formats, registry,
	/// cursors, session state). The server link and the start add their members in other files.
	/// </summary>
	public static partial class ClientStatic
	{
		#region Log
		public static void Log(string text) { lanvaria.LogServer.Log.Write(text); }
		public static void Log(Exception ex) { lanvaria.LogServer.Log.Write(ex.ToString()); }
		public static void Log(string text, Exception ex) { lanvaria.LogServer.Log.Write(text + " " + ex); }
		public static void LogCommon(string sender, string text) { lanvaria.LogServer.CommonLog.Write(sender, text); }
		#endregion

		#region Server
		/// <summary>The proxy to the telephony server.</summary>
		public static lanvaria.Service.ICPInternal CP = null;
		#endregion

		#region Session
		/// <summary>The address of this terminal; the registry values are kept under it.</summary>
		public static string TerminalAddress = "";
		/// <summary>Set when Windows ends the session, so forms close without asking.</summary>
		public static bool SessionEnding = false;
		/// <summary>Set while the client unloads; background loops wait instead of failing.</summary>
		public static ManualResetEvent StopEvent = null;
		public static Form MainForm = null;
		/// <summary>The licence file of this client; the product name comes from its registration.</summary>
		public static lanvaria.Objects.LXmlFile CurrentLic = null;
		/// <summary>The form that holds detached controls while the main window is hidden.</summary>
		public static Form LoopForm = null;
		public static Point SqlTextFormLocation = new Point(100, 100);
		public static Size SqlTextFormSize = new Size(600, 400);

		/// <summary>Waits the given milliseconds, or less when StopEvent is set.</summary>
		public static void Timeout(int ms)
		{
			if (StopEvent != null) StopEvent.WaitOne(ms, false);
			else Thread.Sleep(ms);
		}
		#endregion

		#region String formats
		private static StringFormat SF(StringAlignment h, StringAlignment v, bool dots)
		{
			StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
			sf.Alignment = h;
			sf.LineAlignment = v;
			sf.Trimming = dots ? StringTrimming.EllipsisCharacter : StringTrimming.None;
			return sf;
		}
		public static readonly StringFormat SF_NearNear = SF(StringAlignment.Near, StringAlignment.Near, false);
		public static readonly StringFormat SF_NearNear_dots = SF(StringAlignment.Near, StringAlignment.Near, true);
		public static readonly StringFormat SF_NearCenter_dots = SF(StringAlignment.Near, StringAlignment.Center, true);
		public static readonly StringFormat SF_NearFar_dots = SF(StringAlignment.Near, StringAlignment.Far, true);
		public static readonly StringFormat SF_CenterNear_dots = SF(StringAlignment.Center, StringAlignment.Near, true);
		public static readonly StringFormat SF_CenterCenter_dots = SF(StringAlignment.Center, StringAlignment.Center, true);
		public static readonly StringFormat SF_CenterFar_dots = SF(StringAlignment.Center, StringAlignment.Far, true);
		public static readonly StringFormat SF_FarNear_dots = SF(StringAlignment.Far, StringAlignment.Near, true);
		public static readonly StringFormat SF_FarCenter_dots = SF(StringAlignment.Far, StringAlignment.Center, true);
		public static readonly StringFormat SF_FarFar_dots = SF(StringAlignment.Far, StringAlignment.Far, true);
		#endregion

		#region Registry
		// The values live under HKCU\Software\lanvaria\<TerminalAddress>; a failure is logged and
		// the default is returned.
		private static RegistryKey OpenKey()
		{
			return Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + TerminalAddress);
		}

		public static object Registry_Get(string key, object def)
		{
			try
			{
				using (RegistryKey reg = OpenKey())
					return reg == null ? def : reg.GetValue(key, def);
			}
			catch (Exception ex) { Log(ex); return def; }
		}

		public static string Registry_GetString(string key, string def)
		{
			try { return (string)Registry_Get(key, def); }
			catch (Exception ex) { Log(ex); return def; }
		}

		public static int Registry_GetInt(string key, int def)
		{
			try { return (int)Registry_Get(key, def); }
			catch (Exception ex) { Log(ex); return def; }
		}

		public static void Registry_Set(string key, object val)
		{
			try
			{
				using (RegistryKey reg = OpenKey())
					if (reg != null) reg.SetValue(key, val);
			}
			catch (Exception ex) { Log(ex); }
		}

		public static void Registry_DeleteValue(string key)
		{
			try
			{
				using (RegistryKey reg = OpenKey())
					if (reg != null) reg.DeleteValue(key, false);
			}
			catch (Exception ex) { Log(ex); }
		}
		#endregion

		#region Cursors
		// CursorSet puts a cursor on a control and returns a key; CursorClear with that key puts
		// back the cursor the control had before.
		private static readonly Hashtable m_Cursors = Hashtable.Synchronized(new Hashtable());

		public static Guid CursorSet(Cursor cursor, Control ctrl)
		{
			Guid g = Guid.NewGuid();
			if (ctrl == null) return g;
			m_Cursors[g] = new object[] { ctrl, ctrl.Cursor };
			CursorSetToControl(cursor, ctrl);
			return g;
		}

		public static void CursorClear(Guid guid)
		{
			object[] saved = m_Cursors[guid] as object[];
			if (saved == null) return;
			m_Cursors.Remove(guid);
			CursorSetToControl((Cursor)saved[1], (Control)saved[0]);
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

		public static bool CursorCheckControl(Cursor cursor, Control ctrl)
		{
			return ctrl != null && ctrl.Cursor == cursor;
		}
		#endregion
	}
}
