using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The setting row with the server's licence key: its serial and owner as the licence the
	/// client holds says, or that no licence is loaded. ReloadInfo reads it anew.
	/// </summary>
	public class KeyControl : UserControl, ISettingItem
	{
		private static string m_LangPref = "cli.modules.admin.settings.sets.key.";
		private readonly lanvariaLabel lblInfo = new lanvariaLabel();

		public event MethodInvoker OnModified;

		public KeyControl(EColorGroup cg)
		{
			lblInfo.Bounds = new Rectangle(0, 4, 460, 40);
			Controls.Add(lblInfo);
			Size = new Size(460, 48);
			ReloadInfo();
		}

		public void ReloadInfo()
		{
			LXmlFile lic = ClientStatic.CurrentLic;
			lblInfo.Text = lic == null
				? Lang.Get(m_LangPref + "nolicense", "Лицензия не загружена")
				: String.Format(Lang.Get(m_LangPref + "info", "Ключ: {0}"), lic.Registration.GeneralProductCode);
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
