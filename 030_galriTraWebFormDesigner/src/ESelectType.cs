namespace galriTra.WebFormDesigner
{
	/// <summary>How much is selected: nothing (Null, which the inspector also names None), one element or several.</summary>
	public enum ESelectType
	{
		Null,
		Single,
		Multiple,
		None = Null
	}
}
