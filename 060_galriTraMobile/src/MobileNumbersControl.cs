/*
 * Hosts a tab strip with three tabs above a MobileStatControl that fills the rest of the control.
 * The tab strip only selects; MobileStatControl.ShowTab receives the active index whenever the tab
 * changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;


namespace galriTra.Mobile
{
	public class MobileNumbersControl : UserControl
	{
		#region Designer members
		private galriTra.Controls.lanvariaTabPanel lanvariaTabPanel;
		private MobileStatControl mobileStatControl;
		private System.ComponentModel.Container components = null;

		#endregion
		/// <summary>
		/// Index into ClientColors.c_MainColor, used for the tab panel background.
		/// </summary>
		private int ColorSheme	= 3;

		private string m_LangPref = "cli.modules.admin.mobile.";

		
		public MobileNumbersControl()
		{
			InitializeComponent();
			this.SetLanguage();
			string LangString = "";
			LangString = Lang.Get(m_LangPref+"tab.journal","Журнал");
			lanvariaTabPanel.AddTab(LangString);
			LangString = Lang.Get(m_LangPref+"tab.diagrams","Диаграммы");
			lanvariaTabPanel.AddTab(LangString);
			LangString = Lang.Get(m_LangPref+"tab.report","Отчет");
			lanvariaTabPanel.AddTab(LangString);
			lanvariaTabPanel.BackColor = ClientColors.c_MainColor[ColorSheme];
			// The designer leaves the index at -1; the first tab is selected only after all three
			// tabs are added.
			lanvariaTabPanel.ActiveTabIndex	= 0;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lanvariaTabPanel = new galriTra.Controls.lanvariaTabPanel();
			this.mobileStatControl	= new MobileStatControl();
			this.SuspendLayout();

			this.lanvariaTabPanel.ActiveTabIndex = -1;
			this.lanvariaTabPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.lanvariaTabPanel.Caption = "#Мобильная статистика";
			this.lanvariaTabPanel.Dock			= DockStyle.Top;
			this.lanvariaTabPanel.Location		= new System.Drawing.Point(0, 0);
			this.lanvariaTabPanel.Name			= "lanvariaTabPanel";
			this.lanvariaTabPanel.Size			= new System.Drawing.Size(720, 84);
			this.lanvariaTabPanel.TabIndex		= 0;
			this.lanvariaTabPanel.TabChange		+= new EventHandler(lanvariaTabPanel_TabChange);


			this.mobileStatControl.BackColor	= Color.White;
			this.mobileStatControl.Dock			= DockStyle.Fill;
			this.mobileStatControl.Location		= new System.Drawing.Point(0, 84);
			this.mobileStatControl.Name			= "mobileStatControl";
			this.mobileStatControl.Size			= new System.Drawing.Size(720, 492);
			this.mobileStatControl.TabIndex		= 1;

			this.BackColor						= System.Drawing.Color.White;
			this.Controls.Add(this.mobileStatControl);
			this.Controls.Add(this.lanvariaTabPanel);
			this.Name							= "MobileNumbersControl";
			this.Size							= new System.Drawing.Size(720, 576);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			this.lanvariaTabPanel.Caption = Lang.Get(m_LangPref+"tab.headerstat","Мобильная статистика");
		}

		private void lanvariaTabPanel_TabChange(object sender, EventArgs e)
		{
			// Indexes follow the order the tabs were added: 0 journal, 1 diagrams, 2 report.
			mobileStatControl.ShowTab(lanvariaTabPanel.ActiveTabIndex);
		}
	}
}
