namespace lanvaria.Objects
{
	/// <summary>The kinds of objects whose access the statistics screen loads (the object type of the policy page).</summary>
	public enum ERightLoadType
	{
		CCStat_Rep = 209
	}
}
