namespace galriTra.WebFormDesigner
{
	/// <summary>The runner's mode: the designer's preview or the operator's card.</summary>
	public enum ERunnerMode
	{
		rmDesignTime,
		rmRunTime
	}
}
