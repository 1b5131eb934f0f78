using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// An operator of the call centre, as the server lists them: a user with the work and lunch
	/// timetables and skill tags.
	/// </summary>
	[Serializable]
	public class CCallCenterOperator
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public CTimePeriods TimeTablePeriods { get; set; } = new CTimePeriods();
		public CTimePeriods TimeTablePeriodsLunch { get; set; } = new CTimePeriods();
		/// <summary>The operator's skill tags, comma-separated (SkillGroup's canonical form).</summary>
		public string SkillTags { get; set; } = "";

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The operators of the call centre.</summary>
	[Serializable]
	public class CallCenterOperatorItemCollection : List<CCallCenterOperator>
	{
		public CCallCenterOperator GetById(Guid id)
		{
			return Find(x => x.Id == id);
		}
	}
}
