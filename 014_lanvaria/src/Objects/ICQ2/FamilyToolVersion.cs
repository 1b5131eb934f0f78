/*
 * Holds one fixed eight-byte record of four 16-bit values, read and written through
 * NetworkBitConverter in the same field order. The parsing constructor and WriteBytes both
 * hard-code two bytes per field, so FixedSize, GetByteLength and this layout must change together.
 * ClientReadySnac divides its remaining bytes by FixedSize to count these records.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class FamilyToolVersion : IByteConvertible
{
	public const int FixedSize = 8;
	
	private ushort family;
	private ushort version;
	private ushort toolID;
	private ushort toolVersion;
	
	//
	// Constructors
	//
	public FamilyToolVersion(ushort family, ushort version, ushort toolID, ushort toolVersion)
	{
		Family = family;
		Version = version;
		ToolID = toolID;
		ToolVersion = toolVersion;
	}
	
	public FamilyToolVersion(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	/// <summary>
	/// count is not checked: eight bytes from index are always read, so the caller must make sure
	/// they exist.
	/// </summary>
	public FamilyToolVersion(byte[] data, int index, int count)
	{
		int dataPtr = index;
		
		family = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		version = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		toolID = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
		toolVersion = NetworkBitConverter.ToUInt16(data, dataPtr);
		dataPtr += 2;
	}
	
	//
	// Methods
	//
	public int GetByteLength()
	{
		return FixedSize;
	}

	public void WriteBytes(Stream stream)
	{
		stream.Write(NetworkBitConverter.GetBytes(family), 0, 2);
		stream.Write(NetworkBitConverter.GetBytes(version), 0, 2);
		stream.Write(NetworkBitConverter.GetBytes(toolID), 0, 2);
		stream.Write(NetworkBitConverter.GetBytes(toolVersion), 0, 2);
	}
	
	//
	// Properties
	//
	public ushort Family
	{
		get { return family; }
		set { family = value; }
	}
	
	public ushort Version
	{
		get { return version; }
		set { version = value; }
	}
	
	public ushort ToolID
	{
		get { return toolID; }
		set { toolID = value; }
	}
	
	public ushort ToolVersion
	{
		get { return toolVersion; }
		set { toolVersion = value; }
	}
}
} // end namespace
