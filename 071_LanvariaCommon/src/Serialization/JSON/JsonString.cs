using System.Text;

namespace Lanvaria.Common.Serialization.JSON
{
	/// <summary>
	/// JSON string. Also the key type of JsonObject: keys compare by reference, so an object may
	/// hold the same name twice, and GetValue finds a key by its text.
	/// </summary>
	public class JsonString : JsonValue
	{
		public string Value;

		public JsonString() { }

		public JsonString(string value)
		{
			Value = value;
		}

		internal override void Write(StringBuilder sb, int indent, int level)
		{
			WriteString(sb, Value);
		}
	}
}
