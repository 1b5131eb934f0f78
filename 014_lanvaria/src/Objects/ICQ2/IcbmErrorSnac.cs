/*
 * Wraps a SNAC whose payload is one 16-bit error code. The code is stored as the IcbmErrorCode
 * enum and carried on the wire as a ushort through NetworkBitConverter, so enum values must fit in
 * 16 bits.
 */
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class IcbmErrorSnac : Snac
{
	private IcbmErrorCode errorCode;
	
	//
	// Constructors
	//
	public IcbmErrorSnac(IcbmErrorCode errorCode) : base(SnacFamily, SnacType)
	{
		ErrorCode = errorCode;
	}
	
	public IcbmErrorSnac(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public IcbmErrorSnac(byte[] data, int index, int count) : base(data, index, count)
	{
		int dataPtr = index + base.GetByteLength();
		
		// The payload begins right after the header the base constructor parsed. The value is cast
		// straight to the enum, so a code with no named member is kept as it is.
		errorCode = (IcbmErrorCode) NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
	}
	
	//
	// Methods
	//
	public override int GetByteLength()
	{
		return base.GetByteLength()
			+ 2;								// error code
	}
	
	public override void WriteBytes(Stream stream)
	{
		base.WriteBytes(stream);
		stream.Write(NetworkBitConverter.GetBytes((ushort) errorCode), 0, 2);
	}
	
	//
	// Properties
	//
	public IcbmErrorCode ErrorCode
	{
		get { return errorCode; }
		set { errorCode = value; }
	}
	
	//
	// Constants
	//
	public static ushort SnacFamily = 0x0004;
	public static ushort SnacType = 0x0001;
}
} // end namespace
