namespace lanvaria.Objects
{
	public partial class CObjectString
	{
		/// <summary>A value with no caption (to find the item of that value in a list).</summary>
		public CObjectString(object objindex) : this(objindex, "")
		{
		}
	}
}
