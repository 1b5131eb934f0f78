/*
 * Starts a HAL remote server host and keeps the process alive until it is told to stop. Main
 * silences the log channels, reads key=value arguments from the command line, may reload settings
 * from a service config file, and then picks log folders based on a per-character debug flag
 * string. The numeric mode chooses how the server is hosted: mode 1 gets an IHALServer proxy
 * through .NET Remoting, and mode 2 serves a HALServerRemote through a TcpSocketProtocol listener.
 * Debug modes 19997 and 29997 mirror these two. In every hosting mode the main thread then waits
 * on a shared ManualResetEvent in 5-second slices until the event is set or the server reports a
 * ping timeout. Main never creates the form itself.
 */
namespace lanvaria.HAL.App
{
  using System;
  using System.Drawing;
  using System.IO;
  using System.Threading;
  using System.Runtime.Remoting;
  using System.Runtime.Remoting.Channels;
  using System.Runtime.Remoting.Channels.Tcp;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Forms;
  using lanvaria.HAL;
  using lanvaria.Classes;
  using lanvaria.Tcp;
  using lanvaria.Objects;
  using lanvaria.LogServer;

  /// <summary>
  /// Форма запуска сервера. Предполагается использование формы в составе сервиса.
  /// </summary>
  public class MainForm: System.Windows.Forms.Form
  {
    //-------------------------------------------------------------------------------------
    private System.ComponentModel.Container components = null;
    //-------------------------------------------------------------------------------------
    static private ManualResetEvent m_StopEvent = null;
    /// <summary>
    /// Flag string read from the HALRemoteDebugMode setting, where each character position is a
    /// separate switch that is on for any character other than '0'. Position 0 selects debug mode,
    /// position 1 turns on thread logging in the TCP debug mode, and position 2 turns on the
    /// "Check..." lines in both debug loops. For example, "101" turns on positions 0 and 2 and
    /// leaves position 1 off.
    /// </summary>
    static private String m_DebugEmptyMode = "";
    //-------------------------------------------------------------------------------------
    /// <summary>
    /// Создает форму
    /// </summary>
    public MainForm()
    {
      InitializeComponent();
    }
    //-------------------------------------------------------------------------------------
    /// <summary>
    /// Очищает используемые ресурсы
    /// </summary>
    protected override void Dispose ( bool disposing )
    {
      // Designer components are released only on an explicit Dispose (disposing true); the base
      // form is disposed in both cases.
      if ( disposing )
      {
        if ( components != null )
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #region Windows Form Designer generated code
    //-------------------------------------------------------------------------------------
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.Size = new System.Drawing.Size(300,300);
      this.Text = "Form1";
    }
    //-------------------------------------------------------------------------------------
    #endregion
    //-------------------------------------------------------------------------------------
    private static bool IsDebugMode(int idx)
    {
      // Returns false when the setting is absent or too short for the requested position. For
      // example, with "1" and idx 2 the length 1 is not greater than 2, so the result is false.
      if (m_DebugEmptyMode == null)
        return false;
      if (m_DebugEmptyMode.Length <= idx)
        return false;
      return m_DebugEmptyMode[idx]!='0';
    }
    //-------------------------------------------------------------------------------------
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      // The channels listed here start silent; the debug branch later re-enables all of them,
      // while the normal branch re-enables only TcpLog and WatcherLog.
      LanvariaApp.SetApplicationName("ServerExt", "Server");
      lanvaria.LogServer.CommonLog.Silent = true;
      lanvaria.LogServer.DatabaseLog.Silent = true;
      lanvaria.LogServer.DatabaseTraceLog.Silent = true;
      lanvaria.LogServer.Log.Silent = true;
      lanvaria.LogServer.ServiceLog.Silent = true;
      lanvaria.LogServer.TcpLog.Silent = true;
      lanvaria.LogServer.WatcherLog.Silent = true;
      lanvaria.LogServer.WatcherTraceLog.Silent = true;
      string strUseServiceConfig = AppConfiguration.AppSettings["UseServiceConfig"];
      string strLogAtStart = AppConfiguration.AppSettings["LogAtStart"];
      // LogAtStart is on only for exactly "1". UseServiceConfig is on unless the value is exactly
      // "0", so a missing key (null) still counts as on.
      bool bLogAtStart = strLogAtStart=="1";
      bool bUseServiceConfig = strUseServiceConfig!="0";
      // With no servicemode argument the process runs in mode 2, TCP hosting.
      int iMode = 2;
      String strConfigFile = "";
      if (bLogAtStart)
      {
        HALRemoteLog.Write(String.Format("CommandLine: {0}", Environment.CommandLine));
      }
      String Line = Environment.CommandLine;
      // The command line is split on single spaces, and index 0 (the executable) is skipped by the
      // loop below. Consecutive spaces produce empty pieces, which are passed over.
      String[] largs = Line.Split(' ');
      {
        for (int j=1;j<largs.Length;j++)
        {
          // Each argument is parsed in its own try block. If int.Parse fails on a non-numeric
          // servicemode, the exception is swallowed, iMode keeps its previous value and the other
          // arguments are still read.
          try
          {
            String s = largs[j];
            if (s=="")
              continue;

            String[] keyAndValue = s.Split('=');
            // Only pieces with exactly one '=' are used: "servicemode=1" sets iMode to 1, while
            // "config=a=b" splits into three parts and is ignored. Keys are matched after trimming
            // and lower-casing, so "ServiceMode=1" also works.
            if (keyAndValue.Length == 2)
            {
              String paramValue = keyAndValue[1].Trim();
              switch (keyAndValue[0].Trim().ToLower())
              {
                case "servicemode":
                  iMode = int.Parse(paramValue);
                  if (bLogAtStart)
                  {
                    HALRemoteLog.Write(String.Format("ServiceMode parameter: {0}", iMode));
                  }
                  break;
                case "config":
                  strConfigFile = paramValue;
                  if (bLogAtStart)
                  {
                    HALRemoteLog.Write(String.Format("Config parameter: {0}", strConfigFile));
                  }
                  break;
              }
            }
          }
          catch(Exception )
          {
          }
        }
      }
      // When enabled, the config file name defaults to lanvaria.ServerForm.exe.config and is
      // looked up in the startup directory. If the file exists, AppConfiguration is re-initialised
      // from it before any of the settings read further down.
      if (bUseServiceConfig)
      {
        if (strConfigFile=="")
        {
          strConfigFile = "lanvaria.ServerForm.exe.config";
        }
        if (strConfigFile!="")
        {
          // Path.Combine returns the second argument unchanged when it is an absolute path, so a
          // full path given through config= is used as is.
          String strOurConfigFile = System.IO.Path.Combine(LanvariaApp.StartupDirectory, strConfigFile);
          if (File.Exists(strOurConfigFile))
          {
            if (bLogAtStart)
            {
              HALRemoteLog.Write( String.Format("Configuring from service's '{0}'", strConfigFile) );
            }
            AppConfiguration.Init(strOurConfigFile);
            AppConfiguration.ResetPaths();
            if (bLogAtStart)
            {
              HALRemoteLog.Write( String.Format("Change WORKDIR to '{0}'", LanvariaApp.WorkDirectory) );
              String sLog_root = AppConfiguration.AppSettings["LOG_root"];
              if (sLog_root!=null && sLog_root!="")
                HALRemoteLog.Write( String.Format("Moving LOG to '{0}'", sLog_root) );
            }
            HALRemoteLog.CloseLog();
            HALRemoteLog.Write(String.Format("CommandLine: {0}", Environment.CommandLine));
          }
          else
          {
            if (bLogAtStart)
            {
              HALRemoteLog.Write( String.Format("Current WORKDIR: {0}", LanvariaApp.WorkDirectory) );
              HALRemoteLog.Write( String.Format("Configuration file was not found: {0}", strOurConfigFile) );
            }
          }
        }
        else
        {
          if (bLogAtStart)
          {
            HALRemoteLog.Write( "Config parameter is empty" );
          }
        }
      }
      else
      {
        if (bLogAtStart)
        {
          HALRemoteLog.Write( "Doesn't use service's config" );
        }
      }
      // Read after the optional reload, so the flags come from the service config file whenever
      // that file was loaded.
      m_DebugEmptyMode  = AppConfiguration.AppSettings["HALRemoteDebugMode"];
      if (IsDebugMode(0))
      {
        // Maps the base mode onto the debug cases: 1 becomes 19997 and 2 becomes 29997. Any other
        // mode, for example 3 giving 39997, falls to the default branch.
        iMode = iMode*10000+9997;
        String strLogRoot;
        
        // Log root is LOG_root when it is set and non-empty, otherwise "Log". It is resolved
        // against the work directory, so with no setting the result is
        // WorkDirectory\Log\HALRemoteDEBUG.
        String sLog = AppConfiguration.AppSettings["LOG_root"];
        if (sLog==null || sLog=="" )
        {
          strLogRoot = "Log";
        }
        else
        {
          strLogRoot = sLog;
        }
        strLogRoot = System.IO.Path.Combine(LanvariaApp.WorkDirectory, strLogRoot);
        strLogRoot = System.IO.Path.Combine(strLogRoot, "HALRemoteDEBUG");
        if (bLogAtStart)
        {
          HALRemoteLog.Write("Changing logdirectory to debug: " + strLogRoot);
        }
        // HALRemoteLog is closed before the channels are re-enabled and all of them are pointed at
        // the same debug root.
        HALRemoteLog.CloseLog();
        lanvaria.LogServer.CommonLog.Silent = false;
        lanvaria.LogServer.DatabaseLog.Silent = false;
        lanvaria.LogServer.DatabaseTraceLog.Silent = false;
        lanvaria.LogServer.HALRemoteLog.Silent = false;
        lanvaria.LogServer.Log.Silent = false;
        lanvaria.LogServer.ServiceLog.Silent = false;
        lanvaria.LogServer.TcpLog.Silent = false;
        lanvaria.LogServer.WatcherLog.Silent = false;
        lanvaria.LogServer.WatcherTraceLog.Silent = false;
        lanvaria.LogServer.CommonLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.DatabaseLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.DatabaseTraceLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.HALRemoteLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.Log.BaseRoot = strLogRoot;
        lanvaria.LogServer.ServiceLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.TcpLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.WatcherLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.WatcherTraceLog.BaseRoot = strLogRoot;
        HALRemoteLog.Write("Started in DEBUG mode");
        HALRemoteLog.Write(String.Format("CommandLine: {0}", Environment.CommandLine));
      }
      else
      {
        // Same root rule as the debug branch, but with the HALRemote subfolder. Only TcpLog and
        // WatcherLog are enabled; Log gets the root but stays silent, and the other channels keep
        // the silent state set at the start of Main.
        String strLogRoot;
        
        String sLog = AppConfiguration.AppSettings["LOG_root"];
        if (sLog==null || sLog=="" )
        {
          strLogRoot = "Log";
        }
        else
        {
          strLogRoot = sLog;
        }
        strLogRoot = System.IO.Path.Combine(LanvariaApp.WorkDirectory, strLogRoot);
        strLogRoot = System.IO.Path.Combine(strLogRoot, "HALRemote");
        if (bLogAtStart)
        {
          HALRemoteLog.Write("Changing logdirectory to debug: " + strLogRoot);
        }
        lanvaria.LogServer.TcpLog.Silent = false;
        lanvaria.LogServer.TcpLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.WatcherLog.Silent = false;
        lanvaria.LogServer.WatcherLog.BaseRoot = strLogRoot;
        lanvaria.LogServer.Log.Silent = true;
        lanvaria.LogServer.Log.BaseRoot = strLogRoot;
      }
      // The result of Reconfigure_Log is written to HALRemoteLog, and HALRemoteLog is closed again
      // if FileServerManager.Log reports itself configured.
      FileServerManager.Reconfigure_Log(false);
      HALRemoteLog.Write(String.Format("LogServer {0}", FileServerManager.Log.IsConfigured?"was configured":"was not configured"));
      if (FileServerManager.Log.IsConfigured)
      {
        HALRemoteLog.CloseLog();
      }
      HALRemoteLog.Write("Loading HALRemote FW11...");
      HALRemoteLog.Write("Performing via CLR version " + Environment.Version.ToString());

      // Created unsignalled and shared with the server through RegisterMyStopEvent; setting it
      // ends the wait loop of the active mode.
      m_StopEvent = new ManualResetEvent(false);

      // Each hosting case catches and logs its own exceptions and then breaks, so control always
      // reaches the final CloseLog.
      switch(iMode)
      {
        case 1:
          try
          {
            HALRemoteLog.Write( "Using REMOTING..." );
            HALRemoteLog.Write( "Configuring channels..." );
            // Remoting channels come from the AppDomain's configuration file, or from the
            // executable path plus ".config" when none is reported.
            String strConfigFile1 = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (strConfigFile1==null || strConfigFile1=="")
            {
              strConfigFile1 = System.Windows.Forms.Application.ExecutablePath + ".config";
            }
            if (File.Exists(strConfigFile1))
            {
              RemotingConfiguration.Configure(strConfigFile1);
            }
            else
            {
              HALRemoteLog.Write("Configuration file not found");
              System.Windows.Forms.Application.Exit();
            }
            HALRemoteLog.Write( "Creating of inner HALRemote..." );
            String ConfigHALRemoteUrl = AppConfiguration.AppSettings["SelfHALRemoteUrl"];
            if (ConfigHALRemoteUrl==null || ConfigHALRemoteUrl=="")
            {
              String ConfigHALRemoteAddress = AppConfiguration.AppSettings["HALRemoteAddress"];
              if (ConfigHALRemoteAddress==null || ConfigHALRemoteAddress=="")
              {
                ConfigHALRemoteAddress = "localhost";
              }
              String ConfigHALRemotePort = AppConfiguration.AppSettings["HALRemotePort"];
              if (ConfigHALRemotePort==null || ConfigHALRemotePort=="")
              {
                ConfigHALRemotePort = "4052";
              }
              ConfigHALRemoteUrl = string.Format("tcp://{0}:{1}/HALServerRemote", ConfigHALRemoteAddress, ConfigHALRemotePort);
            }
            // Activator.GetObject only creates a proxy, so Ping below is the first call that
            // reaches the server; if it fails, the catch logs the error and the mode ends.
            IHALServer m_HALRemote = (IHALServer)Activator.GetObject(typeof (IHALServer),
              ConfigHALRemoteUrl);
            HALRemoteLog.Write( "Launching HALRemote..." );

            m_HALRemote.Ping();
            // The stop event is registered only when the returned object is a HALServerRemote;
            // otherwise the loop relies on IsPingTimeout to finish.
            if (m_HALRemote is HALServerRemote)
            {
              (m_HALRemote as HALServerRemote).RegisterMyStopEvent(m_StopEvent);
            }
            HALRemoteLog.Write( "Work thread started" );
            bool stopit = false;
            while(!stopit)
            {
              // Waits up to 5 seconds. A true result means the stop event was set; on a timeout
              // the server's ping state is checked, so a ping timeout is noticed within about one
              // wait period.
              bool r = m_StopEvent.WaitOne(5*1000, false);

              if (r==true)
              {
                HALRemoteLog.Write( "Exit." );
                stopit = true;
              }
              else
              if (m_HALRemote.IsPingTimeout)
              {
                HALRemoteLog.Write( "Server timeout. Exit." );
                stopit = true;
              }
            }
          }
          catch (Exception ex)
          {
            HALRemoteLog.Write(ex.ToString());
          }
          break;
        case 2:
          try
          {
            HALRemoteLog.Write("Using TCP...");

            // SelfHALRemoteTcpPort defaults to 4052. ushort.Parse throws on a non-numeric value or
            // one above 65535; the catch logs this and the listener is never started.
            String ConfigHALRemotePort = AppConfiguration.AppSettings["SelfHALRemoteTcpPort"];
            if (ConfigHALRemotePort==null || ConfigHALRemotePort=="")
            {
              ConfigHALRemotePort = "4052";
            }
            HALRemoteLog.Write( "Creating of inner HALRemote..." );
            HALServerRemote m_HALRemote = new HALServerRemote();
            HALRemoteLog.Write( "Start listening port " + ConfigHALRemotePort );
            TcpSocketProtocol tcpHALR = new TcpSocketProtocol();
            tcpHALR.ListenerPort = ushort.Parse(ConfigHALRemotePort);
            // Incoming queries from the listener are handed to this server instance.
            tcpHALR.QueryHandlerObject = m_HALRemote;
            tcpHALR.DefaultTimeout = 0;
            tcpHALR.TimeoutMaxQueryWaitSync = 127500;
            // Thread limits are enabled only when OKTCP_HALR_ThreadCountLimit is above 0. The
            // normal count falls back to that limit when it is at least 10, otherwise to 100, so a
            // limit of 50 gives 50 and a limit of 5 gives 100. The highest, data and download
            // counts fall back to 10 and the setup count to 5.
            int iThreadLimit = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimit"], 0);
            tcpHALR.AsyncThreadLimitEnable = (iThreadLimit>0);
            tcpHALR.AsyncThreadLimitName = "HALRemoteR";
            tcpHALR.AsyncThreadLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitNormal"], iThreadLimit>=10?iThreadLimit:100);
            tcpHALR.AsyncThreadHighestLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitHighest"], 10);
            tcpHALR.AsyncThreadDataLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitData"], 10);
            tcpHALR.AsyncThreadDownloadLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitDownload"], 10);
            tcpHALR.AsyncThreadSetupLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitSetup"], 5);
            // The listener is started before Ping and before the server receives the stop event
            // and the listener itself through the two Register calls.
            tcpHALR.StartListener();
            HALRemoteLog.Write( "Launching HALRemote..." );
            m_HALRemote.Ping();
            m_HALRemote.RegisterMyStopEvent(m_StopEvent);
            m_HALRemote.RegisterTcpManager(tcpHALR);
            HALRemoteLog.Write( "Work thread started" );
            bool stopit = false;
            while(!stopit)
            {
              bool r = m_StopEvent.WaitOne(5000, false);

              if (r==true)
              {
                HALRemoteLog.Write( "Exit." );
                stopit = true;
              }
              else
              if (m_HALRemote.IsPingTimeout)
              {
                HALRemoteLog.Write( "Server timeout. Exit." );
                stopit = true;
              }
            }
          }
          catch (Exception ex)
          {
            HALRemoteLog.Write(ex.ToString());
          }
          break;
        ///////////////////////////////////////////////////////////////////////////////
        case 19997: // Debug mode for Remoting 19997
          try
          {
            HALRemoteLog.Write( "Using REMOTING..." );
            HALRemoteLog.Write( "Configuring channels..." );
            String strConfigFile1 = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (strConfigFile1==null || strConfigFile1=="")
            {
              strConfigFile1 = System.Windows.Forms.Application.ExecutablePath + ".config";
            }
            if (File.Exists(strConfigFile1))
            {
              RemotingConfiguration.Configure(strConfigFile1);
            }
            else
            {
              HALRemoteLog.Write("Configuration file not found");
              System.Windows.Forms.Application.Exit();
            }
            HALRemoteLog.Write( "Creating of inner HALRemote..." );
            String ConfigHALRemoteUrl = AppConfiguration.AppSettings["SelfHALRemoteUrl"];
            if (ConfigHALRemoteUrl==null || ConfigHALRemoteUrl=="")
            {
              String ConfigHALRemoteAddress = AppConfiguration.AppSettings["HALRemoteAddress"];
              if (ConfigHALRemoteAddress==null || ConfigHALRemoteAddress=="")
              {
                ConfigHALRemoteAddress = "localhost";
              }
              String ConfigHALRemotePort = AppConfiguration.AppSettings["HALRemotePort"];
              if (ConfigHALRemotePort==null || ConfigHALRemotePort=="")
              {
                ConfigHALRemotePort = "4052";
              }
              ConfigHALRemoteUrl = string.Format("tcp://{0}:{1}/HALServerRemote", ConfigHALRemoteAddress, ConfigHALRemotePort);
            }
            IHALServer m_HALRemote = (IHALServer)Activator.GetObject(typeof (IHALServer),
              ConfigHALRemoteUrl);
            HALRemoteLog.Write( "Launching HALRemote..." );

            m_HALRemote.Ping();
            if (m_HALRemote is HALServerRemote)
            {
              (m_HALRemote as HALServerRemote).RegisterMyStopEvent(m_StopEvent);
            }
            HALRemoteLog.Write( "Work thread started" );
            bool stopit = false;
            while(!stopit)
            {
              bool r = m_StopEvent.WaitOne(5000, false);

              if (r==true)
              {
                HALRemoteLog.Write( "Exit." );
                stopit = true;
              }
              else
                if (m_HALRemote.IsPingTimeout)
              {
                HALRemoteLog.Write( "Server timeout. Exit." );
                stopit = true;
              }
              else
              {
                if (IsDebugMode(2))
                {
                  HALRemoteLog.Write( "Check..." );
                }
              }
            }
          }
          catch (Exception ex)
          {
            HALRemoteLog.Write(ex.ToString());
          }
          break;
        ///////////////////////////////////////////////////////////////////////////////
        case 29997: // Debug mode for TCP 29997
          try
          {
            HALRemoteLog.Write("Using TCP...");

            String ConfigHALRemotePort = AppConfiguration.AppSettings["SelfHALRemoteTcpPort"];
            if (ConfigHALRemotePort==null || ConfigHALRemotePort=="")
            {
              ConfigHALRemotePort = "4052";
            }
            HALRemoteLog.Write( "Creating of inner HALRemoteDEBUG..." );
            HALServerRemoteDEBUG m_HALRemote = new HALServerRemoteDEBUG();
            HALRemoteLog.Write( "Start listening port " + ConfigHALRemotePort );
            TcpSocketProtocol tcpHALR = new TcpSocketProtocol();
            tcpHALR.ListenerPort = ushort.Parse(ConfigHALRemotePort);
            tcpHALR.QueryHandlerObject = m_HALRemote;
            tcpHALR.DefaultTimeout = 0;
            tcpHALR.TimeoutMaxQueryWaitSync = 102400;

            int iThreadLimit = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimit"], 0);
            tcpHALR.AsyncThreadLimitEnable = (iThreadLimit>0);
            tcpHALR.AsyncThreadLimitName = "HALRemoteR";
            tcpHALR.AsyncThreadLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitNormal"], iThreadLimit>=10?iThreadLimit:100);
            tcpHALR.AsyncThreadHighestLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitHighest"], 10);
            tcpHALR.AsyncThreadDataLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitData"], 10);
            tcpHALR.AsyncThreadDownloadLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitDownload"], 10);
            tcpHALR.AsyncThreadSetupLimitCount = Utils.IsNullInt(AppConfiguration.AppSettings["OKTCP_HALR_ThreadCountLimitSetup"], 5);
            // Thread logging follows debug flag position 1 of HALRemoteDebugMode.
            tcpHALR.DoLogThreads = IsDebugMode(1);
            tcpHALR.StartListener();
            HALRemoteLog.Write( "Launching HALRemote..." );
            m_HALRemote.Ping();
            m_HALRemote.RegisterMyStopEvent(m_StopEvent);
            m_HALRemote.RegisterTcpManager(tcpHALR);
            HALRemoteLog.Write( "Work thread started" );
            bool stopit = false;
            while(!stopit)
            {
              bool r = m_StopEvent.WaitOne(5000, false);

              if (r==true)
              {
                HALRemoteLog.Write( "Exit." );
                stopit = true;
              }
              else
                if (m_HALRemote.IsPingTimeout)
              {
                HALRemoteLog.Write( "Server timeout. Exit." );
                stopit = true;
              }
              else
              {
                if (IsDebugMode(2))
                {
                  HALRemoteLog.Write( "Check..." );
                }
              }
            }
          }
          catch (Exception ex)
          {
            HALRemoteLog.Write(ex.ToString());
          }
          break;
        default:
          // Reached for any mode with no matching case, for example servicemode=3 without debug.
          // Only the message is written, no server is started and Main goes on to close the log.
          HALRemoteLog.Write( "В конфигурационном файле указан ошибочный режим работы ServiceMode. Допускается 1 и 2.");
          break;

      }
      // Runs after every case, including those that ended through a caught exception, and is the
      // last step before the process returns.
      lanvaria.LogServer.Log.CloseLog();
    }
  }
}
