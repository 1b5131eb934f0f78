/*
 * Asynchronous hooks a register session calls to fetch an account by To URI and to store
 * registration state, each answered through the supplied callback.
 */
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.UA.Registration
{
    public interface IRegisterSessionUser
    {
        void RegisterSession_BeginGetAccount(RegisterSession regSession, int requestId, SipUri toUri, EndGetAccountHandler callback);
        void RegisterSession_BeginSetRegState(RegisterSession regSession, int requestId, SipAccount account, SipRegistrationState regState, EndSetRegStateHanlder callback);
    }
}
