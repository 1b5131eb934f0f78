/*
 * Holds one "name: value" header line of a conference message; Parse and ToString convert between
 * the line text and the object.
 */
using System;
using System.Text;

namespace lanvaria.VideoConf.Common
{
	public class VConfHeader
	{
		#region Private fields
		
		private string m_name = "";
		private string m_value = "";

		#endregion

		#region Constructors

		public VConfHeader()
		{
		}

		/// <summary>
		/// Create header
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public VConfHeader(string name, string value)
		{
			m_name = name;
			m_value = value;
		}
		#endregion

		#region Public interface

		/// <summary>
		/// Create header from string
		/// </summary>
		/// <param name="str">string to parse</param>
		/// <returns></returns>
		public static VConfHeader Parse(string str)
		{
			// find ": "
			int pos = str.IndexOf(": ");
			if (pos == -1)
			{
				// A line without the separator is not a header; VConfMessage.Parse treats this
				// null as a line to skip.
				return null;
			}
			VConfHeader hdr = new VConfHeader();
			// Splits at the first ": " only, so "CONF_ID: a: b" gives name "CONF_ID" and value "a:
			// b", and "CONF_ID: " gives an empty value.
			hdr.m_name = str.Substring(0, pos);
			hdr.m_value = str.Substring(pos + 2);
			return hdr;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(m_name);
			sb.Append(": ");
			sb.Append(m_value);
			return sb.ToString();
		}
		#endregion

		#region Public fields are

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		#endregion
	}
}
