/*
 * Hosts a redirection-rule screen that switches between two modes inside one tab panel. In view
 * mode there is a single tab showing the rule list. In edit mode there are two tabs that edit one
 * selected rule and its subscribers. HeaderChange rebuilds the tabs and selects the first one, and
 * the TabChange handler creates the matching child control on first use, shows it in the container
 * panel and hides the previous one. Picking a rule in the list enters edit mode, while save or
 * cancel returns to the list. Key presses and refresh requests go to whichever child is active.
 */
namespace galriTra.Office.Redirection
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using galriTra.Controls;
	using lanvaria.Objects;

	/// <summary>
	/// Редактор правил переадресации
	/// </summary>
	public class RedirectionControl : UserControl, IClientKeyDown, IClientControl
	{
		#region Private Fields

		private lanvariaTabPanel tabPanel;
		private Panel pnlContainer;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True while the rule list is shown; false while m_RedirectRule is being edited.
		/// </summary>
		private bool m_ViewMode = true;
		private UserRedirectionView redirectView = null;
		private RedirectionRuleEditor redirectRuleEditor = null;
        private RedirectionAbonents redirectAbonents = null;
		private UserControl m_ActiveControl = null;
		private CRedirectRule m_RedirectRule = null;
		/// <summary>
		/// Each editor is handed the rule only once per edit session, so moving between the two
		/// tabs does not reload the rule over unsaved edits; save and cancel reset both flags.
		/// </summary>
		private bool m_Loaded1 = false;
		private bool m_Loaded2 = false;
		private EColorGroup m_ColorGroup = EColorGroup.MainForm;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Редактор правил переадресации
		/// </summary>
		public RedirectionControl()
		{
			InitializeComponent();

			SetLanguage();

			// Replaces the designer colour with the colour configured for the main-form colour
			// group.
			this.tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			// Starts in view mode with the rule list tab.
			HeaderChange(true);
		}

		#endregion

		#region Protected

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#endregion

		#region Private

		private void InitializeComponent()
		{
			this.tabPanel = new lanvariaTabPanel();
			this.pnlContainer = new Panel();
			this.SuspendLayout();
			this.tabPanel.ActiveTabIndex = -1;
			this.tabPanel.BackColor = Color.FromArgb(152, 192, 109);
			this.tabPanel.Caption = "#Переадресация";
			this.tabPanel.Dock = DockStyle.Top;
			this.tabPanel.Location = new Point(0, 0);
			this.tabPanel.Name = "tabPanel";
			this.tabPanel.Size = new Size(640, 84);
			this.tabPanel.TabIndex = 0;
			this.tabPanel.TabChange += new System.EventHandler(tabPanel_TabChange);
			this.pnlContainer.Dock = DockStyle.Fill;
			this.pnlContainer.Location = new Point(0, 84);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new Size(640, 396);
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
			this.tabPanel.Caption = lanvaria.Objects.Lang.Get("cli.modules.office.redirect.tab.header", "Переадресация");
		}

		#endregion

		private void tabPanel_TabChange(object sender, System.EventArgs e)
		{
			// The previous control is remembered so it can be hidden once the new one is chosen.
			UserControl oldControl = this.m_ActiveControl;
			this.m_ActiveControl = null;

			if (this.m_ViewMode)
			{
				if (this.redirectView == null)
				{
					this.redirectView = new UserRedirectionView();
					this.redirectView.Visible = false;
					this.redirectView.ModifyRedirectRule += new RedirectRuleEventHandler(redirectView_ModifyRedirectRule);
					this.redirectView.Dock = DockStyle.Fill;
					this.redirectView.Parent = this.pnlContainer;
				}
				this.m_ActiveControl = this.redirectView;
				this.redirectView.RefreshData();
			}
			else
			{
				// In edit mode, tab 0 is the rule editor and any other index is the subscribers
				// editor.
				if (this.tabPanel.ActiveTabIndex == 0)
				{
					if (this.redirectRuleEditor == null)
					{
						this.redirectRuleEditor = new RedirectionRuleEditor();
						this.redirectRuleEditor.CancelClick += new System.EventHandler(redirectRuleEditor_CancelClick);
						this.redirectRuleEditor.SaveRedirectRule += new System.EventHandler(redirectRuleEditor_SaveRedirectRule);
						this.redirectRuleEditor.Dock = DockStyle.Fill;
						this.redirectRuleEditor.Parent = this.pnlContainer;
					}

					if (!m_Loaded1)
					{
						this.redirectRuleEditor.RedirectRule = this.m_RedirectRule;
						m_Loaded1 = true;
					}

					this.m_ActiveControl = this.redirectRuleEditor;
				}
				else
				{
                    if (this.redirectAbonents == null)
                    {
                        this.redirectAbonents = new RedirectionAbonents();
                        // Both editors share the same cancel and save handlers, so either one ends
                        // the whole edit session.
                        this.redirectAbonents.CancelClick += new System.EventHandler(redirectRuleEditor_CancelClick);
                        this.redirectAbonents.SaveRedirectRule += new System.EventHandler(redirectRuleEditor_SaveRedirectRule);
                        this.redirectAbonents.Dock = DockStyle.Fill;
                        this.redirectAbonents.Parent = this.pnlContainer;
                    }

					if (!m_Loaded2)
					{
                        this.redirectAbonents.RedirectRule = this.m_RedirectRule;
						m_Loaded2 = true;
					}

                    this.m_ActiveControl = this.redirectAbonents;
				}
			}

			// When the same control stays active, for example re-selecting the only view-mode tab,
			// it is neither shown nor hidden.
			if (this.m_ActiveControl != oldControl)
			{
			    if (this.m_ActiveControl != null)
				{
				    this.m_ActiveControl.Show();
				}

				if (oldControl != null)
				{
					oldControl.Hide();
				}
			}
		}

		private void HeaderChange(bool viewMode)
		{
			string caption = "";

			// Old tabs are removed first, so the tab count always matches the mode: one in view
			// mode, two in edit mode.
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
			// The rule is stored before the tabs are rebuilt, so the editors can receive it when
			// they are first shown.
			this.m_RedirectRule = redirectRule;
			this.HeaderChange(false);
		}

		private void redirectRuleEditor_CancelClick(object sender, System.EventArgs e)
		{
			this.HeaderChange(true);
			this.m_Loaded1 = false;
			this.m_Loaded2 = false;
		}

		private void redirectRuleEditor_SaveRedirectRule(object sender, System.EventArgs e)
		{
			// With no rule selected, nothing is applied or saved, but the screen still returns to
			// the list.
			if (this.m_RedirectRule != null)
			{
				this.redirectRuleEditor.ApplyChanges();
                // The subscribers editor exists only if its tab was opened at some point, so it is
                // applied only when it has been created.
                if (this.redirectAbonents != null)
                {
                    this.redirectAbonents.ApplyChanges();
                }
				// The rule is saved only after both editors have applied their changes.
				ClientStatic.CP.Redirect_SaveRule(this.m_RedirectRule);
			}
			this.HeaderChange(true);
			this.m_Loaded1 = false;
			this.m_Loaded2 = false;
		}

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			// Forwarded only when the active child handles main-form keys itself.
			IClientKeyDown ctrl = this.m_ActiveControl as IClientKeyDown;
			if (ctrl != null)
			{
				ctrl.KeyDownFromMainForm(e);
			}
			ctrl = null;
		}

		#endregion

		#region IClientControl Members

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

		#endregion

		#region IgalriTraRedirectState Members

		public void RedirectStateChanged()
		{
			if (this.m_ActiveControl is UserRedirectionView && this.m_ActiveControl.Visible)
			{
				// The refresh is queued with BeginInvoke on the form's thread, so this method can
				// be called from another thread without touching controls directly.
				this.FindForm().BeginInvoke(new MethodInvoker((this.m_ActiveControl as UserRedirectionView).RefreshData));
			}
		}

		#endregion
	}
}
