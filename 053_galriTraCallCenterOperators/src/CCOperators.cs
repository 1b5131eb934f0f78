/*
 * Hosts call-center operator pages under a tab header, switching between a one-tab operator list
 * and a three-tab editor (card, status, information) for a single operator. The list's
 * ModifyOperator event stores the chosen operator and switches to edit mode. The Save or Cancel
 * event of any editor page switches back to list mode; Save also applies the card's changes and
 * saves its operator through ClientStatic.CP. Pages are created on first selection, parented to a
 * fill-docked panel and reused. Show, hide and key-down calls from the host go only to the active
 * page, and only if it implements the matching interface.
 */
namespace galriTra.CallCenter.Operators
{
    using lanvaria;
    using lanvaria.Objects;
    using galriTra.Controls;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    public class CCOperators : UserControl, IClientKeyDown, IClientControl
    {
        private Container components = null;
        /// <summary>
        /// Index into ClientColors.c_MainColor; the constructor uses it to pick the tab panel's
        /// background color.
        /// </summary>
        private int m_ColorScheme = 1;
        /// <summary>
        /// The page currently shown in pnlContainer; null until the first tab change.
        /// </summary>
        private UserControl m_ActiveControl = null;
        private CCOperatorsView operatorsView = null;
        private CCOperatorCard operatorCard = null;
        private CCOperatorStatus operatorStatus = null;
        private galriTra.CallCenter.Operators.Controls.InformationPage operatorInfo = null;
        /// <summary>
        /// True shows the operator list tab; false shows the three editor tabs.
        /// </summary>
        private bool m_ViewMode = true;
        /// <summary>
        /// Operator received from the list; it is assigned again to each editor page whenever that
        /// page is selected, so all three pages work on the same object.
        /// </summary>
        private CCallCenterOperator m_Operator = null;
        /// <summary>
        /// Prefix for language keys, so "tab.header" is looked up as
        /// "cli.modules.cc.operators.tab.header".
        /// </summary>
        private string m_LangPref = "cli.modules.cc.operators.";
        private Panel pnlContainer;
        private lanvariaTabPanel tabPanel;

        public CCOperators()
        {
            // Must run first because SetLanguage and ChangeHeader both use tabPanel.
            this.InitializeComponent();
            this.SetLanguage();
            this.ChangeHeader();
            // Replaces the IndianRed background set in InitializeComponent.
            this.tabPanel.BackColor = ClientColors.c_MainColor[this.m_ColorScheme];
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing && (this.components != null)))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the tab strip for the current mode and selects the first tab. In list mode
        /// there is one tab; in edit mode there are three, with indexes 0, 1 and 2 matching the
        /// cases in tabPanel_TabChange.
        /// </summary>
        private void ChangeHeader()
        {
            string str = "";
            this.tabPanel.ClearTabs();
            if (this.m_ViewMode)
            {
                this.tabPanel.Caption = Lang.Get((this.m_LangPref + "tab.header"), "Операторы");
                str = Lang.Get((this.m_LangPref + "tab.operators"), "Операторы");
                this.tabPanel.AddTab(str);
            }
            else
            {
                this.tabPanel.Caption = Lang.Get((this.m_LangPref + "tab.editheader"), "Редактирование оператора");
                str = Lang.Get((this.m_LangPref + "tab.card"), "Карточка");
                this.tabPanel.AddTab(str);
                str = Lang.Get((this.m_LangPref + "tab.state"), "Статус");
                this.tabPanel.AddTab(str);
                str = Lang.Get((this.m_LangPref + "tab.info"), "Информация");
                this.tabPanel.AddTab(str);
            }
            this.tabPanel.ActiveTabIndex = 0;
        }

        public void ClientHide()
        {
            // Does nothing when no page is active or the page does not implement IClientControl.
            IClientControl control = this.m_ActiveControl as IClientControl;
            if (control != null)
            {
                control.ClientHide();
            }
            control = null;
        }

        public void ClientShow()
        {
            IClientControl control = this.m_ActiveControl as IClientControl;
            if (control != null)
            {
                control.ClientShow();
            }
            control = null;
        }

