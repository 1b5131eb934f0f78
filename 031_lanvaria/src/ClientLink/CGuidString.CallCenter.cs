namespace lanvaria.Objects
{
	public partial class CGuidString
	{
		/// <summary>A copy of another id and name.</summary>
		public CGuidString(CGuidString other) : this(other.Id, other.Name)
		{
		}
	}
}
