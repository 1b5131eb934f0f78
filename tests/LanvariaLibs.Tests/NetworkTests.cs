using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanvaria.Common.Logging;
using Lanvaria.Network.IPHelp;
using Lanvaria.Network.Sockets;
using Xunit;

namespace LanvariaLibs.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void LocalInterfaces_AreIPv4AndIncludeLoopback()
        {
            IPAddress[] local = IPHelper.GetLocalInterfaces();
            Assert.Contains(IPAddress.Loopback, local);
            Assert.All(local, a => Assert.Equal(AddressFamily.InterNetwork, a.AddressFamily));

            // The monitor compares a snapshot with the current interfaces.
            var current = new System.Collections.Generic.List<IPAddress>();
            var added = new System.Collections.Generic.List<IPAddress>();
            var lost = new System.Collections.Generic.List<IPAddress>();
            Lanvaria.Network.NetHelp.NetMonitor.Instance.CheckInterfaces(current, added, lost);
            Assert.Contains(IPAddress.Loopback, added);
            Assert.Empty(lost);
            Assert.Equal(local.Length, current.Count);
        }

        [Fact]
        public void BestInterface_ForLoopbackIsLoopback()
        {
            Assert.Equal(IPAddress.Loopback, IPHelper.GetBestInterface(IPAddress.Loopback));
        }

        [Fact]
        public void ResolveCache_ResolvesOnceAndKeepsTheAnswer()
        {
            ResolveCache cache = new ResolveCache(new DummyLog());
            ResolvedHost first = cache.Resolve("127.0.0.1");
            Assert.NotNull(first);
            Assert.Contains(first.ReachInfos, r => IPAddress.Loopback.Equals(r.Destination) && IPAddress.Loopback.Equals(r.LocalInterface));
            Assert.Same(first, cache.Resolve("127.0.0.1"));
        }

        private class Receiver : ISocketUser
        {
            public string Text;
            public readonly ManualResetEvent Got = new ManualResetEvent(false);

            public void SocketDataAvailable(SocketListener listener, Socket socket)
            {
                byte[] buf = new byte[100];
                int n = socket.Receive(buf);
                Text = System.Text.Encoding.ASCII.GetString(buf, 0, n);
                Got.Set();
            }
        }

        [Fact]
        public void SocketListener_CallsTheUserWhenDataArrives()
        {
            using (Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                server.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                SocketListener listener = new SocketListener();
                Receiver user = new Receiver();
                listener.Start();
                try
                {
                    Assert.True(listener.AddSocket(server, user));
                    client.SendTo(System.Text.Encoding.ASCII.GetBytes("ping"), server.LocalEndPoint);
                    Assert.True(user.Got.WaitOne(5000));
                    Assert.Equal("ping", user.Text);
                }
                finally
                {
                    listener.Stop();
                }
            }
        }
    }
}
