using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC 0x13/0x0E. The body is a plain list of network-order ushort result codes with no count
	/// prefix.
	/// </summary>
	public sealed class SsiAckSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x0E;

		private SsiAckSnacResult[] results;


		/// <summary>Creates a new instance of SsiAckSnac</summary>
		public SsiAckSnac(SsiAckSnacResult[] results) : base(SnacFamily, SnacType)
		{
			this.Results = results;
		}


		/// <summary>Creates a new instance of SsiAckSnac</summary>
		public SsiAckSnac(byte[] data) : this(data, 0, data.Length)
		{}


		/// <summary>Creates a new instance of SsiAckSnac</summary>
		public SsiAckSnac(byte[] data, int index, int count) 
			: base(data, index, count)
		{
			int pos = index + base.GetByteLength();

			// The result count is the remaining bytes divided by two, rounded down. Example: 5
			// bytes after the header give 2 results, and the last byte is ignored.
			this.results = new SsiAckSnacResult[(count + index - pos)/2];
			for(int i = 0; i < this.results.Length; i++) 
			{
				this.results[i] = (SsiAckSnacResult)NetworkBitConverter.ToUInt16(data, pos);
				pos += sizeof(UInt16);
			}
		}


		/// <summary>Returns the length of this object</summary>
		public override int GetByteLength()
		{
			// Each result takes exactly 2 bytes, so the length is the header plus twice the number
			// of results.
			return base.GetByteLength() + this.results.Length * sizeof(UInt16);
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);
			foreach(SsiAckSnacResult result in this.results)
				stream.Write(NetworkBitConverter.GetBytes((ushort)result), 0, sizeof(ushort));
		}


		/// <summary>Gets or sets the value of the 'Results' field</summary>
		public SsiAckSnacResult[] Results
		{
			get { return this.results; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("results");

				this.results = value; 
			}
		}
	}
}
