/*
 * Fetches offline messages. Start sends one offline-message request for the given number, and each
 * matching reply is turned into an IcqOfflineMessage in Messages. When a reply says nothing more
 * follows, a delete request is sent and Completed is raised.
 */
namespace lanvaria.Objects.ICQ2
{
	public class GetOfflineMessagesSequence : SnacSequence
	{
		private int uin;
		private System.Collections.ArrayList messages = new System.Collections.ArrayList();

		public GetOfflineMessagesSequence(ISnacConnection connection)
			: base(connection)
		{
			// Several replies answer the one request, so the handler must stay registered.
			AllowMultipleResponses = true;
		}

		public System.Collections.ArrayList Messages
		{
			get
			{
				return messages;
			}
		}

		public void Start(int uin)
		{
			this.uin = uin;
			IcqMetaInfoRequestSnac snac = new IcqMetaInfoRequestSnac(uin, IcqMetaInfoType.OfflineMessageRequest, TlvChain.EmptyByteArray);
			SendSnac(snac, new SnacEventHandler(ReceiveMessage));
		}

		private void ReceiveMessage(object sender, SnacEventArgs e)
		{
			IcqMetaInfoResponseSnac response = (IcqMetaInfoResponseSnac)e.Snac;
			if (response.InfoType == IcqMetaInfoType.OfflineMessageResponse)
			{
				messages.Add(new IcqOfflineMessage(response.InfoData));
			}
			if (!response.MoreFollowing)
			{
				IcqMetaInfoRequestSnac deleteRequest = new IcqMetaInfoRequestSnac(uin, IcqMetaInfoType.DeleteOfflineMessageRequest, TlvChain.EmptyByteArray);
				Connection.Send(deleteRequest);
				OnCompleted(e);
			}
		}
	}
}
