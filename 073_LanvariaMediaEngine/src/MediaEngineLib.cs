using System;
using System.Runtime.InteropServices;
using System.Net;

using Lanvaria.Common.Logging;

namespace Lanvaria.MediaEngine
{
    /// <summary>
    /// обертка для функций из библиотеки lanvaria.native.engine.dll
    /// </summary>
    static class MediaEngineLib
    {
        /// <summary>
        /// константа для логирования: логирование включено
        /// </summary>
        public const uint LOG_FLAG_ENABLED = 0x1;
        /// <summary>
        /// константа для логирования: логирование общих событий
        /// </summary>
        public const uint LOG_FLAG_COMMON = 0x2;
        /// <summary>
        /// константа для логирования: логирование событий сети
        /// </summary>
        public const uint LOG_FLAG_NET = 0x4;
        /// <summary>
        /// константа для логирования: логирование событий медиа-подсистемы
        /// </summary>
        public const uint LOG_FLAG_MEDIA = 0x8;

        /// <summary>
        /// объект логгера
        /// </summary>
        private static Log m_Log = new DummyLog();

        /// <summary>
        /// имя dll-ки для p/invoke
        /// </summary>
        private const string LANVARIA_NATIVE_ENGINE_DLL = "lanvaria.native.engine.dll";
        /// <summary>
        /// соглашения о вызове
        /// </summary>
        private const CallingConvention CALLING_CONVENTION = CallingConvention.Cdecl;

        /// <summary>
        /// получить набор флагов логирования
        /// </summary>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern uint get_log_flags();
        /// <summary>
        /// установить набор флагов логирования
        /// </summary>
        /// <param name="flags">новый набор флагов</param>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern void set_log_flags(uint flags);

        /// <summary>
        /// инициализировать библиотеку
        /// </summary>
        /// <param name="log_directory">путь к папке логов</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool init_lib(string log_directory);

        /// <summary>
        /// освободить библиотеку
        /// </summary>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern void free_lib();

        /// <summary>
        /// запустить поток
        /// </summary>
        /// <param name="stream">handle-опубликованный с той стороны поток</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_start(IntPtr stream);
        /// <summary>
        /// остановить поток
        /// </summary>
        /// <param name="stream">handle-опубликованный с той стороны поток</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_stop(IntPtr stream);
        /// <summary>
        /// связать поток со вторым
        /// </summary>
        /// <param name="stream1">первый поток</param>
        /// <param name="stream2">второй поток</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_bind(IntPtr stream1, IntPtr stream2);
        /// <summary>
        /// отвязать поток от других потоков
        /// </summary>
        /// <param name="stream">поток</param>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_unbind(IntPtr stream);

        /// <summary>
        /// установить медиа-формат для отправляемых данных
        /// с кодом для этого формата все интересней - оторванная шапка ``МАРШАЛИНГ``
        /// </summary>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_set_out_media_format(IntPtr stream, ref MarshalableMediaFormat format);
        /// <summary>
        /// установить медиа-формат для отправляемых данных
        /// </summary>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_set_out_media_format(IntPtr stream, IntPtr format);
        /// <summary>
        /// установить номер формата для RFC2833
        /// </summary>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool stream_set_out_rfc2833_payload(IntPtr stream, byte payload);

        /// <summary>
        /// создать rtp-поток
        /// </summary>
        /// <param name="name">имя потока</param>
        /// <param name="socketIoService">сервис-ввода-вывода</param>
        /// <returns>дескриптор созданного потока</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern IntPtr create_rtp_stream(string name, IntPtr socketIoService);
        /// <summary>
        /// уничтожить rtp-поток
        /// </summary>
        /// <param name="stream">дескриптор потока</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool destroy_rtp_stream(IntPtr stream);
        /// <summary>
        /// привязать сокеты к потоку и выбрать сетевой интерфейс
        /// </summary>
        /// <param name="stream">дескриптор потока</param>
        /// <param name="iface">адрес сетевого интерфейса, через который будут отправляться и приниматься данные</param>
        /// <param name="data_port">порт для данных</param>
        /// <param name="ctrl_port">порт для управляющей информации (RTCP)</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool rtp_stream_bind_sockets(IntPtr stream, string iface, ushort data_port, ushort ctrl_port);
        /// <summary>
        /// установить набор поддерживаемых потоком медиа-форматов
        /// </summary>
        /// <param name="stream">дескриптор потока</param>
        /// <param name="formats">массив дескрипторов медиа-форматов формата</param>
        /// <param name="count">размер массива</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool rtp_stream_set_in_media_formats(IntPtr stream, 
            [MarshalAs(UnmanagedType.LPArray)] MarshalableMediaFormat[] formats, uint count);
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool rtp_stream_set_in_media_formats(IntPtr stream, IntPtr formats, uint count);
        /// <summary>
        /// установить удаленный адрес и порт (тот куда будем слать пакеты)
        /// </summary>
        /// <param name="stream">дескриптор потока</param>
        /// <param name="ipaddr">IP-адрес в текстовом представлении</param>
        /// <param name="port">порт</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool rtp_stream_set_remote_address(IntPtr stream, string ipaddr, ushort port);
        /// <summary>
        /// включить использование IP-адреса отправителя в качестве адреса для ответных данных
        /// </summary>
        /// <param name="stream">дескриптор потока</param>
        /// <param name="enabled">включить или выключить</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool rtp_stream_set_use_actual_remote_address(IntPtr stream, bool enabled);

