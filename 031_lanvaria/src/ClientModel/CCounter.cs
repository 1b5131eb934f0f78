using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A counter of the server, which scripts count with: its name and description, its value, the
	/// value a reset puts it back to, and when it was made.
	/// </summary>
	[Serializable]
	public class CCounter
	{
		public CCounter()
		{
		}

		public CCounter(Guid id)
		{
			Id = id;
		}

		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public int Value { get; set; }
		public int ResetValue { get; set; }
		public DateTime DateCreation { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The counters of the server.</summary>
	[Serializable]
	public class CounterCollection : List<CCounter>
	{
		public CCounter GetById(Guid id)
		{
			return Find(x => x.Id == id);
		}
	}
}
