namespace galriTra.Management.ScriptRedactors
{
	/// <summary>What a click on the scheme does, by the palette's choice: select and move objects, or put a new one.</summary>
	public enum ERedactorObject
	{
		Objects = 0,
		NewElement = 1,
	}
}
