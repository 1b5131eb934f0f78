using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A user's call forwarding rule: calls from its sources (none: every caller) go to the
	/// destination number, in the rule's times, while it is enabled; rules apply by priority.
	/// </summary>
	[Serializable]
	public class CRedirectRule
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		/// <summary>The user whose calls the rule forwards.</summary>
		public Guid UserId { get; set; }
		public int Priority { get; set; }
		public string Caption { get; set; } = "";
		public string NumberDestination { get; set; } = "";
		public string Description { get; set; } = "";
		public bool Enabled { get; set; }
		/// <summary>The user's forwarding state the rule is for.</summary>
		public ERedirectState CurrentState { get; set; }
		/// <summary>The rule works only while the user is in CurrentState.</summary>
		public bool OnlyForRedirectState { get; set; }
		public CTimePeriods TimePeriods { get; set; } = new CTimePeriods();
		/// <summary>Whose calls are forwarded; empty for every caller.</summary>
		public List<CRedirectAbonent> Sources { get; set; } = new List<CRedirectAbonent>();
	}
}
