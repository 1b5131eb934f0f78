namespace lanvaria.Objects.ICQ2
{
	public delegate void SnacEventHandler(object sender, SnacEventArgs e);

	/// <summary>
	/// A connection that sends and receives SNACs; the sequences work through it.
	/// </summary>
	public interface ISnacConnection
	{
		ConnectionState State { get; }

		/// <summary>
		/// What the connection learnt from the server (versions, rates, SSI list) and its SNAC factory.
		/// </summary>
		ConnectionData Data { get; }

		event SnacEventHandler SnacReceived;

		void Send(Snac snac);
	}
}
