/*
 * Hosts a project property editor: a button bar with Save (F2) and Cancel (Esc) sits under a
 * panel, and SelectTab creates one of two child pages in that panel on first use and shows it. The
 * Project setter hands the project to whichever pages already exist, and pages created later
 * receive it when they are built. Save lets each existing page write its edits into the project
 * and then raises OnCloseEditor with it, while Cancel raises it with null. Show, hide and key
 * events are forwarded to the current page, and keys reach the button bar only if the page leaves
 * them unhandled.
 */
namespace galriTra.CallCenter.Projects
{
    using System.Drawing;
    using System.Windows.Forms;
    using galriTra;
    using galriTra.Controls;
    using lanvaria;
    using lanvaria.Objects;
    using lanvaria.Service.TaskManagerSpace;
	using galriTra.CallCenter.Projects.Controls;

    /// <summary>
    /// Signature of OnCloseEditor: it receives the edited project on Save and null on Cancel.
    /// </summary>
    public delegate void ProjectEditInvoker(TaskProject tp);

    public class CCProjectProperties : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
    {
        /// <summary>
        /// Save and Cancel act only when a handler is attached; with no subscriber, Save does not
        /// even copy the pages' edits into the project.
        /// </summary>
        public event ProjectEditInvoker OnCloseEditor;

        galriTra.Controls.lanvariaButtonBar ButtonBar;
		System.Windows.Forms.Panel MainPanel;

        private System.ComponentModel.Container components = null;

        private TaskProject m_Project;
        private galriTra.CallCenter.Projects.Controls.CCProjectBaseProps m_BaseProps = null;
		private galriTra.CallCenter.Projects.Controls.CCProjectUResults m_UResults = null;
		/// <summary>
		/// Page currently shown in MainPanel; it stays null until SelectTab is called with index 0
		/// or 1.
		/// </summary>
		private Control m_CurrentControl = null;
        private EColorGroup m_ColorGroup = EColorGroup.Green;
        private string m_LangPref = "cli.modules.cc.projects.";

        public CCProjectProperties()
        {
            this.InitializeComponent();
            this.SetLanguage();

            string label;

            label = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
            // The last argument is the tag passed back to ButtonBar_OnButtonPressed: 1 means Save
            // and 2 means Cancel.
            ButtonBar.RightButtons.Add(new ButtonProperty(label, "F2", Keys.F2, 1));
            label = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add(new ButtonProperty(label, "Esc", Keys.Escape, 2));
            ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);

            // Runs after InitializeComponent, so it replaces the designer's Red colour group with
            // Green.
            ButtonBar.ColorGroup = m_ColorGroup;
        }

        protected override void Dispose(bool disposing) 
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Location = new System.Drawing.Point(0, 373);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Size = new System.Drawing.Size(616, 59);
            this.ButtonBar.TabIndex = 0;
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(616, 373);
            this.MainPanel.TabIndex = 1;
            // 
            // CCProjectProperties
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "CCProjectProperties";
			this.Size = new System.Drawing.Size(616, 432);
			this.ResumeLayout(false);
		}

		private void SetLanguage()
		{ }

		public TaskProject Project
		{
			get
			{
				return m_Project;
			}
			set
			{
				// Pages not yet created are skipped here; SelectTab passes m_Project to them when
				// it builds them.
				m_Project = value;
				if(m_BaseProps != null)
				{
					m_BaseProps.Project = m_Project;
				}
				if(m_UResults != null)
				{
					m_UResults.Project = m_Project;
				}
			}
		}

		private void SwitchControls(Control newcontrol)
		{
			// SelectTab leaves newcontrol null for any index other than 0 or 1, so such calls, and
			// reselecting the visible page, change nothing.
			if(newcontrol == null || newcontrol == m_CurrentControl)
				return;
			// The new page is shown and notified before the old one is hidden and notified.
			newcontrol.Show();
			if(newcontrol is IClientControl)
				(newcontrol as IClientControl).ClientShow();
			if(m_CurrentControl != null)
			{
				if(m_CurrentControl is IClientControl)
					(m_CurrentControl as IClientControl).ClientHide();
				m_CurrentControl.Hide();
			}
			m_CurrentControl = newcontrol;
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch( (int)Tag )
			{
				case 1: //Save
				{
					if(OnCloseEditor != null)
					{
						// Each page writes into the same project object before the event hands it
						// on; a page that was never opened is not asked.
						if(m_BaseProps != null)
							m_BaseProps.FillProjectBySelected(ref m_Project);
                        if(m_UResults != null)
                            m_UResults.FillProjectBySelected(ref m_Project);
						OnCloseEditor(m_Project);
					}
					break;
				}
				case 2: //Cancel
				{
					if(OnCloseEditor != null)
					{
						OnCloseEditor(null);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Index 0 is the base properties page and 1 is CCProjectUResults; each is built once,
		/// docked into MainPanel and kept for later switches.
		/// </summary>
		public void SelectTab(int index)
		{
			Control newControl = null;
			switch(index)
			{
				case 0: 
				{
					if(m_BaseProps == null)
					{
						m_BaseProps = new CCProjectBaseProps();
						m_BaseProps.Dock = DockStyle.Fill;
						m_BaseProps.Visible = true;
						m_BaseProps.Parent = MainPanel;
						m_BaseProps.Project = m_Project;
					}
					newControl = m_BaseProps;
					break;
				}
				case 1:
				{
					if(m_UResults == null)
					{
						m_UResults = new CCProjectUResults();
						m_UResults.Dock = DockStyle.Fill;
						m_UResults.Visible = true;
						m_UResults.Parent = MainPanel;
						m_UResults.Project = m_Project;
					}
					newControl = m_UResults;
					break;
				}
			}
			SwitchControls(newControl);
		}

		#region IClientControl Members

		public void ClientShow()
		{
			if(m_CurrentControl is IClientControl)
				(m_CurrentControl as IClientControl).ClientShow();
		}

		public void ClientHide()
		{
			if(m_CurrentControl is IClientControl)
				(m_CurrentControl as IClientControl).ClientHide();
		}

		#endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if(m_CurrentControl is IClientKeyDown)
				(m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
			// The page gets the key first; F2 or Esc reach the button bar only if the page has not
			// marked them handled.
			if(!e.Handled)
				ButtonBar.KeyDownFromMainForm(e);
		}
		#endregion
    }
}
