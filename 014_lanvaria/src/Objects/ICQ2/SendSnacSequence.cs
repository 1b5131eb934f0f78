/*
 * Sends one SNAC through the base sequence and raises Completed with whatever its callback
 * delivers.
 */
using System;

namespace lanvaria.Objects.ICQ2
{
	public class SendSnacSequence : SnacSequence
	{
		public static void SendSnac(ISnacConnection connection, Snac snac, EventHandler timeoutCallback, SnacEventHandler successCallback)
		{
			SendSnacSequence sendSnacSequence = new SendSnacSequence(connection);
			// Handlers are attached before Start, so no event raised once sending begins goes
			// unobserved. timeoutCallback listens on Error.
			sendSnacSequence.Completed += successCallback;
			sendSnacSequence.Error += timeoutCallback;
			sendSnacSequence.Start(snac);
		}

		public SendSnacSequence(ISnacConnection connection) : base(connection)
		{
		}

		public void Start(Snac snac)
		{
			this.SendSnac(snac, new SnacEventHandler(this.OnCallback));
		}

		private void OnCallback(object sender, SnacEventArgs e)
		{
			// Passes the received event args on unchanged.
			this.OnCompleted(e);
		}
	}
}
