using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A form a plugin offers: its id, name and help; ModuleType 0/1 a form of the client's main
	/// field, 2 of the server; ControlType 1 a control, 0 a window.
	/// </summary>
	[Serializable]
	public class CPluginFormInfo
	{
		public Guid Id;
		public string Name = "";
		public string Description = "";
		public string HelpLink = "";
		public int ModuleType;
		public int ControlType;

		public override string ToString()
		{
			return Name;
		}
	}
}
