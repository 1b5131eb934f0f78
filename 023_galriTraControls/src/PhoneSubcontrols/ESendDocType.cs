namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>What SendMessageForm sends: an SMS to a number or an e-mail with attachments.</summary>
	public enum ESendDocType
	{
		Sms = 0,
		Email = 1,
	}
}
