/*
 * Mirrors IncomingIcbmSnac for the sending direction. The payload is an 8-byte identifier, a
 * 16-bit channel, a screen name prefixed by a single length byte, and a TlvChain. The screen name
 * is decoded and encoded with Tlv.Encoding, and its prefix counts encoded bytes, not characters.
 * GetByteLength adds up the same parts WriteBytes emits.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class OutgoingIcbmSnac : Snac
{
	private byte[] icbmID;
	private ushort channel;
	private string screenname;
	private TlvChain dataChain;
	
	//
	// Constructors
	//
	public OutgoingIcbmSnac(ushort channel, string screenname, TlvChain dataChain) : base(SnacFamily, SnacType)
	{
		// A new SNAC gets a newly allocated eight-byte identifier, which callers can replace
		// through IcbmID.
		IcbmID = new byte[8];
		Channel = channel;
		Screenname = screenname;
		DataChain = dataChain;
	}
	
	public OutgoingIcbmSnac(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public OutgoingIcbmSnac(byte[] data, int index, int count) : base(data, index, count)
	{
		int dataPtr = index + base.GetByteLength();
		
		icbmID = new byte[8];
		for (int i = 0; i < icbmID.Length; i++)
		{
			icbmID[i] = data[dataPtr++];
		}
		channel = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		// The byte at dataPtr is the name's byte count, and the text follows it. For a prefix of
		// 5, the name is decoded from dataPtr+1 to dataPtr+5, and the next field starts 6 bytes
		// later.
		screenname = Tlv.Encoding.GetString(data, dataPtr + 1, data[dataPtr]);
		dataPtr += 1 + data[dataPtr];
		// The TlvChain receives every byte remaining in this SNAC's slice.
		dataChain = new TlvChain(data, dataPtr, count + index - dataPtr);
		dataPtr += dataChain.GetByteLength();
	}
	
	//
	// Methods
	//
	public override int GetByteLength()
	{
		return base.GetByteLength()
			+ 8									// IcbmID
			+ 2									// channel
			+ 1 + Tlv.Encoding.GetByteCount(screenname)	// screenname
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
		{
			// The name is encoded once, so the length byte written matches the number of bytes
			// that follow it.
			byte[] buf = Tlv.Encoding.GetBytes(screenname);
			stream.WriteByte((byte) buf.Length);
			stream.Write(buf, 0, buf.Length);
			dataChain.WriteBytes(stream);
		}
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
	
	public string Screenname
	{
		get { return screenname; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("screenname");
			screenname = value;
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
	public static ushort SnacType = 0x0006;
}
} // end namespace
