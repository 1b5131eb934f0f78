using System;
using System.Net.Sockets;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>Represents a connection supporting the FLAP protocol. Communication is performed without magic formats, but with pure Flaps.</summary>
	public sealed class FlapConnection : IDisposable
	{
		/// <summary>Normal Port for Normal FLAP</summary>
		public const int DefaultPort = 1590;

		TcpClient tcpclient;
		FlapReader reader;
		FlapWriter writer;
		/// <summary>
		/// Starts as Connected, so Run can be called exactly once. Any exit from Run leaves the
		/// state Dead.
		/// </summary>
		ConnectionState state = ConnectionState.Connected;

		TlvChain sendLoginChain = new TlvChain();
		/// <summary>
		/// Stays null until the peer's login FLAP has been read in Run.
		/// </summary>
		TlvChain receivedLoginChain;


		public ConnectionState State { get { return this.state; } }
		public event EventHandler StateChanged;

		
		private void SetState(ConnectionState state) 
		{
			// StateChanged fires only on a real transition, so repeated Close calls or the finally
			// in Run raise no duplicate events.
			if(this.state != state) 
			{
				this.state = state;
				if(this.StateChanged != null) this.StateChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>Closes oneself</summary>
		public void Close()
		{
			// The state is set to Dead before the streams are disposed, so a receive loop that
			// notices Dead stops instead of reading further.
			this.SetState(ConnectionState.Dead);
			this.reader.Dispose();
			this.writer.Dispose();
		}
		void IDisposable.Dispose() 
		{
			this.Close();
		}


		/// <summary>Creates a new FlapConnection using the specified stream.</summary>
		public FlapConnection(Stream stream) 
		{
			this.reader = new FlapReader(stream);
			this.writer = new FlapWriter(stream);
		}


		/// <summary>Creates a new FlapConnection using the specified TcpClient.</summary>
		public FlapConnection(TcpClient client) 
		{ 
			Stream stream = client.GetStream();
			this.tcpclient = client;
			this.reader = new FlapReader(stream);
			this.writer = new FlapWriter(stream);
		}


		/// <summary>Runs the receive loop. This will actually start the connection.</summary>
		public void Run()
		{
			if(this.state != ConnectionState.Connected)
				throw new System.InvalidOperationException();

			try 
			{
				this.SetState(ConnectionState.Negotiating);
				// Our login FLAP is started asynchronously before the peer's is read, so neither
				// side waits for the other to speak first.
				IAsyncResult result = this.WriteLoginFlap();
				Flap flap = this.reader.Read();
				if(flap == null)
					throw new System.IO.IOException("Connection was closed, but welcome FLAP was expected.");
				if(flap.Channel != FlapChannel.Login)
					throw new InvalidFlapException("Expected: FlapChannel.Login, but got: FlapChannel." + flap.Channel.ToString());
				if(flap.Data.Length < 4)
					throw new InvalidFlapException("Expected: Login flap has at least 4 bytes of data.");
				// The first four bytes of a login FLAP are a big-endian version that must equal 1.
				// The TLV chain follows.
				if(NetworkBitConverter.ToUInt32(flap.Data, 0) != 1)
					throw new InvalidFlapException("Expected: Flapchannel has version number 1.");

				this.receivedLoginChain = new TlvChain(flap.Data, 4, flap.Data.Length - 4);
				// Our login write must finish before the state turns Active and the Send methods
				// are allowed.
				this.writer.EndWrite(result);
				this.SetState(ConnectionState.Active);
				while((flap = this.reader.Read()) != null) 
				{
					if(ReceiveFlap != null) this.ReceiveFlap(this, new FlapEventArgs(flap));
					// A ReceiveFlap handler may call Close. The loop then stops without another
					// Read.
					if(this.state == ConnectionState.Dead) break;
				}
			} 
			finally 
			{	
				this.SetState(ConnectionState.Dead);
			}
		}

		
		/// <summary>Gets the TLVs sent by the other end while logging in</summary>
		public TlvChain ReceivedLoginChain
		{
			get { return this.receivedLoginChain; }
		}


		/// <summary>Gets the TLVs that will be sent by oneself while logging in</summary>
		public TlvChain SendLoginChain
		{
			get { return this.sendLoginChain; }
		}


		/// <summary>
		/// SendLoginChain must be filled in before Run, because its contents are serialized here.
		/// Example: an empty chain yields a 4-byte payload 00 00 00 01.
		/// </summary>
		private IAsyncResult WriteLoginFlap()
		{
			byte[] data = new byte[4 + this.sendLoginChain.GetByteLength()];
			using(MemoryStream stream = new MemoryStream(data, true)) 
			{
				stream.WriteByte(0);
				stream.WriteByte(0);
				stream.WriteByte(0);
				stream.WriteByte(1);
				this.sendLoginChain.WriteBytes(stream);
			}
			return this.writer.BeginWrite(FlapChannel.Login, data, null, null);
		}


		public event FlapEventHandler ReceiveFlap;


		/// <summary>Sends the specified flap over the connection</summary>
		public void SendFlap(Flap flap)
		{
			// Sending is allowed only after negotiation, while Active. Before Run and after Close
			// it throws.
			if(this.state != ConnectionState.Active)
				throw new System.InvalidOperationException();

			this.writer.Write(flap);
		}

		/// <summary>Writes the specified flap synchronously over the connection</summary>
		public void SendFlap(FlapChannel channel, byte[] data) 
		{
			if(this.state != ConnectionState.Active)
				throw new System.InvalidOperationException();

			this.writer.Write(channel, data);
		}

		/// <summary>Starts writing the specified flap over the connection asynchronously</summary>
		public IAsyncResult BeginSendFlap(FlapChannel channel, byte[] data, AsyncCallback callback, object state) 
		{ 
			if(this.state != ConnectionState.Active)
				throw new System.InvalidOperationException();

			return this.writer.BeginWrite(channel, data, callback, state); 
		}

		/// <summary>Waits for a particular IAsyncResult started with BeginSendFlap to complete</summary>
		public void EndSendFlap(IAsyncResult result) 
		{ 
			this.writer.EndWrite(result); 
		}
	}
}
