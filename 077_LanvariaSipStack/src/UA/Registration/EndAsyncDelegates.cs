/*
 * Completion callbacks for asynchronous account lookup and registration-state storage, each
 * echoing the caller's request context.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.UA.Registration
{
    public delegate void EndGetAccountHandler(bool completed, int requestContext, SipAccount account, SipRegistrationState regStatus);
    public delegate void EndSetRegStateHanlder(bool completed, int requestContext);
}
