/*
 * Lists client groups in an editable two-column grid of name and category, and adds, saves and
 * deletes them through ClientStatic.CP. Each CClientGroupInfo from the server is wrapped in a
 * CClientGroupOneRow, which turns the owner id into a localized Personal or Common label and back,
 * and the ArrayList of wrappers is the grid's data source. An edited row is saved when the grid
 * raises RowUpdated. A deletion is sent to the server and the whole list is then reloaded. A newly
 * added group is only stored once its row is updated, so a reload before that drops it. Data is
 * loaded on Load and again every time the control becomes visible.
 */
namespace galriTra
{
	using lanvaria;
	using lanvaria.Objects;
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using galriTra.Controls;
	using lanvaria.Client;

	public class ClientGroupsControl : System.Windows.Forms.UserControl, IClientKeyDown
	{
		private lanvariaButtonBar ButtonBar;
		private lanvariaLabel lblGroups;
		private lanvariaGridUI grd;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnGroupName;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnOwner;
		private ORepositoryItemComboBox cbxEditCategory;
		private ORepositoryItemTextBox txtEdit;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private EColorGroup m_ColorGroup = EColorGroup.Yellow;
		ClientGroupCollection m_ClientGroups = null;
		/// <summary>
		/// Holds the row wrappers in the same order as m_ClientGroups; DoAddClientGroup relies on
		/// both lists growing together.
		/// </summary>
		ArrayList alRows = new ArrayList();
		/// <summary>
		/// Cell focused at the last ShowingEditor call; -1 and null mean none yet, so the first
		/// edit attempt is always cancelled.
		/// </summary>
		private int m_LastRow = -1;
		private galriTra.Controls.OGrid2.CDataColumn m_LastColumn = null;


		public ClientGroupsControl()
		{
			InitializeComponent();
            // Must run after InitializeComponent, which creates grd, and before SetLanguage, which
            // sets captions and combo items on the columns and editors created here.
            InitializeGridControl();
			SetLanguage();
			m_ClientGroups = new ClientGroupCollection();

			grd.ColorGroup = m_ColorGroup;
			cbxEditCategory.UseColorGroup = true;
			cbxEditCategory.ColorGroup = m_ColorGroup;

			string s = "";

			s = Lang.Get("cli.buttons.add", "Добавить");
			ButtonBar.RightButtons.Add(new ButtonProperty(s, "Ctrl+N", Keys.Control | Keys.N, 1));
			s = Lang.Get("cli.buttons.delete", "Удалить");
			ButtonBar.RightButtons.Add(new ButtonProperty(s, "Ctrl+Del", Keys.Control | Keys.Delete, 2));
		}

        private void InitializeGridControl()
        {
            this.txtEdit = new galriTra.Controls.ORepositoryItemTextBox();
            this.cbxEditCategory = new galriTra.Controls.ORepositoryItemComboBox();

            // The second argument matches a property of CClientGroupOneRow, "Name" here and
            // "Category" below.
            this.gridColumnGroupName = new galriTra.Controls.OGrid2.CDataColumn("", "Name");
            this.gridColumnGroupName.ColumnEdit = this.txtEdit;
            this.gridColumnGroupName.HighLighted = true;
            this.gridColumnGroupName.Width = 200;
            this.gridColumnOwner = new galriTra.Controls.OGrid2.CDataColumn("", "Category");
            this.gridColumnOwner.ColumnEdit = this.cbxEditCategory;
            this.gridColumnOwner.HighLighted = true;
            this.gridColumnOwner.Width = 100;
            this.grd.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { this.gridColumnGroupName,
                                                                                this.gridColumnOwner
            };

            grd.SortColumn(gridColumnGroupName, true);
            grd.RowUpdated += new galriTra.Controls.OGrid2.RowObjectEventHandler(this.grd_RowUpdated);
            grd.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.grd_ShowingEditor);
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

		#region Component Designer generated code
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
			this.lblGroups.Size = new System.Drawing.Size(104, 16);
			this.lblGroups.TabIndex = 0;
			this.lblGroups.Text = "#Группы клиентов:";
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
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
			this.grd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.grd.BackColor = System.Drawing.Color.White;
			this.grd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grd.BorderWidth = 1;
			this.grd.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
			this.grd.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grd.DataSource = null;
			this.grd.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grd.HeaderHeight = 22;
			this.grd.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grd.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grd.LoadColumnWidthFromRegistry = true;
			this.grd.Location = new System.Drawing.Point(16, 32);
			this.grd.Name = "grd";
			this.grd.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grd.Size = new System.Drawing.Size(608, 376);
			this.grd.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grd.TabIndex = 10;
			this.grd.Text = "oGrid1";
			// 
			// ClientGroupsControl
			// 
            this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.lblGroups);
			this.Controls.Add(this.grd);
			this.Name = "ClientGroupsControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.Load += new System.EventHandler(this.ClientGroupsControl_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Private helper class
		/// <summary>
		/// Adapts a CClientGroupInfo to the grid: Name passes straight through, and Category maps
		/// the owner id to and from a localized label.
		/// </summary>
		class CClientGroupOneRow
		{
			CClientGroupInfo m_GroupInfo;
			public CClientGroupInfo ClientGroupInfo
			{
				get
				{
					return m_GroupInfo;
				}
				set
				{
					m_GroupInfo = value;
				}
			}

			public string Name
			{
				get
				{
					return m_GroupInfo.Name;
				}
				set
				{
					m_GroupInfo.Name = value;
				}
			}

