using System;
using System.IO;
using System.Net.Sockets;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a FLAP connection. This is the main implementation class
	/// of the ICQ2 library and is the class that library users would interact
	/// with.
	/// </summary>
	public sealed class FlapConnection : IDisposable
	{
		/// <summary>
		/// Describes the default port ICQ accepts connections on current
		/// servers.
		/// </summary>
		public const int DefaultPort = 1590;
		
		/// <summary>
		/// Only the TcpClient constructor sets this. The Stream constructor leaves it null.
		/// </summary>
		TcpClient tcpclient;
		FlapReader reader;
		FlapWriter writer;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlapConnection"/> class,
		/// using a arbritary FLAP streams to communicate.
		/// </summary>
		/// <param name="stream">
		/// The <see cref="Stream"/> object to use for the connection.
		/// </param>
		public FlapConnection(Stream stream)
		{
			// The reader and the writer share one stream, and both are created as its owner, so
			// Close has each of them dispose it.
			this.reader = new FlapReader(stream);
			this.writer = new FlapWriter(stream);
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlapConnection"/> class,
		/// using a client connection from an existing <see cref="TcpListener"/>.
		/// </summary>
		/// <param name="client">The <see cref="TcpClient"/> object to use.</param>
		public FlapConnection(TcpClient client)
		{
            Stream stream = client.GetStream();
            this.tcpclient = client;
			this.reader = new FlapReader(stream);
			this.writer = new FlapWriter(stream);
		}
		
		/// <summary>
		/// A new instance starts as Connected. This is the only state in which Run may be entered.
		/// </summary>
		ConnectionState state = ConnectionState.Connected;

		/// <summary>
		/// Gets the current <see cref="ConnectionState"/>.
		/// </summary>
		public ConnectionState State
		{
			get { return this.state; }
		}
		
		/// <summary>
		/// Occurs when the <see cref="State"/> property of this instance changes.
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// StateChanged is raised only on a real change, so the repeated SetState(Dead) calls from
		/// Close and from Run's finally block raise it once.
		/// </summary>
		private void SetState(ConnectionState state)
		{
			if (this.state != state)
			{
				this.state = state;
				if (this.StateChanged != null)
					this.StateChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Closes the FLAP connection immediately by closing the underlying connection
		/// and release associated resources. This will make any running <see cref="Run"/>
		/// method to return.
		/// </summary>
		public void Close()
		{
			// The state becomes Dead before the streams close. A Run loop woken by the closed
			// stream then finds Dead already set, and its finally block raises no second event.
			this.SetState(ConnectionState.Dead);
			
			this.reader.Dispose();
			this.writer.Dispose();
		}

		void IDisposable.Dispose()
		{
			this.Close();
		}
		
		/// <summary>
		/// Runs the FLAP protocol and enters an infinate loop until <see cref="Close"/>
		/// is called. After that returns.
		/// </summary>
		public void Run()
		{
			// Run can start only once. After it returns, the state is Dead and a second call
			// throws.
			if (this.state != ConnectionState.Connected)
				throw new InvalidOperationException();
			
			try
			{
				// The login FLAP is sent asynchronously so that the server's login FLAP can be
				// read while our write is still in progress.
				this.SetState(ConnectionState.Negotiating);
				IAsyncResult loginResult = this.WriteLoginFlap();
	
				// Read returns null when the stream ended before any header byte arrived.
				Flap f = this.reader.Read();
				if (f == null)
					throw new IOException("Connection was closed, but welcome FLAP was expected.");
	
				if (f.Channel != FlapChannel.Login)
					throw new InvalidFlapException("Expected: FlapChannel.Login, but got: FlapChannel." + f.Channel.ToString());
	
				// The first 4 bytes hold a big-endian version and the rest is a TLV chain. For
				// example, 10 bytes of data give a 6-byte chain starting at offset 4.
				if (f.Data.Length < 4)
					throw new InvalidFlapException("Expected: Login flap has at least 4 bytes of data.");
				
				if (NetworkBitConverter.ToUInt32(f.Data, 0) != 0x00000001)
					throw new InvalidFlapException("Expected: Flapchannel has version number 1.");
	
				this.receivedLoginChain = new TlvChain(f.Data, 4, f.Data.Length - 4);
	
				// This waits for the login write, and rethrows its error, before the state becomes
				// Active. SendFlap refuses to send in any other state.
				this.writer.EndWrite(loginResult);
	
				this.SetState(ConnectionState.Active);
	
				// A null from Read means the stream ended cleanly on a frame boundary, and the
				// loop ends.
				while ((f = this.reader.Read()) != null)
				{
					if (this.ReceiveFlap != null)
						this.ReceiveFlap(this, new FlapEventArgs(f));
	
					// A ReceiveFlap handler may call Close. Checking after each event stops the
					// loop without another Read.
					if (this.state == ConnectionState.Dead)
						break;
				}
			}
			finally
			{
				// This runs on a normal end and on any exception, so the state is always Dead
				// after Run returns.
				this.SetState(ConnectionState.Dead);
			}
		}
	
		/// <summary>
		/// This stays null until Run has read the server's login FLAP.
		/// </summary>
		TlvChain receivedLoginChain;

		/// <summary>
		/// Gets the set of TLV data sent from the server in a login FLAP.
		/// </summary>
		public TlvChain ReceivedLoginChain
		{
			get { return this.receivedLoginChain; }
		}
		
		/// <summary>
		/// Fill this before calling Run. It is serialized only once, when the login FLAP is built.
		/// </summary>
		TlvChain sendLoginChain = new TlvChain();

		/// <summary>
		/// Gets a chain of TLV data that should be sent when this instance
		/// is connected to a remote peer.
		/// </summary>
		public TlvChain SendLoginChain
		{
			get { return this.sendLoginChain; }
		}
		
		IAsyncResult WriteLoginFlap()
		{
			// The array holds a 4-byte version header plus the chain. The MemoryStream cannot
			// grow, so the chain must write exactly GetByteLength bytes.
			byte[] data = new byte[4 + this.sendLoginChain.GetByteLength()];
			using (MemoryStream stream = new MemoryStream(data, true))
			{
				stream.WriteByte(0x00);
				stream.WriteByte(0x00);
				stream.WriteByte(0x00);
				stream.WriteByte(0x01);
				
				this.sendLoginChain.WriteBytes(stream);
			}
			// This goes to the writer directly because the state is Negotiating here, which
			// SendFlap would reject.
			return this.writer.BeginWrite(FlapChannel.Login, data, null, null);
		}
		
		/// <summary>
		/// Occurs when a FLAP was received from the associated peer.
		/// </summary>
		/// <remarks>
		/// This event will only be called when the <see cref="Run"/> method is invoked.
		/// </remarks>
		public event FlapEventHandler ReceiveFlap;
		
		/// <summary>
		/// Sends the specified flat to the associated peer.
		/// </summary>
		/// <param name="flap">The <see cref="Flap"/> object to send.</param>
		public void SendFlap(Flap flap)
		{
			// Sending is allowed only after the login exchange has finished and the state is
			// Active.
			if (this.state != ConnectionState.Active)
				throw new InvalidOperationException();
			this.writer.Write(flap);
		}
		
		/// <summary>
		/// Sends the specified flat to the associated peer.
		/// </summary>
		/// <param name="channel">
		/// A <see cref="FlapChannel"/> value representing the channel of the FLAP
		/// packet.
		/// </param>
		/// <param name="data">
		/// The data of the FLAP packet as an array of bytes.
		/// </param>
		public void SendFlap(FlapChannel channel, byte[] data)
		{
			if (this.state != ConnectionState.Active)
				throw new InvalidOperationException();
			this.writer.Write(channel, data);
		}
		
		/// <summary>
		/// Asynchronously starts sending the specified flat to the associated peer.
		/// </summary>
		/// <param name="channel">
		/// A <see cref="FlapChannel"/> value representing the channel of the FLAP
		/// packet.
		/// </param>
		/// <param name="data">
		/// The data of the FLAP packet as an array of bytes.
		/// </param>
		/// <param name="callback">
		/// A delegate that will be called when the send has finished.
		/// </param>
		/// <param name="state">
		/// A user defined state object that will be provided to <see cref="EndSendFlap"/>
		/// in the <see cref="IAsyncResult"/> object.
		/// </param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> object that represents the asynchronous
		/// send operation.
		/// </returns>
		public IAsyncResult BeginSendFlap(FlapChannel channel, byte[] data, AsyncCallback callback, object state)
		{
			if (this.state != ConnectionState.Active)
				throw new InvalidOperationException();
			return this.writer.BeginWrite(channel, data, callback, state);
		}
		
		/// <summary>
		/// Completes a send operation started at <see cref="BeginSendFlap"/>
		/// by block the calling thread until the send completes.
		/// </summary>
		/// <param name="result">
		/// The <see cref="IAsyncResult"/> returned from <see cref="BeginSendFlap"/>.
		/// </param>
		public void EndSendFlap(IAsyncResult result)
		{
			// There is no state check, so a send begun while Active can still be completed after
			// the connection closes.
			this.writer.EndWrite(result);
		}
	}
}
