/*
 * One received PDU: its connection, header fields, body bytes and arrival tick.
 */
namespace lanvaria.Tcp.SMPP
{
	public class CSmppIncomingPdu
	{
		public CSmppIncomingPdu()
		{

		}

		public CSmppConnection conn;
		public uint msgid;
		public uint seqno;
		public uint status;
		public byte[] body;
		public uint arrivaltick;
	}
}
