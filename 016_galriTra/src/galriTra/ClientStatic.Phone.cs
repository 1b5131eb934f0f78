using System.Windows.Forms;

namespace galriTra
{
	public static partial class ClientStatic
	{
		/// <summary>
		/// The outermost control holding ctrl (its form, when it is on one): the control whose
		/// handle marshals work from other threads to the window's thread.
		/// </summary>
		public static Control GetParentCtrl(Control ctrl)
		{
			Control c = ctrl;
			while (c.Parent != null) c = c.Parent;
			return c;
		}
	}
}
