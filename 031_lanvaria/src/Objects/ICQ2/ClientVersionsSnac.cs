using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a SNAC sent from the client to the server to negotiate
	/// about the supported families and their version at the client.
	/// </summary>
	public sealed class ClientVersionsSnac : Snac
	{
		/// <summary>
		/// SNAC family number for the <see cref="ClientVersionsSnac"/>.
		/// </summary>
		public static ushort SnacFamily = 0x0001;
		
		/// <summary>
		/// SNAC subtype number for the <see cref="ClientVersionsSnac"/>.
		/// </summary>
		public static ushort SnacType = 0x17;
		
		FamilyVersion[] versions;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientVersionsSnac"/>
		/// class with the specified family versions.
		/// </summary>
		/// <param name="versions">The SNAC family versions supported.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="versions" /> is <c>null</c>.
		/// </exception>
		public ClientVersionsSnac(FamilyVersion[] versions)
			: base(SnacFamily, SnacType)
		{
			this.Versions = versions;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientVersionsSnac" /> class using
		/// an existing SNAC data packet, described in the specified array of bytes.
		/// The SNAC header shall be present.
		/// </summary>
		/// <param name="data">A array of bytes.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="data" /> is <c>null</c>.
		/// </exception>
		/// <exception cref="InvalidSnacException">
		/// <paramref name="data"/>, <paramref name="index"/> and <paramref name="count"/>
		/// does not represent a valid SNAC.
		/// </exception>
		public ClientVersionsSnac(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientVersionsSnac" /> class using
		/// an existing SNAC data packet, described in the specified array of bytes.
		/// The SNAC header shall be present.
		/// </summary>
		/// <param name="data">An array of bytes</param>
		/// <param name="index">
		/// A zero-based array-position indicating the start of the SNAC data packet
		/// to read.
		/// </param>
		/// <param name="count">The total number of bytes in the array available for reading.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="data" /> is <c>null</c>.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para>
		/// <paramref name="index" /> is less than zero.
		/// </para>
		/// <para>
		/// -or-
		/// </para>
		/// <para>
		/// <paramref name="count" /> is less than zero.
		/// </para>
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="index" /> + <paramref name="count" /> is greater than
		/// the length of <paramref name="data" />.
		/// </exception>
		/// <exception cref="InvalidSnacException">
		/// <paramref name="data"/>, <paramref name="index"/> and <paramref name="count"/>
		/// does not represent a valid SNAC.
		/// </exception>
		public ClientVersionsSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int offset = index + base.GetByteLength();
			// The remaining bytes are split into 4-byte entries. For example, an 18-byte SNAC at
			// index 0 gives (18 - 10) / 4 = 2 entries, and a leftover shorter than 4 bytes is
			// ignored.
			this.versions = new FamilyVersion[(count + index - offset) / FamilyVersion.FixedSize];
			
			for (int i = 0; i < this.versions.Length; i++)
			{
				// Each entry advances by its own length, which is FamilyVersion.FixedSize.
				this.versions[i] = new FamilyVersion(data, offset, count + index - offset);
				offset += this.versions[i].GetByteLength();
			}
		}

		/// <summary>
		/// Calculates the length that would be written when <see cref="WriteBytes"/>
		/// is invoked.
		/// </summary>
		/// <returns>
		/// The calculated length in bytes as a positive <see cref="int"/> value.
		/// </returns>
		public override int GetByteLength()
		{
			// This matches WriteBytes: the header plus 4 bytes per entry.
			return base.GetByteLength() + this.versions.Length * FamilyVersion.FixedSize;
		}

		/// <summary>
		/// Writes this object to the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			
			// Entries are written in array order, which is the same order the parser reads them.
			foreach (FamilyVersion version in this.versions)
				version.WriteBytes(stream);
		}
		
		/// <summary>
		/// Gets or sets the family versions supported.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The supplied value is <c>null</c>.
		/// </exception>
		public FamilyVersion[] Versions
		{
			get { return this.versions; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("versions");
				
				this.versions = value;
			}
		}
	}
}
