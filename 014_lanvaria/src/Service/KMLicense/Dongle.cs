/*
 * Detects a hardware protection key and caches its id and serial in static fields, either by
 * probing on each call or through a background polling thread. CheckExists tries a WIBU key
 * manager first and then a Sent one. On the first key whose id has exactly nine digits, it stores
 * the manager, id and serial, and starts KeyThreadFunc when CycleThread is set. That thread stamps
 * m_LastThreadTick on each pass, re-reads the serial every two seconds, re-reads the id when the
 * serial changes, and clears both on a failed read. CheckActive trusts the cache only while the
 * stamp is under three minutes old, and GetId9, GetId9Int and GetSerial read the cache through it.
 */
namespace lanvaria.Service.KMLicense
{
    using lanvaria;
    using lanvaria.LogServer;
    using lanvaria.Objects;
    using lanvaria.Service;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Web.Configuration;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Sockets;
    using System.Management;


    public class Dongle
    {
        /// <summary>
        /// Never set anywhere in this class, so each WaitOne on it in KeyThreadFunc returns after
        /// its full timeout and acts as a sleep.
        /// </summary>
        private static ManualResetEvent m_StopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Serial of the key last accepted; 0 means no key is known.
        /// </summary>
        private static int m_KeySerial = 0;
        /// <summary>
        /// Id of the key last accepted; 0 means no key, which GetId9 turns into an empty string and
        /// CheckExists treats as absent.
        /// </summary>
        private static int m_KeyId = 0;

        /// <summary>
        /// Selects polling mode: when true, CheckExists starts KeyThreadFunc after a successful
        /// probe and the getters answer from the cache while the thread is alive; clearing it makes
        /// the thread leave its loop after the current pass.
        /// </summary>
        private static bool m_CycleThread = false;

        public static bool CycleThread
        {
            get { return Dongle.m_CycleThread; }
            set { Dongle.m_CycleThread = value; }
        }

        /// <summary>
        /// Environment.TickCount at the start of the last polling pass, kept as uint so now minus
        /// this value stays right across the TickCount wrap; e.g. a stamp of 4294967000 and a now
        /// of 200 give 496 ms.
        /// </summary>
        private static uint m_LastThreadTick = 0;
        /// <summary>
        /// True from the moment a polling thread is started until KeyThreadFunc's finally block
        /// runs.
        /// </summary>
        private static bool m_ThreadActive = false;
        /// <summary>
        /// Set by CheckExists when polling mode finds no live thread; afterwards GetId9Int and
        /// GetSerial return 0 instead of probing while the thread stays inactive.
        /// </summary>
        private static bool m_FirstCheck = false;

        /// <summary>
        /// Key manager chosen by the last successful CheckExists; KeyThreadFunc reads through it
        /// and treats null as a failed read.
        /// </summary>
        private static IKeyManager m_KM = null;
        private static Thread m_kt = null;

        #region constructor
        private Dongle()
        {
        }
        #endregion

