using System;
using System.Text;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Eleven MirabilisTlv strings followed by a little-endian ushort and two single bytes. The
	/// order here, in the parser and in GetByteLength must stay identical.
	/// </summary>
	public sealed class IcqSaveBasicUserInformation : IByteConvertible
	{
		private string nickname;
		private string firstName;
		private string lastName;
		private string eMail;
		private string homeCity;
		private string homeState;
		private string homePhone;
		private string homeFax;
		private string homeAddress;
		private string cellPhone;
		private string homeZipCode;
		private UInt16 homeCountryCode;
		private Byte gmtOffset;
		private Byte publishPrimaryEMail;


		/// <summary>Creates a new instance of IcqSaveBasicUserInformation</summary>
		/// <param name="nickname"></param>
		/// <param name="firstName"></param>
		/// <param name="lastName"></param>
		public IcqSaveBasicUserInformation(string nickname, string firstName, string lastName) 
		{
			// Going through the setters rejects a null nickname, first name or last name with
			// ArgumentNullException.
			this.Nickname = nickname;
			this.FirstName = firstName;
			this.LastName = lastName;
			// The remaining strings default to empty, never null, so the object can be serialized
			// right away.
			this.EMail = "";
			this.HomeCity = "";
			this.HomeState = "";
			this.HomePhone = "";
			this.HomeFax = "";
			this.HomeAddress = "";
			this.CellPhone = "";
			this.HomeZipCode = "";
			this.HomeCountryCode = 0;
			this.GmtOffset = 0;
			this.PublishPrimaryEMail = 0;
		}


		/// <summary>Creates a new instance of IcqSaveBasicUserInformation</summary>
		public IcqSaveBasicUserInformation(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of IcqSaveBasicUserInformation</summary>
		public IcqSaveBasicUserInformation(byte[] data, int index, int count) 
		{
			// Each ReadString advances pos past its field. The count argument does not bound the
			// reads.
			int pos = index;

			this.nickname = MirabilisTlv.ReadString(data, ref pos);
			this.firstName = MirabilisTlv.ReadString(data, ref pos);
			this.lastName = MirabilisTlv.ReadString(data, ref pos);
			this.eMail = MirabilisTlv.ReadString(data, ref pos);
			this.homeCity = MirabilisTlv.ReadString(data, ref pos);
			this.homeState = MirabilisTlv.ReadString(data, ref pos);
			this.homePhone = MirabilisTlv.ReadString(data, ref pos);
			this.homeFax = MirabilisTlv.ReadString(data, ref pos);
			this.homeAddress = MirabilisTlv.ReadString(data, ref pos);
			this.cellPhone = MirabilisTlv.ReadString(data, ref pos);
			this.homeZipCode = MirabilisTlv.ReadString(data, ref pos);
			// The country code is little-endian, unlike the network-order values in the SNAC
			// classes.
			this.homeCountryCode = LEBitConverter.ToUInt16(data, pos);   pos +=sizeof(Int16);
			this.gmtOffset = data[pos++];
			this.publishPrimaryEMail = data[pos++];
		}
		

		/// <summary>Returns the length of this object</summary>
		public int GetByteLength()
		{
			// Each string counts 3 bytes beyond its encoded text, which must match EncodeString's
			// output. With all strings empty the length is 11 * 3 + 2 + 1 + 1 = 37 bytes.
			return 3 + Tlv.Encoding.GetByteCount(this.nickname)
				+ 3 + Tlv.Encoding.GetByteCount(this.firstName)
				+ 3 + Tlv.Encoding.GetByteCount(this.lastName)
				+ 3 + Tlv.Encoding.GetByteCount(this.eMail)
				+ 3 + Tlv.Encoding.GetByteCount(this.homeCity)
				+ 3 + Tlv.Encoding.GetByteCount(this.homeState)
				+ 3 + Tlv.Encoding.GetByteCount(this.homePhone)
				+ 3 + Tlv.Encoding.GetByteCount(this.homeFax)
				+ 3 + Tlv.Encoding.GetByteCount(this.homeAddress)
				+ 3 + Tlv.Encoding.GetByteCount(this.cellPhone)
				+ 3 + Tlv.Encoding.GetByteCount(this.homeZipCode)
				+ sizeof(UInt16)
				+ sizeof(Byte)
				+ sizeof(Byte);
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public void WriteBytes(Stream stream)
		{
			// Field order is part of the wire format. Reordering these lines breaks every reader
			// of this structure.
			MirabilisTlv.EncodeString(stream, this.nickname);
			MirabilisTlv.EncodeString(stream, this.firstName);
			MirabilisTlv.EncodeString(stream, this.lastName);
			MirabilisTlv.EncodeString(stream, this.eMail);
			MirabilisTlv.EncodeString(stream, this.homeCity);
			MirabilisTlv.EncodeString(stream, this.homeState);
			MirabilisTlv.EncodeString(stream, this.homePhone);
			MirabilisTlv.EncodeString(stream, this.homeFax);
			MirabilisTlv.EncodeString(stream, this.homeAddress);
			MirabilisTlv.EncodeString(stream, this.cellPhone);
			MirabilisTlv.EncodeString(stream, this.homeZipCode);
			// Written little-endian to mirror the parser.
			stream.Write(LEBitConverter.GetBytes(this.homeCountryCode), 0, sizeof(UInt16));
			stream.WriteByte(this.gmtOffset);
			stream.WriteByte(this.publishPrimaryEMail);
		}
		

		/// <summary>Gets or sets the value of the 'Nickname' field</summary>
		public string Nickname
		{
			get { return this.nickname; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("nickname");

				this.nickname = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'FirstName' field</summary>
		public string FirstName
		{
			get { return this.firstName; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("firstName");

				this.firstName = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'LastName' field</summary>
		public string LastName
		{
			get { return this.lastName; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("lastName");

				this.lastName = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'EMail' field</summary>
		public string EMail
		{
			get { return this.eMail; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("eMail");
		
				this.eMail = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomeCity' field</summary>
		public string HomeCity
		{
			get { return this.homeCity; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homeCity");

				this.homeCity = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomeState' field</summary>
		public string HomeState
		{
			get { return this.homeState; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homeState");

				this.homeState = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomePhone' field</summary>
		public string HomePhone
		{
			get { return this.homePhone; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homePhone");

				this.homePhone = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomeFax' field</summary>
		public string HomeFax
		{
			get { return this.homeFax; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homeFax");

				this.homeFax = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomeAddress' field</summary>
		public string HomeAddress
		{
			get { return this.homeAddress; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homeAddress");

				this.homeAddress = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'CellPhone' field</summary>
		public string CellPhone
		{
			get { return this.cellPhone; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("cellPhone");

				this.cellPhone = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomeZipCode' field</summary>
		public string HomeZipCode
		{
			get { return this.homeZipCode; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("homeZipCode");

				this.homeZipCode = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'HomeCountryCode' field</summary>
		public ushort HomeCountryCode
		{
			get { return this.homeCountryCode; }
			set { this.homeCountryCode = value; }
		}


		/// <summary>Gets or sets the value of the 'GmtOffset' field</summary>
		public byte GmtOffset
		{
			get { return this.gmtOffset; }
			set { this.gmtOffset = value; }
		}


		/// <summary>Gets or sets the value of the 'PublishPrimaryEMail' field</summary>
		public byte PublishPrimaryEMail
		{
			get { return this.publishPrimaryEMail; }
			set { this.publishPrimaryEMail = value; }
		}
	}
}
