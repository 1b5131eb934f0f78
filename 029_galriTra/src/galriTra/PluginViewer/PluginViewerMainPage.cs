using System.Windows.Forms;
using lanvaria.Plugins;

namespace galriTra.PluginViewer
{
	/// <summary>
	/// The screen of a plugin module: the control the plugin makes from the xml. It is the module
	/// control of the plugin query handler.
	/// </summary>
	public class PluginViewerMainPage : UserControl, IClientControl
	{
		public PluginViewerMainPage(PluginLoader loader, string xml)
		{
			Control c = loader.CreateControl(xml);
			if (c != null)
			{
				c.Dock = DockStyle.Fill;
				Controls.Add(c);
			}
			if (PluginQueryHandler.Handler != null) PluginQueryHandler.Handler.RegisterModuleControl(this);
		}

		public void ClientShow()
		{
			if (PluginQueryHandler.Handler != null) PluginQueryHandler.Handler.RegisterModuleControl(this);
		}

		public void ClientHide()
		{
		}
	}
}
