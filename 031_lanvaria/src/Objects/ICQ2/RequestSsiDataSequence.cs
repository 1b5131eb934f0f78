using System;
using System.Collections;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
    /// A sequenceclass handling the data retrieval from a connection.
	/// </summary>
	public sealed class RequestSsiDataSequence : SnacSequence
	{
		/// <summary>
		/// Collects the items of every partial response until the last one arrives; it is replaced
		/// on each Start.
		/// </summary>
		private ArrayList items;

		/// <summary>
		/// Creates a new <see cref="RequestSsiDataSequence" />.
		/// </summary>
		/// <param name="connection">The <see cref="ISnacConnection" />.</param>
        public RequestSsiDataSequence(ISnacConnection connection) : base(connection)
		{
			// The server may answer with several data SNACs in a row, so the handler must stay
			// registered after the first response.
			AllowMultipleResponses = true;
		}

		/// <summary>
		/// Starts the sequence.
		/// </summary>
		public void Start()
		{
		    SsiManager ssi = Connection.Data.SsiManager;
            items = new ArrayList();

            // With a list already held, only a check is sent with its modification time and item
            // count, so the server can answer that nothing changed instead of resending the list.
            if (ssi.ItemCount > 0)
            {
                SendSnac(new SsiDataCheckSnac(ssi.LastModification, (UInt16)ssi.ItemCount),
                    new SnacEventHandler(Response));
            }
            else
            {
                SendSnac(new SsiDataRequestSnac(), new SnacEventHandler(Response));
            }
		}

		private void Response(object sender, SnacEventArgs e)
		{
			// Nothing changed: the list already held stays as it is.
			if (e.Snac is SsiUnchangedSnac)
			{
				OnCompleted(e);
			}
            else if (e.Snac is SsiDataSnac)
            {
				// add items for later transfer
                SsiDataSnac snac = (SsiDataSnac)e.Snac;
				// Items from earlier responses stay ahead of these, so the list keeps the server's
				// order.
				items.AddRange(snac.Items);

                    // if all items were received, set the list and signal the snacsequence
				if (!snac.MoreFollowing)
				{
					// The list is set only once, after the last chunk, so a failure halfway never
					// leaves a partial list in the manager.
					Connection.Data.SsiManager.SetList(items);
					OnCompleted(e);
				}
			}
			else
			{
				// Any other SNAC type ends the sequence as an error.
				OnError(e);
			}
		}
	}
}
