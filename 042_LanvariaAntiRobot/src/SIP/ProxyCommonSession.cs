/*
 * Relays every request and response to the other side, changing only endpoints and Via headers,
 * and ends the whole session on a transaction timeout or a transport error.
 */
using Lanvaria.AntiRobot.SIP;
using Lanvaria.Common.Utils;
using Lanvaria.AntiRobot.Core;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;

namespace Lanvaria.AntiRobot.SIP
{
    public class ProxyCommonSession : ProxyBaseSession
    {
        public ProxyCommonSession(GatewayRoute route, string callId)
            : base(route, callId)
        {
        }

        protected override bool HandleRequest(ITransaction transaction, SipMessage request)
        {
            LogWrite("ProxyCommonSession.HandleRequest -- request: '{0}', remote: {1}, local: {2}",
                     request.StartLine, request.RemotePoint, request.LocalPoint);

            // Addresses are replaced before Via because ReplaceVia reads the new LocalPoint.
            ReplaceAddresses(request);
            ReplaceVia(transaction, request);

            if (!TransmitRequest(transaction, request))
            {
                LogError("ProxyCommonSession.HandleRequest -- TransmitRequest() failed");
                // False makes the base class answer with a 500 and drop the transaction pair.
                return false;
            }

            return true;
        }

        protected override bool HandleResponse(ITransaction transaction, SipMessage response)
        {
            LogWrite("ProxyCommonSession.HandleResponse -- response: '{0}', remote: {1}, local: {2}",
                     response.StartLine, response.RemotePoint, response.LocalPoint);

            // Same order as for requests; ReplaceVia copies the Via list from the paired
            // transaction's request.
            ReplaceAddresses(response);
            ReplaceVia(transaction, response);

            if (!TransmitResponse(transaction, response))
            {
                LogError("ProxyCommonSession.HandleResponse -- TransmitResponse() failed");
                return false;
            }

            return true;
        }

        protected override bool HandleTransactionExpired(ITransaction transaction)
        {
            LogWrite("ProxyCommonSession.HandleTransactionExpired -- initial request: '{0}', remote: {1}, local: {2}",
                 transaction.InitialRequest.StartLine, transaction.InitialRequest.RemotePoint, transaction.InitialRequest.LocalPoint);

            // Terminate locks m_Lock again while the caller already holds it, which C# lock allows
            // on the same thread.
            Terminate();

            return true;
        }

        protected override bool HandleTransportError(ITransaction transaction)
        {
            LogWrite("ProxyCommonSession.HandleTransportError -- initial request: '{0}', remote: {1}, local: {2}",
                 transaction.InitialRequest.StartLine, transaction.InitialRequest.RemotePoint, transaction.InitialRequest.LocalPoint);

            // Any transport error ends the session; the pending transactions are terminated 60 s
            // later by Terminate.
            Terminate();

            return true;
        }
    }
}
