namespace galriTra.Admin.ClientForms
{
	/// <summary>The buttons of the client form's common page (their tags).</summary>
	public enum EClientFormButtonBarButtons
	{
		Next,
		Cancel,
	}

	/// <summary>The buttons of the client form's rights page (their tags).</summary>
	public enum EMode
	{
		NEXT,
		CANCEL,
	}
}
