/*
 * Manages one process-wide camera session through static state: it starts and stops capture from
 * an IP camera, a web camera object held locally, or capture run by the HAL client service. Every
 * frame a device reports goes into a threaded queue and then to one handler. When the jitter depth
 * is above zero, that handler buffers frames and a self-rescheduling timer releases them at the
 * measured frame rate. Otherwise it drops frames that arrive faster than a configured limit. Each
 * frame that is shown is cropped and scaled into LastCameraFrame, and the invoker given to
 * SetHandler is called. Bitmaps whose Dispose throws are kept and retried by a one-second timer
 * that the static constructor starts.
 */
using System;
using System.Windows.Forms;
using lanvaria.Objects;
using MethodInvokerBool = Lanvaria.Common.Utils.MethodInvokerBool;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;
using MethodInvokerObject = Lanvaria.Common.Utils.MethodInvokerObject;
using lanvaria.Service;
using lanvaria.HAL.Video;
using lanvaria.HAL;
using System.Collections;
using lanvaria;
using lanvaria.Classes;
using System.Threading;
using System.Drawing.Imaging;
using galriTra;
using System.Globalization;
using System.Drawing;

namespace galriTra.Controls
{
    #region Camera
    public class Camera
    {
        /// <summary>
        /// Key object that identifies the one-second cleanup timer in GlobalTimer.
        /// </summary>
        static object m_SecondTimerObj = new object();
        /// <summary>
        /// Runs once before first use: it builds the frame handler and event queue, reads
        /// throttling and jitter settings, and starts the one-second timer that retries disposal of
        /// parked frames.
        /// </summary>
        static Camera()
        {
            h_OnCameraFrameSharp = new VideoFrameReadyHandler(self_OnCameraFrameSharp);

            MethodInvokerObject invoker = new MethodInvokerObject(EventQueueFunc);

            m_EventQueue = new ThreadedQueue(invoker);

            m_LogDebug = AppConfiguration.AppSettings["LogDebug_Camera"] == "1";

            string frameCountString = AppConfiguration.AppSettings["CameraFrameFrequencyLimit"];
            m_CameraFrameCountSec = 100;
            double d = 100;

            // TryParse accepts any number style, and a fractional value is truncated by the cast.
            // When parsing fails, the limit stays at 100. For example, "25" gives 25 frames per
            // second and "abc" gives 100.
            if (double.TryParse(frameCountString, NumberStyles.Any, null, out d))
            {
                m_CameraFrameCountSec = (int)d;
            }

            // A parsed value of zero would make the later 1000 / m_CameraFrameCountSec divide by
            // zero, so it falls back to 100.
            if (m_CameraFrameCountSec == 0)
            {
                m_CameraFrameCountSec = 100;
            }

            string jitterDepth = AppConfiguration.AppSettings["CameraJitterDepth"];

            // The default depth is 3. A value that does not parse keeps 3, and zero or a negative
            // value turns off the jitter buffer in favour of the throttled path.
            m_JitterDepth = 3;

            if (jitterDepth != null)
            {
                try
                {
                    m_JitterDepth = Int32.Parse(jitterDepth);
                }
                catch
                {

                }
            }

            GlobalTimer.Init();

            MethodInvokerSimple secondInvoker = new MethodInvokerSimple(SecondTimer_Tick);

            // The cleanup timer is started here and nowhere else in the shown code.
            GlobalTimer.StartTimer(m_SecondTimerObj, 1000, secondInvoker, false);

            if (m_LogDebug)
            {
                ClientStatic.LogCommon("Camera", String.Format("Second timer started to {0} ms", 1000));
            }


        }

        static bool m_LogDebug = false;
        /// <summary>
        /// Control whose UI thread runs LocalCameraActivateSync on the non-async path. It must be
        /// set before LocalCameraActivateButton takes that path.
        /// </summary>
        private static System.Windows.Forms.Control m_Owner = null;

        public static void SetOwnerControl(Control owner)
        {
            m_Owner = owner;
        }

        // Отображен ли видеопоток с камеры
        private static volatile bool m_CameraOn = false;

        // Камера находится ли в процессе запуска/остановки
        private static volatile bool m_CameraProcessing = false;

        /// <summary>
        /// Guards only the test-and-set of m_CameraProcessing in LocalCameraActivateButton, so that
        /// exactly one caller wins the start/stop slot.
        /// </summary>
        private static object m_CameraProcessingLock = new object();

        // Отображен ли видеопоток с камеры
        public static bool CameraOn
        {
            get
            {
                return m_CameraOn;
            }
        }

