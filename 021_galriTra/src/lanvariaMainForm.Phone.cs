using System.Windows.Forms;
using galriTra.Controls;

namespace galriTra
{
	public partial class lanvariaMainForm
	{
		/// <summary>The phone panel of the window, or null when the workplace has no softphone.</summary>
		public PhoneVisualControl PhonePanel { get; private set; }

		/// <summary>Adds the phone panel at the window's right when the phone layer is loaded (LoginForm: a SIP-phone workplace).</summary>
		private void AddPhonePanel()
		{
			if (!ClientStatic.HALClientSvcLoaded) return;
			PhonePanel = new PhoneVisualControl();
			PhonePanel.Dock = DockStyle.Right;
			Controls.Add(PhonePanel);
		}
	}
}
