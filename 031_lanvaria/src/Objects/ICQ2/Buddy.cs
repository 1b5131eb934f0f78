namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// A contact of the buddy list: an SSI buddy item and the group it stands in.
	/// </summary>
	public sealed class Buddy
	{
		internal BuddyGroup group;
		internal SsiItem item;

		internal Buddy(BuddyGroup group, SsiItem item)
		{
			this.group = group;
			this.item = item;
		}

		public string Name
		{
			get { return this.item.Name; }
		}
	}
}
