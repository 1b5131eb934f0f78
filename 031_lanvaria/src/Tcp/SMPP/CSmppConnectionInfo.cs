/*
 * Address, port and credentials used to open and bind an SMPP connection.
 */
namespace lanvaria.Tcp.SMPP
{
	public class CSmppConnectionInfo
	{
		public CSmppConnectionInfo()
		{

		}

		public ushort Port;
		public string Login = "";
		public string Password = "";
		public string Address = "";
	}
}
