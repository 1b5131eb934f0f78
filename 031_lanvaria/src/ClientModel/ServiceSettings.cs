namespace lanvaria.Service
{
	/// <summary>The server's settings the client's screens follow (the least the call centre's resources use).</summary>
	public static partial class ServiceSettings
	{
		/// <summary>Seconds between two refreshes of the resources board.</summary>
		public static int i_ResourceRefreshIntervalSec = 5;
		/// <summary>Whether the resources board shows the lines.</summary>
		public static bool b_ResourceModuleShowLines = true;
		/// <summary>Whether the client may drag virtual lines onto tasks on the resources board.</summary>
		public static bool b_ClientResourcesCanDragVirtualLines = false;
	}
}
