/*
 * Parses and builds a SNAC payload of an 8-byte identifier, a 16-bit channel, a UserInfo block and
 * a TlvChain, in that order. Parsing hands each nested reader the bytes still left, then advances
 * by the length that object reports. So UserInfo.GetByteLength must equal what its constructor
 * consumed, or the TlvChain starts at the wrong offset. The constructor that takes values starts
 * with a newly allocated eight-byte identifier.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class IncomingIcbmSnac : Snac
{
	private byte[] icbmID;
	private ushort channel;
	private UserInfo userInfo;
	private TlvChain dataChain;
	
	//
	// Constructors
	//
	public IncomingIcbmSnac(ushort channel, UserInfo userInfo, TlvChain dataChain)
		: base(SnacFamily, SnacType)
	{
		IcbmID = new byte[8];
		Channel = channel;
		this.UserInfo = userInfo;
		DataChain = dataChain;
	}
	
	public IncomingIcbmSnac(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public IncomingIcbmSnac(byte[] data, int index, int count) : base(data, index, count)
	{
		// The payload starts right after the header the base constructor parsed.
		int dataPtr = index + base.GetByteLength();
		
		icbmID = new byte[8];
		for (int i = 0; i < icbmID.Length; i++)
		{
			icbmID[i] = data[dataPtr++];
		}
		channel = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		// count + index - dataPtr is the number of bytes from the current position to the end of
		// this SNAC's slice.
		userInfo = new UserInfo(data, dataPtr, count + index - dataPtr);
		dataPtr += userInfo.GetByteLength();
		dataChain = new TlvChain(data, dataPtr, count + index - dataPtr);
		dataPtr += dataChain.GetByteLength();
	}
	
	//
	// Methods
	//
	public override int GetByteLength()
	{
		// The length is recomputed from the parts on every call, so it stays correct after
		// UserInfo or DataChain are replaced.
		return base.GetByteLength()
			+ 8									// IcbmID
			+ 2									// channel
			+ userInfo.GetByteLength()			// userInfo
			+ dataChain.GetByteLength();		// dataChain
	}
	
	public override void WriteBytes(Stream stream)
	{
		base.WriteBytes(stream);
		foreach (byte b in icbmID)
		{
			stream.WriteByte(b);
		}
		stream.Write(NetworkBitConverter.GetBytes(channel), 0, 2);
		userInfo.WriteBytes(stream);
		dataChain.WriteBytes(stream);
	}
	
	//
	// Properties
	//
	public byte[] IcbmID
	{
		get { return icbmID; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("icbmID");
			// The length is fixed at eight because WriteBytes copies every byte of the array while
			// GetByteLength always counts 8.
			if (value.Length != 8)
				throw new ArgumentException("The array IcbmID must have exactly 8 elements.", "icbmID");
			icbmID = value;
		}
	}
	
	public ushort Channel
	{
		get { return channel; }
		set { channel = value; }
	}
	
	public UserInfo UserInfo
	{
		get { return userInfo; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("userInfo");
			userInfo = value;
		}
	}

	public TlvChain DataChain
	{
		get { return dataChain; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("dataChain");
			dataChain = value;
		}
	}
	
	//
	// Constants
	//
	public static ushort SnacFamily = 0x0004;
	public static ushort SnacType = 0x0007;
}
} // end namespace
