/*
 * Server-side record of one conference participant, pairing a user ID with its native HAL member
 * and a mute flag that starts false.
 */
namespace lanvaria.VideoConf.Srv
{
	/// <summary>
	/// Description of conference member
	/// </summary>
	internal class Member
	{
		#region Private fields

		private string m_userId = "";
		private HALWrapper.HALMember m_halMember = null;
		private bool m_muted = false;

		#endregion

		#region Public fields are

		public string UserID
		{
			get
			{
				return m_userId;
			}
			set
			{
				m_userId = value;
			}
		}

		public HALWrapper.HALMember HALMember
		{
			get
			{
				return m_halMember;
			}
			set
			{
				m_halMember = value;
			}
		}

		public bool Muted
		{
			get
			{
				return m_muted;
			}
			set
			{
				m_muted = value;
			}
		}
		#endregion
	}
}
