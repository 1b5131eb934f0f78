using System;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Implementation of HALConference
	/// </summary>
	internal class ConferenceImpl : HALConference
	{
		public void SetHandle(IntPtr handle)
		{
			m_handle = handle;
		}
	}
}
