using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;

using galriTra.Controls;


namespace galriTra
{
	/// <summary>
	/// Summary description for lanvariaOfficeClients.
	/// </summary>
	public class lanvariaOfficeClients : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		#region Variables

		private galriTra.Controls.lanvariaTabPanel Tab;
		private System.Windows.Forms.Panel pnlContainer;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private EColorGroup m_ColorGroup = EColorGroup.Blue;
		private bool m_ViewMode = true;   // если истина - просмотр, если ложь - редактирование

        private ClientView clientView = null;
        private ClientEditControl clientEdit = null;
        private ClientGroupsControl clientGroups =null;
        private UserControl m_ActiveControl = null;
		private CClientInfo m_ClientInfo = null;

		#endregion

		public lanvariaOfficeClients ()
		{
			InitializeComponent();
			SetLanguage();

            // The tabs are built before the first tab is selected, so index 0 exists when it is
            // set.
            ChangeViewMode(true);
			Tab.ActiveTabIndex = 0;

            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
		}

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Tab.Caption = "#Контакты";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(632, 84);
            this.Tab.TabIndex = 0;
            this.Tab.TabChange += new System.EventHandler(this.Tab_TabChange);
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 84);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(632, 404);
            this.pnlContainer.TabIndex = 1;
            // 
            // lanvariaOfficeClients
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.Tab);
            this.Name = "lanvariaOfficeClients";
            this.Size = new System.Drawing.Size(632, 488);
            this.ResumeLayout(false);

        }
		#endregion

		private void SetLanguage()
		{
			// загружаем фразы из языкового файла
			Tab.Caption = Lang.Get ("cli.modules.office.contacts.tab.header","Контакты");
		}

		/// <summary>
		/// смена режимов
		/// </summary>
		/// <param name="viewMode"> true - просмотр, false - редактирование </param>
		private void ChangeViewMode (bool viewMode)
		{
            string caption = "";
            // The flag must be set before the tabs are rebuilt, since Tab_TabChange reads it to
            // pick which control set to use.
            m_ViewMode = viewMode;

            // удаляем все табы
            Tab.ClearTabs();

            // Browse mode has two tabs (0 contacts, 1 groups), edit mode has three (0 data, 1
            // journal, 2 history). The case numbers in Tab_TabChange must follow this order.
            if (viewMode)
            {
                // добавляем табы "Контакты" и "Группы контактов"
                caption = Lang.Get("cli.modules.office.contacts.tab.contacts", "Контакты");
                Tab.AddTab(caption);
                caption = Lang.Get("cli.modules.office.contacts.tab.groups", "Группы контактов");
                Tab.AddTab(caption);
            }
            else
            {
                // добавляем табы "Данные контакта", "Журнал", "История"
                caption = Lang.Get("cli.modules.office.contacts.tab.data", "Данные контакта");
                Tab.AddTab(caption);
                caption = Lang.Get("cli.modules.office.contacts.tab.journal", "Журнал");
                Tab.AddTab(caption);
                caption = Lang.Get("cli.modules.office.contacts.tab.history", "История");
                Tab.AddTab(caption);
            }	
 	        
		}

        private void Tab_TabChange(object sender, EventArgs e)
        {
            // The previous control is kept so that show and hide run only when the active control
            // actually changes. All three edit tabs share clientEdit, so switching between them
            // never hides or reshows it.
            UserControl prev_active = m_ActiveControl;
            m_ActiveControl = null;

            if (m_ViewMode)
            {
                switch (Tab.ActiveTabIndex)
                {
                    case 0: // контакты

                        // Child controls are created once, on first selection, and then reused.
                        // Their state survives switching between tabs and modes.
                        if (clientView == null)
                        {
                            clientView = new ClientView();

                            clientView.Dock = DockStyle.Fill;
                            clientView.Parent = pnlContainer;
                            clientView.ClientEditClick += new OfficeClientsHandler(clientView_ClientEditClick);
                        }

                        m_ActiveControl = clientView;
                        break;

                    case 1: // группы контактов

                        if (clientGroups == null)
                        {
                            clientGroups = new ClientGroupsControl();

                            clientGroups.Dock = DockStyle.Fill;
                            clientGroups.Parent = pnlContainer;
                        }

                        m_ActiveControl = clientGroups;
                        break;
                }
            }
            else
            {
                // редактирование

                if (clientEdit == null)
                {
                    clientEdit = new ClientEditControl();

                    clientEdit.Dock = DockStyle.Fill;
                    clientEdit.Parent = pnlContainer;
                    // The edit control gets the shared tab panel so it can work with the same
                    // tabs.
                    clientEdit.tabPanel = Tab;
                    clientEdit.ClientEditCancelClick += new EventHandler(clientEdit_ClientEditCancelClick);
                    clientEdit.ClientEditSaveClick += new EventHandler(clientEdit_ClientEditSaveClick);
                }

                // The card is handed over on every edit-tab change, so each tab shows the card
                // picked in clientView_ClientEditClick.
                clientEdit.ClientInfo = m_ClientInfo;

                m_ActiveControl = clientEdit;
                // The same control stays active here; only its view changes with the tab index 0,
                // 1 or 2.
                switch (Tab.ActiveTabIndex)
                {
                    case 0: // данные контакта
                        clientEdit.ShowClientData();
                        break;

                    case 1: // журнал
                        clientEdit.ShowClientJournal();
                        break;

                    case 2: // история
                        clientEdit.ShowClientHistory();
                        break;
                }
            }

            // если активный элемент поменялся
            if (m_ActiveControl != prev_active)
            {
                // The new control is shown before the old one is hidden. Each gets ClientShow or
                // ClientHide only if it implements IClientControl.
                if (m_ActiveControl != null)
                {
                    // новый активный контрол
                    m_ActiveControl.Show();

                    if (m_ActiveControl is IClientControl)
                        (m_ActiveControl as IClientControl).ClientShow();
                }

                if (prev_active != null)
                {
                    // прошлый активный контрол
                    if (prev_active is IClientControl)
                        (prev_active as IClientControl).ClientHide();

                    prev_active.Hide();
                }
            }
        }

        /// <summary>
        /// происходит по нажатию клиентом кнопки "Редактировать" в просмотра карточек
        /// </summary>
        /// <param name="clientinfo"> карточка </param>
        private void clientView_ClientEditClick(CClientInfo clientinfo)
        {
            m_ClientInfo = clientinfo;
            
            ChangeViewMode(false);
            
            // The tab index is set only after ChangeViewMode has rebuilt the tabs, so index 0
            // refers to the first edit tab, "contact data".
            Tab.ActiveTabIndex = 0;
        }

        /// <summary>
        /// происходит по нажатию кнопки "Назад" при редактировании карточки клиента
        /// </summary>
        private void clientEdit_ClientEditCancelClick(object sender, EventArgs e)
        {
            ChangeViewMode(true);

            Tab.ActiveTabIndex = 0;
        }
		
        /// <summary>
        /// происходит по нажатию кнопки "Сохранить" при редактировании карточки клиента
        /// </summary>
        private void clientEdit_ClientEditSaveClick(object sender, EventArgs e)
        {
			// вызов к севрер процедуре сохранения клиента
            if (ClientStatic.CP != null)
            {
				// The card is read back from the edit control before saving, because it holds the
				// edited state rather than the one originally passed in.
				m_ClientInfo = clientEdit.ClientInfo;
                try
                {
                    ClientStatic.CP.OfficeClients_Clients_Save(m_ClientInfo);
                }
                catch (Exception ee)
                {
                    // A failed save is logged and reported; the control stays in edit mode so the
                    // edits are kept.
                    ClientStatic.Log("OfficeClients", ee);
                    ClientStatic.Notify.ShowWarning(ee.Message);
                    return;
                }
            }

            // Browse mode is restored even when CP is null and nothing was sent.
            ChangeViewMode(true);

            Tab.ActiveTabIndex = 0;
        }

        #region IClientKeyDown Members

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (m_ActiveControl != null)
            {
                // Keys from the main form go only to the active control, and only if it implements
                // IClientKeyDown.
                IClientKeyDown kf = m_ActiveControl as IClientKeyDown;
                if (kf != null)
                {
                    kf.KeyDownFromMainForm(e);
                    kf = null;
                }
            }
        }

        #endregion

        #region IClientControl Members

        public void ClientShow()
        {
        }

        public void ClientHide()
        {
        }

        #endregion

        public void EditCard(string number, string abonentname)
        {
            // Only the flag is set here; the tabs are not rebuilt. This call reaches clientView
            // directly, so it must already exist, which happens once the contacts tab has been
            // shown.
            m_ViewMode = true;
            Tab.ActiveTabIndex = 0;
            clientView.EditCard(number, abonentname);

        }

    }
    public delegate void OfficeClientsHandler(CClientInfo clientinfo);
    public delegate void ContactTypeSelectHandler(lanvaria.Objects.CClientContactType cct);
}
