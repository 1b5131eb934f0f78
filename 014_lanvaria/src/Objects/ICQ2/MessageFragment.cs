/*
 * Holds a length-prefixed blob: an identifier byte, a version byte, a 16-bit byte count through
 * NetworkBitConverter, then that many data bytes. The constructor taking a blob sets the version
 * to 1; parsing keeps whatever version arrives.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class MessageFragment : IByteConvertible
{
	private byte identifier;
	private byte version;
	private byte[] data;
	
	//
	// Constructors
	//
	public MessageFragment(byte identifier, byte[] data)
	{
		Identifier = identifier;
		Version = 0x01;
		Data = data;
	}

	public MessageFragment(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public MessageFragment(byte[] data, int index, int count)
	{
		int dataPtr = index;
		
		identifier = data[dataPtr++];
		version = data[dataPtr++];
		// The length comes from the bytes themselves rather than from count. A fragment whose
		// length field is 3 always consumes 1+1+2+3 = 7 bytes, whatever the caller passed.
		this.data = new byte[NetworkBitConverter.ToUInt16(data, dataPtr)];
		dataPtr += 2;
		for (int i = 0; i < this.data.Length; i++)
		{
			this.data[i] = data[dataPtr++];
		}
	}
	
	//
	// Methods
	//
	public int GetByteLength()
	{
		return 1 + 1 + 2 + data.Length;
	}

	public void WriteBytes(Stream stream)
	{
		stream.WriteByte(identifier);
		stream.WriteByte(version);
		stream.Write(NetworkBitConverter.GetBytes((ushort) data.Length), 0, 2);
		foreach (byte b in data)
		{
			stream.WriteByte(b);
		}
	}
	
	//
	// Properties
	//
	public byte Identifier
	{
		get { return identifier; }
		set { identifier = value; }
	}
	
	public byte Version
	{
		get { return version; }
		set { version = value; }
	}
	
	public byte[] Data
	{
		get { return data; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("data");
			data = value;
		}
	}
}
} // end namespace
