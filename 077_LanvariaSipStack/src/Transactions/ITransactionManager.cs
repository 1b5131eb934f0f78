using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transport;

namespace Lanvaria.SipStack.Transactions
{
    /// <summary>
    /// Creates, looks up and destroys transactions, and sends them through TransportManager.
    /// </summary>
    public interface ITransactionManager
    {
        bool Init();
        /// <summary>
        /// fromTransport tells apart a message received from the network and one created locally to
        /// be sent out.
        /// </summary>
        ITransaction CreateTransaction(SipMessage msg, bool fromTransport);

        void DestroyTransaction(ITransaction trans);

        /// <summary>
        /// Finds the existing transaction that a message belongs to, so that it is not handled as a
        /// new one.
        /// </summary>
        ITransaction FindTransaction(SipMessage msg);

        /// <summary>
        /// Default TransactionUser
        /// будет назначен всем новым транзакциям, которые будут созданы входящими сообщениями
        /// </summary>
        ITransactionUser DefaultTransactionUser { get; set; }
        ITransportManager TransportManager { get; set; }

        void Dispose();
    }
}
