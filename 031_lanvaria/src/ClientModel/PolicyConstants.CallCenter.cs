using System;

namespace lanvaria.Objects
{
	public static partial class PolicyConstants
	{
		/// <summary>The privileges to edit a call-centre project, task and abonent list, an indicator and a statistics report (their UserPrivileges).</summary>
		public static readonly Guid PrivilegeId_ProjectEdit = new Guid("6a0f3a52-4c1e-4d57-9b0e-0c1a1f2e3d41");
		public static readonly Guid PrivilegeId_TaskEdit = new Guid("6a0f3a52-4c1e-4d57-9b0e-0c1a1f2e3d42");
		public static readonly Guid PrivilegeId_CalllistEdit = new Guid("6a0f3a52-4c1e-4d57-9b0e-0c1a1f2e3d43");
		public static readonly Guid PrivilegeId_IndicatorEdit = new Guid("6f1c2a52-0d4e-4b7a-9a57-3a3d0e1c2081");
		public static readonly Guid PrivilegeId_ReportEdit = new Guid("6f1c2a52-0d4e-4b7a-9a57-3a3d0e1c2082");
	}
}
