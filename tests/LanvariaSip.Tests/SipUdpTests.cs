using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanvaria.Common.Logging;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;
using Lanvaria.SipStack.UA;
using Lanvaria.SipStack.UA.Invite;
using Lanvaria.SipStack.UA.Registration;
using Xunit;

namespace LanvariaSip.Tests
{
    /// <summary>One SIP endpoint on 127.0.0.1, wired as the stack's own user (042's ProxyUserAgent) wires it.</summary>
    sealed class SipNode : ITransactionUser, IDisposable
    {
        public readonly Log Log = new DummyLog();
        public readonly IPEndPoint EndPoint;
        public readonly TransportManager Transport;
        public readonly TransactionManager Transactions = new TransactionManager();
        public readonly ConcurrentDictionary<string, Session> Sessions = new ConcurrentDictionary<string, Session>();
        public Func<ITransaction, SipMessage, Session> NewSession = (t, m) => null;
        public readonly BlockingCollection<SipMessage> Unrouted = new BlockingCollection<SipMessage>();

        public SipNode()
        {
            using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                EndPoint = (IPEndPoint)probe.LocalEndPoint;
            }
            Transport = new TransportManager(Log);
            Transactions.DefaultTransactionUser = this;
            Transport.TransportUser = Transactions;
            Transactions.TransportManager = Transport;
            Assert.True(Transport.AddTransport(EndPoint));
        }

        // Messages go to the live session of their Call-ID, else to a new one, else to Unrouted.
        public void Transaction_MessageReceived(ITransaction transaction, SipMessage message)
        {
            Session session;
            string callId = message.CallID.HeaderValue;
            if (!Sessions.TryGetValue(callId, out session) || IsTerminated(session))
            {
                session = NewSession(transaction, message);
                if (session != null) Sessions[callId] = session;
            }
            if (session != null) session.Transaction_MessageReceived(transaction, message);
            else Unrouted.Add(message);
        }

        // A session answers and then terminates under its dialog's lock: the answer's follow-up waits for that.
        static bool IsTerminated(Session session)
        {
            lock (session.Dialog) return session.Dialog.State == Dialog.EDialogState.TERMINATED;
        }

