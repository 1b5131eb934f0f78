/*
 * Frames packets out of a connection's queue of received byte chunks and prunes dead sockets from
 * a multi-socket listener's shared collections. CheckPacket reads a 40-byte header and checks its
 * checksum, protocol value and length. If the whole packet has arrived, it strips the header and
 * content from the queue and keeps any bytes left over for the next packet. Otherwise it records
 * the expected length so later calls can return early until enough data is buffered.
 * FilterSocketsOnMultiThread works under the socket list's lock and hands each connection whose
 * socket has dropped to SockFinal.
 */
namespace lanvaria.Tcp
{
   using System;
   using System.Web;
   using System.Management;
   using System.Net.Sockets;
   using System.Collections;
   using lanvaria.Tcp.Binary;
   using lanvaria.CabLib;
   
   using lanvaria.Objects;
   using lanvaria.LogServer;
   using Server;

   public partial class TcpSocketProtocol
   {
      private EPacketReceiveMode CheckPacket(COkTcpConnection conn, Queue dqueue, ref byte[] header, ref byte[] content)
      {
         byte[] part;
         int len = conn.internal_CurrentDataLen;
         // Every packet starts with a fixed 40-byte header, so nothing can be parsed until at
         // least that many bytes are buffered across all chunks.
         if (len < 40)
            return EPacketReceiveMode.NoHeader;
         else if (conn.WaitPacketLen > 0 && len < conn.WaitPacketLen)
            return EPacketReceiveMode.NoContent;
         else
         {
            byte[] headerBytes = null;
            int collect = 0;
            // Peek leaves the queue unchanged, so the header is read here without consuming it.
            part = ((CPartialData)dqueue.Peek()).data;
            if (part.Length >= 40)
               headerBytes = part;
            else
            {
               headerBytes = new byte[40];
               int cnt = dqueue.Count;
               // Each chunk is dequeued and re-enqueued exactly once, so after cnt turns the queue
               // is back in its original order while the first 40 bytes have been copied out.
               for (int ii = 0; ii < cnt; ii++)
               {
                  CPartialData d = (CPartialData)dqueue.Dequeue();
                  if (collect < 40)
                  {
                     part = d.data;
                     int copylen = Math.Min(40 - collect, part.Length);
                     Array.Copy(part, 0, headerBytes, collect, copylen);
                     collect += copylen;
                  }
                  dqueue.Enqueue(d);
               }
            }

            Int16 PROTO = BitConverter.ToInt16(headerBytes, 0);
            // contentLen is the total packet size including the header, so the payload is
            // contentLen - 40 bytes.
            int contentLen = BitConverter.ToInt32(headerBytes, 2);
            Int64 Qnum = (Int64)BitConverter.ToUInt64(headerBytes,
               18);
            UInt32 crcRcv = BitConverter.ToUInt32(headerBytes, 36);
            // The checksum covers header bytes 0..35: the first four bytes of an MD5 digest when
            // PROTO is 8793, a CRC32 otherwise.
            uint crcCalc = 0;
            switch (PROTO)
            {
            case 8793:
               {
                  byte[] md5 = Crypt.GetMD5Bytes(headerBytes, 0, 36);
                  crcCalc = BitConverter.ToUInt32(md5, 0);
                  break;
               }
            default:
               {
                  crcCalc = Crypt.GetCRC32(headerBytes, 0, 36);
                  break;
               }
            }
            int ilen = contentLen - 40;
            switch (PROTO)
            {
            // Only these two protocol values are accepted; any other header is rejected.
            case 8794:
            case 8793:
               if (crcRcv != crcCalc)
               {
                  if (conn.LogTransportErrors)
                     TcpLog.Write(String.Format("          CheckSum invalid. qn:{0}", Qnum));
                  return EPacketReceiveMode.WrongHeader;
               }
               else if (contentLen < 40)
               {
                  if (conn.LogTransportErrors)
                     TcpLog.Write(String.Format("          Length invalid. qn:{0}", Qnum));
                  return EPacketReceiveMode.WrongHeader;
               }
               else
               {
                  conn.OppositeProto = PROTO;
                  header = headerBytes;
                  // If the full packet is not yet buffered, nothing is consumed and WaitPacketLen
                  // makes the next calls return NoContent until len reaches contentLen.
                  if (len >= contentLen)
                  {
                     content = new byte[ilen];
                     collect = 0;
                     int remainLen = 40;
                     // remainLen counts header bytes still to skip and collect counts payload
                     // bytes copied. For chunks of 30 and 50 bytes with contentLen 60 (ilen 20),
                     // the first chunk is skipped and dequeued. The second skips 10 bytes, copies
                     // 20 and keeps its last 20 bytes as the head chunk, and the running total
                     // drops by 30 each time.
                     while (collect < ilen || remainLen > 0)
                     {
                        CPartialData d = (CPartialData)dqueue.Peek();
                        part = d.data;
                        int partLen = part.Length;
                        int copylen = Math.Max(0, partLen - remainLen);
                        int remain = Math.Min(remainLen, partLen);
                        remainLen -= remain;
                        copylen = Math.Min(ilen - collect, copylen);
                        if (remain < partLen && copylen > 0)
                        {
                           Array.Copy(part, remain, content, collect, copylen);
                           collect += copylen;
                        }
                        // rem is the part of this chunk beyond the packet. It is trimmed into a
                        // new array so the next call starts reading at the next packet's header.
                        int rem = partLen - remain - copylen;
                        if (rem > 0)
                        {
                           byte[] r = new byte[rem];
                           Array.Copy(part, partLen - rem, r, 0, rem);
                           d.data = r;
                           conn.internal_CurrentDataLen -= partLen - rem;
                        }
                        else
                        {
                           dqueue.Dequeue();
                           conn.internal_CurrentDataLen -= partLen;
                        }
                     }
                     return EPacketReceiveMode.Ready;
                  }
                  else
                  {
                     conn.WaitPacketLen = contentLen;
                     return EPacketReceiveMode.NoContent;
                  }
               }
            default:
               {
                  if (conn.LogTransportErrors)
                     TcpLog.Write(String.Format("          Proto invalid. qn:{0}", Qnum));
                  return EPacketReceiveMode.WrongHeader;
               }
            }
         }
      }

