using System.Collections.Generic;
using System.Text;

namespace Lanvaria.Common.Serialization.JSON
{
	public class JsonObject : JsonValue
	{
		public Dictionary<JsonString, JsonValue> Value = new Dictionary<JsonString, JsonValue>();

		/// <summary>
		/// Returns the value of the first member of that name, or null when there is none.
		/// </summary>
		public JsonValue GetValue(string name)
		{
			foreach (KeyValuePair<JsonString, JsonValue> pair in Value)
			{
				if (pair.Key.Value == name)
					return pair.Value;
			}
			return null;
		}

		internal override void Write(StringBuilder sb, int indent, int level)
		{
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<JsonString, JsonValue> pair in Value)
			{
				if (!first)
					sb.Append(',');
				first = false;
				NewLine(sb, indent, level + 1);
				WriteString(sb, pair.Key.Value);
				sb.Append(indent < 0 ? ":" : ": ");
				WriteValue(sb, pair.Value, indent, level + 1);
			}
			if (!first)
				NewLine(sb, indent, level);
			sb.Append('}');
		}
	}
}
