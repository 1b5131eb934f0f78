using System;

namespace lanvaria.Service.ControlEvents
{
	/// <summary>
	/// A control event whose condition is an SQL query: each row it gives fires the event, the
	/// columns at these indexes (-1 when none) giving the task, operator, value and description.
	/// </summary>
	[Serializable]
	public class CCESQL : CCEBase
	{
		public override EControlEventType SrcType { get { return EControlEventType.CCESQL; } }
		public string SQLText { get; set; } = "";
		public int TaskColumnIndex { get; set; } = -1;
		public int OperatorColumnIndex { get; set; } = -1;
		public int ValueColumnIndex { get; set; } = -1;
		public int DescriptionColumnIndex { get; set; } = -1;
	}
}
