/*
 * Logs a screen name in through a two-step exchange built on SnacSequence. Start sends a key
 * request, Step1 turns the returned key and the password into an MD5 digest and sends it with the
 * screen name, and Step2 waits for the verdict. Each step is registered as the callback for the
 * request it sends. An authentication response arriving at either step raises Completed with that
 * response, and anything else raises Error.
 */
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace lanvaria.Objects.ICQ2
{
    public sealed class AuthenticationSequence : SnacSequence
    {
        /// <summary>
        /// Both values are kept from Start because Step1 runs later, when the key arrives, and
        /// needs them.
        /// </summary>
        private string screenName;
        private string password;

        public AuthenticationSequence(ISnacConnection connection)
            : base(connection)
        {
        }

        public void Start(string screenName, string password)
        {
            this.screenName = screenName;
            this.password = password;

            SendSnac(new KeyRequestSnac(screenName), new SnacEventHandler(Step1));
        }

        private void Step1(object sender, SnacEventArgs e)
        {
            if (e.Snac is AuthenticationResponseSnac)
            {
                OnCompleted(e);
                return;
            }

            KeyResponseSnac keyResponseSnac = e.Snac as KeyResponseSnac;

            if (keyResponseSnac == null)
            {
                UnknownResponse(e);
                return;
            }

            // The digest input is the server key, then the password, then a fixed client string,
            // all encoded with Tlv.Encoding; changing the order or the encoding gives a different
            // 16-byte hash.
            byte[] pwHash;

            using (MemoryStream hashBuffer = new MemoryStream())
            {
                hashBuffer.Write(keyResponseSnac.Key, 0, keyResponseSnac.Key.Length);

                byte[] utfPassword = Tlv.Encoding.GetBytes(password);
                hashBuffer.Write(utfPassword, 0, utfPassword.Length);

                byte[] utfLoginString = Tlv.Encoding.GetBytes("AOL Instant Messenger (SM)");
                hashBuffer.Write(utfLoginString, 0, utfLoginString.Length);

                hashBuffer.Position = 0;

                using (MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider())
                {
                    pwHash = md5Hash.ComputeHash(hashBuffer);
                }
            }

            AuthenticationRequestSnac authenticationRequestSnac = new AuthenticationRequestSnac(screenName, pwHash);
            SendSnac(authenticationRequestSnac, new SnacEventHandler(Step2));
        }

        private void Step2(object sender, SnacEventArgs e)
        {
            if (e.Snac is AuthenticationResponseSnac)
            {
                OnCompleted(e);
                return;
            }

            UnknownResponse(e);
        }

        private void UnknownResponse(SnacEventArgs e)
        {
            OnError(e);
        }
    }
}
