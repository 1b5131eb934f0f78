using System;

namespace lanvaria.Objects
{
	public partial class CIntLine
	{
		/// <summary>The department the line belongs to, or null.</summary>
		public CUserGroup Department;
	}
}
