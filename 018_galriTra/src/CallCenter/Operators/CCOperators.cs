/*
 * Hosts the call-centre operator screens under a tab panel, switching between a single-tab list of
 * operators and a three-tab editor for one operator. The shared flag m_ViewMode picks the mode:
 * ChangeHeader rebuilds the tab captions from it, and tabPanel_TabChange picks the child page from
 * it and the active tab index. Choosing an operator in the list stores it and enters edit mode.
 * Save or Cancel on any edit page returns to list mode. Keys and show/hide calls from the host are
 * passed on to whichever child page is active.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;

using galriTra;
using galriTra.Controls;
using galriTra.CallCenter;
using galriTra.CallCenter.Operators;
using galriTra.CallCenter.Operators.Controls;

namespace galriTra.CallCenter.Operators
{
	public class CCOperators : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		private lanvariaTabPanel tabPanel;
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// The child page now shown in pnlContainer. It is null until the tab handler picks one,
		/// and it is the target for forwarded keys and show/hide calls.
		/// </summary>
		private UserControl m_ActiveControl = null;

		private CCOperatorsView operatorsView = null;
		private CCOperatorCard operatorCard = null;
		private CCOperatorStatus operatorStatus = null;
		private InformationPage operatorInfo = null;

		private System.Windows.Forms.Panel pnlContainer;
		
		private lanvaria.Objects.CCallCenterOperator m_Operator = null;

		/// <summary>
		/// Index into ClientColors.c_MainColor. The constructor uses it to replace the designer's
		/// IndianRed tab panel background.
		/// </summary>
		private int m_ColorScheme = 1;

		/// <summary>
		/// True shows the operator list, false shows the Card, Status and Info edit tabs.
		/// </summary>
		private bool m_ViewMode = true;

		/// <summary>
		/// Prefix for Lang keys; for example, "tab.card" is looked up as
		/// "cli.modules.cc.operators.tab.card", with the Russian text as the fallback.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.operators.";

		public CCOperators()
		{
			InitializeComponent();

			// These calls follow InitializeComponent because both use tabPanel, which it creates.
			SetLanguage();
			ChangeHeader();

			this.tabPanel.BackColor = ClientColors.c_MainColor[m_ColorScheme];
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			this.tabPanel.ActiveTabIndex = -1;
			this.tabPanel.BackColor = System.Drawing.Color.IndianRed;
			this.tabPanel.Caption = "#Операторы";
			this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.tabPanel.Location = new System.Drawing.Point(0, 0);
			this.tabPanel.Name = "tabPanel";
			this.tabPanel.Size = new System.Drawing.Size(640, 84);
			this.tabPanel.TabIndex = 0;
			this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 84);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(640, 396);
			this.pnlContainer.TabIndex = 2;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlContainer);
			this.Controls.Add(this.tabPanel);
			this.Name = "CCOperators";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}

		private void SetLanguage()
		{
			this.tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Операторы");
		}

		/// <summary>
		/// Each page is created the first time it is needed, parented to pnlContainer, and then
		/// reused. Edit pages get m_Operator assigned again on every switch, so they always show
		/// the operator most recently chosen in the list.
		/// </summary>
		private void tabPanel_TabChange(object sender, System.EventArgs e)
		{
			UserControl prevControl = m_ActiveControl;
			m_ActiveControl = null;

			if (m_ViewMode)
			{
				if (this.operatorsView == null)
				{
					this.operatorsView = new CCOperatorsView();
					this.operatorsView.ModifyOperator += new CCOperatorEventHandler(this.operatorsView_ModifyOperator);
					this.operatorsView.Dock = System.Windows.Forms.DockStyle.Fill;
					this.operatorsView.Parent = this.pnlContainer;
				}

				m_ActiveControl = this.operatorsView;
			}
			else
			{
				// A tab index outside 0 to 2 leaves m_ActiveControl null, so the previous page is
				// hidden and no page is shown.
				switch (tabPanel.ActiveTabIndex)
				{
					case 0:
						if (this.operatorCard == null)
						{
							this.operatorCard = new CCOperatorCard();
							this.operatorCard.SaveClick += new EventHandler(this.operatorCard_SaveClick);
							this.operatorCard.CancelClick += new EventHandler(this.operatorCard_CancelClick);
							this.operatorCard.Dock = System.Windows.Forms.DockStyle.Fill;
							this.operatorCard.Parent = this.pnlContainer;
						}

						this.operatorCard.Operator = this.m_Operator;
						m_ActiveControl = this.operatorCard;
						break;
					case 1:
						if (this.operatorStatus == null)
						{
							this.operatorStatus = new CCOperatorStatus();
							this.operatorStatus.SaveClick += new EventHandler(this.operatorCard_SaveClick);
							this.operatorStatus.CancelClick += new EventHandler(this.operatorCard_CancelClick);
							this.operatorStatus.Dock = System.Windows.Forms.DockStyle.Fill;
							this.operatorStatus.Parent = this.pnlContainer;
						}

						this.operatorStatus.Operator = this.m_Operator;
						m_ActiveControl = this.operatorStatus;
						break;
					case 2:
						if (this.operatorInfo == null)
						{
							this.operatorInfo = new InformationPage();
							this.operatorInfo.SaveClick += new EventHandler(this.operatorCard_SaveClick);
							this.operatorInfo.CancelClick += new EventHandler(this.operatorCard_CancelClick);
							this.operatorInfo.Dock = System.Windows.Forms.DockStyle.Fill;
							this.operatorInfo.Parent = this.pnlContainer;
						}

						this.operatorInfo.Operator = this.m_Operator;
						m_ActiveControl = this.operatorInfo;
						break;
				}

			}
			IClientControl ctrl = null;

			// The new page is shown before the old one is hidden. If the same page is chosen
			// again, no Show, Hide, ClientShow or ClientHide calls are made.
			if (m_ActiveControl != prevControl)
			{
				if (m_ActiveControl != null)
				{
					m_ActiveControl.Show();
					ctrl = m_ActiveControl as IClientControl;
					if (ctrl != null)
						ctrl.ClientShow();
					ctrl = null;
				}

				if (prevControl != null)
				{
					ctrl = prevControl as IClientControl;
					if (ctrl != null)
						ctrl.ClientHide();
					ctrl = null;

					prevControl.Hide();
				}
			}


		}

		private void ChangeHeader()
		{
			string sTab = "";
			tabPanel.ClearTabs();

			if (m_ViewMode)
			{
				tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Операторы");
				
				sTab = Lang.Get(m_LangPref + "tab.operators", "Операторы");
				tabPanel.AddTab(sTab);
			}
			else
			{
				tabPanel.Caption = Lang.Get(m_LangPref + "tab.editheader", "Редактирование оператора");
				
				sTab = Lang.Get(m_LangPref + "tab.card", "Карточка");
				tabPanel.AddTab(sTab);

				sTab = Lang.Get(m_LangPref + "tab.state", "Статус");
				tabPanel.AddTab(sTab);

				sTab = Lang.Get(m_LangPref + "tab.info", "Информация");
				tabPanel.AddTab(sTab);
			}

			// Starts each rebuilt tab set on its first tab: the list in view mode, the Card in
			// edit mode.
			tabPanel.ActiveTabIndex = 0;
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			IClientKeyDown ctrl = m_ActiveControl as IClientKeyDown;
			if (ctrl != null)
				ctrl.KeyDownFromMainForm(e);
		}

		/// <summary>
		/// Raised by the list view. It keeps the chosen operator for the edit pages and rebuilds
		/// the tabs for edit mode.
		/// </summary>
		private void operatorsView_ModifyOperator(lanvaria.Objects.CCallCenterOperator cOperator)
		{
			m_Operator = cOperator;
			m_ViewMode = false;

			ChangeHeader();
		}

		private void operatorCard_CancelClick(object sender, EventArgs e)
		{
			m_ViewMode = true;

			ChangeHeader();
		}

		/// <summary>
		/// The card, status and info pages all share this handler. The changes are applied and
		/// saved through operatorCard and its Operator before the tabs are rebuilt for list mode.
		/// </summary>
		private void operatorCard_SaveClick(object sender, EventArgs e)
		{
			m_ViewMode = true;

			this.operatorCard.ApplyChanges();
			ClientStatic.CP.CC_Users_SaveOperator(operatorCard.Operator);

			ChangeHeader();
		}

		#region IClientControl Members

		/// <summary>
		/// Passes the host's show and hide notices on to the active child page only, if it
		/// implements IClientControl.
		/// </summary>
		public void ClientShow()
		{
			IClientControl ctrl = m_ActiveControl as IClientControl;
			if (ctrl != null)
				ctrl.ClientShow();
		}

		public void ClientHide()
		{
			IClientControl ctrl = m_ActiveControl as IClientControl;
			if (ctrl != null)
				ctrl.ClientHide();

		}

		#endregion

		private void ButtonBar_OnButtonPressed(object Tag)
		{
		}

	}
}
