using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The dialog before the logs are packed: the text to look for in them (empty: all of them)
	/// and the folder the archive is saved to. IsSelected tells that OK was pressed.
	/// </summary>
	public class LogQueryForm : PropertyForm
	{
		private static string m_LangPref = "cli.modules.admin.settings.logobtainer.";
		private readonly TextBox txtQuery = new TextBox();
		private readonly TextBox txtFolder = new TextBox();

		public LogQueryForm(EColorGroup cg)
		{
			Text = Tab.Caption = Lang.Get(m_LangPref + "querytitle", "Сборка логов");
			Tab.AddTab(Text);
			Tab.ActiveTabIndex = 0;
			lanvariaLabel l1 = new lanvariaLabel() { Text = Lang.Get(m_LangPref + "querytext", "Искать текст (пусто — все записи):"), Bounds = new Rectangle(16, 16, 440, 16) };
			txtQuery.Bounds = new Rectangle(16, 36, 440, 20);
			lanvariaLabel l2 = new lanvariaLabel() { Text = Lang.Get(m_LangPref + "destination", "Папка для архива:"), Bounds = new Rectangle(16, 68, 440, 16) };
			txtFolder.Bounds = new Rectangle(16, 88, 440, 20);
			txtFolder.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LanvariaLogs");
			MainPanel.Controls.AddRange(new Control[] { l1, txtQuery, l2, txtFolder });
		}

		public string QueryText
		{
			get { return txtQuery.Text; }
			set { txtQuery.Text = value ?? ""; }
		}

		public string DestinationPath
		{
			get { return txtFolder.Text.Trim(); }
			set { txtFolder.Text = value ?? ""; }
		}
	}
}
