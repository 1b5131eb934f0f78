/*
 * Holds one process-wide JSON object as configuration; it starts empty and can be replaced through
 * Config.
 */
using Lanvaria.Common.Serialization.JSON;

namespace Lanvaria.Common.Utils
{
	public static class AppSettings
	{
		static JsonObject m_JsonObject = new JsonObject();
		public static JsonObject Config { get { return m_JsonObject; } set { m_JsonObject = value; } }
	}
}
