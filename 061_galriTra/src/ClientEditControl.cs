/*
 * Shows one of three client views (the editor, the journal or the history) in a panel above a
 * Save/Cancel button bar, and reports the button presses to the owner through two custom events.
 * Each view is created on first request, docked into the panel and then kept, so switching only
 * shows one view and hides the other. Setting ClientInfo records whether the client changed, and
 * the next time the editor is shown that resets the history view. The owner must set ClientInfo
 * before showing the journal or history, because both read its Id.
 */
namespace galriTra
{
	using lanvaria;
	using lanvaria.Objects;
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using galriTra.Controls;
	using lanvaria.Client;
	using galriTra.Classes;
	using galriTra.Controls.OFilter;

	public class ClientEditControl : System.Windows.Forms.UserControl, IClientKeyDown
	{
		private lanvariaButtonBar ButtonBar;
		private System.Windows.Forms.Panel pnlContainer;

		public lanvariaTabPanel tabPanel = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Applied to the button bar in the constructor so its colours match the rest of the client
		/// screens.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.Yellow;
		private ClientEdit clientEdit = null;
		private ClientsHistoryControl clientHistory = null;
		private ClientJournalControl clientJournal = null;
		private UserControl m_ActiveControl = null;
		CClientInfo m_ClientInfo = null;
		/// <summary>
		/// Set by the ClientInfo setter and consumed once by ShowControl case 0, which resets the
		/// history view and then clears it.
		/// </summary>
		private bool m_FirstLoad = false;


		public ClientEditControl()
		{
			InitializeComponent();

			SetLanguage();

			string s = "";

			s = Lang.Get("cli.buttons.save", "Сохранить");
			ButtonBar.RightButtons.Add(new ButtonProperty(s, "F2", Keys.F2, 1));
			s = Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new ButtonProperty(s, "Esc", Keys.Escape, 2));
			ButtonBar.ColorGroup = m_ColorGroup;

		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(640, 421);
            this.pnlContainer.TabIndex = 1;
            // 
            // ClientEditControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.ButtonBar);
            this.Name = "ClientEditControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Language
		private void SetLanguage() 
		{
			
			
		}
		#endregion
		#region Events

		#region EventHandlers properties
		/// <summary>
		/// Backing delegates for the custom event accessors below; they are null with no
		/// subscribers, which DoSave and DoCancel check before invoking.
		/// </summary>
		private System.EventHandler m_CancelClick = null;
		private System.EventHandler m_SaveClick = null;
		#endregion
		#region custom events

		public event System.EventHandler ClientEditCancelClick 
		{
			add 
			{
				m_CancelClick  = (System.EventHandler)System.Delegate.Combine(m_CancelClick, value);
			}
			remove 
			{
				m_CancelClick  = (System.EventHandler)System.Delegate.Remove(m_CancelClick, value);
			}
		}

		public event System.EventHandler ClientEditSaveClick 
		{
			add 
			{
				m_SaveClick  = (System.EventHandler)System.Delegate.Combine(m_SaveClick, value);
			}
			remove 
			{
				m_SaveClick  = (System.EventHandler)System.Delegate.Remove(m_SaveClick, value);
			}
		}
		#endregion
		#endregion
		#region Properties

		public CClientInfo ClientInfo
		{
			get
			{
				return m_ClientInfo;
			}
			set
			{
				// Starts true and is narrowed only when both the old and the new client are
				// non-null: the same Id gives false, so history edits survive reopening that
				// client, while a different Id gives true; a null on either side leaves it true.
				m_FirstLoad = true;
				if (value != null && m_ClientInfo != null) 
					m_FirstLoad = (m_ClientInfo.Id != value.Id);
				m_ClientInfo = value;
			}


		}

		#endregion


		
		#region Control Events

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Tag values other than 1 and 2 are ignored.
			switch ((int) Tag)
			{
				case 1:  //save
					DoSave();
					break;
				case 2:  //cancel here
					DoCancel();
					break;
			}
		}
		#endregion
		#region Do's
		private void DoSave()
		{
			// With no save subscriber nothing happens, not even validation; when CheckClient fails
			// the first tab is activated, which needs tabPanel assigned by the owner.
			if (m_SaveClick != null)
				if (clientEdit.CheckClient())
				{
					// Assigned through the property rather than the field, so m_FirstLoad is
					// recomputed against the edited client before handlers read ClientInfo.
					ClientInfo = clientEdit.ClientInfo;
					m_SaveClick(null, System.EventArgs.Empty);
					if( clientHistory != null )
						clientHistory.SaveChanges();
					
					// Cleared after the event and the history commit, which leaves the control
					// empty until the owner supplies the next client.
					m_ClientInfo = null;
				}
				else
					tabPanel.ActiveTabIndex = 0;
		}

		private void DoCancel()
		{
			if (m_CancelClick != null)
				m_CancelClick(null, System.EventArgs.Empty);
			// The client is cleared whether or not anyone handles the cancel event.
			m_ClientInfo = null;
		}
		#endregion

		#region public
		public void ShowClientData()
		{
			ShowControl(0);
		}

		public void ShowClientJournal()
		{
			ShowControl(1);
		}
		
		public void ShowClientHistory()
		{
			ShowControl(2);
		}
		#endregion
		#region Private
		/// <summary>
		/// Takes 0 for the editor, 1 for the journal or 2 for the history; any other value leaves
		/// no active view, so the previous view is hidden and nothing is shown.
		/// </summary>
		private void ShowControl(int control)
		{
			UserControl prevControl = m_ActiveControl;
			m_ActiveControl = null;

			switch (control)
			{
				case 0:
					if (clientEdit == null) //0
					{
						clientEdit = new ClientEdit();
						clientEdit.Dock = DockStyle.Fill;
						clientEdit.Parent = pnlContainer;
					}
					m_ActiveControl = clientEdit;
					// The editor receives the current client every time it is shown, including
					// null.
					clientEdit.ClientInfo = m_ClientInfo;
					if( clientHistory != null )
						if( m_FirstLoad )
						{
							clientHistory.ResetData();
							m_FirstLoad = false;
						}
					break;
				case 1:
					if (clientJournal == null) //1
					{
						clientJournal = new ClientJournalControl();
						clientJournal.Dock = DockStyle.Fill;
						clientJournal.Parent = pnlContainer;
					}
					m_ActiveControl = clientJournal;
					// Reads m_ClientInfo.Id directly, so a client must be set before the journal
					// or history is shown.
					clientJournal.ClientId = m_ClientInfo.Id;
					break;
				case 2:
					if (clientHistory == null) // 2
					{
						clientHistory = new ClientsHistoryControl();
						clientHistory.Dock = DockStyle.Fill;
						clientHistory.Parent = pnlContainer;
					}
					m_ActiveControl = clientHistory;
					clientHistory.ClientId = m_ClientInfo.Id;
					break;
			}


			// Requesting the view that is already active toggles nothing; otherwise the new view
			// is shown before the old one is hidden.
			if (m_ActiveControl != prevControl)
			{
				if (m_ActiveControl != null)
				{
					m_ActiveControl.Show();
				}

				if (prevControl != null)
				{
					prevControl.Hide();
				}
			}
		}
		#endregion


		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		#endregion
	}
}
