using lanvaria.Service.ScriptLogicSpace;

namespace galriTra
{
	/// <summary>
	/// Where scripts are kept, here under the client's work directory and on the server alike: a
	/// folder of scripts and in it a folder a kind (IVR, talk, service), a folder a script.
	/// </summary>
	public static partial class StaticFunctions
	{
		public const string ScriptDir = "Scripts";
		public const string IvrDir = "IVR";
		public const string TalkDir = "Talk";
		public const string SvcDir = "SVC";

		/// <summary>The folder of the IVR scripts on the server (their categories of files are in it and in each script's folder).</summary>
		public static string GetProjectIvrPath()
		{
			return System.IO.Path.Combine(ScriptDir, IvrDir);
		}

		/// <summary>The folder of a kind of script, in a folder of scripts.</summary>
		public static string GetDir(EScriptType type)
		{
			switch (type)
			{
				case EScriptType.IVR: return IvrDir;
				case EScriptType.Talk: return TalkDir;
				case EScriptType.SVC: return SvcDir;
			}
			return type.ToString();
		}
	}
}