        /// <summary>
        /// True only when a polling thread is flagged active and its last pass began within three
        /// minutes; e.g. a stamp 170000 ms old passes, one 190000 ms old fails the 180000 ms limit.
        /// </summary>
        private static bool CheckActive()
        {
            int activeTimeoutMilliseconds = 3 * 60 * 1000;

            uint now = (uint)Environment.TickCount;
            uint ticks = now - m_LastThreadTick;
            
            // Comparing the uint difference with an int widens both to long, so the unsigned
            // elapsed time is what gets compared.
            if (ticks > activeTimeoutMilliseconds || !m_ThreadActive)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true when the polling thread is flagged active and was stamped within timeout
        /// milliseconds. Otherwise it aborts and joins any flagged thread, starts a fresh
        /// KeyThreadFunc and returns false. The new thread's first pass refreshes the stamp, so a
        /// later call can return true.
        /// </summary>
        public static bool CheckActiveStart(int timeout)
        {
            uint now = (uint)Environment.TickCount;
            uint ticks = now - m_LastThreadTick;

            if (ticks > timeout || !m_ThreadActive)
            {
                // Start new case

                if (m_ThreadActive)
                {
                    // abort
                    m_kt.Abort();
                    m_kt.Join();
                }

                // Raised before Start; the new thread clears it in its finally block when it ends.
                m_ThreadActive = true;
                m_kt = new Thread(KeyThreadFunc);
                m_kt.IsBackground = true;
                m_kt.Start();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polling loop run on a background thread. Each pass reads the key serial through m_KM and
        /// updates m_KeyId and m_KeySerial. The local other_can_work is never set true here, so
        /// only clearing CycleThread or an exception ends the loop.
        /// </summary>
        private static void KeyThreadFunc()
        {
            try
            {
                bool other_can_work = false;
                while (other_can_work == false && Dongle.CycleThread)
                {
                    // Stamped at the start of every pass so CheckActive sees the thread alive; a
                    // pass that blocks in m_KM calls for over three minutes makes the cache count
                    // as stale.
                    m_LastThreadTick = (uint)Environment.TickCount;

                    int ec = 0;
                    uint runc = 0;

                    if (m_KM == null)
                    {
                        Log.Write("KEYM is null!!");
                        // Any code other than EC_OK routes this pass to the lost-key branch below.
                        ec = 0xff;
                    }
                    else
                    {
                        // check device
                        ec = m_KM.ReadSerial(out runc);

                        // Recovery ladder: a failed serial read forces a license check and
                        // retries. If that still fails, the manager is reinitialised and read once
                        // more. Only the last result reaches the check below.
                        if (ec != (int)ECode.EC_OK)
                        {
                            // ошибка. возможно ключ был отключен.
                            // что бы не переписывать логику - форсируем проверку
                            // лицензии, чтобы определить подключен ли ключ.
                            ec = m_KM.GetLicense();

                            if (ec == (int)ECode.EC_OK)
                            {
                                // пробуем еще раз почитать серийник
                                ec = m_KM.ReadSerial(out runc);
                            }
                        }

                        if (ec != (int)ECode.EC_OK)
                        {
                            // возможно старые драйвера
                            ec = m_KM.InitFirstCall();
                            if (ec == (int)ECode.EC_OK)
                            {
                                ec = m_KM.ReadSerial(out runc);
                            }
                        }
                    }

                    if (ec == (int)ECode.EC_OK)
                    {
                        // The id is re-read only when the serial differs from the cached one, so
                        // an unchanged key costs one serial read per pass.
                        if (runc != m_KeySerial)
                        {
                            uint kid;
                            // The cell holding the id depends on the manager's DsnN; for any other
                            // value no id is read and m_KeyId keeps its previous value.
                            switch (m_KM.DsnN)
                            {
                                case 1:
                                    ec = m_KM.ReadInt(131100, out kid);
                                    if (ec != (int)ECode.EC_OK)
                                    {
                                        m_KeyId = 0;
                                    }
                                    else
                                    {
                                        m_KeyId = (int)kid;
                                    }
                                    break;
                                case 2:
                                     ec = m_KM.ReadInt(131080, out kid);
                                    if (ec != (int)ECode.EC_OK)
                                    {
                                        m_KeyId = 0;
                                    }
                                    else
                                    {
                                        m_KeyId = (int)kid;
                                    }
                                    break;
                                case 5:
                                    ec = m_KM.ReadInt(8, out kid);
                                    if (ec != (int)ECode.EC_OK)
                                    {
                                        m_KeyId = 0;
                                    }
                                    else
                                    {
                                        m_KeyId = (int)kid;
                                    }
                                    break;
                            }

                            // The serial is adopted only with a nonzero id, so after a failed id
                            // read m_KeySerial still differs from runc and the next pass retries
                            // the id read.
                            if (m_KeyId != 0)
                            {
                                m_KeySerial = (int)runc;
                            }

                            Log.Write(string.Format("Обнаружен ключ защиты: {0}", m_KeyId));
                        }
                   }
                    else
                    {
                        Log.Write(string.Format("Потеряна связь с ключом защиты: {0}", m_KeyId));
                        // Both are cleared so the getters report no key and the next successful
                        // serial read counts as a new key.
                        m_KeyId = 0;
                        m_KeySerial = 0;

                        // suspend if ERROR
                        m_StopEvent.WaitOne(58000, false);
                    }

                    // suspend
                    m_StopEvent.WaitOne(2000, false);
                }

            }
            finally
            {
                // Runs on normal exit, on an exception and on abort, so CheckActive turns false
                // and CheckActiveStart or CheckExists can start a new thread.
                m_ThreadActive = false;
            }

        }

        #region справочные методы

        /// <summary>
        /// Проверить наличие ключа защиты
        /// </summary>
        /// <returns></returns>
        static public bool CheckExists()
        {
            // первый проверяем активность потока
            if (m_CycleThread)
            {
                // In polling mode a live thread answers from the cache with no hardware access:
                // true only when a nonzero key id is cached.
                if (CheckActive())
                {
                    if (m_KeyId != 0) return true;
                    return false;
                }

                // так как мы юзаем работу с потоком - возвращаем false
                // если нет активности и говорим что надо подождать проверки
                m_FirstCheck = true;
            }

            // Direct probe, reached when polling is off or the thread is inactive. Pass 0 tries a
            // WIBU key and pass 1 a Sent key. The first pass yielding a nine-digit id stores the
            // manager, id and serial, starts the polling thread in polling mode and returns true.
            // A failed step continues to the next pass, and exceptions are logged.
            int ec = 0;

            // The WIBU path reads no serial, so it caches runc as 0; a later nonzero serial read
            // by the polling thread then differs and triggers an id re-read.
            uint first = 0, kid = 0, runc = 0;
            for (int i = 0; i < 2; ++i)
            {
                switch (i)
                {
                    case 0:
                        // Вибу!

                        try
                        {
                            // When ServiceChecker.CheckWibu reports false, continue skips straight
                            // to the Sent pass.
                            if (!ServiceChecker.CheckWibu()) continue;

                            IKeyManager kw = new KeyManagerWIBU();

                            ec = kw.GetLicense();
                            if (ec != (int)ECode.EC_OK) continue;

                            ec = kw.ReadDesignId(out first);
                            if (ec != (int)ECode.EC_OK) continue;

                            ec = kw.ReadInt(8, out kid);
                            if (ec != (int)ECode.EC_OK) continue;

                            // Accepts ids from 100000000 to 999999999, exactly nine decimal
                            // digits, which GetId9 returns as text.
                            if (kid > 99999999 && kid < 1000000000)
                            {
                                m_KM = kw;
                                m_KeyId = (int)kid;
                                m_KeySerial = (int)runc;

                                // In polling mode a KeyThreadFunc is started here to keep the
                                // cached values current.
                                if (m_CycleThread)
                                {
                                    m_ThreadActive = true;
                                    m_kt = new Thread(KeyThreadFunc);
                                    m_kt.IsBackground = true;
                                    m_kt.Start();
                                }
                                return true;
                            }
                            else continue;

                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                        }
                        // Reached only after a logged exception; it leaves the switch and the loop
                        // goes on to the next pass.
                        break;
                    case 1:
                        // Sent!

                        try
                        {
                            IKeyManager ks = new KeyManagerSent();

                            // The Sent manager needs InitApi and then InitFirstCall to succeed
                            // before any read.
                            ec = ks.InitApi();
                            if (ec != (int)ECode.EC_OK) continue;
                            ec = ks.InitFirstCall();
                            if (ec != (int)ECode.EC_OK) continue;

                            // Only DsnN 1 and 2 read anything; for other values kid keeps its
                            // earlier value, and the range check below rejects 0.
                            switch (ks.DsnN)
                            {
                                case 1:
                                    ec = ks.ReadSerial(out runc);
                                    if(ec != (int)ECode.EC_OK) continue;
                                    ec = ks.ReadInt(131100, out kid);
                                    if (ec != (int)ECode.EC_OK) continue;
                                    ec = ks.ReadInt(65546, out first);
                                    if (ec != (int)ECode.EC_OK) continue;
                                    break;

                                case 2:
                                    ec = ks.ReadSerial(out runc);
                                    if (ec != (int)ECode.EC_OK) continue;
                                    ec = ks.ReadInt(131080, out kid);
                                    if (ec != (int)ECode.EC_OK) continue;
                                    ec = ks.ReadInt(65546, out first);
                                    if (ec != (int)ECode.EC_OK) continue;
                                    break;

                                default:
                                    break;

                            }

                            if (kid > 99999999 && kid < 1000000000)
                            {
                                m_KM = ks;
                                m_KeyId = (int)kid;
                                m_KeySerial = (int)runc;

                                if (m_CycleThread)
                                {
                                    m_ThreadActive = true;
                                    m_kt = new Thread(KeyThreadFunc);
                                    m_kt.IsBackground = true;
                                    m_kt.Start();
                                }
                                return true;
                            }
                            else continue;

                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                        }

                        break;
                }
            }

            // Both passes failed; the cached id, serial and manager are left as they were.
            return false;
        }

        /// <summary>
        /// Получить id ключа
        /// </summary>
        /// <returns></returns>
        static public string GetId9()
        {
            // Maps the no-key value 0 to an empty string; e.g. an id of 123456789 gives
            // "123456789".
            int id = GetId9Int();
            return id == 0 ? "" : id.ToString();
        }

        /// <summary>
        /// Получить id ключа
        /// </summary>
        /// <returns></returns>
        static public int GetId9Int()
        {
            // In polling mode a live thread answers from the cache. Otherwise it returns 0 once
            // m_FirstCheck is set, or probes through CheckExists.
            if (m_CycleThread)
            {
                if (CheckActive())
                {
                    return m_KeyId==0 ? 0 : m_KeyId;
                }
                else
                {
                    if (m_FirstCheck) return 0;

                    // This CheckExists call sets m_FirstCheck itself, so while the thread stays
                    // inactive this probe runs at most once from here.
                    if (CheckExists())
                    {
                        return m_KeyId;
                    }
                    return 0;
                }
            }
            else
            {
                // Without polling, every call probes the hardware through CheckExists.
                if (CheckExists())
                {
                    return m_KeyId;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same decision path as GetId9Int, but it returns the cached serial instead of the id.
        /// </summary>
        static public int GetSerial()
        {
            if (m_CycleThread)
            {
                if (CheckActive())
                {
                    return m_KeySerial == 0 ? 0 : m_KeySerial;
                }
                else
                {
                    if (m_FirstCheck) return 0;

                    if (CheckExists())
                    {
                        return m_KeySerial;
                    }

                    return 0;
                }
            }
            else
            {
                if (CheckExists())
                {
                    return m_KeySerial;
                }

                return 0;
            }
        }

        #endregion
    }
}
