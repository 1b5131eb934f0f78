/*
 * Declares the delegate signatures for connection events: user, line and chain state, ringing,
 * messages, notifications, conferences, faxes, shutdown commands and card-interface prompts. It
 * also declares the EQueryResult status codes.
 */
namespace lanvaria.Plugins.Connection
{
	public delegate void UserStateChangedHandler(lanvaria.Objects.EUserState newstate, bool isredirect);

	public delegate void LineStateHandler(global::System.Guid idline, lanvaria.Objects.ELineState lstate);

	public delegate void RingStartedHandler(lanvaria.Objects.CRingCallerInfo info);

	public delegate void UserMessageHandler(lanvaria.Objects.CUserMessage message);

	public delegate void NotifyHandler(lanvaria.Objects.CNotifyLogRecord message);

	public delegate void ConferenceHandler(lanvaria.Objects.EConferenceClientEvent eventtype, lanvaria.Classes.CMapperXmlItemSet resultset);

	public delegate void PersonalStateChangedHandler(global::System.Guid idnumber, string prefix, lanvaria.Objects.EUserState newstate);

	public delegate void ShutdownSrvCommandHandler(bool restart);

	public delegate void CommStartedHandler(lanvaria.Objects.CAbonentInfo param);

	public delegate void ChainStateHandler(global::System.Guid idline, global::System.Guid idchain, bool isenter, bool stopfromhookup);

	public delegate void FlashHoldHandler(lanvaria.Objects.EFlashHoldType type);

	public delegate void FaxStartedHandler(string descr, bool issending);

	/// <summary>
	/// This is the only handler here that returns a value, an int the caller reads back. With
	/// several subscribers, a multicast call yields just the last one's result.
	/// </summary>
	public delegate int CardIfaceShowConfirmHandler(string text, object[] taskinfo, object[] pointinfo);

	public delegate void CardIfaceShowReserveHandler(string text, object[] taskinfo, object[] pointinfo);

	public delegate void FaxFilesReceivedHandler(string requestedpath, bool success, string errorstring, string[] filepaths);

	public enum EQueryResult
	{
		Success = 100,
		Exception,
		UnknownCommand,
		IncorrectParameter,
		Error,
		ErrorInputXml,
		NotFound,
		NotAllowed,
		RightNotSet
	}

	public delegate void ContentHandler(string content);
}
