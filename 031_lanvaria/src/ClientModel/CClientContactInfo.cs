using System;

namespace lanvaria.Objects
{
	/// <summary>A contact of a client: its text (a number, an address) and its type.</summary>
	[Serializable]
	public class CClientContactInfo
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		public string Content { get; set; } = "";
		public CClientContactType Type { get; set; }
		/// <summary>The contact the client is called on first.</summary>
		public bool IsDefault { get; set; }
	}
}
