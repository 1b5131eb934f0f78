using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// Kind of a user account: administrators get the full main window.
	/// </summary>
	public enum EUserType
	{
		User = 0,
		Administrator = 1,
		SuperAdmin = 2,
	}

	/// <summary>
	/// The logged-in user as the server describes it: login, type, group, the named rights of its
	/// role and the users it controls.
	/// </summary>
	[Serializable]
	public partial class CUser : CUserGroup
	{
		private string m_Login = "";
		private EUserType m_UserType;
		private CUserGroup m_ParentGroup;
		private Guid m_ParentGroupID;
		private ArrayList m_Rights = new ArrayList();
		private ArrayList m_ControlledByMeGuids = new ArrayList();

		public string Login
		{
			get { return m_Login; }
			set { m_Login = value; }
		}

		/// <summary>
		/// The name, or the login when the name is empty.
		/// </summary>
		public string NonEmptyName
		{
			get { return String.IsNullOrEmpty(Name) ? m_Login : Name; }
		}

		public EUserType UserType
		{
			get { return m_UserType; }
			set { m_UserType = value; }
		}

		public CUserGroup ParentGroup
		{
			get { return m_ParentGroup; }
			set { m_ParentGroup = value; }
		}

		public Guid ParentGroupID
		{
			get { return m_ParentGroupID; }
			set { m_ParentGroupID = value; }
		}

		/// <summary>
		/// Names of the rights the user's role grants (for example "ExtWP").
		/// </summary>
		public ArrayList Rights
		{
			get { return m_Rights; }
			set { m_Rights = value; }
		}

		/// <summary>
		/// Ids of the users this user supervises.
		/// </summary>
		public ArrayList ControlledByMeGuids
		{
			get { return m_ControlledByMeGuids; }
			set { m_ControlledByMeGuids = value; }
		}

		public bool RightIsSet(string right)
		{
			return m_Rights != null && m_Rights.Contains(right);
		}
	}
}
