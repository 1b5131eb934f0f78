/*
 * Runs one video source, either a local webcam through DxWebCamHAL or an IP camera through
 * ILanvariaIpCamera, and passes its frames on to FrameReady subscribers. Start, Restart and Stop
 * check the busy flags under lockObj, write the requested settings and a command into a shared
 * parameter block, and wake a background worker thread. That thread stops or starts the device and
 * then raises StartError, Started or Stopped asynchronously. Camera frames go into a small jitter
 * queue, and a second background thread releases them at a measured pace. Each released frame is
 * cropped and scaled to the size for the current quality, and every handler receives its own
 * bitmap.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;

namespace lanvaria.HAL.Video
{
	/// <summary>
	/// Every member is static, so a process has one camera pipeline, one worker thread, one jitter
	/// thread and one set of event subscribers.
	/// </summary>
	public class CameraShell
	{		
        #region Private definition

        private const double coef1 = 16.0 / 9.0;
        private const double coef2 = 9.0 / 4.0;
        private const double max = 3072 * 1024;
        #endregion

        #region Public properties

        /// <summary>
        /// Mailbox that carries a command and its settings from the public calls to the worker
        /// thread. Both sides lock on the instance itself. A later write replaces a command the
        /// worker has not yet read.
        /// </summary>
        private class CCriticalSection
        {
            public string Command;
            public EVideoQuality Quality;
            public bool IsIpCam;
            public DxWebCamHAL.DeviceDescription Device;
            public int IpCamModel;
            public string IpCamUrl;
            public bool IpCamBaseAuth;
            public string IpCamAuthUserName;
            public string IpCamAuthPassword;

            /// <summary>
            /// Only Command is reset, so a null Command means nothing is pending. The settings
            /// fields keep their last values until the next start or restart writes them again.
            /// </summary>
            public void Clear()
            {
                this.Command = null;
            }
        }

        /// <summary>
        /// Settings for the requested source. Start and Restart write them under lockObj,
        /// ThreadStartVideo and ThreadRestartVideo copy them into m_Params, and SettingsChanged
        /// compares them with the client configuration.
        /// </summary>
        private static DxWebCamHAL.DeviceDescription m_Device = null;
        private static string m_IpCamUrl = null;
        private static string m_IpCamAuthUserName = null;
        private static string m_IpCamAuthPassword = null;
        private static bool m_IsIpCam = false;
        private static int m_IpCamModel = 0;

        /// <summary>
        /// Stays Medium until the first Start or Restart replaces it.
        /// </summary>
        private static EVideoQuality m_Quality = EVideoQuality.Medium;
        public static EVideoQuality Quality
        {
            get{ return m_Quality; }
        }

        /// <summary>
        /// Target frame size for the current quality, set together with m_Quality. ResizeBitmap
        /// crops to this aspect ratio and scales down to it.
        /// </summary>
        private static Size m_Size = Size.Empty;

        private static bool m_IpCamBaseAuth = false;

        /// <summary>
        /// Reports 30 for an IP camera or when no webcam format is active. Otherwise it reports the
        /// active format's rate rounded to an int, and in every case the result is capped by the
        /// configured frame limit.
        /// </summary>
        public static int Framerate
        {
            get
            {
                int fps;

                if (m_IsIpCam)
                    fps = 30;
                else
                {
                    if (DxWebCamHAL.CurrentFormat == null)
                        fps = 30;
                    else
                        fps = (int)Math.Round(DxWebCamHAL.CurrentFormat.FPS);

                    
                }

                // Example: a 29.97 fps format rounds to 30, and with the default limit of 100 the
                // result stays 30. With CameraFrameFrequencyLimit set to 15, the result is 15.
                fps = Math.Min(fps, m_CameraFrameCountSec);

                return fps;
            }
        }

        #endregion

        #region Public data

        /// <summary>
        /// Settings that the caller passes to Start(CStartInfo). Each field is assigned into the
        /// static settings during that call, so editing the object afterwards does not change the
        /// running camera.
        /// </summary>
        public class CStartInfo
        {
            public EVideoQuality Quality;
            public bool IsIpCam;
            public DxWebCamHAL.DeviceDescription Device;
            public int IpCamModel;
            public string IpCamUrl;
            public bool IpCamBaseAuth;
            public string IpCamAuthUserName;
            public string IpCamAuthPassword;
        }

        /// <summary>
        /// The levels run from lowest to highest. GetSizeByQuality, GetBitrateByQuality and the IP
        /// camera resolution choice all branch on them.
        /// </summary>
        public enum EVideoQuality
        {
            VeryLow = 0,
            Low = 1,
            Medium = 2,
            High = 3,
            VeryHigh = 4,
        }
        #endregion		

        #region Private data

        /// <summary>
        /// Serialises Start, Restart and Stop, so the busy-flag check and the write of new settings
        /// happen as one step.
        /// </summary>
        private static object lockObj = new Object();

        /// <summary>
        /// m_Starting and m_Stopping are set under lockObj by the public calls and cleared by the
        /// worker thread once the command has run. While either is true, further requests are
        /// refused and incoming frames are dropped.
        /// </summary>
        private static bool m_Starting = false;
        private static bool m_Stopping = false;
        private static bool m_IsStarted = false;

        public static bool IsStarted
        {
            get{ return m_IsStarted; }
        }

        /// <summary>
        /// Read and written only on the worker thread. It ensures the DxWebCamHAL.FrameReady
        /// subscription is added once, however many commands run.
        /// </summary>
        private static bool subscribed = false;

        /// <summary>
        /// The worker thread is created on the first command and then kept. mre is the signal the
        /// Thread*Video methods set to wake it.
        /// </summary>
        private static Thread m_Thread = null;
        private static ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Shared command block; see CCriticalSection.
        /// </summary>
        private static CCriticalSection m_Params = new CCriticalSection();

        #endregion

        #region Public events

        /// <summary>
        /// Backing delegate for FrameReady. JitterTimerThread and SendFrame read it without a lock,
        /// so a null value means there are no subscribers.
        /// </summary>
        static FrameReadyHandler gw = null;
        /// <summary>
        /// Prerirts - arg1: <see cref="Bitmap"/>
        /// </summary>
        public static event FrameReadyHandler FrameReady
        {
            add 
            {
                FrameReadyHandler w, wNew;
                // Lock-free update: combine with the current list, then publish only if no other
                // thread changed gw in the meantime; otherwise retry with the newer list. Add and
                // remove therefore never lose a concurrent subscription.
                do 
                {
                    w = gw;
                    wNew = (FrameReadyHandler)System.Delegate.Combine(w, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gw, wNew, w) != w);
            }
            remove 
            {
                FrameReadyHandler w, wNew;
                do 
                {
                    w = gw;
                    wNew = (FrameReadyHandler)System.Delegate.Remove(w, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gw, wNew, w) != w);
            }
        }

        /// <summary>
        /// Backing delegate for StartError, maintained with the same compare-and-retry pattern as
        /// FrameReady.
        /// </summary>
        static System.EventHandler gx = null;
        public static event System.EventHandler StartError
        {
            add 
            {
                System.EventHandler x, xNew;
                do 
                {
                    x = gx;
                    xNew = (System.EventHandler)System.Delegate.Combine(x, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gx, xNew, x) != x);
            }
            remove 
            {
                System.EventHandler x, xNew;
                do 
                {
                    x = gx;
                    xNew = (System.EventHandler)System.Delegate.Remove(x, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gx, xNew, x) != x);
            }
        }

        /// <summary>
        /// Backing delegate for Started, maintained the same way.
        /// </summary>
        static System.EventHandler gy = null;
        public static event System.EventHandler Started
        {
            add 
            {
                System.EventHandler x, xNew;
                do 
                {
                    x = gy;
                    xNew = (System.EventHandler)System.Delegate.Combine(x, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gy, xNew, x) != x);
            }
            remove 
            {
                System.EventHandler x, xNew;
                do 
                {
                    x = gy;
                    xNew = (System.EventHandler)System.Delegate.Remove(x, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gy, xNew, x) != x);
            }
        }

        /// <summary>
        /// Backing delegate for Stopped, maintained the same way.
        /// </summary>
        static System.EventHandler gz = null;
        public static event System.EventHandler Stopped
        {
            add 
            {
                System.EventHandler x, xNew;
                do 
                {
                    x = gz;
                    xNew = (System.EventHandler)System.Delegate.Combine(x, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gz, xNew, x) != x);
            }
            remove 
            {
                System.EventHandler x, xNew;
                do 
                {
                    x = gz;
                    xNew = (System.EventHandler)System.Delegate.Remove(x, value);
                } while (System.Threading.Interlocked.CompareExchange(ref gz, xNew, x) != x);
            }
        }

        /// <summary>
        /// Starts the jitter pipeline before telling subscribers, so frames that arrive after
        /// Started can be queued at once. It runs on the worker thread after every start or restart
        /// attempt, including a failed one.
        /// </summary>
        private static void OnStarted()
        {
            StartJitter();

            // FYI: New Handlers from outer world
            if (gy != null)
            {
                Delegate[] delegates = gy.GetInvocationList();
                // Handlers are taken from the invocation list in reverse order and queued with
                // BeginInvoke, so the worker thread does not wait for any of them and a slow
                // handler cannot delay the next command.
                for (int i = delegates.Length - 1; i >= 0; i--)
                {
                    EventHandler	ev = delegates[i] as EventHandler;
                    ev.BeginInvoke(null, new EventArgs(), null, null);
                }
            }
        }

        /// <summary>
        /// Halts the jitter pacing first, then notifies Stopped handlers asynchronously in the same
        /// reverse order.
        /// </summary>
        private static void OnStopped()
        {
            StopJitter();

            // FYI: New Handlers from outer world
            if (gz != null)
            {
                Delegate[] delegates = gz.GetInvocationList();
                for (int i = delegates.Length - 1; i >= 0; i--)
                {
                    EventHandler ev = delegates[i] as EventHandler;
                    ev.BeginInvoke(null, new EventArgs(), null, null);
                }
            }
        }

        /// <summary>
        /// Raised by the public calls when a request is refused, and by the worker when a start
        /// fails. Handlers run asynchronously, so they may run after the caller has returned.
        /// </summary>
        private static void OnStartError()
        {
            // FYI: New Handlers from outer world
            if (gx != null)
            {
                Delegate[] delegates = gx.GetInvocationList();
                for (int i = delegates.Length - 1; i >= 0; i--)
                {
                    EventHandler	ev = delegates[i] as EventHandler;
                    ev.BeginInvoke(null, new EventArgs(), null, null);
                }
            }
        }
        #endregion
		
        #region Linking with IpCamera (ILanvariaIpCamera)

        /// <summary>
        /// Describe the source that was actually started most recently, unlike the requested
        /// m_IsIpCam settings. The worker uses them to decide whether to stop the webcam or the IP
        /// camera. startinfo_IpCam holds the live IP camera object, so its frame subscription can
        /// be removed.
        /// </summary>
        private static bool startinfo_IsIpCam = false;
        private static int startinfo_IpCamModel = 0;

        private static ILanvariaIpCamera startinfo_IpCam = null;

        #endregion

        #region Actions interface

        /// <summary>
        /// Creates the worker thread lazily on the first command. As a background thread it does
        /// not keep the process alive, and it is never replaced.
        /// </summary>
        static void ThreadInit()
        {
            if (m_Thread == null)
            {
                m_Thread = new Thread(new ThreadStart(ThreadFunc));
                m_Thread.IsBackground = true;
                m_Thread.Start();
            }
        }

        /// <summary>
        /// Writes the restart command with a full copy of the current settings. The lock makes the
        /// worker see either the old block or the complete new one.
        /// </summary>
        static void ThreadRestartVideo()
        {
            lock (m_Params)
            {
                m_Params.Command = "restart";
                m_Params.Quality = m_Quality;
                m_Params.IsIpCam = m_IsIpCam;
                m_Params.Device = m_Device;
                m_Params.IpCamModel = m_IpCamModel;
                m_Params.IpCamUrl = m_IpCamUrl;
                m_Params.IpCamBaseAuth = m_IpCamBaseAuth;
                m_Params.IpCamAuthUserName = m_IpCamAuthUserName;
                m_Params.IpCamAuthPassword = m_IpCamAuthPassword;
            }

            // The block is filled before mre is set, so the woken worker always finds the new
            // command.
            ThreadInit();
            mre.Set();
        }

        /// <summary>
        /// Same as ThreadRestartVideo but with the start command, which skips the stop phase.
        /// </summary>
        static void ThreadStartVideo()
        {
            lock (m_Params)
            {
                m_Params.Command = "start";
                m_Params.Quality = m_Quality;
                m_Params.IsIpCam = m_IsIpCam;
                m_Params.Device = m_Device;
                m_Params.IpCamModel = m_IpCamModel;
                m_Params.IpCamUrl = m_IpCamUrl;
                m_Params.IpCamBaseAuth = m_IpCamBaseAuth;
                m_Params.IpCamAuthUserName = m_IpCamAuthUserName;
                m_Params.IpCamAuthPassword = m_IpCamAuthPassword;
            }

            ThreadInit();
            mre.Set();
        }

        /// <summary>
        /// Writes only the command. The settings fields keep their previous values, and the stop
        /// branch does not read them.
        /// </summary>
        static void ThreadStopVideo()
        {
            lock (m_Params)
            {
                m_Params.Command = "stop";
            }
			
            ThreadInit();
            mre.Set();
        }

        #region ThreadFunc + CheckSettings

        /// <summary>
        /// Worker loop that runs one command per wake-up. It copies and clears the mailbox, stops
        /// the previous source and/or starts the new one, updates m_IsStarted and the busy flags,
        /// and raises events. It then sleeps until the next Set.
        /// </summary>
        static void ThreadFunc()
        {
            while (true)
            {
                // FYI: Getting parameters
                string command;
                EVideoQuality quality;
                bool isipcam;
                DxWebCamHAL.DeviceDescription device;
                int ipcamModel;
                string ipcamUrl;
                bool ipcamBaseAuth;
                string ipcamAuthUserName;
                string ipcamAuthPassword;

                // A snapshot is taken under the lock so the slow device calls below run without
                // holding m_Params. Public callers can therefore queue the next command meanwhile.
                lock (m_Params)
                {
                    command = m_Params.Command;
                    quality = m_Params.Quality;
                    isipcam = m_Params.IsIpCam;
                    device = m_Params.Device;
                    ipcamModel = m_Params.IpCamModel;
                    ipcamUrl = m_Params.IpCamUrl;
                    ipcamBaseAuth = m_Params.IpCamBaseAuth;
                    ipcamAuthUserName = m_Params.IpCamAuthUserName;
                    ipcamAuthPassword = m_Params.IpCamAuthPassword;

                    // Marks the command as consumed. The check before Reset at the bottom relies
                    // on this to tell whether a new command arrived during execution.
                    m_Params.Clear();
                }

                // Webcam frames reach CameraFrameReady through this one subscription. IP camera
                // frames are subscribed per camera object in the branches below.
                if (!subscribed)
                {
                    subscribed = true;
                    DxWebCamHAL.FrameReady += new FrameReadyHandler(FrameReadyDelegate);
                }

                // FYI: Executing

                bool bOk = true;

                // A null command, for example after a spurious wake, matches no case, so the loop
                // only refreshes the startinfo fields and waits again.
                switch (command)
                {
                    case "restart":
                        {
                            // FYI: Stoping
                            if (!startinfo_IsIpCam)
                            {
                                DxWebCamHAL.Stop();

                                DxWebCamHAL.DisposeDevice();
                            }
                            else
                            {
                                if (startinfo_IpCam != null)
                                {
                                    startinfo_IpCam.FrameReady -= new FrameReadyHandler(FrameReadyDelegate);
                                    startinfo_IpCam.StopCapture();
                                }
                            }

                            // FYI: Starting
                            if (isipcam)
                            {
                                // Unknown model numbers fall through to the Axis implementation.
                                // Only the Axis camera gets a resolution chosen from quality:
                                // 320x240 for VeryLow and Low, 640x480 otherwise. The DLINK object
                                // keeps its own defaults.
                                switch (ipcamModel)
                                {
                                    case (int)global::galriTra.Controls.EIpCamModel.AxisCamera:
                                    default:
                                        {
                                            lanvariaAXISVideo ax = new lanvariaAXISVideo();
                                            switch (quality)
                                            {
                                                case EVideoQuality.VeryLow:
                                                case EVideoQuality.Low:
                                                    ax.Resolution = new Size(320, 240);
                                                    ax.Compression = 0;
                                                    break;
                                                default:
                                                    ax.Resolution = new Size(640, 480);
                                                    ax.Compression = 0;
                                                    break;
                                            }
                                            startinfo_IpCam = ax;
                                        }
                                        break;
                                    case (int)global::galriTra.Controls.EIpCamModel.DLINK:
                                        {
                                            startinfo_IpCam = new lanvariaDLINKVideo();
                                        }
                                        break;
                                }
                                // Connection settings come from the snapshot taken at the top of
                                // the loop, not from the live static fields.
                                startinfo_IpCam.Url = ipcamUrl;
                                startinfo_IpCam.BaseAuth = ipcamBaseAuth;
                                startinfo_IpCam.AuthUserName = ipcamAuthUserName;
                                startinfo_IpCam.AuthPassword = ipcamAuthPassword;

                                startinfo_IpCam.FrameReady += new FrameReadyHandler(FrameReadyDelegate);
                                // The frame handler is attached before capture begins so no early
                                // frame is missed. If StartCapture fails, the handler is removed
                                // again.
                                bOk = startinfo_IpCam.StartCapture();
                                if (!bOk)
                                    startinfo_IpCam.FrameReady -= new FrameReadyHandler(FrameReadyDelegate);
                            }
                            else
                            {
                                if (bOk)
                                {
                                    DxWebCamHAL.DeviceDescription dev = m_Device;
                                    // A failed InitDevice leaves bOk false, which skips format
                                    // selection and Start.
                                    bOk = DxWebCamHAL.InitDevice(dev);
                                }

                                if (bOk)
                                {
                                    Size size = GetSizeByQuality(quality);

                                    // Asks for the format closest to the quality size, with the
                                    // rate capped at 30 or the configured limit, whichever is
                                    // lower. Example: Medium with the default limit requests
                                    // 480x360 at 30.
                                    uint deviceIndex = (uint)DxWebCamHAL.GetBestFormatIndex(DxWebCamHAL.VideoFormats,
                                        size, Math.Min(m_CameraFrameCountSec, 30));

                                    bOk = DxWebCamHAL.Start(deviceIndex);
                                }
                            }

                            // On failure StartError is raised and then Started as well, because
                            // OnStarted runs unconditionally. Handlers can tell the two outcomes
                            // apart through IsStarted. Clearing m_Starting before OnStarted lets
                            // new requests be accepted while the jitter pipeline starts.
                            m_IsStarted = bOk;
                            if (!m_IsStarted)
                                OnStartError();

                            m_Starting = false;
                            OnStarted();
                        }
                        break;
                    // Stops whichever source was last started, then clears m_IsStarted and
                    // m_Stopping before Stopped handlers are queued.
                    case "stop":
                        {
                            // FYI: Stoping
                            if (!startinfo_IsIpCam)
                            {
                                DxWebCamHAL.Stop();

                                DxWebCamHAL.DisposeDevice();
                            }
                            else
                            {
                                if (startinfo_IpCam != null)
                                {
                                    startinfo_IpCam.FrameReady -= new FrameReadyHandler(FrameReadyDelegate);
                                    startinfo_IpCam.StopCapture();
                                }
                            }

                            m_IsStarted = false;
                            m_Stopping = false;
                            OnStopped();
                        }
                        break;
                    // Same start sequence as restart without the preceding stop. Start only
                    // reaches here when nothing is running.
                    case "start":
                        {
                            // FYI: Starting
                            if (isipcam)
                            {
                                switch (ipcamModel)
                                {
                                    case (int)global::galriTra.Controls.EIpCamModel.AxisCamera:
                                    default:
                                        {
                                            lanvariaAXISVideo ax = new lanvariaAXISVideo();
                                            switch (quality)
                                            {
                                                case EVideoQuality.VeryLow:
                                                case EVideoQuality.Low:
                                                    ax.Resolution = new Size(320, 240);
                                                    ax.Compression = 0;
                                                    break;
                                                default:
                                                    ax.Resolution = new Size(640, 480);
                                                    ax.Compression = 0;
                                                    break;
                                            }
                                            startinfo_IpCam = ax;
                                        }
                                        break;
                                    case (int)global::galriTra.Controls.EIpCamModel.DLINK:
                                        {
                                            startinfo_IpCam = new lanvariaDLINKVideo();
                                        }
                                        break;
                                }
                                startinfo_IpCam.Url = ipcamUrl;
                                startinfo_IpCam.BaseAuth = ipcamBaseAuth;
                                startinfo_IpCam.AuthUserName = ipcamAuthUserName;
                                startinfo_IpCam.AuthPassword = ipcamAuthPassword;

                                startinfo_IpCam.FrameReady += new FrameReadyHandler(FrameReadyDelegate);
                                bOk = startinfo_IpCam.StartCapture();
                                if (!bOk)
                                    startinfo_IpCam.FrameReady -= new FrameReadyHandler(FrameReadyDelegate);
                            }
                            else
                            {
                                if (bOk)
                                {
                                    DxWebCamHAL.DeviceDescription dev = m_Device;
                                    bOk = DxWebCamHAL.InitDevice(dev);
                                }

                                if (bOk)
                                {
                                    Size size = GetSizeByQuality(quality);
                                    
                                    uint deviceIndex = (uint)DxWebCamHAL.GetBestFormatIndex(DxWebCamHAL.VideoFormats,
                                        size, Math.Min(m_CameraFrameCountSec, 30));

                                    bOk = DxWebCamHAL.Start(deviceIndex);
                                }
                            }

                            m_IsStarted = bOk;
                            if (!m_IsStarted)
                                OnStartError();

                            m_Starting = false;
                            OnStarted();    
                        }
                        break;
                }

                // Records the kind of source requested for this round, so the next stop or restart
                // tears down the right one.
                startinfo_IsIpCam = m_IsIpCam;
                startinfo_IpCamModel = m_IpCamModel;

                // Reset, skipped when a command is already pending, followed by WaitOne parks the
                // thread until a Thread*Video method calls Set.
                lock (m_Params)
                {
                    if (m_Params.Command == null)
                        mre.Reset();
                }
                mre.WaitOne();
            }
        }

        #endregion

        #region CheckSettings + Static Actions

        /// <summary>
        /// True when the client configuration differs from the settings last applied. IP camera
        /// fields are compared only in IP camera mode, and the webcam only in webcam mode, so
        /// changing the settings of the inactive source does not count.
        /// </summary>
        public static bool SettingsChanged
        {
            get
            {
                if (m_Quality != galriTra.ClientStatic.HALVideoQuality)
                    return true;
                else if (m_IsIpCam != galriTra.ClientStatic.HALUseIpCamera)
                    return true;
                else if (m_IsIpCam)
                {
                    // String fields use C# value equality, so an equal URL held in a different
                    // string instance does not count as a change.
                    return m_IpCamModel != galriTra.ClientStatic.HALIpCamModel
                        || m_IpCamUrl != galriTra.ClientStatic.HALIpCamUrl
                        || m_IpCamBaseAuth != galriTra.ClientStatic.HALIpCamBaseAuth
                        || m_IpCamAuthUserName != galriTra.ClientStatic.HALIpCamLogin
                        || m_IpCamAuthPassword != galriTra.ClientStatic.HALIpCamPass;
                }
                else
                    return m_Device != DxWebCamHAL.GetDeviceByName(galriTra.ClientStatic.HALWebCamName);
            }
        }
        
        /// <summary>
        /// Перезапускает видео с текущими настройками
        /// Если возникает ошибка, например видео уже перезапускается, 
        /// вызывается событие StartError (<see cref="CameraShell.StartError"/>)
        /// </summary>
        public static void Restart()
        {
            // FYI: Under lock!
            lock (lockObj)
            {
                // Unlike Start, Restart is allowed when nothing is running; the worker then runs
                // the stop path on an idle source and starts anew. Only an unfinished start or
                // stop is refused.
                if (m_Starting || m_Stopping)
                {
                    OnStartError();
                    return;
                }

                // Set before queuing, so a second call arriving before the worker finishes is
                // refused with StartError.
                m_Starting = true;

                // FYI: Устанавливаем новые параметры
                m_Quality = galriTra.ClientStatic.HALVideoQuality;
                // m_Size is updated immediately, so ResizeBitmap uses the new size even for frames
                // still queued from the old source.
                m_Size = GetSizeByQuality(m_Quality);
                m_IsIpCam = galriTra.ClientStatic.HALUseIpCamera;
                m_Device = DxWebCamHAL.GetDeviceByName(galriTra.ClientStatic.HALWebCamName);
                m_IpCamModel = galriTra.ClientStatic.HALIpCamModel;
                m_IpCamUrl = galriTra.ClientStatic.HALIpCamUrl;
                m_IpCamBaseAuth = galriTra.ClientStatic.HALIpCamBaseAuth;
                m_IpCamAuthUserName = galriTra.ClientStatic.HALIpCamLogin;
                m_IpCamAuthPassword = galriTra.ClientStatic.HALIpCamPass;

                // Called while holding lockObj, so flag check, settings and command form one step
                // relative to other public calls.
                ThreadRestartVideo();
            }
        }

        /// <summary>
        /// Starts with caller-supplied settings instead of the client configuration. It is refused
        /// with StartError while busy or already running. The result is reported later through
        /// Started or StartError, not by this method.
        /// </summary>
        public static void Start(CStartInfo startinfo)
        {
            // FYI: Under lock!
            lock (lockObj)
            {
                // A running camera must be stopped or restarted, not started a second time.
                if (m_Starting || m_Stopping || m_IsStarted)
                {
                    OnStartError();
                    return;
                }

                m_Starting = true;

                // FYI: Устанавливаем новые параметры
                m_Quality = startinfo.Quality;
                m_Size = GetSizeByQuality(m_Quality);
                m_IsIpCam = startinfo.IsIpCam;
                m_Device = startinfo.Device;
                m_IpCamModel = startinfo.IpCamModel;
                m_IpCamUrl = startinfo.IpCamUrl;
                m_IpCamBaseAuth = startinfo.IpCamBaseAuth;
                m_IpCamAuthUserName = startinfo.IpCamAuthUserName;
                m_IpCamAuthPassword = startinfo.IpCamAuthPassword;

                ThreadStartVideo();
            }
        }

        /// <summary>
        /// Starts with the settings read from the client configuration, with the same refusal rules
        /// as Start(CStartInfo).
        /// </summary>
        public static void Start()
        {
            // FYI: Under lock!
            lock (lockObj)
            {
                if (m_Starting || m_Stopping || m_IsStarted)
                {
                    OnStartError();
                    return;
                }

                m_Starting = true;

                // FYI: Устанавливаем новые параметры
                m_Quality = galriTra.ClientStatic.HALVideoQuality;
                m_Size = GetSizeByQuality(m_Quality);
                m_IsIpCam = galriTra.ClientStatic.HALUseIpCamera;
                m_Device = DxWebCamHAL.GetDeviceByName(galriTra.ClientStatic.HALWebCamName);
                m_IpCamModel = galriTra.ClientStatic.HALIpCamModel;
                m_IpCamUrl = galriTra.ClientStatic.HALIpCamUrl;
                m_IpCamBaseAuth = galriTra.ClientStatic.HALIpCamBaseAuth;
                m_IpCamAuthUserName = galriTra.ClientStatic.HALIpCamLogin;
                m_IpCamAuthPassword = galriTra.ClientStatic.HALIpCamPass;

                ThreadStartVideo();
            }
        }

        /// <summary>
        /// Returns silently, with no event, when a start or stop is in progress or nothing is
        /// running. Otherwise completion is reported through Stopped.
        /// </summary>
        public static void Stop()
        {
            // FYI: Under lock!
            lock (lockObj)
            {
                if (m_Starting || m_Stopping || !m_IsStarted)
                    return;

                m_Stopping = true;

                ThreadStopVideo();
            }
        }

        /// <summary>
        /// Maps each level to a 4:3 frame size; Medium and any unlisted value give 480x360.
        /// </summary>
        public static Size GetSizeByQuality(EVideoQuality quality)
        {
            switch (quality)
            {
                case EVideoQuality.VeryLow:
                    return new Size(240, 180);
                case EVideoQuality.Low:
                    return new Size(320, 240);
                case EVideoQuality.High:
                    return new Size(640, 480);
                case EVideoQuality.VeryHigh:
                    return new Size(960, 720);
                default:
                    return new Size(480, 360);
            }
        }

        /// <summary>
        /// Inverse of GetSizeByQuality that looks at the width only. Example: 640x360 gives High,
        /// while 800x600 or any other unlisted width gives Medium.
        /// </summary>
        public static EVideoQuality GetQualityBySize(Size size)
        {
            switch (size.Width)
            {
                case 240:
                    return EVideoQuality.VeryLow;
                case 320:
                    return EVideoQuality.Low;
                case 640:
                    return EVideoQuality.High;
                case 960:
                    return EVideoQuality.VeryHigh;
                case 480:
                default:
                    return EVideoQuality.Medium;
            }
        }

        /// <summary>
        /// Each level up doubles the value of the level below. Medium and any unlisted value share
        /// the middle value.
        /// </summary>
        public static int GetBitrateByQuality(EVideoQuality quality)
        {
            switch (quality)
            {
                case EVideoQuality.VeryLow:
                    return 196608;
                case EVideoQuality.Low:
                    return 393216;
                case EVideoQuality.High:
                    return 1572864;
                case EVideoQuality.VeryHigh:
                    return 3145728;
                default:
                    return 786432;
            }
        }
        #endregion

        #endregion

        #region Stuff of Frames

        #region FrameReadyDelegate + MessageCycle

        /// <summary>
        /// One cached delegate for CameraFrameReady, used for every subscribe and unsubscribe on
        /// camera sources so that adds and removes match.
        /// </summary>
        private static FrameReadyHandler m_FrameReadyDelegate = null;
        private static FrameReadyHandler FrameReadyDelegate
        {
            get
            {
                if (m_FrameReadyDelegate == null)
                    m_FrameReadyDelegate = new FrameReadyHandler(CameraFrameReady);

                return m_FrameReadyDelegate;
            }
        }

        /// <summary>
        /// Entry point for frames from the webcam and IP cameras. Callers hand over ownership of
        /// the bitmap: it is disposed here when the camera is busy or stopped, when FrameReady has
        /// no subscribers, or when the jitter queue is not running. Otherwise it is queued.
        /// </summary>
        private static void CameraFrameReady(Bitmap bmp)
        {
            if (m_Starting || m_Stopping || !m_IsStarted)
            {
                TryDispose(bmp, "CameraFrameReady1");
                return;
            }

            if (gw == null)
            {
                TryDispose(bmp, "CameraFrameReady2");
                return;
            }

            // FYI: Post Message
            if (!m_JitterStarted)
            {
                TryDispose(bmp, "CameraFrameReady3");
                return;
            }

            EnJitter(bmp);
        }
        #endregion

        #region Jitter 

        /// <summary>
        /// Thin wrapper over a native image scaling object. It can only be built through Create,
        /// which guarantees a non-zero handle.
        /// </summary>
        private class ImageStretcher
        {
            [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, ExactSpelling=false)]
            private static extern IntPtr HAL_ImgStretcherCreate(int src_width, int src_height, int dst_width, int dst_height);

            [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, ExactSpelling = false)]
            private static extern IntPtr HAL_ImgStretcherDestroy(IntPtr obj);

            [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, ExactSpelling = false)]
            private static extern IntPtr HAL_ImgStretcherStretch(IntPtr obj, IntPtr src, IntPtr dst);

            /// <summary>
            /// Returns null when the native call returns a zero handle or throws, for example when
            /// the library cannot be loaded. Callers must check for null.
            /// </summary>
            public static ImageStretcher Create(int src_width, int src_height, int dst_width, int dst_height)
            {
                try
                {
                    IntPtr ptr = HAL_ImgStretcherCreate(src_width, src_height, dst_width, dst_height);
                    if (ptr != IntPtr.Zero)
                        return new ImageStretcher { m_handle = ptr };
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Accepts null. Errors from the native call are swallowed, and the handle field is
            /// left unchanged.
            /// </summary>
            public static void Destroy(ImageStretcher stretcher)
            {
                if (stretcher == null)
                    return;

                try
                {
                    HAL_ImgStretcherDestroy(stretcher.m_handle);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Errors from the native call are swallowed, so on failure the destination buffer is
            /// left as the native code leaves it.
            /// </summary>
            public void Stretch(IntPtr src, IntPtr dst)
            {
                try
                {
                    HAL_ImgStretcherStretch(m_handle, src, dst);
                }
                catch
                {
                }
            }

            private IntPtr m_handle = IntPtr.Zero;

            private ImageStretcher()
            {
            }
        }

        private static ImageStretcher m_Stretcher = null;

        /// <summary>
        /// Frame rate cap from CameraFrameFrequencyLimit, 100 by default. It limits Framerate, the
        /// webcam format request and the jitter pacing interval.
        /// </summary>
        private static int m_CameraFrameCountSec = 100;
        /// <summary>
        /// Maximum number of frames held in the queue, from CameraJitterDepth. With the default of
        /// 1, only the newest frame is kept and pacing uses a fixed 10 ms poll.
        /// </summary>
        private static int m_JitterDepth = 1; 
        private static ArrayList m_Jitter = new ArrayList();
        /// <summary>
        /// Arrival tick counts used to measure the average interval between camera frames.
        /// </summary>
        private static ArrayList m_JitterTimes = new ArrayList();
        /// <summary>
        /// Wakes JitterTimerThread when the pipeline starts. The volatile flag lets the paced loop
        /// see StopJitter without taking the lock.
        /// </summary>
        private static ManualResetEvent m_JitterMRE = new ManualResetEvent(false);
        private static Thread m_JitterThread = null;
        private static volatile bool m_JitterStarted = false;

        /// <summary>
        /// Keeps the configuration from being read more than once, even across repeated starts.
        /// </summary>
        private static bool m_Settingsloaded = false; // FYI: Однократно читаем настройку JitterDepth

        /// <summary>
        /// Disposes every queued bitmap and forgets the arrival history. Callers hold
        /// m_Jitter.SyncRoot.
        /// </summary>
        private static void ClearJitter()
        {
            for (int i = 0; i < m_Jitter.Count; i++)
            {
                Bitmap bmp = m_Jitter[i] as Bitmap;
                TryDispose(bmp, "ClearJitter");
            }
            m_Jitter.Clear();
            m_JitterTimes.Clear();
        }

        /// <summary>
        /// Adds a frame and, when the queue exceeds m_JitterDepth, disposes the oldest one.
        /// Example: with depth 3 and three frames queued, a fourth frame evicts the first.
        /// </summary>
        private static void EnJitter(Bitmap bmp)
        {
            lock (m_Jitter.SyncRoot)
            {
                m_Jitter.Add(bmp);
                if (m_Jitter.Count > m_JitterDepth)
                {
                    Bitmap tmp = m_Jitter[0] as Bitmap;
                    TryDispose(tmp, "EnJitter");
                    m_Jitter.RemoveAt(0);
                }

                // TickCount is stored as uint, so the unchecked subtraction in JitterTimerThread
                // stays correct across a wrap. Once there are more than 100 stamps, the oldest 50
                // are dropped, so the history holds between 51 and 100 entries.
                m_JitterTimes.Add(unchecked((uint)Environment.TickCount));
                if (m_JitterTimes.Count > 100)
                    m_JitterTimes.RemoveRange(0, 50);
            }
        }

        /// <summary>
        /// Takes the oldest frame, or null when the queue is empty. The caller then owns the
        /// returned bitmap.
        /// </summary>
        private static Bitmap DeJitter()
        {
            lock (m_Jitter.SyncRoot)
            {
                if (m_Jitter.Count > 0)
                {
                    Bitmap bmp = m_Jitter[0] as Bitmap;
                    m_Jitter.RemoveAt(0);
                    return bmp;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Reads the limits on the first call, clears frames left from an earlier session, and
        /// releases the pacing thread, creating it if needed.
        /// </summary>
        private static void StartJitter()
        {
            lock (m_Jitter.SyncRoot)
            {
                if (!m_Settingsloaded)
                {
                    m_Settingsloaded = true;

                    // FYI: "CameraFrameFrequencyLimit"
                    string s = lanvaria.Classes.AppConfiguration.AppSettings["CameraFrameFrequencyLimit"];
                    // The parsed value is truncated: "12.7" gives 12. An unparseable value leaves
                    // 100.
                    double d = 100;
                    if (double.TryParse(s, System.Globalization.NumberStyles.Any, null, out d))
                        m_CameraFrameCountSec = (int)d;
                    // A zero limit is replaced with 100, because the limit is used as a divisor in
                    // the pacing calculation.
                    if (m_CameraFrameCountSec == 0)
                        m_CameraFrameCountSec = 100;

                    // FYI: "CameraJitterDepth"
                    string ss = lanvaria.Classes.AppConfiguration.AppSettings["CameraJitterDepth"];
                    // A missing or non-integer depth keeps the current value.
                    if (ss != null)
                        try { m_JitterDepth = int.Parse(ss); }
                        catch { }
                }

                // The flag is set before the queue is cleared and the event is set, all under the
                // lock. JitterTimerThread's re-check inside the same lock therefore cannot miss
                // this start.
                m_JitterStarted = true;
                ClearJitter();

                m_JitterMRE.Set();

                if (m_JitterThread == null)
                {
                    m_JitterThread = new Thread(new ThreadStart(JitterTimerThread));
                    m_JitterThread.IsBackground = true;
                    m_JitterThread.Start();
                }
            }
        }

        /// <summary>
        /// Clears the flag only. The pacing thread notices on its next pass and parks, and queued
        /// frames stay until the next StartJitter clears them.
        /// </summary>
        private static void StopJitter()
        {
            lock (m_Jitter.SyncRoot)
            {
                m_JitterStarted = false;
            }
        }

        /// <summary>
        /// Center-crops the frame to the aspect ratio of m_Size, then scales it down when it is
        /// wider than m_Size. Smaller frames are never enlarged. When cropping or scaling happens
        /// the input is disposed and a new bitmap is returned; otherwise the input itself is
        /// returned.
        /// </summary>
        private static Bitmap ResizeBitmap(Bitmap bmp)
        {
            if (bmp == null)
                return null;

            // FYI: проверяем и переделываем размер
            {
                Bitmap bmpNew = bmp;

                // FYI: Новый код вырезки центра.

                Size sizeAspect = m_Size;

                // Cross-multiplication compares aspect ratios without division. Example: 1280x720
                // against 640x480 gives 614400 > 460800, so the source is too wide. newWidth is
                // 720*640/480 = 960, cut from x = (1280-960)/2 = 160.
                if (bmp.Width * sizeAspect.Height > bmp.Height * sizeAspect.Width)
                {
                    int newWidth = bmp.Height * sizeAspect.Width / sizeAspect.Height;
                    // Clone copies the centered rectangle into a new bitmap with the source's
                    // pixel format.
                    bmpNew = bmp.Clone(new Rectangle((bmp.Width - newWidth) / 2, 0, newWidth, bmp.Height), bmp.PixelFormat);

                    bmp.Dispose();
                        
                    bmp.Dispose();
                }
                else if (bmp.Width * sizeAspect.Height < bmp.Height * sizeAspect.Width)
                {
                    // Example: 480x480 against 640x480 is too tall. newHeight is 480*480/640 =
                    // 360, cut from y = (480-360)/2 = 60.
                    int newHeight = bmp.Width * sizeAspect.Height / sizeAspect.Width;
                    bmpNew = bmp.Clone(new Rectangle(0, (bmp.Height - newHeight) / 2, bmp.Width, newHeight), bmp.PixelFormat);
                            
                    bmp.Dispose();
                            
                    bmp.Dispose();
                }

                // After the crop the aspect ratio already matches, so checking the width alone
                // decides scaling. The 960x720 crop above becomes 640x480.
                if (bmpNew.Width > m_Size.Width)
                {
                    Bitmap tmp = bmpNew;
                    bmpNew = new Bitmap(bmpNew, m_Size.Width, m_Size.Height);
                    TryDispose(tmp, "ResizeBitmap1");
                }

                return bmpNew;
            }
        }

        /// <summary>
        /// Pacing loop: each pass takes one frame from the queue, delivers it or disposes it, then
        /// sleeps for an interval derived from how fast frames are arriving.
        /// </summary>
        private static void JitterTimerThread()
        {
            while (true)
            {
                // The flag is checked again under the lock before Reset, so a StartJitter that ran
                // between the two checks is not lost and the thread does not sleep through it.
                if (!m_JitterStarted)
                {
                    lock (m_Jitter.SyncRoot)
                    {
                        if (!m_JitterStarted)
                            m_JitterMRE.Reset();
                    }
                    m_JitterMRE.WaitOne();
                }

                Bitmap bmp = DeJitter();

                // FYI: Отправляем сообщение о новом кадре
                bool bEmptyFrame = false;

                if (bmp == null)
                {
                    bEmptyFrame = true;
                }
                else
                {
                    // Subscribers may have left after the frame was queued, so the frame is
                    // disposed instead of delivered.
                    if (gw == null)
                        TryDispose(bmp, "JitterTimerThread");
                    else
                        OnFrameReady(bmp);
                }

                // FYI: Вычисляем время ожидания.

                double ms;
                // With a depth of 1 there is nothing to smooth, so the thread polls every 10 ms
                // and forwards the newest frame.
                if (m_JitterDepth < 2)
                    ms = 10;
                else
                {
                    // FYI: Completely lock
                    lock (m_Jitter.SyncRoot)
                    {
                        // FYI: Определяем фактическое значение интервалов

                        int to = m_JitterTimes.Count - 1;
                        // The average gap is the span of the stored ticks divided by the number of
                        // gaps. Example: 11 stamps spanning 400 ms give 400 / 10 = 40 ms. Without
                        // two stamps, it falls back to 1000 / Framerate in integer division.
                        if (to > 0)
                        {
                            uint from = (uint)m_JitterTimes[0];
                            uint to1 = (uint)m_JitterTimes[to];
                            ms = (double)unchecked(to1 - from) / to;
                        }
                        else
                            ms = 1000 / Framerate;

                        // FYI: Реальный интервал теперь:
                        // - граничим снизу частотой из настроек
                        // - или умножаем на 0.75 если очередь накопилась
                        // - или умножаем  1.25 если только что была пустышка

                        double ms2 = 1000 / m_CameraFrameCountSec;
                        // Example with the default limit of 100: the floor is 10 ms, so a measured
                        // 40 ms is kept. With depth 4 and 3 frames queued, 3 > 2 shortens it to 30
                        // ms to drain the queue. After an empty pass it lengthens it to 50 ms. A
                        // measured 5 ms is raised to 10 ms.
                        if (ms2 > ms)
                            ms = ms2;
                        else if (m_Jitter.Count > m_JitterDepth / 2)
                            ms *= 0.75;
                        else if (bEmptyFrame)
                            ms *= 1.25;
                    }
                }

                // Truncates fractional milliseconds, so 33.3 becomes 33.
                Thread.Sleep((int)ms);
            }
        }

        /// <summary>
        /// Delivers one frame to every FrameReady handler and takes ownership of the input. The
        /// handler called last, at index 0, receives the resized bitmap itself; each other handler
        /// receives its own copy. Every handler therefore owns and must dispose what it gets.
        /// Exceptions from resizing or from any handler are swallowed and stop delivery to the
        /// handlers not yet called.
        /// </summary>
        private static void SendFrame(Bitmap bmp)
        {
            if (gw != null)
            {
                try
                {
                    // FYI: clips of bitmap
                    Bitmap bmp2 = ResizeBitmap(bmp);

                    // FYI: New Handlers from outer world
                    Delegate[] delegates = gw.GetInvocationList();
                    // Iterating over a snapshot of the invocation list keeps delivery consistent
                    // even if subscriptions change during the loop.
                    for (int i = delegates.Length - 1; i >= 0; i--)
                    {
                        FrameReadyHandler w = delegates[i] as FrameReadyHandler;

                        if (i == 0)
                            w(bmp2);
                        else 
                            w(global::galriTra.Controls.CGraphic.CloneBitmap(bmp2));
                    }
                }
                catch
                {
                }
            }
            else
                TryDispose(bmp, "SendFrame");
        }

        private static void OnFrameReady(Bitmap bmp)
        {
            SendFrame(bmp);
        }
        #endregion

        #region FrameReadyThreadFunc

        private static Thread m_FrameReadyThread = null;
        private static ManualResetEvent m_FrameReadyMRE = new ManualResetEvent(false);
        
        private static object m_FrameReadyLockObj = new object();
        private static ArrayList m_Messages = new ArrayList();

        /// <summary>
        /// Removes and returns the oldest bitmap from m_Messages, or null when the list is empty.
        /// </summary>
        private static Bitmap GetFrame()
        {
            lock (m_Messages.SyncRoot)
            {
                Bitmap bmp = null;

                if (m_Messages.Count > 0)
                {
                    bmp = m_Messages[0] as Bitmap;
                    m_Messages.RemoveAt(0);
                }

                return bmp;
            }
        }

        /// <summary>
        /// Waits for m_FrameReadyMRE, resets it, then drains m_Messages through SendFrame until
        /// GetFrame returns null. Frames added after the drain are picked up on the next signal.
        /// </summary>
        private static void FrameReadyThreadFunc()
        {
            // FYI: State machine - MessagesCount <=0 && Finish = false
            while (true)
            {
                // FYI: State machine - MessagesCount <=0 && Finish = false
                m_FrameReadyMRE.WaitOne();
                m_FrameReadyMRE.Reset();
                // FYI: State machine - MessagesCount > 0 && Finish = false
                while (true)
                {
                    Bitmap bmp = GetFrame();

                    // FYI: State machine - MessagesCount <=0 && Finish = false
                    if (bmp == null)
                        break;

                    SendFrame(bmp);

                    // FYI: State machine - MessagesCount > 0 && Finish = false
                }
            }
        }
        #endregion

        /// <summary>
        /// Disposes the bitmap and always returns true. Callers pass the name of their call site as
        /// the label.
        /// </summary>
        private static bool TryDispose( Bitmap bmp, string comment)
        {
            bmp.Dispose();

            return true;
        }
        #endregion
	}
}
