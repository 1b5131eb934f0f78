/*
 * A SIP transaction that keeps its initial request, sends messages and reports to an assignable
 * user.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.Transactions
{
    public interface ITransaction
    {
        SipMessage InitialRequest { get; }
        bool SendMessage(SipMessage msg);
        void Terminate();
        ITransactionUser TransactionUser { get; set; }
    }
}
