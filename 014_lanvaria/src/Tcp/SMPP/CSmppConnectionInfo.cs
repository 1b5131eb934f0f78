/*
 * Plain holder for port, login, password and address, with strings defaulting to empty.
 */
namespace lanvaria.Tcp.SMPP
{
	public class CSmppConnectionInfo
	{
		public ushort Port;
		public string Login="";
		public string Password="";
		public string Address="";
	}
}