        // Камера находится ли в процессе запуска/остановки
        public static bool CameraProcessing
        {
            get { return m_CameraProcessing; }
        }

        /// <summary>
        /// Queue that receives every frame reported by a device. Its invoker, EventQueueFunc,
        /// unpacks each message and runs the stored delegate.
        /// </summary>
        private static lanvaria.Service.ThreadedQueue m_EventQueue = null;
        /// <summary>
        /// Expects the two-element array built by PutMessageToQueue: the delegate at index 0 and
        /// its argument array at index 1. DynamicInvoke passes the arguments positionally, so for
        /// frames it calls self_OnCameraFrameSharp(frame).
        /// </summary>
        private static void EventQueueFunc(object message)
        {
            object[] arr = message as object[];

            Delegate invoker = arr[0] as Delegate;

            object[] parameters = arr[1] as object[];

            invoker.DynamicInvoke(parameters);
        }

        private static void PutMessageToQueue(Delegate invoker, object[] param)
        {
            m_EventQueue.RegisterMessage(new object[] { invoker, param });
        }

       

        /// <summary>
        /// Delegate for self_OnCameraFrameSharp, created once in the static constructor and queued
        /// with every frame.
        /// </summary>
        private static VideoFrameReadyHandler h_OnCameraFrameSharp;

        /// <summary>
        /// When true and an IP camera is configured, activation runs on a thread-pool delegate call
        /// instead of the owner control's thread.
        /// </summary>
        private static bool m_EnableCameraAsync = true;

        /// <summary>
        /// Tick when the web camera was last started or touched by a heavy step.
        /// LocalWebCameraRestart measures its back-off window from here.
        /// </summary>
        private static uint m_WebCamStartTick = 0;
        /// <summary>
        /// Restarts since the last delivered frame. OnCameraFrameReady resets it to zero.
        /// </summary>
        private static int m_WebCamRestartTimes = 0;
        /// <summary>
        /// Restarts capture with a growing back-off. The wait is 3000 ms plus 3000 ms per earlier
        /// restart, capped at 60000, so it is 3000, 6000, 9000, then 12000 ms. After four restarts
        /// with no frame in between, further calls do nothing. The tick difference is computed
        /// unchecked, so it stays correct when Environment.TickCount wraps.
        /// </summary>
        public static void LocalWebCameraRestart()
        {
            int restId = 3000 + m_WebCamRestartTimes * 3 * 1000;

            if (restId > 60000)
            {
                restId = 60000;
            }

            if(m_WebCamRestartTimes > 3)
            {
                return;
            }

            unchecked
            {
                uint span = (uint)Environment.TickCount - m_WebCamStartTick;

                if(span > restId)
                {
                    // The stamp is taken before the restart and refreshed after each heavy step.
                    // This way the next window counts from when the device was last worked on, not
                    // from when this call began.
                    m_WebCamStartTick = (uint)Environment.TickCount;

                    m_WebCamRestartTimes++;

                    if (m_IsUsingWebCam)
                    {
                        if (m_WebCamera != null)
                        {
                            try
                            {
                                m_WebCamera.Dispose();

                                m_WebCamStartTick = (uint)Environment.TickCount;

                                m_WebCamera.Init();

                                m_WebCamStartTick = (uint)Environment.TickCount;

                                m_WebCamera.StartCapture();

                                m_WebCamStartTick = (uint)Environment.TickCount;

                            }
                            catch(Exception ex)
                            {
                                ClientStatic.Log(ex);
                            }
                        }
                    }
                    else
                    {
                        // Without a local web camera, the restart is asked of the HAL client
                        // service.
                        ClientStatic.Log("--> HALClientSvc.StartCaptureVideo");

                        ClientStatic.HALClientMethod("StartCaptureVideo", new object[] { true });

                        ClientStatic.Log("<-- HALClientSvc.StartCaptureVideo");
                    }

                }
            }
        }

