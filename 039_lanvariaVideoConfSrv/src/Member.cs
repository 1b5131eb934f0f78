/*
 * Holds one conference participant: a user ID, its HAL wrapper member and a mute flag that starts
 * false.
 */
namespace lanvaria.VideoConf.Srv
{
	internal class Member
	{
		private string m_userId;
		public string UserID
		{
			get { return m_userId; }
			set { m_userId = value; }
		}

        private lanvaria.VideoConf.Srv.HALWrapper.HALMember m_halMember;
        public lanvaria.VideoConf.Srv.HALWrapper.HALMember HALMember
        {
            get { return m_halMember; }
            set { m_halMember = value; }
        }

        private bool m_muted;
        public bool Muted
        {
            get { return m_muted; }
            set { m_muted = value; }
        }

		public Member()
		{
			// UserID starts as an empty string rather than null, while HALMember stays null until
			// it is set.
			m_userId = "";
		}
	}
}
