namespace lanvaria.Objects
{
	public partial class CNotifyLogRecord
	{
		/// <summary>
		/// The name of a kind of notice the server logs (the notifications log lists and filters
		/// by these); empty for the client's own kinds and the modifiers, which the log does not hold.
		/// </summary>
		public static string GetTypeName(ENotifyLogType type)
		{
			switch (type)
			{
				case ENotifyLogType.nltIVR: return Lang.Get("cli.modules.office.cab.types.ivr", "IVR");
				case ENotifyLogType.nltControlEvent: return Lang.Get("cli.modules.office.cab.types.controlevent", "Контрольные события");
				case ENotifyLogType.nltUserSent: return Lang.Get("cli.modules.office.cab.types.usersent", "Сообщения пользователей");
				case ENotifyLogType.nltPBXinfo: return Lang.Get("cli.modules.office.cab.types.pbxinfo", "Сообщения АТС");
				case ENotifyLogType.nltInformation: return Lang.Get("cli.modules.office.cab.types.information", "Информация");
				case ENotifyLogType.nltIncomingCall: return Lang.Get("cli.modules.office.cab.types.incomingcall", "Входящие звонки");
				case ENotifyLogType.nltRingOff: return Lang.Get("cli.modules.office.cab.types.ringoff", "Завершенные звонки");
				case ENotifyLogType.nltTimer: return Lang.Get("cli.modules.office.cab.types.timer", "Напоминания");
				default: return "";
			}
		}
	}
}
