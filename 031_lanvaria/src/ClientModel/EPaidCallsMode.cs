namespace lanvaria.Objects
{
	/// <summary>How the server blocks calls to paid numbers (e_BlockPaidCalls).</summary>
	public enum EPaidCallsMode
	{
		none = 0,
		blocklesslength = 1,
		blockaccordingtoexceptionalmask = 2,
		blockall = 3,
		blockaccordingtopermittedmask = 4,
	}
}
