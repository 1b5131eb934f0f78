/*
 * Models a stored message: the sender uin, a timestamp split into a 16-bit year and single bytes
 * for month, day, hour and minute, then a type byte, a flags byte and a MirabilisTlv string.
 * Unlike IcbmChannel4Data, type and flags are kept as raw bytes rather than enums. Reading,
 * writing and GetByteLength walk the fields in the same order. The timestamp parts are stored as
 * given, with no calendar check.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class IcqOfflineMessage : IByteConvertible
{
	private uint senderUin;
	private ushort year;
	private byte month;
	private byte day;
	private byte hour;
	private byte minute;
	private byte type;
	private byte flags;
	private string message;
	
	//
	// Constructors
	//
	public IcqOfflineMessage(uint senderUin, ushort year, byte month, byte day, byte hour, byte minute, byte type, byte flags, string message)
	{
		SenderUin = senderUin;
		Year = year;
		Month = month;
		Day = day;
		Hour = hour;
		Minute = minute;
		Type = type;
		Flags = flags;
		Message = message;
	}
	
	public IcqOfflineMessage(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	/// <summary>
	/// The string comes last, so everything before it sits at fixed offsets. The uin is at index,
	/// the year at index+4, the six single bytes at index+6 through index+11, and the message
	/// starts at index+12.
	/// </summary>
	public IcqOfflineMessage(byte[] data, int index, int count)
	{
		int dataPtr = index;
		
		senderUin = LEBitConverter.ToUInt32(data, dataPtr);
		dataPtr += 4;
		year = LEBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		month = data[dataPtr++];
		day = data[dataPtr++];
		hour = data[dataPtr++];
		minute = data[dataPtr++];
		type = data[dataPtr++];
		flags = data[dataPtr++];
		message = MirabilisTlv.ReadString(data, ref dataPtr);
	}
	
	//
	// Methods
	//
	public int GetByteLength()
	{
		// Twelve fixed bytes plus 3 bytes of string framing plus the message's encoded bytes; a
		// message encoding to 10 bytes makes 25.
		return 4													// sender UIN
			+ 2														// year
			+ 1														// month
			+ 1														// day
			+ 1														// hour
			+ 1														// minute
			+ 1														// type
			+ 1														// flags
			+ 2 + Tlv.Encoding.GetByteCount(message) + 1;			// message
	}
	
	public void WriteBytes(Stream stream)
	{
		stream.Write(LEBitConverter.GetBytes(senderUin), 0, 4);
		stream.Write(LEBitConverter.GetBytes(year), 0, 2);
		stream.WriteByte(month);
		stream.WriteByte(day);
		stream.WriteByte(hour);
		stream.WriteByte(minute);
		stream.WriteByte(type);
		stream.WriteByte(flags);
		MirabilisTlv.EncodeString(stream, message);
	}
	
	//
	// Properties
	//
	public uint SenderUin
	{
		get { return senderUin; }
		set { senderUin = value; }
	}
	
	/// <summary>
	/// Year accepts any 16-bit value and Month through Minute accept any byte; nothing checks that
	/// they form a real date or time.
	/// </summary>
	public ushort Year
	{
		get { return year; }
		set { year = value; }
	}
	
	public byte Month
	{
		get { return month; }
		set { month = value; }
	}
	
	public byte Day
	{
		get { return day; }
		set { day = value; }
	}
	
	public byte Hour
	{
		get { return hour; }
		set { hour = value; }
	}
	
	public byte Minute
	{
		get { return minute; }
		set { minute = value; }
	}
	
	public byte Type
	{
		get { return type; }
		set { type = value; }
	}
	
	public byte Flags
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
