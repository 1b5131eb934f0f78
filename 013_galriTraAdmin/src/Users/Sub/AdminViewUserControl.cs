/*
 * Shows every user, deleted ones included, in a grid with a search box and a button bar, and turns
 * button presses into add, edit, delete and server-reload actions. UserRefresh loads users and a
 * per-user numbers table through ClientStatic.CP, wraps each user in CUserInfo and rebinds the
 * grid. Search text is debounced by a one-second timer, or run at once on Enter; GridSearch then
 * flags matching rows and sorts them together, and the cell painter greys the rest and highlights
 * the match. Moving the focus onto a non-matching row drops the search. Add and edit are handed to
 * OnEditUser subscribers, with null for a new user and the focused row's user for an edit.
 */
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


namespace galriTra.Admin.Users.Sub
{
	/// <summary>
	/// Объект <see cref="galriTra.Admin.Users.Sub.AdminViewUserControl" />.
	/// </summary>
	public class AdminViewUserControl : UserControl, IClientKeyDown, IClientControl
	{
		#region #Fields (13) 

		// префикс языка объекта
		private static string m_LangPref = "cli.modules.admin.users.";

		/// <summary>
		/// Button tags; ButtonBar_OnButtonPressed casts the pressed Tag to int and switches on
		/// these values, so each must stay distinct.
		/// </summary>
		private const int BT_NEW = 1;
		private const int BT_EDIT = 2;
		private const int BT_DELETE = 3;
		private const int BT_APPLY = 4;

		private AdminUserViewControl m_parent;

		/// <summary>
		/// Backing delegate for OnEditUser; NewUser calls it with null and EditUser with the
		/// focused row's CUser.
		/// </summary>
		private EditUserInvoker bt;
		private EColorGroup m_ColorGroup = EColorGroup.Blue;
		private IContainer components;

		private lanvariaLabel lblList;
		private lanvariaButtonBar ButtonBar;
		private System.Windows.Forms.Panel TopPanel;
		private System.Windows.Forms.Panel FindPanel;
		private lanvariaTextEdit2 FindEdit;
		private lanvariaLabel lblSearch;
		private System.Windows.Forms.Panel BodyPanel;
		private lanvariaGridUI oUserGridControl;
		private CDataColumn oLoginGridColumn;
		private CDataColumn oFullNameGridColumn;
		private CDataColumn oOtdelGridColumn;
		private CDataColumn oNumbersGridColumn;
		private CDataColumn ocolUserRole;
		private CDataColumn ocolSearchSort;
		/// <summary>
		/// Environment.TickCount taken when the last UserRefresh finished; zero means no load has
		/// finished yet.
		/// </summary>
		private uint m_LastLoadTick;
		/// <summary>
		/// Set by SaveUser and read and reset by CheckRefreshUserAfterSave.
		/// </summary>
		private volatile bool b_RefreshUser;

		/// <summary>
		/// The list bound as the grid's DataSource; UserRefresh replaces it with a new list rather
		/// than editing it, and DeleteUser clamps the focused row to its Count.
		/// </summary>
		private ArrayList m_UserInfo = new ArrayList();
		/// <summary>
		/// One instance reused by the Selected getter, which clears and refills it on every read.
		/// </summary>
		private ArrayList m_Selected = new ArrayList();

		/// <summary>
		/// Set while a button action runs, so a second press during it is refused with a notice.
		/// </summary>
		private bool m_IsLoading;
		/// <summary>
		/// Set while GridSearch resets the focus, so the FocusedRowChanged handler does not drop
		/// the search being built.
		/// </summary>
		private bool selfselchange;
		/// <summary>
		/// Set while FindBoxFreeSearch empties the text box, so the resulting EditValueChanged does
		/// not restart the timer.
		/// </summary>
		private bool selfsearchchange;
		/// <summary>
		/// Active filter, lower-cased by GridSearch and read by the cell painter; empty means no
		/// search. m_SearchString holds the box text at the last edit, and m_LastSearch the text
		/// last searched.
		/// </summary>
		private string m_SearchValue = "";
		private string m_SearchString = "";
		private string m_LastSearch = "";

		private System.Windows.Forms.Timer m_SearchTimer;
		private System.Object m_SearchLock = new object();

		#endregion //Fields 

		#region Events