      protected void    FilterSocketsOnMultiThread(TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
      {
         // Locking the list's SyncRoot keeps other threads using the same lock from changing the
         // socket list while it is filtered.
         lock( socksXX.SyncRoot )
         {
            int removed = 0;
            Hashtable hh = new Hashtable();
            for (int i=0; i<socksXX.Count; i++)
            {
               Socket s = socksXX[i] as Socket;
               if (s != null && s.Connected == true && s.Handle.Equals(-1) == false)
               {
                  hh[s.Handle.ToInt32()] = s;
               }
               else
               {
                  socksXX.RemoveAt(i);
                  // Stepping i back after RemoveAt keeps the element that shifted into slot i from
                  // being skipped.
                  i--;
                  removed++;
               }
            }

            DictionaryEntry[] eArray = new DictionaryEntry[connsXX.Count];
            // A snapshot array is iterated instead of the table, so SockFinal can change connsXX
            // without disturbing this loop.
            connsXX.CopyTo(eArray, 0);
            for (int i=0; i<eArray.Length; i++)
            {
               COkTcpConnection connX = eArray[i].Value as COkTcpConnection;

               // The scan stops at the first entry whose value is not a COkTcpConnection, and
               // later entries are not checked.
               if (connX == null)
                  break;

               // A connection is finalized only when its handle is missing from the live set and
               // its own socket also fails the connected or handle check.
               if (hh.Contains(connX.handle) == false
                  && (connX.sock.Connected == false 
                  || connX.sock.Handle.Equals(-1) == true))
               {
                  if (m_LogListener == true)
	                  TcpLog.Write(String.Format("--- MultiSock listener finalized socket {0}", 
                        connX.endpointr.ToString()));
                  SockFinal(null, connX, tcp, socksXX, connsXX, datasXX);
               }
            }

            if (m_LogListener == true)
	            TcpLog.Write(String.Format("<-- MultiSock listener removed {0} socks due to exception. Remain {1}/{2}", 
                                        removed, socksXX.Count, connsXX.Count));
         } //lock
      }

   }
}