        /// <summary>
        /// создать сервис-ввода-вывода
        /// </summary>
        /// <param name="threadCount">число потоков</param>
        /// <returns>дескриптор созданного сервиса-ввода-вывода</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet = CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern IntPtr create_socket_io_service(uint threadCount);
        /// <summary>
        /// уничтожтить сервис-ввода-вывода
        /// </summary>
        /// <param name="handle">дескриптор сервиса</param>
        /// <returns>удачно ли</returns>
        [DllImport(LANVARIA_NATIVE_ENGINE_DLL, CharSet=CharSet.Ansi, CallingConvention = CALLING_CONVENTION)]
        private static extern bool destroy_socket_io_service(IntPtr handle);

        /// <summary>
        /// загрузить в процесс нативную библиотеку
        /// </summary>
        /// <param name="log">объект логгера</param>
        /// <param name="logDir">путь для сохранения логов</param>
        /// <returns>удачно ли</returns>
        public static bool Init(Log log, string logDir)
        {
            // Every public wrapper follows the same pattern: it catches all exceptions, including
            // a missing DLL or entry point, logs them, and returns false, null or 0 instead of
            // throwing.
            try
            {
                // This throw is caught by the handler below and logged through the logger that is
                // current at that point, which is the previous one or DummyLog, and the method
                // returns false.
                if (log == null)
                    throw new ArgumentNullException("log");

                // The logger is swapped in before init_lib runs, so failures during initialisation
                // are logged through the new logger.
                m_Log = log;

                return init_lib(logDir);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.Init -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// выгрузить нативную библиотеку из процесса
        /// </summary>
        public static void Free()
        {
            try
            {
                free_lib();
            }
            catch(Exception e)
            {
                m_Log.Error("MediaEngineLib.Free -- {0}", e);
            }

            // The logger is reset even if free_lib throws, so nothing logs through a caller's
            // logger after Free returns.
            m_Log = new DummyLog();
        }

        /// <summary>
        /// получить набор флагов логирования
        /// </summary>
        /// <returns>набор флагов</returns>
        public static uint GetLogFlags()
        {
            try
            {
                // A P/Invoke failure such as a missing DLL or entry point is caught below and
                // reported as 0, which reads the same as every flag being cleared.
                return get_log_flags();
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.GetLogFlags -- {0}", e);
            }

            return 0;
        }

        /// <summary>
        /// установить набор флагов логирования
        /// </summary>
        /// <param name="flags">набор флагов</param>
        public static void SetLogFlags(uint flags)
        {
            try
            {
                set_log_flags(flags);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.SetLogFlags -- {0}", e);
            }
        }

        /// <summary>
        /// запустить поток
        /// </summary>
        /// <param name="stream">медиа-поток</param>
        /// <returns>удачно ли</returns>
        public static bool StreamStart(MediaStream stream)
        {
            try
            {
                if (stream == null)
                    return false;

                // A zero handle means the stream was never created or has already been destroyed;
                // IntPtr.Zero is never passed to the native side as a stream.
                if (stream.Handle == IntPtr.Zero)
                    return false;

                return stream_start(stream.Handle);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.StreamStart -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// остановить поток
        /// </summary>
        /// <param name="stream">медиа-поток</param>
        /// <returns>удачно ли</returns>
        public static bool StreamStop(MediaStream stream)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                return stream_stop(stream.Handle);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.StreamStop -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// связать поток со вторым
        /// </summary>
        /// <param name="stream1">первый медиа-поток</param>
        /// <param name="stream2">второй медиа-поток</param>
        /// <returns>удачно ли</returns>
        public static bool StreamBind(MediaStream stream1, MediaStream stream2)
        {
            try
            {
                if (stream1 == null || stream2 == null)
                    return false;

                if (stream1.Handle == IntPtr.Zero || stream2.Handle == IntPtr.Zero)
                    return false;

                // The managed link is recorded only after the native bind succeeds, so a failed
                // bind leaves the wrapper's state as it was; the binding is recorded on stream1
                // alone.
                if (!stream_bind(stream1.Handle, stream2.Handle))
                    return false;

                stream1.UpdateBindedStream(stream2);

                return true;
            }
            catch(Exception e)
            {
                m_Log.Error("MediaEngineLib.StreamBind -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// отвязать поток от других
        /// </summary>
        /// <param name="stream">медиа-поток</param>
        /// <returns>удачно ли</returns>
        public static bool StreamUnbind(MediaStream stream)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                // The managed link is cleared before the native unbind and whatever that returns,
                // so after this call the wrapper never shows a binding even when the native side
                // reports failure.
                stream.UpdateBindedStream(null);

                return stream_unbind(stream.Handle);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.StreamUnbind -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// установить медиа-формат для отправки данных
        /// </summary>
        /// <param name="stream">дескриптор потока</param>
        /// <param name="format">дескриптор медиа-формата</param>
        /// <returns>удачно ли</returns>
        public static bool StreamSetOutMediaFormat(MediaStream stream, StreamMediaFormat format)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                // A null format is passed on as a null pointer through the IntPtr overload,
                // because the ref overload cannot carry null; what the native side does with a
                // null pointer is up to it.
                if (format == null)
                    return stream_set_out_media_format(stream.Handle, IntPtr.Zero);

                MarshalableMediaFormat marshFmt = new MarshalableMediaFormat();

                ConvertFormat(format, ref marshFmt);

                return stream_set_out_media_format(stream.Handle, ref marshFmt);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.SetOutMediaFormat -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// установить номер формата для RFC2833
        /// </summary>
        public static bool StreamSetOutRfc2833Payload(MediaStream stream, int payload)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                // Only 0..127 fits the 7-bit RTP payload-type field; anything else, including -1,
                // becomes 0xFF, the single byte value never reached by a valid number, so one
                // sentinel stands for every out-of-range input.
                if (payload < 0 || payload > 127)
                    payload = 0xFF;

                return stream_set_out_rfc2833_payload(stream.Handle, (byte)payload);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.StreamSetOutRfc2833Payload -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// создать rtp-поток
        /// </summary>
        /// <param name="name">имя rtp-потока</param>
        /// <param name="ioSvc">сервис-ввода-вывода</param>
        /// <returns>объект-обертка</returns>
        public static RtpMediaStream CreateRtpStream(string name, SocketIOService ioSvc)
        {
            try
            {
                if (name == null || name.Length == 0)
                    return null;

                if (ioSvc == null || ioSvc.Handle == IntPtr.Zero)
                    return null;

                // A zero handle from the native side is treated as failure, and no wrapper is
                // created for it.
                IntPtr handle = create_rtp_stream(name, ioSvc.Handle);
                if (handle == IntPtr.Zero)
                    return null;

                // The handle is assigned before the name, so the wrapper is fully filled in before
                // it is returned.
                RtpMediaStream stream = new RtpMediaStream();

                stream.Handle = handle;
                stream.UpdateName(name);

                return stream;
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.CreateRtpStream -- {0}", e);
            }

            return null;
        }
        /// <summary>
        /// уничтожить rtp-поток
        /// </summary>
        /// <param name="stream">rtp-поток</param>
        /// <returns>удачно ли</returns>
        public static bool DestroyRtpStream(RtpMediaStream stream)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                // The handle is zeroed and the binding cleared even when destroy fails, so the
                // wrapper can never be destroyed twice or used again, and the result is still
                // passed back to the caller.
                bool res = destroy_rtp_stream(stream.Handle);

                stream.Handle = System.IntPtr.Zero;
                stream.UpdateBindedStream(null);

                return res;
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.DestroyRtpStream -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// привязка сокетов к интерфейсу
        /// </summary>
        /// <param name="stream">rtp-поток</param>
        /// <param name="iface">локальный интерфейс</param>
        /// <param name="dataPort">порт для данных</param>
        /// <param name="ctrlPort">порт для управления</param>
        /// <returns>удачно ли</returns>
        public static bool RtpStreamBindSockets(RtpMediaStream stream, IPAddress iface, int dataPort, int ctrlPort)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                if (iface == null || dataPort <= 0 || ctrlPort <= 0)
                    return false;

                string addr = iface.ToString();

                // The casts to ushort keep only the low 16 bits, so a port above 65535 wraps
                // around; for example 70000 becomes 4464. The check above only rejects zero and
                // negative ports.
                if (!rtp_stream_bind_sockets(stream.Handle, addr, (ushort)dataPort, (ushort)ctrlPort))
                    return false;

                // The local interface and port are stored only after the native bind succeeds; the
                // control port is not recorded.
                stream.UpdateLocalInterface(iface);
                stream.UpdateLocalPort(dataPort);

                return true;
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.RtpStreamBindSockets -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// установить удаленный адрес
        /// </summary>
        /// <param name="stream">rtp-поток</param>
        /// <param name="addr">IP-адрес</param>
        /// <param name="port">номер порта</param>
        /// <returns>удачно ли</returns>
        public static bool RtpStreamSetRemoteAddress(RtpMediaStream stream, IPAddress addr, int port)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                if (addr == null)
                    return false;

                string str = addr.ToString();

                // The port is not range-checked here, so a negative value or one above 65535 wraps
                // when cast to ushort; for example -1 becomes 65535.
                return rtp_stream_set_remote_address(stream.Handle, str, (ushort)port);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.RtpStreamSetRemoteAddress -- {0}", e);
            }

            return false;
        }
        /// <summary>
        /// включить использование адреса, с которого пришли данные, в качестве адреса отправки
        /// </summary>
        /// <param name="stream">rtp-поток</param>
        /// <param name="enable">включение (выключение)</param>
        /// <returns>удачно ли</returns>
        public static bool RtpStreamSetUseActualRemoteAddress(RtpMediaStream stream, bool enable)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                return rtp_stream_set_use_actual_remote_address(stream.Handle, enable);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.RtpStreamSetUseActualRemoteAddress -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// установить входные медиа-форматы
        /// </summary>
        /// <param name="stream">rtp-поток</param>
        /// <param name="formats">массив дескрипторов форматов</param>
        /// <returns>удачно ли</returns>
        public static bool RtpStreamSetInMediaFormats(RtpMediaStream stream, StreamMediaFormat[] formats)
        {
            try
            {
                if (stream == null)
                    return false;

                if (stream.Handle == IntPtr.Zero)
                    return false;

                // Null and empty arrays both go through the IntPtr overload as a null pointer with
                // count 0, so the two cases reach the native side in the same way.
                if (formats == null || formats.Length == 0)
                    return rtp_stream_set_in_media_formats(stream.Handle, IntPtr.Zero, 0);

                // The array is built fresh for each call and filled in place through ref, so the
                // structs are converted once and then marshalled as one block; the count passed
                // alongside is always this array's length.
                MarshalableMediaFormat[] marshFmts = new MarshalableMediaFormat[formats.Length];
                for (int i = 0; i < formats.Length; i++)
                    ConvertFormat(formats[i], ref marshFmts[i]);
                    

                // The strings inside each struct are marshalled as ANSI pointers only for the
                // duration of this call, so the native side must copy whatever it keeps.
                return rtp_stream_set_in_media_formats(stream.Handle, marshFmts, (uint)(marshFmts.Length));
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.RtpStreamSetInMediaFormats -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// создать сервис ввода-вывода
        /// </summary>
        /// <param name="threadCount">число потоков</param>
        /// <returns>объект-обертка</returns>
        public static SocketIOService CreateSocketIOService(int threadCount)
        {
            try
            {
                // Only zero is replaced with the processor count; a negative value is cast to uint
                // and wraps, so -1 becomes 4294967295.
                if (threadCount == 0)
                {
                    threadCount = Environment.ProcessorCount;

                    m_Log.Write("MediaEngineLib.CreateSocketIOService -- thread count is 0, will used value {0}", threadCount);
                }

                IntPtr handle = create_socket_io_service((uint)threadCount);
                if (handle == IntPtr.Zero)
                {
                    m_Log.Error("MediaEngineLib.CreateSocketIOService -- create_socket_io_service() failed");
                    return null;
                }

                SocketIOService svc = new SocketIOService();

                svc.Handle = handle;

                return svc;
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.CreateSocketIOService -- {0}", e);
            }

            return null;
        }
        /// <summary>
        /// уничтожить сервис ввода-вывода
        /// </summary>
        /// <param name="service">объект-обертка</param>
        /// <returns>удачно ли</returns>
        public static bool DestroySocketIOService(SocketIOService service)
        {
            try
            {
                // The log text below says "stream", but the null value checked here is the
                // service.
                if (service == null)
                {
                    m_Log.Error("MediaEngineLib.DestroySocketIOService -- stream is null");
                    return false;
                }

                if (service.Handle == IntPtr.Zero)
                {
                    m_Log.Error("MediaEngineLib.DestroySocketIOService -- invalid handle");
                    return false;
                }

                // The wrapper's handle is left as it is after destruction, unlike in
                // DestroyRtpStream.
                return destroy_socket_io_service(service.Handle);
            }
            catch (Exception e)
            {
                m_Log.Error("MediaEngineLib.DestroySocketIOService -- {0}", e);
            }

            return false;
        }
        
        /// <summary>
        /// перепаковка формата из формата .net'a в формат, пригодный маршалингу в нативную сторону
        /// будем на вы
        /// </summary>
        /// <param name="fmt">формат, который нужно переложить</param>
        /// <param name="marshFmt">результирующая структура</param>
        private static void ConvertFormat(StreamMediaFormat fmt, ref MarshalableMediaFormat marshFmt)
        {
            // The numeric casts reinterpret the bits, so a negative PayloadType or Channels value
            // becomes a large unsigned number.
            marshFmt.Payload = (UInt32)fmt.PayloadType;
            marshFmt.Name = fmt.Name;
            // A media type outside these three leaves MediaType as it was; for a struct that has
            // just been created, that is 0, which is the audio value.
            if (fmt.MediaType == StreamMediaFormat.EMediaType.Audio)
                marshFmt.MediaType = (int)EMarshalableMediaType.E_MEDIA_TYPE_AUDIO;
            else if (fmt.MediaType == StreamMediaFormat.EMediaType.Video)
                marshFmt.MediaType = (int)EMarshalableMediaType.E_MEDIA_TYPE_VIDEO;
            else if (fmt.MediaType == StreamMediaFormat.EMediaType.Rfc2833)
                marshFmt.MediaType = (int)EMarshalableMediaType.E_MEDIA_TYPE_RFC2833;
            marshFmt.Channels = (UInt32)fmt.Channels;
            marshFmt.Clockrate = (UInt32)fmt.ClockRate;
            marshFmt.EncodingParams = fmt.EncodingParams;
            marshFmt.SpecificParams = fmt.SpecificParams;
            marshFmt.PacketLength = (UInt32)fmt.PacketLength;
        }

        /// <summary>
        /// типы медиа-форматов для передачи в нативную сторону
        ///   =====  ATTENTION  ATTENTION  ATTENTION  =====
        /// всегда должен быть в соответствии с IMediaFormat::EMediaType
        /// </summary>
        private enum EMarshalableMediaType : int
        {
            /// <summary>
            /// These numeric values are sent to the native side as-is, so they must stay in step
            /// with the native enumeration.
            /// </summary>
            E_MEDIA_TYPE_AUDIO = 0,
            E_MEDIA_TYPE_VIDEO = 1,
            E_MEDIA_TYPE_RFC2833 = 2
        }

        /// <summary>
        /// размер в байтах выравнивания для структуры
        ///   =====  ATTENTION  ATTENTION  ATTENTION  =====
        /// значение всегда должно совпадать со значением, выбранным для нужной структуры
        /// в нативной части
        /// </summary>
        private const Int32 STRUCT_ALIGN = 8;

        /// <summary>
        /// структура медиа-формата, пригодная для маршалинга в нативную сторону
        ///   =====  ATTENTION  ATTENTION  ATTENTION  =====
        /// будем на вы - для того, чтобы маршалинг удался, структура должна совпадать с нативной
        /// структурой
        ///   =====  ATTENTION  ATTENTION  ATTENTION  =====
        /// меняя эту структуру, ни в коем случае нельзя изменять выравнивание по умолчанию -
        /// оно должно совпадать с выравниванием в нативной части (по факту = 8)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=STRUCT_ALIGN)]
        private struct MarshalableMediaFormat
        {
            /// <summary>
            /// номер формата/payload type
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Payload;

            /// <summary>
            /// имя формата строкового типа
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string Name;

            /// <summary>
            /// тип медиа-формата данного формата
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 MediaType;

            /// <summary>
            /// число каналов в медиа-потоке
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Channels;

            /// <summary>
            /// частота (кодирования?) формата
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Clockrate;

            /// <summary>
            /// строка с общей информацией по кодированию данного потока
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string EncodingParams;

            /// <summary>
            /// строка с кодек-зависимой информацией (кодек-специфик)
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string SpecificParams;

            /// <summary>
            /// длина пакета в мс
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 PacketLength;
        };

    }
}
