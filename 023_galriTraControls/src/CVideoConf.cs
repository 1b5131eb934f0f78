 /*
  * Runs a process-wide video conference from static members. The first read of VideoClient, or the
  * first subscription to a public event, creates and starts one VideoConfClient and routes its
  * callbacks to handlers here, which update hashtables of member channels, muted states and
  * visible states and then raise the matching public events. Once entry is confirmed, the class
  * subscribes to CameraShell, queues each captured frame and each codec change, and drains the
  * queue on one background thread that sends frames to the outgoing HAL channel and passes them to
  * local FrameReceived subscribers. Frames from remote input channels become Bitmaps and go to the
  * same subscribers, tagged with the sender's ID. Protocol messages go out through ClientStatic.CP
  * and come back in through the FaceTime_Inv handler.
  */
 using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

using lanvaria.HAL.Video;
using lanvaria.VideoConf.Cli.HALWrapper;
using lanvaria.Objects;

using lanvaria.LogServer;
using galriTra.Controls;
using galriTra.Controls.VideoConf;
using lanvaria;

namespace galriTra.Controls
{
    /// <summary>
    /// Видеоконференция
    /// </summary>
    public class CVideoConf
    {

                #region Private Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        private CVideoConf()
            : base()
        {
        }

        #endregion

        #region Private Статические методы

        /// <summary>
        /// Every read goes through InitVideoConf, so any call through this property creates and
        /// starts the client first if it does not exist yet.
        /// </summary>
        private static VideoConfClient VideoClient
        {
            get
            {
                InitVideoConf();

                return m_VideoClient;
            }
        }

        /// <summary>
        ///  Инициализация видеоконференции - true, если только что создали VideoClient
        /// </summary>
        /// <returns></returns>
        private static bool InitVideoConf()
        {
            // The client is created at most once here, because no shown code sets m_VideoClient
            // back to null.
            if (m_VideoClient is null)
            {
                // Файл, в который пишется трассировка
                string filepath = lanvaria.Classes.AppConfiguration.AppSettings["TRACE_HARDWARE"];

                // Битрейт конференции
                //  - значение в секции AppSettings, параметр VCONF_ENCODER_BITRATE, задается как int
                string bitrate = lanvaria.Classes.AppConfiguration.AppSettings["VCONF_ENCODER_BITRATE"];
                // br stays 0 if the setting is missing or is not an integer, because the empty
                // catch swallows the parse exception; the check below then uses 256000.
                int br = 0;
                try
                {
                    br = int.Parse(bitrate);
                }
                catch
                {
                }
                if (br <= 0)
                {
                    br = 256000;
                }

                // The bitrate is chosen from the hardware video quality: Low gives 128000, Medium
                // 256000, High 1024000 and VeryHigh 2048000.
                switch (galriTra.ClientStatic.HALVideoQuality)
                {
                    case CameraShell.EVideoQuality.Low:
                        br = 128000;
                        break;
                    case CameraShell.EVideoQuality.Medium:
                        br = 256000;
                        break;
                    // C# does not depend on case order, so default, although it is written before
                    // High, applies only to values that match no case, and gives 512000.
                    default:
                        br = 512000;
                        break;
                    case CameraShell.EVideoQuality.High:
                        br = 1024000;
                        break;
                    case CameraShell.EVideoQuality.VeryHigh:
                        br = 2048000;
                        break;
                }

                // The client is created and started with the trace folder and the TRACE_HARDWARE
                // file before any handler is attached.
                m_VideoClient = new VideoConfClient();

                // Не логируем состояния ActiveX
                bool isDebug = false;

                // Папка для записи трассировки
                string tracedir = System.IO.Path.Combine(LanvariaApp.WorkDirectory, "Log");
                // Папка, файл трассировки и IsDebug
                m_VideoClient.Start(tracedir, filepath, isDebug);

                // События
                m_VideoClient.EnterConferenceFailed += new VideoConfClient.EnterConferenceFailedHandler(VideoClient_EnterConferenceFailed);
                // ExitConferenceOk reuses the EnterConferenceFailedHandler delegate type because
                // both callbacks take a conference ID string and an error string.
                m_VideoClient.EnterConferenceOk += new VideoConfClient.EnterConferenceOkHandler(VideoClient_EnterConferenceOk);
                m_VideoClient.ExitConferenceOk += new VideoConfClient.EnterConferenceFailedHandler(VideoClient_ExitConferenceOk);
                m_VideoClient.Error += new VideoConfClient.ErrorHandler(VideoClient_Error);
                m_VideoClient.SendMessage += new VideoConfClient.SendMessageHandler(VideoClient_SendMessage);
                m_VideoClient.UserAdded += new VideoConfClient.UserAddedHandler(VideoClient_UserAdded);
                m_VideoClient.UserMuted += new VideoConfClient.UserChangeHandler(VideoClient_UserMuted);
                m_VideoClient.UserRemoved += new VideoConfClient.UserChangeHandler(VideoClient_UserRemoved);
                // After this point every client callback reaches the static handlers in the
                // "События конференционной ActiveX-ки" region.
                m_VideoClient.UserUnmuted += new VideoConfClient.UserChangeHandler(VideoClient_UserUnmuted);

                // Устанавливает ID пользователя
                m_VideoClient.UserID = UserID.ToString();

                // Выходим из видеоконференции если закроется клиентская часть
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

                // true is returned only on the call that created the client; every later call
                // returns false.
                return true;
            }

            // VideoClient был создан
            return false;
        }

