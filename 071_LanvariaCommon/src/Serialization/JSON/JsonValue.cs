using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Lanvaria.Common.Serialization.JSON
{
	/// <summary>
	/// Base of the JSON document model: a value that writes itself as JSON text, and the parser
	/// that builds values from text or from a file.
	/// </summary>
	public abstract class JsonValue
	{
		/// <summary>
		/// Writes the value as compact JSON text.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, -1, 0);
			return sb.ToString();
		}

		/// <summary>
		/// Writes the value one member per line, indented by the given number of tabs per level.
		/// </summary>
		public string ToHumanReadableString(int indent)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, indent < 0 ? 0 : indent, 0);
			return sb.ToString();
		}

		/// <summary>
		/// Saves the readable form to a file in UTF-8, replacing the file.
		/// </summary>
		public void ToFile(string filePath)
		{
			File.WriteAllText(filePath, ToHumanReadableString(1), Encoding.UTF8);
		}

		/// <summary>
		/// indent below zero writes compact text.
		/// </summary>
		internal abstract void Write(StringBuilder sb, int indent, int level);

		/// <summary>
		/// Parses JSON text. Returns null for text that is not one valid JSON value.
		/// </summary>
		public static JsonValue FromString(string text)
		{
			if (text == null)
				return null;
			try
			{
				int pos = 0;
				JsonValue value = ParseValue(text, ref pos);
				SkipSpace(text, ref pos);
				return pos == text.Length ? value : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// Parses a JSON file. Returns null when the file is missing or is not valid JSON.
		/// </summary>
		public static JsonValue FromFile(string filePath)
		{
			if (!File.Exists(filePath))
				return null;
			return FromString(File.ReadAllText(filePath, Encoding.UTF8));
		}

		internal static void NewLine(StringBuilder sb, int indent, int level)
		{
			if (indent < 0)
				return;
			sb.Append("\r\n");
			sb.Append('\t', indent * level);
		}

		private static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		private static void Expect(string s, ref int pos, char c)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length || s[pos] != c)
				throw new FormatException(string.Format("'{0}' expected at {1}", c, pos));
			pos++;
		}

		private static JsonValue ParseValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("unexpected end");

			char c = s[pos];
			if (c == '{')
			{
				JsonObject obj = new JsonObject();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == '}')
				{
					pos++;
					return obj;
				}
				while (true)
				{
					SkipSpace(s, ref pos);
					JsonString key = new JsonString(ParseString(s, ref pos));
					Expect(s, ref pos, ':');
					obj.Value.Add(key, ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, '}');
					return obj;
				}
			}
			if (c == '[')
			{
				JsonArray arr = new JsonArray();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ']')
				{
					pos++;
					return arr;
				}
				while (true)
				{
					arr.Value.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, ']');
					return arr;
				}
			}
			if (c == '"')
				return new JsonString(ParseString(s, ref pos));
			if (string.CompareOrdinal(s, pos, "true", 0, 4) == 0) { pos += 4; return new JsonBool(true); }
			if (string.CompareOrdinal(s, pos, "false", 0, 5) == 0) { pos += 5; return new JsonBool(false); }
			if (string.CompareOrdinal(s, pos, "null", 0, 4) == 0) { pos += 4; return null; }

			int start = pos;
			while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
				pos++;
			double number;
			if (pos == start || !double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				throw new FormatException(string.Format("value expected at {0}", start));
			return new JsonNumber(number);
		}

		private static string ParseString(string s, ref int pos)
		{
			Expect(s, ref pos, '"');
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (pos >= s.Length)
					throw new FormatException("unterminated string");
				char c = s[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= s.Length)
					throw new FormatException("unterminated string");
				c = s[pos++];
				switch (c)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						if (pos + 4 > s.Length)
							throw new FormatException("bad escape");
						sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
						pos += 4;
						break;
					default: sb.Append(c); break;
				}
			}
		}

		internal static void WriteString(StringBuilder sb, string value)
		{
			sb.Append('"');
			if (value != null)
			{
				foreach (char c in value)
				{
					switch (c)
					{
						case '"': sb.Append("\\\""); break;
						case '\\': sb.Append("\\\\"); break;
						case '\n': sb.Append("\\n"); break;
						case '\r': sb.Append("\\r"); break;
						case '\t': sb.Append("\\t"); break;
						default:
							if (c < ' ')
								sb.AppendFormat("\\u{0:x4}", (int)c);
							else
								sb.Append(c);
							break;
					}
				}
			}
			sb.Append('"');
		}

		internal static void WriteValue(StringBuilder sb, JsonValue value, int indent, int level)
		{
			if (value == null)
				sb.Append("null");
			else
				value.Write(sb, indent, level);
		}
	}
}
