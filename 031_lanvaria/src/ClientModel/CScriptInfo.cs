using System;
using lanvaria.Service.ScriptLogicSpace;

namespace lanvaria.Objects
{
	/// <summary>A script of the server's script library: its name and kind (the least the task pages use).</summary>
	[Serializable]
	public class CScriptInfo
	{
		public string Name = "";
		public EScriptType Type;

		public override string ToString()
		{
			return Name;
		}
	}
}
