using System;

namespace lanvaria.Service
{
	/// <summary>
	/// How the user signs in: with the product's own account or with the Windows account (its
	/// SID). The other names are the ones some callers use for the same two modes.
	/// </summary>
	public enum ELoginMode
	{
		Lanvaria = 0,
		Windows = 1,
		Local = Lanvaria,
		CurrentSid = Windows,
		Current = Windows,
	}

	/// <summary>
	/// What the server tells the client at login beside the user and workplace: the SIP account
	/// of the workplace, if it has one.
	/// </summary>
	[Serializable]
	public partial class LoginData
	{
		private bool m_HasSipServer;
		private string m_SipUser = "";

		public bool HasSipServer
		{
			get { return m_HasSipServer; }
			set { m_HasSipServer = value; }
		}

		public string SipUser
		{
			get { return m_SipUser; }
			set { m_SipUser = value; }
		}
	}
}
