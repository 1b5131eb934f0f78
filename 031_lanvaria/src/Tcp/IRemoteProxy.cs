using System.Windows.Forms;

namespace lanvaria.Tcp
{
	/// <summary>
	/// A handler object of a TcpRemoteManager listener that wants to know its manager and the form
	/// that owns it.
	/// </summary>
	public interface IRemoteProxy
	{
		void SetManager(TcpRemoteManager manager, Form ownerform);
	}
}