        private static MethodInvokerBool cameraactivateinvoker = new MethodInvokerBool(LocalCameraActivateSync);
        private static MethodInvoker camerarestartinvoker = new MethodInvoker(LocalWebCameraRestart);
        /// <summary>
        /// Entry point for the UI toggle. It claims the processing flag and then dispatches
        /// LocalCameraActivateSync asynchronously, so this call returns before the camera has
        /// started or stopped. A second call while one is in progress only shows a localized
        /// warning.
        /// </summary>
        public static void LocalCameraActivateButton(bool enable)
        {
            bool busy;

            lock (m_CameraProcessingLock)
            {
                busy = m_CameraProcessing;

                m_CameraProcessing = true;
            }

            if (busy)
            {
                string msg = "Камера находится в процессе запуска/остановки. Подождите.";

                msg = Lang.Get("cli.modules.phone.notify.cameraprocessing", msg);

                ClientStatic.Notify.ShowWarning(msg);

                return;
            }

            try
            {
                // IP camera activation runs on a thread-pool thread through the delegate's
                // BeginInvoke. Every other path is marshalled to m_Owner's UI thread, which
                // requires SetOwnerControl to have been called.
                if(m_EnableCameraAsync && ClientStatic.HALUseIpCamera)
                {
                    
                    MethodInvokerBool asyncInvoker = new MethodInvokerBool(LocalCameraActivateSync);

                    asyncInvoker.BeginInvoke(enable, null, null);
                }
                else
                {
                    m_Owner.BeginInvoke(cameraactivateinvoker, new object[] { enable });
                }
            }
            catch
            {
                // This only runs if dispatching itself throws. On success, LocalCameraActivateSync
                // clears the flag when it finishes.
                m_CameraProcessing = false;

                throw;
            }
        }

        /// <summary>
        /// Does the actual start or stop on the calling thread and leaves m_CameraOn equal to
        /// enable. When enabling, it clears and starts the jitter buffer first, then tries the
        /// configured backend in order: IP camera, local DirectX web camera, HAL service. A failed
        /// start undoes the jitter setup, shows a warning and returns with the camera still off.
        /// When disabling, the backend is chosen from which m_IsUsing flag is set.
        /// </summary>
        public static void LocalCameraActivateSync(bool enable)
        {

            ClientStatic.LogCommon("Camera", "--> LocalCameraActivate (" + enable + ")");

            // Set again here because this method can also be called directly, without going
            // through LocalCameraActivateButton. While it stays true, the jitter tick keeps
            // re-arming.
            m_CameraProcessing = true;

            if (enable)
            {
                // The jitter buffer is emptied and its timer started before any device can deliver
                // a frame, so no frame from an earlier session is shown.
                internal_OnStartCapture();

                if (ClientStatic.HALUseIpCamera)
                {
                    InitIpCamera();

                    bool ret = m_IpCamera.StartCapture();

                    if (!ret)
                    {
                        DisposeIpCamera();

                        m_CameraProcessing = false;

                        internal_OnStopCapture();

                        string msg = "Не удалось запустить захват видео с IP-камеры";

                        msg = Lang.Get("cli.modules.phone.notify.ipcamstarterror", msg);

                        ClientStatic.Notify.ShowWarning(msg);

                        return;
                    }

                    m_IsUsingIpCam = true;
                }
                else if(ClientStatic.HALUseDxWebCam)
                {
                    bool inited = false;
                    bool started = false;

                    // Initialization is a heavy operation
                    m_WebCamStartTick = (uint)Environment.TickCount;

                    inited = InitWebCamera();

                    m_WebCamStartTick = (uint)Environment.TickCount;
                    if(inited)
                    {
                        started = StartWebCamera();
                    }
                    m_WebCamStartTick = (uint)Environment.TickCount;

                    if(!inited || !started)
                    {
                        DisposeWebCamera();

                        m_CameraProcessing = false;

                        internal_OnStopCapture();

                        string msg = "Не удалось запустить захват видео с Web-камеры";

                        msg = Lang.Get("cli.modules.phone.notify.webcamstarterror", msg);

                        ClientStatic.Notify.ShowWarning(msg);

                        // Only the web camera path raises this event on failure, and it passes a
                        // null sender and null arguments.
                        if (CameraStartError != null)
                        {
                            CameraStartError(null, null);
                        }

                        return;
                    }

                    m_WebCamStartTick = (uint)Environment.TickCount;

                    m_IsUsingWebCam = true;
                }
                else
                {
                    // The HAL service initializes its web camera only once. Later activations go
                    // straight to starting capture.
                    bool isWebCameraInited = (bool)ClientStatic.HALClientMethod("IsWebCameraInited", null);

                    if (!isWebCameraInited)
                    {
                        ClientStatic.Log("--> HALClientSvc.Init");

                        ClientStatic.HALClientMethod("InitWebCamera", null);

                        ClientStatic.Log("<-- HALClientSvc.Init");
                    }

                    m_WebCamStartTick = (uint)Environment.TickCount;

                    ClientStatic.Log("--> HALClientSvc.StartCaptureVideo");

                    ClientStatic.HALClientMethod("StartCaptureVideo", new object[] { true });

                    ClientStatic.Log("<-- HALClientSvc.StartCaptureVideo");
                }

                
            }
            else
            {
                if (m_IsUsingIpCam)
                {
                    if (m_IpCamera != null)
                    {
                        m_IpCamera.StopCapture();
                    }

                    m_IsUsingIpCam = false;

                    DisposeIpCamera();
                }
                else if (m_IsUsingWebCam)
                {
                    

                    m_IsUsingWebCam = false;

                    DisposeWebCamera();
                }
                else
                {
                    // Zero makes the next restart window start from the beginning of the tick
                    // range.
                    m_WebCamStartTick = 0;

                    ClientStatic.Log("--> HALClientSvc.StopCaptureVideo");

                    ClientStatic.HALClientMethod("StopCaptureVideo", null);

                    ClientStatic.Log("<-- HALClientSvc.StopCaptureVideo");
                }

                internal_OnStopCapture();
            }

            m_CameraProcessing = false;

            m_CameraOn = enable;

            ClientStatic.LogCommon("Camera", "<-- LocalCameraActivate");
        }

