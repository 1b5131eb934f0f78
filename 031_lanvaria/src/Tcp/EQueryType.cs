namespace lanvaria.Tcp
{
	/// <summary>
	/// The kind of an OKTCP packet, carried in header byte 26 (EBytePacketInfo.QueryType) and as
	/// the first item of a query's payload.
	/// </summary>
	public enum EQueryType : byte
	{
		Method = 1,
		MethodOneWay = 2,
		Get = 3,
		Set = 4,
		Answer = 5,
		AnswerFinal = 6,
		QueryFinal = 7,
		SyncQueryNormal = 8,
		SyncQueryMissed = 9,
		SyncAnswerNormal = 10,
		SyncAnswerMissed = 11,
		SyncCheckQuery = 12,
		SyncCheckAnswerOk = 13,
		SyncCheckAnswerErr = 14,
		QueryAbort = 15,
		Abort = 16,
		PropertyQueryGet = 17,
		PropertyQuerySet = 18,
		WaitResponse = 19,
		// Names other parts give their calls: the peer runs them as a method call (ExecFor*) or a
		// one-way call (TOW).
		ExecForSingleConnection = Method,
		ExecForAllConnections = Method,
		TOW = MethodOneWay,
	}

	/// <summary>
	/// The kind of work an OKTCP message carries, in header byte 30 (EBytePacketInfo.MsgType); it
	/// picks the worker queue and priority on the receiving side.
	/// </summary>
	public enum ETcpMsgType : byte
	{
		None = 0,
		Ping = 1,
		GetData = 2,
		GetDataLarge = 3,
		Download = 4,
		Upload = 5,
		Setup = 6,
		LiveUpdate = 7,
		X1 = 8,
		X2 = 9,
		X3 = 10,
		X4 = 11,
		X5 = 12,
		// Names other parts give a plain query (the default of CRemoteExecParam, Yealink's and the
		// HAL's calls): the receiver queues them as None.
		MSG_QUERY = None,
		RemoteMethodExec = None,
		Binary = None,
	}

	/// <summary>
	/// Byte offsets of the fields in the 40-byte OKTCP packet header (little-endian).
	/// </summary>
	public enum EBytePacketInfo
	{
		Proto = 0,
		TotalPacketSize = 2,
		PacketNum = 6,
		PacketCount = 10,
		QuerySize = 14,
		QueryNum = 18,
		QueryType = 26,
		Priority = 27,
		Iteration = 28,
		Archivator = 29,
		MsgType = 30,
		Undefined1 = 31,
		CheckSum = 36,
	}
}
