using System.Windows.Forms;
using System.Drawing.Design;


namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for ButtonPressedEventArgs.
	/// </summary>
	public class ButtonPressedEventArgs
	{
		/// <summary>
		/// The button argument is not stored.
		/// </summary>
		public ButtonPressedEventArgs(EditorButton button) {
		}
	}
}
