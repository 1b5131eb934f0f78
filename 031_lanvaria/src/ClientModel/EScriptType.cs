namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>The kind of a server script, as the settings pages' script combos name it.</summary>
	public enum EScriptType
	{
		MainSVYModule,
		MainTalkModule,
		SVCModule,

		// The names the system settings (013) give the IVR and the service scripts.
		IVR = MainSVYModule,
		Service = SVCModule,
	}
}
