using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// The state, data and receive event shared by the SNAC connections.
	/// </summary>
	public abstract class AbstractSnacConnection : ISnacConnection
	{
		ConnectionState state;
		ConnectionData data;

		protected AbstractSnacConnection(ConnectionData data)
		{
			this.data = data;
			// The buddy list sends its SSI edits on the connection that holds it.
			data.SsiManager.Connection = this;
		}

		public ConnectionState State
		{
			get { return this.state; }
		}

		public ConnectionData Data
		{
			get { return this.data; }
		}

		protected void SetState(ConnectionState state)
		{
			this.state = state;
		}

		public event SnacEventHandler SnacReceived;

		protected void OnSnacReceived(SnacEventArgs e)
		{
			SnacEventHandler handler = this.SnacReceived;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Closes the connection; derived classes release their transport in <see cref="OnClosing"/>.
		/// </summary>
		public void Close()
		{
			this.OnClosing(EventArgs.Empty);
		}

		protected virtual void OnClosing(EventArgs e)
		{
		}

		public abstract void Run();

		public abstract void Send(Snac snac);
	}
}
