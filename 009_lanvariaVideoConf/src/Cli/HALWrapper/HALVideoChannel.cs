/*
 * Wraps one native video channel, and each public operation forwards the channel itself to
 * HALVideoConfCliLib, which reads Handle to reach the native side. Handle, interface and port are
 * filled only through VideoChannelImplemenation, which the library creates and registers so that
 * its native frame callback can raise FrameReceived here.
 */
using System;
using System.Net;

namespace lanvaria.VideoConf.Cli.HALWrapper
{
    public abstract class HALVideoChannel
    {
        /// <summary>
        /// hbitmap is the bitmap handle passed on unchanged from the native frame callback.
        /// </summary>
        public delegate void OnFrameReceivedHandler(HALVideoChannel channel, IntPtr hbitmap);
        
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
        
        public bool SetEncoderSettings(int bitrate, int framerate)
        {
            return HALVideoConfCliLib.Channel_UpdateEncoderSettings(this, bitrate, framerate);
        }

        public IntPtr Handle
        {
            get { return m_handle; }
        }

        public IPAddress IFace
        {
            get { return m_localIface; }
        }
        
        public ushort LocalPort
        {
            get { return m_localPort; }
        }

        public event OnFrameReceivedHandler FrameReceived;

        /// <summary>
        /// Runs synchronously on the thread of the native frame callback; with no subscriber the
        /// frame is simply not delivered.
        /// </summary>
        protected void onFrameReceived(IntPtr hbitmap)
        {
            if (FrameReceived != null)
            {
                FrameReceived(this, hbitmap);
            }
        }

        /// <summary>
        /// IntPtr.Zero means no native channel, so the library methods then return false or do
        /// nothing; DestroyChannel resets all three fields to these defaults.
        /// </summary>
        protected IntPtr m_handle = IntPtr.Zero;
        protected IPAddress m_localIface = IPAddress.Any;
        protected UInt16 m_localPort = 0;
    }


    internal class VideoChannelImplemenation : HALVideoChannel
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
