/*
 * Wraps the SIP engine in static state: one registered account, the current call trunk and a list
 * of all trunks still being tracked. StartSIP initializes the engine once, builds the account from
 * login data and configuration overrides, hooks the account events and hands Register to
 * GlobalTimer. Incoming calls and Command_CreateCall make a new trunk current, append it to
 * m_ActiveSipTrunks and hook its events through HandleTrunk. Trunk events then drive Media tones,
 * PhoneAUX and the static events. m_SkipGenDisconnectTrunks decides the PerformLogout flag
 * reported when a trunk disconnects, and StartSIP must have run before the commands, since it
 * creates m_ActiveSipTrunks.
 */
using System; 
using System.Threading;
using System.Windows.Forms; 
using System.Collections; 
using System.Collections.Generic;
using System.Drawing; 

using lanvaria; 
using lanvaria.Objects; 
using lanvaria.Classes; 
using lanvaria.Service;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;
using LogServer = lanvaria.LogServer;
using lanvaria.Tcp;

using galriTra; 
using lanvaria.HAL;
using lanvaria.HAL.SipClient; 

namespace galriTra.Controls
{
	public class PhoneSIP
	{
		/// <summary>
		/// Set by StartSIP and cleared by StopSIP; the codec updaters and commands return early
		/// while it is null.
		/// </summary>
		private static SIP_Account m_CurrentSipAccount = null;
		/// <summary>
		/// Trunk that DTMF, hold, refer and the state properties act on; null when no call is
		/// selected.
		/// </summary>
		private static SIP_Trunk m_CurrentSipTrunk = null;

		public static SIP_Account CurrentSipAccount { get { return m_CurrentSipAccount; } }
		public static SIP_Trunk CurrentSipTrunk { get { return m_CurrentSipTrunk; } }

		/// <summary>
		/// Trunks not yet processed by trunk_CallDisconnected, in the order they were added; when
		/// the current trunk ends, the last entry becomes current.
		/// </summary>
		private static List<SIP_Trunk> m_ActiveSipTrunks;
		public static List<SIP_Trunk> ActiveSipTrunks { get { return m_ActiveSipTrunks; } }

		/// <summary>
		/// Lets SIP.Initialize run once per StartSIP/StopSIP cycle; StopSIP clears it so the next
		/// start initializes again.
		/// </summary>
		private static bool m_IsSipInitialized = false;
		/// <summary>
		/// Used only as the owner object passed to GlobalTimer for the delayed re-register in
		/// RestartSIP.
		/// </summary>
		private static object m_TimerObjReregister = new object();

		/// <summary>
		/// Tracks registration so OnRegistered and OnUnregistered fire only on a change, while the
		/// invokers fire on every engine callback.
		/// </summary>
		private static volatile bool m_IsRegistered = false;
		

		public static event MethodInvokerSimple OnRegistered;
		public static event MethodInvokerSimple OnUnregistered;
		public static event MethodInvokerSimple OnIncomingCall;

		public static event Action<string, string> OnSipTextMessage;
		public static event Action<bool> OnHoldStateChanged;

		public static event Action<SIP_Trunk, bool> OnVideoSessionStarted;
		public static event Action<SIP_Trunk, bool> OnVideoSessionStopped;
		public static event Action<SIP_Trunk, Bitmap> OnVideoFrameReady;
		
		private static MethodInvokerSimple m_SipRegisterInvoker;
		public static MethodInvokerSimple SipRegisterInvoker
		{
			get { return m_SipRegisterInvoker; }
			set { m_SipRegisterInvoker = value; }
		}

		private static MethodInvokerSimple m_SipUnregisterInvoker;
		public static MethodInvokerSimple SipUnregisterInvoker
		{
			get { return m_SipUnregisterInvoker; }
			set { m_SipUnregisterInvoker = value; }
		}

