using System;

namespace lanvaria.Objects
{
	/// <summary>A user as the rights screens list them: id, name and department.</summary>
	[Serializable]
	public class CUserSimple
	{
		public Guid Id;
		public string Name = "";
		public string DepartmentName = "";

		public override string ToString()
		{
			return Name;
		}
	}
}
