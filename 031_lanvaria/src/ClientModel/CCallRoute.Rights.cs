using System;

namespace lanvaria.Objects
{
	/// <summary>The server's own routes, which the rights screens list after the others; routes sort by name.</summary>
	public partial class CCallRoute : IComparable
	{
		/// <summary>The route of all lines.</summary>
		public static readonly Guid SvcAllLinesId = new Guid("11111111-1111-1111-1111-111111111111");
		/// <summary>The route of the exchange's lines.</summary>
		public static readonly Guid SvcXchLinesId = new Guid("22222222-2222-2222-2222-222222222222");

		public int CompareTo(object obj)
		{
			CCallRoute r = obj as CCallRoute;
			return String.Compare(Name, r == null ? null : r.Name, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