		/// <summary>
		/// Configuration reader handed to the engine. Keys are upper-cased before matching, so
		/// "log_root" and "LOG_ROOT" both return the LOG_root setting; any key not matched is
		/// looked up in AppSettings exactly as given.
		/// </summary>
		private static string HAL_ReadProfile(string key)
		{
			switch (key.ToUpper())
			{
				// Working directory with a trailing backslash appended.
				case "WORK_ROOTDIR": return string.Format("{0}\\", LanvariaApp.WorkDirectory);
				case "LOG_ROOT": return AppConfiguration.AppSettings["LOG_root"];
				case "LOG_HARDWARE": return AppConfiguration.AppSettings["LOG_hardware"];
				case "LOGPREF_HARDWARE":
				case "LOGPREFIX_HARDWARE": return AppConfiguration.AppSettings["LOGpref_hardware"];
				case "TraceHALService": return "1";
			}
			return AppConfiguration.AppSettings[key];
		}
		/// <summary>
		/// Looks up localized text under the "hw." prefix, with an empty default.
		/// </summary>
		private static string HAL_GetLocalString(string key)
		{
			return Lang.Get("hw." + key, "");
		}

		public static void StartSIP()
		{
			try
			{
				// ReadConfigValue is assigned before Initialize so the engine reads its settings
				// through HAL_ReadProfile.
				if (!m_IsSipInitialized)
				{
					SIP.ReadConfigValue = HAL_ReadProfile;
                    SIP.Initialize();
					m_IsSipInitialized = true;
				}

				// Drops subscribers from the previous session before a new account is created; the
				// video events are not cleared here.
				CleanupEvents();
				// A fresh list, so trunks from an earlier session are no longer tracked or
				// disconnected by DisconnectAll.
				m_ActiveSipTrunks = new List<SIP_Trunk>();

				LoginData loginData = SipClientStatic.CurrentLoginData;
				string SipProxyAddress = SipClientStatic.ServerAddress;
				ushort SipProxyPort = (ushort)loginData.SipPort;

				// An empty domain in the login data falls back to the proxy address.
				string SipDomain = string.IsNullOrEmpty(loginData.SipDomain) ? SipProxyAddress : loginData.SipDomain;
				string SipUsername = loginData.SipUser;
				string SipLogin = loginData.SipLogin;
				string SipPass = loginData.SipPass;

				// Mode 0 keeps the domain above, 1 forces the proxy address, and any other value
				// (the default is 2) resolves the proxy host to an address, keeping the earlier
				// domain when resolution returns null.
				int SipDomainMode = Utils.IsNullInt(AppConfiguration.AppSettings["SipDomainMode"], 2);

				switch (SipDomainMode)
				{
					case 0: break;
					case 1: SipDomain = SipProxyAddress; break;
					default:
						{
							string calcIP = Utils.GetHostAddress(SipProxyAddress, null);
							if (calcIP != null)
								SipDomain = calcIP;
						}
						break;
				}

				// A fresh GUID is the default, so the per-connection setting overrides the domain
				// only when it exists and is not empty.
				string rndDomain = Guid.NewGuid().ToString();
				string keyDomain = Utils.IsNullString(SipClientStatic.GetConfigSettingForCurrentConnection("SipDomain"), rndDomain);
				if (keyDomain != "" && keyDomain != rndDomain)
					SipDomain = keyDomain;

				// int.MinValue marks a missing setting; only 1..65535 overrides the port, so 5070
				// is used while 0 or 70000 leave the login port.
				int rndPort = int.MinValue;
				int keyPort = Utils.IsNullInt(SipClientStatic.GetConfigSettingForCurrentConnection("SipPort"), rndPort);
				if (keyPort > 0 && keyPort < 65536)
					SipProxyPort = (ushort)keyPort;

				SIP_Account SipAccount = null;
                try
                {
                    LogServer.CommonLog.Write("SIPengine", $"<- CreateAccount");
                    SipAccount = SIP.CreateAccount(SipUsername, SipDomain);
                }
                finally
                {
                    LogServer.CommonLog.Write("SIPengine", $"returned CreateAccount");
                }
                // Stored before configuration because UpdateAudioCodec and UpdateVideoCodec read
                // m_CurrentSipAccount and would skip a null account.
                m_CurrentSipAccount = SipAccount;
				SipAccount.SetAuthentication(SipLogin, SipPass);
				SipAccount.SetProxyAddress(SipProxyAddress, SipProxyPort, SIP_TransportType.UDP);
				// When SipExpires is absent, the expiry is 1800 plus CVarInt.Next(1800).
				SipAccount.Expires = Utils.IsNullInt(AppConfiguration.AppSettings["SipExpires"], 1800 + CVarInt.Next(1800));

				int customLocalPort = Utils.IsNullInt(AppConfiguration.AppSettings["SipLocalPort"], 0);
				if (customLocalPort > 0)
					SipAccount.SetLocalPort((ushort)customLocalPort);

				// Keep-alive is on only for a positive setting, and the interval is capped at 180:
				// 300 gives 180, while 0 disables it.
				int keepaliveSec = Utils.IsNullInt(AppConfiguration.AppSettings["SipForceKeepAliveIntervalSec"], 0);
				SipAccount.SetKeepAlive(keepaliveSec > 0, Math.Min(180, keepaliveSec));

				UpdateAudioCodec();
				UpdateVideoCodec();

				SipAccount.Registered += account_Registered;
				SipAccount.Unregistered += account_Unregistered;
				SipAccount.IncomingCall += account_IncomingCall;
				SipAccount.NamedEvent += account_NamedEvent;

				// Registration is not called here. GlobalTimer is given the account as owner and
				// the value 20.0, and calls Register later.
				GlobalTimer.StartTimer(SipAccount, 20.0, new MethodInvokerSimple(SipAccount.Register));

			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so callers get no signal that the start
				// failed.
				LogServer.Log.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Order matters: calls are dropped, the account unregisters and is removed, and only then
		/// is the engine released. Does nothing when SIP is not initialized.
		/// </summary>
		public static void StopSIP()
		{
			if (m_IsSipInitialized)
			{
				DisconnectAll();

				if (m_CurrentSipAccount != null)
				{
					m_CurrentSipAccount.Unregister();
                    
                    try
                    {
                        LogServer.CommonLog.Write("SIPengine", $"<- RemoveAccount");
                        SIP.RemoveAccount(m_CurrentSipAccount);
                    }
                    finally
                    {
                        LogServer.CommonLog.Write("SIPengine", $"returned RemoveAccount");
                    }

					m_CurrentSipAccount = null;
				}

				SIP.Release();

				m_IsSipInitialized = false;
			}
		}

		/// <summary>
		/// With an account, drops all calls and registers the same account again after a
		/// CVarInt.Next(2000) delay, or at once when the value is under 10. Without an account, it
		/// runs a full StartSIP.
		/// </summary>
		public static void RestartSIP()
		{

			if (m_CurrentSipAccount != null)
			{
				DisconnectAll();

				int randMsec = CVarInt.Next(2000);
				if (randMsec < 10)
					m_CurrentSipAccount.Register();
				else
					GlobalTimer.StartTimer(m_TimerObjReregister, randMsec, new Action(m_CurrentSipAccount.Register));
			}
			else
				StartSIP();
		}

		/// <summary>
		/// Trunk ids whose disconnection reports PerformLogout = true to PhoneAUX. Ids are added
		/// for incoming calls, local hang-ups and transfers, and removed when a call connects or
		/// its disconnect is processed.
		/// </summary>
		private static List<IntPtr> m_SkipGenDisconnectTrunks = new List<IntPtr>();
		
		/// <summary>
		/// Serializes account_IncomingCall. That method may call trunk_CallDisconnected, so the two
		/// locks are taken in the order incoming, then disconnected.
		/// </summary>
		private static object m_LockIncoming = new object();
		private static object m_LockDisconnected = new object();

        /// <summary>
        /// Disconnects the current trunk first, then every other tracked trunk once; the list
        /// itself is pruned by trunk_CallDisconnected. Assumes StartSIP has created
        /// m_ActiveSipTrunks.
        /// </summary>
        private static void DisconnectAll()
		{
			LogServer.CommonLog.Write("SIP", string.Format("<- DisconnectAll. CurrentTrunk={0}, ActiveSipTrunks={1}",
				m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString(),
				m_ActiveSipTrunks != null ? m_ActiveSipTrunks.Count : 0));


			if (m_CurrentSipTrunk != null)
			{
				m_CurrentSipTrunk.Disconnect();
			}

			for (int i = 0; i < m_ActiveSipTrunks.Count; i++)
			{
				if (m_CurrentSipTrunk != m_ActiveSipTrunks[i])
				{
					m_ActiveSipTrunks[i].Disconnect();
				}
			}
		}

		/// <summary>
		/// Detaches every handler from the five call and registration events, last-added first; the
		/// three video events keep their subscribers.
		/// </summary>
		public static void CleanupEvents()
		{
			if (OnRegistered != null)
			{
				Delegate[] invocationList = OnRegistered.GetInvocationList();
				// Reverse the order
				for (int n = invocationList.Length - 1; n >= 0; n--)
				{
					OnRegistered -= (MethodInvokerSimple)invocationList[n];
				}
			}

			if (OnUnregistered != null)
			{
				Delegate[] invocationList = OnUnregistered.GetInvocationList();
				// Reverse the order
				for (int n = invocationList.Length - 1; n >= 0; n--)
				{
					OnUnregistered -= (MethodInvokerSimple)invocationList[n];
				}
			}

			if (OnIncomingCall != null)
			{
				Delegate[] invocationList = OnIncomingCall.GetInvocationList();
				// Reverse the order
				for (int n = invocationList.Length - 1; n >= 0; n--)
				{
					OnIncomingCall -= (MethodInvokerSimple)invocationList[n];
				}
			}

			if (OnSipTextMessage != null)
			{
				Delegate[] invocationList = OnSipTextMessage.GetInvocationList();
				// Reverse the order
				for (int n = invocationList.Length - 1; n >= 0; n--)
				{
					OnSipTextMessage -= (Action<string, string>)invocationList[n];
				}
			}

			if (OnHoldStateChanged != null)
			{
				Delegate[] invocationList = OnHoldStateChanged.GetInvocationList();
				// Reverse the order
				for (int n = invocationList.Length - 1; n >= 0; n--)
				{
					OnHoldStateChanged -= (Action<bool>)invocationList[n];
				}
			}

		}

		/// <summary>
		/// Reapplies the registry codec choices to the live account; it does nothing until StartSIP
		/// has initialized the engine.
		/// </summary>
		public static void UpdateSettingsByRegistry()
		{
			if (!m_IsSipInitialized) return;

			UpdateAudioCodec();
			UpdateVideoCodec();
		}

		private static volatile bool m_IsHoldState = false;

		/// <summary>
		/// The registry index (default 1) selects one entry of SIP.AudioCodecSet, and the account
		/// is limited to that single codec.
		/// </summary>
		private static void UpdateAudioCodec()
		{
            if (m_CurrentSipAccount == null) return;

            int localCodecId = SipClientStatic.Registry_GetInt("LocalCodecIndex", 1);
            AudioCodecInformation codec = SIP.AudioCodecSet[localCodecId];
            m_CurrentSipAccount.AudioCodecSet = new string[] { codec.Name };
		}

		private static void UpdateVideoCodec()
		{
			if (m_CurrentSipAccount == null) return;

			// Any exception while selecting the video codec is swallowed, leaving the account's
			// video codecs unchanged.
			try
			{
				int localCodecId = SipClientStatic.Registry_GetInt("LocalVideoCodecIndex", 0);
				VideoCodecInformation codec = SIP.VideoCodecSet[localCodecId];
				m_CurrentSipAccount.VideoCodecSet = new string[] { codec.Name };
			}
			catch { }
		}

		/// <summary>
		/// The invoker runs on every registration; OnRegistered runs only on the transition from
		/// unregistered.
		/// </summary>
		static void account_Registered(SIP_Account obj)
		{
			LogServer.CommonLog.Write("SIP", string.Format("-> Account Registered: acc={0}.", obj.Id));

			if (m_SipRegisterInvoker != null)
				m_SipRegisterInvoker();

			if (!m_IsRegistered)
			{
				m_IsRegistered = true;
				if (OnRegistered != null) OnRegistered();
			}
		}


		/// <summary>
		/// Mirrors account_Registered: the invoker always runs, and OnUnregistered runs only if the
		/// state was registered.
		/// </summary>
		static void account_Unregistered(SIP_Account arg1, bool arg2)
		{
			LogServer.CommonLog.Write("SIP", string.Format("-> Account Unregistered: acc={0}, local={1}.", arg1.Id, arg2));

			if (m_SipUnregisterInvoker != null)
				m_SipUnregisterInvoker();

			if (m_IsRegistered)
			{
				m_IsRegistered = false;
				if (OnUnregistered != null) OnUnregistered();
			}
		}

        static void account_IncomingCall(SIP_Account account, SIP_Trunk newtrunk)
		{
			LogServer.CommonLog.Write("SIP", string.Format("-> Got IncomingCall by trunk={0}, acc={1}. CurrentTrunk={2}",
				newtrunk.Id, account.Id,
				m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString()));

			LogServer.CommonLog.Write("SIP", string.Format("-> Got IncomingCall callee={0}, caller={1}. call-info={2}",
				newtrunk.CalledId, newtrunk.CallerId, newtrunk.CallInfo));

			lock (m_LockIncoming)
			{
                // Calls arriving on any other account are rejected with 500 and never tracked.
                if (!account.Equals(m_CurrentSipAccount))
				{
                    LogServer.CommonLog.Write("SIP", "Unknown account got incoming call, answer 500 internal error");
					newtrunk.Reject(500, "Internal Error A");
					return;
				}

				// A still-current trunk is disconnected and processed through the disconnect
				// handler at once, which removes it from the list, so the new call can replace it.
				if (m_CurrentSipTrunk != null)
				{
					LogServer.CommonLog.Write("SIP", string.Format("CurrentSipTrunk is not null, debug Cancel<->200OK problem in HAL.SIP"));
					m_CurrentSipTrunk.Disconnect();
					trunk_CallDisconnected(m_CurrentSipTrunk);
				}

				// Handlers are attached before the trunk becomes current, so its events are
				// already routed here.
				HandleTrunk(newtrunk);
				m_CurrentSipTrunk = newtrunk;
				m_ActiveSipTrunks.Add(m_CurrentSipTrunk);
				// Marked so that an incoming call ending before it connects reports PerformLogout;
				// trunk_CallConnected removes the mark.
				m_SkipGenDisconnectTrunks.Add(newtrunk.Id);
				// A new call is never on hold, so a held state is cleared and reported.
				if (m_IsHoldState)
				{
					m_IsHoldState = false;
					if (OnHoldStateChanged != null)
						OnHoldStateChanged(false);
				}

				string tag = m_CurrentSipTrunk.CallInfo;
				// When CallInfo contains "answer-after=0", the call is answered through
				// PhoneAUX.AnswerCall without raising OnIncomingCall. Otherwise PhoneAUX gets the
				// caller id and subscribers are notified.
				if (tag.IndexOf("answer-after=0") != -1)
				{
					m_CurrentSipTrunk.AnswerRinging();
					PhoneAUX.AnswerCall();
				}
				else
				{
					m_CurrentSipTrunk.AnswerRinging();
					PhoneAUX.SIP_AfterIncomingCall(m_CurrentSipTrunk.CallerId);
					if (OnIncomingCall != null)
						OnIncomingCall();
				}
			}
		}


		/// <summary>
		/// Handles only "streamtextmessage". Headers and body are split at the first blank line,
		/// and one trailing CRLF is stripped from the body. The sender is the text between '&lt;'
		/// and the next '@' in From, so From: "A" &lt;sip:1001@host&gt; yields "sip:1001", or an
		/// empty string when either mark is absent.
		/// </summary>
		private static void account_NamedEvent(SIP_Account account, string eventname, string eventtext)
		{
			switch (eventname)
			{
				case "streamtextmessage":
					{
						if (OnSipTextMessage == null)
							return;

						string data = eventtext;
						// Without a blank-line separator the message is dropped.
						int x = data.IndexOf("\r\n\r\n");
						if (x < 0)
							return;

						string header = data.Substring(0, x);
						string text = data.Remove(0, x + 4);
						if (text.EndsWith("\r\n"))
							text = text.Remove(text.Length - 2, 2);

						Hashtable hash = TcpConnection.GetHeadersHash(header, true);
						x = -1;
						string viaAddress = Utils.IsNullString(hash["via"], "").Trim();
						if (viaAddress.StartsWith("SIP"))
						{
							x = viaAddress.IndexOfAny(new[] { ' ', '\t' });
							if (x >= 0)
							{
								viaAddress = viaAddress.Remove(0, x + 1).Trim();
								x = viaAddress.IndexOfAny(new[] { ';', ':' });
								if (x >= 0)
									viaAddress = viaAddress.Substring(0, x).Trim();
							}
						}
						string from = "";
						string fromAddress = Utils.IsNullString(hash["from"], "").Trim();
						x = fromAddress.IndexOf('<');
						if (x >= 0)
						{
							int x2 = fromAddress.IndexOf('@', x);
							if (x2 >= 0)
								from = fromAddress.Substring(x + 1, x2 - x - 1);
						}

						string to = "";
						string toAddress = Utils.IsNullString(hash["to"], "").Trim();
						x = toAddress.IndexOf('<');
						if (x >= 0)
						{
							int x2 = toAddress.IndexOf('@', x);
							if (x2 >= 0)
								to = toAddress.Substring(x + 1, x2 - x - 1);
						}

						OnSipTextMessage(from, text);
					}
					break;
			}
		}

		/// <summary>
		/// Clears the trunk's own handlers first, so calling this twice on one trunk does not
		/// attach duplicates.
		/// </summary>
		private static void HandleTrunk(SIP_Trunk trunk)
		{
			trunk.CleanupEvents();

			trunk.CallAnswered += trunk_CallAnswered;
			trunk.CallConnected += trunk_CallConnected;
			trunk.CallDisconnected += trunk_CallDisconnected;
			trunk.CallRejected += trunk_CallRejected;
			trunk.CallRinging += trunk_CallRinging;
			trunk.VideoFrameReceived += trunk_VideoFrameReceived;
			trunk.VideoSessionStarted += trunk_VideoSessionStarted;
			trunk.VideoSessionStopped += trunk_VideoSessionStopped;
		}

		/// <summary>
		/// Plays the ringback tone only for the current trunk; ringing on other trunks is just
		/// logged.
		/// </summary>
		static void trunk_CallRinging(SIP_Trunk trunk)
		{
			LogServer.CommonLog.Write("SIP", string.Format("-> Got Ringing by trunk={0}. CurrentTrunk={1}",
				trunk.Id,
				m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString()));

			if (m_CurrentSipTrunk != trunk) return;
			Media.GenerateSignal(MM_PhoneTones.Long);
		}

		static void trunk_CallAnswered(SIP_Trunk trunk)
		{
			LogServer.CommonLog.Write("SIP", string.Format("-> Got Answered by trunk={0}. CurrentTrunk={1}",
				trunk.Id,
				m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString()));
		}

		static void trunk_CallRejected(SIP_Trunk trunk)
		{

			LogServer.CommonLog.Write("SIP", string.Format("-> Got Rejected by trunk={0}. CurrentTrunk={1}",
				trunk.Id,
				m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString()));

			// Rejections of non-current trunks are ignored here; for the current one any tone is
			// stopped.
			if (m_CurrentSipTrunk != trunk) return;
			Media.Abort();
		}

		static void trunk_CallConnected(SIP_Trunk trunk)
		{
			LogServer.CommonLog.Write("SIP", string.Format("-> Got Connected by trunk={0}. CurrentTrunk={1}",
				trunk.Id,
				m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString()));

			// Only the current trunk counts. Connecting stops the tone, informs PhoneAUX and drops
			// the id from the skip list, so a later remote hang-up reports PerformLogout = false.
			if (m_CurrentSipTrunk != trunk) return;
			Media.Abort();
			PhoneAUX.CallConnected();

			m_SkipGenDisconnectTrunks.Remove(trunk.Id);
		}

		static void trunk_CallDisconnected(SIP_Trunk trunk)
		{
			lock (m_LockDisconnected)
			{
				LogServer.CommonLog.Write("SIP", string.Format("-> Got Disconnected by trunk={0}. CurrentTrunk={1}; CountActive={2}",
					trunk == null ? "null" : trunk.Id.ToString(),
					m_CurrentSipTrunk == null ? "null" : m_CurrentSipTrunk.Id.ToString(),
					m_ActiveSipTrunks == null ? 0 : m_ActiveSipTrunks.Count));

				// A trunk not in the list is ignored, so a repeated disconnect event, or one
				// already handled by account_IncomingCall, is processed once.
				int pos = m_ActiveSipTrunks.IndexOf(trunk);
				if (pos < 0) return;
				m_ActiveSipTrunks.RemoveAt(pos);

				bool PerformLogout = false;
				if (m_SkipGenDisconnectTrunks.Contains(trunk.Id))
				{
					m_SkipGenDisconnectTrunks.Remove(trunk.Id);
					PerformLogout = true;
				}

				if (m_CurrentSipTrunk == trunk)
				{
					Media.Abort();
					m_CurrentSipTrunk = null;

					if (m_ActiveSipTrunks.Count > 0)
					{
						// The most recently added remaining trunk becomes current: with [A, B, C]
						// and C ending, B becomes current and its hold state is synced and
						// announced.
						m_CurrentSipTrunk = m_ActiveSipTrunks[m_ActiveSipTrunks.Count - 1];
						if (m_IsHoldState != m_CurrentSipTrunk.IsCallHolded)
						{
							m_IsHoldState = m_CurrentSipTrunk.IsCallHolded;
							if (OnHoldStateChanged != null)
								OnHoldStateChanged(m_CurrentSipTrunk.IsCallHolded);
						}
					}

					// PhoneAUX is told only when the current trunk ended, along with whether other
					// calls remain.
					PhoneAUX.SIP_StopRinging(false);
					PhoneAUX.SIP_CurrentTrunkDisconnected((m_ActiveSipTrunks.Count > 0), PerformLogout);
				}
				
				trunk.CleanupEvents();

				// Dispose runs on a separate thread started through ResourceCounter rather than
				// inside the lock.
				ResourceCounter.StartThread(new MethodInvokerSimple(trunk.Dispose), null);
			}
		}

		static void trunk_VideoSessionStarted(SIP_Trunk trunk, bool fromremote)
		{
			if (OnVideoSessionStarted != null) OnVideoSessionStarted(trunk, fromremote);
		}

		static void trunk_VideoSessionStopped(SIP_Trunk trunk, bool fromremote)
		{
			if (OnVideoSessionStopped != null) OnVideoSessionStopped(trunk, fromremote);
		}

		static void trunk_VideoFrameReceived(SIP_Trunk trunk, Bitmap framebitmap)
		{
			if (OnVideoFrameReady != null) OnVideoFrameReady(trunk, framebitmap);
		}
		

		/// <summary>
		/// Sends a DTMF digit only on an active, unheld current call; it returns false otherwise.
		/// </summary>
		public static bool Command_SendDTMF(char dtmf)
		{
			LogServer.CommonLog.Write("SIP", string.Format("<- Command_SendDTMF {0}", dtmf));

			if (m_CurrentSipTrunk == null) return false;
			if (!IsCallActive) return false;
			if (m_CurrentSipTrunk.IsCallHolded) return false;

			m_CurrentSipTrunk.SendDtmf(dtmf);
			return true;
		}

        /// <summary>
        /// A current trunk that is not active is disconnected, while an active one is put on hold
        /// with a 100 ms pause. The new trunk then becomes current and is appended last.
        /// </summary>
        public static void Command_CreateCall()
        {
            LogServer.CommonLog.Write("SIP", "<- Command_CreateCall");

            if (m_CurrentSipAccount == null) return;

			if (m_CurrentSipTrunk != null)
			{
				if (!IsCallActive)
					m_CurrentSipTrunk.Disconnect();
				else
				{
					if (!m_CurrentSipTrunk.IsCallHolded)
					{
						m_CurrentSipTrunk.Hold();
						Thread.Sleep(100);
					}
				}
			}

			m_CurrentSipTrunk = m_CurrentSipAccount.CreateCall();
			m_ActiveSipTrunks.Add(m_CurrentSipTrunk);
            
            if (m_IsHoldState)
			{
				m_IsHoldState = false;
				if (OnHoldStateChanged != null)
					OnHoldStateChanged(false);
			}

			HandleTrunk(m_CurrentSipTrunk);

		}

        /// <summary>
        /// Marks the trunk and disconnects it; list cleanup and the PhoneAUX notification happen
        /// when trunk_CallDisconnected fires.
        /// </summary>
        public static void Command_CloseCurrentCall()
		{
			LogServer.CommonLog.Write("SIP", "<- Command_CloseCurrentCall");

			SIP_Trunk trunk = m_CurrentSipTrunk;
			if (trunk == null) return;
			m_SkipGenDisconnectTrunks.Add(trunk.Id);
			trunk.Disconnect();
		}

		/// <summary>
		/// Marks every tracked trunk before disconnecting them all, so each disconnect reports
		/// PerformLogout = true.
		/// </summary>
		public static void Command_CloseAllCalls()
		{
			LogServer.CommonLog.Write("SIP", "<- Command_CloseAllCalls");
			try
			{
				for (int i = 0; i < m_ActiveSipTrunks.Count; i++)
					m_SkipGenDisconnectTrunks.Add(m_ActiveSipTrunks[i].Id);
			}
			catch { }

			DisconnectAll();
        }

		/// <summary>
		/// Requires a current trunk and reports true to OnHoldStateChanged right after calling
		/// Hold.
		/// </summary>
		public static void Command_Hold()
		{
			LogServer.CommonLog.Write("SIP", "<- Command_Hold");

			m_CurrentSipTrunk.Hold();
			if (OnHoldStateChanged != null) OnHoldStateChanged(true);
		}

		/// <summary>
		/// Requires a current trunk and reports false right after calling Unhold.
		/// </summary>
		public static void Command_Unhold()
		{
			LogServer.CommonLog.Write("SIP", "<- Command_Unhold");

			m_CurrentSipTrunk.Unhold();
			if (OnHoldStateChanged != null) OnHoldStateChanged(false);
		}

		/// <summary>
		/// Transfers between two calls. The first tracked trunk other than the current one is
		/// referred to the current trunk's caller id, both are marked, and false is returned when
		/// either is missing.
		/// </summary>
		public static bool Command_ReferCall()
		{
			LogServer.CommonLog.Write("SIP", "<- Command_ReferCall");

			if (m_CurrentSipTrunk == null) return false;
			SIP_Trunk me = m_CurrentSipTrunk;
			SIP_Trunk other = null;
			for (int i = 0; i < m_ActiveSipTrunks.Count; i++)
			{
				if (m_ActiveSipTrunks[i] != me)
				{
					other = m_ActiveSipTrunks[i];
					break;
				}
			}
			if (other == null) return false;
			m_SkipGenDisconnectTrunks.Add(me.Id);
			m_SkipGenDisconnectTrunks.Add(other.Id);
			other.ReferTo(me.CallerId, me);

			return true;
		}

		/// <summary>
		/// Refers the current call to the given number and marks it; false when no call is current.
		/// </summary>
		public static bool Command_ReferCall(string number)
		{
			LogServer.CommonLog.Write("SIP", "<- Command_ReferCall " + number);

			if (m_CurrentSipTrunk == null) return false;
			SIP_Trunk me = m_CurrentSipTrunk;
			m_SkipGenDisconnectTrunks.Add(me.Id);
			me.ReferTo(number);

			return true;
		}

		/// <summary>
		/// Only the InCall and AnswerConnect trunk states count as an active call.
		/// </summary>
		public static bool IsCallActive
		{
			get
			{
				if (m_CurrentSipTrunk == null) return false;

				switch (m_CurrentSipTrunk.TrunkState)
				{
					case SIP_TrunkState.InCall:
					case SIP_TrunkState.AnswerConnect:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// A held trunk is reported only while its call is active.
		/// </summary>
		public static bool IsCallHolded
		{
			get
			{
				if (m_CurrentSipTrunk == null) return false;
				if (!IsCallActive) return false;
				return m_CurrentSipTrunk.IsCallHolded;
			}
		}

		/// <summary>
		/// True for the IncomingCall, AnswerRinging and AnswerProgress states of the current trunk.
		/// </summary>
		public static bool IsIncomingActive
		{
			get
			{
				if (m_CurrentSipTrunk == null) return false;
				switch (m_CurrentSipTrunk.TrunkState)
				{
					case SIP_TrunkState.IncomingCall:
					case SIP_TrunkState.AnswerRinging:
					case SIP_TrunkState.AnswerProgress:
						return true;
				}
				return false;
			}
		}
    }
}
