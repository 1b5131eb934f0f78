using System;

namespace lanvaria.Objects
{
	/// <summary>A note in a client's history: its text, when and by whom it was written.</summary>
	[Serializable]
	public class CClientHistoryString
	{
		public CClientHistoryString()
		{
		}

		public CClientHistoryString(Guid clientid)
		{
			ClientId = clientid;
		}

		public Guid Id { get; set; } = Guid.NewGuid();
		public Guid ClientId { get; set; }
		public DateTime CreationDateTime { get; set; }
		public Guid UserId { get; set; }
		public string Content { get; set; } = "";
	}
}
