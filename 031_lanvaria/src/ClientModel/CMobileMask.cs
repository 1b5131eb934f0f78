using System;

namespace lanvaria.Objects
{
	/// <summary>A mask of mobile numbers (denied or allowed), with its description.</summary>
	[Serializable]
	public class CMobileMask
	{
		public CMobileMask()
		{
		}

		public CMobileMask(Guid id, string mask, string description)
		{
			Id = id;
			Mask = mask;
			Description = description;
		}

		public Guid Id { get; set; }
		public string Mask { get; set; } = "";
		public string Description { get; set; } = "";
	}
}
