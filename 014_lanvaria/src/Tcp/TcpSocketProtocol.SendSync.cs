/*
 * Builds a single-packet sync message for a query and passes it to SendPacket. The three thin
 * senders pick a query type and forward to the overload that fills a CRemoteSyncParam. The last
 * overload writes a 40-byte header, puts a checksum of the header's first 36 bytes into it,
 * appends the payload and sends the result.
 */
using System;
using System.Text;
using System.Net.Sockets;

using lanvaria.Objects;

namespace lanvaria.Tcp
{
	public partial class TcpSocketProtocol
	{
		void internal_SendSync_QueryAnswerOK(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
		{
			internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncCheckAnswerOk);
		}

		void internal_SendSync_QueryAnswerERR(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
		{
			internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncCheckAnswerErr);
		}

		void internal_SendSync_QueryAbort(COkTcpConnection conn, long querynum)
		{
			// An abort carries no payload and a fixed iteration of 1.
			internal_SendSync(conn, querynum, 1, new byte[0], EQueryType.QueryAbort);
		}

		void internal_SendSync(COkTcpConnection conn, long querynum, int iteration, byte[] bytes, EQueryType querytype)
		{
			CRemoteSyncParam param = new CRemoteSyncParam();
			param.conn = conn;
			param.querynum = querynum;
			param.iteration = iteration;
			param.serialized = bytes;
			param.querytype = querytype;
			internal_SendSync(param);
		}

		void internal_SendSync(CRemoteSyncParam e)
		{
			COkTcpConnection conn = e.conn;
			long querynum = e.querynum;
			int iteration = e.iteration;
			byte[] bytes = e.serialized;
			EQueryType querytype = e.querytype;
			ETcpMsgType msgtype = e.msgtype;

			// A connection whose OppositeProto is zero falls back to the default protocol; the
			// value chosen here also selects the header checksum below.
			short crypto = conn.OppositeProto;
			if (crypto == 0)
				crypto = m_DefaultInitProto;

			// Payloads larger than m_MaxPackSize are dropped with nothing sent or logged.
			if (bytes.Length > m_MaxPackSize)
				return;

			// Total size is the 40-byte header plus the payload, so a 100-byte payload gives a
			// psize of 140.
			int psize = bytes.Length + 40;
			byte[] pack = new byte[psize];

			Array.Copy(BitConverter.GetBytes(crypto), 0, pack, 0, 2);
			Array.Copy(BitConverter.GetBytes(psize), 0, pack, 2, 4);
			// Offsets 6 and 10 hold 0 and 1, which the debug log reports as pack 0 of 1 pack.
			Array.Copy(BitConverter.GetBytes(0), 0, pack, 6, 4);
			Array.Copy(BitConverter.GetBytes(1), 0, pack, 10, 4);
			Array.Copy(BitConverter.GetBytes(bytes.Length), 0, pack, 14, 4);
			Array.Copy(BitConverter.GetBytes(querynum), 0, pack, 18, 8);

			// QueryType
			pack[26] = (byte)querytype;
			// Priority
			byte priority = (byte)System.Threading.Thread.CurrentThread.Priority;
			pack[27] = priority;
			// iteration
			pack[28] = (byte)iteration;
			// reserved
			pack[29] = 0;
			// MsgType
			pack[30] = (byte)msgtype;
			// bytes 31...35 - reserved
			long reserved = 0;
			Array.Copy(BitConverter.GetBytes(reserved), 0, pack, 31, 5);

			// The checksum covers bytes 0 to 35, so every header field must be written before this
			// point.
			uint headCrc = 0;
			switch (crypto)
			{
				case 0x2259:
					byte[] block = Crypt.GetMD5Bytes(pack, 0, 36);
					headCrc = BitConverter.ToUInt32(block, 0);
					break;
				case 0x225A:
				default:
					headCrc = Crypt.GetCRC32(pack, 0, 36);
					break;
			}
			Array.Copy(BitConverter.GetBytes(headCrc), 0, pack, 36, 4);

			// Data...
			Array.Copy(bytes, 0, pack, 40, bytes.Length);

			switch (crypto)
			{
				case 0x2259:
					return;
			}

			if (conn.LogDebug == true)
			{
				// startInt keeps the checksum word when the payload is shorter than four bytes;
				// for an empty payload, endInt reads that same checksum.
				UInt32 startInt = BitConverter.ToUInt32(pack, 36);
				if (pack.Length >= 40 + 4)
					startInt = BitConverter.ToUInt32(pack, 40);
				UInt32 endInt = BitConverter.ToUInt32(pack, pack.Length - 4);
				lanvaria.LogServer.TcpLog.Write(string.Format("        --->@ Sync sent. proto:{0}, qn:{1}, type:{2}, iter:{3}, qsize:{4}, pack:{5}, psize:{6}, packs:{7}. StartInt:{8}, EndInt:{9}", 
					crypto, querynum, querytype, iteration, bytes.Length, 0, psize, 1, startInt, endInt));
			}

			SendPacket(conn, pack);
		}


	}
}
