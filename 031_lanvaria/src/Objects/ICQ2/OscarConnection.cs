using System;
using System.IO;
using System.Net.Sockets;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// A FLAP-based connection to an OSCAR-server.
	/// </summary>
	/// <seealso cref="ISnacConnection" />
	/// <seealso cref="SnacSequence" />
	public sealed class OscarConnection : SimpleConnection
	{
		/// <summary>
		/// Set only for a single Run and cleared once used, so a later negotiation runs against
		/// this connection itself.
		/// </summary>
		private ISnacConnection parentConnection;

		/// <summary>
		/// Creates a new <see cref="OscarConnection" />.
		/// </summary>
		/// <param name="flapConnection">The <see cref="FlapConnection" />.</param>
		public OscarConnection(FlapConnection flapConnection) : base(flapConnection)
		{}

		/// <summary>
		/// Creates a new <see cref="OscarConnection" />.
		/// </summary>
		/// <param name="flapConnection">The <see cref="FlapConnection" />.</param>
		/// <param name="data">The <see cref="ConnectionData" />.</param>
		public OscarConnection(FlapConnection flapConnection, ConnectionData data) : base(flapConnection, data)
		{}

		/// <summary>
		/// Starts the connection.
		/// </summary>
		/// <param name="parentConnection">A <see cref="ISnacConnection" /> for which this
		/// connection was initialized (must not be null).</param>
		/// <exception cref="InvalidOperationException">The connection was not in state
		/// <see cref="ConnectionState.Connected" />.</exception>
		/// <exception cref="IOException">Something with the stream wrong.</exception>
		public void Run(ISnacConnection parentConnection)
		{
			this.parentConnection = parentConnection;
			Run();
		}

		/// <summary>
		/// Is called when the FLAP connection is ready and active.
		/// </summary>
		protected override void FinishedNegotiation()
		{
			// The base call first sets this connection Active so the initialization sequence can
			// send on it.
			base.FinishedNegotiation ();

            AutoInitializationSequence sequence;
            if (parentConnection == null)
            {
                sequence = new AutoInitializationSequence(this);
            }
            else
            {
                sequence = new AutoInitializationSequence(parentConnection);
                // Cleared so that the parent is used for one initialization only.
                parentConnection = null;
            }

            sequence.Error += new EventHandler(InitError);
            sequence.Completed += new EventHandler(InitComplete);
            sequence.Start();
		}

		private void InitError(object sender, EventArgs e)
		{
			Close();
		}

		private void InitComplete(object sender, EventArgs e)
		{
            // SSI is activated before ClientReady is sent, to the same connection.
            Send(new ActivateSsiSnac());

            // Each entry gives the family, its version and two further values; the families and
            // versions match those in ProtocolNegotiationSequence.GetFamilyVersion.
            FamilyToolVersion[] familyToolVersions = new FamilyToolVersion[] {
				new FamilyToolVersion(0x0001, 0x0004, 0x010, 0x0801),
				new FamilyToolVersion(0x0002, 0x0001, 0x110, 0x0801),
				new FamilyToolVersion(0x0003, 0x0001, 0x110, 0x0801),
				new FamilyToolVersion(0x0004, 0x0001, 0x110, 0x0801),
				new FamilyToolVersion(0x0006, 0x0001, 0x110, 0x0801),
				new FamilyToolVersion(0x0008, 0x0001, 0x104, 0x0001),
				new FamilyToolVersion(0x0009, 0x0001, 0x110, 0x0801),
				new FamilyToolVersion(0x000a, 0x0001, 0x110, 0x0801),
				new FamilyToolVersion(0x000b, 0x0001, 0x104, 0x0001),
				new FamilyToolVersion(0x0013, 0x0003, 0x110, 0x0801)
			};

			Send(new ClientReadySnac(familyToolVersions));
		}
	}
}
