/*
 * Hosts a redirection module that switches one container panel between a list of rules and a
 * two-page rule editor (a rule page and an abonents page). Choosing a rule in the list stores it
 * and rebuilds the tab header in edit mode. Each tab change creates the needed child control on
 * first use, hands it the shared rule once per edit session and swaps which child is visible.
 * Cancel or save returns to view mode and clears the per-session flags; save first lets both pages
 * write into the rule and then passes it to ClientStatic.CP.Redirect_SaveRule.
 */
namespace galriTra.Office.Redirection
{
    using lanvaria.Objects;
    using galriTra.Controls;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class RedirectionControl : UserControl, IClientKeyDown, IClientControl
    {
        private lanvariaTabPanel tabPanel;
        private Panel pnlContainer;
        private Container components;
        private UserRedirectionView redirectView;
        private RedirectionRuleEditor redirectRuleEditor;
        private RedirectionAbonents redirectAbonents;
        private UserControl m_ActiveControl;
        private CRedirectRule m_RedirectRule;
        /// <summary>
        /// True while the single rules tab with the list is shown; false while the rule and
        /// abonents tabs are shown.
        /// </summary>
        private bool m_ViewMode = true;
        /// <summary>
        /// Tells whether the rule page and the abonents page (the next field) have been given
        /// m_RedirectRule in the current edit session; cancel and save reset both.
        /// </summary>
        private bool m_Loaded1;
        private bool m_Loaded2;
        private EColorGroup m_ColorGroup;

        public RedirectionControl()
        {
            this.InitializeComponent();
            this.SetLanguage();
            // Replaces the designer colour with the entry of ClientColors.c_MainColor chosen by
            // the colour group's numeric value.
            this.tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            // Starts in view mode with only the rules tab.
            this.HeaderChange(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tabPanel = new lanvariaTabPanel();
            this.pnlContainer = new Panel();
            this.SuspendLayout();
            this.tabPanel.ActiveTabIndex = -1;
            this.tabPanel.BackColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.tabPanel.Caption = "#Переадресация";
            this.tabPanel.Dock = DockStyle.Top;
            this.tabPanel.Location = new Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new Size(640, 0x54);
            this.tabPanel.TabIndex = 0;
            this.tabPanel.TabChange += new EventHandler(this.tabPanel_TabChange);
            this.pnlContainer.Dock = DockStyle.Fill;
            this.pnlContainer.Location = new Point(0, 0x54);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new Size(640, 0x18c);
            this.pnlContainer.TabIndex = 1;
            this.BackColor = Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "RedirectionControl";
            this.Size = new Size(640, 480);
            this.ResumeLayout(false);
        }

        private void SetLanguage()
        {
            this.tabPanel.Caption = Lang.Get("cli.modules.office.redirect.tab.header", "Переадресация");
        }

        private void tabPanel_TabChange(object sender, EventArgs e)
        {
            // Keeps the previously active child so it can be hidden after the new one is chosen;
            // m_ActiveControl stays null until a branch sets it.
            UserControl additional = this.m_ActiveControl;
            this.m_ActiveControl = null;
            // In view mode the tab index is not checked, because only one tab exists.
            if (this.m_ViewMode)
            {
                if (this.redirectView == null)
                {
                    this.redirectView = new UserRedirectionView();
                    // Created hidden so it appears only through the Show call at the end of this
                    // handler.
                    this.redirectView.Visible = false;
                    this.redirectView.ModifyRedirectRule += new RedirectRuleEventHandler(this.redirectView_ModifyRedirectRule);
                    this.redirectView.Dock = DockStyle.Fill;
                    this.redirectView.Parent = this.pnlContainer;
                }
                this.m_ActiveControl = this.redirectView;
                // The list is reloaded every time this tab becomes active, for example on
                // returning from a save.
                this.redirectView.RefreshData();
            }
            else if (this.tabPanel.ActiveTabIndex == 0)
            {
                if (this.redirectRuleEditor == null)
                {
                    this.redirectRuleEditor = new RedirectionRuleEditor();
                    this.redirectRuleEditor.CancelClick += new EventHandler(this.redirectRuleEditor_CancelClick);
                    this.redirectRuleEditor.SaveRedirectRule += new EventHandler(this.redirectRuleEditor_SaveRedirectRule);
                    this.redirectRuleEditor.Dock = DockStyle.Fill;
                    this.redirectRuleEditor.Parent = this.pnlContainer;
                }
                // The rule is handed over once per edit session, so moving back and forth between
                // the Rule and Abonents tabs does not assign it again.
                if (!this.m_Loaded1)
                {
                    this.redirectRuleEditor.RedirectRule = this.m_RedirectRule;
                    this.m_Loaded1 = true;
                }
                this.m_ActiveControl = this.redirectRuleEditor;
            }
            else
            {
                if (this.redirectAbonents == null)
                {
                    this.redirectAbonents = new RedirectionAbonents();
                    // Uses the same cancel and save handlers as the rule page, so either page ends
                    // the edit session in the same way.
                    this.redirectAbonents.CancelClick += new EventHandler(this.redirectRuleEditor_CancelClick);
                    this.redirectAbonents.SaveRedirectRule += new EventHandler(this.redirectRuleEditor_SaveRedirectRule);
                    this.redirectAbonents.Dock = DockStyle.Fill;
                    this.redirectAbonents.Parent = this.pnlContainer;
                }
                if (!this.m_Loaded2)
                {
                    this.redirectAbonents.RedirectRule = this.m_RedirectRule;
                    this.m_Loaded2 = true;
                }
                this.m_ActiveControl = this.redirectAbonents;
            }
            // Nothing is toggled when the same child stays active. Otherwise the new child is
            // shown before the old one is hidden.
            if (!ReferenceEquals(this.m_ActiveControl, additional))
            {
                if (this.m_ActiveControl != null)
                {
                    this.m_ActiveControl.Show();
                }
                if (additional != null)
                {
                    additional.Hide();
                }
            }
        }

        private void HeaderChange(bool viewMode)
        {
            string caption = "";
            // The tabs are rebuilt on every mode change: one tab in view mode, two in edit mode.
            this.tabPanel.ClearTabs();
            this.m_ViewMode = viewMode;
            if (viewMode)
            {
                caption = Lang.Get("cli.modules.office.redirect.tab.rules", "Правила");
                this.tabPanel.AddTab(caption);
            }
            else
            {
                caption = Lang.Get("cli.modules.office.redirect.tab.rule", "Правило");
                this.tabPanel.AddTab(caption);
                caption = Lang.Get("cli.modules.office.redirect.tab.abonents", "Абоненты");
                this.tabPanel.AddTab(caption);
            }
            this.tabPanel.ActiveTabIndex = 0;
        }

        private void redirectView_ModifyRedirectRule(CRedirectRule redirectRule)
        {
            // Stored before the header switches to edit mode, so the tab change handler can pass
            // it to the editor pages.
            this.m_RedirectRule = redirectRule;
            this.HeaderChange(false);
        }

        private void redirectRuleEditor_CancelClick(object sender, EventArgs e)
        {
            this.HeaderChange(true);
            // With the flags cleared, the next edit session loads whichever rule is chosen then.
            this.m_Loaded1 = false;
            this.m_Loaded2 = false;
        }

        private void redirectRuleEditor_SaveRedirectRule(object sender, EventArgs e)
        {
            // With no rule, nothing is applied or sent, but the control still returns to view
            // mode.
            if (this.m_RedirectRule != null)
            {
                // Both pages write into the same m_RedirectRule before it is sent. The Abonents
                // page is applied only if its tab was opened in this edit session.
                this.redirectRuleEditor.ApplyChanges();
                if (this.redirectAbonents != null && this.m_Loaded2)
                {
                    this.redirectAbonents.ApplyChanges();
                }
                ClientStatic.CP.Redirect_SaveRule(this.m_RedirectRule);
            }
            this.HeaderChange(true);
            this.m_Loaded1 = false;
            this.m_Loaded2 = false;
        }

        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            // Keys go only to a child that implements IClientKeyDown; otherwise they are dropped.
            if (this.m_ActiveControl is IClientKeyDown)
            {
                (this.m_ActiveControl as IClientKeyDown).KeyDownFromMainForm(e);
            }
        }

        public void ClientShow()
        {
            // Refreshes only when the rule list is the active child and is visible.
            if (this.m_ActiveControl is UserRedirectionView && this.m_ActiveControl.Visible)
            {
                (this.m_ActiveControl as UserRedirectionView).RefreshData();
            }
        }

        public void ClientHide()
        {
        }

        public void RedirectStateChanged()
        {
            if (this.m_ActiveControl is UserRedirectionView && this.m_ActiveControl.Visible)
            {
                // BeginInvoke queues the refresh on the form's UI thread instead of running it
                // here, so this notification may come from another thread.
                this.FindForm().BeginInvoke(new MethodInvoker((this.m_ActiveControl as UserRedirectionView).RefreshData));
            }
        }
    }
}
