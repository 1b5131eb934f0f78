/*
 * Plain record of one received PDU: connection, identifiers, status, body and arrival tick.
 */
namespace lanvaria.Tcp.SMPP
{
	public class CSmppIncomingPdu
	{
		public CSmppConnection conn;
		public uint msgid;
		public uint seqno;
		public uint status;
		public byte[] body;
		public uint arrivaltick;
	}
}
