/*
 * Constant key names for node settings, nested under a Node class.
 */
namespace Lanvaria.Common.Utils
{
	public static class AppSettingsKeys
	{
		public static class Node
		{
			public const string NODE_ID = "node_id";
			public const string BUS_ENDPOINTS = "bus_endpoints";
		}
	}
}