        /// <summary>
        /// Subscribed to the FrameReady event of whichever device is active. Any delivered frame
        /// proves capture is working, so the restart back-off is reset. The frame is then handed to
        /// the queue.
        /// </summary>
        private static void OnCameraFrameReady(System.Drawing.Bitmap frame)
        {

            m_WebCamRestartTimes = 0;

            PutMessageToQueue(h_OnCameraFrameSharp, new object[] { frame });
        }

        /// <summary>
        /// Releases at most one buffered frame per tick and then re-arms itself. Even when the
        /// buffer is empty and the early return runs, the finally block still re-arms at 10 ms, so
        /// the timer keeps polling while the camera is on or starting.
        /// </summary>
        private static void JitterTimer_Tick()
        {
            int interval = 10;
            int targetFPS = 30;

            try
            {
                Bitmap nextFrame = null;

                int jitterFramesCount = 0;

                lock (m_JitterFrames.SyncRoot)
                {
                    jitterFramesCount = m_JitterFrames.Count;

                    if (jitterFramesCount == 0)
                    {
                        return;
                    }

                    // The oldest frame is taken (first in, first out). After this, the displayed
                    // frame becomes the owner of the bitmap.
                    nextFrame = m_JitterFrames[0] as Bitmap;

                    m_JitterFrames.RemoveAt(0);

                    jitterFramesCount--;
                }

                SetLastCameraFrame(nextFrame);

                m_LastCameraFrameTick = (uint)Environment.TickCount;

                NotifyFrameReady();

                if (m_LogDebug)
                {
                    ClientStatic.LogCommon("Camera", "<- Frame was notified by jitter");
                }

                # region CheckFrequency
                // проверка частоты кадров

                try
                {
                    // Stamps are stored newest first. The first index i whose stamp is more than
                    // 1000 ms older than the newest is the count of frames in the last second. For
                    // example, with frames every 40 ms, index 25 is exactly 1000 ms old and index
                    // 26 is 1040 ms old, so targetFPS becomes 26. With less than a second of
                    // history, it stays at 30. An empty list throws here, and the catch keeps it
                    // at 30.
                    uint firstFrameTick = (uint)m_FramePerSecCounter[0];

                    for (int i = 1; i < m_FramePerSecCounter.Count; i++)
                    {
                        uint savedFrameTick = (uint)m_FramePerSecCounter[i];
                        uint span = firstFrameTick - savedFrameTick;

                        if (span > 1000)
                        {
                            targetFPS = i;
                            break;
                        }

                    }
                }
                catch
                {

                }
                #endregion

                // With the buffer now empty, the next tick waits one full frame period: 25 fps
                // gives 40 ms. With frames still queued, it fires 5 ms sooner to drain the
                // backlog, giving 35 ms, but never less than 10.
                if (jitterFramesCount == 0)
                {
                    interval = (int)Math.Ceiling(1000d / targetFPS);
                }
                else
                {
                    interval = Math.Max(10, (int)(Math.Ceiling(1000d / targetFPS - 5)));
                }
            }
            catch(Exception ex)
            {
                ClientStatic.Log(ex.ToString());
            }
            finally
            {
                if (m_CameraOn || m_CameraProcessing)
                {
                    MethodInvokerSimple invoker = new MethodInvokerSimple(JitterTimer_Tick);

                    GlobalTimer.StartTimer(m_JitterTimerObj, interval, invoker, true);

                    if (m_LogDebug)
                    {
                        ClientStatic.LogCommon("Camera", String.Format("Jitter timer started to {0} ms ({1} fps)", interval, targetFPS));
                    }
                }
            }

            
            
        }

