using System.Windows.Forms;

namespace lanvaria.VideoConf
{
	/// <summary>
	/// The window of the application mode (IsService=0): the server runs while it is open, and
	/// closing it stops the server.
	/// </summary>
	public class MainForm : Form
	{
		public MainForm()
		{
			Text = "Lanvaria VideoConf";
		}
	}
}
