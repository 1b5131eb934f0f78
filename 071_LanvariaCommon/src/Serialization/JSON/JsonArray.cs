using System.Collections.Generic;
using System.Text;

namespace Lanvaria.Common.Serialization.JSON
{
	public class JsonArray : JsonValue
	{
		public List<JsonValue> Value = new List<JsonValue>();

		internal override void Write(StringBuilder sb, int indent, int level)
		{
			sb.Append('[');
			for (int i = 0; i < Value.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				NewLine(sb, indent, level + 1);
				WriteValue(sb, Value[i], indent, level + 1);
			}
			if (Value.Count > 0)
				NewLine(sb, indent, level);
			sb.Append(']');
		}
	}
}
