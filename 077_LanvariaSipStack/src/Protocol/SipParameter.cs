using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>
	/// Provides functionality to parse, hold and write SIP parameters.
	/// </summary>
	/// <seealso cref="ParamCollection"/>
	public class SipParameter {
		/// <summary>
		/// Constructs a new parameter instance.
		/// </summary>
		public SipParameter() {}

		/// <summary>
		/// Parses parameter from specified string.
		/// </summary>
		/// <param name="str">Parameter string.</param>
		/// <returns>Returns true if paramater was successfully parsed, otherwise false.</returns>
		/// <remarks>
		/// If this method returns false, the parameter is cleared.
		/// </remarks>
		public bool Parse(string str) {
			// Clearing first means a failed parse never leaves the previous name or value behind.
			Clear();

			if (str == null || str.Length == 0) {
				return false;
			}

			bool isOk = false;

			// Only the first '=' splits name from value, so "a=b=c" gives name "a" and value
			// "b=c".
			int keyvalDelimiter = str.IndexOf('=');
			if (keyvalDelimiter != -1) {
				m_name = str.Substring(0, keyvalDelimiter).Trim();
				if (m_name.Length > 0) {
					// A trailing '=' with nothing after it, as in "tag=", fails instead of
					// yielding an empty value.
					if (++keyvalDelimiter < str.Length) {
						m_value = str.Substring(keyvalDelimiter).Trim();
						if (m_value.Length > 0) {
							isOk = true;
						}
					}
				}
			}
			else if (keyvalDelimiter == -1) {
				m_name = str.Trim();
				if (m_name.Length > 0) {
					isOk = true;
				}
			}

			// Any rejected input, such as "=x" or whitespace only, leaves both name and value
			// empty.
			if (!isOk) {
				Clear();
			}
			return isOk;
		}

		/// <summary>
		/// Converts SIP parameter object to it's text presentation.
		/// </summary>
		/// <returns>Parameter as text.</returns>
		public override string ToString() {
			StringBuilder text = new StringBuilder();

			text.Append(m_name);
			// A parameter without a value is written as its bare name, with no '='.
			if (m_value.Length > 0) {
				text.Append('=');
				text.Append(m_value);
			}

			return text.ToString();
		}

		/// <summary>
		/// Copies specified parameter to this parameter.
		/// </summary>
		/// <param name="param">Parameter to copy.</param>
		public void CopyFrom(SipParameter param) {
			// A null source leaves this parameter cleared rather than throwing.
			Clear();

			if (param != null) {
				m_name = param.m_name;
				m_value = param.m_value;
			}
		}

		/// <summary>
		/// Clears paramater.
		/// </summary>
		public void Clear() {
			m_name  = "";
			m_value = "";
		}

		/// <summary>
		/// Gets or sets parameter name.
		/// </summary>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string Name {
			get {
				return m_name;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_name = value;
			}
		}

		/// <summary>
		/// Gets or sets parameter value.
		/// </summary>
		/// <remarks>
		/// Parameter with no value can hold empty string value.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><b>value</b> is null.</exception>
		public string Value {
			get {
				return m_value;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				m_value = value;
			}
		}


		
		/// <summary>
		/// Parameter name.
		/// </summary>
		private string m_name  = "";

		/// <summary>
		/// Parameter value. None empty if parameter has a valid value.
		/// </summary>
		private string m_value = "";
	}
}
