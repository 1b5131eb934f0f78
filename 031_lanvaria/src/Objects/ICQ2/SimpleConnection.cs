using System;
using System.IO;
using System.Net.Sockets;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// A SNAC connection wrapper for FLAP connections.
	/// </summary>
	/// <seealso cref="ISnacConnection" />
	/// <seealso cref="SnacSequence" />
	public class SimpleConnection : AbstractSnacConnection
	{
		/// <summary>
		/// The only transport; every state change and packet of this connection comes from it.
		/// </summary>
		private FlapConnection flapConnection;

		/// <summary>
		/// Creates a new <see cref="SimpleConnection" />.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <exception cref="ArgumentNullException">stream is null.</exception>
		/// <exception cref="ArgumentException">stream is not open.</exception>
		public SimpleConnection(Stream stream) : this(new FlapConnection(stream))
		{}

		/// <summary>
		/// Creates a new <see cref="SimpleConnection" />.
		/// </summary>
		/// <param name="client">The TCP client.</param>
		/// <exception cref="ArgumentNullException">client is null.</exception>
		/// <exception cref="ArgumentException">client is not connected.</exception>
		public SimpleConnection(TcpClient client) : this(new FlapConnection(client))
		{}

		/// <summary>
		/// Creates a new <see cref="SimpleConnection" />.
		/// </summary>
		/// <param name="flapConnection">The <see cref="FlapConnection" />.</param>
		/// <exception cref="ArgumentNullException">flapConnection is null.</exception>
		/// <exception cref="ArgumentException">flapConnection is not connected-initialized.</exception>
		public SimpleConnection(FlapConnection flapConnection) : this(flapConnection, new ConnectionData())
		{}

		/// <summary>
		/// Creates a new <see cref="SimpleConnection" />.
		/// </summary>
		/// <param name="flapConnection">The <see cref="FlapConnection" />.</param>
		/// <param name="data">The <see cref="ConnectionData" />.</param>
		/// <exception cref="ArgumentNullException">flapConnection is null.</exception>
		/// <exception cref="ArgumentException">flapConnection is not connected-initialized.</exception>
		public SimpleConnection(FlapConnection flapConnection, ConnectionData data) : base(data)
		{
			if (flapConnection == null)
			{
				throw new ArgumentNullException("flapConnection");
			}
			// Only a connection that has not yet been run is accepted, so Run can still move it
			// through negotiation.
			if (flapConnection.State != ConnectionState.Connected)
			{
				throw new ArgumentException("The flap connection specified must be in state 'Connected'.");
			}

			this.flapConnection = flapConnection;
			// The handlers are hooked before this connection reports Connected, so no state change
			// of the inner connection is missed.
			flapConnection.StateChanged += new EventHandler(FlapConnectionStateChanged);
			flapConnection.ReceiveFlap += new FlapEventHandler(FlapConnectionReceiveFlap);
			SetState(ConnectionState.Connected);
		}

		/// <summary>
		/// Called when the connection is about to close as a result of an internal or
		/// external <see cref="ConnectionBase.Close" /> call.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs" /> object that contains the event
		/// data.</param>
		/// <remarks>
		/// Deriving classes must call this base class implementation to set the state to
		/// <see cref="ConnectionState.Dead" />.
		/// </remarks>
		protected override void OnClosing(EventArgs e)
		{
			// The base class is called first; the flap state handler is then removed so that
			// closing the inner connection does not call Close again from
			// FlapConnectionStateChanged. The ReceiveFlap handler stays attached.
			base.OnClosing (e);

			flapConnection.StateChanged -= new EventHandler(FlapConnectionStateChanged);
			flapConnection.Close();
			SetState(ConnectionState.Dead);
		}

		private void FlapConnectionStateChanged(object sender, EventArgs e)
		{
			// handle FLAP connection death
			if (flapConnection.State == ConnectionState.Dead)
			{
				Close();
			}
			else if (flapConnection.State == ConnectionState.Active)
			{
				// Active on the inner connection marks the end of negotiation; subclasses hook in
				// through FinishedNegotiation.
				FinishedNegotiation();
			}
		}

		/// <summary>
		/// Is called when the FLAP connection is ready and active.
		/// </summary>
		protected virtual void FinishedNegotiation()
		{
			SetState(ConnectionState.Active);
		}

		private void FlapConnectionReceiveFlap(object sender, FlapEventArgs e)
		{
			switch (e.Flap.Channel)
			{
				// Only SNAC-channel frames carry data that is handed on; the factory builds the
				// typed SNAC from the whole payload.
				case FlapChannel.Snac: // this message does not start the negotiation
					ReceiveSnac(e.Flap.Data);
					break;
				case FlapChannel.ConnectionClose: // close flag received
					Close();
					break;
				case FlapChannel.KeepAlive: // ignore keep alive message
					break;
				default:
					// An unknown channel throws inside the receive event of the inner connection.
					throw new InvalidFlapException("Unknown channel " + e.Flap.Channel);
			}
		}

		private void ReceiveSnac(byte[] data)
		{
			ReceiveSnac(Data.SnacFactory.CreateSnac(data, 0, data.Length));
		}

		private void ReceiveSnac(Snac snac)
		{
			OnSnacReceived(new SnacEventArgs(snac));
		}

		/// <summary>
		/// Starts the connection.
		/// </summary>
		public override void Run()
		{
			if (State != ConnectionState.Connected)
			{
				throw new InvalidOperationException();
			}
			// Negotiating is set before the inner connection starts, since it may report Active
			// during Run.
			SetState(ConnectionState.Negotiating);

			flapConnection.Run();
		}

		/// <summary>
		/// Sends the specified SNAC.
		/// </summary>
		/// <param name="snac">The <see cref="Snac" />.</param>
		/// <exception cref="ArgumentNullException">snac is null.</exception>
		/// <exception cref="InvalidOperationException">The connection was not in state
		/// <see cref="ConnectionState.Active" />.</exception>
		/// <exception cref="IOException">Sending failed.</exception>
		public override void Send(Snac snac)
		{
            // The capacity is only a starting size; ToArray returns exactly the bytes written.
            using (MemoryStream stream = new MemoryStream(snac.GetByteLength()))
            {
                snac.WriteBytes(stream);
                flapConnection.SendFlap(FlapChannel.Snac, stream.ToArray());
            }
        }
	}
}
