/*
 * Shows client groups in an editable grid and lets the user add, rename, change the category of
 * and delete them. RefreshData fetches the groups from ClientStatic.CP, wraps each one in a
 * CClientGroupOneRow kept in alRows, and binds that list to the grid; it runs on Load and each
 * time the control becomes visible. Grid edits write straight into the wrapped group objects, and
 * grd_RowUpdated then saves the edited group through CP. The rights "OfficeClients_EditGroups" and
 * "OfficeClients_CommonGroups" gate adding, deleting, renaming and saving, and a warning is shown
 * on refusal.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra.Controls;

using lanvaria;
using lanvaria.Objects;

namespace galriTra
{
	public class ClientGroupsControl : System.Windows.Forms.UserControl,IClientKeyDown
	{
		#region Main variables
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaLabel lblGroups;
		private galriTra.Controls.lanvariaGridUI grd;
		private galriTra.Controls.EColorGroup m_ColorGroup;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnGroupName;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnOwner;


		private galriTra.Controls.ORepositoryItemComboBox cbxEditCategory;
		private galriTra.Controls.ORepositoryItemTextBox txtEdit;

		private lanvaria.Objects.ClientGroupCollection m_ClientGroups;
		/// <summary>
		/// Grid data source: row wrappers in the same order as m_ClientGroups, since RefreshData
		/// and DoAddClientGroup append to both together.
		/// </summary>
		System.Collections.ArrayList alRows = new ArrayList();
		#endregion


		#region CClientGroupOneRow
		/// <summary>
		/// Grid row wrapper; the grid columns bind to its Name and Category properties, which read
		/// and write the wrapped group object.
		/// </summary>
		private class CClientGroupOneRow
		{
			private lanvaria.Objects.CClientGroupInfo m_GroupInfo;

			public lanvaria.Objects.CClientGroupInfo ClientGroupInfo
			{
				get{return m_GroupInfo;}
				set{m_GroupInfo = value;} 
			}

			public string Name
			{
				get{return m_GroupInfo.Name;}
				set
				{
					// A group owned by someone else, including a common group (owner Guid.Empty),
					// can be renamed only with the common-groups right; otherwise the new value is
					// dropped and a warning is shown.
					if (m_GroupInfo.OwnerUserId != ClientStatic.User.ID && !ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
					{
						ClientGroupsControl.ShowNotifyDeniedEdit();
						return;		
					}
					m_GroupInfo.Name = value.Trim();
				}
			}

			public string Category
			{
				get
				{
					// Only Guid.Empty counts as common; any other owner, including another user,
					// is shown as personal.
					if (m_GroupInfo.OwnerUserId==Guid.Empty)
						return lanvaria.Objects.Lang.Get("cli.modules.office.contacts.common", "Общая");
					else
						return lanvaria.Objects.Lang.Get("cli.modules.office.contacts.personal","Личная");
				}
				set
				{
					string personal = lanvaria.Objects.Lang.Get("cli.modules.office.contacts.personal","Личная");
					// Only the localized "personal" text makes the current user the owner; any
					// other text, including the common item, makes the group common.
					if(value == personal)
						m_GroupInfo.OwnerUserId = ClientStatic.User.ID;
					else
						m_GroupInfo.OwnerUserId=Guid.Empty;
				}
			}

			public CClientGroupOneRow(lanvaria.Objects.CClientGroupInfo contactinfo)
			{
				m_GroupInfo = contactinfo;
			}
		}
		#endregion

		#region CClientsGroup
		public ClientGroupsControl()
		{
			// Вызов метода инициализации дизайнера
			InitializeComponent();

			// Инициализация таблицы
			InitializeGridControl();
			// Установка языковых настроек
			SetLanguage();

			m_ClientGroups = new lanvaria.Objects.ClientGroupCollection();
			grd.ColorGroup = m_ColorGroup;

			cbxEditCategory.UseColorGroup = true;
			cbxEditCategory.ColorGroup = m_ColorGroup;
			// Установка кнопок
			string buttonText = "";
			// Создать
			buttonText = lanvaria.Objects.Lang.Get("cli.buttons.add", "Добавить");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(buttonText, "Ctrl+N",Keys.N | Keys.Control, 1));
			// Удалить
			buttonText = lanvaria.Objects.Lang.Get("cli.buttons.delete", "Удалить");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(buttonText, "Ctrl+Del",Keys.Delete | Keys.Control, 2));
		}

		private void InitializeGridControl()
		{
			txtEdit = new galriTra.Controls.ORepositoryItemTextBox();
			cbxEditCategory = new galriTra.Controls.ORepositoryItemComboBox();

			gridColumnGroupName = new galriTra.Controls.OGrid2.CDataColumn("", "Name");
			gridColumnGroupName.ColumnEdit = txtEdit;
			gridColumnGroupName.HighLighted = true;
			gridColumnGroupName.Width = 200;

			gridColumnOwner = new galriTra.Controls.OGrid2.CDataColumn("", "Category");
			// Without both rights the category column gets no editor, so the category can't be
			// changed from the grid.
			if (ClientStatic.User.RightIsSet("OfficeClients_EditGroups")
				&& ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
				gridColumnOwner.ColumnEdit = cbxEditCategory;
			gridColumnOwner.HighLighted = true;
			gridColumnOwner.Width = 100;

			grd.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {gridColumnGroupName,gridColumnOwner};
			grd.SortColumn(gridColumnGroupName,true);

			grd.RowUpdated += new galriTra.Controls.OGrid2.RowObjectEventHandler(grd_RowUpdated);
			grd.ShowingEditor += new System.ComponentModel.CancelEventHandler(grd_ShowingEditor);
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
			this.lblGroups = new galriTra.Controls.lanvariaLabel();
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.grd = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblGroups
			// 
			this.lblGroups.AutoSize = true;
			this.lblGroups.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblGroups.Location = new System.Drawing.Point(16, 16);
			this.lblGroups.Name = "lblGroups";
			this.lblGroups.Size = new System.Drawing.Size(104, 13);
			this.lblGroups.TabIndex = 0;
			this.lblGroups.Text = "#Группы клиентов:";
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 100;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// grd
			// 
			this.grd.AllowColumnResize = true;
			this.grd.AllowSort = true;
			this.grd.AllowToolTip = false;
			this.grd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grd.BackColor = System.Drawing.Color.White;
			this.grd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grd.BorderWidth = 1;
			this.grd.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.grd.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grd.DataSource = null;
			this.grd.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.grd.DisabledForeColor = System.Drawing.Color.Gray;
			this.grd.DrawLines = false;
			this.grd.FocusedColumn = null;
			this.grd.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grd.HeaderHeight = 22;
			this.grd.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grd.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grd.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.grd.LoadColumnWidthFromRegistry = true;
			this.grd.Location = new System.Drawing.Point(16, 32);
			this.grd.MultiSelect = false;
			this.grd.Name = "grd";
			this.grd.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grd.Size = new System.Drawing.Size(608, 381);
			this.grd.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grd.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grd.TabIndex = 10;
			this.grd.Text = "oGrid1";
			this.grd.TopPixel = 0;
			this.grd.TopRowIndex = 0;
			// 
			// ClientGroupsControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.grd);
			this.Controls.Add(this.lblGroups);
			this.Name = "ClientGroupsControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.Load += new System.EventHandler(this.ClientGroupsControl_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion // CClientsGroup

		#region Переменные класса
		private static string m_LangPref = "cli.modules.office.contacts.";
		#endregion // Переменные класса

		#region Configuration
		private void SetLanguage()
		{
			gridColumnGroupName.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "groupname", "Название группы");
			gridColumnOwner.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "category", "Категория");

			lblGroups.Text = lanvaria.Objects.Lang.Get("cli.modules.office.contacts.existinggroupslabel","Группы клиентов:");
			// Items use the same language keys as the Category getter and setter, so the chosen
			// text matches what the setter compares against.
			cbxEditCategory.Properties.Items.AddRange(new object[] {
			lanvaria.Objects.Lang.Get(m_LangPref+"personal","Личная"),
			lanvaria.Objects.Lang.Get(m_LangPref+"common","Общая")});
		}
		#endregion // Конфигурация
		
		#region Client_group

		private void RefreshData()
		{
			// Without CP nothing is fetched and the grid keeps whatever it showed before.
			if (ClientStatic.CP!=null)
			{
				// Paired with EndDataUpdate in the finally block, so grid updates resume even when
				// the fetch throws.
				grd.BeginDataUpdate();
				try
				{
					// Everything is cleared and unbound before the fetch, so if
					// OfficeClients_Group_GetAll throws, the grid stays empty and the error is
					// only logged.
					m_ClientGroups.Clear();
					alRows.Clear();
					grd.DataSource = null;
					m_ClientGroups = ClientStatic.CP.OfficeClients_Group_GetAll();
					foreach (lanvaria.Objects.CClientGroupInfo cgi in m_ClientGroups)
						alRows.Add(new CClientGroupOneRow(cgi));
					
					grd.DataSource = alRows;
				}
				catch(Exception ex)
				{
					ClientStatic.Log("ClientGroups",ex);
				}
				finally
				{
					grd.EndDataUpdate();
				}
			}
		}

		
		private void ClientGroupsControl_Load(object sender, System.EventArgs e)
		{
			RefreshData();
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Tags 1 and 2 are the ones given to the buttons in the constructor; other tags are
			// ignored.
			switch((int)Tag)
			{
				case 1: //AddClientGroup
					DoAddClientGroup();
					break;
				case 2: //DeleteClientGoup
					DoDeleteClientGroup();
					break;
				default:
					break;
			}

		}

		private void DoAddClientGroup()
		{
			if (!ClientStatic.User.RightIsSet("OfficeClients_EditGroups"))
			{
				ShowNotifyDeniedEditAll();
				return;
			}
			lanvaria.Objects.CClientGroupInfo newClientGroup = new lanvaria.Objects.CClientGroupInfo();
			// The new group gets a fresh Id, the current user as owner (so it shows as personal)
			// and a placeholder name; it is not sent to CP here, and grd_RowUpdated is the only
			// place in this class that saves a group.
			newClientGroup.Id=Guid.NewGuid();
			newClientGroup.OwnerUserId=ClientStatic.User.ID;
			newClientGroup.Name = lanvaria.Objects.Lang.Get(m_LangPref+"newgroup","<Новая группа>").Trim();
			m_ClientGroups.Add(newClientGroup);

			alRows.Add(new CClientGroupOneRow(newClientGroup));
			grd.DataSource=alRows;
			// The new group sits at the end of both lists, so its list index is Count - 1; with
			// three groups loaded, the new one is index 3.
			grd.FocusedRowHandle = grd.GetRowHandle(m_ClientGroups.Count - 1);
		}

		private void DoDeleteClientGroup()
		{
			if (!ClientStatic.User.RightIsSet("OfficeClients_EditGroups"))
			{
				ShowNotifyDeniedEditAll();
				return;
			}
			// Only the focused row is deleted; an invalid handle (no focused row) does nothing.
			int h = grd.FocusedRowHandle;
			if (grd.IsValidRowHandle(h))
			{
				System.Collections.ArrayList ids = new ArrayList();
				CClientGroupOneRow row = grd.GetRow(h) as CClientGroupOneRow;
				if (row!=null)
				{
					// Same ownership rule as renaming: another user's group or a common group
					// needs the common-groups right.
					if (row.ClientGroupInfo.OwnerUserId!=ClientStatic.User.ID && !ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
					{
						ShowNotifyDeniedDelete();
						return;		
					}
					ids.Add(row.ClientGroupInfo.Id);

					try
					{
						// The delete call takes a list of ids; here it always holds one. A failure
						// is logged, and RefreshData below still reloads the server's state.
						ClientStatic.CP.OfficeClients_Group_Delete(ids);
					}
					catch(Exception ex)
					{
						ClientStatic.Log("ClientGroups",ex);
					}
				}
				RefreshData();
			}
		}
		/// <summary>
		/// Static so the nested row class can call ShowNotifyDeniedEdit without an instance of this
		/// control.
		/// </summary>
		public static void ShowNotifyDeniedEditAll()
		{
			string sMessage = "Редактирование групп запрещено правами доступа";
			sMessage = lanvaria.Objects.Lang.Get(m_LangPref+"notify.canteditgroups",sMessage);
			ClientStatic.Notify.ShowWarning(sMessage);
		}
		public static void ShowNotifyDeniedEdit()
		{
			string sMessage = "Редактирование группы запрещено правами доступа";
			sMessage = lanvaria.Objects.Lang.Get(m_LangPref+"notify.canteditgroup",sMessage);
			ClientStatic.Notify.ShowWarning(sMessage);
		}
		public static void ShowNotifyDeniedDelete()
		{
			string sMessage = "Удаление группы запрещено правами доступа";
			sMessage = lanvaria.Objects.Lang.Get(m_LangPref+"notify.cantdeletegroup",sMessage);
			ClientStatic.Notify.ShowWarning(sMessage);
		}
		#endregion //Client_group

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}
		#endregion
		
		#region OnVisibleChanged
		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);

			// The grid is rebuilt from the server each time the control is shown, so rows that
			// were only added locally and never saved are dropped.
			if (Visible)
			{
				RefreshData();
			}
		}
		#endregion
		
		#region grd_RowUpdated
		private void grd_RowUpdated(object sender, galriTra.Controls.OGrid2.RowObjectEventArgs e)
		{
			try
			{
				// Rights are checked again at save time; a refused edit stays only in the local
				// row object until the next RefreshData.
				if (!ClientStatic.User.RightIsSet("OfficeClients_EditGroups"))
				{
					ShowNotifyDeniedEditAll();
					return;
				}
				CClientGroupOneRow row = grd.GetRow(e.RowHandle) as CClientGroupOneRow;
				if (row.ClientGroupInfo.OwnerUserId!=ClientStatic.User.ID && !ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
				{
					ShowNotifyDeniedEdit();
					return;
				}
				// Any exception from the save is logged, shown to the user as a warning, and
				// followed by a reload that replaces the local edit with the server's data.
				ClientStatic.CP.OfficeClients_Group_Save(row.ClientGroupInfo);
			}
			catch(Exception ex)
			{
				ClientStatic.Log("ClientGroups",ex);
				ClientStatic.Notify.ShowWarning(ex.Message);
				RefreshData();
			}
		}
		#endregion
		
		#region grd_ShowingEditor
		private void grd_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// An editor opens only when the same cell is asked for twice in a row: the first
			// request records the cell and is cancelled. For example, activating row 2 Name
			// cancels and stores (2, Name); activating it again opens the editor. The starting
			// value of -1 makes the first request always cancel.
			if (m_LastRow != grd.FocusedRowHandle || m_LastColumn != grd.FocusedColumn)
				e.Cancel = true;

			m_LastRow = grd.FocusedRowHandle;
			m_LastColumn = grd.FocusedColumn;
		}
		private int m_LastRow = -1;
		private galriTra.Controls.OGrid2.CDataColumn m_LastColumn;
		#endregion
	}
}
