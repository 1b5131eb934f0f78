using lanvaria.Service;

namespace galriTra
{
	/// <summary>What the phone layer (PhoneActionBase.StartPhone) takes from the login: the workplace's SIP account and the connection slot.</summary>
	public partial class LoginForm
	{
		internal static LoginData CurrentLoginData { get { return m_LoginData; } }
		internal static int CurrentConnectionIdx { get { return ConnectionIdx; } }
	}
}
