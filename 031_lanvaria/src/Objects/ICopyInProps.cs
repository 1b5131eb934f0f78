namespace lanvaria.Objects
{
	/// <summary>
	/// A value type of the script properties that takes its value from a plain default value.
	/// </summary>
	public interface ICopyInProps
	{
		object PrepareDefaultValue(object defaultvalue);
	}

	/// <summary>
	/// A script property value: a copy of itself, and the plain value that others depend on.
	/// </summary>
	public interface IScriptProperty
	{
		object GetAnotherExample();
		object GetDependValue();
	}

	/// <summary>
	/// Source of the dates a licence is measured from (the database's start date).
	/// </summary>
	public interface IDateObtainer
	{
		string GetStartDate();
	}
}
