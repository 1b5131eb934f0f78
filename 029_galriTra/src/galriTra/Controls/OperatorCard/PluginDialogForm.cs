using System.Windows.Forms;
using lanvaria.Plugins;

namespace galriTra.Controls.OperatorCard
{
	/// <summary>
	/// The dialog of the operator card that shows a plugin's form: the control the plugin makes
	/// from the xml. It is the dialog form of the plugin query handler while it is open.
	/// </summary>
	public class PluginDialogForm : lanvariaForm
	{
		public PluginDialogForm(PluginLoader loader, string xml)
		{
			Control c = loader.CreateControl(xml);
			if (c != null)
			{
				c.Dock = DockStyle.Fill;
				Controls.Add(c);
			}
			if (PluginQueryHandler.Handler != null) PluginQueryHandler.Handler.RegisterDialogForm(this);
		}
	}
}
