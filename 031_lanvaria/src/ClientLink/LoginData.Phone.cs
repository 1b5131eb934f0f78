namespace lanvaria.Service
{
	/// <summary>The rest of the workplace's SIP account the softphone registers with (025 PhoneSIP).</summary>
	public partial class LoginData
	{
		/// <summary>The SIP server's domain; empty for the server's address.</summary>
		public string SipDomain = "";
		public int SipPort = 5060;
		/// <summary>The authentication name and password of the account.</summary>
		public string SipLogin = "";
		public string SipPass = "";
	}
}
