namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// The kind of a server script: an IVR (voice menu) script, a talk (operator dialogue) script
	/// or a service script. The files name each kind in several ways (IVR/ivr/IVRScript,
	/// Talk/Dlg/DialogScript/SCRIPT_TALK, SVC/Service/ServiceScript/system): those names are one
	/// value. The settings pages' script combos name the main modules.
	/// </summary>
	public enum EScriptType
	{
		None = 0,
		IVR = 1,
		Talk = 2,
		SVC = 3,
		MainSVYModule = 4,
		MainTalkModule = 5,
		SVCModule = 6,
		/// <summary>The script a line runs to answer a call itself.</summary>
		AutoAnswerControl = 7,
		/// <summary>The script of an incoming call.</summary>
		Incall = 8,
		/// <summary>The journal of scripts.</summary>
		st_JOURNAL = 9,
		/// <summary>A variable or a collection of them (the script combos' choice).</summary>
		VariableOrCollection = 10,

		ivr = IVR,
		IVRScript = IVR,
		talk = Talk,
		Dlg = Talk,
		DialogScript = Talk,
		SCRIPT_TALK = Talk,
		talkShema = Talk,
		Service = SVC,
		ServiceScript = SVC,
		system = SVC,
	}
}
