/*
 * Runs the service's whole lifecycle, keeping all shared state in the static GlobalStorage. Start
 * first resets settings to built-in defaults and then overlays values from a JSON config file
 * beside the executable. It then creates directories and file logs, writes system and settings
 * details to the log, and brings up the subsystems in a fixed order: database, etalon manager,
 * call statistics, media engine, resolve cache, activation, SIP user agent, web server and log
 * cleaner. Stop tears them down in roughly reverse order and restores the defaults. Both methods
 * run under one lock, and a started flag makes repeated calls do nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Lanvaria.Common.Logging;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Serialization.JSON;
using Lanvaria.AntiRobot.Core;
using Lanvaria.Network.IPHelp;

namespace Lanvaria.AntiRobot
{
    /// <summary>
    /// Each subsystem lives in GlobalStorage, not in this instance, so a second AntiRobotService
    /// instance would share and overwrite the same objects; only the log cleaner and the start flag
    /// belong to the instance.
    /// </summary>
    public class AntiRobotService
    {
        /// <summary>
        /// True between a Start that got past its guard and the end of a successful Stop. It is set
        /// before any subsystem is created, so if a creation step throws, the flag stays true, a
        /// later Start skips initialization, and only Stop resets it.
        /// </summary>
        private bool m_Started;
        /// <summary>
        /// Serializes Start and Stop so a stop cannot interleave with a half-finished start; both
        /// take it for their whole body.
        /// </summary>
        private object m_StartLock       = new object();
        /// <summary>
        /// Owned only by this instance, unlike the GlobalStorage subsystems; it is created last in
        /// Start and cleared by DestroyLogCleaner.
        /// </summary>
        private FileLogCleaner m_LogCleaner;

        /// <summary>
        /// Hooks the process-wide exception events once per instance. The handlers are never
        /// removed, so they keep logging across any number of Start/Stop cycles.
        /// </summary>
        public AntiRobotService()
        {
            // Only logs the exception object; subscribing here does not stop the runtime from
            // terminating the process for an unhandled exception.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        #region ---  Start/Stop  ---------------------------------------------------------------------

        /// <summary>
        /// Any exception from a step is caught and logged, so Start never throws to its caller, and
        /// steps after the failing one are skipped.
        /// </summary>
        public void Start()
        {
            lock (m_StartLock)
            {
                try
                {
                    GlobalStorage.Log.Write("AntiRobotService.Start --");

                    if (!m_Started)
                    {
                        m_Started = true;

                        // Sets the process-wide thread pool bounds for worker and I/O completion
                        // threads to 10 minimum and 30 maximum; the bool results of both calls are
                        // ignored.
                        ThreadPool.SetMinThreads(10, 10);
                        ThreadPool.SetMaxThreads(30, 30);

                        // Defaults must come first: LoadConfig only overwrites a value when the
                        // file supplies an acceptable one, so anything missing or rejected keeps
                        // the value set here.
                        LoadDefaultSettings();
                        LoadConfig();

                        // Directories come before CreateLogs, which opens files in LogDirectory,
                        // and before the temp and etalon cleanups that list those folders.
                        CreateDirectories();
                        CreateLogs();
                        // Printed after CreateLogs so the output reaches the file log rather than
                        // the DummyLog that LoadDefaultSettings installed.
                        PrintSystemInfo();
                        PrintSettings();

                        DeleteTempFiles();

                        CreateDBProvider();
                        CreateEtalonManager();                    
                        // Needs the etalon manager from the previous line, since it asks that
                        // manager for the list of known etalons.
                        DeleteAbandonedEtalons();
                        CreateCallStatManager();

                        // The media engine is built from MinUdpPort/MaxUdpPort and
                        // GlobalStorage.Log, so it must follow LoadConfig and CreateLogs.
                        CreateMediaEngine();
                        // ResolveCache and ActivationManager capture the GlobalStorage.Log
                        // reference current at creation, so they receive the file log only because
                        // they are created after CreateLogs.
                        CreateResolveCache();

                        CreateActivationManager();

                        CreateUserAgent();

                        CreateWebServer();

                        CreateLogCleaner();
                    }
                    GlobalStorage.Log.Write("AntiRobotService.Start -- ok");
                }
                catch (Exception e)
                {
                    GlobalStorage.Log.Error("AntiRobotService.Start -- {0}", e);
                }
            }
        }

        /// <summary>
        /// Like Start, catches and logs every exception; a failing step skips the rest and leaves
        /// m_Started true, so calling Stop again retries the whole sequence.
        /// </summary>
        public void Stop()
        {
            lock (m_StartLock)
            {
                try
                {
                    GlobalStorage.Log.Write("AntiRobotService.Stop --");

                    if (m_Started)
                    {
                        // The web server and SIP user agent go first so no new requests or calls
                        // arrive while the engines behind them are being destroyed.
                        DestroyWebServer();

                        DestroyUserAgent();

                        // DestroyMediaEngine dereferences the engine without checking, so the null
                        // test is kept here.
                        if (GlobalStorage.MediaEngine != null)
                        {
                            DestroyMediaEngine();
                        }

                        DestroyActivationManager();

                        DestroyEtalonManager();

                        DestroyCallStatManager();

                        DestroyDBProvider();

                        DestroyResolveCache();

                        // Cleared on both start and stop, so analysis files never carry over
                        // between runs.
                        DeleteTempFiles();

                        // Restoring defaults here also resets the three log references to DummyLog
                        // and empties LocalPorts and WebSessions, so the next Start rebuilds them
                        // from scratch.
                        LoadDefaultSettings();

                        DestroyLogCleaner();

                        DestroyLogs();

                        m_Started = false;
                    }
                    GlobalStorage.Log.Write("AntiRobotService.Stop -- ok");
                }
                catch (Exception e)
                {
                    GlobalStorage.Log.Error("AntiRobotService.Stop -- {0}", e);
                }
            }
        }

        /// <summary>
        /// Puts every setting back to its built-in value. It is called at the top of Start and near
        /// the end of Stop, so it also clears lists that LoadConfig would otherwise keep appending
        /// to.
        /// </summary>
        private void LoadDefaultSettings()
        {
            // Each log is a DummyLog until CreateLogs replaces it; logs that stay disabled keep
            // the DummyLog.
            GlobalStorage.Log                                       = new DummyLog();
            GlobalStorage.TransportLog                              = new DummyLog();
            GlobalStorage.WebLog                                    = new DummyLog();

            GlobalStorage.DBStorage.DefaultFilename                 = "antirobot.sqlite.db";
            // Resolves the database file next to the executable; for a StartupPath of C:\svc the
            // result is C:\svc\antirobot.sqlite.db.
            GlobalStorage.DBStorage.FilePath                        = Path.Combine(FileSystem.StartupPath, GlobalStorage.DBStorage.DefaultFilename);

            GlobalStorage.LogSettings.LogDirectory                  = Path.Combine(FileSystem.StartupPath, "Log");
            GlobalStorage.LogSettings.MaxStoringDays                = 4;
            GlobalStorage.LogSettings.CommonEnabled                 = true;
            GlobalStorage.LogSettings.MediaEnabled                  = false;
            GlobalStorage.LogSettings.WebEnabled                    = false;

            GlobalStorage.SipStorage.KeepAliveInterval              = 30;
            // LocalPorts is refilled only by LoadConfig; clearing here prevents ports from one run
            // being added again on the next.
            GlobalStorage.SipStorage.LocalPorts.Clear();
            // 2 * 60 * 60 evaluates to 7200 seconds.
            GlobalStorage.SipStorage.CallSessionLifeTime            = 2 * 60 * 60; //2hours
            GlobalStorage.SipStorage.MinUdpPort                     = 2000;
            GlobalStorage.SipStorage.MaxUdpPort                     = 12000;

            GlobalStorage.SoundStorage.AnalysisDisabled             = false;
            GlobalStorage.SoundStorage.BandsCount                   = 20;
            GlobalStorage.SoundStorage.ComparingCriterion           = 50;
            GlobalStorage.SoundStorage.EtalonDirectory              = Path.Combine(FileSystem.StartupPath, "Etalons");
            GlobalStorage.SoundStorage.FrameLength                  = 20;
            // MinimumAllowedDuration is not read from the config file; LoadConfig uses it as the
            // floor for ResponseTime.
            GlobalStorage.SoundStorage.MinimumAllowedDuration       = 2000;
            GlobalStorage.SoundStorage.ResponseTime                 = 5000;
            GlobalStorage.SoundStorage.SaveTempFiles                = false;
            GlobalStorage.SoundStorage.TempDirectory                = Path.Combine(FileSystem.StartupPath, "Temp");
            GlobalStorage.SoundStorage.TempFileExtension            = ".antirobotanalysis";

            GlobalStorage.WebStorage.ListenerPort                   = 8888;
            GlobalStorage.WebStorage.SessionExpire                  = 3600;
            GlobalStorage.WebStorage.WebSessions.Clear();
        }

        /// <summary>
        /// Builds a JSON object with log, sip, web and analysis sections and writes it to
        /// antirobot.json.cfg, the same path and key names that LoadConfig reads. Flags are written
        /// as numbers 0 and 1 because LoadConfig treats any nonzero number as true.
        /// </summary>
        private void SaveConfig()
        {
            var jsonRoot        = new JsonObject();
            var jsonLog         = new JsonObject();
            var jsonSip         = new JsonObject();
            var jsonWeb         = new JsonObject();
            var jsonAnalysis    = new JsonObject();

            jsonLog.Value.Add(new JsonString("max_storing_days"),   new JsonNumber(4));
            jsonLog.Value.Add(new JsonString("common_enabled"),     new JsonNumber(1));
            jsonLog.Value.Add(new JsonString("media_enabled"),      new JsonNumber(1));
            jsonLog.Value.Add(new JsonString("web_enabled"),        new JsonNumber(0));
            jsonRoot.Value.Add(new JsonString("log"),               jsonLog);

            jsonSip.Value.Add(new JsonString("local_port"),                     new JsonNumber(5060));
            jsonSip.Value.Add(new JsonString("call_session_lifetime_seconds"),  new JsonNumber(2 * 60 * 60));  // 2hours
            jsonSip.Value.Add(new JsonString("keep_alive_interval_seconds"),    new JsonNumber(30));
            jsonSip.Value.Add(new JsonString("min_udp_port"),                   new JsonNumber(2000));
            jsonSip.Value.Add(new JsonString("max_udp_port"),                   new JsonNumber(12000));
            jsonSip.Value.Add(new JsonString("busy_response_code"),             new JsonNumber(0));
            jsonSip.Value.Add(new JsonString("unavailable_response_code"),      new JsonNumber(0));
            jsonRoot.Value.Add(new JsonString("sip"),                           jsonSip);

            jsonWeb.Value.Add(new JsonString("listener_port"),           new JsonNumber(80));
            jsonWeb.Value.Add(new JsonString("session_expire_seconds"),  new JsonNumber(3600));
            jsonRoot.Value.Add(new JsonString("web"),                    jsonWeb);

            jsonAnalysis.Value.Add(new JsonString("disabled"),                      new JsonNumber(0));
            jsonAnalysis.Value.Add(new JsonString("response_time_milliseconds"),    new JsonNumber(7000));
            jsonAnalysis.Value.Add(new JsonString("frame_length_milliseconds"),     new JsonNumber(20));
            jsonAnalysis.Value.Add(new JsonString("bands_count"),                   new JsonNumber(20));
            jsonAnalysis.Value.Add(new JsonString("criterion"),                     new JsonNumber(50));
            jsonAnalysis.Value.Add(new JsonString("save_temp_files"),               new JsonNumber(0));
            jsonRoot.Value.Add(new JsonString("analysis"),                          jsonAnalysis);
            
            // Path.Combine with StartupPath places the file beside the executable, matching the
            // path used in LoadConfig.
            var filePath            = Path.Combine(FileSystem.StartupPath, "antirobot.json.cfg");

            jsonRoot.ToFile(filePath);
        }

        /// <summary>
        /// Overlays settings from antirobot.json.cfg onto the defaults. Keys with the wrong JSON
        /// type are ignored, and most numeric keys are also ignored when zero or outside a range.
        /// Any exception is swallowed, so a missing or broken file leaves the defaults plus
        /// whatever was applied before the failure.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                var filePath        = Path.Combine(FileSystem.StartupPath, "antirobot.json.cfg");
                // A root that is not a JSON object yields null through the as-cast; the early
                // return still runs the finally block, so the default SIP port is still added.
                var jsonRoot        = JsonValue.FromFile(filePath) as JsonObject;
                if (jsonRoot == null)
                {
                    return;
                }

                var jsonLog         = jsonRoot.GetValue("log") as JsonObject;
                if (jsonLog != null)
                {
                    var maxStoringDays = jsonLog.GetValue("max_storing_days") as JsonNumber;
                    if (maxStoringDays != null)
                    {
                        // Unlike the SIP and web values, this one is not checked for zero, so
                        // max_storing_days 0 is applied as is.
                        GlobalStorage.LogSettings.MaxStoringDays = (int)maxStoringDays.Value;
                    }

                    var commonEnabled = jsonLog.GetValue("common_enabled") as JsonNumber;
                    if (commonEnabled != null)
                    {
                        // Any nonzero number counts as enabled; for example 2 gives true and 0
                        // gives false.
                        GlobalStorage.LogSettings.CommonEnabled = !(commonEnabled.Value == 0);
                    }

                    var mediaEnabled = jsonLog.GetValue("media_enabled") as JsonNumber;
                    if (mediaEnabled != null)
                    {
                        GlobalStorage.LogSettings.MediaEnabled = !(mediaEnabled.Value == 0);
                    }

                    var webEnabled = jsonLog.GetValue("web_enabled") as JsonNumber;
                    if (webEnabled != null)
                    {
                        GlobalStorage.LogSettings.WebEnabled = !(webEnabled.Value == 0);
                    }
                }

                var jsonSip         = jsonRoot.GetValue("sip") as JsonObject;
                if (jsonSip != null)
                {
                    // Walks every pair instead of using GetValue, so each local_port entry in the
                    // object is considered; a port already in the list is not added twice.
                    foreach (var kvp in jsonSip.Value)
                    {
                        if (kvp.Key.Value == "local_port")
                        {
                            var localPort = kvp.Value as JsonNumber;
                            // Zero is treated as unset, so "local_port": 0 adds nothing and leaves
                            // the list to the fallback below.
                            if (localPort != null && localPort.Value != 0)
                            {
                                var port = (int)localPort.Value;
                                if (GlobalStorage.SipStorage.LocalPorts.Contains(port) == false)
                                {
                                    GlobalStorage.SipStorage.LocalPorts.Add(port);
                                }
                            }
                        }
                        else if (kvp.Key.Value == "call_session_lifetime_seconds")
                        {
                            var callSessionLifeTime = kvp.Value as JsonNumber;
                            if (callSessionLifeTime != null && callSessionLifeTime.Value != 0)
                            {
                                GlobalStorage.SipStorage.CallSessionLifeTime = (int)callSessionLifeTime.Value;
                            }
                        }
                        else if (kvp.Key.Value == "keep_alive_interval_seconds")
                        {
                            var keepAliveInterval = kvp.Value as JsonNumber;
                            if (keepAliveInterval != null && keepAliveInterval.Value != 0)
                            {
                                GlobalStorage.SipStorage.KeepAliveInterval = (int)keepAliveInterval.Value;
                            }
                        }
                        else if (kvp.Key.Value == "min_udp_port")
                        {
                            var udpMinPort = kvp.Value as JsonNumber;
                            if (udpMinPort != null && udpMinPort.Value != 0)
                            {
                                GlobalStorage.SipStorage.MinUdpPort = (int)udpMinPort.Value;
                            }
                        }
                        else if (kvp.Key.Value == "max_udp_port")
                        {
                            var udpMaxPort = kvp.Value as JsonNumber;
                            if (udpMaxPort != null && udpMaxPort.Value != 0)
                            {
                                GlobalStorage.SipStorage.MaxUdpPort = (int)udpMaxPort.Value;
                            }
                        }
                       else if (kvp.Key.Value == "busy_response_code")
                        {
                            var busyResponseCode = kvp.Value as JsonNumber;
                            // Only values from 300 up to 699 are accepted: 486 is applied, while
                            // 200 or 700 are ignored and the previous value is kept.
                            if (busyResponseCode != null && busyResponseCode.Value >= 300 && busyResponseCode.Value < 700)
                            {
                                GlobalStorage.SipStorage.BusyResponseCode = (int)busyResponseCode.Value;
                            }
                        }
                        else if (kvp.Key.Value == "unavailable_response_code")
                        {
                            var unavailableResponseCode = kvp.Value as JsonNumber;
                            if (unavailableResponseCode != null && unavailableResponseCode.Value >= 300 && unavailableResponseCode.Value < 700)
                            {
                                GlobalStorage.SipStorage.UnavailableResponseCode = (int)unavailableResponseCode.Value;
                            }
                        }
                    }
                }

                // Guarantees at least one SIP port when the sip section exists but supplies none;
                // for example, with no usable local_port, 5060 is added.
                if (GlobalStorage.SipStorage.LocalPorts.Count == 0)
                {
                    GlobalStorage.SipStorage.LocalPorts.Add(5060);
                }

                var jsonWeb         = jsonRoot.GetValue("web") as JsonObject;
                if (jsonWeb != null)
                {
                    var listenerPort = jsonWeb.GetValue("listener_port") as JsonNumber;
                    if (listenerPort != null && listenerPort.Value != 0)
                    {
                        GlobalStorage.WebStorage.ListenerPort = (int)listenerPort.Value;
                    }

                    var sessionExpire = jsonWeb.GetValue("session_expire_seconds") as JsonNumber;
                    if (sessionExpire != null && sessionExpire.Value != 0)
                    {
                        GlobalStorage.WebStorage.SessionExpire = (int)sessionExpire.Value;
                    }
                }

                var jsonAnalysis    = jsonRoot.GetValue("analysis") as JsonObject;
                if (jsonAnalysis != null)
                {
                    var disabled = jsonAnalysis.GetValue("disabled") as JsonNumber;
                    if (disabled != null)
                    {
                        GlobalStorage.SoundStorage.AnalysisDisabled = !(disabled.Value == 0);
                    }

                    var responseTime = jsonAnalysis.GetValue("response_time_milliseconds") as JsonNumber;
                    if (responseTime != null && responseTime.Value != 0)
                    {
                        GlobalStorage.SoundStorage.ResponseTime = (int)responseTime.Value;
                        // Clamps to the floor from LoadDefaultSettings: response_time_milliseconds
                        // 1500 becomes 2000 with the default floor, while 7000 is kept.
                        if (GlobalStorage.SoundStorage.ResponseTime < GlobalStorage.SoundStorage.MinimumAllowedDuration)
                        {
                            GlobalStorage.SoundStorage.ResponseTime = GlobalStorage.SoundStorage.MinimumAllowedDuration;
                        }
                    }

                    var frameLength = jsonAnalysis.GetValue("frame_length_milliseconds") as JsonNumber;
                    if (frameLength != null && frameLength.Value != 0)
                    {
                        GlobalStorage.SoundStorage.FrameLength = (int)frameLength.Value;
                    }

                    var bandsCount = jsonAnalysis.GetValue("bands_count") as JsonNumber;
                    if (bandsCount != null && bandsCount.Value != 0)
                    {
                        GlobalStorage.SoundStorage.BandsCount = (int)bandsCount.Value;
                    }

                    var comparingCriterion = jsonAnalysis.GetValue("criterion") as JsonNumber;
                    // The range is greater than 0 and at most 100: 100 is accepted, while 0,
                    // negative values or 150 keep the default of 50.
                    if (comparingCriterion != null && comparingCriterion.Value > 0 && comparingCriterion.Value <= 100)
                    {
                        // Assigned without the int cast used elsewhere, so ComparingCriterion
                        // takes the JsonNumber value type directly.
                        GlobalStorage.SoundStorage.ComparingCriterion = comparingCriterion.Value;
                    }
 
                    var saveTempFiles = jsonAnalysis.GetValue("save_temp_files") as JsonNumber;
                    if (saveTempFiles != null)
                    {
                        GlobalStorage.SoundStorage.SaveTempFiles = !(saveTempFiles.Value == 0);
                    }
                }
            }
            catch { }
            finally
            {
                // Runs even after an exception or the early return, so the service always starts
                // with at least port 5060.
                if (GlobalStorage.SipStorage.LocalPorts.Count == 0)
                {
                    GlobalStorage.SipStorage.LocalPorts.Add(5060);
                }
            }
        }

        /// <summary>
        /// Runs after LoadConfig so the directories come from the final settings, not the defaults.
        /// </summary>
        private void CreateDirectories()
        {
            FileSystem.Directory_Create(GlobalStorage.LogSettings.LogDirectory);
            FileSystem.Directory_Create(GlobalStorage.SoundStorage.EtalonDirectory);
            FileSystem.Directory_Create(GlobalStorage.SoundStorage.TempDirectory);
        }

        /// <summary>
        /// CommonEnabled controls both the proxy log and the trn transport log. MediaEnabled is not
        /// handled here but passed to the media engine, and any log left disabled stays a DummyLog.
        /// </summary>
        private void CreateLogs()
        {
            if (GlobalStorage.LogSettings.CommonEnabled)
            {
                var log             = new FileLog();
                log.Create(GlobalStorage.LogSettings.LogDirectory, "proxy");
                GlobalStorage.Log   = log;

                log                 = new FileLog();
                log.Create(GlobalStorage.LogSettings.LogDirectory, "trn");
                GlobalStorage.TransportLog = log;
            }

            if (GlobalStorage.LogSettings.WebEnabled)
            {
                var log             = new FileLog();
                log.Create(GlobalStorage.LogSettings.LogDirectory, "web");
                GlobalStorage.WebLog= log;
            }
        }

        private void DestroyLogs()
        {
            // Each log is closed and then replaced with a DummyLog, so later writes, including the
            // closing message of Stop, never reach a closed file.
            GlobalStorage.Log.Close();
            GlobalStorage.Log       = new DummyLog();
   
            GlobalStorage.TransportLog.Close();
            GlobalStorage.TransportLog = new DummyLog();

            GlobalStorage.WebLog.Close();
            GlobalStorage.WebLog    = new DummyLog();
        }

        /// <summary>
        /// The null check makes this idempotent; the cache keeps whichever log object was current
        /// when it was created.
        /// </summary>
        private void CreateResolveCache()
        {
            if (GlobalStorage.ResolveCache == null)
            {
                GlobalStorage.ResolveCache = new ResolveCache(GlobalStorage.Log);
            }
        }

        private void DestroyResolveCache()
        {           
            if (GlobalStorage.ResolveCache != null)
            {
                // Only the reference is dropped; nothing is closed or stopped on the cache.
                GlobalStorage.ResolveCache = null;
            }
        }

        /// <summary>
        /// Opens the provider right after construction; a second call while a provider exists does
        /// nothing.
        /// </summary>
        private void CreateDBProvider()
        {
            if (GlobalStorage.DBStorage.DBProvider == null)
            {
                GlobalStorage.DBStorage.DBProvider = new DBProvider();
                GlobalStorage.DBStorage.DBProvider.Open();
            }
        }

        private void DestroyDBProvider()
        {
            if (GlobalStorage.DBStorage.DBProvider != null)
            {
                GlobalStorage.DBStorage.DBProvider.Close();
                GlobalStorage.DBStorage.DBProvider = null;
            }
        }

        /// <summary>
        /// Same create-and-start pattern as the other managers: constructed only when absent, and
        /// Start is called once per instance.
        /// </summary>
        private void CreateCallStatManager()
        {
            if (GlobalStorage.CallStatManager == null)
            {
                GlobalStorage.CallStatManager = new CallStatManager();
                GlobalStorage.CallStatManager.Start();
            }
        }

        private void DestroyCallStatManager()
        {
            if (GlobalStorage.CallStatManager != null)
            {
                GlobalStorage.CallStatManager.Stop();
                GlobalStorage.CallStatManager = null;
            }
        }

        /// <summary>
        /// Started before DeleteAbandonedEtalons runs, because that step reads the list of etalons
        /// from this manager.
        /// </summary>
        private void CreateEtalonManager()
        {
            if (GlobalStorage.SoundStorage.EtalonManager == null)
            {
                GlobalStorage.SoundStorage.EtalonManager = new EtalonManager();
                GlobalStorage.SoundStorage.EtalonManager.Start();
            }
        }

        private void DestroyEtalonManager()
        {
            if (GlobalStorage.SoundStorage.EtalonManager != null)
            {
                GlobalStorage.SoundStorage.EtalonManager.Stop();
                GlobalStorage.SoundStorage.EtalonManager = null;
            }
        }

        /// <summary>
        /// Unlike the other Create methods this has no null check, so it always builds a new
        /// engine. When media logging is off it passes an empty directory and an empty flag array.
        /// </summary>
        private void CreateMediaEngine()
        {
            var logDirectory = String.Empty;
            if (GlobalStorage.LogSettings.MediaEnabled)
            {
                logDirectory = GlobalStorage.LogSettings.LogDirectory;
            }

            GlobalStorage.MediaEngine = new MediaEngine.MediaEngineService(GlobalStorage.Log);
            // The engine's port range is copied from the SIP settings, so min_udp_port and
            // max_udp_port from the config take effect only if LoadConfig ran before this.
            GlobalStorage.MediaEngine.MinPort = GlobalStorage.SipStorage.MinUdpPort;
            GlobalStorage.MediaEngine.MaxPort = GlobalStorage.SipStorage.MaxUdpPort;
            var logFlags = new MediaEngine.MediaEngineService.ELogFlags[] { };
            if (GlobalStorage.LogSettings.MediaEnabled)
            {
                logFlags = new[]
                {
                    MediaEngine.MediaEngineService.ELogFlags.Enabled,
                    MediaEngine.MediaEngineService.ELogFlags.CommonEnabled,
                    MediaEngine.MediaEngineService.ELogFlags.NetEnabled,
                    MediaEngine.MediaEngineService.ELogFlags.MediaEnabled
                };
            }

            // A failed Create is only logged; GlobalStorage.MediaEngine stays set, so Stop will
            // still call Destroy on it.
            if (!GlobalStorage.MediaEngine.Create(logDirectory, logFlags))
            {
                GlobalStorage.Log.Error("AntiRobotService.InitMediaEngine -- MediaEngineService.Create() failed");
            }
        }

        private void DestroyMediaEngine()
        {         
            GlobalStorage.MediaEngine.Destroy();
            GlobalStorage.MediaEngine = null;
        }

        /// <summary>
        /// Deletes every file returned for TempDirectory, whatever its extension; when the
        /// directory does not exist nothing happens.
        /// </summary>
        private void DeleteTempFiles()
        {
            if (FileSystem.Directory_Exists(GlobalStorage.SoundStorage.TempDirectory))
            {
                var fileNames = FileSystem.Directory_GetFiles(GlobalStorage.SoundStorage.TempDirectory);
                foreach (var f in fileNames)
                {
                    FileSystem.File_Delete(f);
                }
            }
        }

        /// <summary>
        /// Builds a list of the file paths the etalon manager knows about and deletes every file in
        /// EtalonDirectory not on that list.
        /// </summary>
        private void DeleteAbandonedEtalons()
        {
            var etalons = GlobalStorage.SoundStorage.EtalonManager.GetAllEtalons();
            var filePathes = new List<String>();
            foreach (var e in etalons)
            {
                filePathes.Add(e.FilePath);
            }

            var fileNames = FileSystem.Directory_GetFiles(GlobalStorage.SoundStorage.EtalonDirectory);
            // удаляем файлы, которые не загружены в базу
            foreach (var f in fileNames)
            {
                // Paths are matched by exact string equality, so a stored FilePath must have the
                // same form as the paths Directory_GetFiles returns, or the file will be deleted.
                // List.Contains scans linearly for each file.
                if (!filePathes.Contains(f))
                {
                    FileSystem.File_Delete(f);
                }
            }
        }

        /// <summary>
        /// Created after the media engine, resolve cache and activation manager, so those are in
        /// GlobalStorage before the user agent starts.
        /// </summary>
        private void CreateUserAgent()
        {
            if (GlobalStorage.ProxyUserAgent == null)
            {
                GlobalStorage.ProxyUserAgent = new SIP.ProxyUserAgent();
                GlobalStorage.ProxyUserAgent.Start();
            }
        }

        private void DestroyUserAgent()
        {
            if (GlobalStorage.ProxyUserAgent != null)
            {
                GlobalStorage.ProxyUserAgent.Stop();
                GlobalStorage.ProxyUserAgent = null;
            }
        }

        /// <summary>
        /// Unlike the other subsystems, the web server is reached through static Start and Stop
        /// calls and has no null guard; it is started last among the request-facing parts.
        /// </summary>
        private void CreateWebServer()
        {       
            Web.WebServer.Start();
        }

        private void DestroyWebServer()
        {
            Web.WebServer.Stop();
        }

        /// <summary>
        /// The cleaner scans LogDirectory every 900000 ms, which is 15 * 60 * 1000, with an age
        /// limit of MaxStoringDays; with the default of 4, files older than four days qualify.
        /// </summary>
        private void CreateLogCleaner()
        {
            if (m_LogCleaner == null)
            {
                var cleanerSettings = new FileLogCleaner.Settings();
                cleanerSettings.CheckInterval = 900000;   //15 minutes
                cleanerSettings.AgeInDays = GlobalStorage.LogSettings.MaxStoringDays;
                cleanerSettings.Directories = new[] { GlobalStorage.LogSettings.LogDirectory };
                m_LogCleaner = new FileLogCleaner();
                m_LogCleaner.Start(cleanerSettings);
            }
        }

        /// <summary>
        /// Stops and drops the cleaner so the next CreateLogCleaner builds a new one using the
        /// settings current at that time.
        /// </summary>
        private void DestroyLogCleaner()
        {
            if (m_LogCleaner != null)
            {
                m_LogCleaner.Stop();
                m_LogCleaner = null;
            }
        }

        /// <summary>
        /// Receives GlobalStorage.Log at creation, so it must come after CreateLogs to write to the
        /// file log.
        /// </summary>
        private void CreateActivationManager()
        {
			if (GlobalStorage.ActivationStorage.ActivationManager == null)
			{
				GlobalStorage.ActivationStorage.ActivationManager = new ActivationManager(GlobalStorage.Log);
				GlobalStorage.ActivationStorage.ActivationManager.Start();
			}
        }

        private void DestroyActivationManager()
        {
			if (GlobalStorage.ActivationStorage.ActivationManager != null)
			{
				GlobalStorage.ActivationStorage.ActivationManager.Stop();
				GlobalStorage.ActivationStorage.ActivationManager = null;
			}
        }

        #endregion  
        #region --- Event Handlers ---

        /// <summary>
        /// Writes the full text of the exception object to the common log; it has no effect on
        /// whether the process keeps running.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            GlobalStorage.Log.Error("AntiRobotService.CurrentDomain_UnhandledException -- {0}", e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Logs exceptions from faulted tasks that nobody awaited or inspected, then marks them
        /// observed.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var exception = e.Exception;
            GlobalStorage.Log.Error("AntiRobotService.TaskScheduler_UnobservedTaskException -- {0}", exception);

            // To indicate whether the exception was handled
            e.SetObserved();
        }

        #endregion
        #region ---  Hardware Info  ----------------------------------------------------------------

        /// <summary>
        /// Writes a startup banner, the service version, the OS version string and WMI-based OS and
        /// CPU details to the common log.
        /// </summary>
        private void PrintSystemInfo()
        {
            GlobalStorage.Log.Write("AntiRobotService -- starting service...");
            GlobalStorage.Log.Write("HAL 9000 -- Just a moment... just a moment...");
            GlobalStorage.Log.Write("AntiRobotService.PrintSystemInfo -- Version: {0} ({1})", "1.4.2.0", "08.07.2015");
            GlobalStorage.Log.Write("AntiRobotService.PrintSystemInfo -- OS version: {0}", Environment.OSVersion);
            GlobalStorage.Log.Write("AntiRobotService.PrintSystemInfo -- OS info: {0}", GetOsInfo());
            GlobalStorage.Log.Write("AntiRobotService.PrintSystemInfo -- CPU info: {0}", GetCpuInfo());
        }

        /// <summary>
        /// Queries WMI for Win32_Processor and uses only the first result because of the break. For
        /// Name "X", CurrentClockSpeed 3400 and AddressWidth 64 it returns "X 3400MHz (64bit)". It
        /// returns an empty string when no processor is found, and a partial string if a property
        /// read throws.
        /// </summary>
        private static string GetCpuInfo()
        {
            string cpuInfo = "";
            try
            {
                var query = new System.Management.WqlObjectQuery("Select * from Win32_Processor");
                var searcher = new System.Management.ManagementObjectSearcher(query);
                var objects = searcher.Get();
                foreach (System.Management.ManagementObject obj in objects)
                {
                    cpuInfo += obj["Name"].ToString();
                    cpuInfo += " " + obj["CurrentClockSpeed"].ToString() + "MHz";
                    cpuInfo += " (" + obj["AddressWidth"].ToString() + "bit)";
                    obj.Dispose();
                    break;
                }
                objects.Dispose();
                searcher.Dispose();
            }
            catch (Exception e)
            {
                GlobalStorage.Log.Error("AntiRobotService.GetCpuInfo -- {0}", e);
            }

            return cpuInfo;
        }

        /// <summary>
        /// Queries WMI for Win32_OperatingSystem and uses only the first result. For example,
        /// Caption "C", CodeSet 1252 and TotalVisibleMemorySize 8388608 give "C CodeSet:1252
        /// RAM:8388608KB". Errors are logged, and whatever had been built by then is returned.
        /// </summary>
        private static string GetOsInfo()
        {
            string osInfo = "";
            try
            {
                var query = new System.Management.WqlObjectQuery("Select * from Win32_OperatingSystem");
                var searcher = new System.Management.ManagementObjectSearcher(query);
                var objects = searcher.Get();
                foreach (System.Management.ManagementObject obj in objects)
                {
                    osInfo += obj["Caption"].ToString();
                    osInfo += " CodeSet:" + obj["CodeSet"].ToString();
                    osInfo += " RAM:" + obj["TotalVisibleMemorySize"].ToString() + "KB";
                    obj.Dispose();
                    break;
                }
                objects.Dispose();
                searcher.Dispose();
            }
            catch (Exception e)
            {
                GlobalStorage.Log.Error("AntiRobotService.GetOsInfo -- {0}", e);
            }

            return osInfo;
        }

        #endregion
        #region ---  Settings  ----------------------------------------------------------------

        /// <summary>
        /// Logs the final value of every setting after defaults and config have been merged, so the
        /// log shows what the service actually runs with.
        /// </summary>
        private void PrintSettings()
        {
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.LogSettings.MaxStoringDays: {0}", GlobalStorage.LogSettings.MaxStoringDays);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.LogSettings.CommonEnabled: {0}", GlobalStorage.LogSettings.CommonEnabled);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.LogSettings.MediaEnabled: {0}", GlobalStorage.LogSettings.MediaEnabled);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.LogSettings.WebEnabled: {0}", GlobalStorage.LogSettings.WebEnabled);

            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.KeepAliveInterval: {0}", GlobalStorage.SipStorage.KeepAliveInterval);
            var ports = new StringBuilder();
            foreach (var p in GlobalStorage.SipStorage.LocalPorts)
            {
                // Each port gets a leading space, and the format string has none after its colon,
                // so ports 5060 and 5061 are logged as "LocalPorts: 5060 5061".
                ports.AppendFormat(" {0}", p);
            }
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.LocalPorts:{0}", ports.ToString());
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.CallSessionLifeTime: {0}", GlobalStorage.SipStorage.CallSessionLifeTime);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.MinUdpPort: {0}", GlobalStorage.SipStorage.MinUdpPort);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.MaxUdpPort: {0}", GlobalStorage.SipStorage.MaxUdpPort);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.BusyResponseCode: {0}", GlobalStorage.SipStorage.BusyResponseCode);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SipStorage.UnavailableResponseCode: {0}", GlobalStorage.SipStorage.UnavailableResponseCode);

            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.AnalysisDisabled: {0}", GlobalStorage.SoundStorage.AnalysisDisabled);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.BandsCount: {0}", GlobalStorage.SoundStorage.BandsCount);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.ComparingCriterion: {0}", GlobalStorage.SoundStorage.ComparingCriterion);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.EtalonDirectory: {0}", GlobalStorage.SoundStorage.EtalonDirectory);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.FrameLength: {0}", GlobalStorage.SoundStorage.FrameLength);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.MinimumAllowedDuration: {0}", GlobalStorage.SoundStorage.MinimumAllowedDuration);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.ResponseTime: {0}", GlobalStorage.SoundStorage.ResponseTime);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.SaveTempFiles: {0}", GlobalStorage.SoundStorage.SaveTempFiles);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.TempDirectory: {0}", GlobalStorage.SoundStorage.TempDirectory);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.SoundStorage.TempFileExtension: {0}", GlobalStorage.SoundStorage.TempFileExtension);

            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.WebStorage.ListenerPort: {0}", GlobalStorage.WebStorage.ListenerPort);
            GlobalStorage.Log.Write("AntiRobotService.PrintSettings -- GlobalStorage.WebStorage.SessionExpire: {0}", GlobalStorage.WebStorage.SessionExpire);      
        }

        #endregion
    }
}
