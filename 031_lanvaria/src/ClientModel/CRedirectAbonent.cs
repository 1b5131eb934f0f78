using System;

namespace lanvaria.Objects
{
	/// <summary>A caller a forwarding rule applies to: a user, department, client, client group (by id) or a number.</summary>
	[Serializable]
	public class CRedirectAbonent
	{
		public Guid Id { get; set; }
		public ERedirectAbonentType Type { get; set; }
		public string Number { get; set; } = "";
		public string Description { get; set; } = "";
	}
}
