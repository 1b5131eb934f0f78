using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Handles the protocol negotiation sequence that occurs after the initialization of a
    /// <see cref="ISnacConnection" />.
	/// </summary>
	public sealed class ProtocolNegotiationSequence
	{
		private ISnacConnection connection;

        /// <summary>
        /// Creates a new <see cref="ProtocolNegotiationSequence" />.
        /// </summary>
        /// <param name="connection">The ISnacConnection</param>
		public ProtocolNegotiationSequence(ISnacConnection connection)
		{
			// The sequence has to be attached before the connection runs, so the first SNACs from
			// the server are not missed.
			if (connection.State != ConnectionState.Connected)
			{
				throw new ArgumentException("The ProtocolNegotiationSequence can only be used on connections that are not already running.");
			}

			this.connection = connection;
			connection.SnacReceived += new SnacEventHandler(OnSnacReceived);
		}

		private void Stop()
		{
			// A new delegate over the same method and target is equal, so this removes the handler
			// added in the constructor.
			connection.SnacReceived -= new SnacEventHandler(OnSnacReceived);
		}

		private void OnSnacReceived(object sender, SnacEventArgs e)
		{
			// its should be a ServerReady-SNAC
			if (e.Snac is ServerReadySnac)
			{
				Process((ServerReadySnac) e.Snac);
			}
			// ..or a ServerVersion-SNAC..
			else if (e.Snac is ServerVersionsSnac)
			{
				Process((ServerVersionsSnac) e.Snac);
			}
			// ..otherwise it's not what we expect
			else
			{
				// Any unexpected SNAC ends the sequence and detaches it.
				OnError(EventArgs.Empty);
			}
		}

		private void Process(ServerReadySnac snac)
		{
			// send client versions snac based on server snac
			UInt16[] families = snac.Families;

			// count non-zero family versions
			int versionCount = 0;
			// Counted first so the array is sized to the families this client supports;
			// unsupported families are left out of the reply.
			for (int i = 0; i < families.Length; i++)
			{
				if (GetFamilyVersion(families[i]) != 0)
				{
					versionCount++;
				}
			}

			FamilyVersion[] versions = new FamilyVersion[versionCount];
			int j = 0;
			for (int i = 0; i < families.Length; i++)
			{
				UInt16 version = GetFamilyVersion(families[i]);
				if (version != 0)
				{
					versions[j++] = new FamilyVersion(families[i], version);
				}
			}

			// send client versions
			ClientVersionsSnac clientVersionSnac = new ClientVersionsSnac(versions);
			// RequestID is fixed at 0 for this reply.
			clientVersionSnac.RequestID = 0;
			connection.Send(clientVersionSnac);
		}

		private UInt16 GetFamilyVersion(UInt16 family)
		{
			switch (family)
			{
				case 0x0001:
					return 4;
				case 0x0002:
				case 0x0003:
				case 0x0004:
				case 0x0006:
				case 0x0008:
				case 0x0009:
				case 0x000a:
				case 0x000b:
					return 1;
				case 0x0013:
					return 3;
				default:
					// 0 marks a family this client does not support.
					return 0;
			}
		}

		private void Process(ServerVersionsSnac snac)
		{
			connection.Data.ServerVersions = snac.Versions;
			// ServerVersions ends the sequence; ServerReady alone does not.
			OnCompleted(EventArgs.Empty);
		}

		/// <summary>
		/// Signals that the sequence has terminated with an error.
		/// </summary>
		public event EventHandler Error;

		private void OnError(EventArgs e)
		{
			Stop();

			if (Error != null)
			{
				Error(this, e);
			}
		}

		/// <summary>
		/// Signals that the sequence has terminated and completed with success.
		/// </summary>
		public event EventHandler Completed;

		private void OnCompleted(EventArgs e)
		{
			Stop();

			if (Completed != null)
			{
				Completed(this, e);
			}
		}
	}
}
