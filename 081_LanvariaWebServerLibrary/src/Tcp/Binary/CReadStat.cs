/*
 * Two plain holders of public fields: uint counters and tick marks that all start at zero, and a
 * Socket paired with a uint tick.
 */
namespace Lanvaria.WebServerLibrary.Tcp.Binary {
	public class CReadStat {

		public uint lastcleartick = 0;

		public uint lasttick = 0;

		public uint logtick = 0;
		public uint lastsockcnt = 0;
		public uint lastbytes = 0;
		public uint lastparts = 0;
		public uint lastpackets = 0;
		public uint lastlog = 0;

		public uint readbytes = 0;
		public uint readpackets = 0;

	}
	public class CDelayedCloseSocket {
		public System.Net.Sockets.Socket sock;
		public uint tickshut;
	}


}
