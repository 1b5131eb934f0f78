namespace lanvaria.Objects
{
	public static partial class Utils
	{
		/// <summary>The value as a flag, false when it is none.</summary>
		public static bool IsNullBool(object val)
		{
			return IsNullBool(val, false);
		}
	}

	public partial class CIntString
	{
		/// <summary>An id with no caption (to find the item of that id in a list).</summary>
		public CIntString(int id) : this(id, "")
		{
		}
	}
}
