/*
 * Encodes a SNAC payload of eight bytes held in Nulls, a 16-bit code, a screen name with a
 * one-byte length prefix, and a 16-bit state. The constructor that takes values sets Nulls to a
 * new eight-byte array and Code to 1; parsing keeps whatever arrives for both. WriteBytes,
 * GetByteLength and the parsing constructor follow the same field order.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class SendTypingStateSnac : Snac
{
	private byte[] nulls;
	private ushort code;
	private string screenname;
	private ushort state;
	
	//
	// Constructors
	//
	public SendTypingStateSnac(string screenname, ushort state) : base(SnacFamily, SnacType)
	{
		Nulls = new byte[8];
		Code = 1;
		Screenname = screenname;
		State = state;
	}
	
	public SendTypingStateSnac(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public SendTypingStateSnac(byte[] data, int index, int count) : base(data, index, count)
	{
		int dataPtr = index + base.GetByteLength();
		
		nulls = new byte[8];
		for (int i = 0; i < nulls.Length; i++)
		{
			nulls[i] = data[dataPtr++];
		}
		code = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		// Same single-length-byte layout as OutgoingIcbmSnac: a prefix of 4 means four name bytes
		// follow, and the state starts at dataPtr+5.
		screenname = Tlv.Encoding.GetString(data, dataPtr + 1, data[dataPtr]);
		dataPtr += 1 + data[dataPtr];
		state = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
	}
	
	//
	// Methods
	//
	public override int GetByteLength()
	{
		// With a screen name encoding to 6 bytes, the payload is 8+2+1+6+2 = 19 bytes on top of
		// the base length.
		return base.GetByteLength()
			+ 8										// nulls
			+ 2										// code
			+ 1 + Tlv.Encoding.GetByteCount(screenname)	// screenname
			+ 2;										// state
	}
	
	public override void WriteBytes(Stream stream)
	{
		base.WriteBytes(stream);
		foreach (byte b in nulls)
		{
			stream.WriteByte(b);
		}
		stream.Write(NetworkBitConverter.GetBytes(code), 0, 2);
		{
			// Encoding the name once keeps the length byte and the bytes written in agreement.
			byte[] buf = Tlv.Encoding.GetBytes(screenname);
			stream.WriteByte((byte) buf.Length);
			stream.Write(buf, 0, buf.Length);
			stream.Write(NetworkBitConverter.GetBytes(state), 0, 2);
		}
	}
	
	//
	// Properties
	//
	public byte[] Nulls
	{
		get { return nulls; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("nulls");
			// Exactly eight elements are required because GetByteLength counts 8 while WriteBytes
			// writes the whole array.
			if (value.Length != 8)
				throw new ArgumentException("The array Nulls must have exactly 8 elements.", "nulls");
			nulls = value;
		}
	}
	
	public ushort Code
	{
		get { return code; }
		set { code = value; }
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
	
	public ushort State
	{
		get { return state; }
		set { state = value; }
	}
	
	//
	// Constants
	//
	public static ushort SnacFamily = 0x0004;
	public static ushort SnacType = 0x0014;
}
} // end namespace
