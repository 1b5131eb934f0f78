namespace galriTra.WebFormDesigner
{
	/// <summary>Where a selection was made: nowhere (Null), in the page or on the tool panel.</summary>
	public enum EDesignArea
	{
		Null,
		Designer,
		Panel
	}
}
