namespace lanvaria.Objects
{
	/// <summary>
	/// Source of a machine code (WMI.GetHWCodeSimple); the licence reader tries them in turn,
	/// from 1 to 6.
	/// </summary>
	public enum GUnicuType
	{
		HDD = 1,
		PROCESSOR = 2,
		MAINBOARD = 3,
		BIOS = 4,
		OS = 5,
		OTHER = 6,
	}
}
