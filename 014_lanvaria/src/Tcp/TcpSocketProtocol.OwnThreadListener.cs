/*
 * Runs the reader loop for one connection. It waits on the connection's socket, reads a fixed
 * 40-byte header and then the payload for each frame, and checks the header's check code. Frames
 * are gathered into collectors keyed by query number until a series is complete, then moved to a
 * performed table and passed to QueryPusherFunc. Sync replies go to waiting CSyncWaiter objects,
 * while miss, check and repeat cases go to their handlers on this thread, on new threads or
 * through a writer-thread queue, depending on m_SendSyncThreadMode1. On disconnect or error, the
 * socket is closed, the connection leaves both connection tables and its waiters and performers
 * are cleared.
 */
namespace lanvaria.Tcp
{
  using System;
  using System.Collections;
  using System.Net.Sockets;
  using System.Threading;
  using lanvaria.LogServer;
  using lanvaria.Objects;
  using lanvaria.Service;
  using lanvaria.Tcp.Binary;

  public partial class TcpSocketProtocol
  {
    /// <summary>Socket reading thread. Queue pushing function</summary>
    /// <param name="param">array of 
    /// 0) socket conection</param>
    private void SockListenerFunc1(object[] param)
    {
      // Closing the socket sets this back to null, so the catch block and the finally block close
      // the socket only once between them.
      Socket sock = null;
      // param[0] holds the connection whose socket, collector tables, waiter table and log
      // switches this thread uses for its whole life.
      COkTcpConnection conn = param[0] as COkTcpConnection;
      if (conn.LogTransport || m_LogListener)
        TcpLog.Write(String.Format("Connection! Started in own thread. At start qn:{0}", conn.QueryNum));

      // Both stay null unless writer-thread mode is set; dispatch in WriterThread mode and the
      // finally block depend on them being created just below.
      Queue write_threads = null;
      ManualResetEvent ev_write_threads = null;

      // In WriterThread mode one extra thread is started per connection. SockWriterSyncFunc gets
      // the queue, the event and the debug flag through InvokerParam. This loop enqueues
      // CThreadStartInfo items and sets the event.
      if (m_SendSyncThreadMode1 == ESendSyncThreadMode.WriterThread)
      {
        if (conn.LogDebug || m_LogListener)
          TcpLog.Write("Starting writer thread...");
        write_threads = new Queue();
        ev_write_threads = ResourceCounter.CreateEvent(false);
        var start_info_2 = new ResourceCounter.CThreadStartInfo()
        {
          ModuleLogPoint = "TcpConnection",
          Name = "OktcpWriter",
          Log = m_DoLogThreads,
          InvokerAlternative = new CommonHandler(SockWriterSyncFunc),
          InvokerParam = new object[] { write_threads, ev_write_threads, conn.LogDebug },
          Priority = ThreadPriority.Highest,
        };
        this.StartThreadLimited(start_info_2);
      }

      // Used only to close the socket when the loop ends.
      TcpConnection conn_impl = new TcpConnection();
      sock = conn.sock;
      // последний момент, когда чистили коллекторы и перформ при зависаниях
      uint tickcleared = 0;
      // Для проверки времени тиков прослушка
      uint iter_time_0 = 0;
      // Ticks are unsigned so that differences stay correct when Environment.TickCount wraps:
      // 0x00000100 minus 0xFFFFFF00 gives 0x200, which is 512 ms.
      uint iter_time_1;
      uint iter_time_diff;
      // цикл работы потока
      try
      {
        // The loop ends only by return when the peer closes the connection, or by an exception;
        // both paths reach the finally block.
        while (true)
        {
          // тестовый отсчет
          iter_time_1 = (uint)Environment.TickCount;
          if (m_LogListener)
          {
            // Logs gaps over 1000 ms between passes. Select below waits at most half a second, so
            // a longer gap means time went into cleanup or frame handling. The first pass is
            // skipped because iter_time_0 starts at zero.
            iter_time_diff = iter_time_1 - iter_time_0;
            if (iter_time_diff > 1000)
              if (iter_time_0 != 0)
                TcpLog.Write(String.Format("WARNING! Sock listener thread iteration over {0} ms", iter_time_diff));
            iter_time_0 = iter_time_1;
          }

          // проверяем нужна ли очистка коллекторов и перформед
          if ((uint)((ulong)(iter_time_1 - tickcleared)) > this.m_ClearTimeout)
          {
            // обновление таймаута очистки
            tickcleared = iter_time_1;
            // -----------------------------Коллектора запросов

            if (m_LogDebug)
              TcpLog.Write("-> Checking old series...");
            // This cleanup pass runs once more than m_ClearTimeout ticks have passed since
            // tickcleared. Debug mode logs the counts every time; listener logging logs them only
            // when a table passes 10000 entries.
            if (m_LogDebug)
              TcpLog.Write(String.Format("---- Checking old collectors... querycount:{0}, responsecount:{1}",
                conn.QueryCollectors.Count, conn.ResponseCollectors.Count));
            else if (m_LogListener)
              if (conn.QueryCollectors.Count > 10000 || conn.ResponseCollectors.Count > 10000)
                TcpLog.Write(String.Format(
                  "---- Too much old collectors... querycount:{0}, responsecount:{1}",
                  conn.QueryCollectors.Count, conn.ResponseCollectors.Count));

            // The table is copied to an array before removing anything, because removing from a
            // Hashtable while enumerating it throws; the checks then run on the snapshot.
            DictionaryEntry[] arr = new DictionaryEntry[conn.QueryCollectors.Count];
            conn.QueryCollectors.CopyTo(arr, 0);
            for (int i = 0; i < arr.Length; ++i)
            {
              DictionaryEntry pair = arr[i];
              CDataCollector dc = pair.Value as CDataCollector;
              // A collector whose last frame arrived more than m_HangLifeSpan ago is a stalled
              // partial series and is dropped; later frames for that query number start a new
              // collector.
              uint life = iter_time_1 - dc.TickLastArrive;
              if (life > m_HangLifeSpan)
                conn.QueryCollectors.Remove(pair.Key);
            }
            // Same expiry rule for the collectors of incoming answers.
            arr = new DictionaryEntry[conn.ResponseCollectors.Count];
            conn.ResponseCollectors.CopyTo(arr, 0);
            for (int i = 0; i < arr.Length; ++i)
            {
              DictionaryEntry pair = arr[i];
              CDataCollector dc = pair.Value as CDataCollector;
              uint life = iter_time_1 - dc.TickLastArrive;
              if (life > m_HangLifeSpan)
                conn.ResponseCollectors.Remove(pair.Key);
            }

            // -----------------------Перформед

            if (m_LogDebug)
              TcpLog.Write(String.Format("---- Checking old performed... querycount:{0}, responsecount:{1}",
                conn.PerformedQueries.Count, conn.PerformedResponses.Count));
            else if (m_LogListener)
              if (conn.PerformedQueries.Count > 10000 || conn.PerformedResponses.Count > 10000)
                TcpLog.Write(String.Format(
                  "---- Too much old performed... querycount:{0}, responsecount:{1}",
                  conn.PerformedQueries.Count, conn.PerformedResponses.Count));

            arr = new DictionaryEntry[conn.PerformedQueries.Count];
            conn.PerformedQueries.CopyTo(arr, 0);
            for (int i = 0; i < arr.Length; ++i)
            {
              DictionaryEntry pair = arr[i];
              CSeriesInfo si = pair.Value as CSeriesInfo;
              // Series still being processed are kept whatever their age; the others expire once
              // more than m_PerformedLifeSpan ticks have passed since ticklastping.
              if (si.queryinprocess)
                continue;
              uint life = iter_time_1 - si.ticklastping;
              if (life > m_PerformedLifeSpan)
              {
                // Keys are boxed long query numbers, so the key is unboxed as long and boxed again
                // as long, which keeps Hashtable equality matching.
                long key = (long)pair.Key;
                conn.PerformedQueries.Remove(key);
              }
            }
            // Same expiry rule for performed responses.
            arr = new DictionaryEntry[conn.PerformedResponses.Count];
            conn.PerformedResponses.CopyTo(arr, 0);
            for (int i = 0; i < arr.Length; ++i)
            {
              DictionaryEntry pair = arr[i];
              CSeriesInfo si = pair.Value as CSeriesInfo;
              if (si.queryinprocess)
                continue;
              uint life = iter_time_1 - si.ticklastping;
              if (life > m_PerformedLifeSpan)
              {
                long key = (long)pair.Key;
                conn.PerformedResponses.Remove(key);
              }
            }

            if (m_LogDebug)
              TcpLog.Write("<- Old series checked");
          }

          // вычитываем данные

          ArrayList read_sock = new ArrayList();
          read_sock.Add(sock);
          // Waits up to 500000 microseconds (0.5 s). On timeout Select empties the list and the
          // loop goes round again, which lets the cleanup pass run on idle connections.
          Socket.Select(read_sock, null, null, 500000);
          if (read_sock.Count > 0)
          {
            // Every frame starts with a 40-byte header. It is read in a loop because Receive may
            // return fewer bytes than asked for.
            byte[] bytes1 = new byte[40];
            int readtotal = 0;
            while (readtotal < 40)
            {
              // A zero-byte read means the peer closed the connection. Return leaves the loop, and
              // the finally block tears the connection down.
              int read = sock.Receive(bytes1, readtotal, 40 - readtotal, SocketFlags.None);
              // соединение оборвано
              if (read == 0)
              {
                if (conn.LogDebug)
                  TcpLog.Write("@<--- 0 received");
                return;
              }

              readtotal += read;
              if (conn.LogDebug)
                TcpLog.Write(String.Format("            read header cycle. read:{0}, totalread:{1}, toread:{2}",
                  read, readtotal, 40));
            }

            if (bytes1.Length >= 40)
            {
              // Header layout in machine byte order: 0 proto (2 bytes), 2 frame size including
              // header, 6 frame index, 10 frame count, 14 total query size, 18 query number (8
              // bytes), 26 query type, 27 priority, 28 iteration, 29 archivator, 30 message type,
              // 31 flags, 32 reserve, 36 checksum.
              short proto = BitConverter.ToInt16(bytes1, 0);
              int pframesize = BitConverter.ToInt32(bytes1, 2);
              int pframeindex = BitConverter.ToInt32(bytes1, 6);
              int pframecount = BitConverter.ToInt32(bytes1, 10);
              int pquerysize = BitConverter.ToInt32(bytes1, 14);
              // The unsigned value is reinterpreted as long, and every table lookup below uses
              // this long as the key.
              long querynum = (long)BitConverter.ToUInt64(bytes1, 18);
              // enums
              EQueryType querytype = (EQueryType)bytes1[26];
              byte transpriority = bytes1[27];
              byte iteration = bytes1[28];
              byte archivator = bytes1[29];
              ETcpMsgType msgtype = (ETcpMsgType)bytes1[30];
              byte msgflags = bytes1[31];
              int reserve = BitConverter.ToInt32(bytes1, 32);
              uint checksum = BitConverter.ToUInt32(bytes1, 36);
              // контрольная сумма
              uint checkcode = 0;
              // The check code covers only header bytes 0 to 35, so the checksum field itself is
              // left out. Proto 8793 uses the first four bytes of an MD5 of those bytes; any other
              // value uses CRC32, though only 8793 and 8794 are accepted below.
              switch (proto)
              {
                case 8793:
                  byte[] math_crc = Crypt.GetMD5Bytes(bytes1, 0, 36);
                  checkcode = BitConverter.ToUInt32(math_crc, 0);
                  break;
                case 8794:
                default:
                  checkcode = Crypt.GetCRC32(bytes1, 0, 36);
                  break;
              }
              // подсчитать кол-во оставшихся байтов
              int bytetoread = pframesize - 40;
              // подсчитать есть ли еще данные в очереди
              int avail = sock.Available;

              // bytetoread is the payload length, since pframesize counts the header: a frame size
              // of 1064 gives 1024 payload bytes. avail is only what the socket had buffered at
              // the moment of the header read.
              if (conn.LogDebug)
                TcpLog.Write(String.Format(
                  "        @<--- Pack received. proto:{0}, qn:{1}, type:{2}, iter:{3}, qsize:{4}, pack:{5}, psize:{6}, packs:{7}. Available:{8}, toread:{9}. CheckSum:{10}, CheckCode:{11}",
                  proto, querynum, querytype, iteration, pquerysize, pframeindex, pframesize, pframecount, avail, bytetoread, checksum, checkcode));

              // Only proto 8793 and 8794 frames are processed; any other value falls to the
              // default case, which drops the buffered bytes.
              switch (proto)
              {
                case 8793:
                case 8794:
                  // проверяем совпадение контрольной суммы
                  if (checksum != checkcode)
                  {
                    if (conn.LogTransportErrors)
                      TcpLog.Write(String.Format(
                        "          CheckSum invalid. qn:{0}", querynum));
                    // вычитываем пакет без дальнейшей обработки - данные битые
                    bytes1 = new byte[avail];
                    // After a bad check code the header can't be trusted to give the payload
                    // length. The bytes buffered at this moment are read and thrown away, and the
                    // loop resumes with the next header read.
                    sock.Receive(bytes1);
                  }
                  else if (bytetoread < 0)
                  {
                    // A frame size under 40 would give a negative payload length, so it is handled
                    // like a bad check code.
                    if (conn.LogTransportErrors)
                      TcpLog.Write(String.Format(
                        "          Frame size invalid. qn:{0}, psize:{1}", querynum, pframesize));
                    // вычитываем пакет без дальнейшей обработки - размер кадра неверный
                    bytes1 = new byte[avail];
                    sock.Receive(bytes1);
                  }
                  else
                  {
                    // ProtoV1, ProtoV2 - запоминаем протокол оппозитной стороны
                    conn.OppositeProto = proto;
                    // сколько байт прочитано из текущих даннных
                    int totalread = 0;
                    // читать данные (буфер растет по мере фактического поступления байтов)
                    const int read_chunk = 65536;
                    // The buffer starts at the smaller of the payload length and 64 KiB, then
                    // doubles each time it fills, capped at the payload length. A large declared
                    // size is thus allocated only as bytes arrive: for 200000 bytes it goes 65536,
                    // 131072, then 200000. A zero-length payload gives an empty array and skips
                    // the loop.
                    bytes1 = new byte[Math.Min(bytetoread, read_chunk)];
                    while (totalread < bytetoread)
                    {
                      if (totalread == bytes1.Length)
                      {
                        byte[] grown = new byte[(int)Math.Min((long)bytetoread, (long)bytes1.Length * 2)];
                        Buffer.BlockCopy(bytes1, 0, grown, 0, totalread);
                        bytes1 = grown;
                      }
                      // A zero read in the middle of a payload also means the peer closed the
                      // connection.
                      int read = sock.Receive(bytes1, totalread, bytes1.Length - totalread, SocketFlags.None);
                      // соединение оборвано
                      if (read == 0)
                        return;

                      totalread += read;
                      if (conn.LogDebug)
                        TcpLog.Write(String.Format("            read cycle. read:{0}, totalread:{1}, toread:{2}",
                          read, totalread, bytetoread));
                    }

                    if (conn.LogDebug)
                      if (bytetoread > 0)
                      {
                        // Debug aid: logs the first and last 32-bit words of the payload, for
                        // matching against the sender's log.
                        uint first_int = 0, last_int = 0;
                        if (bytes1.Length >= 4)
                          first_int = BitConverter.ToUInt32(bytes1, 0);
                        if (bytes1.Length >= 4)
                          last_int = BitConverter.ToUInt32(bytes1, bytes1.Length - 4);
                        TcpLog.Write(String.Format(
                          "          read packet: {0} bytes. qn:{1}, pack:{2}. StartInt:{3}, EndInt:{4}",
                          totalread, querynum, pframeindex, first_int, last_int));
                      }

                    // текущее время
                    uint curtick = (uint)Environment.TickCount;

                    // The query type picks the tables this frame uses: query-side or answer-side
                    // collectors and performed entries, or none for sync replies.
                    Hashtable work_collectors = null;
                    Hashtable work_performs = null;
                    bool isSynchronizeSeries1 = false;
                    bool isSynchronizeSeries2 = false;
                    bool checkonly = false;
                    bool answeronly = false;
                    EQueryType logicaltype = querytype;
                    switch (logicaltype)
                    {
                      case EQueryType.Method:
                      case EQueryType.MethodOneWay:
                      case EQueryType.Get:
                      case EQueryType.Set:
                        work_collectors = conn.QueryCollectors;
                        work_performs = conn.PerformedQueries;
                        // answeronly marks the last frame of a series by its index: with
                        // pframecount 3, frame index 2 sets it. Reaching it while frames are still
                        // missing leads to a miss report below.
                        answeronly = pframeindex == pframecount - 1;
                        break;
                      case EQueryType.Answer:
                        work_collectors = conn.ResponseCollectors;
                        work_performs = conn.PerformedResponses;
                        answeronly = pframeindex == pframecount - 1;
                        break;
                      // Sync replies skip the collectors and go straight to the CSyncWaiter
                      // registered for this query number.
                      case EQueryType.SyncQueryNormal:
                      case EQueryType.SyncQueryMissed:
                      case EQueryType.SyncAnswerNormal:
                      case EQueryType.SyncAnswerMissed:
                      case EQueryType.SyncCheckAnswerOk:
                      case EQueryType.SyncCheckAnswerErr:
                        // синхронизация
                        isSynchronizeSeries1 = true;
                        break;
                      // SyncCheckQuery and QueryAbort look up the performed query entry and go to
                      // QueryCheckFunc.
                      case EQueryType.SyncCheckQuery:
                      case EQueryType.QueryAbort:
                        work_performs = conn.PerformedQueries;
                        isSynchronizeSeries1 = true;
                        isSynchronizeSeries2 = true;
                        break;
                      // Final packets only check state. They add no frame to a collector, and a
                      // series with gaps or with no collector is reported as missed.
                      case EQueryType.QueryFinal:
                        work_collectors = conn.QueryCollectors;
                        work_performs = conn.PerformedQueries;
                        checkonly = true;
                        break;
                      case EQueryType.AnswerFinal:
                        work_collectors = conn.ResponseCollectors;
                        work_performs = conn.PerformedResponses;
                        checkonly = true;
                        break;
                      // Unknown types are skipped. The payload has already been read, so the
                      // stream stays at a frame boundary; continue inside the switch restarts the
                      // while loop.
                      default:
                        if (conn.LogTransportErrors)
                          TcpLog.Write(String.Format(
                            "          Unknown packet type: {0}. qn:{1}", querytype, querynum));
                        continue;
                    }

                    // ответ на синхронизацию
                    if (isSynchronizeSeries1)
                    {
                      if (isSynchronizeSeries2)
                      {
                        // The lookup yields null when the query has no performed entry, and that
                        // null is passed on in kwargs3 as it is.
                        var serinfo = work_performs[querynum] as CSeriesInfo;

                        CAsyncThreadParam kwargs3 = new CAsyncThreadParam();
                        kwargs3.conn = conn;
                        kwargs3.querytype = querytype;
                        kwargs3.querynum = querynum;
                        kwargs3.iteration = iteration;
                        kwargs3.coll = null;
                        kwargs3.serinfo = serinfo;
                        kwargs3.priority = transpriority;
                        kwargs3.archivator = archivator;
                        kwargs3.msgtype = msgtype;

                        if (conn.LogDebug)
                          TcpLog.Write("    To Check");
                        // Dispatch by m_SendSyncThreadMode1. Reader calls the handler on this
                        // thread, so the next frame waits for it. Async starts a new limited
                        // thread at the frame's priority. WriterThread queues the start info for
                        // the writer thread under the queue's SyncRoot lock and sets its event.
                        // The same pattern recurs for every handler below, and any other mode
                        // value dispatches nothing.
                        switch (this.m_SendSyncThreadMode1)
                        {
                          case ESendSyncThreadMode.Reader:
                            this.QueryCheckFunc(new object[] { (object)kwargs3 });
                            break;
                          case ESendSyncThreadMode.Async:
                            var start_info = new ResourceCounter.CThreadStartInfo()
                            {
                              ModuleLogPoint = "TcpConnectionQuery",
                              Name = "TcpConnectionQuery",
                              Log = this.m_DoLogThreads,
                              InvokerAlternative = new CommonHandler(QueryCheckFunc),
                              InvokerParam = new object[] { kwargs3 },
                              Priority = (ThreadPriority)transpriority,
                            };
                            this.StartThreadLimited(start_info);
                            break;
                          case ESendSyncThreadMode.WriterThread:
                            var start_info2 = new ResourceCounter.CThreadStartInfo()
                            {
                              ModuleLogPoint = "TcpConnectionQuery",
                              Name = "TcpConnectionQuery",
                              Log = this.m_DoLogThreads,
                              InvokerAlternative = new CommonHandler(QueryCheckFunc),
                              InvokerParam = new object[] { kwargs3 },
                              Priority = (ThreadPriority)transpriority,
                            };
                            // write_threads is non-null here only because this same mode started
                            // the writer thread at the top.
                            lock (write_threads.SyncRoot)
                            {
                              write_threads.Enqueue(start_info2);
                              ev_write_threads.Set();
                            }
                            break;
                        }

                        // This break leaves the protocol switch, which ends handling of this
                        // frame.
                        break;
                      }

                      CSyncWaiter semaph;
                      try
                      {
                        // A missing or already disposed waiter means the requester is no longer
                        // waiting, so the reply is dropped.
                        semaph = conn.SyncWaiters[querynum] as CSyncWaiter;
                        // запрос закрыт
                        if (semaph == null || semaph.isDisposed)
                          continue;

                        semaph.synctype = querytype;
                        // A new payload buffer is allocated for every frame, so the waiter keeps
                        // this array untouched after the loop moves on.
                        semaph.syncdata = bytes1;
                        // The type and data are set before the event, so they are already in place
                        // when the waiting thread wakes.
                        semaph.SetEvent();
                        if (conn.LogDebug)
                          TcpLog.Write(
                            String.Format(
                              "    SyncWaiter.Set [{0}], qn:{1}",
                              Utils.GetWaitHandle(semaph.mresync).ToInt32(),
                              querynum));
                      }
                      catch (Exception exc)
                      {
                        // Errors while handing a reply to a waiter are only logged, so one bad
                        // waiter doesn't end the connection.
                        if (conn.LogDebug)
                          TcpLog.Write(exc.ToString());
                      }
                      continue;
                    }
                    // конец обработки синхронизации

                    // индификатор серии
                    CDataCollector coll = null;
                    // Both lookups use the long query number; a key that isn't present yields
                    // null.
                    coll = work_collectors[querynum] as CDataCollector;

                    CSeriesInfo serinfo1 = work_performs[querynum] as CSeriesInfo;
                    bool isPerformed = serinfo1 == null ? false : true;

                    // ищем подходящий
                    if (!checkonly && !isPerformed)
                    {
                      // Frames are stored only for ordinary data frames of a series that isn't
                      // performed yet. Frames for a performed series are not stored, so a repeated
                      // series isn't built twice.
                      if (coll == null)
                      {
                        // The first frame to arrive creates the collector and fixes its frame
                        // count, total size, priority and protocol; later frames with the same
                        // query number reuse it.
                        coll = new CDataCollector();
                        coll.PacketCount = pframecount;
                        coll.QueryNum = querynum;
                        coll.QuerySize = pquerysize;
                        coll.QueryPriority = transpriority;
                        coll.TickFirstArrive = curtick;
                        coll.Proto = proto;
                        // Stored under the boxed long query number, so later lookups with the same
                        // long value match.
                        work_collectors[(object)querynum] = coll;
                      }

                      // обновить таймаут последнего прихода пакета
                      coll.TickLastArrive = curtick;

                      CDataPacket packet = new CDataPacket();
                      packet.PacketNum = pframeindex;
                      packet.PacketSize = bytetoread;
                      packet.TickArrive = curtick;
                      packet.QueryNum = querynum;
                      packet.Bytes = bytes1;
                      coll.Packets.Add(packet);
                      // Completion is counted on PacketsHash, keyed by frame index, so a duplicate
                      // frame overwrites its slot rather than counting twice, while Packets keeps
                      // both copies.
                      coll.PacketsHash[pframeindex] = packet;
                    }

                    if (conn.LogDebug)
                      TcpLog.Write(String.Format(
                        "          collnull:{0}, hashfull:{1}, islast:{2}, isfinal:{3}, isperf:{4}",
                        coll == null, coll != null ? coll.PacketsHash.Count == coll.PacketCount : false,
                        answeronly, checkonly, isPerformed));

                    // создать параметры потока
                    CAsyncThreadParam kwargs = new CAsyncThreadParam();
                    kwargs.conn = conn;
                    kwargs.querytype = querytype;
                    kwargs.querynum = querynum;
                    kwargs.iteration = iteration;
                    kwargs.coll = coll;
                    kwargs.serinfo = serinfo1;
                    kwargs.priority = transpriority;
                    kwargs.archivator = archivator;
                    kwargs.msgtype = msgtype;

                    // A null collector here means either the series is already performed or a
                    // final packet arrived for a query with no collector.
                    if (coll == null)
                    {
                      // For a performed series, a frame whose iteration is higher than
                      // iterationsync is handled once as a repeat by QueryNormalFunc. With
                      // iterationsync 2, a frame at iteration 3 is handled and 3 is stored, and a
                      // second iteration-3 frame is only logged as Away.
                      if (isPerformed)
                      {
                        // если эта серия не устаревшая по итерации
                        if (serinfo1.iterationsync < iteration)
                        {
                          // устанавливаем эту итерацию как текущую
                          serinfo1.iterationsync = iteration;

                          if (conn.LogDebug)
                            TcpLog.Write("    To Normal X");
                          switch (this.m_SendSyncThreadMode1)
                          {
                            case ESendSyncThreadMode.Reader:
                              this.QueryNormalFunc(new object[] { (object)kwargs });
                              break;
                            case ESendSyncThreadMode.Async:
                              var start_info = new ResourceCounter.CThreadStartInfo()
                              {
                                ModuleLogPoint = "TcpConnectionQuery",
                                Name = "TcpConnectionQuery",
                                Log = this.m_DoLogThreads,
                                InvokerAlternative = new CommonHandler(QueryNormalFunc),
                                InvokerParam = new object[] { kwargs },
                                Priority = (ThreadPriority)transpriority,
                              };
                              this.StartThreadLimited(start_info);
                              break;
                            case ESendSyncThreadMode.WriterThread:
                              var start_info2 = new ResourceCounter.CThreadStartInfo()
                              {
                                ModuleLogPoint = "TcpConnectionQuery",
                                Name = "TcpConnectionQuery",
                                Log = this.m_DoLogThreads,
                                InvokerAlternative = new CommonHandler(QueryNormalFunc),
                                InvokerParam = new object[] { kwargs },
                                Priority = (ThreadPriority)transpriority,
                              };
                              lock (write_threads.SyncRoot)
                              {
                                write_threads.Enqueue(start_info2);
                                ev_write_threads.Set();
                              }
                              break;
                          }
                          continue;
                        }
                        else
                          if (conn.LogDebug)
                            TcpLog.Write("    Away");
                      }
                      else
                      {
                        // контрольный пакет но новой серии нет
                        if (conn.LogDebug)
                          TcpLog.Write("    To Misser X");
                        // No collector and no performed entry can only come from a final packet.
                        // It goes to QueryMissFunc as a series whose frames never arrived.
                        switch (this.m_SendSyncThreadMode1)
                        {
                          case ESendSyncThreadMode.Reader:
                            this.QueryMissFunc(new object[] { (object)kwargs });
                            break;
                          case ESendSyncThreadMode.Async:
                            var start_info = new ResourceCounter.CThreadStartInfo()
                            {
                              ModuleLogPoint = "TcpConnectionQuery",
                              Name = "TcpConnectionQuery",
                              Log = this.m_DoLogThreads,
                              InvokerAlternative = new CommonHandler(QueryMissFunc),
                              InvokerParam = new object[] { kwargs },
                              Priority = (ThreadPriority)transpriority,
                            };
                            this.StartThreadLimited(start_info);
                            break;
                          case ESendSyncThreadMode.WriterThread:
                            var start_info2 = new ResourceCounter.CThreadStartInfo()
                            {
                              ModuleLogPoint = "TcpConnectionQuery",
                              Name = "TcpConnectionQuery",
                              Log = this.m_DoLogThreads,
                              InvokerAlternative = new CommonHandler(QueryMissFunc),
                              InvokerParam = new object[] { kwargs },
                              Priority = (ThreadPriority)transpriority,
                            };
                            lock (write_threads.SyncRoot)
                            {
                              write_threads.Enqueue(start_info2);
                              ev_write_threads.Set();
                            }
                            break;
                        }
                      }
                      // Every null-collector case ends handling of the frame here.
                      continue;
                    }

                    // есть все пакеты
                    if (coll.PacketsHash.Count == coll.PacketCount)
                    {
                      // перемещаем в перформед
                      work_collectors.Remove(querynum);
                      // A complete series leaves the collectors and gets a performed entry with
                      // the current tick and iteration before it is pushed. From then on, frames
                      // still arriving for it are no longer collected.
                      serinfo1 = new CSeriesInfo(querynum, curtick, iteration);
                      work_performs[querynum] = serinfo1;

                      kwargs.serinfo = serinfo1;
                      // QueryPusherFunc is called directly on this thread in every mode.
                      QueryPusherFunc(kwargs);

                      if (conn.LogDebug)
                        TcpLog.Write("    To Performer");
                      continue;
                    }
                    else
                    {
                      // An ordinary frame that is neither final nor the last index just waits for
                      // more frames. A final packet, or the last frame with gaps before it, is
                      // reported as missed.
                      if (!checkonly)
                      {
                        if (!answeronly)
                          continue;
                      }
                      if (conn.LogDebug)
                      {
                        TcpLog.Write("    To Misser N");
                      }
                      switch (this.m_SendSyncThreadMode1)
                      {
                        case ESendSyncThreadMode.Reader:
                          this.QueryMissFunc(new object[] { (object)kwargs });
                          break;
                        case ESendSyncThreadMode.Async:
                          var start_info = new ResourceCounter.CThreadStartInfo()
                          {
                            ModuleLogPoint = "TcpConnectionQuery",
                            Name = "TcpConnectionQuery",
                            Log = this.m_DoLogThreads,
                            InvokerAlternative = new CommonHandler(QueryMissFunc),
                            InvokerParam = new object[] { kwargs },
                            Priority = (ThreadPriority)transpriority,
                          };
                          this.StartThreadLimited(start_info);
                          break;
                        case ESendSyncThreadMode.WriterThread:
                          var start_info2 = new ResourceCounter.CThreadStartInfo()
                          {
                            ModuleLogPoint = "TcpConnectionQuery",
                            Name = "TcpConnectionQuery",
                            Log = this.m_DoLogThreads,
                            InvokerAlternative = new CommonHandler(QueryMissFunc),
                            InvokerParam = new object[] { kwargs },
                            Priority = (ThreadPriority)transpriority,
                          };
                          lock (write_threads.SyncRoot)
                          {
                            write_threads.Enqueue(start_info2);
                            ev_write_threads.Set();
                          }
                          break;
                      }
                    }
                  }
                  break;
                // The header of an unknown protocol was read, but its payload length isn't used;
                // only the currently buffered bytes are discarded.
                default:
                  if (conn.LogTransportErrors)
                    TcpLog.Write(String.Format(
                      "          Proto invalid. qn:{0}", querynum));
                  bytes1 = new byte[avail];
                  sock.Receive(bytes1);
                  continue;
              }
            }
          }
        }

      }
      catch (ObjectDisposedException)
      {
      }
      catch (Exception exc)
      {
        // ObjectDisposedException, raised once the socket is disposed, is swallowed above without
        // logging. Any other error closes the socket here and fails pending waiters with that
        // exception; the finally block then clears waiters again with ConnectionAborted.
        if (conn.LogTransportErrors || m_LogListener)
          TcpLog.Write(String.Format("Sock listener exception: {0}", exc.ToString()));
        if (sock != null)
        {
          conn_impl.SocketClosing(sock);
          sock = null;
        }
        this.ClearWaitersOnSocketFinish(conn, exc);
      }
      finally
      {
        // Closes the socket on the return and ObjectDisposedException paths; after the catch block
        // it is already null.
        if (sock != null)
        {
          conn_impl.SocketClosing(sock);
          sock = null;
        }
        if (write_threads != null)
        {
          lock (write_threads.SyncRoot)
          {
            // Puts the integer 0 at the head of the writer queue, ahead of pending items. 0 is
            // enqueued, then the thrc older items are rotated behind it, so [A, B] becomes [0, A,
            // B]. The event is set so the writer thread wakes.
            int thrc = write_threads.Count;
            write_threads.Enqueue(0);
            for (int i = 0; i < thrc; ++i)
              write_threads.Enqueue(write_threads.Dequeue());
            ev_write_threads.Set();
          }
        }

        // удаляемся из списка соединений
        lock (m_Connections.SyncRoot)
          m_Connections.Remove(conn);
        // The connection is removed from the list and from the handle table, each under its own
        // SyncRoot lock.
        lock (m_ConnectionsH.SyncRoot)
          m_ConnectionsH.Remove(conn.handle);

        // Remaining waiters fail with ConnectionAborted, performers are cleared next, and the
        // connection is marked closed last.
        SocketException exc3 = new SocketException((int)SocketError.ConnectionAborted);

        this.ClearWaitersOnSocketFinish(conn, exc3);
        this.ClearPerformersOnSocketFinish(conn);

        if (conn.LogTransport || m_LogListener)
          TcpLog.Write(String.Format("Connection! Finished. Sock listener thread stopped"));

        conn.MakeSocketClosed();
      }
    }
  }
}
