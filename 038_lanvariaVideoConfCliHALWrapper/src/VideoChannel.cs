/*
 * Gives callers a channel object whose operations each forward, with the channel itself, to the
 * static helpers in HALVideoConfCliLib. The library fills the handle, interface and port through
 * the internal subclass when it creates the channel, and clears them when it destroys it. Incoming
 * frames reach the subclass's OnFrameReceived and are raised as the FrameReceived event.
 */
using System;
using System.Net;

namespace lanvaria.VideoConf.Cli.HALWrapper
{
    public abstract class HALVideoChannel
    {
        public bool Start()
        {
            return HALVideoConfCliLib.Channel_Start(this);
        }

        public void Stop()
        {
            HALVideoConfCliLib.Channel_Stop(this);
        }

        public bool UpdateRemoteAddress(IPAddress address, UInt16 port)
        {
            return HALVideoConfCliLib.Channel_UpdateRemoteAddress(this, address, port);
        }

        public bool EnablePing(bool enable)
        {
            return HALVideoConfCliLib.Channel_EnablePing(this, enable);
        }

        public bool SendFrame(IntPtr hbitmap)
        {
            return HALVideoConfCliLib.Channel_SendFrame(this, hbitmap);
        }

        /// <summary>
        /// Negative values are not rejected here; they are cast to unsigned by the library helper.
        /// </summary>
        public bool SetEncoderSettings(int bitrate, int framerate)
        {
            return HALVideoConfCliLib.Channel_UpdateEncoderSettings(this, bitrate, framerate);
        }

        /// <summary>
        /// Key used by the library to route frames; zero means the channel was never created or has
        /// been destroyed.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return m_handle;
            }
        }

        public IPAddress IFace
        {
            get
            {
                return m_localIface;
            }
        }

        public UInt16 LocalPort
        {
            get
            {
                return m_localPort;
            }
        }

        public delegate void OnFrameReceivedHandler(HALVideoChannel channel, IntPtr hbitmap);

        /// <summary>
        /// Raised synchronously inside the native callback, so handlers run on the native library's
        /// calling thread.
        /// </summary>
        public event OnFrameReceivedHandler FrameReceived = null;
        protected void onFrameReceived(IntPtr hbitmap)
        {
            if (FrameReceived != null)
                FrameReceived(this, hbitmap);
        }

        protected IntPtr m_handle = IntPtr.Zero;
        protected IPAddress m_localIface = IPAddress.Any;
        protected UInt16 m_localPort = 0;
    }

    /// <summary>
    /// Internal subclass, so only this assembly can set the handle, interface and port, or inject
    /// received frames.
    /// </summary>
    class VideoChannelImplemenation : HALVideoChannel
    {
        public void SetHandle(IntPtr handle)
        {
            m_handle = handle;
        }

        public void SetLocalIface(IPAddress addr)
        {
            m_localIface = addr;
        }

        public void SetLocalPort(UInt16 port)
        {
            m_localPort = port;
        }

        public void OnFrameReceived(IntPtr hbitmap)
        {
            onFrameReceived(hbitmap);
        }
    }
}
