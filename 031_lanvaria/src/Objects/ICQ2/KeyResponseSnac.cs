using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a SNAC returning a authentication cookie to use when authenticating
	/// the user at the login server.
	/// </summary>
	public sealed class KeyResponseSnac : Snac
	{
		/// <summary>
		/// SNAC family number for the <see cref="KeyResponseSnac"/>.
		/// </summary>
		public static ushort SnacFamily = 0x17;
		
		/// <summary>
		/// SNAC subtype number for the <see cref="KeyResponseSnac"/>.
		/// </summary>
		public static ushort SnacType = 0x07;
		
		byte[] key;

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyResponseSnac"/>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="key">The authentication key to use.</param>
		public KeyResponseSnac(byte[] key)
			: base(SnacFamily, SnacType)
		{
			// The setter rejects null, so a built response always has a key.
			this.Key = key;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyResponseSnac" /> class using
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
		public KeyResponseSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			// The payload is a big-endian 2-byte length followed by the key. For example, 00 04
			// followed by 4 bytes gives 16 bytes in total with the 10-byte header.
			int offset = index + base.GetByteLength();
			this.key = new byte[NetworkBitConverter.ToUInt16(data, offset)];
			offset += 2;
			
			// Exactly the declared number of bytes is copied, starting right after the length
			// field.
			for (int i = 0; i < this.key.Length; i++)
				this.key[i] = data[offset++];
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
			return base.GetByteLength() + 2 + this.key.Length;
		}

		/// <summary>
		/// Writes this object to the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			// The key length is written as 16 bits, so a key must stay within 65535 bytes to
			// round-trip.
			stream.Write(NetworkBitConverter.GetBytes((ushort)this.key.Length), 0, 2);
			foreach (byte data in this.key)
				stream.WriteByte(data);
		}
		
		/// <summary>
		/// Gets or sets the authentication key to be used.
		/// </summary>
		public byte[] Key
		{
			get { return this.key; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("key");
				this.key = value;
			}
		}
	}
}
