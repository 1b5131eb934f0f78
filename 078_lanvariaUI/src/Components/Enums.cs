using System;

namespace lanvaria.UI.Components
{
	/// <summary>
	/// Where OButton places its picture against the text: left of it (the default) or above it.
	/// </summary>
	public enum EAlign
	{
		Left,
		Top
	}

	/// <summary>
	/// Sides of an OButton whose border is drawn; GetPathByRectangle pulls the other sides out of view.
	/// </summary>
	[Flags]
	public enum EBorder
	{
		None = 0,
		Left = 1,
		Top = 2,
		Right = 4,
		Bottom = 8,
		All = Left | Top | Right | Bottom
	}

	/// <summary>
	/// Corners of an OButton that are rounded, by compass point.
	/// </summary>
	[Flags]
	public enum EButtonRound
	{
		None = 0,
		NW = 1,
		NE = 2,
		SE = 4,
		SW = 8,
		All = NW | NE | SE | SW
	}
}
