using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Describes the main structure of a SNAC.
	/// </summary>
	[Serializable]
	public abstract class Snac : IByteConvertible
	{
		ushort family;
		ushort subType;
		ushort flags;
		uint requestID;
		TlvChain extraData;

		/// <summary>
		/// This counter is shared by every Snac instance in the process.
		/// </summary>
		static uint requestNum = 0;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Snac"/> class with
		/// a unknown SNAC family and subtype and a generated <see cref="RequestID"/>.
		/// </summary>
		public Snac()
		{
			// The lock makes ID assignment atomic. IDs run from 1 to 0x7FFFFFFF and then restart
			// at 1, so 0 is never generated.
			lock (typeof(Snac))
			{
				if (requestNum == 0x7FFFFFFF)
					requestNum = 0;
				
				this.requestID = ++requestNum;
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Snac"/> class with
		/// the specified SNAC family and type.
		/// </summary>
		/// <param name="family">The SNAC family.</param>
		/// <param name="subType">The SNAC subtype.</param>
		public Snac(ushort family, ushort subType) : this()
		{
			this.family = family;
			this.subType = subType;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Snac"/> class using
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
		public Snac(byte[] data, int index, int count)
		{
			// The 10-byte header holds family (2 bytes), subtype (2), flags (2) and request ID
			// (4), all big-endian.
			this.family = NetworkBitConverter.ToUInt16(data, index + 0);
			this.subType = NetworkBitConverter.ToUInt16(data, index + 2);
			this.flags = NetworkBitConverter.ToUInt16(data, index + 4);
			this.requestID = NetworkBitConverter.ToUInt32(data, index + 6);

			// Flag bit 0x8000 means a 2-byte length and a TLV chain follow the header. With a
			// length of 6, the chain fills index+12 to index+17 and GetByteLength returns 18.
			if ((this.flags & 0x8000) == 0x8000)
			{
				int dataLength = NetworkBitConverter.ToUInt16(data, index + 10);
				this.extraData = new TlvChain(data, index + 12, dataLength);
			}
		}
		
		/// <summary>
		/// Gets or sets the SNAC family.
		/// </summary>
		public ushort Family
		{
			get { return this.family; }
			set { this.family = value; }
		}

		/// <summary>
		/// Gets or sets the SNAC flags.
		/// </summary>
		public ushort Flags
		{
			get { return this.flags; }
			set { this.flags = value; }
		}

		/// <summary>
		/// Gets or sets the SNAC request ID.
		/// </summary>
		public uint RequestID
		{
			get { return this.requestID; }
			set { this.requestID = value; }
		}

		/// <summary>
		/// Gets or sets the SNAC subtype.
		/// </summary>
		public ushort SubType
		{
			get { return this.subType; }
			set { this.subType = value; }
		}
		
		/// <summary>
		/// Gets or sets the extra data as a <see cref="TlvChain"/> object.
		/// </summary>
		public TlvChain ExtraData
		{
			get { return this.extraData; }
			set
			{
				// This keeps bit 0x8000 in step with whether extra data exists, so that WriteBytes
				// and the parser agree.
				if (value == null)
					this.flags &= 0x7FFF;
				else
					this.flags |= 0x8000;
				
				this.extraData = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether another SNAC of the same
		/// <see cref="RequestID"/> will be following. (The SNAC block is
		/// flagged to continue in a following FLAP.)
		/// </summary>
		/// <value>
		/// <c>true</c> to indicate another SNAC will follow; otherwise,
		/// <c>false</c>.</value>
		public bool MoreFollowing
		{
			get
			{
				return (this.flags & 0x0001) == 0x0001;
			}
			set
			{
				if (value)
					this.flags |= 0x0001;
				else
					this.flags &= 0xFFFE;
			}
		}

		/// <summary>
		/// Calculates the length that would be written when <see cref="WriteBytes"/>
		/// is invoked.
		/// </summary>
		/// <returns>
		/// The calculated length in bytes as a positive <see cref="int"/> value.
		/// </returns>
		public virtual int GetByteLength()
		{
			// Derived classes use this value as the offset of their payload, so it must include
			// the extra-data block.
			if (this.extraData == null)
				return 10;
			else
				return 12 + this.extraData.GetByteLength();
		}

		/// <summary>
		/// Writes this object to the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public virtual void WriteBytes(Stream stream)
		{
			byte[] data = new byte[10];
			NetworkBitConverter.PutBytes(data,  0, this.family);
			NetworkBitConverter.PutBytes(data,  2, this.subType);
			NetworkBitConverter.PutBytes(data,  4, this.flags);
			NetworkBitConverter.PutBytes(data,  6, this.requestID);

			stream.Write(data, 0, data.Length);
			
			if (this.extraData != null)
			{
				// The extra-data length is written as 16 bits, so the chain must stay within 65535
				// bytes to round-trip.
				stream.Write(NetworkBitConverter.GetBytes(
					(ushort)this.extraData.GetByteLength()), 0, 2);
				this.extraData.WriteBytes(stream);
			}
		}

		/// <summary>
		/// Returns a <see cref="String"/> representing the object.
		/// </summary>
		/// <returns>A <see cref="String"/>.</returns>
		public override string ToString()
		{
			return string.Format(
				"[{0}: Flags = {1:x}, RequestID = {2:x}]",
				this.GetType().Name,
				this.flags,
				this.requestID);
		}
	}
	
	/// <summary>
	/// Represents all SNACs that are only containing TLVs as their data
	/// structures.
	/// </summary>
	[Serializable]
	public class TlvBasedSnac : Snac
	{
		TlvChain chain;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TlvBasedSnac"/> class.
		/// </summary>
		public TlvBasedSnac()
		{
			this.chain = new TlvChain();
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="TlvBasedSnac"/> class
		/// specified with the SNAC family and type.
		/// </summary>
		/// <param name="family">The SNAC family.</param>
		/// <param name="subType">The SNAC subtype.</param>
		public TlvBasedSnac(ushort family, ushort subType) : base(family, subType)
		{
			this.chain = new TlvChain();
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="TlvBasedSnac"/> class using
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
		public TlvBasedSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			// The chain starts after the header and any extra data. count minus length is the
			// number of bytes left for it.
			int length = base.GetByteLength();
			this.chain = new TlvChain(data, index + length, count - length);
		}
		
		/// <summary>
		/// Gets the <see cref="TlvChain"/> containing the data of this
		/// instance.
		/// </summary>
		public TlvChain Chain
		{
			get { return this.chain; }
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
			return base.GetByteLength() + this.chain.GetByteLength();
		}

		/// <summary>
		/// Writes this object to the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			this.chain.WriteBytes(stream);
		}
	}
}
