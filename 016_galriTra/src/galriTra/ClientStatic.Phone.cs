using System.Drawing;
using System.Windows.Forms;

namespace galriTra
{
	public static partial class ClientStatic
	{
		/// <summary>Centred and near-centred text without ellipsis (the phone panel's parts).</summary>
		public static readonly StringFormat SF_CenterCenter = SF(StringAlignment.Center, StringAlignment.Center, false);
		public static readonly StringFormat SF_NearCenter = SF(StringAlignment.Near, StringAlignment.Center, false);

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
