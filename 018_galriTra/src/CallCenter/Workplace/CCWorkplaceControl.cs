using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.CallCenter.Workplace.Controls;

namespace galriTra.CallCenter.Workplace
{
	/// <summary>
	/// The operator's own call-centre workplace (right ViewCallCenterWorkplace): the summary, state
	/// and timetable pages on tabs, each handed the logged-in user's operator record.
	/// </summary>
	public class CCWorkplaceControl : UserControl, IClientControl, IClientKeyDown
	{
		private const EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;
		private string m_LangPref = "cli.modules.cc.workplace.";
		private lanvariaTabPanel tabPanel;
		private Panel pnlContainer;
		private UserControl[] m_Pages;
		private UserControl m_Active;

		public CCWorkplaceControl()
		{
			pnlContainer = new Panel();
			pnlContainer.Dock = DockStyle.Fill;
			tabPanel = new lanvariaTabPanel();
			tabPanel.Dock = DockStyle.Top;
			tabPanel.Size = new Size(640, 84);
			tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Рабочее место оператора");
			tabPanel.AddTab(Lang.Get(m_LangPref + "tab.summary", "Сводка"));
			tabPanel.AddTab(Lang.Get(m_LangPref + "tab.state", "Статус"));
			tabPanel.AddTab(Lang.Get(m_LangPref + "tab.timetable", "Расписание"));
			tabPanel.TabChange += new EventHandler(tabPanel_TabChange);
			BackColor = Color.White;
			Controls.Add(pnlContainer);
			Controls.Add(tabPanel);

			m_Pages = new UserControl[] { new InformationPage(m_ColorGroup), new StatePage(m_ColorGroup), new TimetablePage(m_ColorGroup) };
			foreach (UserControl p in m_Pages)
			{
				p.Dock = DockStyle.Fill;
				p.Visible = false;
				p.Parent = pnlContainer;
			}
		}

		/// <summary>The logged-in user's operator record as the server lists the operators, or null.</summary>
		private static CCallCenterOperator FindOwnOperator()
		{
			CallCenterGroupItemCollection groups;
			CallCenterOperatorItemCollection operators;
			ClientStatic.CP.CC_GetOperatorsAndGroups(out groups, out operators);
			return operators.GetById(ClientStatic.User.ID);
		}

		private void tabPanel_TabChange(object sender, EventArgs e)
		{
			int i = tabPanel.ActiveTabIndex;
			ShowPage(i >= 0 && i < m_Pages.Length ? m_Pages[i] : null);
		}

		private void ShowPage(UserControl page)
		{
			if (page == m_Active) return;
			if (m_Active != null)
			{
				((IClientControl)m_Active).ClientHide();
				m_Active.Hide();
			}
			m_Active = page;
			if (page != null)
			{
				page.Show();
				((IClientControl)page).ClientShow();
			}
		}

		public void ClientShow()
		{
			try
			{
				CCallCenterOperator op = FindOwnOperator();
				foreach (ICCWorkplaceControl p in m_Pages) p.Operator = op;
			}
			catch (Exception ex)
			{
				ClientStatic.Log("CCWorkplace", ex);
			}
			if (m_Active == null)
			{
				if (tabPanel.ActiveTabIndex != 0) tabPanel.ActiveTabIndex = 0;
				else ShowPage(m_Pages[0]);
			}
			else ((IClientControl)m_Active).ClientShow();
		}

		public void ClientHide()
		{
			if (m_Active != null) ((IClientControl)m_Active).ClientHide();
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (m_Active != null) ((IClientKeyDown)m_Active).KeyDownFromMainForm(e);
		}
	}
}
