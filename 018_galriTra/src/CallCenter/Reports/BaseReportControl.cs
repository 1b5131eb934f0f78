/*
 * Hosts three report views under one tab strip, building each view only the first time its tab is
 * picked and docking it to fill BackPanel. The caption and the three tab labels come from
 * Lang.Get, with Russian text as the fallback. tabPanel_TabChange keeps m_ActiveControl pointing
 * at the visible view. ClientShow, ClientHide and MouseWheelFromMainForm pass their calls only to
 * that view, and only when it implements the matching interface.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.CallCenter.Reports
{
	public class BaseReportControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel 
	{
		private System.Windows.Forms.Panel BackPanel;
		private galriTra.Controls.lanvariaTabPanel tabPanel;
		private System.ComponentModel.Container components = null;
	    /// <summary>
	    /// The view now on screen, or null before any tab change has run; every forwarding method
	    /// reads it.
	    /// </summary>
	    private System.Windows.Forms.UserControl m_ActiveControl;

		private static galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Gray;
		public static galriTra.Controls.EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
		}

		private string m_LangPref = "cli.modules.cc.reports.";

		public BaseReportControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			SetLanguage();

			string temp = "";

			// Tabs are added in the order counters, cards, forms, and tabPanel_TabChange maps
			// indexes 0, 1 and 2 to these positions.
			temp = lanvaria.Objects.Lang.Get(m_LangPref + "tab.counters","Счетчики");
			tabPanel.AddTab(temp);

			temp = lanvaria.Objects.Lang.Get(m_LangPref + "tab.cards","Карточки");
			tabPanel.AddTab(temp);

			temp = lanvaria.Objects.Lang.Get(m_LangPref + "tab.forms","Формы");
			tabPanel.AddTab(temp);

			// The designer left the index at -1; setting 0 selects the first tab, but only
			// tabPanel_TabChange builds the counters view.
			tabPanel.ActiveTabIndex = 0;
			tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
			this.BackPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// tabPanel
			// 
			this.tabPanel.ActiveTabIndex = -1;
			this.tabPanel.BackColor = System.Drawing.Color.DarkKhaki;
			this.tabPanel.Caption = "#Отчеты сценариев";
			this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabPanel.Location = new System.Drawing.Point(0, 0);
			this.tabPanel.Name = "tabPanel";
			this.tabPanel.Size = new System.Drawing.Size(616, 84);
			this.tabPanel.TabIndex = 0;
			this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
			// 
			// BackPanel
			// 
			this.BackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.BackPanel.Location = new System.Drawing.Point(0, 84);
			this.BackPanel.Name = "BackPanel";
			this.BackPanel.Size = new System.Drawing.Size(616, 364);
			this.BackPanel.TabIndex = 1;
			// 
			// BaseReportControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.BackPanel);
			this.Controls.Add(this.tabPanel);
			this.Name = "BaseReportControl";
			this.Size = new System.Drawing.Size(616, 448);
			this.ResumeLayout(false);

		}
		#endregion
		private void SetLanguage()
		{
			tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Отчеты сценариев");
		}

		#region Методы интерфейса IClientControl

		public void ClientShow()
		{
			IClientControl activeControl = m_ActiveControl as IClientControl;
			if (activeControl != null) activeControl.ClientShow();
		}

		public void ClientHide()
		{
			IClientControl activeControl = m_ActiveControl as IClientControl;
			if (activeControl != null) activeControl.ClientHide();
		}

		#endregion Методы интерфейса IClientControl

		#region Методы интерфейса IClientKeyDown

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
		}

		#endregion Методы интерфейса IClientKeyDown

		#region CountersControl
        CountersControl counters;
		#endregion CountersControl

		#region CCTaskFilter
	    CCTaskFilter taskFilter;
		#endregion CCTaskFilter

		#region CCTalkStat
	    CCTalkStat talkStat;
		#endregion CCTalkStat

		private void tabPanel_TabChange(object sender, System.EventArgs e)
		{
			// The old view is kept so it can be hidden after the switch. The reset means an index
			// outside 0–2 leaves no view active.
			System.Windows.Forms.UserControl previousControl = m_ActiveControl;
			m_ActiveControl = null;
			switch (tabPanel.ActiveTabIndex)
			{
				case 0:
 					if (counters == null)
					{
						counters = new CountersControl();
						counters.Dock = DockStyle.Fill;
						counters.Parent = BackPanel;
					}
					m_ActiveControl = counters;
					break;
				case 1:
					if (taskFilter == null)
					{
						taskFilter = new CCTaskFilter();
						taskFilter.Dock = DockStyle.Fill;
						taskFilter.Parent = BackPanel;
					}
					m_ActiveControl = taskFilter;
					break;
				case 2:
					if (talkStat == null)
					{
						talkStat = new CCTalkStat();
						// The new view starts hidden and becomes visible only through the Show
						// call below, in the same step as ClientShow.
						talkStat.Hide();
						talkStat.Dock = DockStyle.Fill;
						talkStat.Parent = BackPanel;
					}
					m_ActiveControl = talkStat;
					break;
			}

			// Re-selecting the tab that is already shown does nothing here. Otherwise the order
			// is: ClientHide on the old view, then Show and ClientShow on the new one, then Hide
			// on the old one.
			if (previousControl != m_ActiveControl)
			{
				if (previousControl is IClientControl) ((IClientControl)previousControl).ClientHide();
				if (m_ActiveControl != null) m_ActiveControl.Show();
				if (m_ActiveControl is IClientControl) ((IClientControl)m_ActiveControl).ClientShow();
				if (previousControl != null) previousControl.Hide();
			}
		}

		#region Методы интерфейса IoktellMouseWheel

		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			IoktellMouseWheel activeControl = m_ActiveControl as IoktellMouseWheel;
			if (activeControl != null)
			{
				activeControl.MouseWheelFromMainForm(e);
			}
		}

		#endregion Методы интерфейса IoktellMouseWheel

	}
}
