/*
 * Builds and parses a SNAC whose payload, after the base header, is only a run of fixed-size
 * FamilyToolVersion records. Building from parts takes the array through the null-checked Tools
 * setter. Parsing works out the record count from the bytes left. GetByteLength and WriteBytes
 * walk the same array, so the length is the header plus eight bytes per record.
 */
using System;
using System.IO;

using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class ClientReadySnac : Snac
{
	private FamilyToolVersion[] tools;
	
	//
	// Constructors
	//
	public ClientReadySnac(FamilyToolVersion[] tools) : base(SnacFamily, SnacType)
	{
		Tools = tools;
	}

	public ClientReadySnac(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public ClientReadySnac(byte[] data, int index, int count) : base(data, index, count)
	{
		int dataPtr = index + base.GetByteLength();
		
		// Integer division drops any partial trailing record: 20 bytes left after the header gives
		// 2 records, and the 4 leftover bytes are ignored.
		tools = new FamilyToolVersion[(count + index - dataPtr) / FamilyToolVersion.FixedSize];
		for (int i = 0; i < tools.Length; i++)
		{
			tools[i] = new FamilyToolVersion(data, dataPtr, count + index - dataPtr);
			dataPtr += tools[i].GetByteLength();
		}
	}
	
	//
	// Methods
	//
	public override int GetByteLength()
	{
		return base.GetByteLength()
			+ tools.Length * FamilyToolVersion.FixedSize;
	}
	
	public override void WriteBytes(Stream stream)
	{
		base.WriteBytes(stream);
		foreach (FamilyToolVersion fulFamily in tools)
		{
			fulFamily.WriteBytes(stream);
		}
	}
	
	//
	// Properties
	//
	public FamilyToolVersion[] Tools
	{
		get { return tools; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("tools");
			tools = value;
		}
	}
	
	//
	// Constants
	//
	public static ushort SnacFamily = 0x0001;
	public static ushort SnacType = 0x0002;
}
} // end namespace
