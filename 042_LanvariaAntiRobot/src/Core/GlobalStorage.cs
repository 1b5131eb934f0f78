using ActivationLib;
using Lanvaria.AntiRobot.SIP;
using Lanvaria.Common.Logging;
using Lanvaria.MediaEngine;
using Lanvaria.Network.IPHelp;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;
using System.Collections.Generic;

namespace Lanvaria.AntiRobot.Core
{
    /// <summary>
    /// Process-wide holder for the shared settings objects and service references. The settings
    /// objects are created once here and never replaced, so callers may cache them; the service
    /// fields start as null and must be assigned during startup before use.
    /// </summary>
    public static class GlobalStorage
    {
        private static LogSettings m_LogSettings = new LogSettings();
        private static SipStorage m_SipStorage = new SipStorage();
        private static SoundStorage m_SoundAnalysisSettings = new SoundStorage();
        private static object m_CallStatisticsLock = new object();
        private static WebStorage m_WebStorage = new WebStorage();
        private static DBStorage m_DBStorage = new DBStorage();
        /// <summary>
        /// Stays null until something assigns CallStatManager, so readers must handle null.
        /// </summary>
        private static CallStatManager m_CallStatManager = null;
        private static ActivationStorage m_ActivationStorage = new ActivationStorage();

        /// <summary>
        /// The logs start as DummyLog instances so that Write and Error calls made before real logs
        /// are assigned do not throw on null.
        /// </summary>
        public static Lanvaria.Common.Logging.Log Log = new DummyLog();
        public static Lanvaria.Common.Logging.Log WebLog = new DummyLog();
        public static Lanvaria.Common.Logging.Log TransportLog = new DummyLog();

        /// <summary>
        /// The service references below start as null and are filled in by startup code; there is
        /// no lazy creation.
        /// </summary>
        public static Lanvaria.AntiRobot.SIP.ProxyUserAgent ProxyUserAgent = null;

        public static MediaEngineService MediaEngine = null;

        public static ResolveCache ResolveCache = null;
        
        public const string ASSEMBLY_VERSION = "1.4.2.0";
        public const string ASSEMBLY_DATE = "08.07.2015";
        public const string ASSEMBLY_COMPANY = "Sample Vendor Inc.";

        public static LogSettings LogSettings
        {
            get { return m_LogSettings; }
        }

        public static SipStorage SipStorage
        {
            get { return m_SipStorage; }
        }

        public static SoundStorage SoundStorage
        {
            get { return m_SoundAnalysisSettings; }
        }

        public static CallStatManager CallStatManager
        {
            get { return m_CallStatManager; }
            set { m_CallStatManager = value; }
        }

        public static WebStorage WebStorage
        {
            get { return m_WebStorage; }
        }

        public static DBStorage DBStorage
        {
            get { return m_DBStorage; }
        }

        public static ActivationStorage ActivationStorage
        {
            get { return m_ActivationStorage; }
        }
        
    }

    /// <summary>
    /// Settings for audio analysis and reference-sample comparison. The values are plain fields
    /// with no range checks, so the setters accept zero or negative numbers unchanged.
    /// </summary>
    public class SoundStorage
    {
        private EtalonManager m_EtalonManager;
        private bool m_Disabled = false;
        private int m_FrameLength = 20;
        private int m_BandsCount = 20;
        private int m_MinimumAllowedDuration = 2000;
        private int m_ResponseTime = 5000;
        private double m_ComparingCriterion = 50;
        private string m_TempDirectory = "";
        private string m_EtalonDirectory = "";
        private string m_TempFileExtension = ".antirobotanalysis";
        private bool m_SaveTempFiles = false;

        public EtalonManager EtalonManager
        {
            get { return m_EtalonManager; }
            set { m_EtalonManager = value; }
        }

        public bool AnalysisDisabled
        {
            get { return m_Disabled; }
            set { m_Disabled = value; }
        }

        public int FrameLength
        {
            get { return m_FrameLength; }
            set { m_FrameLength = value; }
        }

        public int BandsCount
        {
            get { return m_BandsCount; }
            set { m_BandsCount = value; }
        }

        public int MinimumAllowedDuration
        {
            get { return m_MinimumAllowedDuration; }
            set { m_MinimumAllowedDuration = value; }
        }

        public int ResponseTime
        {
            get { return m_ResponseTime; }
            set { m_ResponseTime = value; }
        }

        public double ComparingCriterion
        {
            get { return m_ComparingCriterion; }
            set { m_ComparingCriterion = value; }
        }

        public string EtalonDirectory
        {
            get { return m_EtalonDirectory; }
            set { m_EtalonDirectory = value; }
        }

        public string TempDirectory
        {
            get { return m_TempDirectory; }
            set { m_TempDirectory = value; }
        }

        public string TempFileExtension
        {
            get { return m_TempFileExtension; }
            set { m_TempFileExtension = value; }    
        }

        public bool SaveTempFiles
        {
            get { return m_SaveTempFiles; }
            set { m_SaveTempFiles = value; }
        }
    }

