extern alias proxy;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.SDP;
using Xunit;

namespace LanvariaSip.Tests
{
    public class SipMessageTests
    {
        const string Invite =
            "INVITE sip:bob@127.0.0.1:5070 SIP/2.0\r\n" +
            "v: SIP/2.0/UDP 127.0.0.1:5060;branch=z9hG4bK776asdhds\r\n" +
            "Max-Forwards: 70\r\n" +
            "t: Bob <sip:bob@127.0.0.1>\r\n" +
            "f: Alice <sip:alice@127.0.0.1>;tag=1928301774\r\n" +
            "i: a84b4c76e66710@127.0.0.1\r\n" +
            "CSeq: 314159 INVITE\r\n" +
            "m: <sip:alice@127.0.0.1:5060>\r\n" +
            "c: application/sdp\r\n" +
            "\r\n" +
            "v=0\r\n" +
            "o=alice 2890844526 2890844526 IN IP4 127.0.0.1\r\n" +
            "s=-\r\n" +
            "c=IN IP4 127.0.0.1\r\n" +
            "t=0 0\r\n" +
            "m=audio 49170 RTP/AVP 0 8 101\r\n" +
            "a=rtpmap:0 PCMU/8000\r\n" +
            "a=rtpmap:8 PCMA/8000\r\n" +
            "a=rtpmap:101 telephone-event/8000\r\n";

        [Fact]
        public void ParsesAndBuildsSipMessageAndSdp()
        {
            var msg = new SipMessage();
            Assert.True(msg.Parse(Invite));
            Assert.True(msg.StartLine.IsRequest);
            Assert.Equal("INVITE", msg.StartLine.Method);
            Assert.Equal("bob", msg.StartLine.RequestUri.User);
            Assert.Equal("z9hG4bK776asdhds", msg.Via.HeaderParams["branch"]);
            Assert.Equal("1928301774", msg.From.HeaderParams["tag"]);
            Assert.Equal((uint)314159, msg.CSeq.Sequence);
            Assert.Equal(5060, msg.Contact.Uri.Port);

            // Built text (full header names) parses back to the same message.
            var again = new SipMessage();
            Assert.True(again.Parse(msg.ToString()));
            Assert.Equal(msg.CallID.HeaderValue, again.CallID.HeaderValue);
            Assert.Equal("INVITE", again.CSeq.Method);

            var sdp = new SdpSessionDescription();
            Assert.True(sdp.Parse(again.MessageBody));
            SdpMediaDescription audio = sdp.MediaList[0];
            Assert.Equal("49170", audio.Port);
            RtpAudioFormat[] formats = RtpAudioFormat.FromSdpMedia(audio);
            Assert.Contains(formats, f => f.Name == "PCMA" && f.Payload == 8);

            var sdpAgain = new SdpSessionDescription();
            Assert.True(sdpAgain.Parse(sdp.ToString()));
            Assert.Equal(3, sdpAgain.MediaList[0].Formats.Count);
        }

        [Fact]
        public void RefusesWrongMessages()
        {
            var msg = new SipMessage();
            // No blank line ends the header block.
            Assert.False(msg.Parse("OPTIONS sip:a@127.0.0.1 SIP/2.0\r\nCSeq: 1 OPTIONS\r\n"));
            // A request line without the SIP version, and a status line without a numeric code.
            Assert.False(msg.Parse("OPTIONS sip:a@127.0.0.1\r\nCSeq: 1 OPTIONS\r\n\r\n"));
            Assert.False(msg.Parse("SIP/2.0 2x0 OK\r\nCSeq: 1 OPTIONS\r\n\r\n"));
            Assert.False(msg.Parse(""));
            // SDP with fewer than four lines.
            Assert.False(new SdpSessionDescription().Parse("v=0\r\ns=-\r\n"));
        }

        [Fact]
        public void ParsesUriWithBracketedIpv6Host()
        {
            var uri = new SipUri();
            Assert.True(uri.Parse("sip:alice@[2001:db8::1]:5070"));
            Assert.Equal("[2001:db8::1]", uri.Host);
            Assert.Equal(5070, uri.Port);

            var proxyUri = new proxy::Lanvaria.SipStack.Protocol.SipUri();
            Assert.True(proxyUri.Parse("sip:alice@[2001:db8::1]:5070"));
            Assert.Equal("[2001:db8::1]", proxyUri.Host);
            Assert.Equal(5070, proxyUri.Port);
        }

        [Fact]
        public void ParsesUriWithoutUserWhoseHeaderHoldsAt()
        {
            const string text = "sip:127.0.0.1;transport=udp?Replaces=a84b4c76e66710@127.0.0.1";
            var uri = new SipUri();
            Assert.True(uri.Parse(text));
            Assert.Equal("", uri.User);
            Assert.Equal("127.0.0.1", uri.Host);
            Assert.Equal("a84b4c76e66710@127.0.0.1", uri.Headers["Replaces"]);

            var proxyUri = new proxy::Lanvaria.SipStack.Protocol.SipUri();
            Assert.True(proxyUri.Parse(text));
            Assert.Equal("", proxyUri.User);
            Assert.Equal("127.0.0.1", proxyUri.Host);
        }

        [Fact]
        public void ParsesViaWithBracketedIpv6SentBy()
        {
            var via = new Via();
            Assert.True(via.ParseHeaderValue("SIP/2.0/UDP [2001:db8::1]:5070;branch=z9hG4bK1"));
            Assert.Equal("[2001:db8::1]", via.Host);
            Assert.Equal(5070, via.Port);
            Assert.True(via.ParseHeaderValue("SIP/2.0/UDP [2001:db8::1]"));
            Assert.Equal("[2001:db8::1]", via.Host);

            var proxyVia = new proxy::Lanvaria.SipStack.Protocol.Via();
            Assert.True(proxyVia.ParseHeaderValue("SIP/2.0/WSS [2001:db8::1]:5070;branch=z9hG4bK1"));
            Assert.Equal("[2001:db8::1]", proxyVia.Host);
            Assert.Equal(5070, proxyVia.Port);
        }

        [Fact]
        public void KeepsWholeFmtpAndSkipsNegativePayload()
        {
            var sdp = new SdpSessionDescription();
            Assert.True(sdp.Parse(
                "v=0\r\no=a 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n" +
                "m=audio 49170 RTP/AVP 96 -1\r\n" +
                "a=rtpmap:96 opus/48000/2\r\n" +
                "a=fmtp:96 minptime=10; useinbandfec=1\r\n"));
            RtpAudioFormat[] formats = RtpAudioFormat.FromSdpMedia(sdp.MediaList[0]);
            Assert.Single(formats);
            Assert.Equal("minptime=10; useinbandfec=1", formats[0].SpecificParameters);
        }
    }
}
