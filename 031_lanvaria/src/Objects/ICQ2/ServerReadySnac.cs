using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a SNAC returned by the login server to indicate all SNACs that
	/// it supports.
	/// </summary>
	public sealed class ServerReadySnac : Snac
	{
		/// <summary>
		/// SNAC family number for the <see cref="ServerReadySnac"/>.
		/// </summary>
		public static ushort SnacFamily = 0x0001;
		
		/// <summary>
		/// SNAC subtype number for the <see cref="ServerReadySnac"/>.
		/// </summary>
		public static ushort SnacType = 0x03;
		
		ushort[] families;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerReadySnac"/>
		/// class with the specified families.
		/// </summary>
		/// <param name="families">The families supported.</param>
		public ServerReadySnac(ushort[] families) : base(SnacFamily, SnacType)
		{
			this.Families = families;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerReadySnac" /> class using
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
		public ServerReadySnac(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerReadySnac" /> class using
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
		public ServerReadySnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int offset = index + base.GetByteLength();
			// The remaining bytes are split into 2-byte entries. For example, a count of 16 at
			// index 0 gives (16 - 10) / 2 = 3 families, and an odd trailing byte is ignored.
			this.families = new ushort[(count + index - offset) / 2];
			
			for (int i = 0; i < this.families.Length; i++)
			{
				this.families[i] = NetworkBitConverter.ToUInt16(data, offset);
				offset += 2;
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
			// This matches WriteBytes: the header plus 2 bytes per family.
			return base.GetByteLength() + this.families.Length * 2;
		}

		/// <summary>
		/// Writes this object to the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			
			// Each family is written big-endian in array order.
			foreach (ushort family in this.families)
				stream.Write(NetworkBitConverter.GetBytes(family), 0, 2);
		}
		
		/// <summary>
		/// Returns a collection of all families supported.
		/// </summary>
		public ushort[] Families
		{
			get { return this.families; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("families");
				
				// Null is rejected so that GetByteLength and WriteBytes never see a missing array.
				this.families = value;
			}
		}
	}
}
