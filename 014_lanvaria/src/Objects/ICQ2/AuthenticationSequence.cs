/*
 * Logs in over a SNAC connection in two rounds. Start stores the credentials and requests a key.
 * Step1 answers that key with an MD5 digest of key, password and a fixed string. Step2 waits for
 * the final reply. Either handler completes on an authentication response and reports anything
 * else through OnError.
 */
using System.IO;
using System.Security.Cryptography;

namespace lanvaria.Objects.ICQ2
{
	public sealed class AuthenticationSequence : SnacSequence
	{
		string screenName;
		string password;

		public AuthenticationSequence(ISnacConnection connection)
			: base(connection)
		{
		}

		public void Start(string screenName, string password)
		{
			this.screenName = screenName;
			this.password = password;
			SendSnac(new KeyRequestSnac(screenName), Step1);
		}

		void Step1(object sender, SnacEventArgs e)
		{
			// The server may answer the key request with an authentication response at once, which
			// ends the login without hashing.
			if (e.Snac is AuthenticationResponseSnac)
			{
				OnCompleted(e);
				return;
			}

			KeyResponseSnac keyResponse = e.Snac as KeyResponseSnac;
			if (keyResponse == null)
			{
				UnknownResponse(e);
				return;
			}

			byte[] hash;
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(keyResponse.Key, 0, keyResponse.Key.Length);
				byte[] passwordData = Tlv.Encoding.GetBytes(password);
				stream.Write(passwordData, 0, passwordData.Length);
				byte[] magic = Tlv.Encoding.GetBytes("AOL Instant Messenger (SM)");
				stream.Write(magic, 0, magic.Length);
				// ComputeHash reads from the current position, so without this rewind the digest
				// would cover no bytes.
				stream.Position = 0;

				using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
				{
					hash = md5.ComputeHash(stream);
				}
			}

			AuthenticationRequestSnac request = new AuthenticationRequestSnac(screenName, hash);
			SendSnac(request, Step2);
		}

		void Step2(object sender, SnacEventArgs e)
		{
			if (e.Snac is AuthenticationResponseSnac)
			{
				OnCompleted(e);
				return;
			}

			UnknownResponse(e);
		}

		void UnknownResponse(SnacEventArgs e)
		{
			OnError(e);
		}
	}
}
