/*
 * Runs a helper process that carries out HAL mixing requests in one of two modes chosen by
 * command-line flags. Console mode reads one length-prefixed request from standard input and
 * writes the result and memory figures to standard output. Service mode listens on TCP and hands
 * queries to a Service object. In both modes the request text goes to Service.ExecMethod, which
 * parses key=value lines and dispatches to HALMixerSvc. It uses the FullHal path when -fullhal set
 * m_FullHAL. Service mode runs until the stop event registered with Service is set or Ping has not
 * been called for over 90 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using lanvaria.Tcp;
using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.HAL;

namespace lanvaria.HALRemoteMixer
{
	class Program
	{
		/// <summary>
		/// Set only in Main, before either mode starts, and read in every ExecMethod call to pick
		/// the native path.
		/// </summary>
		static volatile bool m_FullHAL;

		/// <summary>
		/// Created in RunService and handed to Service.RegisterMyStopEvent so that Service.Exit can
		/// end the wait loop.
		/// </summary>
		static ManualResetEvent m_StopEvent;

		static void Main(string[] args)
		{
			try
			{
				Log.Silent = true;
				CommonLog.Silent = true;
				ServiceLog.Silent = true;

				AppDomain d = AppDomain.CurrentDomain;
				d.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionFunc);

				bool testconsole = false;
				bool testservice = false;
				// Each flag is checked separately. If both mode flags are given, console mode wins
				// because it is tested first. With neither flag, Main returns without doing work.
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i] == "-oktellmixerconsole")
						testconsole = true;

					if (args[i] == "-oktellmixerservice")
						testservice = true;
					
					if (args[i] == "-fullhal")
						m_FullHAL = true;
				}

				// Starting the HAL service here, before either mode runs, means it is up before
				// the first FullHal request.
				if (m_FullHAL)
					lanvaria.HAL.HALMixerSvc.Init();

				if (testconsole)
				{
					RunConsole(args);
					return;
				}

				if (testservice)
				{
					RunService(args);
					return;
				}
			}
			catch (Exception e)
			{
				// Logging is switched on only here, so that a startup failure is still recorded.
				Log.Silent = false;
				Log.Write("MixerService");
				Log.Write(e.ToString());
			}
		}

		static void RunConsole(string[] args)
		{
			// Console mode reads an 8-byte decimal length header and then exactly that many
			// payload bytes, both decoded with Encoding.Default. For example, header "00000042"
			// gives lcount 42, and 42 bytes are then read as the request.
			Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
			Thread.CurrentThread.Priority = ThreadPriority.Lowest;

			long mem = Process.GetCurrentProcess().VirtualMemorySize64;

			
			Stream streamin = Console.OpenStandardInput();

			int timeout = 0;

			int count = 0;
			byte[] bb = new byte[8];
			// Each pass sleeps 10 ms and the loop is capped at 10000 passes, so a short header
			// stops the loop after about 100 seconds of sleeping plus any blocking time in Read.
			while (count < 8 && timeout < 10000)
			{
				count += streamin.Read(bb, count, 8 - count);

				Thread.Sleep(10);
				timeout++;
			}

			string szcount = Encoding.Default.GetString(bb);

			int lcount = int.Parse(szcount);

			timeout = 0;
			count = 0;
			bb = new byte[lcount];
			// The payload loop uses the same pass cap but sleeps only 1 ms per pass.
			while (count < lcount && timeout < 10000)
			{
				count += streamin.Read(bb, count, lcount - count);

				Thread.Sleep(1);
				timeout++;
			}

			string input = Encoding.Default.GetString(bb);

			Service s = new Service();
			object bret = s.ExecMethod(input);

			bool ret = false;

			// Only a bool true counts as success. ComputeVoices returns an object[], so in this
			// mode it always reports "0" and its voice figures are not written.
			if (bret != null && bret is bool && (bool)bret)
				ret = true;
			
			StringBuilder sb = new StringBuilder();
			sb.Append(ret ? "1" : "0");
			sb.Append("\r\n");
			// mem was sampled before the request was read, and the next line samples after it ran.
			// Integer division truncates to whole megabytes, so 157286400 bytes gives 150.
			sb.Append(string.Format("{0}\r\n", mem / 1024 / 1024));							// Virt memory for process
			sb.Append(string.Format("{0}\r\n", Process.GetCurrentProcess().VirtualMemorySize64 / 1024 / 1024));	// Virt memory for process
			Console.Write(sb);
		}

		static void RunService(string[] args)
		{
			LanvariaApp.SetApplicationName("ServerExt", "Server");

			CommonLog.Silent = true;
			DatabaseLog.Silent = true;
			DatabaseTraceLog.Silent = true;
			Log.Silent = true;
			ServiceLog.Silent = true;
			TcpLog.Silent = true;
			DebugLog.Silent = true;
			WatcherLog.Silent = true;
			WatcherTraceLog.Silent = true;

			string config = "";
			string szport = "";


			// Options are parsed from the raw command line split on spaces, not from args. The
			// first token is skipped. Only tokens of exactly key=value are used, keys are matched
			// case-insensitively and values are trimmed.
			string cmd = Environment.CommandLine;
			string[] ss = cmd.Split(' ');
			for (int i = 1; i < ss.Length; i++)
			{
				try
				{
					string s = ss[i];
					if (s == "")
						continue;

					string[] keyAndValue = s.Split('=');
					if (keyAndValue.Length == 2)
					{
						string paramValue = keyAndValue[1].Trim();

						switch (keyAndValue[0].Trim().ToLower())
						{
							case "config":
								config = paramValue;
								break;
							case "port":
								szport = paramValue;
								break;
						}
					}
				}
				catch { }
			}
			
			// Because of the default, the next check always passes. The configuration is loaded
			// only if the file exists in the startup directory.
			if (config == "")
				config = "lanvaria.ServerService.exe.config";
			if (config != "")
			{
				string cfg = Path.Combine(LanvariaApp.StartupDirectory, config);
				if (File.Exists(cfg))
				{
					AppConfiguration.Init(cfg);
					AppConfiguration.ResetPaths();
				}
			}

			m_StopEvent = new ManualResetEvent(false);
			
			try
			{				
				// Port precedence: port= on the command line, then the MixerTcpPort setting, then
				// 4051; 0 counts as unset at each step.
				int listenPort = Utils.IsNullInt(szport, 0);
				if (listenPort == 0)
					listenPort = Utils.IsNullInt(AppConfiguration.AppSettings["MixerTcpPort"], 0);
				if (listenPort == 0)
					listenPort = 4051;

				Service s = new Service();
				TcpSocketProtocol p = new TcpSocketProtocol();
				p.ListenerPort = (ushort)listenPort;
				p.QueryHandlerObject = s;
				p.DefaultTimeout = 0;
				p.TimeoutMaxQueryWaitSync = 127500;
			
				// Thread limiting is on only when ThreadCountLimit is positive. The normal limit
				// defaults to that value when it is at least 10 and to 100 otherwise, so 4 gives
				// 100 and 25 gives 25.
				int threadcountlimit = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALMixerR_ThreadCountLimit"], 0);
				p.AsyncThreadLimitEnable		= threadcountlimit > 0;
				p.AsyncThreadLimitName			= "HALMixerR";
				p.AsyncThreadLimitCount			= Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALMixerR_ThreadCountLimitNormal"], threadcountlimit >= 10 ? threadcountlimit : 100);
				p.AsyncThreadHighestLimitCount	= Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALMixerR_ThreadCountLimitHighest"], 10);
				p.AsyncThreadDataLimitCount		= Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALMixerR_ThreadCountLimitData"], 10);
				p.AsyncThreadDownloadLimitCount	= Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALMixerR_ThreadCountLimitDownload"], 10);
				p.AsyncThreadSetupLimitCount	= Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALMixerR_ThreadCountLimitSetup"], 5);
				
				p.StartListener();

				// Starts the ping clock now. Without this, m_LastPingTick stays 0 and
				// IsPingTimeout would hold as soon as TickCount passed 90000.
				s.Ping();
				s.RegisterMyStopEvent(m_StopEvent);

				bool stop = false;
				while (!stop)
				{
					// Checked every 5 seconds, so a ping timeout is noticed up to 5 seconds late.
					bool exitbyevent = m_StopEvent.WaitOne(5000, false);
					if (exitbyevent)
					{
						stop = true;
					}
					else if (s.IsPingTimeout)
					{
						stop = true;
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// ThreadAbortException is ignored. Non-Exception objects are logged through ToString, and
		/// a failure to log is swallowed.
		/// </summary>
		private static void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
		{
			string etext = "";
			Exception e = null;
			if (args != null)
			{
				if (args.ExceptionObject is Exception)
				{
					e = args.ExceptionObject as Exception;
					if (e is ThreadAbortException)
						return;
					etext = e.ToString();
				}
				else if (args.ExceptionObject != null)
				{
					etext = args.ExceptionObject.ToString();
				}
			}
			
			try
			{
				HALRemoteLog.Write("UnhandledException in domain : " + etext);
			}
			catch { }
		}

		/// <summary>
		/// Query handler shared by both modes; it holds the last ping time and the stop event used
		/// to end service mode.
		/// </summary>
		public class Service
		{
			uint m_LastPingTick = 0;
			ManualResetEvent m_StopProcess;

			public Service()
			{

			}

			/// <summary>
			/// Input is split on CR and LF, so blank entries from CRLF pairs simply drop out. A
			/// line that splits into anything other than two parts on '=' is ignored, and a
			/// repeated key keeps its last value. An unknown or missing method returns null.
			/// </summary>
			public object ExecMethod(string input)
			{
				// -- parameters
				Hashtable param = new Hashtable();
				string[] ss_input = input.Split(new char[] { '\r', '\n' });
				foreach(string s in ss_input)
				{
					string[] p = s.Split('=');
					if (p.Length == 2)
						param[p[0]] = p[1];
				}

				object result = null;
				switch (Utils.IsNullString(param["method"], ""))
				{
					case "MixFiles":
						List<string> lsources = new List<string>();
						// Reads source0, source1 and so on up to 5000 entries, stopping at the
						// first missing or empty key. With source0 and source2 only, just source0
						// is used.
						for (int i = 0; i < 5000; i++)
						{
							string sns = Utils.IsNullString(param[string.Format("source{0}", i)], "");
							if (sns == "")
								break;
							lsources.Add(sns);
						}
						string[] s_sources = lsources.ToArray();
						string s_target = Utils.IsNullString(param["target"], "");
						// MixFiles reads its RTP mode from key "mode", while JoinFiles reads it
						// from key "rtpmode".
						int s_rtpmode = Utils.IsNullInt(param["mode"], 0);
						int s_codec = Utils.IsNullInt(param["codec"], (int)HALMixerSvc.MIX_CODEC.MIX_CODEC_GSM610);
						bool s_align = Utils.IsNullBool(param["align"], false);
						bool static_mix_ret = false;
						if (m_FullHAL)
							static_mix_ret = HALMixerSvc.static_MixFiles_FullHal(s_target, s_sources, s_rtpmode, s_codec, s_align);
						else
							static_mix_ret = HALMixerSvc.static_MixFiles(s_target, s_sources, s_rtpmode, s_codec, s_align);
						result = static_mix_ret;
						break;

					case "JoinFiles":
						List<string> jsources = new List<string>();
						for (int i = 0; i < 5000; i++)
						{
							string sns = Utils.IsNullString(param[string.Format("source{0}", i)], "");
							if (sns == "")
								break;
							jsources.Add(sns);
						}
						string[] j_sources = jsources.ToArray();
						string j_target = Utils.IsNullString(param["target"], "");
						int j_rtpmode = Utils.IsNullInt(param["rtpmode"], 0);
						int j_codec = Utils.IsNullInt(param["codec"], (int)HALMixerSvc.MIX_CODEC.MIX_CODEC_GSM610);
						bool j_align = Utils.IsNullBool(param["align"], false);
						bool static_join_ret = false;
						if (m_FullHAL)
							static_join_ret = HALMixerSvc.static_JoinFiles_FullHal(j_target, j_sources, j_rtpmode, j_codec, j_align);
						else
							static_join_ret = HALMixerSvc.static_JoinFiles(j_target, j_sources, j_rtpmode, j_codec, j_align);
						result = static_join_ret;
						break;

					case "ComputeVoices":
						List<string> vsources = new List<string>();
						for (int i = 0; i < 5000; i++)
						{
							string sns = Utils.IsNullString(param[string.Format("source{0}", i)], "");
							if (sns == "")
								break;
							vsources.Add(sns);
						}
						string[] v_sources = vsources.ToArray();
						int v_avms = 0;
						int v_bvms = 0;
						bool static_compute_ret = false;
						if (m_FullHAL)
							static_compute_ret = HALMixerSvc.static_ComputeVoices_FullHal(v_sources, out v_avms, out v_bvms);
						else
							static_compute_ret = HALMixerSvc.static_ComputeVoices(v_sources, out v_avms, out v_bvms);
						// Layout is success flag, then avms, then bvms.
						result = new object[3] { static_compute_ret, v_avms, v_bvms };
						break;

					case "CreateVoiceMap":
						List<string> vmsources = new List<string>();
						for (int i = 0; i < 5000; i++)
						{
							string sns = Utils.IsNullString(param[string.Format("source{0}", i)], "");
							if (sns == "")
								break;
							vmsources.Add(sns);
						}
						string[] vm_sources = vmsources.ToArray();
						List<string> vmtargets = new List<string>();
						// Targets are gathered like sources, but only the source count is passed
						// on, so the two lists are not checked to match.
						for (int i = 0; i < 5000; i++)
						{
							string sns = Utils.IsNullString(param[string.Format("target{0}", i)], "");
							if (sns == "")
								break;
							vmtargets.Add(sns);
						}
						string[] vm_targets = vmtargets.ToArray();
						bool vm_create_ret = false;
						if (m_FullHAL)
							vm_create_ret = HALMixerSvc.static_CreateVoiceMap_FullHal(vm_sources, vm_targets);
						else
							vm_create_ret = HALMixerSvc.static_CreateVoiceMap(vm_sources, vm_targets);
						result = vm_create_ret;
						break;
				}

				return result;
			}

			// -- info

			public int GetVirtualMemory()
			{
				long vm = Process.GetCurrentProcess().VirtualMemorySize64 / 1024 / 1024;
				return (int)vm;
			}

			public bool IsPingTimeout
			{
				get
				{
					// The unsigned subtraction stays correct when TickCount wraps: last 4294967000
					// and now 1000 give 1296 ms. 90000 ms is the 90-second limit.
					uint tick = (uint)Environment.TickCount - m_LastPingTick;
					if (tick > 90000)
						return true;
					return false;
				}
			}

			public void Ping()
			{
				m_LastPingTick = (uint)Environment.TickCount;
			}

			public void RegisterMyStopEvent(ManualResetEvent mre)
			{
				m_StopProcess = mre;
			}

			/// <summary>
			/// Sets the event registered by RunService, which lets its WaitOne return and the loop
			/// stop. Before registration this does nothing.
			/// </summary>
			public void Exit()
			{
				if (m_StopProcess != null)
					m_StopProcess.Set();
			}
		}
	}
}
