using System.Windows.Forms;
using lanvaria.Localize;


namespace galriTra.Admin.Workplaces.Sub{
	/// <summary>
	/// Ping callback
	/// </summary>
	public delegate bool PingHandler(string address);

	/// <summary>
	/// Ping result
	/// </summary>
	public delegate void PingResultHandler(object[] pingInfo);
}
