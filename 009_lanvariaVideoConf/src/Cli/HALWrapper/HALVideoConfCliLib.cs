/*
 * Binds the native HAL library through P/Invoke and exposes it as static calls plus
 * HALVideoChannel objects. InitLib comes first, since it hands the native side the frame callback.
 * CreateChannel then makes a native channel, wraps it and records it in m_channels by handle, and
 * the internal Channel_* methods used by HALVideoChannel pass that handle to the matching native
 * function. Every native call except the incoming callback is made under m_lock, while m_channels
 * has its own lock so the callback can find the wrapper for a handle. Each wrapper method catches
 * exceptions and turns them into false, null or nothing.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace lanvaria.VideoConf.Cli.HALWrapper
{
    public class HALVideoConfCliLib
    {
        private delegate void OnFrameReceivedCallback(IntPtr channel, IntPtr hbitmap);

        /// <summary>
        /// Holds the delegate passed to init_lib so it stays reachable for the garbage collector
        /// while native code can still call through the function pointer made from it.
        /// </summary>
        private static OnFrameReceivedCallback m_callback = null;

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern bool init_lib(string logPath, OnFrameReceivedCallback callback);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern void free_lib();

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern void set_trace_flags(UInt32 flags, bool copytohal);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern void set_trace_string(string flags, bool copytohal);
        
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr create_channel(UInt32 iface, ref UInt16 port);
        
        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern void destroy_channel(IntPtr channel);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern bool channel_start(IntPtr channel);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern void channel_stop(IntPtr channel);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern bool channel_set_remote_address(IntPtr channel, UInt32 ip_address, UInt16 port);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern bool channel_enable_ping(IntPtr channel, bool enable);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern bool channel_update_encoder_settings(IntPtr channel, UInt32 bitrate, UInt32 framerate);

        [DllImport("lanvaria.VideoConf.Cli.HAL.dll", CharSet = CharSet.Unicode)]
        private static extern bool channel_send_frame(IntPtr channel, IntPtr hbitmap);
        
        /// <summary>Инициализация библиотеки.</summary>
        /// <param name="logPath">Путь и маска для лог файлов. Если пустой, то каталог программы и маска +"FacetimeHAL.log"</param>
        /// <returns>true - If the function succeeds, the return value is true.</returns>
        public static bool InitLib(string logPath)
        {
            m_callback = new OnFrameReceivedCallback(onFrameReceived);
            try
            {
                lock (m_lock)
                {
                    return init_lib(logPath, m_callback);
                }
            }
            catch
            { }
            // Reached when init_lib throws, for example when the DLL or its entry point cannot be
            // loaded; the exception is swallowed.
            return false;
        }
        
        /// <summary>
        /// Освобождение занятых библиотекой ресурсов. Лог файл закрывается.
        /// </summary>
        public static void FreeLib()
        {
            try
            {
                lock (m_lock)
                {
                    free_lib();
                }
            }
            catch
            { }

            // Cleared only after free_lib returns, so the callback stays alive for as long as the
            // library might invoke it.
            m_callback = null;
        }
        
        /// <summary>
        /// Both overloads pass the flags, numeric here and as a string below, together with
        /// copytohal unchanged to the native side under the lock.
        /// </summary>
        public static void SetTraceFlags(UInt32 flags, bool copytohal)
        {
            try
            {
                lock (m_lock)
                {
                    set_trace_flags(flags, copytohal);
                }
            }
            catch
            { }
        }
        
        public static void SetTraceFlags(string flags, bool copytohal)
        {
            try
            {
                lock (m_lock)
                {
                    set_trace_string(flags, copytohal);
                }
            }
            catch
            { }
        }

        /// <summary>Создать видеоканал. </summary>
        /// <param name="iface">Адрес сетевого интерфейса для видеопотока</param>
        /// <returns>Объект класса HALVideoChannel. null в случае неудачи.</returns>
        public static HALVideoChannel CreateChannel(IPAddress iface)
        {
            try
            {
                // Starts at zero; create_channel receives it by reference and whatever value it
                // holds after the call becomes LocalPort.
                UInt16 port = 0;
                UInt32 ip = BitConverter.ToUInt32(iface.GetAddressBytes(), 0);
                IntPtr hChannel = IntPtr.Zero;
                lock (m_lock)
                {
                    hChannel = create_channel(ip, ref port);
                }

                // A zero hChannel means the native create failed, so null is returned.
                if (hChannel == IntPtr.Zero)
                {
                    return null;
                }
                // The wrapper gets the native handle, the port reported back and the requested
                // interface.
                VideoChannelImplemenation impl = new VideoChannelImplemenation();
                impl.SetHandle(hChannel);
                impl.SetLocalPort(port);
                impl.SetLocalIface(iface);
                // Registration lets onFrameReceived map the native channel pointer back to this
                // wrapper; callbacks for the handle that arrive before this Add find no entry and
                // are ignored.
                lock (m_channels)
                {
                    m_channels.Add(hChannel, impl);
                }

                return impl;
            }
            catch
            {  }
            return null;

        }

        /// <summary>Уничтожить видеоканал.</summary>
        /// <param name="vidChannel">Видеоканал, который будет уничтожен. Обязательно остановить видеопоток перед уничтожением!!!</param>
        public static void DestroyChannel(HALVideoChannel vidChannel)
        {
            try
            {
                // Unregistering first stops onFrameReceived from routing new frames to the wrapper
                // before the native channel is destroyed; removing an absent key does nothing.
                lock (m_channels)
                {
                    m_channels.Remove(vidChannel.Handle);
                }

                // Destroying and clearing the fields inside the same m_lock that Channel_* methods
                // hold while reading Handle means they see either the live handle or IntPtr.Zero,
                // never a destroyed one in between.
                lock (m_lock)
                {
                    destroy_channel(vidChannel.Handle);
                    VideoChannelImplemenation impl = (VideoChannelImplemenation)vidChannel;
                    // With the handle reset, later Start, SendFrame and similar calls on this
                    // wrapper return false or do nothing instead of reaching native code.
                    impl.SetHandle(IntPtr.Zero);
                    impl.SetLocalIface(IPAddress.Any);
                    impl.SetLocalPort(0);
                }
            }
            catch
            { }
        }

        /// <summary>Запуск передачи видеопотока.</summary>
        /// <param name="channel">Видеоканал</param>
        /// <returns>true - если вызов выполнен успешно.</returns>
        internal static bool Channel_Start(HALVideoChannel channel)
        {
            try
            {
                lock (m_lock)
                {
                    // The zero check and the native call happen under one m_lock, as in every
                    // Channel_* method, so a concurrent DestroyChannel cannot free the handle
                    // between them; a destroyed channel yields false.
                    IntPtr handle = channel.Handle;
                    if (!handle.Equals(IntPtr.Zero))
                    {
                        return channel_start(handle);
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        
        /// <summary>Остановить передачу видеопотока.</summary>
        /// <param name="channel">Видеоканал</param>
        internal static void Channel_Stop(HALVideoChannel channel)
        {
            try
            {
                lock (m_lock)
                {
                    IntPtr handle = channel.Handle;
                    if (!handle.Equals(IntPtr.Zero))
                    {
                        channel_stop(handle);
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>Отправить видеопоток на указанный адрес</summary>
        /// <param name="channel">Видеоканал</param>
        /// <param name="address">Адрес удаленного получателя</param>
        /// <param name="port">UDP порт удаленного получателя</param>
        /// <returns>true - если вызов выполнен успешно</returns>
        internal static bool Channel_UpdateRemoteAddress(HALVideoChannel channel, IPAddress address, UInt16 port)
        {
            try
            {
                lock (m_lock)
                {
                    IntPtr handle = channel.Handle;
                    if (!handle.Equals(IntPtr.Zero))
                    {
                        // Same byte-order conversion as in CreateChannel; the port is passed
                        // unchanged.
                        UInt32 remIp = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
                        return channel_set_remote_address(handle, remIp, port);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>Включить/выключить обработку пакетов Ping.</summary>
        /// <param name="channel">Видеоканал</param>
        /// <param name="enable">true - включить. false - выключить.</param>
        /// <returns>true - если вызов выполнен успешно</returns>
        internal static bool Channel_EnablePing(HALVideoChannel channel, bool enable)
        {
            try
            {
                lock (m_lock)
                {
                    IntPtr handle = channel.Handle;
                    if (!handle.Equals(IntPtr.Zero))
                    {
                        return channel_enable_ping(handle, enable);
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        
        /// <summary>Обновить параметры кодирования</summary>
        /// <param name="channel">Видеоканал</param>
        /// <param name="bitrate">Битрейт (в битах за секунду)</param>
        /// <param name="framerate">Фрэймрейт (в кадрах за секунду)</param>
        internal static bool Channel_UpdateEncoderSettings(HALVideoChannel channel, int bitrate, int framerate)
        {
            try
            {
                lock (m_lock)
                {
                    IntPtr handle = channel.Handle;
                    if (!handle.Equals(IntPtr.Zero))
                    {
                        // Unchecked casts: a negative value such as -1 reaches native code as
                        // 4294967295.
                        return channel_update_encoder_settings(handle, (uint)bitrate, (uint)framerate);
                    }
                }
            }
            catch
            {
            }

            return false;
        }
        
        /// <summary>Принудительно закодировать и отправить изображение.</summary>
        /// <param name="channel">Видеоканал</param>
        /// <param name="hbitmap">Дескриптор изображения, которое будет отправлено</param>
        internal static bool Channel_SendFrame(HALVideoChannel channel, IntPtr hbitmap)
        {
            try
            {
                lock (m_lock)
                {
                    IntPtr handle = channel.Handle;
                    if (!handle.Equals(IntPtr.Zero))
                    {
                        return channel_send_frame(handle, hbitmap);
                    }
                }
            }
            catch
            { }

            return false;
        }
        
        /// <summary>
        /// Called by native code with the channel pointer. The wrapper is looked up under the
        /// m_channels lock and its event is raised after the lock is released, so subscriber
        /// handlers cannot block CreateChannel or DestroyChannel. Unknown handles are ignored, and
        /// any exception is swallowed instead of being returned to the native caller.
        /// </summary>
        private static void onFrameReceived(IntPtr channel, IntPtr hbitmap)
        {
            try
            {
                VideoChannelImplemenation impl = null;
                lock (m_channels)
                {
                    if (m_channels.ContainsKey(channel))
                    {
                        impl = (VideoChannelImplemenation)m_channels[channel];
                    }
                }
                if (impl != null)
                {
                    impl.OnFrameReceived(hbitmap);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Maps native channel handles (boxed IntPtr keys compared by value) to their
        /// VideoChannelImplemenation wrappers; guarded by locking the table itself.
        /// </summary>
        private static System.Collections.Hashtable m_channels = new System.Collections.Hashtable();

        /// <summary>
        /// Serializes every call into the native library except the frame callback.
        /// </summary>
        private static object m_lock = new object();
    }
}
