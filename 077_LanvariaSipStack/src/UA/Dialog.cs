/*
 * Holds the state of one SIP dialog (Call-ID, tags, URIs, CSeq counters, route set and endpoints)
 * and fills it from requests and responses in a fixed order. On the calling side, PrepareAsUAC
 * reads the outgoing request, and CreateEarlyAsUAC and CreateConfirmedAsUAC read the responses
 * received. On the answering side, PrepareAsUAS reads the incoming request, and CreateEarlyAsUAS
 * and CreateConfirmedAsUAS read the responses sent. The Confirmed methods run the Early step
 * themselves when the state is still NONE. No method locks; SyncRoot is exposed so callers can
 * serialize access.
 */
using Lanvaria.SipStack.Protocol;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Lanvaria.SipStack.UA
{
    public class Dialog
    {
        public enum EDialogSide { NONE, Client, Server }
        /// <summary>
        /// The Create methods move the state from NONE to EARLY to CONFIRMED; TERMINATED is only
        /// set from outside, through the State property.
        /// </summary>
        public enum EDialogState { NONE, EARLY, CONFIRMED, TERMINATED }

        private object m_SyncRoot = new object();

        private EDialogSide m_Side   = EDialogSide.NONE;
        private EDialogState m_State = EDialogState.NONE;

        private string      m_CallID    = "";
        private string      m_LocalTag  = "";
        private string      m_RemoteTag = "";

        private SipUri      m_LocalURI  = new SipUri();
        private SipUri      m_RemoteURI = new SipUri();

        private SipUri      m_RemoteContact = new SipUri();

        private uint        m_LocalCSeq  = 0;
        private uint        m_RemoteCSeq = 0;

        private IPEndPoint m_RemoteRecvPoint = new IPEndPoint(IPAddress.Any, 0);
        private IPEndPoint m_LocalSendPoint  = new IPEndPoint(IPAddress.Any, 0);

        private List<SipUri>     m_RouteSet = new List<SipUri>();

        private List<RecordRoute> m_RecordRouteSet = new List<RecordRoute>();

        private SipUri      m_LocalContact = new SipUri();

        private string m_TransportProtocol = "UDP";

        public object SyncRoot
        {
            get { return m_SyncRoot; }
        }

        public EDialogSide Side
        {
            get { return m_Side; }
            set { m_Side = value; }
        }

        public EDialogState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        /// <summary>
        /// Joins local tag, Call-ID and remote tag with no separator: local tag a, Call-ID c and
        /// remote tag b give acb. The value changes once the remote tag is learned.
        /// </summary>
        public string DialogID
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(m_LocalTag);
                sb.Append(m_CallID);
                sb.Append(m_RemoteTag);

                return sb.ToString();
            }
        }
        public string CallID
        {
            get { return m_CallID; }
            set { m_CallID = value; }
        }
        public string LocalTag
        {
            get { return m_LocalTag; }
            set { m_LocalTag = value; }
        }
        public string RemoteTag
        {
            get { return m_RemoteTag; }
            set { m_RemoteTag = value; }
        }

        public SipUri LocalURI
        {
            get { return m_LocalURI; }
            set { m_LocalURI = value; }
        }
        public SipUri RemoteURI
        {
            get { return m_RemoteURI; }
            set { m_RemoteURI = value; }
        }

        public SipUri RemoteContact
        {
            get { return m_RemoteContact; }
            set { m_RemoteContact = value; }
        }

        public IPEndPoint RemoteRecvPoint
        {
            get { return m_RemoteRecvPoint; }
            set { m_RemoteRecvPoint = value; }
        }

        public IPEndPoint LocalSendPoint
        {
            get { return m_LocalSendPoint; }
            set { m_LocalSendPoint = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers' changes alter the dialog's route set.
        /// </summary>
        public List<SipUri> RouteSet
        {
            get { return m_RouteSet; }
        }

        public List<RecordRoute> RecordRouteSet
        {
            get { return m_RecordRouteSet; }
        }

        public uint LocalCSeq
        {
            get { return m_LocalCSeq; }
            set { m_LocalCSeq = value; }
        }
        public uint RemoteCSeq
        {
            get { return m_RemoteCSeq; }
            set { m_RemoteCSeq = value; }
        }

        public SipUri LocalContact
        {
            get { return m_LocalContact; }
            set { m_LocalContact = value; }
        }

        public string TransportProtocol
        {
            get { return m_TransportProtocol; }
            set { m_TransportProtocol = value; }
        }

        /// <summary>
        /// Reads From, To, CSeq, Call-ID, Contact, Via, LocalPoint and RemotePoint without null
        /// checks, so all of them must be set. New endpoint objects are built so the dialog does
        /// not share the request's.
        /// </summary>
        public void PrepareAsUAC(SipMessage request)
        {
            this.m_CallID = request.CallID.HeaderValue;
            this.m_LocalURI.CopyFrom(request.From.Uri);
            this.m_LocalCSeq = request.CSeq.Sequence;
            this.m_LocalTag = request.From.HeaderParams["tag"];
            this.m_RemoteURI.CopyFrom(request.To.Uri);
            this.m_LocalContact.CopyFrom(request.Contact.Uri);
            this.m_LocalSendPoint = new IPEndPoint(request.LocalPoint.Address, request.LocalPoint.Port);
            this.m_RemoteRecvPoint = new IPEndPoint(request.RemotePoint.Address, request.RemotePoint.Port);
            this.m_TransportProtocol = request.Via.TransportProtocol;
        }

        public void CreateEarlyAsUAC(SipMessage response)
        {
            this.m_State = EDialogState.EARLY;

            // Record-Route entries are taken in reverse order, as the calling side of a SIP dialog
            // builds its route set; headers A, B, C give routes C, B, A.
            for (int i=response.RecordRouteList.Count-1; i>=0; i--)
            {
                SipUri uri = response.RecordRouteList[i].Uri;
                this.m_RouteSet.Add(new SipUri(uri));
            }

            if (response.Contact != null) this.m_RemoteContact.CopyFrom(response.Contact.Uri);

            // The remote CSeq starts at 0. A response without a To tag leaves the remote tag empty
            // rather than null.
            this.m_RemoteCSeq = 0;
            string tagVal = response.To.HeaderParams["tag"];
            this.m_RemoteTag = (tagVal != null) ? tagVal : "";
        }

        public void CreateConfirmedAsUAC(SipMessage response)
        {
            // From NONE, the early step runs first and the dialog is confirmed with that route
            // set. From EARLY, the route set is rebuilt from this final response. From CONFIRMED
            // or TERMINATED, nothing changes.
            bool isJustCreated = (m_State == EDialogState.NONE);

            if (isJustCreated) CreateEarlyAsUAC(response);

            if (m_State == EDialogState.EARLY)
            {
                if (!isJustCreated)
                {
                    this.m_RouteSet.Clear();
                    for (int i=response.RecordRouteList.Count-1; i>=0; i--)
                    {
                        SipUri uri = response.RecordRouteList[i].Uri;
                        this.m_RouteSet.Add(new SipUri(uri));
                    }
                }
                m_State = EDialogState.CONFIRMED;
            }
        }

        public void PrepareAsUAS(SipMessage request)
        {
            this.m_CallID = request.CallID.HeaderValue;

            if (request.Contact != null) m_RemoteContact.CopyFrom(request.Contact.Uri);

            this.m_RemoteURI.CopyFrom(request.From.Uri);
            this.m_RemoteCSeq = request.CSeq.Sequence;
            // The remote tag is only overwritten when the From header carries one; otherwise it
            // keeps its previous value, which starts empty.
            if (request.From.HeaderParams.Contains("tag"))
            {
                this.m_RemoteTag = request.From.HeaderParams["tag"];
            }

            // Unlike the calling side, routes keep the request's Record-Route order, and each
            // entry is also copied whole into RecordRouteSet.
            foreach (RecordRoute rr in request.RecordRouteList)
            {
                this.m_RouteSet.Add(new SipUri(rr.Uri));

                RecordRoute copy = new RecordRoute();
                copy.CopyFrom(rr);
                this.m_RecordRouteSet.Add(copy);
            }

            this.m_LocalSendPoint = new IPEndPoint(request.LocalPoint.Address, request.LocalPoint.Port);
            this.m_RemoteRecvPoint = new IPEndPoint(request.RemotePoint.Address, request.RemotePoint.Port);
        }

        public void CreateEarlyAsUAS(SipMessage response)
        {
            this.m_State = EDialogState.EARLY;

            if (response.Contact != null) this.m_LocalContact.CopyFrom(response.Contact.Uri);

            this.m_LocalCSeq = 0;

            // The local send point is replaced only when the response names both a specific
            // address and a non-zero port; otherwise the one from PrepareAsUAS stays.
            if (!response.LocalPoint.Address.Equals(IPAddress.Any) &&
                 response.LocalPoint.Port != 0)
            {
                this.m_LocalSendPoint = new IPEndPoint(response.LocalPoint.Address, response.LocalPoint.Port);
            }
            // The To tag and To URI of the response sent become the local tag and local URI.
            this.m_LocalTag = response.To.HeaderParams["tag"];
            this.m_LocalURI.CopyFrom(response.To.Uri);
        }

        public void CreateConfirmedAsUAS(SipMessage response)
        {
            bool isJustCreated = (m_State == EDialogState.NONE);

            if (isJustCreated) CreateEarlyAsUAS(response);

            // Unlike the calling side, the dialog becomes CONFIRMED from any prior state, and an
            // early dialog keeps its route set unchanged.
            m_State = EDialogState.CONFIRMED;
        }
    }
}
