/*
 * Runs a repeated file-mixing load test configured from app settings, logging throughput and
 * process memory. TestMixer creates the shared log, stop event and counter, starts a reporting
 * thread and the HAL service, then launches worker threads that each loop on Mix until the stop
 * event is set. The log must exist before TimerFunc starts, because TimerFunc writes to it
 * straight away.
 */
using System;
using System.IO;
using System.Threading;
using lanvaria.Classes;
using lanvaria.LogServer.Object;
using lanvaria.Objects;
using lanvaria.Service;
using System.Diagnostics;

namespace lanvaria.HAL.App
{
    public class Testers
    {
        private static LogObject m_Log = null;
        private static ManualResetEvent m_StopEvent = null;
        private static int m_Counter = 0;

        public static void TestMixer()
        {
            m_StopEvent = new ManualResetEvent(false);

            string mixFile1 = AppConfiguration.AppSettings["MixFile1"].IsNullString("");
            string mixFile2 = AppConfiguration.AppSettings["MixFile2"].IsNullString("");
            int thCount = AppConfiguration.AppSettings["MixThreadCount"].IsNullInt(10);

            // MixFile1 is required, and the test ends silently without it; MixFile2 is optional,
            // since Mix falls back to one input.
            if (!File.Exists(mixFile1))
            {
                return;
            }

            m_Log = new LogObject();
            m_Log.SetDirs(Path.GetDirectoryName(mixFile1), "Log", "log_", "", "", "");
            m_Log.Write("TEST MIXER STARTED");

            ResourceCounter.StartThread(new ThreadStart(TimerFunc));

            m_StopEvent.WaitOne(1000);

            HALServerSvc.StartService("", "");
            HALServerSvc.BeginWork();

            for (int i = 0; i < thCount; i++)
            {
                CommonHandler method = new CommonHandler(Mix);
                ResourceCounter.StartThread(method, new object[] { i, mixFile1, mixFile2 });
            }

            // Blocks the caller until the stop event is set.
            m_StopEvent.WaitOne();

        }

        private static void Mix(object[] param)
        {
            int num = (int)param[0];
            string mixFile1 = (string)param[1];
            string mixFile2 = (string)param[2];

            string[] files = new string[] { mixFile1, mixFile2 };
            if (!File.Exists(mixFile2))
            {
                files = new string[] { mixFile1 };
            }

            string sDir = Path.GetDirectoryName(mixFile1);
            // Each worker writes its own output file, so workers never overwrite each other's
            // results; for example, worker 7 writes target007.mp3.
            string sTarget = Path.Combine(sDir, String.Format("target{0:000}.mp3", num));

            // WaitOne(0) only checks the stop event without blocking, so the loop mixes as fast as
            // it can.
            while (!m_StopEvent.WaitOne(0))
            {
                if (File.Exists(sTarget)) { File.Delete(sTarget); }

                bool res = HALServerSvc.MixFiles(sTarget, files, HALMixMode.GetAllAsSound, HALMixCodec.Mp3);

                if (!res)
                {
                    m_Log.Write("ERROR!");
                }

                IncrementCounter();
            }
        }

        private static void IncrementCounter()
        {
            // Interlocked keeps increments from concurrent workers from being lost.
            Interlocked.Increment(ref m_Counter);
        }
        public static int GetCounter()
        {
                return m_Counter;
        }

        public static int GetVirtual()
        {
            Process thisProc = Process.GetCurrentProcess();
            long mem = thisProc.VirtualMemorySize64;
            // For example, 2147483648 bytes gives 2048 MB.
            long mb = mem / 1024 / 1024;
            return (int)mb;
        }

        public static void TimerFunc()
        {
            // The do-while logs once straight away, then every ten seconds until stopped.
            do
            {
                int count = GetCounter();
                int virt = GetVirtual();
                m_Log.Write(String.Format("count = {0}, virt = {1} MB", count, virt));
            }
            while (! m_StopEvent.WaitOne(10000));
        }

    }
}