		public event EditUserInvoker OnEditUser
		{
			add { bt += value; }
			remove { bt -= value; }
		}

		#endregion

		#region Constructors (1) 

		public AdminViewUserControl()
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

			String bname = "";

			// The apply button goes on the left, without a shortcut; the other three go on the
			// right with the shortcuts that KeyDownFromMainForm forwards to the bar.
			bname = lanvaria.Objects.Lang.Get("cli.buttons.apply", "Применить");
			ButtonBar.LeftButtons.Add(new ButtonProperty(bname, "", Keys.None, BT_APPLY));

			bname = lanvaria.Objects.Lang.Get("cli.buttons.add", "Добавить");
			ButtonBar.RightButtons.Add(new ButtonProperty(bname, "Ctrl+N", Keys.Control | Keys.N, BT_NEW));
			bname = lanvaria.Objects.Lang.Get("cli.buttons.edit", "Редактировать");
			ButtonBar.RightButtons.Add(new ButtonProperty(bname, "Enter", Keys.Return, BT_EDIT));
			bname = lanvaria.Objects.Lang.Get("cli.buttons.delete", "Удалить");
			ButtonBar.RightButtons.Add(new ButtonProperty(bname, "Ctrl+Del", Keys.Control | Keys.Delete, BT_DELETE));

			ButtonBar.ColorGroup = m_ColorGroup;
			oUserGridControl.ColorGroup = m_ColorGroup;

			oFullNameGridColumn.HighLighted = true;

			FindPanel.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			FindEdit.UseColorGroup = true;
			FindEdit.ColorGroup = m_ColorGroup;
			// Debounce timer: each edit restarts it, and the tick fires one second after the last
			// keystroke.
			m_SearchTimer = new System.Windows.Forms.Timer();
			m_SearchTimer.Tick += new EventHandler(m_SearchTimer_Tick);
			m_SearchTimer.Interval = 1000;
		}

		#endregion //Constructors 

		#region Internal Methods (3) 

