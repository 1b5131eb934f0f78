namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>The kind of a server script, as the settings pages' script combos name it.</summary>
	public enum EScriptType
	{
		MainSVYModule,
		MainTalkModule,
		SVCModule
	}
}
