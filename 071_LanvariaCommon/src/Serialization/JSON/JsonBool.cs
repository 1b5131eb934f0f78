using System.Text;

namespace Lanvaria.Common.Serialization.JSON
{
	public class JsonBool : JsonValue
	{
		public bool Value;

		public JsonBool() { }

		public JsonBool(bool value)
		{
			Value = value;
		}

		internal override void Write(StringBuilder sb, int indent, int level)
		{
			sb.Append(Value ? "true" : "false");
		}
	}
}
