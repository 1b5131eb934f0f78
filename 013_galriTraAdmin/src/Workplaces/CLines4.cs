using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// The lines taken over in a transfer on the map (the type of the map editor's TransferSelected
	/// field, which nothing else in the editor reads).
	/// </summary>
	[Serializable]
	public class CLines4
	{
	}
}
