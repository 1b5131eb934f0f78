using System;
using System.Reflection;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>The client programs that show a script's objects: the script editor and the form designers.</summary>
	[Flags]
	public enum EClientApp
	{
		None = 0,
		Redactor = 1,
		Designer = 2,
		All = Redactor | Designer,
	}

	/// <summary>
	/// Marks a property of a script object that only some of the client programs show; a property
	/// without the mark is shown by all.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class ScriptClientApp : Attribute
	{
		private EClientApp m_Apps;

		public ScriptClientApp(EClientApp apps)
		{
			m_Apps = apps;
		}

		public EClientApp Apps { get { return m_Apps; } }

		/// <summary>Whether the program app shows the property.</summary>
		public static bool CanViewPropertyOnApp(PropertyInfo pi, EClientApp app)
		{
			object[] attrs = pi.GetCustomAttributes(typeof(ScriptClientApp), true);
			if (attrs.Length == 0) return true;
			return (((ScriptClientApp)attrs[0]).Apps & app) != 0;
		}
	}
}