        /// <summary>
        /// Buffered Bitmaps, oldest first, locked through SyncRoot. Each frame is disposed on
        /// removal unless it is handed to SetLastCameraFrame.
        /// </summary>
        static ArrayList m_JitterFrames = new ArrayList();
        /// <summary>
        /// Arrival ticks, stored as boxed uint values with the newest at index 0 and capped at 100
        /// entries. Used only to estimate the frame rate.
        /// </summary>
        static ArrayList m_FramePerSecCounter = new ArrayList();


        // Запуск джиттера, Очистка запаса
        private static void internal_OnStartCapture()
        {
            
            // Both this setup and the matching teardown apply only when the jitter buffer is
            // enabled. With depth zero, no timer is used.
            if (m_JitterDepth > 0)
            {
                m_FramePerSecCounter.Clear();

                lock (m_JitterFrames.SyncRoot)
                {
                    while (m_JitterFrames.Count > 0)
                    {
                        Bitmap frame = m_JitterFrames[0] as Bitmap;

                        m_JitterFrames.RemoveAt(0);

                        DisposeFrame(frame);
                    }
                }

                MethodInvokerSimple invoker = new MethodInvokerSimple(JitterTimer_Tick);

                GlobalTimer.StartTimer(m_JitterTimerObj, 10, invoker, true);

                if (m_LogDebug)
                {
                    ClientStatic.LogCommon("Camera", String.Format("Jitter timer started to {0} ms", 10));
                }
            }
        }

        /// <summary>
        /// Mirrors internal_OnStartCapture: it drops every buffered frame and stops the jitter
        /// timer.
        /// </summary>
        private static void internal_OnStopCapture()
        {
            if (m_JitterDepth > 0)
            {
                m_FramePerSecCounter.Clear();

                lock (m_JitterFrames.SyncRoot)
                {
                    while (m_JitterFrames.Count > 0)
                    {
                        Bitmap frame = m_JitterFrames[0] as Bitmap;

                        m_JitterFrames.RemoveAt(0);

                        DisposeFrame(frame);
                    }
                }
                GlobalTimer.StopTimer(m_JitterTimerObj);

            }
        }

        #region Throttling
        // Управление частотой выдачи кадров
        private static int m_CameraFrameCountSec = 100;
        /// <summary>
        /// When false, SendFrameToNet hands frames to a background sender thread instead of calling
        /// the HAL service directly.
        /// </summary>
        private static bool m_CameraFrameSendSync = false;
        private static int m_JitterDepth = 3;

        /// <summary>
        /// Key object that identifies the jitter timer in GlobalTimer.
        /// </summary>
        private static object m_JitterTimerObj = new object();

        #region CameraFrameSendThread

        /// <summary>
        /// Guards the one-frame send slot, the wake-up event and the sender thread reference.
        /// </summary>
        private static object m_CameraFrameSendLock = new object();
        private static Bitmap m_CameraFrameSendImage = null;
        private static ManualResetEvent m_CameraFrameSendEvent = null;
        private static Thread m_CameraFrameSendThread = null;
        #endregion

        /// <summary>
        /// Bitmaps whose Dispose threw. DisposeOldFrames retries them about once per second.
        /// </summary>
        static ArrayList m_OldFrameBuffer = new ArrayList();
        static uint m_OldFramesDisposeTick = 0;

        /// <summary>
        /// Locks the bitmap so its disposal does not overlap other code that locks the same bitmap.
        /// If Dispose throws, the bitmap is parked for a later retry instead of being lost.
        /// </summary>
        private static void DisposeFrame(Bitmap frame)
        {
            lock (frame)
            {
                try
                {
                    frame.Dispose();
                }
                catch
                {
                    m_OldFrameBuffer.Add(frame);
                }
            }
        }

