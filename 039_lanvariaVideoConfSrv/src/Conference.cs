/*
 * Holds one conference: its string ID, its HAL wrapper conference and an untyped list of members.
 */
using System.Collections;

namespace lanvaria.VideoConf.Srv
{
	internal class Conference
	{
		private string m_conferenceId;
		public string ConferenceID
		{
			get { return m_conferenceId; }
			set { m_conferenceId = value; }
		}

        private lanvaria.VideoConf.Srv.HALWrapper.HALConference m_halConference;
        public lanvaria.VideoConf.Srv.HALWrapper.HALConference HALConference
        {
            get { return m_halConference; }
            set { m_halConference = value; }
        }

		private ArrayList m_members;
		public ArrayList Members
		{
			get { return m_members; }
		}

		public Conference() 
		{
			m_conferenceId = "";
			// The capacity of 16 is just a starting size, since the list grows past it, and
			// Members returns this same list so callers add and remove entries directly.
			m_members = new System.Collections.ArrayList(16);
		}
	}
}
