using System.Windows.Forms;

namespace galriTra
{
	/// <summary>The main window of a session, as the start runs it.</summary>
	public interface IoktellMainForm
	{
		/// <summary>Raised once the window is shown and its screens are placed.</summary>
		event MethodInvoker ApplicationStarted;
		/// <summary>The code the start hands to the starter when the window closes (0 end, 1 restart).</summary>
		int ReturnCode { get; set; }
	}

	/// <summary>A screen that takes the key releases the main window receives.</summary>
	public interface IgalriTraKeyUp
	{
		void KeyUpFromMainForm(KeyEventArgs e);
	}

	/// <summary>A screen that takes the mouse wheel turns the main window receives.</summary>
	public interface IoktellMouseWheel
	{
		void MouseWheelFromMainForm(MouseEventArgs e);
	}
}
