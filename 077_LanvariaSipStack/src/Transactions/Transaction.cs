/*
 * Base class for SIP transactions: it holds a saved request and response, a lock, the transaction
 * user and manager, and a callback through which messages are sent. Subclasses implement
 * SendMessage and MessageReceived and call SendToTransport for output. Terminate detaches the user
 * and the callback under the lock, then asks the manager, if one is set, to destroy this
 * transaction.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.Transactions
{
    /// <summary>
    /// Transaction.
    /// </summary>
    internal abstract class Transaction : ITransaction
    {
        public delegate bool SendMessageCallback(SipMessage msg);

        // Standard(DNS) RTT.
        public const int TIMER_INTERVAL_T1 = 500;
        // Standard retransmit INVITE interval.
        public const int TIMER_INTERVAL_T2 = 4000;
        // Standard retransmit non-INVITE requests interval.
        public const int TIMER_INTERVAL_T4 = 5000;

        /// <summary>
        /// Guards Terminate; subclasses share this same lock object.
        /// </summary>
        protected object          m_lock               = new object();
        protected SipMessage      m_request            = new SipMessage();        
        protected SipMessage      m_response           = new SipMessage();
        protected bool            m_reliable           = false;       

        /// <summary>
        /// Set by SetTransportCallback and cleared by Terminate, after which SendToTransport
        /// returns false.
        /// </summary>
        private   SendMessageCallback m_transportCallback = null;
        protected ITransactionUser    m_TransactionUser   = null;
        protected bool                m_responseReady     = false;
        protected ITransactionManager m_TransactionManager = null;

        protected Transaction()
        {
        }

        public abstract bool SendMessage(SipMessage msg);

        public abstract void MessageReceived(SipMessage msg);

        public SipMessage InitialRequest
        {
            get
            {
                return m_request;
            }
        }

        public virtual void Terminate()
        {
            lock (m_lock)
            {
                m_TransactionUser   = null;
                m_transportCallback = null;
                if (m_TransactionManager != null)
                {
                    // DestroyTransaction is called while m_lock is still held.
                    m_TransactionManager.DestroyTransaction(this);
                }
            }
        } 

        public ITransactionUser TransactionUser
        {
            get
            {
                return m_TransactionUser;
            }

            set
            {
                m_TransactionUser = value;
            }
        }

        public void SetTransportCallback(SendMessageCallback callback)
        {
            m_transportCallback = callback;
        }

        protected bool SendToTransport(SipMessage msg)
        {
            // Reading the field once into a local means a Terminate on another thread between the
            // check and the call cannot turn the call into a null invocation.
            SendMessageCallback sendCall = m_transportCallback;
            if (sendCall != null)
            {
                return sendCall(msg);
            }

            return false;
        }  

        protected void SaveRequest(SipMessage request)
        {
            m_request.CopyFrom(request);
            // Both endpoints are replaced with new IPEndPoint objects built from address and port,
            // so the saved request holds its own endpoint instances. The request and both of its
            // endpoints must be non-null.
            m_request.RemotePoint = new System.Net.IPEndPoint(
                    request.RemotePoint.Address,
                    request.RemotePoint.Port);
            m_request.LocalPoint = new System.Net.IPEndPoint(
                    request.LocalPoint.Address,
                    request.LocalPoint.Port);
        }

        protected void SaveResponse(SipMessage response)
        {
            m_response.CopyFrom(response);
            m_response.RemotePoint = new System.Net.IPEndPoint(
                    response.RemotePoint.Address,
                    response.RemotePoint.Port);
            m_response.LocalPoint = new System.Net.IPEndPoint(
                    response.LocalPoint.Address,
                    response.LocalPoint.Port);
        }
    }
}