        public void Transaction_TransportError(ITransaction transaction) { }
        public void Transaction_TimerExpired(ITransaction transaction) { }
        public void Dispose() { Transport.Dispose(); }
    }

    public class SipUdpTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void ClientAndServerTransactionsOverUdp()
        {
            using (var a = new SipNode())
            using (var b = new SipNode())
            {
                SipMessage request = null;
                b.NewSession = (transaction, req) =>
                {
                    request = req;
                    var ok = new SipMessage();
                    ok.StartLine.StatusCode = EStatusCode.CODE_200_OK;
                    ok.StartLine.ReasonPhrase = "OK";
                    foreach (Via via in req.ViaList) { var copy = new Via(); copy.CopyFrom(via); ok.ViaList.Add(copy); }
                    ok.From = new From(); ok.From.CopyFrom(req.From);
                    ok.To = new To(); ok.To.CopyFrom(req.To);
                    ok.CallID = new SipHeader(); ok.CallID.CopyFrom(req.CallID);
                    ok.CSeq = new CSeq(req.CSeq);
                    ok.LocalPoint = req.LocalPoint;
                    ok.RemotePoint = req.RemotePoint;
                    Assert.True(transaction.SendMessage(ok));
                    return null;
                };

                var options = new SipMessage();
                Assert.True(options.Parse(
                    "OPTIONS sip:bob@127.0.0.1 SIP/2.0\r\n" +
                    "Via: SIP/2.0/UDP 127.0.0.1:" + a.EndPoint.Port + ";branch=z9hG4bK" + Guid.NewGuid().ToString("N") + "\r\n" +
                    "From: <sip:alice@127.0.0.1>;tag=a1\r\nTo: <sip:bob@127.0.0.1>\r\n" +
                    "Call-ID: " + Guid.NewGuid().ToString("N") + "\r\nCSeq: 7 OPTIONS\r\nContent-Length: 0\r\n\r\n"));
                options.LocalPoint = a.EndPoint;
                options.RemotePoint = b.EndPoint;

                ITransaction client = a.Transactions.CreateTransaction(options, false);
                client.TransactionUser = a;
                Assert.True(client.SendMessage(options));

                SipMessage answer;
                Assert.True(a.Unrouted.TryTake(out answer, Wait));
                Assert.Equal(EStatusCode.CODE_200_OK, answer.StartLine.StatusCode);
                Assert.Equal(options.CallID.HeaderValue, answer.CallID.HeaderValue);
                Assert.Equal("OPTIONS", request.StartLine.Method);
            }
        }

        [Fact]
        public void ReceivesRequestLargerThan2048Bytes()
        {
            using (var b = new SipNode())
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                string body = new string('x', 3000);
                byte[] datagram = System.Text.Encoding.ASCII.GetBytes(
                    "MESSAGE sip:bob@127.0.0.1 SIP/2.0\r\n" +
                    "Via: SIP/2.0/UDP 127.0.0.1:" + ((IPEndPoint)udp.Client.LocalEndPoint).Port + ";branch=z9hG4bK" + Guid.NewGuid().ToString("N") + "\r\n" +
                    "From: <sip:alice@127.0.0.1>;tag=a1\r\nTo: <sip:bob@127.0.0.1>\r\n" +
                    "Call-ID: " + Guid.NewGuid().ToString("N") + "\r\nCSeq: 1 MESSAGE\r\n" +
                    "Content-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                udp.Send(datagram, datagram.Length, b.EndPoint);

                SipMessage request;
                Assert.True(b.Unrouted.TryTake(out request, Wait));
                Assert.Equal(body, request.MessageBody);
            }
        }

        class InviteUser : IInviteSessionUser
        {
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public EStatusCode Answer = EStatusCode.CODE_200_OK;

            public void InviteSession_ReceivedInvite(InviteSession session, SipMessage invite)
            {
                Events.Add("invite");
                var ok = new SipMessage();
                ok.StartLine.StatusCode = Answer;
                ok.CSeq = new CSeq(invite.CSeq);
                session.SendResponse(ok);
            }
            public void InviteSession_ReceivedAck(InviteSession session, SipMessage ack) { Events.Add("ack"); }
            public void InviteSession_ReceivedCancel(InviteSession session, SipMessage cancel) { Events.Add("cancel"); }
            public void InviteSession_ReceivedRequest(InviteSession session, SipMessage request) { Events.Add(request.StartLine.Method); }
            public void InviteSession_ReceivedResponse(InviteSession session, SipMessage response)
            {
                Events.Add(((int)response.StartLine.StatusCode).ToString());
                if (response.StartLine.Is2xxResponse) session.SendAck(new SipMessage());
            }
            public void InviteSession_Terminated(InviteSession session) { Events.Add("terminated"); }
        }

        static string Next(InviteUser user)
        {
            string e;
            return user.Events.TryTake(out e, Wait) ? e : "timeout";
        }

        [Fact]
        public void InviteDialogInvite200AckBye()
        {
            using (var a = new SipNode())
            using (var b = new SipNode())
            {
                var caller = new InviteUser();
                var callee = new InviteUser();
                b.NewSession = (t, m) => m.StartLine.Method == "INVITE"
                    ? new InviteSession(b.Log, b.Transactions, b.Transport, new Dialog(), callee) : null;

                var session = new InviteSession(a.Log, a.Transactions, a.Transport, new Dialog(), caller);
                var invite = new SipMessage();
                invite.From = new From(); invite.From.Uri.User = "alice"; invite.From.Uri.Host = "127.0.0.1";
                invite.To = new To(); invite.To.Uri.User = "bob"; invite.To.Uri.Host = "127.0.0.1";
                invite.CallID = new SipHeader(); invite.CallID.HeaderValue = Guid.NewGuid().ToString("N");
                invite.LocalPoint = a.EndPoint;
                invite.RemotePoint = b.EndPoint;
                a.Sessions[invite.CallID.HeaderValue] = session;
                Assert.True(session.SendInvite(invite));

                Assert.Equal("invite", Next(callee));
                Assert.Equal("200", Next(caller));
                Assert.Equal("ack", Next(callee));
                Assert.Equal(Dialog.EDialogState.CONFIRMED, session.Dialog.State);

                session.Disconnect();
                Assert.Equal("terminated", Next(callee));
                Assert.Equal(Dialog.EDialogState.TERMINATED, session.Dialog.State);
                Assert.Equal(Dialog.EDialogState.TERMINATED, b.Sessions[invite.CallID.HeaderValue].Dialog.State);
            }
        }

        [Fact]
        public void CancelWithOtherCSeqIsAnswered481AndLeavesCallRinging()
        {
            using (var b = new SipNode())
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var callee = new InviteUser { Answer = EStatusCode.CODE_180_RINGING };
                b.NewSession = (t, m) => m.StartLine.Method == "INVITE"
                    ? new InviteSession(b.Log, b.Transactions, b.Transport, new Dialog(), callee) : null;
                udp.Client.ReceiveTimeout = (int)Wait.TotalMilliseconds;
                int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                string branch = "z9hG4bK" + Guid.NewGuid().ToString("N"), callId = Guid.NewGuid().ToString("N");
                Func<string, string> request = (method) => method + " sip:bob@127.0.0.1 SIP/2.0\r\n" +
                    "Via: SIP/2.0/UDP 127.0.0.1:" + port + ";branch=" + branch + "\r\n" +
                    "From: <sip:alice@127.0.0.1>;tag=a1\r\nTo: <sip:bob@127.0.0.1>\r\nCall-ID: " + callId + "\r\n" +
                    "CSeq: " + (method == "INVITE" ? "1" : "2") + " " + method + "\r\n" +
                    "Contact: <sip:alice@127.0.0.1:" + port + ">\r\nContent-Length: 0\r\n\r\n";
                Func<string, SipMessage> answerTo = (method) =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    while (true)
                    {
                        var msg = new SipMessage();
                        Assert.True(msg.Parse(System.Text.Encoding.ASCII.GetString(udp.Receive(ref from))));
                        if (msg.CSeq.Method == method && msg.StartLine.StatusCode != EStatusCode.CODE_100_TRYING) return msg;
                    }
                };

                byte[] invite = System.Text.Encoding.ASCII.GetBytes(request("INVITE"));
                udp.Send(invite, invite.Length, b.EndPoint);
                Assert.Equal(EStatusCode.CODE_180_RINGING, answerTo("INVITE").StartLine.StatusCode);

                // A CANCEL whose CSeq number is not the INVITE's matches no pending INVITE.
                byte[] cancel = System.Text.Encoding.ASCII.GetBytes(request("CANCEL"));
                udp.Send(cancel, cancel.Length, b.EndPoint);
                Assert.Equal(EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST, answerTo("CANCEL").StartLine.StatusCode);
                Assert.Equal("invite", Next(callee));
                lock (b.Sessions[callId].Dialog) Assert.Equal(Dialog.EDialogState.EARLY, b.Sessions[callId].Dialog.State);
            }
        }

        class RegistrationUser : IRegisterSessionUser
        {
            public SipAccount Account;
            public readonly BlockingCollection<SipRegistrationState> States = new BlockingCollection<SipRegistrationState>();

            public void RegisterSession_BeginGetAccount(RegisterSession regSession, int requestId, SipUri toUri, EndGetAccountHandler callback)
            {
                var state = new SipRegistrationState();
                state.Nonce = Guid.NewGuid().ToString("N");
                state.Opaque = "opaque";
                state.Realm = Account.Domain;
                ThreadPool.QueueUserWorkItem(_ => callback(true, requestId, toUri.User == Account.UserName ? Account : null, state));
            }

            public void RegisterSession_BeginSetRegState(RegisterSession regSession, int requestId, SipAccount account, SipRegistrationState regState, EndSetRegStateHanlder callback)
            {
                States.Add(regState);
                ThreadPool.QueueUserWorkItem(_ => callback(true, requestId));
            }
        }

        static void Register(string clientPassword, Action<RegistrationUser, RegistrationUser> check)
        {
            using (var client = new SipNode())
            using (var registrar = new SipNode())
            {
                var registrarUser = new RegistrationUser();
                registrarUser.Account = new SipAccount { UserName = "alice", Password = "secret", Domain = "127.0.0.1", MinIncomingExpires = 60 };
                registrar.NewSession = (t, m) => m.StartLine.Method == "REGISTER"
                    ? new RegisterSessionServer(registrar.Log, registrar.Transactions, registrar.Transport, new Dialog(), registrarUser) : null;

                var clientUser = new RegistrationUser();
                var session = new RegisterSessionClient(client.Log, client.Transactions, client.Transport, new Dialog(), clientUser);
                session.StartClient(new SipAccount
                {
                    UserName = "alice", Password = clientPassword, Domain = "127.0.0.1", DomainPort = registrar.EndPoint.Port,
                    LocalPort = client.EndPoint.Port, OutcomingExpires = 30
                });
                check(clientUser, registrarUser);
                session.Terminate();
            }
        }

        [Fact]
        public void RegisterWithDigestToRegistrarThatWantsLongerExpires()
        {
            // 30 s is answered 423 (Min-Expires 60); the retry with 60 s is challenged 401 and,
            // with the digest made from the password, answered 200.
            Register("secret", (clientUser, registrarUser) =>
            {
                SipRegistrationState state;
                Assert.True(registrarUser.States.TryTake(out state, Wait));
                Assert.True(state.Registered);
                Assert.Equal((uint)60, state.ExpiresEstablished);
                Assert.True(clientUser.States.TryTake(out state, Wait));
                Assert.True(state.Registered);
            });
        }

        [Fact]
        public void RegistrarRefusesWrongDigest()
        {
            Register("wrong", (clientUser, registrarUser) =>
            {
                SipRegistrationState state;
                Assert.True(clientUser.States.TryTake(out state, Wait));
                Assert.False(state.Registered);
                Assert.Equal(0, registrarUser.States.Count);
            });
        }
    }
}
