/*
 * Computes the digest authentication response from the parameters held in an AuthHeader, the
 * password and the request method. Each parameter is read from AuthParams with surrounding spaces
 * and double quotes trimmed. Each intermediate value is hashed with MD5 and lower-cased before it
 * is combined into the next string.
 */
using System;
using Lanvaria.SipStack.Protocol;
using Lanvaria.Common;
using Lanvaria.Common.Crypto;

namespace Lanvaria.SipStack.UA
{
    public static class SipAuthentication
    {
        /// <summary>
        /// Создание ответа на аутентификацию
        /// </summary>
        /// <param name="authHeader">Authenticate: или проксьный WWW-Authenticate: заголовки из ответа от сервера</param>
        /// <param name="pass">Пароль</param>
        /// <param name="method">Метод запроса на аутентификацию</param>
        /// <returns>Ответ на аутентификацию</returns>
        public static string CreateDigestResponse(AuthHeader authHeader,
            string pass,
            string method)
        {
            //If the qop directive's value is "auth" or "auth-int" , then compute the response
            string username = authHeader.AuthParams["username"].Trim(' ', '"');
            string realm = authHeader.AuthParams["realm"].Trim(' ', '"');
            string uri = authHeader.AuthParams["uri"].Trim(' ', '"');
            // Optional parameters stay null when absent, and string.Format renders null as empty
            // text, so a missing nc leaves an empty field between two colons.
            string nonce = null;
            if (authHeader.AuthParams["nonce"] != null)
                nonce = authHeader.AuthParams["nonce"].Trim(' ', '"');
            string nc = null;
            if (authHeader.AuthParams["nc"] != null)
                nc = authHeader.AuthParams["nc"].Trim(' ', '"');
            string cnonce = null;
            if (authHeader.AuthParams["cnonce"] != null)
                cnonce = authHeader.AuthParams["cnonce"].Trim(' ', '"');
            string qop = null;
            if (authHeader.AuthParams["qop"] != null)
                qop = authHeader.AuthParams["qop"].Trim(' ', '"');

            string str = string.Format("{0}:{1}:{2}", username, realm, pass);
            // A1 holds the hash of username:realm:password, not the raw string; for user u, realm
            // r and pass p it hashes "u:r:p".
            string A1 = MD5Calculator.GetMD5_ANSI(str).ToLower();
            string A2 = string.Format("{0}:{1}", method, uri);
            string HA2 = MD5Calculator.GetMD5_ANSI(A2).ToLower();

            string A3 = "";
            // With a qop, the hashed string is HA1:nonce:nc:cnonce:qop:HA2; without one, it is
            // only HA1:nonce:HA2.
            if (qop != null && qop != "")
            {
                A3 = string.Format("{0}:{1}:{2}:{3}:{4}:{5}",
                    A1,
                    nonce,
                    nc,
                    cnonce,
                    qop,
                    HA2);
            }
            else
            {
                A3 = string.Format("{0}:{1}:{2}",
                    A1,
                    nonce,
                    HA2);
            }

            // Lower-casing puts every hex digest in one form, because each digest is embedded as
            // text in the next hash.
            string response = MD5Calculator.GetMD5_ANSI(A3).ToLower();
            return response;
        }
    }
}
