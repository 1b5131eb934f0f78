/*
 * Receiver to which the transport manager hands each incoming SIP message.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.Transport
{
    public interface ITransportUser
    {
        void Transport_MessageReceived(SipMessage msg);
    }
}
