using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// An object that can write itself in its wire form (SNACs, TLV chains, SSI items, meta blocks).
	/// </summary>
	public interface IByteConvertible
	{
		/// <summary>
		/// The number of bytes that <see cref="WriteBytes"/> writes.
		/// </summary>
		int GetByteLength();

		/// <summary>
		/// Writes the object to the specified stream.
		/// </summary>
		void WriteBytes(Stream stream);
	}
}
