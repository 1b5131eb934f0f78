namespace lanvaria.Service.ControlEvents
{
	/// <summary>What a result column of an SQL control event gives.</summary>
	public enum EMappingType
	{
		NotSet,
		Task,
		Operator,
		Value,
		Description
	}
}
