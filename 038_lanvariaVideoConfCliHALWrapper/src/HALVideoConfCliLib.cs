/*
 * Wraps a native video library behind static methods that marshal each call, serialize native
 * calls on one shared lock and turn any exception into a false or null result. InitLib hands the
 * library a managed callback for incoming frames. CreateChannel gets a native channel handle and a
 * local port, wraps them in a channel object and records it in a table keyed by handle. Channel
 * objects pass their calls back to the static methods by handle. A received frame arrives through
 * the callback, which finds the channel by handle and raises its FrameReceived event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net;
using System.Collections;

namespace lanvaria.VideoConf.Cli.HALWrapper
{
    /// <summary>
    /// Обертка для неуправляемой библиотеки HAL.dll
    /// Отвечает за трансляция видеоданных
    /// </summary>
    public class HALVideoConfCliLib
    {
        public static bool InitLib( string logPath )
        {
            // подписываемся на callback
            m_callback = new OnFrameReceivedCallback( onFrameReceived );

            try
            {
                lock ( m_lock )
                    return init_lib( logPath, m_callback );
            }
            catch { }
            
            // Reached when init_lib throws, for example when the DLL cannot be loaded, so the
            // caller sees the same false as a native failure.
            return false;
        }


        public static void FreeLib()
        {
            try
            {
                lock ( m_lock )
                    free_lib();
            }
            catch { }
            
            // Dropped only after free_lib has run, because releasing it earlier would let the
            // delegate be collected while the library could still hold its pointer.
            m_callback = null;  // отменем подписку на callback
        }


        /// <summary>
        /// Passes numeric trace flags and the copytohal switch through unchanged; any failure is
        /// silently ignored.
        /// </summary>
        public static void SetTraceFlags( uint flags, bool copytohal )
        {
            try
            {
                lock ( m_lock )
                    set_trace_flags( flags, copytohal );
            }
            catch { }            
        }
        /// <summary>
        /// String form of the same setting, marshaled as a UTF-16 string.
        /// </summary>
        public static void SetTraceFlags( string flags, bool copytohal )
        {
            try
            {
                lock ( m_lock )
                    set_trace_string( flags, copytohal );
            }
            catch { }            
        }


        public static HALVideoChannel CreateChannel( IPAddress iface )
        {
            try
            {
                ushort port = 0;

                // создание канала
                uint ip_address = BitConverter.ToUInt32( iface.GetAddressBytes(), 0 );
                IntPtr handle = IntPtr.Zero;

                lock ( m_lock )
                    handle = create_channel( ip_address, ref port );
                // A zero handle means the native call failed, and nothing is registered.
                if ( handle == IntPtr.Zero )
                    return null;

                // добавление в список
                var video_channel = new VideoChannelImplemenation();
                video_channel.SetHandle( handle );
                video_channel.SetLocalPort( port );
                video_channel.SetLocalIface( iface );

                // Registered by native handle so onFrameReceived can map the pointer it receives
                // back to this object. If the handle is already present, Hashtable.Add throws and
                // the catch returns null.
                lock ( m_channels )
                   m_channels.Add( handle, video_channel );

                return video_channel;
            }
            catch
            {
                return null;
            }
        }
        public static void DestroyChannel( HALVideoChannel vidChannel )
        {
            try
            {
                // Removed from the table first, so a frame callback that arrives during
                // destruction no longer finds the channel and is dropped.
                lock ( m_channels )
                    m_channels.Remove( vidChannel.Handle );

                lock ( m_lock )
                {
                    // The native destroy and the handle reset share m_lock, so no other wrapped
                    // native call can use this handle in between.
                    destroy_channel( vidChannel.Handle );
                    ( ( VideoChannelImplemenation ) vidChannel ).SetHandle( IntPtr.Zero );
                }

                // Производим изменения объекта только после удачного взова destroy_channel 
                // в противном случае, весмозжен пороч, когда приемный поток пытается привести 
                // канал, которого вообще уже нет

                var video_channel = ( VideoChannelImplemenation ) vidChannel;
                // With a zero handle, later Start, Stop and similar calls on this object skip the
                // native library and return false or do nothing. A null argument throws inside the
                // try and is ignored.
                video_channel.SetHandle( IntPtr.Zero );
                video_channel.SetLocalIface( IPAddress.Any );
                video_channel.SetLocalPort( 0 );
            }
            catch { }
        }

        internal static bool Channel_Start( HALVideoChannel channel )
        {
            try
            {
                // A destroyed or never-created channel has a zero handle, so the call returns
                // false without reaching native code.
                if ( channel.Handle != IntPtr.Zero )
                {
                    lock ( m_lock )
                        return channel_start( channel.Handle );
                }
            }
            catch { }
            
            return false;
        }


        internal static void Channel_Stop( HALVideoChannel channel )
        {
            try
            {
                if ( channel.Handle != IntPtr.Zero )
                {
                    lock ( m_lock )
                        channel_stop( channel.Handle );
                }
            }
            catch { }
        }


        internal static bool Channel_UpdateRemoteAddress( HALVideoChannel channel, IPAddress address, ushort port )
        {
            try
            {
                if ( channel.Handle != IntPtr.Zero )
                {
                    // Uses the same byte-order conversion as CreateChannel.
                    uint ip_address = BitConverter.ToUInt32( address.GetAddressBytes(), 0 );
                    lock ( m_lock )
                        return channel_set_remote_address( channel.Handle, ip_address, port );
                }
            }
            catch { }

            return false;
        }

        
        internal static bool Channel_EnablePing( HALVideoChannel channel, bool enable )
        {
            try
            {
                if ( channel.Handle != IntPtr.Zero )
                {
                    lock ( m_lock )
                        return channel_enable_ping( channel.Handle, enable );
                }
            }
            catch { }

            return false;
        }


        internal static bool Channel_UpdateEncoderSettings( HALVideoChannel channel, int bitrate, int framerate )
        {
            try
            {
                if ( channel.Handle != IntPtr.Zero )
                {
                    // In the default unchecked context, negative values wrap when cast, so -1
                    // reaches the library as 4294967295.
                    return channel_update_encoder_settings( channel.Handle, ( uint ) bitrate, ( uint ) framerate );
                }
            }
            catch { }

            return false;
        }


        internal static bool Channel_SendFrame( HALVideoChannel channel, IntPtr hbitmap )
        {
            try
            {
                // The lock is taken before the handle test, so the test and the send cannot
                // interleave with DestroyChannel clearing the handle.
                lock ( m_lock )
                if ( channel.Handle != IntPtr.Zero )
                {
                    return channel_send_frame( channel.Handle, hbitmap );
                }
            }
            catch { }

            return false;
        }


        /// <summary>
        /// Called by the native library with its channel handle. The catch keeps exceptions from
        /// propagating back into native code.
        /// </summary>
        private static void onFrameReceived( IntPtr channel, IntPtr hbitmap )
        {
            try
            {
                VideoChannelImplemenation videoChannel = null;

                // Only the lookup holds the table lock. The event is raised after the lock is
                // released, so handlers never run while holding it.
                lock ( m_channels )
                    if ( m_channels.ContainsKey( channel ) )
                        videoChannel = ( VideoChannelImplemenation ) m_channels[ channel ];

                // Frames for handles not in the table, such as already destroyed channels, are
                // ignored.
                if ( videoChannel != null )
                    videoChannel.OnFrameReceived( hbitmap );
            }
            catch { }
        }

       
        #region DLLImport Section
        /// <summary>
        /// All imports use StdCall and Unicode strings. By default, bool parameters and results are
        /// marshaled as 4-byte Win32 BOOL values.
        /// </summary>
        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern bool init_lib( string logPath, OnFrameReceivedCallback callback );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern void free_lib();


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern void set_trace_flags( uint flags, bool copytohal );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern void set_trace_string( string flags, bool copytohal );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern IntPtr create_channel( uint iface, ref ushort port );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern void destroy_channel( IntPtr channel );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern bool channel_start( IntPtr channel );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern void channel_stop( IntPtr channel );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern bool channel_set_remote_address( IntPtr channel, uint ip_address, ushort port );


        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern bool channel_enable_ping( IntPtr channel, bool enable );

        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern bool channel_update_encoder_settings( IntPtr channel, uint bitrate, uint framerate );

        [DllImport( "lanvaria.VideoConf.Cli.HAL.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        static extern bool channel_send_frame( IntPtr channel, IntPtr hbitmap );
        #endregion

        #region private members
        /// <summary>
        /// Must match the native callback signature: the channel handle and a bitmap handle.
        /// </summary>
        private delegate void OnFrameReceivedCallback( IntPtr channel, IntPtr hbitmap );
        private static OnFrameReceivedCallback m_callback = null;
        /// <summary>
        /// Maps IntPtr handles to VideoChannelImplemenation objects. It is guarded by its own lock,
        /// separate from m_lock.
        /// </summary>
        private static Hashtable m_channels = new Hashtable();
        /// <summary>
        /// Serializes calls into the native library across threads.
        /// </summary>
        private static object m_lock = new object();
        #endregion
    }


    
    /// <summary>
    /// Public интерфейс видеоканала
    /// Все методы проверяют валидность канала
    /// </summary>
    public abstract class HALVideoChannel
    {
        /// <summary>
        /// Each public method passes this object to the static wrapper, which acts on its current
        /// Handle.
        /// </summary>
        public bool Start()
        {
            return HALVideoConfCliLib.Channel_Start( this );
        }


        public void Stop()
        {
            HALVideoConfCliLib.Channel_Stop( this );
        }


        public bool UpdateRemoteAddress( IPAddress address, ushort port )
        {
            return HALVideoConfCliLib.Channel_UpdateRemoteAddress( this, address, port );
        }


        public bool EnablePing( bool enable )
        {
            return HALVideoConfCliLib.Channel_EnablePing( this, enable );
        }


        public bool SendFrame( IntPtr hbitmap )
        {
            return HALVideoConfCliLib.Channel_SendFrame( this, hbitmap );
        }


        public bool SetEncoderSettings( int bitrate, int framerate )
        {
            return HALVideoConfCliLib.Channel_UpdateEncoderSettings( this, bitrate, framerate );
        }


        public delegate void OnFrameReceivedHandler( HALVideoChannel channel, IntPtr hbitmap );

        /// <summary>
        /// Runs on whatever thread the native library uses for its callback, so handlers receive
        /// frames on that thread.
        /// </summary>
        protected void onFrameReceived( IntPtr hbitmap )
        {  
            if ( eventFrameReceived != null )
                eventFrameReceived( this, hbitmap );
        }

        public IntPtr Handle { get { return m_handle; } }
        public IPAddress IFace{ get { return m_localIface; }}
        public ushort LocalPort { get { return m_localPort; } }
        
        /// <summary>
        /// Explicit accessors over a private field allow only this class to raise the event.
        /// </summary>
        public event OnFrameReceivedHandler FrameReceived
        {
            add { eventFrameReceived += value; }
            remove { eventFrameReceived -= value; }
        }

        private OnFrameReceivedHandler eventFrameReceived;


        /// <summary>
        /// Written only through the VideoChannelImplemenation setters, by CreateChannel and
        /// DestroyChannel.
        /// </summary>
        protected IntPtr  m_handle = IntPtr.Zero;
        protected IPAddress m_localIface = IPAddress.Any;
        protected ushort    m_localPort;
    }

    
    /// <summary>
    /// The only concrete channel type. It exposes setters and the frame hook internally so the
    /// public base stays read-only to callers.
    /// </summary>
    internal class VideoChannelImplemenation : HALVideoChannel
    {
        public void SetHandle( IntPtr handle ) { m_handle = handle; }
        public void SetLocalIface( IPAddress addr ) { m_localIface = addr; }
        public void SetLocalPort( ushort port ) { m_localPort = port; }
        /// <summary>
        /// Bridges the static native callback to the protected method that raises FrameReceived.
        /// </summary>
        public void OnFrameReceived( IntPtr hbitmap ) { this.onFrameReceived( hbitmap ); }
    }

}
