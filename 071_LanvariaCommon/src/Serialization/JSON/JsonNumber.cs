using System.Globalization;
using System.Text;

namespace Lanvaria.Common.Serialization.JSON
{
	public class JsonNumber : JsonValue
	{
		public double Value;

		public JsonNumber() { }

		public JsonNumber(double value)
		{
			Value = value;
		}

		internal override void Write(StringBuilder sb, int indent, int level)
		{
			sb.Append(Value.ToString("R", CultureInfo.InvariantCulture));
		}
	}
}
