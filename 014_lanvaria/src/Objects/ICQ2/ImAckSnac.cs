/*
 * Represents a SNAC with no payload of its own: each constructor only hands off to the base class,
 * using the family and type constants below when building a new one.
 */
using lanvaria.Objects.ICQ2;


namespace lanvaria.Objects.ICQ2
{
public sealed class ImAckSnac : Snac
{
	public ImAckSnac() : base(SnacFamily, SnacType)
	{
	}
	
	public ImAckSnac(byte[] data) : this(data, 0, data.Length)
	{
	}
	
	public ImAckSnac(byte[] data, int index, int count) : base(data, index, count)
	{
	}
	
	//
	// Constants
	//
	public static ushort SnacFamily = 0x0004;
	public static ushort SnacType = 0x000C;
}
} // end namespace
