/*
 * Parses framed packets out of a connection's queue of received byte chunks, and finalizes
 * connections whose sockets have gone away. CheckPacket reads a 40-byte header, which may span
 * several chunks, and validates its protocol id, checksum and length. It then either records how
 * many bytes to wait for or cuts the content out of the queue, updating the connection's
 * buffered-byte count as it goes. FilterSocketsOnMultiThread prunes dead sockets from the shared
 * list under its SyncRoot lock, then hands connections with no live socket to SockFinal.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using lanvaria.Objects;
using lanvaria.Tcp.Binary;
using lanvaria.LogServer;

namespace lanvaria.Tcp
{
    public partial class TcpSocketProtocol
    {
        private lanvaria.Tcp.Binary.EPacketReceiveMode CheckPacket(COkTcpConnection conn, System.Collections.Queue dqueue, ref byte[] header, ref byte[] content) {
            System.Byte[] buffer = null;
            int dataLen = conn.internal_CurrentDataLen;
            // Below 40 buffered bytes not even the header is complete, so nothing is examined yet.
            if (dataLen < 40) {
                return EPacketReceiveMode.NoHeader;
            }
            // A non-zero WaitPacketLen comes from an earlier call that read a valid header, so
            // re-parsing is skipped until the whole packet has arrived.
            if ((conn.WaitPacketLen > 0) && (dataLen < conn.WaitPacketLen)) {
                return EPacketReceiveMode.NoContent;
            }
            System.Byte[] headerBytes = null;
            int copied = 0;
            buffer = ((lanvaria.Tcp.CPartialData)dqueue.Peek()).data;
            // When the first chunk alone holds the header, that chunk's array is used directly, so
            // the header returned can be longer than 40 bytes.
            if (buffer.Length >= 40) {
                headerBytes = buffer;
            } 
            else {
                headerBytes = new Byte[40];
                int partsCount = dqueue.Count;
                // Every part is dequeued and re-enqueued, rotating the queue once so chunk order
                // is unchanged while the first 40 bytes are copied out.
                for (int i = 0; i < partsCount; i++) {
                    lanvaria.Tcp.CPartialData part = (lanvaria.Tcp.CPartialData)dqueue.Dequeue();
                    if (copied < 40) {
                        buffer = part.data;
                        int toCopy = System.Math.Min(40 - copied, buffer.Length);
                        System.Array.Copy(buffer, 0, headerBytes, copied, toCopy);
                        copied += toCopy;
                    }
                    dqueue.Enqueue(part);
                }
            }
            // Header layout as read here: protocol id at offset 0, total packet length at 2, query
            // number at 18, checksum at 36.
            short proto = System.BitConverter.ToInt16(headerBytes, 0);
            int packetLen = System.BitConverter.ToInt32(headerBytes, 2);
            long queryNumber = (long)System.BitConverter.ToUInt64(headerBytes, 0x12);
            UInt32 checkSum = System.BitConverter.ToUInt32(headerBytes, 0x24);
            UInt32 calcSum = 0;
            switch (proto) {
            case 0x2259:
                // For 0x2259 the checksum is the first four bytes of an MD5 over header bytes 0 to
                // 35; other ids use CRC32 over the same range.
                System.Byte[] hashBytes = lanvaria.Objects.Crypt.GetMD5Bytes(headerBytes, 0, 0x24);
                calcSum = System.BitConverter.ToUInt32(hashBytes, 0);
                break;

            default:
                calcSum = lanvaria.Objects.Crypt.GetCRC32(headerBytes, 0, 0x24);
                break;
            }
            int contentLen = packetLen - 40;
            // Only ids 0x2259 and 0x225A are accepted; any other id falls through to the
            // WrongHeader return below.
            switch (proto) {
            case 0x2259:
            case 0x225A:
                if (checkSum != calcSum)  {
                    if (conn.LogTransportErrors) {
                        lanvaria.LogServer.TcpLog.Write(System.String.Format("          CheckSum invalid. qn:{0}", queryNumber));
                    }
                    return EPacketReceiveMode.WrongHeader;
                }
                // The total length includes the header, so anything under 40 would make contentLen
                // negative.
                if (packetLen < 40) {
                    if (conn.LogTransportErrors) {
                        lanvaria.LogServer.TcpLog.Write(System.String.Format("          Packet length invalid. qn:{0}", queryNumber));
                    }
                    return EPacketReceiveMode.WrongHeader;
                }
                conn.OppositeProto = proto;
                header = headerBytes;
                // WaitPacketLen is stored so that later calls return early at the check above
                // until enough bytes are buffered.
                if (dataLen < packetLen) {
                    conn.WaitPacketLen = packetLen;
                    return EPacketReceiveMode.NoContent;
                }
                content = new Byte[contentLen];
                copied = 0;
                // headerLeft counts header bytes still to skip across chunks. For example, with
                // chunks of 30 and 50 bytes and packetLen 60: the 30-byte chunk is all header and
                // is dequeued; the 50-byte chunk gives 10 header bytes and 20 content bytes and
                // keeps its last 20.
                for (int headerLeft = 40; ((copied < contentLen) || (headerLeft > 0));) {
                    lanvaria.Tcp.CPartialData partData = (lanvaria.Tcp.CPartialData)dqueue.Peek();
                    buffer = partData.data;
                    int partLen = buffer.Length;
                    int contentPart = System.Math.Max(0, partLen - headerLeft);
                    int headerPart = System.Math.Min(headerLeft, partLen);
                    headerLeft -= headerPart;
                    contentPart = System.Math.Min((contentLen - copied), contentPart);
                    if ((headerPart < partLen) && (contentPart > 0)) {
                        System.Array.Copy(buffer, headerPart, content, copied, contentPart);
                        copied += contentPart;
                    }
                    int rest = (partLen - headerPart) - contentPart;
                    // A partly used chunk is replaced by its unread tail and stays at the head of
                    // the queue for the next packet.
                    if (rest > 0) {
                        System.Byte[] restBytes = new Byte[rest];
                        System.Array.Copy(buffer, (partLen - rest), restBytes, 0, rest);
                        partData.data = restBytes;
                        conn.internal_CurrentDataLen -= (partLen - rest);
                        continue;
                    }
                    dqueue.Dequeue();
                    conn.internal_CurrentDataLen -= partLen;
                }
                return EPacketReceiveMode.Ready;
            }
            if (conn.LogTransportErrors) {
                lanvaria.LogServer.TcpLog.Write(System.String.Format("          Proto invalid. qn:{0}", queryNumber));
            }
            return EPacketReceiveMode.WrongHeader;
        }

        protected void FilterSocketsOnMultiThread(lanvaria.Tcp.TcpConnection tcp, System.Collections.ArrayList socksXX, System.Collections.Hashtable connsXX, System.Collections.Hashtable datasXX) {
            System.Object lockObj = null;
            int removed = 0;
            try {
                // All filtering and finalizing happen while holding the socket list's SyncRoot.
                System.Threading.Monitor.Enter(lockObj = socksXX.SyncRoot);
                System.Collections.Hashtable handles = new System.Collections.Hashtable();
                for (int i = 0; i < socksXX.Count; i++) {
                    lanvaria.Tcp.ISocketLike sock = socksXX[i] as lanvaria.Tcp.ISocketLike;
                    if (((sock != null) && (sock.Connected)) && (!sock.Handle.Equals(-1))) {
                        handles[sock.Handle.ToInt32()] = sock;
                    } 
                    else {
                        // Decrementing i keeps the index on the element shifted into the removed
                        // slot.
                        socksXX.RemoveAt(i);
                        i--;
                        removed++;
                        continue;
                    }
                }
                System.Collections.DictionaryEntry[] entries = new System.Collections.DictionaryEntry[connsXX.Count];
                // Connections are iterated over a snapshot, so SockFinal can alter connsXX without
                // disturbing the loop.
                connsXX.CopyTo(entries, 0);
                for (int j = 0; j < entries.Length; j++) {
                    lanvaria.Tcp.COkTcpConnection connection = entries[j].Value as lanvaria.Tcp.COkTcpConnection;
                    if (connection == null) {
                        // The first entry whose value is not a COkTcpConnection ends the scan;
                        // later entries are not checked.
                        break;
                    }
                    if ((!handles.Contains(connection.handle)) && ((!connection.UnderlyingSocket.Connected) || (connection.UnderlyingSocket.Handle.Equals(-1)))) {
                        if (m_LogListener) {
                            lanvaria.LogServer.TcpLog.Write(System.String.Format("{0}. --- MultiSock listener finalized socket {1}", m_ConfigS, connection.endpointr.ToString()));
                        }
                        this.SockFinal(null, connection, tcp, socksXX, connsXX, datasXX);
                    }  
                }
            } 
            finally  {
                // Exit is called only if Enter was reached, since lockObj is assigned within the
                // Enter call.
                if (lockObj != null) {
                    System.Threading.Monitor.Exit(lockObj);
                }
            }
            if (m_LogListener) {
                lanvaria.LogServer.TcpLog.Write(System.String.Format("{0}. <-- MultiSock listener removed {1} socks due to exception. Remain {2}/{3}", m_ConfigS, removed, socksXX.Count, connsXX.Count));
            }
        }
    }
}
