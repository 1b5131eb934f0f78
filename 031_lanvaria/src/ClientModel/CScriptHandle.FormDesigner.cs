using System.IO;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>What the form designers' property dialogs ask of a script.</summary>
	public partial class CScriptHandle
	{
		/// <summary>The script's variable of a name (null when it has none).</summary>
		public CVariable GetVariableByName(string name)
		{
			foreach (CVariable v in Variables)
				if (v.Name == name) return v;
			return null;
		}

		/// <summary>The folder the images of the script's web forms are gathered in before the script is saved.</summary>
		public string WebFormImageFilesTempDir
		{
			get { return Path.Combine(Path.GetTempPath(), "lanvaria", "WebFormImages", Name); }
		}
	}
}
