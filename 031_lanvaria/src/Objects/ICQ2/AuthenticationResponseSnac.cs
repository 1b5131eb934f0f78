using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a SNAC returned by a login server to indicate whether the
	/// authentication was successful or has failed.
	/// </summary>
	public sealed class AuthenticationResponseSnac : TlvBasedSnac
	{
		/// <summary>
		/// SNAC family number for the <see cref="AuthenticationResponseSnac"/>.
		/// </summary>
		public static ushort SnacFamily = 0x17;
		
		/// <summary>
		/// SNAC subtype number for the <see cref="AuthenticationResponseSnac"/>.
		/// </summary>
		public static ushort SnacType = 0x03;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationResponseSnac"/>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="screenName">The login screen name.</param>
		/// <param name="server">The server host address for a successful login.</param>
		/// <param name="cookie">The login cookie for a successful login.</param>
		/// <param name="eMail">The login e-mail for a successful login.</param>
		/// <param name="registrationStatus">The registration status for a successful login.</param>
		/// <param name="errorCode">The error code, if login failed.</param>
		/// <param name="errorUrl">The URL where to send the user if login failed.</param>
		public AuthenticationResponseSnac(string screenName, string server,
			byte[] cookie, string eMail, ushort registrationStatus,
			AuthenticationResponseErrorCode errorCode, string errorUrl)
			: base(SnacFamily, SnacType)
		{
			// note: this is just an outline for the fields that can be sent back.
			this.ScreenName = screenName;
			// Every setter runs, so a built response holds the success TLVs and the error TLVs
			// together. A null string or cookie throws.
			this.Server = server;
			this.Cookie = cookie;
			this.EMail = eMail;
			this.RegistrationStatus = registrationStatus;
			this.ErrorCode = errorCode;
			this.ErrorUrl = errorUrl;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationResponseSnac" /> class using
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
		public AuthenticationResponseSnac(byte[] data) : this(data, 0, data.Length)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationResponseSnac" /> class using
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
		public AuthenticationResponseSnac(byte[] data, int index, int count)
			: base(data, index, count)
		{
		}
		
		/// <summary>
		/// Gets or sets the login screen name.
		/// </summary>
		public string ScreenName
		{
			// A parsed response keeps whichever TLVs the server sent in Chain. Each getter reads
			// its own TLV type.
			get { return this.Chain.GetString(0x0001); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("screenName");
				
				this.Chain.SetString(0x0001, value);
			}
		}

		/// <summary>
		/// Gets or sets the login server host address.
		/// </summary>
		public string Server
		{
			get { return this.Chain.GetString(0x0005); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("server");
				
				this.Chain.SetString(0x0005, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the login cookie.
		/// </summary>
		public byte[] Cookie
		{
			// The cookie is kept as raw bytes in TLV 0x0006.
			get { return this.Chain.GetData(0x0006); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("cookie");
				
				this.Chain.SetData(0x0006, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the e-mail address used for login at the server.
		/// </summary>
		public string EMail
		{
			get { return this.Chain.GetString(0x0011); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("eMail");
				
				this.Chain.SetString(0x0011, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the registration status.
		/// </summary>
		public ushort RegistrationStatus
		{
			// The registration status is held in TLV 0x0013 as a 2-byte value.
			get { return this.Chain.GetShort(0x0013); }
			set { this.Chain.SetShort(0x0013, value); }
		}
		
		/// <summary>
		/// Gets or sets the error code of the authentcation, if the error code
		/// returned was not successful.
		/// </summary>
		public AuthenticationResponseErrorCode ErrorCode
		{
			// The cast is unchecked, so an unknown code becomes an enum value with no name.
			get { return (AuthenticationResponseErrorCode)this.Chain.GetShort(0x0008); }
			set { this.Chain.SetShort(0x0008, (ushort)value); }
		}

		/// <summary>
		/// Gets or sets the URL when the user should be sent to if the authentication
		/// was not successful.
		/// </summary>
		public string ErrorUrl
		{
			get { return this.Chain.GetString(0x0004); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("errorUrl");
				
				this.Chain.SetString(0x0004, value);
			}
		}
	}
}