			public string Category
			{
				get
				{
					// An empty Guid means a common group; any other owner id shows as personal,
					// including another user's id.
					if (m_GroupInfo.OwnerUserId == System.Guid.Empty)
						return Lang.Get("cli.modules.office.contacts.common", "Общая");
					else
						return Lang.Get("cli.modules.office.contacts.personal", "Личная");
				}
				set
				{
					// Only exact equality with the localized personal label sets the owner to the
					// current user; any other text, including the common label, clears it.
					if (value == Lang.Get("cli.modules.office.contacts.personal", "Личная"))
						m_GroupInfo.OwnerUserId = ClientStatic.User.ID;
					else
						m_GroupInfo.OwnerUserId = System.Guid.Empty;
				}
			}

			public CClientGroupOneRow(CClientGroupInfo contactinfo)
			{
				m_GroupInfo = contactinfo;
			}
		}
		#endregion
		#region Language
		private void SetLanguage() 
		{
			gridColumnGroupName.Caption = Lang.Get("cli.modules.office.contacts.groupname", "Название группы");
			gridColumnOwner.Caption = Lang.Get("cli.modules.office.contacts.category", "Категория");
			lblGroups.Text = Lang.Get("cli.modules.office.contacts.existinggroupslabel", "Группы клиентов:");
			// Uses the same Lang keys and defaults as the Category property, so a value picked in
			// the combo round-trips through its setter.
			cbxEditCategory.Properties.Items.AddRange(new object[] 
				{
					Lang.Get("cli.modules.office.contacts.personal", "Личная"),
					Lang.Get("cli.modules.office.contacts.common", "Общая")
				});

		}

		#endregion

		#region Methods
		private void RefreshData()
		{
			if (ClientStatic.CP != null)
			{
				this.grd.BeginDataUpdate();
				try
				{
					m_ClientGroups.Clear();
					alRows.Clear();

					// The data source is detached while both lists are rebuilt; if the server call
					// throws, the grid stays without a source and shows nothing.
					this.grd.DataSource = null;

					m_ClientGroups = ClientStatic.CP.OfficeClients_Group_GetAll();

					foreach (CClientGroupInfo groupInfo in m_ClientGroups)
					{
						alRows.Add(new CClientGroupOneRow(groupInfo));
					}

					this.grd.DataSource = alRows;
				}
				catch (System.Exception ex)
				{
					ClientStatic.Log("ClientGroups", ex);
				}
				finally
				{
					// In finally so the grid always leaves update mode, even after a failed load.
					this.grd.EndDataUpdate();
				}
			}
		}

		#endregion
		#region Control Events

		private void ClientGroupsControl_Load(object sender, EventArgs e)
		{
			RefreshData();
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch ((int) Tag)
			{
				case 1:  //add
					DoAddClientGroup();
					break;
				case 2:  //delyte
					DoDeleteClientGroup();
					break;
			}
		}
		#endregion
		#region Do's
		private void DoAddClientGroup()
		{
			CClientGroupInfo newContactGroupInfo = new CClientGroupInfo();
			newContactGroupInfo.Id = System.Guid.NewGuid();
			// New groups start as personal to the current user, so their Category shows the
			// personal label.
			newContactGroupInfo.OwnerUserId = ClientStatic.User.ID;
			newContactGroupInfo.Name = Lang.Get("cli.modules.office.contacts.newgroup", "<Новая группа>");
			m_ClientGroups.Add(newContactGroupInfo);

			alRows.Add(new CClientGroupOneRow(newContactGroupInfo));
			this.grd.DataSource = alRows;

			// Index Count-1 is the new group's position in alRows while both lists have grown in
			// step; the grid maps that index to its row handle.
			this.grd.FocusedRowHandle = this.grd.GetRowHandle(m_ClientGroups.Count - 1);
		}

		private void DoDeleteClientGroup()
		{
			int r = this.grd.FocusedRowHandle;
			// Nothing happens unless a valid row is focused.
			if (this.grd.IsValidRowHandle(r))
			{
				ArrayList alId = new ArrayList();

				CClientGroupOneRow row = this.grd.GetRow(r) as CClientGroupOneRow;
				CClientGroupInfo info = row != null ? row.ClientGroupInfo : null;
				if (info != null)
				{
					alId.Add(info.Id);
					try
					{
						// The delete call takes a list of ids; here it holds one.
						ClientStatic.CP.OfficeClients_Group_Delete(alId);
					}
					catch (System.Exception ex)
					{
						ClientStatic.Log("ClientGroups", ex);
					}
				}

				// Reloads even when the delete failed, so the grid shows the server's current
				// list, and unsaved new rows disappear.
				RefreshData();
			}
		}
		#endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		#endregion

		#region Override events

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);

			if (this.Visible)
			{
				RefreshData();
			}
		}

		#endregion
		#region Grid
		private void grd_RowUpdated(object sender, OGrid2.RowObjectEventArgs e)
		{
			try
			{
				CClientGroupOneRow row = grd.GetRow(e.RowHandle) as CClientGroupOneRow;
				// Saves the whole group info, so a name edit and an owner change go out in the
				// same call.
				ClientStatic.CP.OfficeClients_Group_Save(row.ClientGroupInfo);
			}
			catch (System.Exception ex)
			{
				ClientStatic.Log("ClientGroups", ex);
			}
		}
		private void grd_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The editor opens only when the same cell is activated twice in a row: the first
			// activation of a cell is cancelled and recorded, a second on that cell opens it, and
			// moving to another cell cancels again.
			if( m_LastRow != grd.FocusedRowHandle || m_LastColumn != grd.FocusedColumn ) 
				e.Cancel = true;
			m_LastRow = grd.FocusedRowHandle;
			m_LastColumn = grd.FocusedColumn;
		}
		#endregion
	}
}
