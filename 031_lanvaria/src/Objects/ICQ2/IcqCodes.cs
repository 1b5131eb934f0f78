namespace lanvaria.Objects.ICQ2
{
	// Numeric protocol fields that the SNAC classes carry as typed values; the code names none of
	// their values, so these enums give them their wire width only.

	/// <summary>The error code of an authentication response (TLV 8).</summary>
	public enum AuthenticationResponseErrorCode : ushort { }

	/// <summary>The error code of an ICBM error SNAC.</summary>
	public enum IcbmErrorCode : ushort { }

	/// <summary>The result of one item in an SSI acknowledgement.</summary>
	public enum SsiAckSnacResult : ushort { }

	/// <summary>The user class flags of a user info block (TLV 1).</summary>
	public enum UserClass : uint { }

	/// <summary>The ICQ status of a user info block (TLV 6).</summary>
	public enum IcqStatus : uint { }

	/// <summary>The message type byte of an ICBM channel 4 message.</summary>
	public enum MessageType : byte { }

	/// <summary>The message flags byte of an ICBM channel 4 message.</summary>
	public enum MessageFlags : byte { }
}