        /// <summary>
        /// Runs at application exit: Exit asks to leave only if a conference was entered and no
        /// exit is in progress, and after that the client is stopped.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            Exit();

            // A 10 ms pause separates the exit request from the call to Stop.
            Thread.Sleep(10);

            VideoClient.Stop();
        }

        /// <summary>
        /// ID пользователя
        /// </summary>
        private static Guid UserID
        {
            get
            {
                // Guid.Empty means the ID has not been read yet, so it is read from
                // ClientStatic.User on first use; if that ID is itself Empty, it is read again on
                // every access.
                if (m_UserID == Guid.Empty)
                {
                    // A direct cast, so a user object that is not a CUserGroup throws
                    // InvalidCastException here.
                    var group = (CUserGroup) ClientStatic.User;
                    m_UserID = group.ID;
                }

                return m_UserID;

            }
        }

        #endregion

        #region Private Статические поля

        private const bool m_DefaultUserMuteState = false;

        private const bool m_DefaultUserVisibleState = false;

        // Видеоконференция
        private static VideoConfClient m_VideoClient = null;

        /// <summary>
        /// Maps each HALVideoChannel to the user Guid it carries: the own outgoing channel, added
        /// on entry, and each remote input channel, added by UserAdded. Members reads the values,
        /// inputChannel_FrameReceived looks up senders by key, and the table is cleared on exit.
        /// </summary>
        private static Hashtable m_HashUsersByChannels = new Hashtable();

        /// <summary>
        /// Maps user Guid to bool muted. UserAdded writes false, UserMuted and UserUnmuted update
        /// it, IsMuted reads it, and ExitConferenceOk clears it.
        /// </summary>
        private static Hashtable m_HashUsersMutedStates = new Hashtable();
        /// <summary>
        /// Maps user Guid to bool visible. UserAdded and the SetUserVisible and SetUserInvisible
        /// methods write it, IsVisible reads it, and ExitConferenceOk does not clear it.
        /// </summary>
        private static Hashtable m_HashUsersVisibleStates = new Hashtable();

        /// <summary>
        /// Assigned in VideoClient_EnterConferenceOk; ResetCodec calls it without a null check,
        /// while SendBitmap checks it for null.
        /// </summary>
        private static HALVideoChannel MyChannel = null; // Хал канал, по которому мы отправляем видеопоток

        private static Guid m_UserID = Guid.Empty; // ID пользователя

        /// <summary>
        /// Backing delegates for the public events below. Each public add accessor runs
        /// InitVideoConf before it stores the handler.
        /// </summary>
        private static event UserVisibleChangingEventHandler m_UserVisibleChanging = null;

        private static event UserVisibleChangedEventHandler m_UserVisibleChanged = null;

        private static event EnterConferenceFailedHandler m_EnterConferenceFailed = null;

        private static event EnterConferenceOkHandler m_EnterConferenceOk = null;

        private static event EnterConferenceFailedHandler m_ExitConferenceOk = null;

        private static event ErrorHandler m_Error = null;

        private static event UserChangeHandler m_UserAdded = null;

        private static event UserChangeHandler m_UserMuted = null;

        private static event UserChangeHandler m_UserRemoved = null;

        private static event UserChangeHandler m_UserUnmuted = null;

        private static event FrameReceivedHandler m_FrameReceived = null;

        // Состояние конференции

        private static volatile bool m_Muted = false;

        /// <summary>
        /// Set to true by Enter before the server answers, and set back to false by
        /// EnterConferenceFailed or ExitConferenceOk. Together with m_ConferenceId it keeps Enter
        /// from asking again for the conference already joined.
        /// </summary>
        private static volatile bool m_Entered = false;

        /// <summary>
        /// A random Guid both at start and after each exit, so it does not match a real conference
        /// ID until Enter assigns one.
        /// </summary>
        private static Guid m_ConferenceId = Guid.NewGuid();

        /// <summary>
        /// Set by Exit and cleared by the exit and failed-entry callbacks, so a second Exit call
        /// made before the reply does not send ExitConference again.
        /// </summary>
        private static volatile bool m_InExit = false;

        #endregion

        #region Private Данные

        // Очередь сообщений и параметры обработки очереди(отдельный поток для обработки не блокирует UI)

        private class CMessage
        {
            #region Контракт

            /// <summary>
            /// Bitmap messages carry one captured frame to send; Reset messages carry a new bitrate
            /// and framerate for the outgoing encoder.
            /// </summary>
            public enum ECommand
            {
                Bitmap,
                Reset
            }

            #endregion

            /// <summary>
            /// Only the fields that match Command are filled: Bitmap for frames, Bitrate and
            /// Framerate for Reset.
            /// </summary>
            public ECommand Command;
            public Bitmap Bitmap;
            public int Bitrate;
            public int Framerate;
        }

        // Очередь сообщений
        private static ArrayList m_Messages = new ArrayList();

        // Флаг для обработки очереди(проверка + ожидание)
        private static ManualResetEvent m_MRE = new ManualResetEvent(false);

        // Поток для обработки очереди
        private static Thread m_Thread = null;
        #endregion

        #region Private Потоковая обработка очереди сообщений

        /// <summary>
        /// Инициализация потока обработки очереди.
        /// </summary>
        private static void ThreadInit()
        {
            // A new thread is started when none exists or the previous one is no longer alive; a
            // thread that is Stopped or Aborted also has IsAlive false.
            if (m_Thread is null || !m_Thread.IsAlive || 
                m_Thread.ThreadState == ThreadState.Aborted || m_Thread.ThreadState == ThreadState.Stopped)
            {
                // Инициализируем поток для обработки очереди.
                m_Thread = new Thread(ThreadFunc);
                // Background, so this queue thread does not keep the process running after the UI
                // closes.
                m_Thread.IsBackground = true;
                m_Thread.Start();
            }
        }

