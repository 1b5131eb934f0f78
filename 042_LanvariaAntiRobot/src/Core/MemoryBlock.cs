using System;
using System.Runtime.InteropServices;

namespace Lanvaria.AntiRobot.Core
{
    /// <summary>
    /// Base class for a pointer-and-size pair of unmanaged memory. Dispose(false) does nothing and
    /// no finalizer is declared, so the memory is freed only by an explicit Dispose.
    /// </summary>
    public abstract class MemoryBlock : IDisposable
    {                
        public abstract IntPtr Ptr { get; }
        public abstract int Size { get; }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {            
        }
    }

    /// <summary>
    /// Memory allocated with Marshal.AllocHGlobal and freed with FreeHGlobal. Calling Dispose twice
    /// is harmless because the pointer is reset to zero.
    /// </summary>
    public class GlobalMemoryBlock : MemoryBlock
    {
        private int m_Size;
        private IntPtr m_Ptr = IntPtr.Zero;
        
        public GlobalMemoryBlock(int size)
        {            
            // This throws OutOfMemoryException if the allocation fails, and a negative size also
            // throws.
            m_Ptr = Marshal.AllocHGlobal(size);
            m_Size = size;
        }

        public override IntPtr Ptr
        {
            get { return m_Ptr; }
        }

        public override int Size
        {
            get { return m_Size; }
        }

        protected override void Dispose(bool disposing)
        {            
            if (disposing && m_Ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_Ptr);
                m_Ptr = IntPtr.Zero;
                m_Size = 0;
            }
        }
    }

    /// <summary>
    /// Wraps memory that the native library allocated and takes ownership of it. The pointer must
    /// come from the allocator that AntiRobotNativeLib.FreeMemory releases, never from
    /// AllocHGlobal.
    /// </summary>
    public class NativeMemoryBlock : MemoryBlock
    {
        private int m_Size;
        private IntPtr m_Ptr = IntPtr.Zero;

        public NativeMemoryBlock(IntPtr ptr, int size)
        {
            m_Ptr = ptr;
            m_Size = size;
        }

        public override IntPtr Ptr
        {
            get { return m_Ptr; }
        }

        public override int Size
        {
            get { return m_Size; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_Ptr != IntPtr.Zero)
            {
                AntiRobotNativeLib.FreeMemory(m_Ptr);
                m_Ptr = IntPtr.Zero;
                m_Size = 0;
            }
        }
    }
}
