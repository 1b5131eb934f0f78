using System;

namespace lanvaria.Objects
{
	public partial class GuidStringItemCollection
	{
		/// <summary>The item of this id, or null.</summary>
		public CGuidString GetById(Guid id)
		{
			return Find(delegate(CGuidString gs) { return gs.Id == id; });
		}
	}
}