        /// <summary>
        /// Runs for each queued frame and either buffers it or throttles it. It owns the frame, so
        /// every branch stores it, shows it or disposes it.
        /// </summary>
        private static void self_OnCameraFrameSharp(Bitmap frame)
        {
            uint thisFrameTick = (uint)Environment.TickCount;

            if (m_JitterDepth > 0)
            {
                if (m_LogDebug)
                {
                    ClientStatic.LogCommon("Camera", "-> Frame was stored to jitter");
                }

                m_FramePerSecCounter.Insert(0, thisFrameTick);

                if (m_FramePerSecCounter.Count > 100)
                {
                    m_FramePerSecCounter.RemoveAt(100);
                }

                Bitmap removeFrame = null;

                lock (m_JitterFrames.SyncRoot)
                {
                    m_JitterFrames.Add(frame);

                    // With the default depth of 3, a fourth frame arriving before a tick has
                    // drained one pushes out the oldest, so the buffer lags by at most three
                    // frames.
                    if (m_JitterFrames.Count > m_JitterDepth)
                    {
                        removeFrame = (Bitmap)m_JitterFrames[0];

                        m_JitterFrames.RemoveAt(0);
                    }
                }

                if (removeFrame != null)
                {
                    DisposeFrame(removeFrame);

                    if (m_LogDebug)
                    {
                        ClientStatic.LogCommon("Camera", "<X Frame was skipped by jitter");
                    }
                }
            }
            else
            {
                //-----------------------------------------------------------
                // Проверяем сколько времени прошло с последнего внутреннего отображения кадра
                //-----------------------------------------------------------
                uint span = thisFrameTick - m_LastCameraFrameTick;

                // If the last-shown tick is slightly ahead of this frame's tick, the unsigned
                // difference wraps to a value within 10 of uint.MaxValue. Such a difference is
                // treated as zero instead of a huge gap.
                if (span > 4294967285)
                {
                    span = 0;
                }

                if (m_LogDebug)
                {
                    ClientStatic.LogCommon("Camera", "-> Frame ready");
                }

                // The minimum gap uses integer division. A limit of 25 gives 40 ms, so a frame 30
                // ms after the last shown one is dropped. A limit above 1000 gives 0, so no frame
                // is dropped.
                if (span < (1000 / m_CameraFrameCountSec))
                {
                    // Если "слишком часто" то пропускаем его, так как 
                    //на сторону можем не поспеть его отобрразить и мы получим "заикание"
                    DisposeFrame(frame);

                    if (m_LogDebug)
                    {
                        ClientStatic.LogCommon("Camera", String.Format("Frame skipped! span={0}, limit={1}", span, m_CameraFrameCountSec));
                    }

                    return;
                }

                SetLastCameraFrame(frame);

                m_LastCameraFrameTick = (uint)Environment.TickCount;

                NotifyFrameReady();
            }
        }

        /// <summary>
        /// Background sender loop over a one-slot mailbox. It takes the pending copy under the
        /// lock, sends it and disposes it, and waits on the event when the slot is empty. Because
        /// Reset happens under the same lock that SendFrameToNet holds when it fills the slot and
        /// calls Set, a frame posted right after the check still wakes the thread.
        /// </summary>
        private static void CameraFrameSendThreadFunc()
        {
            

            try
            {
                while (true)
                {
                    Bitmap frameToSend = null;

                    lock (m_CameraFrameSendLock)
                    {
                        frameToSend = m_CameraFrameSendImage;

                        if (frameToSend == null)
                        {
                            m_CameraFrameSendEvent.Reset();
                        }
                        else
                        {
                            m_CameraFrameSendImage = null;
                        }
                    }

                    if (frameToSend != null)
                    {
                        ClientStatic.HALClientMethod("SendNextFrame", new object[] { frameToSend });

                        frameToSend.Dispose();

                        continue;
                    }

                    ClientStatic.WaitForEvent(m_CameraFrameSendEvent);
                }
            }
            catch(Exception ex)
            {
                ClientStatic.Log(ex.ToString());
            }
            finally
            {
                // Clearing the thread and the event under the lock lets the next SendFrameToNet
                // start a fresh sender after this loop ends with an exception.
                lock (m_CameraFrameSendLock)
                {
                    m_CameraFrameSendImage = null;

                    m_CameraFrameSendThread = null;

                    m_CameraFrameSendEvent.Close();
                    m_CameraFrameSendEvent = null;
                }
            }
        }

        /// <summary>
        /// In sync mode, the frame goes straight to the HAL service and the caller keeps ownership.
        /// In async mode, the latest frame wins: an undelivered pending copy is disposed and
        /// replaced. The frame is redrawn into a new Bitmap, so the caller may dispose its original
        /// at once.
        /// </summary>
        private static void SendFrameToNet(Bitmap frame)
        {
            bool sync = m_CameraFrameSendSync;

            if (sync)
            {
                ClientStatic.HALClientMethod("SendNextFrame", new object[] { frame });

                return;
            }

            // ASYNC
            lock (m_CameraFrameSendLock)
            {
                if (m_CameraFrameSendEvent == null)
                {
                    m_CameraFrameSendEvent = new ManualResetEvent(false);

                    m_CameraFrameSendThread = new Thread(CameraFrameSendThreadFunc);
                    m_CameraFrameSendThread.IsBackground = true;
                    m_CameraFrameSendThread.Start();
                }

                if (m_CameraFrameSendImage != null)
                {
                    m_CameraFrameSendImage.Dispose();
                }

                Bitmap duplicateFrame = new Bitmap(frame.Width, frame.Height);

                using (Graphics g = System.Drawing.Graphics.FromImage(duplicateFrame))
                {
                    g.DrawImage(frame, 0, 0);
                }

                m_CameraFrameSendImage = duplicateFrame;

                m_CameraFrameSendEvent.Set();
            }
        }
        #endregion


