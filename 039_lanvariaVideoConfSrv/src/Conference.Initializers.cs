/*
 * Holds the state of one conference: a string ID, the linked HAL conference object and a list of
 * members. The ID starts empty and the HAL link starts null, so code that reads them must handle a
 * conference whose ID or HAL link has not been assigned yet.
 */
using HALWrapper = lanvaria.VideoConf.Srv.HALWrapper;

namespace lanvaria.VideoConf.Srv
{
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// Класс для кранения информации о конференции. 
	/// </summary>
	//-------------------------------------------------------------------------------------------
	class Conference
	{
		public string ConferenceID
		{
			get { return m_conferenceId; }
			set { m_conferenceId = value; }
		}


		public HALWrapper.HALConference HALConference { get { return m_halConference; } set { m_halConference = value; } }
		/// <summary>
		/// There is no setter, so callers add and remove entries on this one list instance. The
		/// list is untyped and holds whatever objects callers put in it.
		/// </summary>
		public System.Collections.ArrayList Members { get { return m_members; } }

		private string m_conferenceId = "";
		//---------------------------------------------------------------------------------------
		/// <summary>
		/// Конференция в HALe
		/// </summary>
		//---------------------------------------------------------------------------------------
		private HALWrapper.HALConference m_halConference = null;//параметры конференции в HAL
		//---------------------------------------------------------------------------------------
		/// <summary>
		/// Участники конференции
		/// </summary>
		//---------------------------------------------------------------------------------------
		private System.Collections.ArrayList m_members = new System.Collections.ArrayList(16);//список участников конференции
	}
}
