using System;
using System.Collections.Generic;
using System.Net;
using Lanvaria.AntiRobot.Core;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.SDP;
using Lanvaria.SipStack.Transactions;

namespace Lanvaria.AntiRobot.SIP
{
    /// <summary>
    /// One call (INVITE dialog) between the PBX (client) and the gateway (server). Messages are
    /// relayed as in ProxyCommonSession, with contacts pointing at the proxy. When the gateway
    /// answers with early media (1xx with SDP), its audio is collected for ResponseTime ms through
    /// an AntirobotStream and compared with the analyzed etalons. A match ends the call: the PBX
    /// gets BusyResponseCode or UnavailableResponseCode, the gateway a CANCEL, and the call is
    /// counted as busy or unavailable. The session ends on the final answer to a failed INVITE, on
    /// the answer to BYE, on a transport error, or after CallSessionLifeTime seconds.
    /// </summary>
    public class ProxyInviteSession : ProxyBaseSession
    {
        private GatewayCall m_Call = new GatewayCall();
        private SipMessage m_ServerInvite;
        private ITransaction m_ClientInviteTransaction;
        private AntirobotStream m_Stream;
        private CollectBufferUnit m_CollectUnit;

        public ProxyInviteSession(GatewayRoute route, string callId)
            : base(route, callId)
        {
            m_Call.GatewayID = route.Gateway.ID;
        }

        public override void Terminate()
        {
            try
            {
                lock (m_Lock)
                {
                    if (m_Terminated)
                        return;

                    StopTimer();
                    StopAnalysis();
                    m_Call.State = GatewayCall.ECallState.Terminated;
                    base.Terminate();
                }
            }
            catch (Exception ex)
            {
                LogError("ProxyInviteSession.Terminate -- {0}", ex);
            }
        }

        public GatewayCall GetCallState()
        {
            lock (m_Lock)
            {
                GatewayCall call = new GatewayCall();
                call.GatewayID = m_Call.GatewayID;
                call.Target = m_Call.Target;
                call.StartTimestamp = m_Call.StartTimestamp;
                call.State = m_Call.State;
                return call;
            }
        }

        protected override bool HandleRequest(ITransaction transaction, SipMessage request)
        {
            LogWrite("ProxyInviteSession.HandleRequest -- request: '{0}', remote: {1}, local: {2}",
                     request.StartLine, request.RemotePoint, request.LocalPoint);

            bool initialInvite = request.StartLine.Method == "INVITE" && m_ServerInvite == null;
            if (initialInvite)
            {
                m_ClientInviteTransaction = transaction;
                m_Call.Target = request.To.Uri.User;
                m_Call.StartTimestamp = DateTime.Now;
                GlobalStorage.CallStatManager.Update(1, 0, 0);
                StartTimer(GlobalStorage.SipStorage.CallSessionLifeTime * 1000);
            }

            ReplaceAddresses(request);
            ReplaceVia(transaction, request);
            ReplaceContact(request);
            // A CANCEL must carry the Via of the INVITE it cancels.
            if (request.StartLine.Method == "CANCEL" && m_ServerInvite != null && request.RemotePoint.Equals(m_ServerInvite.RemotePoint))
                request.Via.CopyFrom(m_ServerInvite.Via);

            if (!TransmitRequest(transaction, request))
            {
                LogError("ProxyInviteSession.HandleRequest -- TransmitRequest() failed");
                return false;
            }

            if (initialInvite)
            {
                m_ServerInvite = new SipMessage();
                m_ServerInvite.CopyFrom(request);
            }

            return true;
        }

        protected override bool HandleResponse(ITransaction transaction, SipMessage response)
        {
            LogWrite("ProxyInviteSession.HandleResponse -- response: '{0}', remote: {1}, local: {2}",
                     response.StartLine, response.RemotePoint, response.LocalPoint);

            bool inviteResponse = response.CSeq.Method == "INVITE";
            bool fromServer = !m_Route.IsClientMessage(response);

            if (inviteResponse && fromServer && response.StartLine.Is1xxResponse && response.MessageBody.Length > 0)
                StartAnalysis(response);
            if (inviteResponse && !response.StartLine.Is1xxResponse)
            {
                StopAnalysis();
                if (m_Call.State != GatewayCall.ECallState.AnalyzedBusy && m_Call.State != GatewayCall.ECallState.AnalyzedUnavailbale)
                    m_Call.State = GatewayCall.ECallState.Talking;
            }

            ReplaceAddresses(response);
            ReplaceVia(transaction, response);
            ReplaceContact(response);

            if (!TransmitResponse(transaction, response))
            {
                LogError("ProxyInviteSession.HandleResponse -- TransmitResponse() failed");
                return false;
            }

            // A call ends with a failed INVITE or with the final answer to BYE.
            if ((inviteResponse && response.StartLine.IsNegativeResponse)
                || (response.CSeq.Method == "BYE" && !response.StartLine.Is1xxResponse))
                Terminate();

            return true;
        }

