/*
 * Wraps a native video-conferencing library behind static methods. InitLib must run first, because
 * it hands the native side the frame callback. CreateChannel then opens native channels and wraps
 * each handle in a HALVideoChannel, whose own methods route back here through the Channel_*
 * helpers. Most native calls are made under m_lock. m_channels maps native handles to channel
 * objects under its own lock, so incoming frames reach the right channel. Every wrapper method
 * swallows exceptions and reports failure as false, null or nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace lanvaria.VideoConf.Cli.HALWrapper
{
    public class HALVideoConfCliLib
    {
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private bool init_lib(string logPath, OnFrameReceivedCallback callback);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private void free_lib();
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private void set_trace_flags(uint flags, bool copytohal);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private void set_trace_string(string flags, bool copytohal);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private IntPtr create_channel(uint iface, ref UInt16 port);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private void destroy_channel(IntPtr channel);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private bool channel_start(IntPtr channel);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private void channel_stop(IntPtr channel);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private bool channel_set_remote_address(IntPtr channel, uint ip_address, UInt16 port);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private bool channel_enable_ping(IntPtr channel, bool enable);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private bool channel_update_encoder_settings(IntPtr channel, uint bitrate, uint framerate);
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        extern static private bool channel_send_frame(IntPtr channel, IntPtr hbitmap);

        public static bool InitLib(string logPath)
        {
            // The delegate is kept in a static field so the garbage collector cannot reclaim it
            // while native code still holds its function pointer.
            m_callback = new OnFrameReceivedCallback(onFrameReceived);
            try
            {
                lock (m_lock)
                    return init_lib(logPath, m_callback);
            }
            catch
            {
            }
            return false;
        }

        public static void FreeLib()
        {
            try
            {
                lock (m_lock)
                    free_lib();
            }
            catch
            {
            }
            // Cleared only after free_lib returns, so the native side is shut down before the
            // delegate becomes collectable.
            m_callback = null;
        }

        public static void SetTraceFlags(uint flags, bool copytohal)
        {
            try
            {
                lock (m_lock)
                    set_trace_flags(flags, copytohal);
            }
            catch
            {
            }
        }

        /// <summary>
        /// String form of the trace settings, passed to set_trace_string instead of the numeric
        /// flag set.
        /// </summary>
        public static void SetTraceFlags(string flags, bool copytohal)
        {
            try
            {
                lock (m_lock)
                    set_trace_string(flags, copytohal);
            }
            catch
            {
            }
        }

        public static HALVideoChannel CreateChannel(IPAddress iface)
        {
            try
            {
                // Port goes in as 0, and whatever the native side writes back through the ref is
                // recorded as the channel's LocalPort.
                UInt16 port = 0;
                uint iface_addr = BitConverter.ToUInt32(iface.GetAddressBytes(), 0);
                IntPtr channel = IntPtr.Zero;
                lock (m_lock)
                    channel = create_channel(iface_addr, ref port);
                // A zero handle means native creation failed, and nothing is registered or
                // returned.
                if (channel == IntPtr.Zero)
                    return null;
                VideoChannelImplemenation videoChannel = new VideoChannelImplemenation();
                videoChannel.SetHandle(channel);
                videoChannel.SetLocalPort(port);
                videoChannel.SetLocalIface(iface);
                // Registering under the native handle lets onFrameReceived find this object when
                // the callback reports that same handle.
                lock (m_channels)
                    m_channels.Add(channel, videoChannel);
                return videoChannel;
            }
            catch
            {
            }
            return null;
        }

        public static void DestroyChannel(HALVideoChannel vidChannel)
        {
            try
            {
                // The channel is unregistered before the native destroy, so frames arriving during
                // teardown are dropped instead of delivered to a dying channel.
                lock (m_channels)
                    m_channels.Remove(vidChannel.Handle);
                lock (m_lock)
                    destroy_channel(vidChannel.Handle);
                VideoChannelImplemenation videoChannel = (VideoChannelImplemenation)vidChannel;
                // Zeroing the handle makes the guards in the Channel_* helpers skip later calls,
                // so a destroyed channel returns false rather than passing a stale handle.
                videoChannel.SetHandle(IntPtr.Zero);
                videoChannel.SetLocalIface(IPAddress.Any);
                videoChannel.SetLocalPort(0);
            }
            catch
            {
            }
        }

        internal static bool Channel_Start(HALVideoChannel channel)
        {
            try
            {
                // A channel that was never created or was already destroyed has a zero handle and
                // just reports false.
                if (channel.Handle != IntPtr.Zero)
                    lock (m_lock)
                        return channel_start(channel.Handle);
            }
            catch
            {
            }
            return false;
        }

        internal static void Channel_Stop(HALVideoChannel channel)
        {
            try
            {
                if (channel.Handle != IntPtr.Zero)
                    lock (m_lock)
                        channel_stop(channel.Handle);
            }
            catch
            {
            }
        }

        internal static bool Channel_UpdateRemoteAddress(HALVideoChannel channel, IPAddress address, UInt16 port)
        {
            try
            {
                if (channel.Handle != IntPtr.Zero)
                {
                    // Uses the same byte packing as CreateChannel; the port is passed through
                    // unchanged.
                    uint ip_address = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
                    lock (m_lock)
                        return channel_set_remote_address(channel.Handle, ip_address, port);
                }
            }
            catch
            {
            }
            return false;
        }

        internal static bool Channel_EnablePing(HALVideoChannel channel, bool enable)
        {
            try
            {
                if (channel.Handle != IntPtr.Zero)
                    lock (m_lock)
                        return channel_enable_ping(channel.Handle, enable);
            }
            catch
            {
            }
            return false;
        }

        internal static bool Channel_UpdateEncoderSettings(HALVideoChannel channel, int bitrate, int framerate)
        {
            try
            {
                // The ints are cast to uint, so a negative value wraps, for example -1 becomes
                // 4294967295.
                if (channel.Handle != IntPtr.Zero)
                    return channel_update_encoder_settings(channel.Handle, (uint)bitrate, (uint)framerate);
            }
            catch
            {
            }
            return false;
        }

        internal static bool Channel_SendFrame(HALVideoChannel channel, IntPtr hbitmap)
        {
            try
            {
                if (channel.Handle != IntPtr.Zero)
                    return channel_send_frame(channel.Handle, hbitmap);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Signature the native library calls with the channel handle that create_channel returned
        /// and a bitmap handle.
        /// </summary>
        delegate void OnFrameReceivedCallback(IntPtr channel, IntPtr hbitmap);
        private static OnFrameReceivedCallback m_callback = null;

        /// <summary>
        /// Runs on whatever thread the native library calls from, and catches everything so no
        /// exception crosses back into native code.
        /// </summary>
        private static void onFrameReceived(IntPtr channel, IntPtr hbitmap)
        {
            try
            {
                VideoChannelImplemenation videoChannel = null;
                // Only the lookup holds the map lock, and the event is raised after it is
                // released. Handles that are unknown, such as destroyed channels, are ignored.
                lock (m_channels)
                {
                    if (m_channels.ContainsKey(channel))
                        videoChannel = (VideoChannelImplemenation)m_channels[channel];
                }
                if (videoChannel != null)
                    videoChannel.OnFrameReceived(hbitmap);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keyed by native channel handle (IntPtr); values are VideoChannelImplemenation instances.
        /// </summary>
        private static System.Collections.Hashtable m_channels = new System.Collections.Hashtable();
        /// <summary>
        /// Guards the native calls in this class.
        /// </summary>
        private static object m_lock = new object();
    }
}
