/*
 * Parses and writes a message body: a 4-byte uin through LEBitConverter, a type byte, a flags
 * byte, then a string handled by MirabilisTlv. Reading, writing and GetByteLength follow that same
 * order. The Message setter rejects null, so the length count and the encoder always get a string
 * when the object is built from values.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class IcbmChannel4Data : IByteConvertible
{
	private uint uin;
	private MessageType type;
	private MessageFlags flags;
	private string message;
	
	//
	// Constructors
	//
	public IcbmChannel4Data(uint uin, MessageType type, MessageFlags flags, string message)
	{
		Uin = uin;
		Type = type;
		Flags = flags;
		Message = message;
	}
	
	public IcbmChannel4Data(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public IcbmChannel4Data(byte[] data, int index, int count)
	{
		int dataPtr = index;
		uin = LEBitConverter.ToUInt32(data, dataPtr);
		dataPtr += 4;
		type = (MessageType) data[dataPtr++];
		flags = (MessageFlags) data[dataPtr++];
		message = MirabilisTlv.ReadString(data, ref dataPtr);
	}
	
	//
	// Methods
	//
	public int GetByteLength()
	{
		// Each string counts as a 2-byte prefix, its bytes in Tlv.Encoding and one trailing byte.
		// If "hi" encodes to 2 bytes, the total is 4+1+1+2+2+1 = 11. This count must agree with
		// what EncodeString writes.
		return 4														// uin
			+ 1															// type
			+ 1															// flags
			+ 2 + Tlv.Encoding.GetByteCount(message) + 1;				// message
	}
	
	public void WriteBytes(Stream stream)
	{
		stream.Write(LEBitConverter.GetBytes(uin), 0, 4);
		stream.WriteByte((byte) type);
		stream.WriteByte((byte) flags);
		MirabilisTlv.EncodeString(stream, message);
	}
	
	//
	// Properties
	//
	public uint Uin
	{
		get { return uin; }
		set { uin = value; }
	}
	
	public MessageType Type
	{
		get { return type; }
		set { type = value; }
	}
	
	public MessageFlags Flags
	{
		get { return flags; }
		set { flags = value; }
	}
	
	public string Message
	{
		get { return message; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("message");
			message = value;
		}
	}
}
} // end namespace
