using System;

namespace lanvaria.Classes
{
	/// <summary>
	/// Another name under which a remote peer may call the method over OKTCP.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class MethodNameAttribute : Attribute
	{
		private readonly string m_MethodName;

		public MethodNameAttribute(string methodname)
		{
			m_MethodName = methodname;
		}

		public string MethodName
		{
			get { return m_MethodName; }
		}
	}
}
