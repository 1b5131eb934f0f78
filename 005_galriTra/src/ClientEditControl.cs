using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra.Controls;

using lanvaria;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// Host control for one customer card: data, journal and history views share one panel, with
	/// Save (F2) and Cancel (Esc) buttons at the bottom.
	/// </summary>
	public class ClientEditControl : System.Windows.Forms.UserControl, IClientKeyDown
	{
		#region Переменные класса
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private System.Windows.Forms.Panel pnlContainer;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.EColorGroup m_ColorGroup;
		private ClientEdit clientEdit;
		private ClientsHistoryControl clientHistory = null;
		private ClientJournalControl clientJournal = null;
		private System.Windows.Forms.UserControl m_ActiveControl = null;
		private lanvaria.Objects.CClientInfo m_ClientInfo;
		private bool m_FirstLoad = false;
		private bool m_CardChanged = false;

		public galriTra.Controls.lanvariaTabPanel tabPanel;
		#endregion // Переменные класса

		#region Инициализирующие методы
		public ClientEditControl()
		{
			// Вызов метода инициализации дизайнера
			InitializeComponent();
			// Установка языковых настроек
			SetLanguage();
			// Установка кнопок
			string buttonText = "";
			// Сохранить
			buttonText = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(buttonText, "F2",Keys.F2,1));
			// Отмена
			buttonText = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(buttonText, "Esc", Keys.Escape, 2));
			// Цветовой блок
			ButtonBar.ColorGroup = m_ColorGroup;
		}
	
		/// <summary>
		/// Очистка ресурса
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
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
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
		#endregion

		#endregion // Инициализирующие методы

		#region Эвенты конфигурации
		private void SetLanguage()
		{
		}
		#endregion // Эвенты конфигурации
		
		#region Эвенты компонентов
		public event EventHandler ClientEditCancelClick;
		public event EventHandler ClientEditSaveClick;

		/// <summary>
		/// Информация о клиенте
		/// </summary>
		public lanvaria.Objects.CClientInfo	ClientInfo
		{
			get{return m_ClientInfo;}
			// m_FirstLoad ends up false only when both the old and new values are non-null and
			// have the same Id. Assigning null, assigning over null, or switching customer sets it
			// true, so the history view is reset on the next data view.
			// Another card object (or any card after a save or cancel) is loaded into the data view
			// on its next show; the same card handed again on a tab change keeps the typed values.
			set 
			{
				m_FirstLoad = true;

				if (value != null && m_ClientInfo != null)
					m_FirstLoad = (m_ClientInfo.Id != value.Id);
				
				if (value != m_ClientInfo)
					m_CardChanged = true;
				m_ClientInfo = value;
			}
		}
		#endregion // Эвенты компонентов
		
		#region Обработчики событий компонентов
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// The tags match the last argument of the ButtonProperty calls in the constructor.
			switch((int)Tag)
			{
				case 1: //Сохранить 
					DoSave();
					break;
				case 2: //Cancel 
					DoCancel();
					break;
			}

		}
		/// <summary>
		/// Nothing happens, not even validation, unless a handler is attached to
		/// ClientEditSaveClick. clientEdit is created by ShowControl(0), so the data view must have
		/// been shown before saving.
		/// </summary>
		private void DoSave()
		{
			if(ClientEditSaveClick != null)
			{
				if(clientEdit.CheckClient())
				{
					// Goes through the setter, so m_FirstLoad is updated. Handlers read the saved
					// card from ClientInfo during the event, before it is cleared below.
					ClientInfo = clientEdit.ClientInfo;
					ClientEditSaveClick(null,EventArgs.Empty);
					if(clientHistory != null)
					{
						clientHistory.SaveChanges();
					}
					// Cleared once the owner has left the edit (it hides this control after a
					// successful save), so the next assigned client always counts as a first load.
					// After a failed save the edit goes on and keeps its typed values.
					if(!Visible)
						m_ClientInfo = null;
				}
				else
				{
					// Validation failed, so the first tab is brought forward for correction.
					// tabPanel is public and must be set by the owner before Save is pressed.
					tabPanel.ActiveTabIndex = 0;
				}
			}
		}
		private void DoCancel()
		{
			if(ClientEditCancelClick != null)
			{
				ClientEditCancelClick(null,EventArgs.Empty);
			}
			// Cleared even when no handler is attached.
			m_ClientInfo = null;
		}
		#endregion // Обработчики событий компонентов

		#region Методы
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

		/// <summary>
		/// Views are created lazily and kept, so each is built once and then only shown or hidden.
		/// The journal and history cases read m_ClientInfo.Id, so ClientInfo must be set before
		/// they are shown.
		/// </summary>
		private void ShowControl(int control)
		{
			System.Windows.Forms.UserControl oldActiveControl = m_ActiveControl;
			m_ActiveControl = null;

			switch(control)
			{
				case 0: // Данные клиента
					if(clientEdit == null)
					{
						clientEdit = new ClientEdit();
						clientEdit.Dock = System.Windows.Forms.DockStyle.Fill;
						clientEdit.Parent = pnlContainer;
					}
					m_ActiveControl = clientEdit;
					if (m_CardChanged)
					{
						clientEdit.ClientInfo = m_ClientInfo;
						m_CardChanged = false;
					}
					// The reset happens only if the history view already exists. Otherwise the
					// flag stays set until one does.
					if (clientHistory != null && m_FirstLoad)
					{
						clientHistory.ResetData();
						m_FirstLoad = false;
					}
					break;
				case 1: // Журнал
					if(clientJournal == null)
					{
						clientJournal = new ClientJournalControl();
						clientJournal.Dock = System.Windows.Forms.DockStyle.Fill;
						clientJournal.Parent = pnlContainer;
					}
					m_ActiveControl = clientJournal;
					clientJournal.ClientId = m_ClientInfo.Id;
					break;
				case 2: // История
					if(clientHistory == null)
					{
						clientHistory = new ClientsHistoryControl();
						clientHistory.Dock = System.Windows.Forms.DockStyle.Fill;
						clientHistory.Parent = pnlContainer;
					}
					m_ActiveControl = clientHistory;
					clientHistory.ClientId = m_ClientInfo.Id;
					break;
			}
			// Если меняем вид - отображаем
			if(m_ActiveControl != oldActiveControl)
			{
				if(m_ActiveControl != null)
				{
					m_ActiveControl.Show();
				}
				if(oldActiveControl != null)
				{
					oldActiveControl.Hide();
				}
			}
		}

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}
		#endregion

		#endregion // Методы
	}
}
