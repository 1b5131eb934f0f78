using System;

namespace Lanvaria.AntiRobot.Core
{
    /// <summary>
    /// Owns one unmanaged buffer of a fixed size for collected audio. CollectedLength records how
    /// much of that buffer holds data; it is not checked against Size.
    /// </summary>
    public class CollectBufferUnit
    {
        private int m_id = 0;
        private volatile bool m_Terminated = false;
        private MemoryBlock m_CollectBuffer;
        private int m_CollectedLength;
        private bool m_Analyzed;
        private object m_Lock = new object();

        public CollectBufferUnit(int id, int size)
        {
            m_id = id;
            // AllocHGlobal does not zero the memory, so bytes beyond CollectedLength hold leftover
            // data.
            m_CollectBuffer = new GlobalMemoryBlock(size);
            // The pointer is printed with 8 hex digits in a 32-bit process and 16 in a 64-bit one.
            GlobalStorage.Log.Write("CollectBufferUnit.GlobalMemoryBlock.new -- ptr = 0x{0}, size = {1}", (System.IntPtr.Size == 4) ? m_CollectBuffer.Ptr.ToString("X8") : m_CollectBuffer.Ptr.ToString("X16"), size);
        }

        /// <summary>
        /// The finalizer frees the buffer if Terminate was never called. This matters because
        /// MemoryBlock frees nothing when it is finalized itself.
        /// </summary>
        ~CollectBufferUnit()
        {
            Terminate();
        }

        /// <summary>
        /// Terminate is idempotent. The lock and the m_Terminated flag make second and concurrent
        /// calls return without disposing the buffer twice.
        /// </summary>
        public virtual void Terminate()
        {
            lock (m_Lock)
            {
                try
                {
                    if (m_Terminated)
                    {
                        return;
                    }

                    GlobalStorage.Log.Write("CollectBufferUnit.Terminate --");

                    if (m_CollectBuffer != null)
                    {
                        var ptr = System.IntPtr.Size == 4 ? m_CollectBuffer.Ptr.ToString("X8") : m_CollectBuffer.Ptr.ToString("X16");
                        GlobalStorage.Log.Write("CollectBufferUnit.GlobalMemoryBlock.Dispose -- 0x{0}", ptr);

                        m_CollectBuffer.Dispose();
                        // After termination, CollectBuffer returns null, so callers must not keep
                        // using a reference they read earlier.
                        m_CollectBuffer = null;
                        m_CollectedLength = 0;
                    }

                    m_Terminated = true;
                }
                catch (System.Exception ex)
                {
                    GlobalStorage.Log.Error("CollectBufferUnit.Terminate -- {0}", ex.ToString());
                }
            }
        }


        public MemoryBlock CollectBuffer
        {
            get { return m_CollectBuffer; }
        }

        public int CollectedLength
        {
            get { return m_CollectedLength; }
            set { m_CollectedLength = value; }
        }

        public int ID
        {
            get { return m_id; }
        }

        public bool Analyzed
        {
            get { return m_Analyzed; }
            set { m_Analyzed = value; }
        }
    }    
}
