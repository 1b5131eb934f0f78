/*
 * Holds the state of one conference participant: a user ID string, the linked HAL member object
 * and a mute flag, all of which can be read and set freely.
 */
using HALWrapper = lanvaria.VideoConf.Srv.HALWrapper;

namespace lanvaria.VideoConf.Srv
{
	class Member
	{
		public string UserID
		{
			get { return m_userId; }
			set { m_userId = value; }
		}

		public HALWrapper.HALMember HALMember { get { return m_halMember; } set { m_halMember = value; } }
		/// <summary>
		/// Setting this only stores the flag; the setter itself does not change the HAL member.
		/// </summary>
		public bool Muted { get { return m_muted; } set { m_muted = value; } }

		/// <summary>
		/// Empty until assigned, just as the HAL link starts null.
		/// </summary>
		private string m_userId = "";
		//---------------------------------------------------------------------------------------
		/// <summary>
		/// Участник в HALe
		/// </summary>
		//---------------------------------------------------------------------------------------
		private HALWrapper.HALMember m_halMember = null;
		//---------------------------------------------------------------------------------------
		/// <summary>
		/// Заглушен ли данный участник
		/// </summary>
		//---------------------------------------------------------------------------------------
		private bool m_muted = false;
	}
}
