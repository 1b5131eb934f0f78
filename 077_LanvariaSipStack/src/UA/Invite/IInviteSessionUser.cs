/*
 * Callbacks an invite session raises to its owner for a received INVITE, ACK or CANCEL, any other
 * request, a response, and termination, each passing the session.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.UA.Invite
{
    public interface IInviteSessionUser
    {
        void InviteSession_ReceivedInvite(InviteSession session, SipMessage invite);
        void InviteSession_ReceivedAck(InviteSession session, SipMessage ack);
        void InviteSession_ReceivedCancel(InviteSession session, SipMessage cancel);
        void InviteSession_ReceivedRequest(InviteSession session, SipMessage request);
        void InviteSession_ReceivedResponse(InviteSession session, SipMessage response);
        void InviteSession_Terminated(InviteSession session);
    }
}
