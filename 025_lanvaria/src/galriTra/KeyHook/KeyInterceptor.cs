using System.Windows.Forms;

namespace lanvaria.KeyHook
{
	/// <summary>
	/// The client's global keyboard hook: the phone layer (PhoneAUX) hands it the procedure that
	/// receives the keys pressed while another window has the focus.
	/// </summary>
	public class KeyInterceptor
	{
		/// <summary>Receives a key caught by the hook.</summary>
		public delegate void KeyProc(Keys keys);
	}
}
