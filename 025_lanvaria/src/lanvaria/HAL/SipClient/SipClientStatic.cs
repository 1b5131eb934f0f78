/*
 * Keeps process-wide static settings and helpers for the SIP client: terminal and server
 * addresses, current login data, headset behaviour flags and the index of the active connection.
 * GetConfigSettingForCurrentConnection turns that index into a per-connection app-settings key.
 * The Registry_ methods read and write values under HKEY_CURRENT_USER, mostly in a subkey named
 * after TerminalAddress, so values are kept per terminal and TerminalAddress must be set before
 * those methods run. Each helper logs any exception and swallows it; the read helpers then return
 * the caller's default.
 */
using System;
using Microsoft.Win32;

using lanvaria.LogServer;

namespace lanvaria.HAL.SipClient
{
	public class SipClientStatic
	{
		/// <summary>
		/// Selects the registry subkey used by the per-terminal Registry_ methods; changing it
		/// later points reads and writes at a different subkey.
		/// </summary>
		public static string TerminalAddress { get { return m_TerminalAddress; } set { m_TerminalAddress = value; } }
		private static string                    m_TerminalAddress = "";
		/// <summary>
		/// This property is read-only, with a separate setter method; the value starts empty.
		/// </summary>
		public static string ServerAddress { get { return m_ServerAddress; } }
		public static void SetServerAddress(string serveraddress){ m_ServerAddress = serveraddress; }
		private static string                    m_ServerAddress = "";

		private static lanvaria.Service.LoginData m_CurrentLoginData;

		public static lanvaria.Service.LoginData CurrentLoginData { get { return m_CurrentLoginData; } }
		public static void SetLoginData(lanvaria.Service.LoginData logindata) { m_CurrentLoginData = logindata; }

		public static bool HALHeadSetAutoHookUp { get { return m_HALHeadSetAutoHookUp; } set { m_HALHeadSetAutoHookUp = value; } }
		private static bool m_HALHeadSetAutoHookUp = false;
		/// <summary>
		/// Stored as a byte, so the range is 0 to 255 seconds; the default is 3.
		/// </summary>
		public static byte HALHeadSetAutoHookUpTimeoutSec { get { return m_HALHeadSetAutoHookUpTimeoutSec; } set { m_HALHeadSetAutoHookUpTimeoutSec = value; } }
		private static byte m_HALHeadSetAutoHookUpTimeoutSec = 3;
		public static bool HALHeadSetAutoHookDown { get { return m_HALHeadSetAutoHookDown; } set { m_HALHeadSetAutoHookDown = value; } }
		private static bool m_HALHeadSetAutoHookDown = false;
		public static bool HALHeadSetKeyBoard { get { return m_HALHeadSetKeyBoard; } set { m_HALHeadSetKeyBoard = value; } }
		private static bool m_HALHeadSetKeyBoard = false;
		public static bool HALUseKeyHook { get { return m_HALUseKeyHook; } set { m_HALUseKeyHook = value; } }
		private static bool m_HALUseKeyHook = true;
		public static bool HALHeadSetUseACM { get { return m_HALHeadSetUseACM; } set { m_HALHeadSetUseACM = value; } }
		private static bool m_HALHeadSetUseACM = false;

		/// <summary>
		/// A value of 0 selects the base configuration keys; any other value selects suffixed keys,
		/// as built below.
		/// </summary>
		public static int ConnectionIdx { get { return m_ConnectionIdx; } set { m_ConnectionIdx = value; } }
		private static int m_ConnectionIdx = 0;

        /// <summary>
        /// For index 0 the key is used unchanged; otherwise "_" and the index are appended, so key
        /// "Server" with ConnectionIdx 2 reads "Server_2".
        /// </summary>
        public static string GetConfigSettingForCurrentConnection(string key)
        {
			if (m_ConnectionIdx==0)
				return Classes.AppConfiguration.AppSettings[key];
			else
				return Classes.AppConfiguration.AppSettings[key+"_" +m_ConnectionIdx.ToString()];
        }
		

		public static void LogCommon(string sender, string text)
		{
			CommonLog.Write(sender, text);
		}

		public static void Log(string text) { LogServer.Log.Write(text); }
		/// <summary>
		/// Writes the exception's full ToString text, which includes its type, message and stack
		/// trace.
		/// </summary>
		public static void Log(Exception ex) { LogServer.Log.Write(ex.ToString()); }


        /// <summary>
        /// Opens the per-terminal subkey with CreateSubKey, which creates the subkey if it is
        /// absent, so even a read leaves the subkey in place. GetValue returns def when the value
        /// is missing. A stored value that is not a string makes the cast throw; the exception is
        /// logged and def is returned.
        /// </summary>
        public static string Registry_GetString(string key, string def)
        {
            string retval = def;
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + TerminalAddress);

                if (reg != null)
                {
                    retval = (string)reg.GetValue(key, def);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                // Closes the key when the failure came after opening it, for example from the
                // cast.
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return retval;
        }

        /// <summary>
        /// Same pattern as Registry_GetString: a missing value gives def. A value of another kind,
        /// such as a string, fails the unboxing cast to int and also gives def after logging.
        /// </summary>
        public static int Registry_GetInt(string key, int def)
        {
            int retval = def;
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + TerminalAddress);

                if (reg != null)
                {
                    retval = (int)reg.GetValue(key, def);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the raw stored object and leaves any type check to the caller.
        /// </summary>
        public static object Registry_Get(string key, object def)
        {
            object retval = def;
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + TerminalAddress);

                if (reg != null)
                {
                    retval = reg.GetValue(key, def);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return retval;
        }

        /// <summary>
        /// SetValue picks the registry value kind from the runtime type of val; failures, including
        /// a null val, are logged and dropped.
        /// </summary>
        public static void Registry_Set(string key, object val)
        {
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + TerminalAddress);

                if (reg != null)
                {
                    reg.SetValue(key, val);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        /// <summary>
        /// Passing false makes deleting a missing value a no-op instead of an exception.
        /// </summary>
        public static void Registry_DeleteValue(string key)
        {
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + TerminalAddress);

                if (reg != null)
                {
                    reg.DeleteValue(key, false);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        /// <summary>
        /// Uses the fixed __root subkey, so values written here are shared whatever TerminalAddress
        /// holds.
        /// </summary>
        public static void Registry_SetRoot(string key, object val)
        {
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root");

                if (reg != null)
                {
                    reg.SetValue(key, val);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        /// <summary>
        /// Reads from the same shared __root subkey as Registry_SetRoot and returns def when the
        /// value is missing or the read fails.
        /// </summary>
        public static object Registry_GetRoot(string key, object def)
        {
            object retval = def;
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root");

                if (reg != null)
                {
                    retval = reg.GetValue(key, def);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return retval;
        }


        /// <summary>
        /// Reads from any path under HKEY_CURRENT_USER; like the other helpers, it creates the
        /// subkey if it does not exist.
        /// </summary>
        public static object Registry_GetObjectUser(string path, string key, object def)
        {
            object retval = def;
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.CreateSubKey(path);

                if (reg != null)
                {
                    retval = reg.GetValue(key, def);

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return retval;
        }


	}
}
