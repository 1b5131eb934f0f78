/*
 * Server-side record of one conference: its ID, the native HAL conference object and a member list
 * with room for 16. Members has no setter, so callers fill and empty that list in place.
 */
namespace lanvaria.VideoConf.Srv
{
	/// <summary>
	/// Conference description
	/// </summary>
	internal class Conference
	{
		#region Private fields

		private string m_conferenceId = "";
		private HALWrapper.HALConference m_halConference = null;
		private System.Collections.ArrayList m_members = new System.Collections.ArrayList(16);

		#endregion

		#region Public fields are

		public string ConferenceID
		{
			get
			{
				return m_conferenceId;
			}
			set
			{
				m_conferenceId = value;
			}
		}

		public HALWrapper.HALConference HALConference
		{
			get
			{
				return m_halConference;
			}
			set
			{
				m_halConference = value;
			}
		}

		public System.Collections.ArrayList Members
		{
			get
			{
				return m_members;
			}
		}

		#endregion
	}
}