        /// <summary>
        /// Stacks a 640-pixel-wide tab panel, docked to the top and 0x54 pixels high, above a
        /// container panel that fills the rest of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabPanel = new lanvariaTabPanel();
            this.pnlContainer = new Panel();
            base.SuspendLayout();
            this.tabPanel.ActiveTabIndex = -1;
            this.tabPanel.BackColor = Color.IndianRed;
            this.tabPanel.Caption = "#Операторы";
            this.tabPanel.Dock = DockStyle.Top;
            this.tabPanel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.tabPanel.Location = new Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new Size(640, 0x54);
            this.tabPanel.TabIndex = 0;
            this.tabPanel.TabChange += new EventHandler(this.tabPanel_TabChange);
            this.pnlContainer.Dock = DockStyle.Fill;
            this.pnlContainer.Location = new Point(0, 0x54);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new Size(640, 0x18c);
            this.pnlContainer.TabIndex = 2;
            this.BackColor = Color.White;
            base.Controls.Add(this.pnlContainer);
            base.Controls.Add(this.tabPanel);
            base.Name = "CCOperators";
            base.Size = new Size(640, 480);
            base.ResumeLayout(false);
        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            IClientKeyDown keys = this.m_ActiveControl as IClientKeyDown;
            if (keys != null)
            {
                keys.KeyDownFromMainForm(e);
            }
            keys = null;
        }

        /// <summary>
        /// Returns to list mode without calling ApplyChanges or saving.
        /// </summary>
        private void operatorCard_CancelClick(object sender, EventArgs e)
        {
            this.m_ViewMode = true;
            this.ChangeHeader();
        }

        private void operatorCard_SaveClick(object sender, EventArgs e)
        {
            this.m_ViewMode = true;
            // Changes are applied to the card's operator before it is passed to
            // CC_Users_SaveOperator. This happens whichever page raised the event, because the
            // status and information pages use the same handler.
            this.operatorCard.ApplyChanges();
            ClientStatic.CP.CC_Users_SaveOperator(this.operatorCard.Operator);
            this.ChangeHeader();
        }

        private void operatorsView_ModifyOperator(CCallCenterOperator cOperator)
        {
            // Stores the operator before ChangeHeader, so the editor pages can receive it when
            // they are selected.
            this.m_Operator = cOperator;
            this.m_ViewMode = false;
            this.ChangeHeader();
        }

        private void SetLanguage()
        {
            // Sets only the caption; ChangeHeader rebuilds the tabs and sets the caption again.
            this.tabPanel.Caption = lanvaria.Objects.Lang.Get((this.m_LangPref + "tab.header"), "Операторы");
        }

        /// <summary>
        /// Keeps the previous page and picks the new one from the mode and, in edit mode, from the
        /// active tab index. Any index other than 0, 1 or 2 leaves no active page, so the previous
        /// page is hidden.
        /// </summary>
        private void tabPanel_TabChange(object sender, EventArgs e)
        {
            UserControl control = this.m_ActiveControl;
            this.m_ActiveControl = null;
            if (this.m_ViewMode)
            {
                if (this.operatorsView == null)
                {
                    this.operatorsView = new CCOperatorsView();
                    this.operatorsView.ModifyOperator += new CCOperatorEventHandler(this.operatorsView_ModifyOperator);
                    this.operatorsView.Dock = DockStyle.Fill;
                    this.operatorsView.Parent = this.pnlContainer;
                }
                this.m_ActiveControl = this.operatorsView;
            }
            else
            {
                switch (this.tabPanel.ActiveTabIndex)
                {
                    case 0:
                        if (this.operatorCard == null)
                        {
                            this.operatorCard = new CCOperatorCard();
                            this.operatorCard.SaveClick += new EventHandler(this.operatorCard_SaveClick);
                            this.operatorCard.CancelClick += new EventHandler(this.operatorCard_CancelClick);
                            this.operatorCard.Dock = DockStyle.Fill;
                            this.operatorCard.Parent = this.pnlContainer;
                        }
                        // A reused card still gets the current operator here.
                        this.operatorCard.Operator = this.m_Operator;
                        this.m_ActiveControl = this.operatorCard;
                        break;

                    case 1:
                        if (this.operatorStatus == null)
                        {
                            this.operatorStatus = new CCOperatorStatus();
                            this.operatorStatus.SaveClick += new EventHandler(this.operatorCard_SaveClick);
                            this.operatorStatus.CancelClick += new EventHandler(this.operatorCard_CancelClick);
                            this.operatorStatus.Dock = DockStyle.Fill;
                            this.operatorStatus.Parent = this.pnlContainer;
                        }
                        this.operatorStatus.Operator = this.m_Operator;
                        this.m_ActiveControl = this.operatorStatus;
                        break;

                    case 2:
                        if (this.operatorInfo == null)
                        {
                            this.operatorInfo = new galriTra.CallCenter.Operators.Controls.InformationPage();
                            this.operatorInfo.SaveClick += new EventHandler(this.operatorCard_SaveClick);
                            this.operatorInfo.CancelClick += new EventHandler(this.operatorCard_CancelClick);
                            this.operatorInfo.Dock = DockStyle.Fill;
                            this.operatorInfo.Parent = this.pnlContainer;
                        }
                        this.operatorInfo.Operator = this.m_Operator;
                        this.m_ActiveControl = this.operatorInfo;
                        break;
                }
            }
            IClientControl control2 = null;
            // Visibility changes only when the page actually changes. The new page is shown and
            // given ClientShow before the old one gets ClientHide and is hidden, so the container
            // is never left without a visible page when a new one exists.
            if (this.m_ActiveControl != control)
            {
                if (this.m_ActiveControl != null)
                {
                    this.m_ActiveControl.Show();
                    control2 = this.m_ActiveControl as IClientControl;
                    if (control2 != null)
                    {
                        control2.ClientShow();
                    }
                    control2 = null;
                }
                if (control != null)
                {
                    control2 = control as IClientControl;
                    if (control2 != null)
                    {
                        control2.ClientHide();
                    }
                    control2 = null;
                    control.Hide();
                }
            }
        }
        private void ButtonBar_OnButtonPressed(object Tag)
        {
        }
    }
}
