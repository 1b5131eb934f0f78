/*
 * Carries a user profile record: eleven strings, each read and written by MirabilisTlv in a fixed
 * order, then a 16-bit country code through LEBitConverter and five single bytes. The record has
 * no field tags, so the parsing constructor, WriteBytes and GetByteLength must list the fields in
 * the same sequence; swapping two fields would shift every later one. The string setters reject
 * null, which keeps null from reaching GetByteCount and EncodeString when the record is built in
 * code.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class IcqBasicUserInformation : IByteConvertible
{
	private string nickname;
	private string firstName;
	private string lastName;
	private string eMail;
	private string homeCity;
	private string homeState;
	private string homePhone;
	private string homeFax;
	private string homeAddress;
	private string cellPhone;
	private string homeZipCode;
	private ushort homeCountryCode;
	private byte gmtOffset;
	private byte authorization;
	private byte webAware;
	private byte directConnectionPermissions;
	private byte publishPrimaryEMail;
	
	//
	// Constructors
	//
	public IcqBasicUserInformation(string nickname, string firstName, string lastName)
	{
		Nickname = nickname;
		FirstName = firstName;
		LastName = lastName;
		EMail = "";
		HomeCity = "";
		HomeState = "";
		HomePhone = "";
		HomeFax = "";
		HomeAddress = "";
		CellPhone = "";
		HomeZipCode = "";
		HomeCountryCode = 0x0000;
		GmtOffset = 0;
		Authorization = 0;
		WebAware = 1;
		DirectConnectionPermissions = 1;
		PublishPrimaryEMail = 0;
	}
	
	public IcqBasicUserInformation(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	/// <summary>
	/// The strings have no fixed width, so dataPtr is passed by ref and each ReadString call leaves
	/// it at the start of the next field. count is not consulted, so the buffer must really hold
	/// the whole record from index.
	/// </summary>
	public IcqBasicUserInformation(byte[] data, int index, int count)
	{
		int dataPtr = index;
		
		nickname = MirabilisTlv.ReadString(data, ref dataPtr);
		firstName = MirabilisTlv.ReadString(data, ref dataPtr);
		lastName = MirabilisTlv.ReadString(data, ref dataPtr);
		eMail = MirabilisTlv.ReadString(data, ref dataPtr);
		homeCity = MirabilisTlv.ReadString(data, ref dataPtr);
		homeState = MirabilisTlv.ReadString(data, ref dataPtr);
		homePhone = MirabilisTlv.ReadString(data, ref dataPtr);
		homeFax = MirabilisTlv.ReadString(data, ref dataPtr);
		homeAddress = MirabilisTlv.ReadString(data, ref dataPtr);
		cellPhone = MirabilisTlv.ReadString(data, ref dataPtr);
		homeZipCode = MirabilisTlv.ReadString(data, ref dataPtr);
		// After the strings come seven fixed bytes: two for the country code read with
		// LEBitConverter, then the five flag bytes in order.
		homeCountryCode = LEBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		gmtOffset = data[dataPtr++];
		authorization = data[dataPtr++];
		webAware = data[dataPtr++];
		directConnectionPermissions = data[dataPtr++];
		publishPrimaryEMail = data[dataPtr++];
	}
	
	//
	// Methods
	//
	public int GetByteLength()
	{
		// Adds 3 bytes of framing per string plus its encoded bytes, then 7 fixed bytes. With each
		// of the eleven strings encoding to 2 bytes, the record is 11*(2+2+1) + 7 = 62 bytes. Keep
		// this in step with EncodeString and with the field order in WriteBytes.
		return 2 + Tlv.Encoding.GetByteCount(nickname) + 1	// nickname
			+ 2 + Tlv.Encoding.GetByteCount(firstName) + 1	// first name
			+ 2 + Tlv.Encoding.GetByteCount(lastName) + 1	// last name
			+ 2 + Tlv.Encoding.GetByteCount(eMail) + 1		// e-mail
			+ 2 + Tlv.Encoding.GetByteCount(homeCity) + 1	// home city
			+ 2 + Tlv.Encoding.GetByteCount(homeState) + 1	// home state
			+ 2 + Tlv.Encoding.GetByteCount(homePhone) + 1	// home phone
			+ 2 + Tlv.Encoding.GetByteCount(homeFax) + 1		// home fax
			+ 2 + Tlv.Encoding.GetByteCount(homeAddress) + 1	// home address
			+ 2 + Tlv.Encoding.GetByteCount(cellPhone) + 1	// cell phone
			+ 2 + Tlv.Encoding.GetByteCount(homeZipCode) + 1	// home zip code
			+ 2						// home country code
			+ 1						// GMT offset
			+ 1						// authorization
			+ 1						// webaware
			+ 1						// direct connection permissions
			+ 1;					// publish primary e-mail
	}
	
	/// <summary>
	/// Writes in the same order the parsing constructor reads, so what is written here parses back
	/// field for field.
	/// </summary>
	public void WriteBytes(Stream stream)
	{
		MirabilisTlv.EncodeString(stream, nickname);
		MirabilisTlv.EncodeString(stream, firstName);
		MirabilisTlv.EncodeString(stream, lastName);
		MirabilisTlv.EncodeString(stream, eMail);
		MirabilisTlv.EncodeString(stream, homeCity);
		MirabilisTlv.EncodeString(stream, homeState);
		MirabilisTlv.EncodeString(stream, homePhone);
		MirabilisTlv.EncodeString(stream, homeFax);
		MirabilisTlv.EncodeString(stream, homeAddress);
		MirabilisTlv.EncodeString(stream, cellPhone);
		MirabilisTlv.EncodeString(stream, homeZipCode);
		stream.Write(LEBitConverter.GetBytes(homeCountryCode), 0, 2);
		stream.WriteByte(gmtOffset);
		stream.WriteByte(authorization);
		stream.WriteByte(webAware);
		stream.WriteByte(directConnectionPermissions);
		stream.WriteByte(publishPrimaryEMail);
	}
	
	//
	// Properties
	//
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
	
	public string HomeCity
	{
		get { return homeCity; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("homeCity");
			homeCity = value;
		}
	}
	
	public string HomeState
	{
		get { return homeState; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("homeState");
			homeState = value;
		}
	}
	
	public string HomePhone
	{
		get { return homePhone; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("homePhone");
			homePhone = value;
		}
	}
	
	public string HomeFax
	{
		get { return homeFax; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("homeFax");
			homeFax = value;
		}
	}
	
	public string HomeAddress
	{
		get { return homeAddress; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("homeAddress");
			homeAddress = value;
		}
	}
	
	public string CellPhone
	{
		get { return cellPhone; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("cellPhone");
			cellPhone = value;
		}
	}
	
	public string HomeZipCode
	{
		get { return homeZipCode; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("homeZipCode");
			homeZipCode = value;
		}
	}
	
	/// <summary>
	/// Any 16-bit value is accepted; no range is enforced.
	/// </summary>
	public ushort HomeCountryCode
	{
		get { return homeCountryCode; }
		set { homeCountryCode = value; }
	}
	
	/// <summary>
	/// The five byte properties accept any value. The only values the code picks itself are the
	/// defaults set by the three-name constructor.
	/// </summary>
	public byte GmtOffset
	{
		get { return gmtOffset; }
		set { gmtOffset = value; }
	}
	
	public byte Authorization
	{
		get { return authorization; }
		set { authorization = value; }
	}
	
	public byte WebAware
	{
		get { return webAware; }
		set { webAware = value; }
	}
	
	public byte DirectConnectionPermissions
	{
		get { return directConnectionPermissions; }
		set { directConnectionPermissions = value; }
	}
	
	public byte PublishPrimaryEMail
	{
		get { return publishPrimaryEMail; }
		set { publishPrimaryEMail = value; }
	}
}
} // end namespace
