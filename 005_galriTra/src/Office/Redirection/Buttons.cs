namespace galriTra.Office.Redirection
{
	/// <summary>The buttons of the forwarding rules list (UserRedirectionView).</summary>
	public enum Buttons
	{
		ID_CHANGE_STATE = 1,
		ID_ADD,
		ID_EDIT,
		ID_DELETE,
	}
}
