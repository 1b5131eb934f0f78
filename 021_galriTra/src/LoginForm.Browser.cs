namespace galriTra
{
	public partial class LoginForm
	{
		/// <summary>The password the user logged in with (the web pages of the menu may carry it).</summary>
		internal static string LoggedPassword { get { return m_LoggedPassword; } }
	}
}
