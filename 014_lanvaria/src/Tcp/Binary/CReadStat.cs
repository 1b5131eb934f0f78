/*
 * Plain holder of unsigned read counters and tick values, all starting at zero, with no logic of
 * its own.
 */
namespace lanvaria.Tcp.Binary
{
	/// <summary>
	/// Summary description for CReadStat.
	/// </summary>
	public class CReadStat
	{
		public	uint lastcleartick=0;
		public	uint lasttick=0;
		public	uint logtick=0;
		public	uint lastsockcnt=0;

		public	uint lastbytes=0;
		public	uint lastparts=0;
		public	uint lastpackets=0;
		public	uint lastlog=0;

		public	uint readbytes=0;
		public	uint readpackets=0;
	}
}
