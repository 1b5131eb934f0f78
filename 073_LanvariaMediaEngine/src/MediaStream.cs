/*
 * Wraps a native media stream: each operation passes this object to a MediaEngineLib call and
 * returns that call's success flag, while the name, native handle and linked partner are kept here
 * for the library and MediaEngineService to read. RtpMediaStream adds remote addressing, incoming
 * formats and socket binding, and carries the local interface and port that MediaEngineService
 * uses to choose between pooling and destroying a stream and to find the port pair to free.
 */
using System;
using System.Net;


namespace Lanvaria.MediaEngine
{
    public abstract class MediaStream
    {
        /// <summary>
        /// Internal constructor: only types in this assembly can derive from MediaStream.
        /// </summary>
        internal MediaStream()
        {
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // interface
        public bool Start()
        {
            return MediaEngineLib.StreamStart( this );
        }

        public bool Stop()
        {
            return MediaEngineLib.StreamStop( this );
        }


        /// <summary>
        /// BindedStream is not set by this call; it changes only through UpdateBindedStream.
        /// </summary>
        public bool BindMainLink( MediaStream stream )
        {
            return MediaEngineLib.StreamBind( this, stream );
        }

        public bool UnbindMainLink()
        {
            return MediaEngineLib.StreamUnbind( this );
        }


        public bool SetOutMediaFormat( StreamMediaFormat format )
        {
            return MediaEngineLib.StreamSetOutMediaFormat( this, format );
        }

        public bool SetOutRfc2833Payload( int payload )
        {
            return MediaEngineLib.StreamSetOutRfc2833Payload( this, payload );
		}

        //---------------------------------------------------------------------
        // data
        public string Name
        {
            get { return m_Name; }
        }



        /// <summary>
        /// MediaEngineService stops and unbinds this partner before unbinding the stream itself.
        /// </summary>
        public MediaStream BindedStream
        {
            get { return m_BindedStream; }
        }
        //---------------------------------------------------------------------
        // data/internal
        public void UpdateName( string name )
        {
            m_Name = name;
        }



        internal void UpdateBindedStream( MediaStream stream )
        {
            m_BindedStream = stream;
        }



        public IntPtr Handle
        {
            get { return m_Handle; }
            set { m_Handle = value; }
        }
        //---------------------------------------------------------------------
        // data
        private MediaStream m_BindedStream;

        /// <summary>
        /// Zero means no native stream; StreamMorgue skips such streams instead of destroying them.
        /// </summary>
        protected IntPtr m_Handle = IntPtr.Zero;
        protected string m_Name = "";
    }



    public class RtpMediaStream : MediaStream
    {
        public RtpMediaStream()
            : base()
        {
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // interface
        public bool SetRemoteAddress( IPAddress address, int port )
        {
            return MediaEngineLib.RtpStreamSetRemoteAddress( this, address, port );
        }

        public bool SetUseActualRemoteAddress( bool enable )
        {
            return MediaEngineLib.RtpStreamSetUseActualRemoteAddress( this, enable );
        }

        public bool SetInMediaFormats( StreamMediaFormat[] formats )
        {
            return MediaEngineLib.RtpStreamSetInMediaFormats( this, formats );
        }



        public IPAddress LocalInterface
        {
            get { return m_LocalInterface; }
        }

        /// <summary>
        /// 0 means no port pair is bound; MediaEngineService destroys such streams instead of
        /// pooling them and uses a nonzero value to find the pair to free.
        /// </summary>
        public int LocalPort
        {
            get { return m_LocalPort; }
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // interface/INTERNAL
        internal bool BindSockets( IPAddress iface, int dataPort, int ctrlPort )
        {
            // dataPort and ctrlPort are the even and odd halves of a PortPair.
            return MediaEngineLib.RtpStreamBindSockets( this, iface, dataPort, ctrlPort );
        }
        //---------------------------------------------------------------------
        // data/INTERNAL
        internal void UpdateLocalInterface( IPAddress iface )
        {
            // A null interface is stored as IPAddress.Any, so LocalInterface is never null.
            if( iface != null )
            {
                m_LocalInterface = iface;
            }
            else
            {
                m_LocalInterface = IPAddress.Any;
            }
        }

        internal void UpdateLocalPort( int port )
        {
            m_LocalPort = port;
        }
        //---------------------------------------------------------------------
        // data
        private int m_LocalPort = 0;
        private IPAddress m_LocalInterface = IPAddress.Any;
    }
}
