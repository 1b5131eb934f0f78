/*
 * Declares two plain data holders with public fields and no behavior: one gathers websocket
 * packets with arrival ticks and counts, the other bundles a header, HTTP content and TCP
 * connection passed to its constructor.
 */
using System;
using System.Collections;
using lanvaria.Tcp.WSEngine;

namespace lanvaria.Tcp.WebSocket
{
    /// <summary>
    /// Класс содержит полный буфер полученных данных с вебсокета
    /// и набор флагов.
    /// </summary>
    public class CWSDataCollector
    {
        
        public Object[] Packets;
        public uint TickFirstArrive;
        public uint TickLastArrive;

        public int PacketCount;
        public int CurrentContentLength;

        /// <summary>
        /// Only this table and the two strings get initializers; Packets is null until assigned.
        /// </summary>
        public Hashtable PacketsHash = new Hashtable();
        public String MessageId="";
        public String Proto="";



    }

    public class SockListenerContext
    {
        public TcpHeaderInfo HeaderInfo;
        public CHttpContent Content;
        public TcpConnection TcpUtil;


        /// <summary>
        /// Stores the three arguments as given, without null checks.
        /// </summary>
        public SockListenerContext(TcpHeaderInfo hinfo, CHttpContent content, TcpConnection tcp)
        {
            this.HeaderInfo = hinfo;
            this.Content = content;
            this.TcpUtil = tcp;

        }
    }
}
