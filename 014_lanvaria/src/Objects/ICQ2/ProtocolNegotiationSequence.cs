using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Drives one version exchange on a connected SNAC connection: answers the server-ready message
	/// with the client's versions, stores the server's versions, then detaches.
	/// </summary>
	public sealed class ProtocolNegotiationSequence
	{
      private ISnacConnection connection;

      public ProtocolNegotiationSequence(ISnacConnection connection)
      {
         // Ensure the connection is in an appropriate state.
         if(connection.State != ConnectionState.Connected)
            throw new ArgumentException("The ProtocolNegotiationSequence can only be used on connections that are not already running.");

         // Save the connection.
         this.connection = connection;

         // Register for the appropriate events.
         connection.SnacReceived  += new SnacEventHandler(OnSnacReceived);
      }

      private void Stop()
      {
         // Unregister from the events.
         connection.SnacReceived  -= new SnacEventHandler(OnSnacReceived);
      }

      /// <summary>
      /// Any SNAC other than the two expected ones ends the sequence with Error, so this handler
      /// only works while nothing else is exchanged on the connection.
      /// </summary>
      private void OnSnacReceived(object sender, SnacEventArgs e)
      {
         /*
          * Both of the following events are important as
          * they allow us to do something based upon what
          * we receive.
          */
         if(e.Snac is ServerReadySnac)
            Process((ServerReadySnac)e.Snac);
         else if(e.Snac is ServerVersionsSnac)
            Process((ServerVersionsSnac)e.Snac);
         else
            OnError(EventArgs.Empty);
      }

      /// <summary>
      /// Two passes over the families: the first counts supported ones so the array is sized
      /// exactly, the second fills it. Unsupported families are left out rather than sent with
      /// version 0.
      /// </summary>
      private void Process(ServerReadySnac snac)
      {
         // Get our list of families, and find out our supported versions.
         ushort[]      families    = snac.Families;
         int           count       = 0;
         int           i;
         for(i = 0; i < families.Length; i++)
            if(GetFamilyVersion(families[i]) != 0)
               count++;
         FamilyVersion[] versions      = new FamilyVersion[count];
         int             j             = 0;
         for(i = 0; i < families.Length; i++)
         {
            ushort version = GetFamilyVersion(families[i]);
            if(version != 0)
               versions[j++] = new FamilyVersion(families[i], version);
         }

         // Send and return.
         ClientVersionsSnac outsnac = new ClientVersionsSnac(versions);
         // The request ID is set to 0 before sending.
         outsnac.RequestID = 0;
         connection.Send(outsnac);
      }

      /// <summary>
      /// A return of 0 means the family is not supported and is skipped. Family 1 gives 4, family
      /// 19 gives 3, and the listed others give 1.
      /// </summary>
      private ushort GetFamilyVersion(ushort family)
      {
         switch(family)
         {
            case 1:
               return 4;
            case 2:
            case 3:
            case 4:
            case 6:
            case 8:
            case 9:
            case 10:
            case 11:
               return 1;
            case 19:
               return 3;
            default:
               return 0;
         }
      }

      private void Process(ServerVersionsSnac snac)
      {
         // Save the versions.
         connection.Data.ServerVersions = snac.Versions;

         // Raise the event.
         OnCompleted(EventArgs.Empty);
      }

      public event EventHandler Error;
      private void OnError(EventArgs e)
      {
         // Stop runs before the handlers so the sequence has already detached when they are
         // called; later SNACs no longer reach it.
         Stop();
         if(Error != null)
            Error(this, e);
      }
      public event EventHandler Completed;
      private void OnCompleted(EventArgs e)
      {
         // As with Error, Completed fires once and the sequence stops listening first.
         Stop();
         if(Completed != null)
            Completed(this, e);
      }
	}
}
