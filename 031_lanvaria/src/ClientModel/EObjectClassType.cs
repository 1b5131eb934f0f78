namespace lanvaria.Objects
{
	/// <summary>The kinds of objects whose access the policy page edits (the object type it loads).</summary>
	public enum EObjectClassType
	{
		CCubeIndicator = 208
	}
}