		// Инициализация колонок
		void InitializeGridControl()
		{
			oLoginGridColumn = new CDataColumn("Login", "Login");
			oLoginGridColumn.Width = 70;

			// The second argument matches a CUserInfo property name, such as Name or Otdel.
			oFullNameGridColumn = new CDataColumn("", "Name");
			oFullNameGridColumn.Width = 100;

			oOtdelGridColumn = new CDataColumn("", "Otdel");
			oOtdelGridColumn.Width = 100;

			oNumbersGridColumn = new CDataColumn("", "Numbers");
			oNumbersGridColumn.Width = 100;

			ocolUserRole = new CDataColumn("", "RolesStr");
			ocolUserRole.Width = 100;

			// Hidden column on SearchTop; GridSearch sorts by it through SortByHiddenField so
			// matching rows are grouped.
			ocolSearchSort = new CDataColumn("", "SearchTop");
			ocolSearchSort.Visible = false;

			oUserGridControl.Columns = new CDataColumn[] {
				oLoginGridColumn,
				oFullNameGridColumn,
				ocolUserRole,
				oOtdelGridColumn,
				oNumbersGridColumn,
				ocolSearchSort};

			oUserGridControl.SortColumn(oFullNameGridColumn, true);

			oUserGridControl.DoubleClick += new EventHandler(oUserGridControl_DoubleClick);
			oUserGridControl.CustomDrawCell += new CustomDrawHandler(oUserGridControl_CustomDrawCell);
			oUserGridControl.FocusedRowChanged += new FocusedRowChangedEventHandler(oUserGridControl_SelectedIndexChanged);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.TopPanel = new System.Windows.Forms.Panel();
			this.FindPanel = new System.Windows.Forms.Panel();
			this.FindEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lblSearch = new galriTra.Controls.lanvariaLabel();
			this.BodyPanel = new System.Windows.Forms.Panel();
			this.oUserGridControl = new galriTra.Controls.lanvariaGridUI();
			this.TopPanel.SuspendLayout();
			this.FindPanel.SuspendLayout();
			this.BodyPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 8);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(134, 13);
			this.lblList.TabIndex = 4;
			this.lblList.Text = "#Список пользователей:";
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 341);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(600, 59);
			this.ButtonBar.TabIndex = 15;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// TopPanel
			// 
			this.TopPanel.Controls.Add(this.FindPanel);
			this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopPanel.Location = new System.Drawing.Point(0, 0);
			this.TopPanel.Name = "TopPanel";
			this.TopPanel.Size = new System.Drawing.Size(600, 60);
			this.TopPanel.TabIndex = 0;
			// 
			// FindPanel
			// 
			this.FindPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.FindPanel.Controls.Add(this.FindEdit);
			this.FindPanel.Controls.Add(this.lblSearch);
			this.FindPanel.Location = new System.Drawing.Point(16, 16);
			this.FindPanel.Name = "FindPanel";
			this.FindPanel.Size = new System.Drawing.Size(568, 38);
			this.FindPanel.TabIndex = 0;
			// 
			// FindEdit
			// 
			this.FindEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.FindEdit.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.FindEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.FindEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.FindEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.FindEdit.EditValue = "";
			this.FindEdit.ForeColor = System.Drawing.Color.Black;
			this.FindEdit.Location = new System.Drawing.Point(80, 10);
			this.FindEdit.MainColor = System.Drawing.Color.Empty;
			this.FindEdit.Name = "FindEdit";
			this.FindEdit.SelectionLength = 0;
			this.FindEdit.SelectionStart = 0;
			this.FindEdit.Size = new System.Drawing.Size(472, 19);
			this.FindEdit.TabIndex = 1;
			this.FindEdit.UseColorGroup = false;
			this.FindEdit.EditValueChanged += new System.EventHandler(this.FindEdit_EditValueChanged);
			this.FindEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FindEdit_KeyDown);
			// 
			// lblSearch
			// 
			this.lblSearch.AutoSize = true;
			this.lblSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblSearch.Location = new System.Drawing.Point(8, 12);
			this.lblSearch.Name = "lblSearch";
			this.lblSearch.Size = new System.Drawing.Size(48, 13);
			this.lblSearch.TabIndex = 1;
			this.lblSearch.Text = "#Найти:";
			// 
			// BodyPanel
			// 
			this.BodyPanel.Controls.Add(this.oUserGridControl);
			this.BodyPanel.Controls.Add(this.lblList);
			this.BodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.BodyPanel.Location = new System.Drawing.Point(0, 60);
			this.BodyPanel.Name = "BodyPanel";
			this.BodyPanel.Size = new System.Drawing.Size(600, 281);
			this.BodyPanel.TabIndex = 3;
			// 
			// oUserGridControl
			// 
			this.oUserGridControl.AllowColumnResize = true;
			this.oUserGridControl.AllowSort = true;
			this.oUserGridControl.AllowToolTip = false;
			this.oUserGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.oUserGridControl.BackColor = System.Drawing.Color.White;
			this.oUserGridControl.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.oUserGridControl.BorderWidth = 1;
			this.oUserGridControl.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.oUserGridControl.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.oUserGridControl.DataSource = null;
			this.oUserGridControl.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
			this.oUserGridControl.DisabledForeColor = System.Drawing.Color.Gray;
			this.oUserGridControl.DrawLines = false;
			this.oUserGridControl.FocusedColumn = null;
			this.oUserGridControl.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.oUserGridControl.HeaderHeight = 22;
			this.oUserGridControl.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
			this.oUserGridControl.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.oUserGridControl.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
			this.oUserGridControl.LoadColumnWidthFromRegistry = true;
			this.oUserGridControl.Location = new System.Drawing.Point(16, 24);
			this.oUserGridControl.MultiSelect = false;
			this.oUserGridControl.Name = "oUserGridControl";
			this.oUserGridControl.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
			this.oUserGridControl.Size = new System.Drawing.Size(568, 249);
			this.oUserGridControl.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.oUserGridControl.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.oUserGridControl.TabIndex = 6;
			this.oUserGridControl.Text = "oGrid1";
			this.oUserGridControl.TopPixel = 0;
			this.oUserGridControl.TopRowIndex = 0;
			// 
			// AdminViewUserControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.BodyPanel);
			this.Controls.Add(this.TopPanel);
			this.Controls.Add(this.ButtonBar);
			this.Name = "AdminViewUserControl";
			this.Size = new System.Drawing.Size(600, 400);
			this.TopPanel.ResumeLayout(false);
			this.FindPanel.ResumeLayout(false);
			this.FindPanel.PerformLayout();
			this.BodyPanel.ResumeLayout(false);
			this.BodyPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		// Установка языковых переменных
		void SetLanguage()
		{
			// Column captions and labels are looked up under the class prefix, and the second
			// argument is the text used when no entry is found.
			oLoginGridColumn.Caption = Lang.Get(m_LangPref + "table.login", "Логин");
			oFullNameGridColumn.Caption = Lang.Get(m_LangPref + "table.fullname", "Полное имя");
			oOtdelGridColumn.Caption = Lang.Get(m_LangPref + "table.department", "Отдел");
			oNumbersGridColumn.Caption = Lang.Get(m_LangPref + "table.numbers", "Номера");
			ocolUserRole.Caption = Lang.Get(m_LangPref + "table.roles", "Роли");
			lblSearch.Text = Lang.Get(m_LangPref + "labels.search", "Найти:");
			lblList.Text = Lang.Get(m_LangPref + "labels.userlist", "Список пользователей:");
		}

		#endregion //eject 

		#region Internal Methods (3) 

		public void SetParent(AdminUserViewControl parent)
		{
			m_parent = parent;
		}

		/// <summary>
		/// For each number plan, looks through its rule actions and adds the plan's Prefix when any
		/// rule record addresses this user; the flag stops the action loop after the first hit, so
		/// a plan adds its prefix at most once. The prefixes are sorted and joined, so "202" and
		/// "105" give "105, 202".
		/// </summary>
		private string internal_GetUserPBXNumbers(Guid userid, NumberPlanCollection npc)
		{
			ArrayList al = new ArrayList();
			CNumberPlan np;
			bool b;
			for (int k = 0; k < npc.Count; k++)
			{
				np = npc[k];
				b = false;
				for (int k2 = 0; k2 < np.Actions.Count; k2++)
				{
					CNumberAction act = np.Actions[k2];
					if (act.Type == EIntNumberType.intRule)
					{
						CRule r = act.ReactObject as CRule;
						if (r != null)
						{
							foreach (CRuleRecord rr in r.RuleRec)
							{
								if (rr.AddrType == EInnerPhAddress.ipaUser && rr.ReactID == userid)
								{
									b = true;
									al.Add(np.Prefix);
									break;
								}
							}
						}
						if (b) break;
					}
				}
			}
			al.Sort();
			StringBuilder sb = new StringBuilder();
			if (al.Count > 0)
			{
				sb.Append(al[0]);
				for (int k = 1; k < al.Count; k++)
				{
					sb.Append(", ");
					sb.Append((string)al[k]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Looks up the user's numbers in a table keyed by user id; a missing entry gives "". The
		/// stored list is sorted in place before joining with ", ".
		/// </summary>
		private string internal_GetUserPBXNumbers(Guid userid, Hashtable hash)
		{
			ArrayList al = hash[userid] as ArrayList;
			if (al == null)
				return "";
			al.Sort();
			StringBuilder sb = new StringBuilder();
			if (al.Count > 0)
			{
				sb.Append(al[0]);
				for (int k = 1; k < al.Count; k++)
				{
					sb.Append(", ");
					sb.Append((string)al[k]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reloads only if SaveUser has set the flag since the last call, and clears the flag
		/// either way.
		/// </summary>
		public void CheckRefreshUserAfterSave()
		{
			if (b_RefreshUser)
				UserRefresh();
			b_RefreshUser = false;
		}

		// Обновить данные об пользователях
		public void UserRefresh()
		{
			// Unsigned subtraction keeps the gap right across a TickCount wrap: a last load at
			// 4294967000 and now 200 gives a delta of 496, so the call returns without reloading.
			UInt32 t = (UInt32)Environment.TickCount;
			UInt32 delta = t - m_LastLoadTick;
			if (delta < 1000 && m_LastLoadTick != 0)
				return;
			int row = 0;
			try
			{
				// The focused handle is kept so the same position can be focused again after
				// rebinding.
				row = oUserGridControl.FocusedRowHandle;
				oUserGridControl.GetSelectedRows();
				// Добавить новые элементы в отображение
				CUserDBSearchParam para = new CUserDBSearchParam();
				// Groups and roles are loaded in their simple form only, and deleted users are
				// included; the painter shows those in grey.
				para.bLoadGroups = false;
				para.bLoadGroupsSimple = true;
				para.bLoadRoles = false;
				para.bLoadRolesSimple = true;
				para.bLoadControlledUsers = false;
				para.bLoadControlledLines = false;
				para.bLoadDeleted = true;
				ClientStatic.CP.Admin_UserGroup_GetAllFromDB(ref para);
				CUserCollection users = para.Users;

				// One call returns the numbers of all users keyed by id, which the hashtable
				// overload reads per user.
				Hashtable nptable = ClientStatic.CP.Admin_Numbers_GetUserNumbers();
				ArrayList AR = new ArrayList();
				for (int k = 0; k < users.Count; k++)
				{
					CUser user = users[k];
					AR.Add(new CUserInfo(user, internal_GetUserPBXNumbers(user.ID, nptable)));
				}
				try
				{
					oUserGridControl.BeginUpdate();
					// BeginUpdate and EndUpdate sit in try/finally so the grid leaves update mode
					// even when binding throws.
					m_UserInfo = AR;
					oUserGridControl.DataSource = m_UserInfo;
				}
				finally
				{
					oUserGridControl.EndUpdate();
				}
			}
			catch (Exception exp)
			{
				ClientStatic.Log(exp);
			}
			finally
			{
				// Runs after failures too. The focus is restored by position, not by user, so
				// after a reorder it lands on whatever row now holds that handle; an invalid
				// handle falls back to row 0.
				if (oUserGridControl.IsValidRowHandle(row))
				{
					oUserGridControl.ClearSelection();
					oUserGridControl.FocusedRowHandle = row;
					oUserGridControl.SelectRow(row);
				}
				else
				{
					oUserGridControl.FocusedRowHandle = 0;
					oUserGridControl.SelectRow(0);
				}
			}
			// Set after each call that gets past the rate check, failed loads included, because
			// the catch swallows errors.
			m_LastLoadTick = (UInt32)Environment.TickCount;
		}

		// Сохранить пользователя
		public void SaveUser(CUser user)
		{
			try
			{
				// A non-null user is saved to the server and then focused by Id; with null,
				// nothing is saved and the current focus is kept. Either way b_RefreshUser is set
				// for CheckRefreshUserAfterSave.
				int rowHandle = -1;
				if (user != null)
					ClientStatic.CP.Admin_UserGroup_User_Save(user);
				else
					rowHandle = oUserGridControl.FocusedRowHandle;
				b_RefreshUser = true;
				if (user != null)
				{
					IList list = oUserGridControl.DataSource as IList;
					if (list != null)
					{
						rowHandle = -1;
						for (int i = 0; i < list.Count; i++)
						{
							if (((CUserInfo)list[i]).Id == user.ID)
							{
								rowHandle = i;
								break;
							}
						}
						// The list index is turned into a row handle with GetRowHandle, because
						// the grid's sorted order can differ from list order; a user not found
						// focuses row 0.
						oUserGridControl.FocusedRowHandle = rowHandle == -1 ? 0 : oUserGridControl.GetRowHandle(rowHandle);
					}
				}
				else
				{
					oUserGridControl.FocusedRowHandle = rowHandle == -1 ? 0 : rowHandle;
				}
			}
			catch (Exception exp)
			{
				ClientStatic.Log(exp);
			}
		}

		// Создать нового пользователя
		private void NewUser()
		{
			if (bt != null)
				bt(null);
		}

		// Редактировать выбранного пользователя
		private void EditUser()
		{
			// Nothing happens without a subscriber or when no row is focused (negative handle).
			if (bt != null)
			{
				int row = oUserGridControl.FocusedRowHandle;
				if (row >= 0)
				{
					CUser user = ((CUserInfo)oUserGridControl.GetRow(row)).User;
					bt(user);
				}
			}
		}

		// Удалить выбранного пользователя
		private void DeleteUser()
		{
			try
			{
				int row = oUserGridControl.FocusedRowHandle;
				if (row > -1)
				{
					String s = "Действительно хотите удалить пользователя ?";

					s = Lang.Get(m_LangPref + "notify.deleteuserquery", s);

					if (lanvariaMB.ShowQuestion(s) == DialogResult.Yes)
					{
						// Checked only after the user confirms; a false result leaves without
						// deleting.
						if (!ClientStatic.BlockAdmin_Check())
							return;

						Guid id = ((CUserInfo)oUserGridControl.GetRow(row)).Id;
						ClientStatic.CP.Admin_UserGroup_User_Delete(id);
						// After the reload the old position is clamped: with 5 rows and row 4
						// focused, a reload giving 4 rows moves the focus to row 3.
						UserRefresh();
						if (m_UserInfo.Count > 0)
						{
							if (row >= m_UserInfo.Count)
								row = m_UserInfo.Count - 1;
							oUserGridControl.FocusedRowHandle = row;
						}
					}
				}
			}
			catch (Exception exp)
			{
				ClientStatic.Log(exp);
			}
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// While the search box has focus, keys stay with it, so Enter runs a search instead of
			// the edit shortcut.
			if (FindEdit.Focused)
				return;
			ButtonBar.KeyDownFromMainForm(e);
		}

		#endregion //eject 

		#region Event Handlers (5) 

		private void Event_OnSearchFree()
		{
			FindBoxFreeSearch(false);
		}


		/// <summary>
		/// Each edit restarts the timer; if the text equals the last searched text, the timer stays
		/// stopped.
		/// </summary>
		private void FindEdit_EditValueChanged(object sender, EventArgs e)
		{
			if (selfsearchchange)
				return;
			m_SearchTimer.Stop();
			m_SearchString = FindEdit.Text;
			if (m_SearchString != m_LastSearch)
				m_SearchTimer.Start();
		}

		private void FindEdit_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter searches at once, without waiting for the timer.
			if (e.KeyData == Keys.Return || e.KeyData == Keys.Return)
			{
				m_SearchTimer.Stop();
				m_SearchString = FindEdit.Text;
				FindBoxSearch(m_SearchString);
			}
		}

		/// <summary>
		/// Clears the box and the stored search strings; only when onchangepage is true does it
		/// also reset the grid's order through GridSearch(""). GridFreeSearch passes false, having
		/// reset the sort itself.
		/// </summary>
		private void FindBoxFreeSearch(bool onchangepage)
		{
			selfsearchchange = true;
			m_SearchTimer.Stop();
			m_SearchString = "";
			m_LastSearch = "";
			FindEdit.Text = "";
			selfsearchchange = false;
			if (onchangepage) GridSearch("");
		}

		private void FindBoxSearch(string s)
		{
			m_LastSearch = s;
			GridSearch(s);
		}


		// Обработчик события двойного нажатия на Grid
		void oUserGridControl_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// Only a double-click on a row edits, not one on the header or empty space; it
				// goes through the button handler so the loading guard applies.
				Point pt = oUserGridControl.PointToClient(MousePosition);
				GridHitInfo ghi = oUserGridControl.CalcHitInfo(pt);
				if (ghi.InRow)
					ButtonBar_OnButtonPressed(BT_EDIT);
			}
			catch (Exception exp)
			{
				ClientStatic.Log(exp);
			}
		}

		// Обработчик события обработки отдельных ячеек Grid
		void oUserGridControl_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
			// Deleted users are drawn DarkGray. With a search active, non-matching rows are greyed
			// (deleted ones lighter still), and matching rows are black or DarkGray when deleted.
			if (!oUserGridControl.IsValidRowHandle(e.RowHandle))
				return;
			CUserInfo userinfo = oUserGridControl.GetRow(e.RowHandle) as CUserInfo;
			if (userinfo == null)
				return;
			// Признак удаленного пользователя
			if (userinfo.User.IsDeleted)
				e.Appearance.ForeColor = Color.DarkGray;
			try
			{
				string sname = userinfo.Name;
				string sotdel = userinfo.Otdel;
				string snumber = userinfo.Numbers;
				string slogin = userinfo.Login;

				bool unselected = false;
				bool selected = m_SearchValue != string.Empty;
				if (selected)
				{
					unselected = !userinfo.SearchTop;
				}
				if (selected)
				{
					if (unselected)
					{
						if (userinfo.User.IsDeleted)
							e.Appearance.ForeColor = ControlPaint.LightLight(Color.DarkGray);
						else
							e.Appearance.ForeColor = Color.DarkGray;
					}
					else if (userinfo.User.IsDeleted)
						e.Appearance.ForeColor = Color.DarkGray;
					else e.Appearance.ForeColor = Color.Black;

					// In matching rows every column but roles is painted here with the search text
					// highlighted, and Handled stops the grid from drawing the text again.
					if (!unselected && e.Column != ocolUserRole)
					{
						Rectangle R = e.Bounds;
						R.Inflate(1, 1);
						// In the highlighted column (full name) the background is filled first,
						// blending the selected or hover color over the back color with ColorOver.
						if (e.Column.HighLighted)
						{
							switch (e.RowState)
							{
								case RowState.RowSelected:
									e.Graphics.FillRectangle(e.Cache.GetSolidBrush(ColorOver(oUserGridControl.SelectColor, e.Appearance.BackColor)), R);
									break;
								case RowState.RowHovered:
									e.Graphics.FillRectangle(e.Cache.GetSolidBrush(ColorOver(oUserGridControl.HoverColor, e.Appearance.BackColor)), R);
									break;
								default:
									e.Graphics.FillRectangle(e.Cache.GetSolidBrush(e.Appearance.BackColor), R);
									break;
							}
						}
						Brush ForeBr = e.Cache.GetSolidBrush(e.Appearance.ForeColor);
						Brush GlowBr = e.Cache.GetSolidBrush(ClientColors.c_WeekGridFillColor[(int)m_ColorGroup]);
						Brush HighBr = Brushes.White;
						CGraphic.DrawHighlightedText(e.Graphics, e.DisplayText, m_SearchValue, e.Appearance.Font,
						e.Bounds, ForeBr, HighBr, GlowBr, ClientStatic.SF_NearCenter_dots);
						e.Handled = true;
					}
				}
			}
			catch (Exception exp)
			{
				ClientStatic.Log(exp);
			}
		}

		void oUserGridControl_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
		{
			// When the user moves the focus onto a non-matching row during a search, the search is
			// dropped; Invalidate repaints because row colors depend on the search state.
			if (selfselchange)
				return;
			AnalyseFreeSearch();
			oUserGridControl.Invalidate();
		}

		// Обработчик события нажатия кнопок внизу Grid
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			if (m_IsLoading)
			{
				String s = "Производится загрузка данных. Дождитесь окончания.";
				s = Lang.Get(m_LangPref + "notify.waitresponse", s);
				ClientStatic.Notify.ShowInfo(s);
				return;
			}
			// The pressed button is disabled and a wait cursor shown; the finally block undoes
			// both and clears m_IsLoading, also after the early return in the apply branch.
			Guid cur = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				m_IsLoading = true;
				ButtonBar.ChangeButtonEnable(Tag, false);
				switch ((int)Tag)
				{
					case BT_NEW:
						NewUser();
						break;
					case BT_EDIT:
						EditUser();
						break;
					case BT_DELETE:
						DeleteUser();
						break;
					case BT_APPLY:
						// Apply asks the server to reload users from the database once
						// BlockAdmin_Check passes; TechMessage is not read afterwards.
						if (ClientStatic.BlockAdmin_Check() == false)
							return;
						string TechMessage = "";
						ClientStatic.Admin_ReloadServerFromDB(ESrvReloadDirection.srdUsers, ref TechMessage);
						break;
				}
			}
			finally
			{
				ButtonBar.ChangeButtonEnable(Tag, true);
				ClientStatic.CursorClear(cur);
				m_IsLoading = false;
			}
		}

		// Обработчик события таймера
		private void m_SearchTimer_Tick(object sender, EventArgs e)
		{
			// The tick is one-shot, and it searches only if the box text has not changed since the
			// edit that started the timer.
			m_SearchTimer.Stop();
			if (m_SearchString == FindEdit.Text)
				FindBoxSearch(m_SearchString);
		}

		/// <summary>
		/// Marks each CUserInfo whose name, department, login or numbers contain the lower-cased
		/// text, so "ива" matches "Иванов", then sorts by SearchTop to group matches. An empty
		/// string removes the hidden sort. The focus is cleared under selfselchange so the focus
		/// handler does not drop the search.
		/// </summary>
		void GridSearch(string s)
		{
			m_SearchValue = s;
			oUserGridControl.BeginDataUpdate();
			selfselchange = true;
			try
			{
				oUserGridControl.ClearSelection();
				oUserGridControl.FocusedRowHandle = -1;
				if (m_SearchValue == string.Empty)
					oUserGridControl.SortByHiddenField("");
				else
				{
					ArrayList ar = oUserGridControl.DataSource as ArrayList;
					if (ar == null) return;
					m_SearchValue = m_SearchValue.ToLower();
					for (int k = 0; k < ar.Count; k++)
					{
						CUserInfo u = ar[k] as CUserInfo;
						string sname = u.Name;
						string sotdel = u.Otdel;
						string snumbers = u.Numbers;
						string slogin = u.Login;
						bool find = sname.ToLower().IndexOf(m_SearchValue) >= 0 ||
						 sotdel.ToLower().IndexOf(m_SearchValue) >= 0 ||
						 slogin.ToLower().IndexOf(m_SearchValue) >= 0 ||
						 snumbers.ToLower().IndexOf(m_SearchValue) >= 0;
						u.SearchTop = find;
					}
					oUserGridControl.SortByHiddenField("SearchTop");
				}
			}
			finally
			{
				oUserGridControl.EndDataUpdate();
			}
			selfselchange = false;
		}

		/// <summary>
		/// Acts only while a search is active and the focused handle is valid; if the focused user
		/// is not a match, the search is freed.
		/// </summary>
		void AnalyseFreeSearch()
		{
			bool siu = false;
			if (m_SearchValue != string.Empty)
			{
				int rh = oUserGridControl.FocusedRowHandle;
				if (oUserGridControl.IsValidRowHandle(rh))
				{
					CUserInfo ui = oUserGridControl.GetRow(rh) as CUserInfo;
					siu = !ui.SearchTop;
				}
			}
			if (siu)
				GridFreeSearch();
		}

		/// <summary>
		/// Clears the filter and the hidden sort first, then empties the search box without sorting
		/// again.
		/// </summary>
		void GridFreeSearch()
		{
			m_SearchValue = "";
			oUserGridControl.SortByHiddenField("");
			Event_OnSearchFree();
		}
		#endregion //eject 

		#region Properties (1) 

		/// <summary>
		/// Rebuilds the shared m_Selected from the grid's current selection; the next read clears
		/// it, so callers that keep the result should copy it.
		/// </summary>
		public ArrayList Selected
		{
			get
			{
				int[] rows = oUserGridControl.GetSelectedRows();
				m_Selected.Clear();
				if (rows != null)
				{
					for (int k = 0; k < rows.Length; k++)
					{
						int row = rows[k];
						m_Selected.Add(oUserGridControl.GetRow(row));
					}
				}
				return m_Selected;
			}
		}

		#endregion //Properties 

		#region Nested classes for Grid display

		// Класс-столбец для отображения пользователей
		public class CUserInfo
		{
			/// <summary>
			/// Row object bound to the grid: each property feeds a column, and a null user gives
			/// empty strings and Guid.Empty.
			/// </summary>
			private CUser m_User;
			public bool m_SearchTop;

			public Guid Id
			{
				get { return m_User == null ? Guid.Empty : m_User.ID; }
			}

			public string Login
			{
				get { return m_User == null ? string.Empty : m_User.Login; }
			}

			public string Name
			{
				get { return m_User == null ? string.Empty : m_User.Name; }
			}

			public string Otdel
			{
				// The department is the parent group's name, or empty when the user has no parent
				// group.
				get { return m_User == null ? string.Empty : m_User.ParentGroup == null ? string.Empty : m_User.ParentGroup.Name; }
			}

			public string Numbers
			{
				get { return m_Numbers; }
			}

			// Список ролей пользователя
			public string RolesStr
			{
				get { return m_User == null ? string.Empty : m_User.RolesStr; }
			}

			public CUser User
			{
				get { return m_User; }
			}

			/// <summary>
			/// Written by GridSearch, read by the painter and AnalyseFreeSearch, and sorted on
			/// through the hidden column.
			/// </summary>
			public bool SearchTop
			{
				get { return m_SearchTop; }
				set { m_SearchTop = value; }
			}



			private string m_Numbers = string.Empty;

			public CUserInfo(CUser user, String userNumbers)
			{
				m_User = user;
				m_Numbers = userNumbers;
			}
		}
		#endregion //eject 

		#region IClientControl Members

		/// <summary>
		/// On showing, the search and its sort are cleared before reloading, and the reload still
		/// follows the one-second limit.
		/// </summary>
		public void ClientShow()
		{
			FindBoxFreeSearch(true);
			UserRefresh();
		}

		public void ClientHide()
		{
		}

		#endregion

	}
}
