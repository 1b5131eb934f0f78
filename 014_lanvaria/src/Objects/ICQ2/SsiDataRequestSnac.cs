namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC 0x13/0x04. It carries nothing beyond the SNAC header, so only the base class reads and
	/// writes it.
	/// </summary>
	public sealed class SsiDataRequestSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x04;


		/// <summary>Creates a new instance of SsiDataRequestSnac</summary>
		public SsiDataRequestSnac() : base(SnacFamily, SnacType)
		{}


		/// <summary>Creates a new instance of SsiDataRequestSnac</summary>
		public SsiDataRequestSnac(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of SsiDataRequestSnac</summary>
		public SsiDataRequestSnac(byte[] data, int index, int count) : base(data, index, count)
		{}
	}
}