        /// <summary>
        /// Функция потока для обработки очереди.
        /// </summary>
        private static void ThreadFunc()
        {
            try
            {
                // EnQueue sets the event, and the event is reset before the queue is drained. A
                // message queued during a drain therefore sets it again, and the next WaitOne
                // returns at once instead of leaving that message waiting.
                while (true)
                {
                    // Ждем сигнала на обработку очереди
                    m_MRE.WaitOne();
                    // Сбрасываем сигнал обработки очереди
                    m_MRE.Reset();
                    // An exception during a drain is logged and the thread goes back to waiting;
                    // any messages left stay queued until the next signal.
                    try
                    {
                        while (true)
                        {
                            // Извлекаем сообщение из очереди
                            var msg = DeQueue();
                            // A null from DeQueue means the queue is empty, so the thread goes
                            // back to waiting.
                            if (msg is null)
                            {
                                break;
                            }
                            // Обработка сообщения
                            ProccessMessage(msg);
                        }
                    }
                    catch (Exception)
                    {
                        // При ошибке обработки - записываем в лог
                        Log.Write("CVideoConf ThreadFunc error");
                    }
                }
            }
            finally
            {
                // If the function is ever left, for example through a thread abort, the field is
                // cleared so that the next ThreadInit starts a fresh thread.
                m_Thread = null;
            }
        }

