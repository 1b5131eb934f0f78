/*
 * Represents one search-result entry: a 4-byte uin, four MirabilisTlv strings, then authorization,
 * a 16-bit online status, gender and a 16-bit age. The multi-byte numbers go through
 * LEBitConverter. The parsing constructor, WriteBytes and GetByteLength share this order. The
 * constructor that takes values assigns all nine fields through the properties, so the four
 * strings must be non-null.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class IcqMetaInfoSearchResult : IByteConvertible
{
	private uint uin;
	private string nickname;
	private string firstName;
	private string lastName;
	private string eMail;
	private byte authorization;
	private ushort onlineStatus;
	private byte gender;
	private ushort age;
	
	//
	// Constructors
	//
	public IcqMetaInfoSearchResult(uint uin, string nickname, string firstName, string lastName, string eMail, byte authorization, ushort onlineStatus, byte gender, ushort age)
	{
		Uin = uin;
		Nickname = nickname;
		FirstName = firstName;
		LastName = lastName;
		EMail = eMail;
		Authorization = authorization;
		OnlineStatus = onlineStatus;
		Gender = gender;
		Age = age;
	}
	
	public IcqMetaInfoSearchResult(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	/// <summary>
	/// dataPtr is passed by ref into ReadString, so each string call moves it past what it read.
	/// The fixed fields that follow are read at whatever offset the strings end on. count is not
	/// checked against the buffer.
	/// </summary>
	public IcqMetaInfoSearchResult(byte[] data, int index, int count)
	{
		int dataPtr = index;
		
		uin = LEBitConverter.ToUInt32(data, dataPtr);
		dataPtr += 4;
		nickname = MirabilisTlv.ReadString(data, ref dataPtr);
		firstName = MirabilisTlv.ReadString(data, ref dataPtr);
		lastName = MirabilisTlv.ReadString(data, ref dataPtr);
		eMail = MirabilisTlv.ReadString(data, ref dataPtr);
		authorization = data[dataPtr++];
		onlineStatus = LEBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		gender = data[dataPtr++];
		age = LEBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
	}
	
	//
	// Methods
	//
	public int GetByteLength()
	{
		// The fixed parts add up to 4+1+2+1+2 = 10 bytes, and each string adds 3 plus its encoded
		// length. Four strings of 5 encoded bytes each give 10 + 4*8 = 42.
		return 4											// uin
			+ 2 + Tlv.Encoding.GetByteCount(nickname) + 1	// nickname
			+ 2 + Tlv.Encoding.GetByteCount(firstName) + 1	// first name
			+ 2 + Tlv.Encoding.GetByteCount(lastName) + 1	// last name
			+ 2 + Tlv.Encoding.GetByteCount(eMail) + 1		// e-mail
			+ 1													// authorization
			+ 2													// online status
			+ 1													// gender
			+ 2;												// age
	}
	
	/// <summary>
	/// Mirrors the parsing constructor field for field; reordering either side breaks
	/// round-tripping.
	/// </summary>
	public void WriteBytes(Stream stream)
	{
		stream.Write(LEBitConverter.GetBytes(uin), 0, 4);
		MirabilisTlv.EncodeString(stream, nickname);
		MirabilisTlv.EncodeString(stream, firstName);
		MirabilisTlv.EncodeString(stream, lastName);
		MirabilisTlv.EncodeString(stream, eMail);
		stream.WriteByte(authorization);
		stream.Write(LEBitConverter.GetBytes(onlineStatus), 0, 2);
		stream.WriteByte(gender);
		stream.Write(LEBitConverter.GetBytes(age), 0, 2);
	}
	
	//
	// Properties
	//
	public uint Uin
	{
		get { return uin; }
		set { uin = value; }
	}
	
	public string Nickname
	{
		get { return nickname; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("nickname");
			nickname = value;
		}
	}
	
	public string FirstName
	{
		get { return firstName; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("firstName");
			firstName = value;
		}
	}
	
	public string LastName
	{
		get { return lastName; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("lastName");
			lastName = value;
		}
	}
	
	public string EMail
	{
		get { return eMail; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("eMail");
			eMail = value;
		}
	}
	
	public byte Authorization
	{
		get { return authorization; }
		set { authorization = value; }
	}
	
	public ushort OnlineStatus
	{
		get { return onlineStatus; }
		set { onlineStatus = value; }
	}
	
	public byte Gender
	{
		get { return gender; }
		set { gender = value; }
	}
	
	/// <summary>
	/// Age is a plain 16-bit number with no range check.
	/// </summary>
	public ushort Age
	{
		get { return age; }
		set { age = value; }
	}
}
} // end namespace
