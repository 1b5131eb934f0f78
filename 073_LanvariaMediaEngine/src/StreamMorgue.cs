/*
 * Delays the native destruction of RTP streams. AddRtpStream records each stream with the current
 * tick; a global timer started by Create calls TimerTick, which destroys streams from the front of
 * the list for as long as their age has reached the destroy delay. Destroy stops the timer and
 * destroys every stream still waiting, whatever its age. m_Lock is shared by the timer callback
 * and the public calls, so a tick never runs during an add or a teardown.
 */
using System;
using System.Collections.Generic;

using Lanvaria.Common.Logging;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Timers;


namespace Lanvaria.MediaEngine
{
	internal class StreamMorgue
	{
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // constructor/init
        public StreamMorgue( Log log )
        {
            m_Log = log;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // operate
        public void Create( int checkPeriod, int destroyDelay )
        {
            lock( m_Lock )
            {
                // Only the first call starts the timer and stores the delay; later calls change
                // nothing until Destroy clears the callback.
                if( m_TimerCallback == null )
                {
                    m_DestroyDelay = destroyDelay;

                    m_TimerCallback = new MethodInvokerSimple( TimerTick );
                    // The morgue itself is the timer key; Destroy passes the same object to
                    // StopTimer.
                    GlobalTimer.StartTimer( this, checkPeriod, m_TimerCallback, false );
                }
            }
        }



        public void Destroy()
        {
            lock( m_Lock )
            {
                if( m_TimerCallback != null )
                {
                    GlobalTimer.StopTimer( this );
                    m_TimerCallback = null;
                }

                // destroy all streams
                foreach( ZombieStream zombieStream in m_RtpStreams )
                {
                    // Only RtpMediaStream objects enter through AddRtpStream, so the cast yields a
                    // stream here.
                    DestroyRtpStream( zombieStream.Stream as RtpMediaStream );
                }
                m_RtpStreams.Clear();

            }
        }



        public void AddRtpStream( RtpMediaStream stream )
        {
            lock( m_Lock )
            {
                ZombieStream zombieStream = new ZombieStream();
                // Appending with the current tick keeps the list ordered by age, oldest first.
                zombieStream.DeadTick = Environment.TickCount;
                zombieStream.Stream = stream;

                m_RtpStreams.Add( zombieStream );
            }
        }

        
        private void TimerTick()
        {
            lock( m_Lock )
            {
                int tick = Environment.TickCount;

                while( m_RtpStreams.Count > 0 )
                {
                    // Because the list is oldest first, the loop ends at the first stream younger
                    // than the delay.
                    ZombieStream zombieStream = m_RtpStreams[ 0 ];
                    // Example with the default delay: a stream added at tick 1000 is kept at tick
                    // 50000 (delta 49000) and destroyed at tick 61000 (delta 60000). In the
                    // default unchecked context the subtraction still gives the right delta across
                    // a TickCount wrap.
                    int delta = tick - zombieStream.DeadTick;
                    if( delta < m_DestroyDelay )
                    {
                        break;
                    }

                    DestroyRtpStream( zombieStream.Stream as RtpMediaStream );
                    m_RtpStreams.RemoveAt( 0 );
                }
            }
        }

        private void DestroyRtpStream( RtpMediaStream stream )
        {
            // A stream with no native handle is logged and not passed to the native destroy.
            if( stream.Handle == IntPtr.Zero )
            {
                m_Log.Error( "StreamMorgue.DestroyRtpStream -- null-ptr stream with name = '{0}'",
                    stream.Name );
                return;
            }

            m_Log.Write( "StreamMorgue.DestroyRtpStream -- name = '{0}', handle = '{1}'",
                stream.Name, stream.Handle.ToString( "X" ) );

            // uninit
            if( MediaEngineLib.DestroyRtpStream( stream ) == false )
            {
                m_Log.Error( "StreamMorgue.DestroyRtpStream -- MediaEngineLib.DestroyRtpStream() failed" );
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // data
        public const int DEFAULT_CHECK_PERIOD = 30 * 1000;
        /// <summary>
        /// The delay is compared with Environment.TickCount differences, so it is in milliseconds:
        /// 60 seconds by default.
        /// </summary>
        public const int DEFAULT_DESTROY_DELAY = 60 * 1000;
        //---------------------------------------------------------------------
        // data
        private Log m_Log;
        private MethodInvokerSimple m_TimerCallback;
        private object m_Lock = new object();

        private List<ZombieStream> m_RtpStreams = new List<ZombieStream>();
        /// <summary>
        /// Replaced by the value given to the first Create call.
        /// </summary>
        private int m_DestroyDelay = DEFAULT_DESTROY_DELAY;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        class ZombieStream
        {
            /// <summary>
            /// Environment.TickCount at the moment the stream was added.
            /// </summary>
            public int DeadTick;
            public MediaStream Stream;
        }
	}
}