    /// <summary>
    /// SIP settings. The transaction and transport managers start as null until they are assigned.
    /// </summary>
    public class SipStorage
    {
        private ITransactionManager m_TransactionManager;
        private ITransportManager m_TransportManager;
        private int m_CallSessionLifeTime = 7200;
        private int m_KeepAliveInterval = 30;

        private int m_MinUdpPort = 2000;
        private int m_MaxUdpPort = 12000;        

        public SipStorage()
        {
            // The list instance is fixed because the setter is private, but callers may change its
            // contents.
            LocalPorts = new List<int>();
            // Zero is the default for both response codes.
            BusyResponseCode = 0;
            UnavailableResponseCode = 0;
        }

        public ITransactionManager TransactionManager
        {
            get { return m_TransactionManager; }
            set { m_TransactionManager = value; }
        }

        public ITransportManager TransportManager
        {
            get { return m_TransportManager; }
            set { m_TransportManager = value; }
        }

        public List<int> LocalPorts { get; private set; }

        public int CallSessionLifeTime
        {
            get { return m_CallSessionLifeTime; }
            set { m_CallSessionLifeTime = value; }
        }

        public int KeepAliveInterval
        {
            get { return m_KeepAliveInterval; }
            set { m_KeepAliveInterval = value; }
        }

        public int BusyResponseCode { get; set; }
        public int UnavailableResponseCode { get; set; }

        public int MinUdpPort
        {
            get { return m_MinUdpPort; }
            set { m_MinUdpPort = value; }
        }

        public int MaxUdpPort
        {
            get { return m_MaxUdpPort; }
            set { m_MaxUdpPort = value; }
        }
    }

    /// <summary>
    /// Logging is off in every category by default, and the log directory starts empty.
    /// </summary>
    public class LogSettings
    {
        private string m_LogDirectory = "";
        private int m_MaxStoringDays = 4;
        private bool m_CommonEnabled = false;
        private bool m_MediaEnabled = false;
        private bool m_WebEnabled = false;

        public string LogDirectory
        {
            get { return m_LogDirectory; }
            set { m_LogDirectory = value; }
        }

        public int MaxStoringDays
        {
            get { return m_MaxStoringDays; }
            set { m_MaxStoringDays = value; }
        }

        public bool CommonEnabled
        {
            get { return m_CommonEnabled; }
            set { m_CommonEnabled = value; }
        }

        public bool MediaEnabled
        {
            get { return m_MediaEnabled; }
            set { m_MediaEnabled = value; }
        }

        public bool WebEnabled
        {
            get { return m_WebEnabled; }
            set { m_WebEnabled = value; }
        }
    }

    /// <summary>
    /// Web console settings and the list of open console sessions.
    /// </summary>
    public class WebStorage
    {
        /// <summary>
        /// This lock object is exposed so that callers can serialize access to WebSessions. The
        /// list itself is a plain List, so no locking happens inside it.
        /// </summary>
        private object m_SyncRoot = new object();
        private List<Web.WebSession> m_WebSessions = new List<Web.WebSession>();
        private int m_SessionExpire = 3600;
        private int m_ListenerPort = 8888;

        public object SyncRoot
        {
            get { return m_SyncRoot; }
        }

        public List<Web.WebSession> WebSessions
        {
            get { return m_WebSessions; }
        }

        public int SessionExpire
        {
            get { return m_SessionExpire; }
            set { m_SessionExpire = value; }
        }

        public int ListenerPort
        {
            get { return m_ListenerPort; }
            set { m_ListenerPort = value; }
        }

        /// <summary>
        /// Reads through GlobalStorage.DBStorage.DBProvider. That provider must be assigned first,
        /// or this call throws NullReferenceException.
        /// </summary>
        public string GetPasswordMD5()
        {
            return GlobalStorage.DBStorage.DBProvider.GetPasswordMd5();
        }

        /// <summary>
        /// Has the same precondition as GetPasswordMD5: DBProvider must already be set.
        /// </summary>
        public bool SetPasswordMD5(string pass)
        {
            return GlobalStorage.DBStorage.DBProvider.SetPasswordMd5(pass);
        }
    }

    /// <summary>
    /// Database location settings. DBProvider is null until it is assigned.
    /// </summary>
    public class DBStorage
    {
        private string m_FilePath = "";
        private string m_DefaultFilename = "antirobot.sqlite.db";
        private DBProvider m_DBProvider;

        public string DefaultFilename
        {
            get { return m_DefaultFilename; }
            set { m_DefaultFilename = value; }
        }

        public string FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }

        public DBProvider DBProvider
        {
            get { return m_DBProvider; }
            set { m_DBProvider = value; }
        }
    }

    public class ActivationStorage
    {
        private ActivationManager m_ActivationManager;

        public ActivationManager ActivationManager
        {
            get { return m_ActivationManager; }
            set { m_ActivationManager = value; }
        }
    }
}
