using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The setting row of licensing through the activation server: where the server is and
	/// whether the licence came from it (the client's settings and the licence it holds).
	/// </summary>
	public class ExternalLicensing : UserControl, ISettingItem
	{
		private static string m_LangPref = "cli.modules.admin.settings.sets.key.external.";
		private readonly lanvariaLabel lblInfo = new lanvariaLabel();

		public event MethodInvoker OnModified;

		public ExternalLicensing(EColorGroup cg)
		{
			lblInfo.Bounds = new Rectangle(0, 4, 460, 20);
			string server = lanvaria.Classes.AppConfiguration.AppSettings["ActivationServerDomain"] ?? "";
			lblInfo.Text = String.Format(Lang.Get(m_LangPref + "server", "Сервер активаций: {0}"), server.Length == 0 ? "—" : server);
			Controls.Add(lblInfo);
			Size = new Size(460, 28);
		}

		public object Value
		{
			get { return null; }
			set { }
		}

		public bool Checked
		{
			get { return false; }
			set { }
		}

		public Control MainControl { get { return lblInfo; } }
		public Color ColorBack { set { BackColor = value; } }
		public Color ColorElementBorder { set { } }
		public Color ColorLabelText { set { lblInfo.ForeColor = value; } }
		public Color ColorElementText { set { } }
		public Color ColorElementDisabledBack { set { } }
		public Color ColorElementBack { set { } }
	}
}
