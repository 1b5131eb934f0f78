namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// The type field of an ICQ meta-information block (SNAC family 0x15, TLV 1).
	/// </summary>
	public enum IcqMetaInfoType : ushort
	{
		OfflineMessageRequest = 0x003C,
		DeleteOfflineMessageRequest = 0x003E,
		OfflineMessageResponse = 0x0041,
		MetaInformationRequest = 0x07D0,
		MetaInformationResponse = 0x07DA
	}

	/// <summary>
	/// The subtype of a meta-information request (<see cref="IcqMetaInfoType.MetaInformationRequest"/>).
	/// </summary>
	public enum IcqMetaRequestSubType : ushort
	{
		SaveSelfBasicInfo = 0x03EA,
		SaveSelfMoreInfo = 0x03FD,
		SaveSelfNotesInfo = 0x0406,
		GetDetailsByUin = 0x04B2
	}

	/// <summary>
	/// The subtype of a meta-information response (<see cref="IcqMetaInfoType.MetaInformationResponse"/>).
	/// </summary>
	public enum IcqMetaResponseSubType : ushort
	{
		SelfBasicInfoReply = 0x0064,
		SelfMoreInfoReply = 0x0078,
		SelfNotesInfoReply = 0x0082,
		UserBasicInfoReply = 0x00C8,
		UserMoreInfoReply = 0x00DC,
		UserNotesInfoReply = 0x00E6
	}
}
