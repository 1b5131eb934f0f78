/*
 * Runs incoming conference messages through one background worker thread. Start calls the
 * subclass's start and then launches the worker. MessageReceived parses text into a VConfMessage
 * and enqueues it, and the worker wakes on a ManualResetEvent, drains the queue and hands each
 * message to processMessage. Replies go out through sendMessage, which raises SendMessage with the
 * message text. Stop signals the worker, waits for it to finish and then calls the subclass's
 * stop.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;

namespace lanvaria.VideoConf.Common
{
    public abstract class VideoConfBaseObject
    {
        public delegate void SendMessageHandler(string conferenceId, string userId, string message);
        public event SendMessageHandler SendMessage;

        public bool Start(string logPath, string traceFlags, bool copyFlagsToHal)
        {
            Log.Write("", "Start -- ");
            // Проверяем, запущен ли объект. Если запущен, то дальше нет смысла продолжать.
            if (m_started)
            {
                // A second Start is a no-op that reports success, and the log path and flags
                // passed to it are ignored.
                return true;
            }

            // Запускаем объект. Если запуск не удался, то нет смысла продолжать работу
            if (!start(logPath, traceFlags, copyFlagsToHal))
            {
                return false;
            }

            // Cleared before m_started becomes true, so nothing queued in an earlier run survives.
            m_msgQueue.Clear();

            m_stopping = false;
            m_event = new ManualResetEvent(false);
            m_workerThread = new Thread(ThreadProc);
            m_workerThread.IsBackground = true;
            m_workerThread.Start();

            // Set last, because enqueueMessage discards messages until the worker and event exist.
            m_started = true;
            return true;
        }

        public void Stop()
        {
            Log.Write("", "Stop -- ");
            // Set before the event so that the woken worker sees the flag and leaves its loop.
            m_stopping = true; // устанавливаем флаг останова

            if (m_event != null)
            {
                m_event.Set();
            }

            if (m_workerThread != null)
            {
                m_workerThread.Join();
            }
            m_workerThread = null;

            // Runs after Join, so stop() never overlaps processMessage; it is also called when no
            // worker was started.
            stop();

            m_msgQueue.Clear();

            m_started = false;
        } // end of Stop

        public void MessageReceived(String message, IPAddress recvAddress)
        {
            try
            {
                VConfMessage msg = VConfMessage.Parse(message);
                // Text that does not parse gives null and is dropped without a log entry.
                if (msg == null) return;

                LogServer.CommonLog.Write("FaceTime", string.Format("Local interface: {0}", recvAddress));
                msg.RecvAddress = recvAddress;
                enqueueMessage(msg);
            }
            catch (Exception ex)
            {
                Log.Write("", "MessageReceived --\r\n" + ex.ToString());
            }
        } // end of messageReceived

        private void ThreadProc()
        {
            threadStarting();
            while (true)
            {
                m_event.WaitOne();
                // Reset comes before draining, so a message enqueued while draining sets the event
                // again and the next WaitOne returns at once instead of missing it.
                m_event.Reset();
                // Messages still queued at stop time are not processed; they are cleared after
                // threadStopping.
                if (m_stopping)
                    break;

                while (true)
                {
                    VConfMessage msg = dequeueMessage();
                    if (msg == null) break;

                    processMessage(msg);
                }
            }
            threadStopping();
            m_msgQueue.Clear();
        } // end of ThreadProc

        protected void sendMessage(VConfMessage msg)
        {
            Log.Write("", "sendMessage --\r\n" + msg.ToString());
            try
            {
                // The local copy means an unsubscribe between the null check and the call cannot
                // leave a null delegate; the handler runs synchronously on the calling thread.
                SendMessageHandler handler = SendMessage;
                if (handler != null)
                {
                    handler(msg.ConferenceID, msg.UserID, msg.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write("", "sendMessage --EXCEPTION:" + ex.ToString());
            }
        }
        
        protected void enqueueMessage(VConfMessage msg)
        {
            // Messages arriving before Start completes or after Stop finishes are dropped.
            if (m_started)
            {
                lock (m_msgQueue)
                {
                    m_msgQueue.Enqueue(msg);
                }

                m_event.Set();
            }
        } // end of enqueueMessage

        private VConfMessage dequeueMessage()
        {
            VConfMessage msg = null;
            lock (m_msgQueue)
            {
                if (m_msgQueue.Count > 0)
                {
                    msg = (VConfMessage)m_msgQueue.Dequeue();
                }
            }

            return msg;
        } // end of dequeueMessage

        private ManualResetEvent m_event;
        private Thread m_workerThread;
        private Queue m_msgQueue = new Queue();
        /// <summary>
        /// Volatile because Start and Stop write these flags while the worker and message-receiving
        /// threads read them.
        /// </summary>
        private volatile bool m_started = false; // Флаг запуска. если true, то workerThread запущен
        private volatile bool m_stopping = false; // Флаг останова. если true, то надо закончить чтение очереди и завершить workerThread

        abstract protected bool start(string logPath, string traceFlags, bool copyFlagsToHal);

        abstract protected void stop();

        abstract protected void threadStarting();
        
        abstract protected void threadStopping();
        
        abstract protected void processMessage(VConfMessage msg);
    }
}