        /// <summary>
        /// Обработка сообщения.
        /// </summary>
        /// <param name="msg"></param>
        private static void ProccessMessage(CMessage msg)
        {
            // Exceptions from sending a frame or changing the codec are swallowed, so the thread
            // goes on with the next message in the batch.
            try
            {
                switch (msg.Command)
                {
                    // SendBitmap takes over the bitmap and either disposes of it or passes it to
                    // FrameReceived subscribers.
                    case CMessage.ECommand.Bitmap:
                        {
                            // Отправка битмапа
                            SendBitmap(msg.Bitmap);
                        }
                        break;
                    case CMessage.ECommand.Reset:
                        {
                            // Изменить настройки кодека
                            ResetCodec(msg.Bitrate, msg.Framerate);
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Private Очередь сообщений

        /// <summary>
        /// Освобождает картинку.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        private static bool TryDispose(Bitmap bmp)
        {
            // The bitmap is disposed of and true is returned in every case.
            bmp.Dispose();
            return true;
        }

        /// <summary>
        /// Очищает очередь сообщений.
        /// </summary>
        private static void ClearQueue()
        {
            // Frames still in the queue are owned by it, so they are disposed of before Clear
            // drops the references; Reset messages hold nothing to free.
            lock (m_Messages.SyncRoot)
            {
                for (int i = m_Messages.Count - 1; i >= 0; i--)
                {
                    var msg = m_Messages[i] as CMessage;
                    if (msg.Command == CMessage.ECommand.Bitmap)
                    {
                        TryDispose(msg.Bitmap);
                    }
                }

                m_Messages.Clear();
            }
        }

        /// <summary>
        /// Помещает сообщение в конец очереди.
        /// </summary>
        /// <param name="msg"></param>
        private static void EnQueue(CMessage msg)
        {
            // Frames are merged at the tail so that at most one unsent frame waits after the last
            // other message. For example, [Reset, A] plus frame B gives [Reset, B] with A disposed
            // of, while [A, Reset] plus B gives [A, Reset, B] because the tail is a Reset.
            lock (m_Messages.SyncRoot)
            {
                int count = m_Messages.Count;
                if (count > 0 && msg.Command == CMessage.ECommand.Bitmap)
                {
                    // Фильтруем очередь - не даем очередь скапливать много картинок
                    // Если очередь пуст - добавляем;
                    // Если в конце очереди сообщение о картинке - удаляем предыдущую картинку и добавляем эту;
                    // Если в конце очереди другие сообщения - добавляем.

                    // Очередь не пуста
                    var msg0 = m_Messages[count - 1] as CMessage;
                    if (msg0.Command == CMessage.ECommand.Bitmap)
                    {
                        // В конце очереди картинка
                        TryDispose(msg0.Bitmap);
                        m_Messages.RemoveAt(count - 1);
                    }
                }

                // The add and the signal both happen inside the lock, so the queue thread cannot
                // find the event set while the message is still missing from the list.
                m_Messages.Add(msg);

                // Подаем сигнал на обработку очереди(не забывая сбросить в обработчке очереди)
                m_MRE.Set();
            }
        }

        /// <summary>
        /// Извлекает сообщение из начала очереди.
        /// </summary>
        /// <returns></returns>
        private static CMessage DeQueue()
        {
            // This uses the same lock as EnQueue, so camera callbacks that add messages and the
            // queue thread that removes them never change the list at the same time.
            lock (m_Messages.SyncRoot)
            {
                try
                {
                    CMessage msg = null;
                    if (m_Messages.Count > 0)
                    {
                        msg = m_Messages[0] as CMessage;
                        m_Messages.RemoveAt(0);
                    }

                    return msg;
                }
                catch
                {
                    // Any exception here is reported as an empty queue, and the thread then goes
                    // back to waiting.
                    return null;
                }
            }
        }

        #endregion

        #region Private Захват видеоизображения

        /// <summary>
        /// Событие захвата видеоизображения.
        /// </summary>
        private static FrameReadyHandler m_FrameReadyDelegate = null;

        /// <summary>
        /// Делегат обработчика событий захвата видеоизображения.
        /// </summary>
        private static FrameReadyHandler FrameReadyDelegate
        {
            // Created on first read and cached, so StartCamera and StopCamera pass the same
            // delegate instance to += and -=.
            get
            {
                if (m_FrameReadyDelegate is null)
                {
                    m_FrameReadyDelegate = CameraShell_FrameReady;
                }
                return m_FrameReadyDelegate;
            }
        }

        /// <summary>
        /// Событие рестарта графа захвата видеоизображения.
        /// </summary>
        private static EventHandler m_CameraStartedDelegate = null;

        /// <summary>
        /// Делегат обработчика событий рестарта графа захвата видеоизображения.
        /// </summary>
        private static EventHandler CameraStartedDelegate
        {
            // Cached in the same way as FrameReadyDelegate, for the CameraShell.Started
            // subscription.
            get
            {
                if (m_CameraStartedDelegate is null)
                {
                    m_CameraStartedDelegate = CameraShell_Restarted;
                }
                return m_CameraStartedDelegate;
            }
        }

        /// <summary>
        /// Событие ошибки захвата видеоизображения.
        /// </summary>
        private static EventHandler m_StartErrorDelegate = null;

        /// <summary>
        /// Делегат обработчика событий ошибки захвата видеоизображения.
        /// </summary>
        private static EventHandler StartErrorDelegate
        {
            // Cached in the same way, for the CameraShell.StartError subscription.
            get
            {
                if (m_StartErrorDelegate is null)
                {
                    m_StartErrorDelegate = CameraShell_StartError;
                }
                return m_StartErrorDelegate;
            }
        }

        // Битрейт
        private static int currentBitrate = 0;

        // FPS
        private static int currentFramerate = 0;

        // FPS
        private static ArrayList m_JitterTimes = new ArrayList();

        /// <summary>
        /// FPS - фактический frame rate
        /// </summary>
        public static double FPS = 0.0;

        /// <summary>
        /// Рестарт графа захвата видеоизображения.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CameraShell_Restarted(object sender, EventArgs e)
        {
            // Добавляем в очередь сообщение для обработки в другом потоке
            EnQueue(new CMessage()
            {
                Command = CMessage.ECommand.Reset,
                Bitrate = CameraShell.GetBitrateByQuality(CameraShell.Quality)
                , Framerate = CameraShell.Framerate
            });
        }

        /// <summary>
        /// Захвачен кадр с видеоизображения.
        /// </summary>
        /// <param name="bmp"></param>
        private static void CameraShell_FrameReady(Bitmap bmp)
        {
            // The captured frame now belongs to the queue: it is disposed of there if a newer
            // frame replaces it or the queue is cleared, and otherwise handled by SendBitmap.
            EnQueue(new CMessage()
            {
                Command = CMessage.ECommand.Bitmap,
                Bitmap = bmp
            });
        }

        /// <summary>
        /// Изменяет битрейт FPS.
        /// </summary>
        /// <param name="bitrate"></param>
        /// <param name="framerate"></param>
        private static void ResetCodec(int bitrate, int framerate)
        {
            // Изменяем битрейт FPS
            if (currentBitrate != bitrate || currentFramerate != framerate)
            {
                // The cache is updated before the channel call and is compared on each Reset, so
                // repeated Reset messages with unchanged values skip the encoder.
                // EnterConferenceOk zeroes both values, so the first Reset after entry, for
                // example 256000 and 25, always differs from 0 and 0 and is applied.
                currentBitrate = bitrate;
                currentFramerate = framerate;

                // A false result is only logged; the cache already holds the new values, so the
                // same settings are not tried again until they change.
                if (!MyChannel.SetEncoderSettings(bitrate, framerate))
                {
                    Log.Write("CVideoConf -- ERROR channel.SetEncoderSettings() failed!");
                }
            }
        }

        /// <summary>
        /// Отправляет кадр.
        /// </summary>
        /// <param name="bmp"></param>
        private static void SendBitmap(Bitmap bmp)
        {
            // While muted, a frame is neither sent nor shown locally; it is only disposed of.
            if (m_Muted)
            {
                TryDispose(bmp);

                // вместо continue
                return;
            }

            // FPS - фактический frame rate
            lock (m_JitterTimes.SyncRoot)
            {
                // Приращения времени
                m_JitterTimes.Add((uint)Environment.TickCount);
                // The window holds 16 to 30 timestamps: when the 31st arrives, the oldest 15 are
                // removed and 16 remain.
                if (m_JitterTimes.Count > 30)
                {
                    m_JitterTimes.RemoveRange(0, 15);
                }
                // 40 ms is the default interval when only one timestamp exists, which gives an FPS
                // of 25.
                double step = 40.0;
                int iLast = m_JitterTimes.Count - 1;
                if (iLast > 0)
                {
                    uint time0 = (uint)m_JitterTimes[0];
                    uint time1 = (uint)m_JitterTimes[iLast];
                    // The average interval between frames is (last − first) / (count − 1). For
                    // example, 16 timestamps spanning 600 ms give 600 / 15 = 40 ms, which is 25
                    // FPS. The subtraction is unsigned, so it still gives the elapsed time after
                    // Environment.TickCount wraps around.
                    step = (time1 - time0) / (double)iLast;
                }

                // FPS - фактический frame rate
                FPS = 1000.0 / step;
            }

            // Берем один фрейм для отправки в ВЧ и для локального отображения
            Bitmap bmpSend = bmp;

            // Отправляем видео в конференцию(если включено видео)
            if (!m_Muted && !(VideoClient is null) && !(MyChannel is null))
            {
                // m_Muted is checked again because Mute may have been called after the check
                // above; the frame goes to the channel as a GDI bitmap handle.
                IntPtr hBmp = bmpSend.GetHbitmap();
                MyChannel.SendFrame(hBmp);
            }

            // Subscribers are called from the last to the first. Every subscriber after the first
            // gets a clone, and the first, called last, gets the original, so each Bitmap has
            // exactly one receiver and all clones are made before the original is handed over. The
            // receivers are responsible for disposing of them.
            if (!(m_FrameReceived is null))
            {
                // Локальное отображение сразу

                Delegate[] ds = m_FrameReceived.GetInvocationList();
                for (int i = ds.Length - 1; i >= 0; i--)
                {
                    var handler = ds[i] as FrameReceivedHandler;
                    if (i == 0)
                    {
                        handler(UserID, bmpSend);
                    }
                    else
                    {
                        handler(UserID, CGraphic.CloneBitmap(bmpSend));
                    }
                }
            }
            else
            {
                // Не подписались на локальное изображение
                TryDispose(bmpSend);
            }

        }

        /// <summary>
        /// True from StartCamera until StopCamera, or until CameraRestart gives up after five
        /// attempts; both TryStartCamera and the StartError handling check it.
        /// </summary>
        private static volatile bool CameraIsStarted = false;
        // Счетчик запуска камеры
        private static int m_startvideocounter = 0;

        /// <summary>
        /// Ошибка захвата видеоизображения.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CameraShell_StartError(object sender, EventArgs e)
        {
            // Start errors that arrive after StopCamera, or after the retries have run out, are
            // ignored.
            if (!CameraIsStarted)
            {
                // Уже не видеоконференция
                return;
            }

            // The retry runs on a pool thread because CameraRestart may sleep for a long time
            // before it tries again.
            ThreadPool.QueueUserWorkItem(delegate { CameraRestart(); });
        }

        /// <summary>
        /// Запуск камеры.
        /// </summary>
        private static void StartCamera()
        {
            // The queue thread is checked on every call, even when the camera is already running,
            // so a thread that has ended is replaced.
            ThreadInit();

            // On the first start, old frames are cleared, the camera events are subscribed and the
            // retry counter is reset; CameraRestart then runs on the caller's thread, and with the
            // counter at 0 the first attempt has no delay.
            if (!CameraIsStarted)
            {
                // Чистим очередь
                ClearQueue();
                // Подписка на события
                CameraShell.FrameReady += FrameReadyDelegate;
                CameraShell.Started += CameraStartedDelegate;
                CameraShell.StartError += StartErrorDelegate;
                CameraIsStarted = true;

                m_startvideocounter = 0;
                CameraRestart();
            }
        }

        /// <summary>
        /// Остановка камеры.
        /// </summary>
        private static void StopCamera()
        {
            if (CameraIsStarted)
            {
                // The flag is cleared before unsubscribing and stopping, so a StartError that
                // arrives during Stop is ignored.
                CameraIsStarted = false;
                // Отписка от событий
                CameraShell.FrameReady -= FrameReadyDelegate;
                CameraShell.Started -= CameraStartedDelegate;
                CameraShell.StartError -= StartErrorDelegate;
                // Выключаем захват видеоизображения
                CameraShell.Stop();
            }
        }

        /// <summary>
        /// Запуск захвата видеоизображения.
        /// </summary>
        private static void TryStartCamera()
        {
            // Does nothing once the camera is stopped or the retries are exhausted.
            if (CameraIsStarted)
            {
                try
                {
                    // An exception from Start is logged and not retried here; retries come only
                    // from StartError events.
                    CameraShell.Start();
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Retries camera start with growing delay: attempt n (n ≥ 1) first sleeps 1000 * 10^n ms,
        /// i.e. 10 s, 100 s, 1000 s, 10000 s. On the fifth failure CameraIsStarted is cleared,
        /// which stops further restarts and makes TryStartCamera do nothing. After a start error
        /// this runs on a pool thread, so the sleep does not block the thread that raised it.
        /// </summary>
        private static void CameraRestart()
        {
            if (m_startvideocounter == 5)
            {
                CameraIsStarted = false;
 
            }
            else 
            {
                
                // The counter is reset only by StartCamera, and Started events do not reset it, so
                // the attempts are counted from the last StartCamera call.
                if (m_startvideocounter > 0)
                {
                    // Увеличиваем задержку
                    System.Threading.Thread.Sleep(1000 * (int)Math.Pow(+10, m_startvideocounter));
                }
                TryStartCamera();
                m_startvideocounter++;
            }
        }
        #endregion

        #region Private События конференционной ActiveX-ки
        /// <summary>
        /// A client message goes out through ClientStatic.CP; new Guid throws FormatException if
        /// conferenceId is not in Guid format.
        /// </summary>
        private static void VideoClient_SendMessage(string conferenceId, string userId, string message)
        {
            SendMessage(new Guid(conferenceId), message);
        }

        /// <summary>
        /// Both flags are cleared so that a later Enter, even with the same ID, is not blocked.
        /// </summary>
        private static void VideoClient_EnterConferenceFailed(string conferenceId, string error)
        {
            // Не вошли: состояние как до входа, можно войти снова
            m_Entered = false;
            m_InExit = false;
        }

        private static void VideoClient_Error(string error)
        {
        }

        /// <summary>
        /// The channel is stored and the codec cache zeroed before StartCamera, so the first Reset
        /// applies its settings to this channel.
        /// </summary>
        private static void VideoClient_EnterConferenceOk(string conferenceId, HALVideoChannel outputChannel)
        {
            MyChannel = outputChannel;

            currentBitrate = 0;
            currentFramerate = 0;

            // Добавляем меня в конференцию
            Guid myId = UserID;

            // The own outgoing channel is registered under the current user, so Members includes
            // that user.
            m_HashUsersByChannels[outputChannel] = myId;

            // Запускаем камеру
            StartCamera();

            // Включаем видео
            m_Muted = false;

            // Subscribers are notified only after the camera has been started and sending has been
            // turned on.
            if (!(m_EnterConferenceOk is null))
            {
                m_EnterConferenceOk(new Guid(conferenceId));
            }
        }

        /// <summary>
        /// The channel and muted tables are cleared, while visible states are kept; the conference
        /// ID becomes a new random Guid, so the next Enter goes ahead with any ID.
        /// </summary>
        private static void VideoClient_ExitConferenceOk(string conferenceId, string error)
        {
            // Удаляем список участников
            m_HashUsersByChannels.Clear();
            m_HashUsersMutedStates.Clear();

            // Сбрасываем состояние конференции
            m_Entered = false;
            // A fresh random Guid replaces the old ID, so the check in Enter does not match the
            // conference just left.
            m_ConferenceId = Guid.NewGuid();
            m_InExit = false;

            // Выключаем видеоизображения с камеры
            StopCamera();

            // Отображаем сообщение
            if (!(m_ExitConferenceOk is null))
            {
                m_ExitConferenceOk(new Guid(conferenceId), error);
            }
        }

        /// <summary>
        /// A new remote user is registered under its input channel with muted and visible set to
        /// false, and its frames go to inputChannel_FrameReceived.
        /// </summary>
        private static void VideoClient_UserAdded(string conferenceId, string userId, HALVideoChannel inputChannel)
        {
            Guid newUser = new Guid(userId);

            m_HashUsersByChannels[inputChannel] = newUser;
            m_HashUsersMutedStates[newUser] = false;
            m_HashUsersVisibleStates[newUser] = false;

            // The cached handler instance is used here so that UserRemoved can unsubscribe the
            // same delegate.
            inputChannel.FrameReceived += ChannelFrameReceivedHandler;

            if (!(m_UserAdded is null))
            {
                m_UserAdded(new Guid(conferenceId), newUser);
            }
        }

        /// <summary>
        /// The user's channel is found by a linear search over the channel table; if the user is
        /// not there, nothing is removed and no UserRemoved event is raised.
        /// </summary>
        private static void VideoClient_UserRemoved(string conferenceId, string userId)
        {
            Guid user = new Guid(userId);

            HALVideoChannel channel = null;
            foreach (HALVideoChannel c in m_HashUsersByChannels.Keys)
            {
                if ((Guid)m_HashUsersByChannels[c] == user)
                {
                    channel = c;
                    break;
                }
            }

            if (!(channel is null))
            {
                // Frames from this channel stop arriving before the channel is removed from the
                // table, which the frame handler reads.
                channel.FrameReceived -= ChannelFrameReceivedHandler;

                // Удаляем пользователя из списка
                m_HashUsersByChannels.Remove(channel);

                if (!(m_UserRemoved is null))
                {
                    m_UserRemoved(new Guid(conferenceId), user);
                }
            }
        }

        private static void VideoClient_UserMuted(string conferenceId, string userId)
        {
            Guid conference = new Guid(conferenceId);
            Guid user = new Guid(userId);
            // The state is recorded before the event, so handlers that call IsMuted already see
            // true.
            m_HashUsersMutedStates[user] = true;

            if (!(m_UserMuted is null))
            {
                m_UserMuted(conference, user);
            }
        }

        private static void VideoClient_UserUnmuted(string conferenceId, string userId)
        {
            Guid conference = new Guid(conferenceId);
            Guid user = new Guid(userId);
            // Mirrors UserMuted: the state is set to false before the event is raised.
            m_HashUsersMutedStates[user] = false;

            if (!(m_UserUnmuted is null))
            {
                m_UserUnmuted(conference, user);
            }
        }

        private static HALVideoChannel.OnFrameReceivedHandler m_ChannelFrameReceivedHandler = null;

        private static HALVideoChannel.OnFrameReceivedHandler ChannelFrameReceivedHandler
        {
            get
            {
                // Created on first read and cached, so += in UserAdded and -= in UserRemoved use
                // the same delegate instance.
                if (m_ChannelFrameReceivedHandler is null)
                {
                    m_ChannelFrameReceivedHandler = inputChannel_FrameReceived;
                }
                return m_ChannelFrameReceivedHandler;
            }
        }

        private static void inputChannel_FrameReceived(HALVideoChannel channel, IntPtr hbitmap)
        {
            // The handle is turned into a Bitmap only when at least one FrameReceived handler is
            // subscribed.
            if (!(m_FrameReceived is null))
            {
                Delegate[] ds = m_FrameReceived.GetInvocationList();
                int count = ds.Length;
                if (count > 0)
                {
                    // The sender is found by channel, so the table entry added in UserAdded must
                    // exist before frames from that channel arrive.
                    Guid user = (Guid)m_HashUsersByChannels[channel];
                    Bitmap bmp = Image.FromHbitmap(hbitmap);

                    // Same distribution as in SendBitmap: later subscribers get clones, and the
                    // first subscriber gets the original last.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        var handler = ds[i] as FrameReceivedHandler;
                        if (i == 0)
                        {
                            handler(user, bmp);
                        }
                        else
                        {
                            handler(user, CGraphic.CloneBitmap(bmp));
                        }
                    }
                }
            }
        }
        #endregion

        #region Public События

        /// <summary>
        /// Изменение видимости пользователя
        /// </summary>
        public static event UserVisibleChangingEventHandler UserVisibleChanging
        {
            // Subscribing to any public event creates and starts the client; removing a handler
            // never stops it.
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_UserVisibleChanging += value;
            }
            remove { m_UserVisibleChanging -= value; }
        }

        /// <summary>
        /// Видимость пользователя изменилась
        /// </summary>
        public static event UserVisibleChangedEventHandler UserVisibleChanged
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_UserVisibleChanged += value;
            }
            remove { m_UserVisibleChanged -= value; }
        }

        /// <summary>
        /// Ошибка захода в видеоконференцию
        /// </summary>
        public static event EnterConferenceFailedHandler EnterConferenceFailed
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_EnterConferenceFailed += value;
            }
            remove { m_EnterConferenceFailed -= value; }
        }

        /// <summary>
        /// Зашли в видеоконференцию
        /// </summary>
        public static event EnterConferenceOkHandler EnterConferenceOk
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_EnterConferenceOk += value;
            }
            remove { m_EnterConferenceOk -= value; }
        }

        /// <summary>
        /// Вышли из видеоконференции
        /// </summary>
        public static event EnterConferenceFailedHandler ExitConferenceOk
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_ExitConferenceOk += value;
            }
            remove { m_ExitConferenceOk -= value; }
        }

        /// <summary>
        /// Ошибка в видеоконференции
        /// </summary>
        public static event ErrorHandler Error
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_Error += value;
            }
            remove { m_Error -= value; }
        }

        /// <summary>
        /// В видеоконференцию добавлен пользователь
        /// </summary>
        public static event UserChangeHandler UserAdded
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_UserAdded += value;
            }
            remove { m_UserAdded -= value; }
        }

        /// <summary>
        /// Пользователь выключил видео
        /// </summary>
        public static event UserChangeHandler UserMuted
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_UserMuted += value;
            }
            remove { m_UserMuted -= value; }
        }

        /// <summary>
        /// Пользователь вышел из видеоконференции
        /// </summary>
        public static event UserChangeHandler UserRemoved
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_UserRemoved += value;
            }
            remove { m_UserRemoved -= value; }
        }

        /// <summary>
        /// Пользователь включил видео
        /// </summary>
        public static event UserChangeHandler UserUnmuted
        {
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_UserUnmuted += value;
            }
            remove { m_UserUnmuted -= value; }
        }

        /// <summary>
        /// Захвачен кадр(для вывода на экран)
        /// </summary>
        public static event FrameReceivedHandler FrameReceived
        {
            // Subscribers receive both the user's own frames, tagged with UserID, and remote
            // frames, tagged with the sender, and are responsible for disposing of each Bitmap
            // they get.
            add
            {
                // Инициализация видеоконференции
                InitVideoConf();

                m_FrameReceived += value;
            }
            remove { m_FrameReceived -= value; }
        }

        #endregion

        #region Public Методы управления видеоконференцией

        /// <summary>
        /// Выключить видео -- не посылаем картинки в конференцию
        /// </summary>
        public static void Mute()
        {
            // The client is told first, then the flag makes SendBitmap drop frames without sending
            // or showing them.
            VideoClient.Mute();

            m_Muted = true;
        }

        /// <summary>
        /// Включить видео -- посылаем картинки в конференцию
        /// </summary>
        public static void Unmute()
        {
            // Clears the flag so SendBitmap sends and shows frames again; EnterConferenceOk clears
            // it as well.
            VideoClient.Unmute();

            m_Muted = false;
        }

        /// <summary>
        /// Вход в видеоконференцию
        /// </summary>
        public static void Enter()
        {
            // The conference ID is taken from PhoneActionBase.GetFaceTimeId through its string
            // form, which must be in Guid format.
            Guid idconf = new Guid(galriTra.Controls.PhoneActionBase.GetFaceTimeId().ToString());
            // Enters when not in a conference or when the ID differs. For example, after joining
            // A, Enter with B calls EnterConference(B) without calling Exit first.
            if (!m_Entered || m_ConferenceId != idconf)
            {
                // Both values are set before the server answers; the failure callback clears
                // m_Entered again.
                m_Entered = true;
                m_ConferenceId = idconf;

                VideoClient.EnterConference(m_ConferenceId.ToString());
            }

        }

        /// <summary>
        /// Выход из видеоконференции
        /// </summary>
        public static void Exit()
        {
            // At most one exit request per entry; the ExitConferenceOk and EnterConferenceFailed
            // callbacks clear m_InExit.
            if (m_Entered && !m_InExit)
            {
                m_InExit = true;
                VideoClient.ExitConference();
            }
        }

        /// <summary>
        /// Открывает доступ к видеопотоку пользователя.
        /// </summary>
        /// <param name="userId"></param>
        public static void SetUserVisible(Guid userId)
        {
            // All Changing handlers share one CancelEventArgs, so the value left by the last
            // handler decides; if it is cancelled, no state, client call or Changed event follows.
            if (!(m_UserVisibleChanging is null))
            {
                var e = new System.ComponentModel.CancelEventArgs(false);
                m_UserVisibleChanging(userId, true, e);
                if (e.Cancel)
                {
                    // Запрет на изменение видимости
                    return;
                }
            }

            // The local state is recorded before the client is asked to change visibility.
            m_HashUsersVisibleStates[userId] = true;

            VideoClient.SetUserVisible(userId.ToString());

            if (!(m_UserVisibleChanged is null))
            {
                m_UserVisibleChanged(userId, true);
            }
        }

        /// <summary>
        /// Закрывает доступ к видеопотоку пользователя.
        /// </summary>
        /// <param name="userId"></param>
        public static void SetUserInvisible(Guid userId)
        {
            // Same veto and ordering as SetUserVisible, with visible false.
            if (!(m_UserVisibleChanging is null))
            {
                var e = new System.ComponentModel.CancelEventArgs(false);
                m_UserVisibleChanging(userId, false, e);
                if (e.Cancel)
                {
                    // Запрет на изменение видимости
                    return;
                }
            }

            m_HashUsersVisibleStates[userId] = false;
            VideoClient.SetUserInvisible(userId.ToString());

            if (!(m_UserVisibleChanged is null))
            {
                m_UserVisibleChanged(userId, false);
            }
        }

        #endregion

        #region Public Состояние видеоконференции

        /// <summary>
        /// Все пользователи
        /// </summary>
        public static Guid[] Members
        {
            // Returns a new array of the user Guids in the channel table, the user's own included,
            // in Hashtable enumeration order, which is not defined.
            get
            {
                int count = (m_HashUsersByChannels is null) ? 0 : m_HashUsersByChannels.Count;
                Guid[] a = new Guid[count];

                if (count > 0)
                {
                    int index = 0;
                    foreach (Guid u in m_HashUsersByChannels.Values)
                    {
                        a[index] = u;
                        index++;
                    }
                }

                return a;
            }
        }

        /// <summary>
        /// Состояние видео участника - выключено
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static bool IsMuted(Guid userId)
        {
            // Users with no entry count as not muted.
            return (m_HashUsersMutedStates.Contains(userId) && (bool)m_HashUsersMutedStates[userId]);
        }

        /// <summary>
        /// Состояние видеоучастника - имеет доступ к видеопотоку текущего пользователя
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static bool IsVisible(Guid userId)
        {
            // Users with no entry count as not visible.
            return (m_HashUsersVisibleStates.Contains(userId) && (bool)m_HashUsersVisibleStates[userId]);
        }

        /// <summary>
        /// Состояние текущего видео пользователя - выключено
        /// </summary>
        public static bool Muted
        {
            // Reflects the last call to Mute or Unmute, or the reset when a conference is entered.
            get { return m_Muted; }
        }

        #endregion

        #region Public Делегаты событий видеоконференции

        /// <summary>
        /// visible is the requested new state; a handler can set e.Cancel to block the change.
        /// </summary>
        public delegate void UserVisibleChangingEventHandler(Guid userId, bool visible, System.ComponentModel.CancelEventArgs e);

        public delegate void UserVisibleChangedEventHandler(Guid userId, bool visible);

        public delegate void EnterConferenceFailedHandler(Guid conferenceId, string error);

        public delegate void EnterConferenceOkHandler(Guid conferenceId);

        public delegate void ErrorHandler(string error);

        public delegate void UserChangeHandler(Guid conferenceId, Guid userId);

        public delegate void FrameReceivedHandler(Guid userId, Bitmap bmp);

        #endregion
