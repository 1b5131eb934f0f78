using System;
using System.Text;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// All multi-byte numbers here are little-endian, unlike the network-order SNAC fields. The
	/// strings use MirabilisTlv encoding.
	/// </summary>
	public sealed class IcqMoreUserInformation : IByteConvertible
	{
		private ushort age;
		private byte gender;
		private string homepage;
		private ushort birthdayYear;
		private byte birthdayMonth;
		private byte birthdayDay;
		private byte language1;
		private byte language2;
		private byte language3;
		private ushort unknown;
		private string fromCity;
		private string fromState;
		private ushort fromCountry;
		private byte timezone;

		
		/// <summary>
		/// Every string starts as empty rather than null, so GetByteLength and WriteBytes work on a
		/// fresh instance.
		/// </summary>
		public IcqMoreUserInformation(byte gender) 
		{
			this.Age = 0;
			this.Gender = gender;
			this.Homepage = "";
			this.BirthdayYear = 0;
			this.BirthdayMonth = 0;
			this.BirthdayDay = 0;
			this.Language1 = 0;
			this.Language2 = 0;
			this.Language3 = 0;
			this.Unknown = 0;
			this.FromCity = "";
			this.FromState = "";
			this.FromCountry = 0;
			this.Timezone = 0;
		}


		public IcqMoreUserInformation(byte[] data) : this(data, 0, data.Length) 
		{}


		public IcqMoreUserInformation(byte[] data, int index, int count) 
		{
			// Fields are read in the same fixed order WriteBytes uses. The count argument does not
			// limit the reads.
			int pos = index;

			this.age = LEBitConverter.ToUInt16(data, pos); pos += sizeof(UInt16);
			this.gender = data[pos++];
			this.homepage = MirabilisTlv.ReadString(data, ref pos);

			this.birthdayYear = LEBitConverter.ToUInt16(data, pos); pos += sizeof(UInt16);
			this.birthdayMonth = data[pos++];
			this.birthdayDay = data[pos++];

			this.language1 = data[pos++];
			this.language2 = data[pos++];
			this.language3 = data[pos++];

			this.unknown = LEBitConverter.ToUInt16(data, pos); pos += sizeof(UInt16);

			this.fromCity = MirabilisTlv.ReadString(data, ref pos);
			this.fromState = MirabilisTlv.ReadString(data, ref pos);
		
			this.fromCountry = LEBitConverter.ToUInt16(data, pos); pos += sizeof(UInt16);
			this.timezone = data[pos++];
		}
		

		/// <summary>Returns the length of this object</summary>
		public int GetByteLength()
		{
			// The 6 covers age (2), gender (1) and the 3 bytes the homepage string takes beyond
			// its text. Each later string also counts 3 extra bytes. These must match what
			// EncodeString writes.
			return 6 +
				+ Tlv.Encoding.GetByteCount(this.homepage)
				+ 2
				+ sizeof(Byte)
				+ sizeof(Byte)
				+ sizeof(Byte)
				+ sizeof(Byte)
				+ sizeof(Byte)
				+ 2
				+ 3 + Tlv.Encoding.GetByteCount(this.FromCity)
				+ 3 + Tlv.Encoding.GetByteCount(this.FromState)
				+ 2
				+ sizeof(Byte);
		}


		public void WriteBytes(Stream stream)
		{
			// The write order must match the parsing constructor and GetByteLength field for
			// field.
			stream.Write(LEBitConverter.GetBytes(this.age), 0, sizeof(UInt16));
			stream.WriteByte(this.gender);
			MirabilisTlv.EncodeString(stream, this.homepage);
			stream.Write(LEBitConverter.GetBytes(this.birthdayYear), 0, sizeof(UInt16));
			stream.WriteByte(this.birthdayMonth);
			stream.WriteByte(this.birthdayDay);
			stream.WriteByte(this.language1);
			stream.WriteByte(this.language2);
			stream.WriteByte(this.language3);
			stream.Write(LEBitConverter.GetBytes(this.unknown), 0, sizeof(UInt16));
			MirabilisTlv.EncodeString(stream, this.FromCity);
			MirabilisTlv.EncodeString(stream, this.FromState);
			stream.Write(LEBitConverter.GetBytes(this.fromCountry), 0, sizeof(UInt16));
			stream.WriteByte(this.timezone);
		}


		/// <summary>Gets or sets the value of the 'Age' field</summary>
		public ushort Age
		{
			get { return this.age; }
			set { this.age = value; }
		}


		/// <summary>Gets or sets the value of the 'Gender' field</summary>
		public byte Gender
		{
			get { return this.gender; }
			set { this.gender = value; }
		}


		/// <summary>Gets or sets the value of the 'Homepage' field</summary>
		public string Homepage
		{
			get { return this.homepage; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homepage");

				this.homepage = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'BirthdayYear' field</summary>
		public ushort BirthdayYear
		{
			get { return this.birthdayYear; }
			set { this.birthdayYear = value; }
		}


		/// <summary>Gets or sets the value of the 'BirthdayMonth' field</summary>
		public byte BirthdayMonth
		{
			get { return this.birthdayMonth; }
			set { this.birthdayMonth = value; }
		}


		/// <summary>Gets or sets the value of the 'BirthdayDay' field</summary>
		public byte BirthdayDay
		{
			get { return this.birthdayDay; }
			set { this.birthdayDay = value; }
		}


		/// <summary>Gets or sets the value of the 'Language1' field</summary>
		public byte Language1
		{
			get { return this.language1; }
			set { this.language1 = value; }
		}


		/// <summary>Gets or sets the value of the 'Language2' field</summary>
		public byte Language2
		{
			get { return this.language2; }
			set { this.language2 = value; }
		}


		/// <summary>Gets or sets the value of the 'Language3' field</summary>
		public byte Language3
		{
			get { return this.language3; }
			set { this.language3 = value; }
		}


		/// <summary>Gets or sets the value of the 'Unknown' field</summary>
		public ushort Unknown
		{
			get { return this.unknown; }
			set { this.unknown = value; }
		}


		/// <summary>Gets or sets the value of the 'FromCity' field</summary>
		public string FromCity
		{
			get { return this.fromCity; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("fromCity");

				this.fromCity = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'FromState' field</summary>
		public string FromState
		{
			get { return this.fromState; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("fromState");

				this.fromState = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'FromCountry' field</summary>
		public ushort FromCountry
		{
			get { return this.fromCountry; }
			set { this.fromCountry = value; }
		}


		/// <summary>Gets or sets the value of the 'Timezone' field</summary>
		public byte Timezone
		{
			get { return this.timezone; }
			set { this.timezone = value; }
		}
	}
}
