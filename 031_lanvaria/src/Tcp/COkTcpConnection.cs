/*
 * Holds per-connection state for query traffic on the binary TCP connection: tables keyed by query
 * number, and a five-level priority queue of outgoing packets. TcpSocketProtocol puts a packet
 * either straight into CurrentAsyncSendPacketBytes or into a queue. It then sends that packet in
 * pieces, tracking CurrentAsyncSendPacketFrom, and calls PrepareNextPacketForSending to pull the
 * next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace lanvaria.Tcp
{
    public class COkTcpConnection : lanvaria.Tcp.Binary.CBinaryTcpConnection
    {
        /// <summary>
        /// One instance is shared across all connections, so connections created close together do
        /// not start from the same query number.
        /// </summary>
        static System.Random sm_Random = new System.Random();

        public object QueryObject = null;
        public int TimeoutWaitResponse = 0;
        public bool UseArchive = false;

        #region async send queue

        public List<Queue<byte[]>> AsyncSendPacketQueue = null;
        public object AsyncSendLock = null;
        public byte[] CurrentAsyncSendPacketBytes = null;
        /// <summary>
        /// Offset of the next unsent byte of the current packet.
        /// </summary>
        public volatile int CurrentAsyncSendPacketFrom = 0;
        /// <summary>
        /// Tick count before which the send thread skips this connection; 0 means no backoff.
        /// </summary>
        public uint AsyncSendErrorTick = 0;

        /// <summary>
        /// Only the first call creates the lock and queues, so later calls leave any queued packets
        /// intact. Index 0 is the highest priority and index 4 the lowest. This must run before any
        /// send touches the queues, because every queue access locks AsyncSendLock.
        /// </summary>
        public void InitAsyncSendPacketQueue()
        {
            if (AsyncSendLock == null)
            {
                AsyncSendLock = new object();
                AsyncSendPacketQueue = new List<Queue<byte[]>>();
                AsyncSendPacketQueue.Add(new Queue<byte[]>());
                AsyncSendPacketQueue.Add(new Queue<byte[]>());
                AsyncSendPacketQueue.Add(new Queue<byte[]>());
                AsyncSendPacketQueue.Add(new Queue<byte[]>());
                AsyncSendPacketQueue.Add(new Queue<byte[]>());
            }
        }

        private bool m_IsAsyncSendActive=false;
        public bool IsAsyncSendActive
        {
            get { return m_IsAsyncSendActive; }
            set 
            {
                m_IsAsyncSendActive = value;
            }
        }

        public bool HasPacketsForSending()
        {
            if (CurrentAsyncSendPacketBytes == null) return false;

            return true;
        }

        /// <summary>
        /// Takes the first packet from the lowest-index non-empty queue, so queue 0 always drains
        /// before queue 4. If all five queues are empty, the slot is left null.
        /// </summary>
        public void PrepareNextPacketForSending()
        {
            lock (AsyncSendLock)
            {
                CurrentAsyncSendPacketBytes = null;
                for (int i = 0; i < AsyncSendPacketQueue.Count; i++)
                {
                    if (AsyncSendPacketQueue[i].Count > 0)
                    {
                        CurrentAsyncSendPacketBytes = AsyncSendPacketQueue[i].Dequeue();
                        break;
                    }
                }
            }
        }

        #endregion


        public Hashtable QueryCollectors = new Hashtable();
        public Hashtable ResponseCollectors = new Hashtable();

        public Hashtable PerformedQueries = new Hashtable();
        public Hashtable PerformedResponses = new Hashtable();
        public Hashtable QueryPerformers = new Hashtable();

        public Hashtable ResponseWaiters = new Hashtable();
        public Hashtable SyncWaiters = new Hashtable();

        public Hashtable MethodInfoHash = new Hashtable();

        public COkTcpConnection()
        {
            // The starting query number is a random value from 0 to 9,999,999.
            base.QueryNum = sm_Random.Next(10000000);
        }
    }
}
