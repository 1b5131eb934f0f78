namespace lanvaria.Tcp
{
	/// <summary>
	/// Summary description for CDataPacket.
	/// </summary>
	public class CDataPacket
	{
		/// <summary>
		/// Milliseconds of the system timer since the last restart.
		/// </summary>
		public uint		TickArrive; //< Дата прихода пакета (в милисекундах системного таймера с предыдущего перезапуска)
		public int		PacketNum;  //< Номер пакета
		public int		PacketSize; //< Размер пакета
		public long QueryNum;
		public byte[] Bytes;

		public CDataPacket()
		{
		}
	}
}
