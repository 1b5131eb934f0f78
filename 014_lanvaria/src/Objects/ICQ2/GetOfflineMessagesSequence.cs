/*
 * Fetches a user's offline messages through one request that can get several replies. Start sends
 * the request, and ReceiveMessage adds each offline-message reply to Messages. The last reply then
 * triggers a delete request and completion.
 */
using System.Collections;

namespace lanvaria.Objects.ICQ2 
{
	public class GetOfflineMessagesSequence : SnacSequence
	{
		/// <summary>
		/// Kept from Start so the delete request at the end goes to the same number.
		/// </summary>
		private int uin;
		private ArrayList messages = new ArrayList();

		public GetOfflineMessagesSequence(ISnacConnection connection) : base(connection)
		{
			// Keeps the handler registered after the first reply, since messages arrive one per
			// reply.
			AllowMultipleResponses = true;
		}

		public ArrayList Messages
		{
			get {
				return messages;
			}
		}

		public void Start(int uin)
		{
			this.uin = uin;

			IcqMetaInfoRequestSnac snac = new IcqMetaInfoRequestSnac(uin, 
				IcqMetaInfoType.OfflineMessageRequest, TlvChain.EmptyByteArray);

			SendSnac(snac, new SnacEventHandler(ReceiveMessage));
		}

		private void ReceiveMessage(object sender, SnacEventArgs e)
		{
			IcqMetaInfoResponseSnac snac = (IcqMetaInfoResponseSnac) e.Snac;

			if (snac.InfoType == IcqMetaInfoType.OfflineMessageResponse)
			{
				messages.Add(new IcqOfflineMessage(snac.InfoData));
			}

			if (!snac.MoreFollowing)
			{
				IcqMetaInfoRequestSnac deleteRequest = new IcqMetaInfoRequestSnac(uin, 
										IcqMetaInfoType.DeleteOfflineMessages,
										TlvChain.EmptyByteArray);

                Connection.Send(deleteRequest);

				OnCompleted(e);
			}	
		}
	}
}