        protected override bool HandleTransactionExpired(ITransaction transaction)
        {
            LogWrite("ProxyInviteSession.HandleTransactionExpired -- initial request: '{0}'", transaction.InitialRequest.StartLine);
            Terminate();
            return true;
        }

        protected override bool HandleTransportError(ITransaction transaction)
        {
            LogWrite("ProxyInviteSession.HandleTransportError -- initial request: '{0}'", transaction.InitialRequest.StartLine);
            Terminate();
            return true;
        }

        /// <summary>
        /// Ticks after ResponseTime while analyzing, otherwise after CallSessionLifeTime.
        /// </summary>
        protected override void TimerTick()
        {
            if (m_Call.State != GatewayCall.ECallState.Analyzing)
            {
                LogWrite("ProxyInviteSession.TimerTick -- call session life time is over");
                Terminate();
                return;
            }

            Etalon etalon = AnalyzeCollected();
            StopAnalysis();
            if (etalon == null)
            {
                m_Call.State = GatewayCall.ECallState.Talking;
                StartTimer(GlobalStorage.SipStorage.CallSessionLifeTime * 1000);
                return;
            }
            RejectCall(etalon);
        }

        #region Analysis

        private void StartAnalysis(SipMessage response)
        {
            if (m_Stream != null || m_Call.State == GatewayCall.ECallState.Analyzing
                || GlobalStorage.SoundStorage.AnalysisDisabled || GlobalStorage.MediaEngine == null
                || GlobalStorage.SoundStorage.EtalonManager.GetAnalyzedEtalons().Count == 0)
                return;

            IPEndPoint remote = GetMediaPoint(response.MessageBody);
            if (remote == null)
            {
                LogWarning("ProxyInviteSession.StartAnalysis -- no audio in SDP");
                return;
            }

            IPAddress iface = m_Route.GetServerLocalPoint().Address;
            AntirobotStream stream = AntiRobotNativeLib.CreateAntirobotStream("ar-" + CallID, GlobalStorage.MediaEngine.GetSocketIOService());
            if (stream == null || !GlobalStorage.MediaEngine.BindRtpStream(stream, iface))
            {
                LogError("ProxyInviteSession.StartAnalysis -- stream creation failed");
                if (stream != null)
                    GlobalStorage.MediaEngine.DestroyOrPoolRtpStream(stream);
                return;
            }
            m_Stream = stream;

            // 16 bytes of 8 kHz 16-bit PCM per millisecond
            m_CollectUnit = new CollectBufferUnit(0, GlobalStorage.SoundStorage.ResponseTime * 16);
            m_Stream.SetRemoteAddress(remote.Address, remote.Port);
            m_Stream.SetUseActualRemoteAddress(true);
            m_Stream.Start();
            // Packets toward the gateway's media port, so that it sends its early media here too.
            m_Stream.PingRemote(remote, 5, 20);
            if (!m_Stream.StartCollect(m_CollectUnit.CollectBuffer))
            {
                LogError("ProxyInviteSession.StartAnalysis -- StartCollect() failed");
                StopAnalysis();
                return;
            }

            LogWrite("ProxyInviteSession.StartAnalysis -- collecting from {0} on port {1}", remote, m_Stream.LocalPort);
            m_Call.State = GatewayCall.ECallState.Analyzing;
            StopTimer();
            StartTimer(GlobalStorage.SoundStorage.ResponseTime);
        }

        private Etalon AnalyzeCollected()
        {
            if (m_Stream == null)
                return null;

            m_Stream.StopCollect(m_CollectUnit.ID);
            m_CollectUnit.CollectedLength = m_Stream.GetCollected(m_CollectUnit.ID);
            m_CollectUnit.Analyzed = true;
            LogWrite("ProxyInviteSession.AnalyzeCollected -- collected {0} bytes", m_CollectUnit.CollectedLength);

            SoundStorage sound = GlobalStorage.SoundStorage;
            double[,] analysis = AntiRobotNativeLib.AnalyzeMemory(m_CollectUnit.CollectBuffer, m_CollectUnit.CollectedLength, sound.FrameLength, sound.BandsCount);
            VoiceCropper.CutSilence(ref analysis);
            if (analysis.GetLength(0) == 0)
                return null;

            // Measure gives the likeness in percent (100 for the same sound); the criterion is the least that matches.
            foreach (Etalon etalon in sound.EtalonManager.GetAnalyzedEtalons())
            {
                if (etalon.Analysis.GetLength(0) == 0)
                    continue;
                double measure = VoiceIdentification.Measure(analysis, etalon.Analysis, sound.ComparingCriterion);
                LogWrite("ProxyInviteSession.AnalyzeCollected -- etalon '{0}': {1}", etalon.FriendlyName, measure);
                if (measure >= sound.ComparingCriterion)
                    return etalon;
            }
            return null;
        }

