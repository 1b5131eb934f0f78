using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a SNAC requesting an authentication to an login server.
	/// </summary>
	public sealed class AuthenticationRequestSnac : TlvBasedSnac
	{
		/// <summary>
		/// SNAC family number for the <see cref="AuthenticationRequestSnac"/>.
		/// </summary>
		public static ushort SnacFamily = 0x17;
		
		/// <summary>
		/// SNAC subtype number for the <see cref="AuthenticationRequestSnac"/>.
		/// </summary>
		public static ushort SnacType = 0x02;

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationRequestSnac"/>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="screenName">The login UIN to request a key for.</param>
		/// <param name="encryptedPass">
		/// The ICQ password, encripted using <see cref="PasswordEncrypter"/> with the
		/// key from a <see cref="KeyResponseSnac"/> message recieved earlier.
		/// </param>
		public AuthenticationRequestSnac(string screenName, byte[] encryptedPass)
			: base(SnacFamily, SnacType)
		{
			// Each setter writes a TLV into Chain. These defaults form the client identification
			// sent at login and are used as they stand.
			this.ScreenName = screenName;
			this.UserAgent = "ICQ Inc. - Product of ICQ (TM).2003b.5.56.1.3916.85";
			// This is meant to be the password encrypted with the key from an earlier
			// KeyResponseSnac. It is stored as given in TLV 0x25.
			this.EncryptedPass = encryptedPass;
			this.ClientID = 0x010A;
			this.VersionMajor = 0x05;
			this.VersionMinor = 0x38;
			this.VersionPoint = 0x01;
			this.VersionBuild = 0x0F4C;
			this.DistributionCode = 85;
			this.Language = "en";
			this.Country = "us";
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationRequestSnac" /> class using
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
		public AuthenticationRequestSnac(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationRequestSnac" /> class using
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
		public AuthenticationRequestSnac(byte[] data, int index, int count)
			: base(data, index, count)
		{
		}
		
		/// <summary>
		/// Gets or sets the login screen name.
		/// </summary>
		public string ScreenName
		{
			get { return this.Chain.GetString(0x0001); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("screenName");
				
				this.Chain.SetString(0x0001, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the client UserAgent.
		/// </summary>
		public string UserAgent
		{
			get { return this.Chain.GetString(0x0003); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("userAgent");
				
				this.Chain.SetString(0x0003, value);
			}
		}
	
		/// <summary>
		/// Gets or sets the encrypted ICQ password.
		/// </summary>
		public byte[] EncryptedPass
		{
			get { return this.Chain.GetData(0x25); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("encryptedPass");
				
				this.Chain.SetData(0x25, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the client ID.
		/// </summary>
		public ushort ClientID
		{
			// The version fields use TLVs 0x16 to 0x1A, each as a 2-byte value.
			get { return this.Chain.GetShort(0x16); }
			set { this.Chain.SetShort(0x16, value); }
		}
		
		/// <summary>
		/// Gets or sets the client major version.
		/// </summary>
		public ushort VersionMajor
		{
			get { return this.Chain.GetShort(0x17); }
			set { this.Chain.SetShort(0x17, value); }
		}
		
		/// <summary>
		/// Gets or sets the client minor version.
		/// </summary>
		public ushort VersionMinor
		{
			get { return this.Chain.GetShort(0x18); }
			set { this.Chain.SetShort(0x18, value); }
		}
		
		/// <summary>
		/// Gets or sets the client version point.
		/// </summary>
		public ushort VersionPoint
		{
			get { return this.Chain.GetShort(0x19); }
			set { this.Chain.SetShort(0x19, value); }
		}
		
		/// <summary>
		/// Gets or sets the client build number.
		/// </summary>
		public ushort VersionBuild
		{
			get { return this.Chain.GetShort(0x1A); }
			set { this.Chain.SetShort(0x1A, value); }
		}
		
		/// <summary>
		/// Gets or sets the Distribution Code. This is the hardcoded number
		/// (85 = 0x0055) assigned by AOL.
		/// </summary>
		public uint DistributionCode
		{
			// Unlike the version fields, this is stored as a 4-byte value in TLV 0x14.
			get { return this.Chain.GetInt(0x14); }
			set { this.Chain.SetInt(0x14, value); }
		}
		
		/// <summary>
		/// Gets or sets the language this client is using.
		/// </summary>
		public string Language
		{
			// TLV 0x0F holds the language and TLV 0x0E the country. Both reject null.
			get { return this.Chain.GetString(0x0F); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("language");
				
				this.Chain.SetString(0x0F, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the country this client is using.
		/// </summary>
		public string Country
		{
			get { return this.Chain.GetString(0x0E); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("country");
				
				this.Chain.SetString(0x0E, value);
			}
		}
	}
}
