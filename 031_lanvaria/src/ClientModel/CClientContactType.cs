using System;

namespace lanvaria.Objects
{
	/// <summary>A kind of contact of clients (a phone kind, e-mail…).</summary>
	[Serializable]
	public class CClientContactType
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		public string Name { get; set; } = "";
		/// <summary>A phone number: the client can be called on it.</summary>
		public bool IsPhone { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
