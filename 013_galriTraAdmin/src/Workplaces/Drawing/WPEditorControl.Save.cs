using System;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl
	{
		/// <summary>
		/// Sends the map (its XML) to the server. Null when it is saved; else the errors by their
		/// place: storing it in the database, applying it on the server, preparing the data (a
		/// failure of the call itself is one of storing).
		/// </summary>
		private Exception[] SaveWorkPlaces(byte[] data)
		{
			try
			{
				return ClientStatic.CP.Admin_SaveWPStreamArray(data);
			}
			catch (Exception ex)
			{
				return new Exception[] { ex, null, null };
			}
		}
	}
}