#region FaceTimeHandler методы
        
		/// <summary>
		/// Registers CP_OnFaceTimeEvent for FaceTime_Inv server messages and keeps the delegate, so
		/// that UnhandleEvent can remove the same instance later.
		/// </summary>
		private static void HandleEvent()
		{
			
			h_FaceTime = new CommonHandler(CP_OnFaceTimeEvent);
			galriTra.ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.FaceTime_Inv, h_FaceTime);
		}
		private static void UnhandleEvent()
		{
			// Uses the delegate stored by HandleEvent, so HandleEvent must have run first or null
			// is passed.
			galriTra.ClientStatic.Callback.UnhandleEvent(EMessageFromServerToClient.FaceTime_Inv, h_FaceTime);
		}
		
		private static CommonHandler h_FaceTime = null;
		// Функция обработки сообщения видеоконфереции
		private static void CP_OnFaceTimeEvent(object[] param)
		{
		   	// The first parameter holds the message; only string messages are passed on.
		   	object message = param[0];
			// The local IP address is reported only when the provider is SCProvider_B; otherwise
			// IPAddress.Any is passed.
			var ip = System.Net.IPAddress.Any;
			if(ClientStatic.CP is lanvaria.Service.SCProvider_B)
			{
				ip = ((lanvaria.Service.SCProvider_B)ClientStatic.CP).GetLocalIpAddress();
			}
			string mess = message as String;
			if (mess != null)
			{
				// Reading VideoClient here creates and starts the client if a message arrives
				// before any other use.
				VideoClient.MessageReceived(mess, ip);
			}
		}
		
        /// <summary>
        /// The outgoing side of the message relay: VideoClient_SendMessage calls this to send
        /// client messages to the server through ClientStatic.CP.
        /// </summary>
        private static void SendMessage(Guid idconf, string param)
		{
            ClientStatic.CP.FaceTime_SendMessage(idconf, param);
		}
#endregion		
    }
}
