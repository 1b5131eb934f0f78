// Stand-in for the LumenWorks CSV reader library (LumenWorks.Framework.IO.Csv), which the package
// registry does not serve. Only the members lanvaria's ParserCSV calls: it reads the whole text
// into memory, so the reader can go back to the start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
	/// <summary>
	/// Reads CSV records (fields split by the delimiter, fields in double quotes may hold the
	/// delimiter, line breaks and doubled quotes) and keeps them in memory.
	/// </summary>
	public class CachedCsvReader : IDisposable
	{
		private readonly List<string[]> m_Records = new List<string[]>();
		private readonly string[] m_Headers;
		private readonly bool m_HasHeaders;
		private int m_Current = -1;

		public CachedCsvReader(TextReader reader, bool hasHeaders, char delimiter)
		{
			m_HasHeaders = hasHeaders;
			Parse(reader.ReadToEnd(), delimiter);
			if (hasHeaders)
			{
				m_Headers = m_Records.Count > 0 ? m_Records[0] : new string[0];
				if (m_Records.Count > 0)
					m_Records.RemoveAt(0);
			}
		}

		public bool HasHeaders
		{
			get { return m_HasHeaders; }
		}

		/// <summary>
		/// The number of fields of the first record (the header row when there is one).
		/// </summary>
		public int FieldCount
		{
			get
			{
				if (m_Headers != null) return m_Headers.Length;
				return m_Records.Count > 0 ? m_Records[0].Length : 0;
			}
		}

		public string[] GetFieldHeaders()
		{
			return m_Headers != null ? (string[])m_Headers.Clone() : new string[0];
		}

		public void MoveToStart()
		{
			m_Current = -1;
		}

		public bool ReadNextRecord()
		{
			if (m_Current + 1 >= m_Records.Count)
				return false;
			m_Current++;
			return true;
		}

		/// <summary>
		/// Copies the current record's fields into array; missing fields stay as they are.
		/// </summary>
		public void CopyCurrentRecordTo(string[] array)
		{
			if (m_Current < 0 || m_Current >= m_Records.Count)
				throw new InvalidOperationException("No current record.");
			string[] rec = m_Records[m_Current];
			Array.Copy(rec, array, Math.Min(rec.Length, array.Length));
		}

		public void Dispose()
		{
		}

		private void Parse(string text, char delimiter)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			bool any = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
						else quoted = false;
					}
					else field.Append(c);
					continue;
				}
				if (c == '"') { quoted = true; any = true; }
				else if (c == delimiter) { fields.Add(field.ToString()); field.Length = 0; any = true; }
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
					if (any || field.Length > 0)
					{
						fields.Add(field.ToString());
						m_Records.Add(fields.ToArray());
					}
					fields.Clear(); field.Length = 0; any = false;
				}
				else { field.Append(c); any = true; }
			}
			if (any || field.Length > 0)
			{
				fields.Add(field.ToString());
				m_Records.Add(fields.ToArray());
			}
		}
	}
}
