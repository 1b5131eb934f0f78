namespace lanvaria.Objects
{
	/// <summary>
	/// State of a user as the server reports it: connection, presence, chat, call and call-centre
	/// operator states.
	/// </summary>
	public enum EUserState
	{
		Offline = 0,
		Online,
		Off,
		Off2,
		Disabled,
		Locked,
		Connecting,
		Connected,
		Disconnecting,
		Disconnected,
		Away,
		DND,
		Invisible,
		Lunch,
		InLunch,
		NoPhone,
		WoPhone,
		ChatFree,
		ChatBusy,
		Busy,
		FullBusy,
		Dialing,
		Accept,
		OnHold,
		InConference,
		Working,
		Ready,
		Ready2,
		ReadyPostCall,
		Reserved,
	}
}
