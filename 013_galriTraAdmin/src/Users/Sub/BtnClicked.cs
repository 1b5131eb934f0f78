namespace galriTra.Admin.Users.Sub
{
	/// <summary>The tags of the roles list's buttons.</summary>
	public enum BtnClicked
	{
		Add = 1,
		Edit = 2,
		Delete = 3,
	}
}
