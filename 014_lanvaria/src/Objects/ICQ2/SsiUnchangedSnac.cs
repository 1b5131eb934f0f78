namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC 0x13/0x0F. It carries nothing beyond the SNAC header, so only the base class reads and
	/// writes it.
	/// </summary>
	public sealed class SsiUnchangedSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x0F;


		/// <summary>Creates a new instance of SsiUnchangedSnac</summary>
		public SsiUnchangedSnac() : base(SnacFamily, SnacType)
		{}


		/// <summary>Creates a new instance of SsiUnchangedSnac</summary>
		public SsiUnchangedSnac(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of SsiUnchangedSnac</summary>
		public SsiUnchangedSnac(byte[] data, int index, int count) : base(data, index, count)
		{}
	}
}