        /// <summary>
        /// Retries disposal of parked bitmaps at most about once per second. The elapsed time is
        /// checked again inside the lock, so concurrent callers do not both run the sweep. Bitmaps
        /// whose Dispose still throws remain parked.
        /// </summary>
        private static void DisposeOldFrames()
        {
            uint span = (uint)Environment.TickCount - m_OldFramesDisposeTick;

            if (span < 1000)
            {
                return;
            }

            lock (m_OldFrameBuffer.SyncRoot)
            {
                span = (uint)Environment.TickCount - m_OldFramesDisposeTick;

                if (span < 1000)
                {
                    return;
                }

                m_OldFramesDisposeTick = (uint)Environment.TickCount;

                for (int i = 0; i < m_OldFrameBuffer.Count; i++)
                {
                    Bitmap bmp = m_OldFrameBuffer[i] as Bitmap;

                    if (bmp != null)
                    {
                        try
                        {
                            bmp.Dispose();

                            m_OldFrameBuffer.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the element that moved into index
                            // i from being skipped.
                            i--;
                        }
                        catch
                        {
                            
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Most recent displayed frame, already scaled to the size for the current video quality.
        /// It is disposed when replaced, but a reader holding it can lock on it, because the
        /// replacement disposes it inside lock(old).
        /// </summary>
        static Bitmap m_LastCameraFrame = null;
        /// <summary>
        /// Tick when the last frame was shown. The throttled path measures its minimum gap from
        /// here.
        /// </summary>
        static uint m_LastCameraFrameTick = 0;

        public static Bitmap LastCameraFrame
        {
            get
            {
                return m_LastCameraFrame;
            }
        }

        


        /// <summary>
        /// Takes ownership of newframe. It crops the largest centered region that has the target
        /// aspect ratio and scales it to the target size. For example, a 1280x720 source with a
        /// 640x480 target gives a factor of min(2, 1.5) = 1.5. The crop is 960x720 starting at x =
        /// 160, y = 0. The source is disposed, and null clears the frame.
        /// </summary>
        private static void SetLastCameraFrame(Bitmap newframe)
        {
            Bitmap old = m_LastCameraFrame;

            if (newframe != null)
            {
                Size size = CameraShell.GetSizeByQuality(ClientStatic.HALVideoQuality);

                float absesct = Math.Min(newframe.Width / (float)size.Width, newframe.Height / (float)size.Height);

                RectangleF abses = new RectangleF((newframe.Width - absesct * size.Width) / 2, (newframe.Height - absesct * size.Height) / 2, absesct * size.Width, absesct * size.Height);

                Bitmap scaled = new Bitmap(size.Width, size.Height);

                Graphics g = Graphics.FromImage(scaled);

                g.DrawImage(newframe, new Rectangle(0, 0, size.Width, size.Height), abses, GraphicsUnit.Pixel);

                g.Dispose();

                newframe.Dispose();

                m_LastCameraFrame = scaled;
            }
            else
            {
                m_LastCameraFrame = null;
            }
            

            // The replaced frame is disposed under its own lock. If both attempts throw, it is
            // parked for DisposeOldFrames.
            if (old != null)
            {
                lock (old)
                {
                    try
                    {
                        old.Dispose();
                    }
                    catch
                    {
                        try
                        {
                            old.Dispose();
                        }
                        catch
                        {
                            m_OldFrameBuffer.Add(old);
                        }
                    }

                }
            }
        }

        public static uint LastCameraFrameTick
        {
            get
            {
                return m_LastCameraFrameTick;
            }
        }

        #region IP Camera
        /// <summary>
        /// Created lazily by InitIpCamera and released by DisposeIpCamera. Its FrameReady event
        /// feeds OnCameraFrameReady.
        /// </summary>
        private static ILanvariaIpCamera m_IpCamera = null;
        private static volatile bool m_IsUsingIpCam = false;      

        public static bool IsUsingIpCam
        {
            get
            {
                return m_IsUsingIpCam;
            }
        }

        /// <summary>
        /// Builds the device only when none exists. The configured model number picks the
        /// implementation class. URL, credentials and resolution are copied once, at creation.
        /// </summary>
        private static void InitIpCamera()
        {
            if (m_IpCamera == null)
            {
                switch (ClientStatic.HALIpCamModel)
                {
                    case 0:
                        m_IpCamera = new lanvariaAXISVideo();
                        break;

                    case 1:
                        m_IpCamera = new lanvariaDLINKVideo();
                        break;

                }

                m_IpCamera.FrameReady += m_CameraFrameReadyHandler;

                m_IpCamera.Url = ClientStatic.HALIpCamUrl;
                m_IpCamera.BaseAuth = ClientStatic.HALIpCamBaseAuth;
                m_IpCamera.AuthUserName = ClientStatic.HALIpCamLogin;
                m_IpCamera.AuthPassword = ClientStatic.HALIpCamPass;
                m_IpCamera.CaptureResolution = CameraShell.GetSizeByQuality(ClientStatic.HALVideoQuality);
                
            }
        }

        /// <summary>
        /// Only unsubscribes and drops the reference. The disable path calls StopCapture before
        /// this.
        /// </summary>
        private static void DisposeIpCamera()
        {
            m_IpCamera.FrameReady -= m_CameraFrameReadyHandler;

            m_IpCamera = null;
        }

        /// <summary>
        /// Shared device object taken from ClientStatic.HALWebCamDevice. It is held here only
        /// between a successful InitWebCamera and DisposeWebCamera.
        /// </summary>
        private static ILanvariaWebCamera m_WebCamera = null;
        private static volatile bool m_IsUsingWebCam = false;

        public static bool IsUsingWebCam
        {
            get
            {
                return m_IsUsingWebCam;
            }
        }

        /// <summary>
        /// Returns true only when it takes the device while none is held and that device's Init
        /// succeeds. A device that is already initialized counts as failure. On failure, the
        /// handler is removed and the reference cleared, so DisposeWebCamera then does nothing.
        /// </summary>
        private static bool InitWebCamera()
        {
            if (m_WebCamera == null)
            {
                m_WebCamera = ClientStatic.HALWebCamDevice;

                // The handler is attached before Init, so frames delivered during initialization
                // are not missed.
                m_WebCamera.FrameReady += m_CameraFrameReadyHandler;

                bool result = false;

                lock (m_WebCamera)
                {
                    if (m_WebCamera.IsInitialized)
                    {
                        result = false;
                    }
                    else
                    {
                        m_WebCamera.VideoDeviceName = ClientStatic.HALWebCamName;
                        m_WebCamera.CaptureResolution = CameraShell.GetSizeByQuality(ClientStatic.HALVideoQuality);
                        m_WebCamera.CaptureFrequency = ClientStatic.HALIpCamFreq;

                        result = m_WebCamera.Init();
                    }
                    
                }

                if (!result)
                {
                    m_WebCamera.FrameReady -= m_CameraFrameReadyHandler;

                    m_WebCamera = null;
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Returns false when InitWebCamera did not keep a device.
        /// </summary>
        private static bool StartWebCamera()
        {
            if (m_WebCamera == null)
            {
                return false;
            }

            return m_WebCamera.StartCapture();
        }

        /// <summary>
        /// Safe to call with no device. It disposes the device before detaching the handler and
        /// releasing the reference.
        /// </summary>
        private static void DisposeWebCamera()
        {
            if (m_WebCamera == null)
            {
                return;
            }

            m_WebCamera.Dispose();

            m_WebCamera.FrameReady -= m_CameraFrameReadyHandler;

            m_WebCamera = null;
        }

        public static event EventHandler CameraStartError;
#endregion IP Camera

        /// <summary>
        /// Single callback that NotifyFrameReady calls after each frame is shown. It runs on the
        /// thread of the jitter tick or the queue handler, not on a UI thread.
        /// </summary>
        private static MethodInvoker h_CameraFrameReadyInvoker = null;

        /// <summary>
        /// Replaces any earlier handler. Passing null stops notifications.
        /// </summary>
        public static void SetHandler(MethodInvoker invoker)
        {
            h_CameraFrameReadyInvoker = invoker;
        }

        /// <summary>
        /// One shared delegate instance, so each -= removes exactly the handler an earlier +=
        /// added.
        /// </summary>
        private static FrameReadyHandler m_CameraFrameReadyHandler = new FrameReadyHandler(OnCameraFrameReady);

        private static void NotifyFrameReady()
        {
            if (h_CameraFrameReadyInvoker != null)
            {
                h_CameraFrameReadyInvoker();
            }
        }

        /// <summary>
        /// Called by the one-second timer. Apart from a debug log, its only work is retrying
        /// disposal of parked frames.
        /// </summary>
        private static void SecondTimer_Tick()
        {
            if (m_CameraOn)
            {
                if (m_LogDebug)
                {
                    ClientStatic.LogCommon("Camera", "Second timer...");
                }
            }

            DisposeOldFrames();
        }
    }
    #endregion
}
