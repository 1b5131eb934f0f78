using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Describes a structure for returning and negotiating version of SNAC
	/// families supported.
	/// </summary>
	public sealed class FamilyVersion : IByteConvertible
	{
		/// <summary>
		/// The constant byte length of all data packets represented by instances
		/// of this class.
		/// </summary>
		public const int FixedSize = 4;
		
		ushort family;
		ushort version;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FamilyVersion"/> class
		/// with the specified SNAC family and version number.
		/// </summary>
		/// <param name="family">The SNAC family number.</param>
		/// <param name="version">The version number.</param>
		public FamilyVersion(ushort family, ushort version)
		{
			this.Family = family;
			this.Version = version;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FamilyVersion" /> class using
		/// an existing data packet, described in the specified array of bytes.
		/// </summary>
		/// <param name="data">A array of bytes.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="data" /> is <c>null</c>.
		/// </exception>
		public FamilyVersion(byte[] data) : this(data, 0, data.Length)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FamilyVersion" /> class using
		/// an existing structure data packet, described in the specified array of bytes.
		/// </summary>
		/// <param name="data">An array of bytes</param>
		/// <param name="index">
		/// A zero-based array-position indicating the start of the SNAC data packet
		/// to read.
		/// </param>
		/// <param name="count">
		/// The total number of bytes in the array available for reading.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="data" /> is <c>null</c>.
		/// </exception>
		public FamilyVersion(byte[] data, int index, int count)
		{
			// The layout is a 2-byte family followed by a 2-byte version, both big-endian. count
			// is not consulted, so callers must supply at least 4 bytes.
			int offset = index;

			// family
			this.family = NetworkBitConverter.ToUInt16(data, offset);
			offset += 2;

			// version
			this.version = NetworkBitConverter.ToUInt16(data, offset);
			offset += 2;
		}
		
		/// <summary>
		/// Calculates the length that would be written when <see cref="WriteBytes"/>
		/// is invoked.
		/// </summary>
		/// <returns>
		/// The calculated length in bytes as a positive <see cref="int"/> value.
		/// </returns>
		public int GetByteLength()
		{
			// This is always 4, which the callers rely on to step through arrays of entries.
			return FixedSize;
		}

		/// <summary>
		/// Writes this object to the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public void WriteBytes(Stream stream)
		{
			// The field order here must match the parse order in the constructor.
			stream.Write(NetworkBitConverter.GetBytes(this.family), 0, 2);
			stream.Write(NetworkBitConverter.GetBytes(this.version), 0, 2);
		}
		
		/// <summary>
		/// Gets or sets the family number.
		/// </summary>
		public ushort Family
		{
			get { return this.family; }
			set { this.family = value; }
		}
		
		/// <summary>
		/// Gets or sets the family version.
		/// </summary>
		public ushort Version
		{
			get { return this.version; }
			set { this.version = value; }
		}
	}
}
