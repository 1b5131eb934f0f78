using System;

namespace lanvaria.Objects
{
	public static partial class PolicyConstants
	{
		/// <summary>The privilege to edit an indicator (in CCubeIndicator.UserPrivileges).</summary>
		public static readonly Guid PrivilegeId_IndicatorEdit = new Guid("6f1c2a52-0d4e-4b7a-9a57-3a3d0e1c2081");
	}
}
