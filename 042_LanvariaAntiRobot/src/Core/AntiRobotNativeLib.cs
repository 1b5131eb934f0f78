/*
 * Reaches a native audio library through P/Invoke. It loads and checks WAV files and writes PCM
 * memory to WAV. It also runs a frame-by-frame feature analysis that returns a frames-by-features
 * array of doubles, and it creates and drives native streams tied to a socket IO service. Each
 * public wrapper checks its arguments and catches any exception, including a missing DLL or entry
 * point. It logs the exception through GlobalStorage.Log and returns a neutral value such as
 * false, 0, null or an empty array instead of throwing. Native stream handles live in
 * AntirobotStream.Handle and are passed back on each stream call.
 */
using System;
using System.Runtime.InteropServices;

using Lanvaria.Common.Logging;
using Lanvaria.MediaEngine;
using Lanvaria.Common.Timers;
using System.IO;
using System.Text;
using System.Net;

namespace Lanvaria.AntiRobot.Core
{

    public static class AntiRobotNativeLib
    {
        /// <summary>
        /// The library is named by file name only, so the process's normal DLL search locates it.
        /// </summary>
        private const string LANVARIA_ANTIROBOT_NATIVE_DLL = @"lanvaria.antirobot.native.dll";
        /// <summary>
        /// Every entry point below uses cdecl and marshals strings as ANSI.
        /// </summary>
        private const CallingConvention CALLING_CONVENTION = CallingConvention.Cdecl;

        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "memory_free")]
        private extern static void memory_free(IntPtr ptr);

        /// <summary>
        /// Frees a pointer allocated by the native library; a zero pointer is ignored and failures
        /// are only logged.
        /// </summary>
        public static void FreeMemory(IntPtr ptr)
        {
            try
            {
                if (ptr == IntPtr.Zero)
                {
                    return;
                }
                memory_free(ptr);
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.FreeMemory -- {0}", ex);
            }
        }





        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "load_wav_file_to_mem")]
        private extern static IntPtr load_wav_file_to_mem(string filename, ref uint size);

        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "analyze_mem_to_mem")]
        private extern static bool analyze_mem_to_mem(IntPtr inBuf, uint inBufLen, uint featureCount, uint frameSize, IntPtr outBuf, ref uint outCount);

        /// <summary>
        /// Returns a [frames, features] array. It returns an empty 0-by-0 array when any argument
        /// is null or not positive, when the native call fails, or when an exception is caught.
        /// </summary>
        public static double[,] AnalyzeMemory(MemoryBlock pcmData, int actualPcmDataLength, int lengthOfFrameInMs, int countOfFeaturesInFrame)
        {
            PerformanceTester timer = new PerformanceTester();
            try
            {
                timer.Start();
                if (pcmData != null
                    && actualPcmDataLength > 0
                    && countOfFeaturesInFrame > 0
                    && lengthOfFrameInMs > 0)
                {
                    // Converts the byte length to milliseconds to size the output buffer. For
                    // example, 32000 bytes gives 2.0, then 2000 ms; with 20 ms frames that is 100
                    // frames plus one more, so the buffer is 101 × features × 8 bytes.
                    double sizeInMs = actualPcmDataLength / 16000.0;
                    sizeInMs *= 1000;
                    // The cast applies to sizeInMs before the division, so this is integer
                    // division and truncates.
                    int count = (int)sizeInMs / lengthOfFrameInMs;
                    count++;
                    // Eight bytes per feature because each value is read back as a double.
                    int memSizeForResult = count * countOfFeaturesInFrame * 8;

                    using (GlobalMemoryBlock analysisResult = new GlobalMemoryBlock(memSizeForResult))
                    {
                        uint actualResult = 0;
                        // actualResult comes back as the number of doubles written, which
                        // ReadAnalysisResult splits into frames.
                        if (analyze_mem_to_mem(pcmData.Ptr, (uint)actualPcmDataLength, (uint)countOfFeaturesInFrame, (uint)lengthOfFrameInMs, analysisResult.Ptr, ref actualResult))
                        {
                            return ReadAnalysisResult(analysisResult, (int)actualResult, countOfFeaturesInFrame);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AnalyzeMemory -- {0}", ex);
            }
            finally
            {
                timer.Stop();
                // The finally block logs the duration on every path, including the return from
                // inside the try.
                GlobalStorage.Log.Write("AntiRobotNativeLib.AnalyzeMemory -- duration: {0}", timer.ElapsedMilliseconds.ToString("F3"));
            }
            return new double[0, 0];
        }

        /// <summary>
        /// Analyzes the whole WAV file through the native loader and disposes the loaded block
        /// afterwards. A file that cannot be loaded leaves pcmData null; the exception from reading
        /// its Size is caught and logged, and an empty array is returned. The duration logged here
        /// includes loading as well as the inner AnalyzeMemory time.
        /// </summary>
        public static double[,] AnalyzeFile(string wavFile, int lengthOfFrameInMs, int countOfFeaturesInFrame)
        {
            PerformanceTester timer = new PerformanceTester();
            try
            {
                timer.Start();
                using (MemoryBlock pcmData = LoadWavFileToMemory(wavFile))
                {
                    return AnalyzeMemory(pcmData, pcmData.Size, lengthOfFrameInMs, countOfFeaturesInFrame);
                }
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AnalyzeFile -- {0}", ex);
            }
            finally
            {
                timer.Stop();
                GlobalStorage.Log.Write("AntiRobotNativeLib.AnalyzeFile -- duration: {0}", timer.ElapsedMilliseconds.ToString("F3"));
            }
            return new double[0, 0];
        }

        /// <summary>
        /// Returns null for an empty path, a zero pointer from the native loader or an exception.
        /// Otherwise it wraps the native pointer and byte count in a NativeMemoryBlock, which
        /// AnalyzeFile disposes.
        /// </summary>
        private static MemoryBlock LoadWavFileToMemory(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    uint size = 0;
                    IntPtr ptr = load_wav_file_to_mem(filePath, ref size);
                    if (ptr != IntPtr.Zero)
                    {
                        return new NativeMemoryBlock(ptr, (int)size);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.LoadWavFileToMemory -- {0}", ex);
            }
            return null;
        }

        /// <summary>
        /// Reads the native output frame by frame, featureCountInFrame doubles per row. Integer
        /// division drops a trailing partial frame: 27 values with 13 per frame give 2 rows, and
        /// the last value is ignored.
        /// </summary>
        private static double[,] ReadAnalysisResult(MemoryBlock memBlock, int totalFeatureCount, int featureCountInFrame)
        {
            int frameCount = totalFeatureCount / featureCountInFrame;
            double[,] result = new double[frameCount, featureCountInFrame];

            IntPtr source = memBlock.Ptr;
            for (int i = 0; i < frameCount; i++)
            {
                for (int j = 0; j < featureCountInFrame; j++)
                {
                    // Reads 8 raw bytes as a long in host byte order and reinterprets the bits as
                    // a double; the pointer then advances by the same 8 bytes.
                    Int64 bits = Marshal.ReadInt64(source);
                    double value = BitConverter.Int64BitsToDouble(bits);
                    result[i, j] = value;
                    source += 8;
                }
            }
            return result;
        }

        /// <summary>
        /// The native int is cast straight to this enum, so a code outside 0 to 5 comes back as an
        /// unnamed value.
        /// </summary>
        public enum ECheckWavFileError
        {
            NoError = 0,
            EmptyFile = 1,
            InvalidBitCount = 2,
            InvalidChannelCount = 3,
            InvalidFormat = 4,
            InvalidSamplerate = 5,
        }
        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "check_wav_file")]
        private extern static int check_wav_file(string filename);

        public static ECheckWavFileError CheckWavFile(string filePath)
        {
            try
            {
                return (ECheckWavFileError)check_wav_file(filePath);
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.CheckWavFile -- {0}", ex);
            }
            // Any exception, such as the library failing to load, is reported as EmptyFile rather
            // than as a separate code.
            return ECheckWavFileError.EmptyFile;
        }
        

        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "save_memory_to_wav")]
        private extern static bool save_memory_to_wav(IntPtr buf, uint buflen, string filename);

        /// <summary>
        /// Only the first actualPcmDataLength bytes of the block are written; a null block or a
        /// non-positive length returns false without calling native code.
        /// </summary>
        public static bool SaveMemoryToWavFile(MemoryBlock pcmData, int actualPcmDataLength, string filename)
        {
            try
            {
                if (pcmData != null && actualPcmDataLength > 0)
                {
                    return save_memory_to_wav(pcmData.Ptr, (uint)actualPcmDataLength, filename);
                }
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.SaveMemoryToWavFile -- {0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Writes the analysis transposed. The first line holds each frame's start time (0,
        /// frameLength, 2 × frameLength and so on, e.g. 0.0, 20.0, 40.0 for three 20 ms frames),
        /// followed by a blank line. Then comes one line per feature with its value in every frame.
        /// Fields are right-aligned to 20 characters and tab-separated, numbers use the current
        /// culture's decimal separator, and an existing file is overwritten.
        /// </summary>
        public static bool SaveAnalysisToFile(double[,] arr, int frameLength, string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                    {
                        int rows = arr.GetLength(0);
                        int columns = arr.GetLength(1);

                        double startTime = 0;
                        for (int i = 0; i < rows; i++)
                        {
                            writer.Write("{0,20:0.0}\t", startTime);
                            startTime += frameLength;
                        }
                        writer.WriteLine();
                        writer.WriteLine();

                        for (int j = 0; j < columns; j++)
                        {
                            for (int i = 0; i < rows; i++)
                            {
                                writer.Write("{0,20:0.0000000000}\t", arr[i, j]);
                            }
                            writer.WriteLine();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.SaveAnalysisToFile -- {0}", ex);
            }
            return false;
        }





        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "create_antirobot_stream")]
        private extern static IntPtr create_antirobot_stream(string name, IntPtr io_svc);

        /// <summary>
        /// Returns null for an empty name, a missing IO service or one with a zero handle, a zero
        /// pointer from native code, or an exception. Otherwise it returns a new AntirobotStream
        /// holding the native handle and the name passed to UpdateName.
        /// </summary>
        public static AntirobotStream CreateAntirobotStream(string name, SocketIOService ioSvc)
        {
            try
            {
                if (name == null || name.Length == 0)
                {
                    return null;
                }
                if (ioSvc == null || ioSvc.Handle == IntPtr.Zero)
                {
                    return null;
                }
                IntPtr ptr = create_antirobot_stream(name, ioSvc.Handle);
                if (ptr == IntPtr.Zero)
                {
                    return null;
                }
                AntirobotStream stream = new AntirobotStream();
                stream.Handle = ptr;
                stream.UpdateName(name);
                return stream;
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.CreateAntirobotStream -- {0}", ex);
            }
            return null;
        }





        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "antirobot_stream_start_collect")]
        private extern static bool antirobot_stream_start_collect(IntPtr stream, IntPtr buffer, uint bufsize);

        /// <summary>
        /// Checks only the stream handle and a positive size before handing the buffer to native
        /// code; the buffer pointer itself is passed through unchecked.
        /// </summary>
        public static bool AntirobotStreamStartCollect(AntirobotStream stream, IntPtr buffer, int bufferSize)
        {
            try
            {
                if (stream == null)
                {
                    return false;
                }
                if (stream.Handle == IntPtr.Zero)
                {
                    return false;
                }
                if (bufferSize <= 0)
                {
                    return false;
                }
                return antirobot_stream_start_collect(stream.Handle, buffer, (uint)bufferSize);
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AntirobotStreamStartCollect -- {0}", ex);
            }
            return false;
        }



        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "antirobot_stream_add_collect")]
        private extern static bool antirobot_stream_add_collect(IntPtr stream, IntPtr buffer, uint bufsize);
        
        /// <summary>
        /// Same checks and results as AntirobotStreamStartCollect, but calls the native add-collect
        /// entry point.
        /// </summary>
        public static bool AntirobotStreamAddCollect(AntirobotStream stream, IntPtr buffer, int bufferSize)
        {
            try
            {
                if (stream == null)
                {
                    return false;
                }
                if (stream.Handle == IntPtr.Zero)
                {
                    return false;
                }
                if (bufferSize <= 0)
                {
                    return false;
                }
                return antirobot_stream_add_collect(stream.Handle, buffer, (uint)bufferSize);
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AntirobotStreamAddCollect -- {0}", ex);
            }
            return false;
        }



        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "antirobot_stream_stop_collect")]
        private extern static bool antirobot_stream_stop_collect(IntPtr stream, uint index);

        /// <summary>
        /// false covers a null stream, a zero handle, a native failure and an exception alike.
        /// </summary>
        public static bool AntirobotStreamStopCollect(AntirobotStream stream, int index)
        {
            try
            {
                if (stream == null)
                {
                    return false;
                }
                if (stream.Handle == IntPtr.Zero)
                {
                    return false;
                }
                if(!antirobot_stream_stop_collect(stream.Handle, (uint)index))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AntirobotStreamStopCollect -- {0}", ex);
            }
            return false;
        }



        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "antirobot_stream_get_collected")]
        private extern static uint antirobot_stream_get_collected(IntPtr stream, uint index);

        /// <summary>
        /// A result of 0 can come from the native call or from a null stream, a zero handle or an
        /// exception; the value alone does not tell them apart.
        /// </summary>
        public static int AntirobotStreamGetCollected(AntirobotStream stream, int index)
        {
            try
            {
                if (stream == null)
                {
                    return 0;
                }
                if (stream.Handle == IntPtr.Zero)
                {
                    return 0;
                }
                return (int)antirobot_stream_get_collected(stream.Handle, (uint)index);
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AntirobotStreamGetCollected -- {0}", ex);
            }
            return 0;
        }


        [DllImport(LANVARIA_ANTIROBOT_NATIVE_DLL, CallingConvention = CALLING_CONVENTION, CharSet = CharSet.Ansi, EntryPoint = "antirobot_stream_ping_remote")]
        private extern static bool antirobot_stream_ping_remote(IntPtr stream, string ipaddress, ushort port, uint count, uint sleep);

        /// <summary>
        /// Rejects a null stream, a zero handle, a null endpoint or a count of zero. The address is
        /// passed as text from IPAddress.ToString, and the port is narrowed to ushort, which holds
        /// any valid IPEndPoint port.
        /// </summary>
        internal static bool AntirobotStreamPingRemote(AntirobotStream stream, IPEndPoint remote, int count, int sleep)
        {
            try
            {
                if (stream == null)
                {
                    return false;
                }
                if (stream.Handle == IntPtr.Zero)
                {
                    return false;
                }
                if (remote == null)
                {
                    return false;
                }
                if(count == 0)
                {
                    return false;
                }
                if (!antirobot_stream_ping_remote(stream.Handle, remote.Address.ToString(), (ushort)remote.Port, (uint)count, (uint)sleep))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalStorage.Log.Error("AntiRobotNativeLib.AntirobotStreamPingRemote -- {0}", ex);
            }
            return false;
        }
    }
}