        private void StopAnalysis()
        {
            if (m_Stream != null)
            {
                m_Stream.StopCollect(m_CollectUnit.ID);
                GlobalStorage.MediaEngine.DestroyOrPoolRtpStream(m_Stream);
                m_Stream = null;
            }
            if (m_CollectUnit != null)
            {
                m_CollectUnit.Terminate();
                m_CollectUnit = null;
            }
        }

        /// <summary>
        /// The address and port of the first audio media of the SDP.
        /// </summary>
        private static IPEndPoint GetMediaPoint(string body)
        {
            SdpSessionDescription sdp = new SdpSessionDescription();
            if (!sdp.Parse(body))
                return null;

            foreach (SdpMediaDescription media in sdp.MediaList)
            {
                if (media.MediaType != "audio")
                    continue;
                SdpConnectionInfo conn = media.ConnectionInfo != null && !string.IsNullOrEmpty(media.ConnectionInfo.Address) ? media.ConnectionInfo : sdp.ConnectionInfo;
                IPAddress address;
                int port;
                if (conn != null && IPAddress.TryParse(conn.Address, out address) && int.TryParse(media.Port, out port) && port > 0)
                    return new IPEndPoint(address, port);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Answers the PBX's INVITE with the code set for the etalon's type, cancels the INVITE
        /// sent to the gateway and counts the call.
        /// </summary>
        private void RejectCall(Etalon etalon)
        {
            bool busy = etalon.Type == Etalon.EType.Busy;
            m_Call.State = busy ? GatewayCall.ECallState.AnalyzedBusy : GatewayCall.ECallState.AnalyzedUnavailbale;
            int setting = busy ? GlobalStorage.SipStorage.BusyResponseCode : GlobalStorage.SipStorage.UnavailableResponseCode;
            // 0, as SaveConfig writes it, stands for the standard 486 Busy Here / 480 Temporarily Unavailable.
            EStatusCode code = (EStatusCode)(setting != 0 ? setting : busy ? 486 : 480);
            LogWrite("ProxyInviteSession.RejectCall -- etalon '{0}' ({1}), answering {2}", etalon.FriendlyName, etalon.Type, (int)code);

            GlobalStorage.CallStatManager.Update(0, busy ? 1 : 0, busy ? 0 : 1);
            GlobalStorage.CallStatManager.AddRejectedCall(m_Call.Target, DateTime.Now, etalon.Type.ToString(), etalon.FilePath);

            TransactionPair pair = FindTransactionPair(m_ClientInviteTransaction);
            if (pair != null)
            {
                SipMessage response = CreateResponse(m_ClientInviteTransaction.InitialRequest, code, SipTypes.StatusCodeToText(code));
                if (!m_ClientInviteTransaction.SendMessage(response))
                    LogError("ProxyInviteSession.RejectCall -- Transaction.SendMessage() failed");
                m_CurrentTransactions.Remove(pair);
                pair.ClientTransaction.TransactionUser = null;
                pair.ServerTransaction.TransactionUser = null;
            }

            SipMessage cancel = new SipMessage();
            cancel.StartLine.RequestUri.CopyFrom(m_ServerInvite.StartLine.RequestUri);
            cancel.StartLine.Method = "CANCEL";
            cancel.CallID = new SipHeader();
            cancel.CallID.CopyFrom(m_ServerInvite.CallID);
            cancel.CSeq = new CSeq(m_ServerInvite.CSeq.Sequence, "CANCEL");
            cancel.From = new From();
            cancel.From.CopyFrom(m_ServerInvite.From);
            cancel.To = new To();
            cancel.To.CopyFrom(m_ServerInvite.To);
            cancel.Via = new Via();
            cancel.Via.CopyFrom(m_ServerInvite.Via);
            cancel.MaxForwards = new MaxForwards();
            cancel.MaxForwards.UintValue = 70;
            cancel.LocalPoint = m_ServerInvite.LocalPoint;
            cancel.RemotePoint = m_ServerInvite.RemotePoint;
            ITransaction cancelTransaction = GlobalStorage.SipStorage.TransactionManager.CreateTransaction(cancel, false);
            if (cancelTransaction == null || !cancelTransaction.SendMessage(cancel))
                LogError("ProxyInviteSession.RejectCall -- CANCEL not sent");

            Terminate();
        }

        /// <summary>
        /// Contacts point at the proxy, so that the dialog's later requests pass through it.
        /// </summary>
        private void ReplaceContact(SipMessage message)
        {
            if (message.Contact == null)
                return;

            bool toServer = message.RemotePoint.Equals(m_Route.GetServerRemotePoint());
            SipUri uri = toServer ? m_Route.GetContactForServer() : m_Route.GetContactForClient();
            if (uri == null)
                return;

            message.ContactList.Clear();
            message.Contact = new Contact();
            message.Contact.Uri.CopyFrom(uri);
        }
    }
}
