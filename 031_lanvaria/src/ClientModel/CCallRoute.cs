using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A call route ("направление"): a named set of external lines an outgoing call may take, in
	/// the order of its rule, with the code that dials it.
	/// </summary>
	[Serializable]
	public partial class CCallRoute
	{
		public Guid Id;
		public string Name = "";
		public bool Enabled = true;
		public string RouteCode = "";
		public string CallCommand = "";
		/// <summary>The rule by which the route's lines are taken (its caption).</summary>
		public string Direction = "";
		/// <summary>The ids of the route's external lines, in their order.</summary>
		public List<Guid> Lines = new List<Guid>();

		public int LineCount
		{
			get { return Lines.Count; }
		}

		public override string ToString()
		{
			return Name;
		}
	}

	[Serializable]
	public class CCallRouteCollection : List<CCallRoute>
	{
	}
}
