/*
 * Runs the native media engine and hands out RTP streams per network interface, each bound to an
 * even/odd UDP port pair from that interface's table. Create initializes the native library and a
 * socket IO service, subscribes to network changes and builds stream lists and port tables for the
 * current interfaces. Destroy tears down streams, then the socket IO service, then the library. A
 * stream comes from CreateRtpStream, gets ports from BindRtpStream and goes back through
 * DestroyOrPoolRtpStream, which destroys unbound streams and pools bound ones with their pair
 * still reserved. One lock, m_Lock, guards the stream dictionaries, the pool and the port table,
 * and the private helpers that touch these without locking are called only while it is held.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;

using Lanvaria.Common.Logging;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Timers;
using Lanvaria.Network.NetHelp;


namespace Lanvaria.MediaEngine
{
    public class MediaEngineService
    {
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // constructor/init
        public MediaEngineService( Log log )
        {
            // The log is used by every method, so a null one is rejected here rather than failing
            // on first use.
            if( log == null )
            {
                throw new ArgumentNullException( "log" );
            }

            m_Log = log;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // operate
        public bool Create( string logDir, ELogFlags[] flags )
        {
            lock( m_Lock )
            {
                m_Log.Write( "MediaEngineService.Create --" );

                // set log flags
                SetLogFlags( flags );

                // load
                bool success = MediaEngineLib.Init( m_Log, logDir );
                if( success == false ) 
                {
                    m_Log.Error( "MediaEngineService.Create -- MediaEngineLib.Init() failed" );
                    return false;
                }

                // create socket io
                m_SocketIOService = MediaEngineLib.CreateSocketIOService( Environment.ProcessorCount );
                if( m_SocketIOService == null )
                {
                    m_Log.Error( "MediaEngineService.Create -- MediaEngineLib.CreateSocketIOService() failed" );
                    return false;
                }

                // set listener for network changes
                NetMonitor.Instance.NetworkChanged += new MethodInvokerSimple( OnNetworkChanged );
                // OnNetworkChanged takes m_Lock, so a change raised while Create still holds it
                // waits until Create returns. This first check builds the stream lists and port
                // tables for the interfaces present now; without a port table, BindRtpStream on an
                // interface finds zero pairs and fails.
                CheckNetworkInterfaces();

                // ok
                m_Log.Write( "MediaEngineService.Create -- ok" );
                return true;
            }
        }

        public void Destroy()
        {
            lock( m_Lock )
            {
                m_Log.Write( "MediaEngineService.Destroy --" );

                // Streams go first, while the socket IO service and library they were created with
                // still exist; the library is freed last.
                DestroyAllCurrentStreams();

                if( m_SocketIOService != null )
                {
                    MediaEngineLib.DestroySocketIOService( m_SocketIOService );
                    m_SocketIOService = null;
                }

                MediaEngineLib.Free();

                m_Log.Write( "MediaEngineService.Destroy -- ok" );
            }
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // interface
        public RtpMediaStream CreateRtpStream( IPAddress iface )
        {
            m_Log.Write( "MediaEngineService.CreateRtpStream -- iface: {0}", iface );

            // A pooled stream comes back still bound to its previous pair and still listed in
            // m_RtpStreams; the caller must call BindRtpStream, which moves it to a new pair and
            // frees the old one.
            RtpMediaStream stream = TryGetPooledRtpStream( iface );
            if( stream != null )
            {
                m_Log.Write( "MediaEngineService.CreateRtpStream -- ok, found pooled stream." );
                return stream;
            }

            string name = "rtp-" + iface.ToString() + "-" + RandomString.Generate();
            // The native create runs outside m_Lock; only the list update below is locked.
            stream = MediaEngineLib.CreateRtpStream( name, m_SocketIOService );
            if( stream == null )
            {
                m_Log.Error( "MediaEngineService.CreateRtpStream -- MediaEngineLib.CreateRtpStream() failed" );
                return null;
            }

            lock( m_Lock )
            {
                // move to list
                List<RtpMediaStream> list = null;
                // An interface with no list yet, such as one whose entry DestroyOrPoolRtpStream
                // removed after its last stream was destroyed, gets a new list here.
                if( m_RtpStreams.TryGetValue( iface, out list ) == false )
                {
                    list = new List<RtpMediaStream>();
                    m_RtpStreams.Add( iface, list );
                }

                list.Add( stream );
            }

            m_Log.Write( "MediaEngineService.CreateRtpStream -- ok, created stream '{0}', handle = {1}", stream.Name, stream.Handle.ToString( "X" ) );
            return stream;
        }

        /// <summary>
        /// Tries pairs in round-robin order until the native bind succeeds, at most as many times
        /// as the interface has pairs. Each failed pair is
        /// marked FREE again before the next is taken, so a pair that failed once can be tried
        /// again later.
        /// </summary>
        public bool BindRtpStream( RtpMediaStream rtpStream, IPAddress iface )
        {
            m_Log.Write( "MediaEngineService.BindRtpStream -- stream '{0}', iface: {1}", rtpStream.Name, iface );

            // A pooled stream still holds its previous pair; it is returned once the new bind succeeds.
            IPAddress oldIface = rtpStream.LocalInterface;
            int oldPort = rtpStream.LocalPort;

            PortPair pair = null;
            // The attempt budget equals the interface's pair count, so with zero pairs (unknown
            // interface or empty range) the first pass returns false without taking a pair.
            int attemptsLeft = GetRtpPortPairCount( iface );
            do
            {
                if( attemptsLeft <= 0 )
                {
                    // The last pair tried failed to bind and is still BUSY, so it is freed before
                    // giving up.
                    if( pair != null )
                    {
                        lock( m_Lock )
                        {
                            pair.Status = PortPair.EStatus.FREE;
                        }
                    }
                    m_Log.Error( "MediaEngineService.BindRtpStream -- no port pair could be bound" );
                    return false;
                }
                attemptsLeft -= 1;

                // Passing the previous pair frees it inside the same lock that takes the next one.
                // Example with three free pairs A, B, C and the cursor at A: A is taken and fails,
                // B is taken while A is freed and fails, C is taken while B is freed and binds; A
                // and B end FREE, C ends BUSY.
                pair = GetNextRtpPorts( iface, pair );
                // Null means the interface has no table or no FREE or UNAVAILABLE pair left; the
                // previous pair has already been freed by that call.
                if( pair == null )
                {
                    m_Log.Error( "MediaEngineService.BindRtpStream -- GetNextRtpPorts() failed" );
                    return false;
                }
            }
            while( rtpStream.BindSockets( iface, pair.FirstPort, pair.SecondPort ) == false );

            // The old pair of a pooled stream is returned only after the new bind succeeds; until
            // then it stays BUSY, so GetNextRtpPorts cannot hand it to this or another stream. A
            // new stream has port 0 and skips this.
            if( oldIface != null && oldPort != 0 )
            {
                lock( m_Lock )
                {
                    ReleaseRtpPorts( oldIface, oldPort );
                }
            }

            m_Log.Write( "MediaEngineService.BindRtpStream -- ok, binded to ports {0} & {1}", pair.FirstPort, pair.SecondPort );
            return true;
        }


        public void DestroyOrPoolRtpStream( RtpMediaStream rtpStream )
        {
            m_Log.Write( "MediaEngineService.DestroyOrPoolRtpStream -- name = '{0}', iface = '{1}', port = {2}, handle = {3}",
                rtpStream.Name, rtpStream.LocalInterface, rtpStream.LocalPort, rtpStream.Handle.ToString( "X" ) );

            // uninit
            StopAndUnbindStream( rtpStream );
   
            // pool or kill
            if( rtpStream.LocalInterface == null || rtpStream.LocalPort == 0 )
            {
                // A stream that never got a port is destroyed here; a bound stream is pooled in
                // the else branch with its pair still BUSY.
                m_Log.Write( "MediaEngineService.DestroyOrPoolRtpStream -- destroying." );

                // kill
                IPAddress iface = rtpStream.LocalInterface;
                int port = rtpStream.LocalPort;
                if( MediaEngineLib.DestroyRtpStream( rtpStream ) == false )
                {
                    m_Log.Error( "MediaEngineService.DestroyOrPoolRtpStream -- MediaEngineLib.DestroyRtpStream() failed" );
                }

                bool found = false;
                // ReleaseRtpPorts only logs a warning and returns for port 0, which is the usual
                // case on this branch.
                lock( m_Lock )
                {
                    // return ports
                    ReleaseRtpPorts( iface, port );

                    // An unbound stream reports IPAddress.Any, not the interface it was created
                    // for, so its list is found by the stream itself.
                    IPAddress key = null;
                    foreach( KeyValuePair<IPAddress, List<RtpMediaStream>> entry in m_RtpStreams )
                    {
                        if( entry.Value.Contains( rtpStream ) )
                        {
                            key = entry.Key;
                            break;
                        }
                    }

                    // move from allocated list
                    List<RtpMediaStream> list = null;
                    if( key != null && m_RtpStreams.TryGetValue( key, out list ) == true )
                    {
                        found = list.Remove( rtpStream );
                        // An interface entry is dropped when its last stream goes; CreateRtpStream
                        // re-creates it on demand.
                        if( list.Count == 0 )
                        {
                            m_RtpStreams.Remove( key );
                        }
                    }
                }

                if( found == false )
                {
                    m_Log.Warning( "MediaEngineService.DestroyOrPoolRtpStream -- stream not found in list" );
                }
            }
            else
            {
                m_Log.Write( "MediaEngineService.DestroyOrPoolRtpStream -- saving to pool." );

                // The stream is added to the pool keyed by the interface it is bound to but stays
                // in m_RtpStreams, so it is in both; DestroyRtpStreamsByIface relies on this to
                // destroy it once, from the pool.
                lock( m_Lock )
                {
                    // move to pooled list
                    //  then, when stream is getting - don't return ports yet, wait for bind
                    List<RtpMediaStream> list = null;
                    if( m_RtpStreamPool.TryGetValue( rtpStream.LocalInterface, out list ) == false )
                    {
                        list = new List<RtpMediaStream>();
                        m_RtpStreamPool.Add( rtpStream.LocalInterface, list );
                    }

                    list.Add( rtpStream );
                }
            }
        }


        public RtpMediaStream TryGetPooledRtpStream( IPAddress iface )
        {
            RtpMediaStream stream = null;

            lock( m_Lock )
            {
                // find list
                List<RtpMediaStream> list = null;
                // Empty pool lists stay in the dictionary after their last stream is taken, so
                // both the missing-key and the empty-list cases return null.
                if( m_RtpStreamPool.TryGetValue( iface, out list ) == false )
                {
                    return null;
                }

                if( list.Count == 0 )
                {
                    return null;
                }

                // get last
                stream = list[ list.Count - 1 ];
                // Streams are taken last-in first-out, so the most recently pooled stream is
                // reused first.
                list.RemoveAt( list.Count - 1 );
            }

            m_Log.Write( "MediaEngineService.TryGetPooledRtpStream -- found stream '{0}', iface = '{1}', port = {2}, handle = {3}",
                stream.Name, stream.LocalInterface, stream.LocalPort, stream.Handle.ToString( "X" ) );
            return stream;
        }

        public SocketIOService GetSocketIOService()
        {
            // Null before Create has made the service and after Destroy.
            return m_SocketIOService;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // data
        public int MinPort
        {
            // Read only when an interface's pair table is built, so a change affects only
            // interfaces added later; set MinPort and MaxPort before Create to cover the
            // interfaces found there.
            get { return m_MinPort; }
            set { m_MinPort = value; }
        }
        public int MaxPort
        {
            get { return m_MaxPort; }
            set { m_MaxPort = value; }
        }
        //---------------------------------------------------------------------
        // data/helpers
        public enum ELogFlags
        {
            /// <summary>
            /// These values are positions, not bits; SetLogFlags maps them to the bits 1, 2, 4 and
            /// 8.
            /// </summary>
            Enabled         = 0,
            CommonEnabled   = 1,
            NetEnabled      = 2,
            MediaEnabled    = 3
        }


        private void SetLogFlags( ELogFlags[] flags )
        {
            UInt32 newFlags = 0;

            // Example: { Enabled, NetEnabled } gives 1 | 4 = 5. Repeated flags change nothing,
            // values outside the enum are skipped and an empty array sends 0.
            for( int i = 0; i < flags.Length; ++i )
            {
                switch( flags[ i ] )
                {
                    case ELogFlags.Enabled:         newFlags |= 1u; break;
                    case ELogFlags.CommonEnabled:   newFlags |= 2u; break;
                    case ELogFlags.NetEnabled:      newFlags |= 4u; break;
                    case ELogFlags.MediaEnabled:    newFlags |= 8u; break;
                }
            }

            MediaEngineLib.SetLogFlags( newFlags );
        }
        //---------------------------------------------------------------------
        // data/helpers/ports
        class PortPair
        {
            public enum EStatus
            {
                FREE    = 0,
                BUSY    = 1,
                UNAVAILABLE = 2
            }

            /// <summary>
            /// For every pair built by CreateInterfacePortList, FirstPort is even and SecondPort is
            /// FirstPort + 1; BindRtpStream passes them as the data and control ports.
            /// </summary>
            public int FirstPort;
            public int SecondPort;
            /// <summary>
            /// BUSY while a stream holds or is trying the pair. GetNextRtpPorts takes FREE and
            /// UNAVAILABLE pairs, ReleaseAndGetNextRtpPorts only FREE ones.
            /// </summary>
            public EStatus Status;
        };


        class InterfacePortList
        {
            /// <summary>
            /// Round-robin cursor into Ports: each search starts here and it wraps to 0 after the
            /// last entry, so consecutive binds move through the range instead of reusing the
            /// lowest pair.
            /// </summary>
            public int CurrentIndex = 0;
            public List<PortPair> Ports = new List<PortPair>();
        };

        //---------------------------------------------------------------------
        // data/helpers/ports
        private PortPair GetNextRtpPorts( IPAddress iface, PortPair releasingPair )
        {
            // Freeing the previous pair and taking the next happen under one lock, so no other
            // caller runs between the two steps.
            lock( m_Lock )
            {
                if( releasingPair != null )
                {
                    releasingPair.Status = PortPair.EStatus.FREE;
                }

                InterfacePortList list = null;
                if( m_PortTable.TryGetValue( iface, out list ) == false )
                {
                    m_Log.Error( "MediaEngineService.GetFreeRtpPorts -- interface not found in table." );
                    return null;
                }

                // look for free port
                for( int i = 0; i < list.Ports.Count; ++i )
                {
                    // At most Ports.Count entries are examined, each once, starting at the cursor,
                    // which moves past every examined entry including the one returned. Example:
                    // four pairs, cursor 2, pair 2 BUSY and pair 3 FREE: pair 3 is returned and
                    // the cursor wraps to 0. The pair freed above can be returned again if it is
                    // the only one available.
                    PortPair pair = list.Ports[ list.CurrentIndex ];
                    list.CurrentIndex += 1;
                    if( list.CurrentIndex >= list.Ports.Count )
                    {
                        list.CurrentIndex = 0;
                    }

                    if( pair.Status == PortPair.EStatus.FREE || pair.Status == PortPair.EStatus.UNAVAILABLE )
                    {
                        pair.Status = PortPair.EStatus.BUSY;
                        return pair;
                    }
                }

                return null;
            }
        }


        private int GetRtpPortPairCount( IPAddress iface )
        {
            lock( m_Lock )
            {
                InterfacePortList list = null;
                if( m_PortTable.TryGetValue( iface, out list ) == false )
                {
                    // An unknown interface counts as zero pairs.
                    return 0;
                }
                return list.Ports.Count;
            }
        }


        private PortPair ReleaseAndGetNextRtpPorts( PortPair portPair, IPAddress iface )
        {
            lock( m_Lock )
            {
                // Unlike GetNextRtpPorts, the pair to free must not be null and the search takes
                // only FREE pairs, never UNAVAILABLE.
                portPair.Status = PortPair.EStatus.FREE;

                InterfacePortList list = null;
                if( m_PortTable.TryGetValue( iface, out list ) == false )
                {
                    m_Log.Error( "MediaEngineService.ReleaseAndGetNextRtpPorts -- interface not found in table." );
                    return null;
                }

                // look for free port
                for( int i = 0; i < list.Ports.Count; ++i )
                {
                    PortPair pair = list.Ports[ list.CurrentIndex ];
                    list.CurrentIndex += 1;
                    if( list.CurrentIndex >= list.Ports.Count )
                    {
                        list.CurrentIndex = 0;
                    }

                    if( pair.Status == PortPair.EStatus.FREE )
                    {
                        pair.Status = PortPair.EStatus.BUSY;
                        return pair;
                    }
                }

                return null;
            }
        }


        private void ReleaseRtpPorts( IPAddress iface, int port )
        {
            // No lock is taken here; every caller holds m_Lock around the call. Port 0 marks a
            // stream that was never bound.
            if( port == 0 )
            {
                m_Log.Warning( "MediaEngineService.ReleaseRtpPorts -- unbinded stream" );
                return;
            }

            InterfacePortList list = null;
            if( m_PortTable.TryGetValue( iface, out list ) == false )
            {
                m_Log.Warning( "MediaEngineService.ReleaseRtpPorts -- interface not found in table" );
                return;
            }

            if( list.Ports.Count == 0 )
            {
                m_Log.Warning( "MediaEngineService.ReleaseRtpPorts -- port list is empty" );
                return;
            }

            // ports should be linear table
            int index = ( port - list.Ports[ 0 ].FirstPort ) / 2;
            // The index assumes the contiguous run of pairs CreateInterfacePortList builds.
            // Example: first pair 2000/2001 and port 2010 give index 5, whose FirstPort is 2010;
            // port 2011 also gives index 5 but fails the FirstPort check below.
            if( index >= list.Ports.Count )
            {
                m_Log.Warning( "MediaEngineService.ReleaseRtpPorts -- stream has invalid port" );
                return;
            }

            // find pair
            PortPair portPair = list.Ports[ index ];
            if( portPair.FirstPort != port )
            {
                m_Log.Warning( "MediaEngineService.ReleaseRtpPorts -- port pair not found in table" );
                return;
            }

            // change status
            if( portPair.Status != PortPair.EStatus.BUSY )
            {
                m_Log.Warning( "MediaEngineService.ReleaseRtpPorts -- port pair is not busy" );
                return;
            }

            // Reached only for a BUSY pair; a second release of the same port finds it FREE and
            // stops at the warning above.
            portPair.Status = PortPair.EStatus.FREE;
        }



        private void DestroyAllCurrentStreams()
        {
            // The keys are copied first because DestroyRtpStreamsByIface removes entries from
            // m_RtpStreams, which would break enumeration of the live key collection.
            List<IPAddress> list = new List<IPAddress>( m_RtpStreams.Keys );
            foreach( IPAddress address in list )
            {
                DestroyRtpStreamsByIface( address );
            }

            m_RtpStreams.Clear();
        }


        private void DestroyRtpStreamsByIface( IPAddress iface )
        {
            List<RtpMediaStream> mainList = null;
            if( m_RtpStreams.TryGetValue( iface, out mainList ) == false )
            {
                m_Log.Error( "MediaEngineService.DestroyRtpStreamsByIface -- interface not found" );
                return;
            }

            // clear alive streams
            foreach( RtpMediaStream stream in mainList )
            {
                List<RtpMediaStream> pooled = null;
                // A pooled stream also sits in the main list; it is skipped here and destroyed in
                // the pool pass below, so each stream is destroyed once.
                if( m_RtpStreamPool.TryGetValue( iface, out pooled ) == true && pooled.Contains( stream ) )
                {
                    continue;
                }
                StopAndUnbindStream( stream );
                if( MediaEngineLib.DestroyRtpStream( stream ) == false )
                {
                    m_Log.Error( "MediaEngineService.DestroyRtpStreamsByIface -- MediaEngineLib.DestroyRtpStream() failed" );
                }
            }

            // clear pooled streams
            mainList.Clear();
            m_RtpStreams.Remove( iface );

            List<RtpMediaStream> poolList = null;
            if( m_RtpStreamPool.TryGetValue( iface, out poolList ) == false )
            {
                return;
            }

            foreach( RtpMediaStream stream in poolList )
            {
                // Streams pooled through DestroyOrPoolRtpStream were already stopped and unbound
                // then; the call is repeated before the native destroy.
                StopAndUnbindStream( stream );
                if( MediaEngineLib.DestroyRtpStream( stream ) == false )
                {
                    m_Log.Error( "MediaEngineService.DestroyRtpStreamsByIface -- MediaEngineLib.DestroyRtpStream() failed" );
                }
            }

            poolList.Clear();
            m_RtpStreamPool.Remove( iface );
        }


        private void StopAndUnbindStream( MediaStream stream )
        {
            // Return values of these calls are ignored, so a failure here does not stop the
            // destroy or pool step that follows.
            stream.Stop();
            if( stream.BindedStream != null )
            {
                stream.BindedStream.Stop();
                stream.BindedStream.UnbindMainLink();
            }
            stream.UnbindMainLink();
        }

        private void CheckNetworkInterfaces()
        {
            // Runs without its own lock; Create and OnNetworkChanged hold m_Lock around it.
            List<IPAddress> addedInterfaces = new List<IPAddress>();
            List<IPAddress> lostInterfaces = new List<IPAddress>();

            NetMonitor.Instance.CheckInterfaces( m_CurrentNetInterfaces, addedInterfaces, lostInterfaces );

            // drop lost
            foreach( IPAddress addr in lostInterfaces )
            {
                // Only the dictionary entries are removed; streams listed there and the pool for
                // that interface are not stopped or destroyed here.
                m_RtpStreams.Remove( addr );
                m_PortTable.Remove( addr );
            }

            // add new
            foreach( IPAddress addr in addedInterfaces )
            {
                if( m_RtpStreams.ContainsKey( addr ) == false )
                {
                    m_RtpStreams.Add( addr, new List<RtpMediaStream>() );
                }

                // An existing table is kept, so pair states and the cursor survive a repeated add
                // of the same address.
                if( m_PortTable.ContainsKey( addr ) == false )
                {
                    InterfacePortList ports = CreateInterfacePortList(addr);
                    m_PortTable.Add( addr, ports );
                }
            }

            // log
            if( lostInterfaces.Count > 0 )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "MediaEngineService.CheckNetworkInterfaces -- lost interfaces:\r\n" );
                for( int i = 0; i < lostInterfaces.Count; ++i )
                {
                    IPAddress addr = lostInterfaces[ i ];
                    sb.Append( addr.ToString() );
                    if( i < lostInterfaces.Count - 1 ) sb.Append( "\r\n" );
                }
                m_Log.Write( sb.ToString() );
            }

            if( addedInterfaces.Count > 0 )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "MediaEngineService.CheckNetworkInterfaces -- added interfaces:\r\n" );
                for( int i = 0; i < addedInterfaces.Count; ++i )
                {
                    IPAddress addr = addedInterfaces[ i ];
                    sb.Append( addr.ToString() );
                    if( i < addedInterfaces.Count - 1 ) sb.Append( "\r\n" );
                }
                m_Log.Write( sb.ToString() );
            }
        }
        

        private void OnNetworkChanged()
        {
            // Takes m_Lock so the table update cannot interleave with the locked stream and port
            // operations.
            lock( m_Lock )
            {
                m_Log.Write( "MediaEngineService.OnNetworkChanged --" );
                CheckNetworkInterfaces();
            }
        }


        private InterfacePortList CreateInterfacePortList( IPAddress addr )
        {
            InterfacePortList list = new InterfacePortList();

            int min = m_MinPort;
            // min is rounded up to even and max down to odd so every pair is even/odd. The
            // defaults 2000 and 65535 give pairs 2000/2001 through 65534/65535, 31768 in all; 3001
            // and 3010 give 3002/3003 through 3008/3009. If min is not below max the list is empty
            // and binds on that interface fail.
            if( ( min % 2 ) != 0 )
            {
                min += 1;
            }

            int max = m_MaxPort;
            if( ( max % 2 ) == 0 )
            {
                max -= 1;
            }

            for( int port = min; port < max; port += 2 )
            {
                PortPair pair = new PortPair();
                pair.FirstPort = port;
                pair.SecondPort = port + 1;
                pair.Status = PortPair.EStatus.FREE;

                list.Ports.Add( pair );
            }

            return list;
        }

        //---------------------------------------------------------------------
        // data
        private Log m_Log;
        private SocketIOService m_SocketIOService;
        
        /// <summary>
        /// Guards m_RtpStreams, m_RtpStreamPool, m_PortTable and every PortPair.Status change.
        /// </summary>
        private object m_Lock = new object();

        private List<IPAddress> m_CurrentNetInterfaces = new List<IPAddress>();
        /// <summary>
        /// Every stream made by CreateRtpStream, keyed by the interface it was requested for and
        /// including pooled ones, until DestroyOrPoolRtpStream destroys it or Destroy runs.
        /// </summary>
        private Dictionary<IPAddress, List<RtpMediaStream>> m_RtpStreams = new Dictionary<IPAddress, List<RtpMediaStream>>();
        /// <summary>
        /// Bound streams waiting for reuse, keyed by their local interface; each keeps its port
        /// pair BUSY.
        /// </summary>
        private Dictionary<IPAddress, List<RtpMediaStream>> m_RtpStreamPool = new Dictionary<IPAddress, List<RtpMediaStream>>();

        private int m_MinPort = 2000;
        private int m_MaxPort = 65535;
        /// <summary>
        /// Per-interface pair tables, built by CheckNetworkInterfaces from MinPort and MaxPort.
        /// </summary>
        private Dictionary<IPAddress, InterfacePortList> m_PortTable = new Dictionary<IPAddress, InterfacePortList>();
    };



    /// <summary>
    /// Holds the native socket IO handle; it is zero until set.
    /// </summary>
    public class SocketIOService
    {
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        // data
        public IntPtr Handle
        {
            get { return m_Handle; }
            set { m_Handle = value; }
        }
        //---------------------------------------------------------------------
        // data
        private IntPtr m_Handle = IntPtr.Zero;
    }
}
