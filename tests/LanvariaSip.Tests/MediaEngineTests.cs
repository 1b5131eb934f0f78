using System.IO;
using System.Net;
using System.Net.Sockets;
using Lanvaria.Common.Logging;
using Lanvaria.MediaEngine;
using Xunit;

namespace LanvariaSip.Tests
{
    public class MediaEngineTests
    {
        [Fact]
        public void StreamsAreCreatedBoundBridgedStartedAndPooled()
        {
            // A port of the first pair is held by someone else: the service moves on to the next pair.
            using (var busy = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                busy.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                int busyPort = ((IPEndPoint)busy.LocalEndPoint).Port;
                int port = busyPort - busyPort % 2;

                var service = new MediaEngineService(new DummyLog()) { MinPort = port, MaxPort = port + 20 };
                Assert.True(service.Create(Path.GetTempPath(), new[] { MediaEngineService.ELogFlags.Enabled }));
                try
                {
                    RtpMediaStream a = service.CreateRtpStream(IPAddress.Loopback);
                    RtpMediaStream b = service.CreateRtpStream(IPAddress.Loopback);
                    Assert.True(service.BindRtpStream(a, IPAddress.Loopback));
                    Assert.True(service.BindRtpStream(b, IPAddress.Loopback));
                    Assert.Equal(port + 2, a.LocalPort);
                    Assert.Equal(port + 4, b.LocalPort);

                    var pcma = new StreamMediaFormat { MediaType = StreamMediaFormat.EMediaType.Audio, Name = "PCMA", PayloadType = 8, ClockRate = 8000, Channels = 1, PacketLength = 20 };
                    Assert.True(a.SetInMediaFormats(new[] { pcma }));
                    Assert.True(a.SetOutMediaFormat(pcma));
                    Assert.True(a.SetRemoteAddress(IPAddress.Loopback, b.LocalPort));
                    Assert.True(a.BindMainLink(b));
                    Assert.Same(b, a.BindedStream);
                    Assert.True(a.Start());
                    Assert.True(a.Stop());

                    // A bound stream is pooled, not destroyed, and handed out again.
                    service.DestroyOrPoolRtpStream(a);
                    Assert.Null(a.BindedStream);
                    Assert.Same(a, service.CreateRtpStream(IPAddress.Loopback));
                }
                finally
                {
                    service.Destroy();
                }
            }
        }

        [Fact]
        public void PooledStreamReboundManyTimesGivesItsOldPortsBack()
        {
            // Three port pairs (below the ephemeral range, so no other socket holds them); one stream pooled and bound again more often than that.
            var service = new MediaEngineService(new DummyLog()) { MinPort = 23000, MaxPort = 23005 };
            Assert.True(service.Create(Path.GetTempPath(), new[] { MediaEngineService.ELogFlags.Enabled }));
            try
            {
                for (int i = 0; i < 6; i++)
                {
                    RtpMediaStream s = service.CreateRtpStream(IPAddress.Loopback);
                    Assert.True(service.BindRtpStream(s, IPAddress.Loopback), "bind " + i);
                    service.DestroyOrPoolRtpStream(s);
                }
            }
            finally
            {
                service.Destroy();
            }
        }
    }
}
