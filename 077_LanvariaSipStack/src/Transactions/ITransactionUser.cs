/*
 * Callbacks a transaction makes to its user on a received message, transport error or expired
 * timer, passing itself.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.Transactions
{
    public interface ITransactionUser
    {
        void Transaction_MessageReceived(ITransaction transaction, SipMessage message);

        void Transaction_TransportError(ITransaction transaction);

        void Transaction_TimerExpired(ITransaction transaction);

    }
}
