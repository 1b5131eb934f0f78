using System;

namespace lanvaria.Objects
{
	public partial class GuidStringItemCollection
	{
		/// <summary>Removes the items with this id.</summary>
		public void RemoveById(Guid id)
		{
			RemoveAll(x => x.Id == id);
		}
	}
}
