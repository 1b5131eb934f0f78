/*
 * Builds single-packet sync control messages (check query, OK and error answers, abort) and passes
 * them to SendPacket. Each entry point fills a CRemoteSyncParam and funnels into one builder. That
 * builder writes a 40-byte header of protocol, sizes, packet index and count, query number, type,
 * sender thread priority, iteration and message type, checksums the first 36 bytes, then appends
 * the payload. Payloads larger than m_MaxPackSize are dropped without sending anything.
 */
using System.Text;
using System;
using System.Net.Sockets;
namespace lanvaria.Tcp
{
	public partial class TcpSocketProtocol
	{

		/// <summary>
		/// checks state of target
		/// </summary>
		private void internal_SendSync_QueryCheck(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) 
		{
			internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncCheckQuery);
		}

		/// <summary>
		/// answer to sync query, target is ok and execute query
		/// </summary>
		private void internal_SendSync_QueryAnswerOK(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) 
		{
			internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncCheckAnswerOk);
		}

		/// <summary>
		/// answer to sync query, something wrong with target
		/// </summary>
		private void internal_SendSync_QueryAnswerERR(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) 
		{
			internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncCheckAnswerErr);
		}

		private void internal_SendSync_QueryAbort(COkTcpConnection conn, long querynum) 
		{
			// An abort has no payload, so the packet is the 40-byte header alone, with iteration
			// fixed at 1.
			internal_SendSync(conn, querynum, 1, new byte[0], EQueryType.QueryAbort);
		}

		/// <summary>
		/// when we need to send query sync
		/// </summary>
		private void internal_SendSync(COkTcpConnection conn, long querynum, int iteration, byte[] bytes, EQueryType querytype) 
		{
			CRemoteSyncParam p = new CRemoteSyncParam();
			p.conn = conn;
			p.querynum = querynum;
			p.iteration = iteration;
			p.serialized = bytes;
			p.querytype = querytype;
			internal_SendSync(p);
		}

		/// <summary>
		/// when we need to send query sync
		/// </summary>
		private void internal_SendSync(CRemoteSyncParam e)
		{
			COkTcpConnection conn = e.conn;
			long querynum = e.querynum;
			int iteration = e.iteration;
			byte[] serialized = e.serialized;
			EQueryType querytype = e.querytype;
			// msgtype is never set by the overload above, so it holds whatever CRemoteSyncParam
			// defaults to.
			ETcpMsgType msgtype = e.msgtype;
			var _tp = System.Threading.Thread.CurrentThread.Priority;
			short threadprio = (short) _tp;
			short proto= conn.OppositeProto;
			// A connection whose opposite protocol is still 0 uses the instance default, so the
			// header and checksum choice still get a non-zero value.
			if (proto==0)proto = this.m_DefaultInitProto;
			// ** check package size not to exceed maxsize
			if (serialized.Length>this.m_MaxPackSize)
			{
				return;
			}
			// Payload goes after a fixed 40-byte header; for a 100-byte payload l is 140 and
			// QuerySize holds 100.
			int l = serialized.Length+40;
			byte[] pack = new byte[l];
			Array.Copy(BitConverter.GetBytes(proto), 0, pack, 0, 2); // protocol
			Array.Copy(BitConverter.GetBytes(l), 0, pack, (int)EBytePacketInfo.TotalPacketSize, 4); // data size
			// Sync messages always fit in one packet: index 0 of a count of 1.
			Array.Copy(BitConverter.GetBytes(0), 0, pack, (int)EBytePacketInfo.PacketNum, 4); // pack num
			Array.Copy(BitConverter.GetBytes(System.Convert.ToInt32(1)), 0, pack, (int)EBytePacketInfo.PacketCount, 4); // all packs
			Array.Copy(BitConverter.GetBytes(serialized.Length), 0, pack, (int)EBytePacketInfo.QuerySize, 4); // query size
			Array.Copy(BitConverter.GetBytes(querynum), 0, pack, (int)EBytePacketInfo.QueryNum, 8); // querynum
			pack[(int)EBytePacketInfo.QueryType] = (byte) querytype;
			byte th = (byte) threadprio;
			// ThreadPriority enum values are small, so the short-to-byte casts keep them intact.
			pack[(int)EBytePacketInfo.Priority] = th; // thread priority
			pack[(int)EBytePacketInfo.Iteration] = (byte) iteration; // iteration
			pack[29] = 0; // session
			pack[(int)EBytePacketInfo.MsgType] = (byte) msgtype;
			long crc32 = 0;
			// Writes five zero bytes at 31..35 to clear that header span before the checksum is
			// taken over it.
			Array.Copy(BitConverter.GetBytes(crc32), 0, pack, 31, 5);
			uint crc32num = 0;
            byte[] md5_16 = null;
            switch (proto)
            {
                case 8793:
                    // Only the first 4 bytes of the MD5 digest are kept as the checksum value.
                    md5_16 = lanvaria.Objects.Crypt.GetMD5Bytes(pack, 0, 36);
                    crc32num = BitConverter.ToUInt32(md5_16, 0);
                    break;
                case 8794:
                default:
                    // Checksum covers header bytes 0..35 only and is taken before the payload is
                    // copied in, so it does not protect the payload.
                    crc32num = lanvaria.Objects.Crypt.GetCRC32(pack, 0, 36);
                    break;
            }
			Array.Copy(BitConverter.GetBytes(crc32num), 0, pack, (int)EBytePacketInfo.CheckSum, 4);
			Array.Copy(serialized, 0, pack, 40, serialized.Length);
			switch (proto)
            {
                case 8793:
                    return;
            }
            if (conn.LogDebug)
            {
                var xint = BitConverter.ToUInt32(pack, 36);
                // StartInt is read from the first payload word when there are at least 4 payload
                // bytes, otherwise from offset 36.
                if (pack.Length >= 44) xint = BitConverter.ToUInt32(pack, 40);
                // EndInt is the last 4 bytes of the packet, which for an empty payload fall inside
                // the header.
                var lint = BitConverter.ToUInt32(pack, pack.Length - 4);
                LogServer.TcpLog.Write(string.Format("        --->@ Sync sent. proto:{0}, qn:{1}, type:{2}, iter:{3}, qsize:{4}, pack:{5}, psize:{6}, packs:{7}. StartInt:{8}, EndInt:{9}", proto, querynum, querytype, iteration, serialized.Length, 0, l, 1, xint, lint));
            }
            this.SendPacket(conn, pack, 0);
		}

	}
}
