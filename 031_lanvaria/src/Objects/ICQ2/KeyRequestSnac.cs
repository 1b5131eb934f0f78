using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a SNAC requesting an authentication cookie from an login server.
	/// </summary>
	public sealed class KeyRequestSnac : TlvBasedSnac
	{
		/// <summary>
		/// SNAC family number for the <see cref="KeyRequestSnac"/>.
		/// </summary>
		public static ushort SnacFamily = 0x17;
		
		/// <summary>
		/// SNAC subtype number for the <see cref="KeyRequestSnac"/>.
		/// </summary>
		public static ushort SnacType = 0x06;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="KeyRequestSnac"/>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="screenName">The login UIN to request a key for.</param>
		public KeyRequestSnac(string screenName)
			: base(SnacFamily, SnacType)
		{
			// Empty arrays make TLVs 0x4B and 0x5A present with zero length in every request built
			// here.
			this.ScreenName = screenName;
			this.Unknown1 = new byte[0];
			this.Unknown2 = new byte[0];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyRequestSnac" /> class using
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
		public KeyRequestSnac(byte[] data)
			: this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyRequestSnac" /> class using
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
		public KeyRequestSnac(byte[] data, int index, int count)
			: base(data, index, count)
		{
		}
		
		/// <summary>
		/// Gets or sets the login screen name.
		/// </summary>
		public string ScreenName
		{
			// The screen name is held in TLV 0x0001 of the chain.
			get { return this.Chain.GetString(0x0001); }
			set
			{
				// A null screen name is rejected because SetString stores every value as a TLV.
				if (value == null)
					throw new ArgumentNullException("screenName");
				
				this.Chain.SetString(0x0001, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the unknown 1.
		/// </summary>
		public byte[] Unknown1
		{
			get { return this.Chain.GetData(0x4B); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("unknown1");
				
				// Setting this replaces TLV 0x4B in the chain.
				this.Chain.SetData(0x4B, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the unknown 2.
		/// </summary>
		public byte[] Unknown2
		{
			get { return this.Chain.GetData(0x5A); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("unknown2");
				
				this.Chain.SetData(0x5A, value);
			}
		}
	}
}
