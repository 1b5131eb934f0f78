/*
 * Shows system users in a two-pane grid. The left pane lists groups, headed by a built-in "all
 * groups" row that holds every user. The right pane lists the users of the focused group with
 * login, name, number prefixes and role. RefreshData loads users and groups through
 * ClientStatic.CP and rebuilds the left rows, and a change of left focus rebuilds the right rows.
 * Button-bar actions, their keyboard shortcuts and a double-click either raise ModifyUser with
 * User set to the target or delete a user on the server. The group collection is static, so every
 * instance shares it, and it is exposed through Groups.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.Data;
using DevExpress.Utils;

namespace galriTra.Admin.UsersRoles
{
/// <summary>
/// Контрол для управления пользователями
/// </summary>
	public class UsersViewControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// Wraps a group for grid binding. The left grid sorts by Index and then by Name, so real
		/// groups, which all keep the default Index of 1, sort by name below the built-in row that
		/// is given 0.
		/// </summary>
		private class CGroupGridRow
		{
			private CGroup m_Group;
			private int m_Index = 1;

			public CGroupGridRow(CGroup group)
			{
				m_Group = group;
			}

			public string Name
			{
				get
				{
					return m_Group.Name;
				}
			}

			public int UsersCount
			{
				get
				{
					return m_Group.Users.Count;
				}
			}

			public CGroup Group
			{
				get
				{
					return m_Group;
				}
			}

			public int Index
			{
				get
				{
					return m_Index;
				}
				set
				{
					m_Index = value;
				}
			}
		}

		private class CUserGridRow
		{
			/// <summary>
			/// All number plans are loaded once, in the static constructor, on first use of this
			/// type; plans changed later are not seen by rows built afterwards.
			/// </summary>
			static NumberPlanCollection m_Numbers;

			private CUser m_User;

			static CUserGridRow()
			{
				m_Numbers = new NumberPlanCollection();
				ClientStatic.CP.Admin_Numbers_GetAll(ref m_Numbers);
			}
	
			private string m_UserNumbers = "";

			public CUserGridRow(CUser user)
			{
				m_User = user;
				// The number text is computed once, when the row is built, not each time the grid
				// reads it.
				m_UserNumbers = GetUserPBXNumbers();
			}

			public string Name
			{
				get
				{
					return m_User.Name;
				}
			}

			public string Login
			{
				get
				{
					return m_User.Login;
				}
			}

			public string Numbers
			{
				get
				{
					return m_UserNumbers;
				}
			}

			public string Roles
			{
				get
				{
					return m_User.Role.Name;
				}
			}

			public CUser User
			{
				get
				{
					return m_User;
				}
			}

			/// <summary>
			/// For each plan, only exact-action actions whose react object is a CRule are checked;
			/// the first rule record that addresses this user adds the plan's prefix and breaks out
			/// of both loops, so each plan adds at most once. Prefixes are sorted as strings and
			/// joined with ", ", so "205" and "1001" give "1001, 205". If no plan matches, the
			/// result is an empty string.
			/// </summary>
			private string GetUserPBXNumbers()
			{
				ArrayList arData = new ArrayList();

				foreach (CNumberPlan np in m_Numbers)
				{
					bool bAdd = false;

					foreach (CNumberAction act in np.Actions)
					{
						if (act.Type == EIntNumberType.eint_ExactAction)
						{
							CRule rule = act.ReactObject as CRule;

							if (rule != null)
							{
								foreach (CRuleRecord ruleRec in rule.RuleRec)
								{
									if (ruleRec.AddrType == EInnerPhAddress.eph_User && 
										ruleRec.ReactID == m_User.ID)
									{
										bAdd = true;
										arData.Add(np.Prefix);
										break;
									}
								}
							}
						
							if (bAdd)
							{
								break;
							}
						}		
					}
				}

				arData.Sort();
				string strNum = "";

				if (arData.Count > 0)
				{
					strNum = (string)arData[0];
					for (int i = 1; i < arData.Count; i++)
					{
						strNum = strNum + ", " + (string)arData[i];
					}
				}

				return strNum;
			}
		}

		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		private galriTra.Controls.lanvariaDoubleGrid grdUsers;

		private CUserCollection users;
		/// <summary>
		/// Static and replaced in each instance's constructor, so the newest control's collection
		/// is the one that Groups returns.
		/// </summary>
		private static CGroupCollection groups;

		/// <summary>
		/// Список групп
		/// </summary>
		public static CGroupCollection Groups
		{
			get
			{
				return groups;
			}
		}

		/// <summary>
		/// Событие изменения пользователя
		/// </summary>
		public event System.EventHandler ModifyUser = null;
		
		private System.ComponentModel.Container components = null;
		private CUser m_LastUser = null;
		/// <summary>
		/// The lists bound as data sources of the right and left grids; they are cleared and
		/// refilled in place.
		/// </summary>
		private ArrayList alUsers = new ArrayList();
		private ArrayList alGroups = new ArrayList();
		private galriTra.Controls.lanvariaButtonBar ButtonBar;

		public CUser User
		{
			get
			{
				return m_LastUser;
			}
		}
		
		public UsersViewControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Overrides the colour schemes set in InitializeComponent.
			EColorGroup Cg = EColorGroup.Aero;

			grdUsers.ColorScheme = Cg;
			ButtonBar.ColorGroup = Cg;

			// The int tags given here are the values that ButtonBar_OnButtonPressed switches on.
			ButtonBar.RightButtons.Add(new ButtonProperty("Добавить", "Ctrl+N", System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N, (int)Button.Add));
			ButtonBar.RightButtons.Add(new ButtonProperty("Редактировать", "Ctrl+E", System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E, (int)Button.Modify));
			ButtonBar.RightButtons.Add(new ButtonProperty("Удалить", "Ctrl+Del", System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Delete, (int)Button.Delete));
			
			users = new CUserCollection();
			groups = new CGroupCollection();

			grdUsers.LeftGridView.CustomDrawCell +=new RowCellCustomDrawEventHandler(LeftGridView_CustomDrawCell);
			grdUsers.LeftGridView.Appearance.Row.TextOptions.HAlignment = HorzAlignment.Near;
			grdUsers.LeftGridView.BeginUpdate();
			try
			{
				// A sort-only column with no VisibleIndex set; it keeps the built-in row first.
				GridColumn IndexCol = new GridColumn();
				IndexCol.FieldName = "Index";
				IndexCol.SortIndex = 0;
				IndexCol.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
				grdUsers.LeftGridView.Columns.Add(IndexCol);

				GridColumn GroupNameCol = new GridColumn();
				GroupNameCol.FieldName = "Name";
				GroupNameCol.Caption = "Отдел";
				GroupNameCol.SortIndex = 1;
				GroupNameCol.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
				GroupNameCol.VisibleIndex = 0;
				grdUsers.LeftGridView.Columns.Add(GroupNameCol);

				GridColumn UsersCountCol = new GridColumn();
				UsersCountCol.FieldName = "UsersCount";
				UsersCountCol.Caption = "Количество";
				UsersCountCol.VisibleIndex = 1;
				grdUsers.LeftGridView.Columns.Add(UsersCountCol);
			}
			finally
			{
				grdUsers.LeftGridView.EndUpdate();
			}

			grdUsers.LeftGridRowChanged += new System.EventHandler(grdUsers_LeftGridRowChanged);

            grdUsers.RightGridDoubleClick += new System.EventHandler(grdUsers_RightGridDoubleClick);
			grdUsers.RightGridView.Appearance.Row.TextOptions.HAlignment = HorzAlignment.Near;
			grdUsers.RightGridView.BeginUpdate();
			try
			{
				// Users in the right grid are sorted by login.
				GridColumn LoginCol = new GridColumn();
				LoginCol.FieldName = "Login";
				LoginCol.Caption = "Login";
				LoginCol.SortIndex = 0;
				LoginCol.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
				LoginCol.VisibleIndex = 0;
				grdUsers.RightGridView.Columns.Add(LoginCol);

				GridColumn NameCol = new GridColumn();
				NameCol.FieldName = "Name";
				NameCol.Caption = "Полное имя";
				NameCol.VisibleIndex = 1;
				grdUsers.RightGridView.Columns.Add(NameCol);

				GridColumn NumbersCol = new GridColumn();
				NumbersCol.FieldName = "Numbers";
				NumbersCol.Caption = "Номера";
				NumbersCol.VisibleIndex = 2;
				grdUsers.RightGridView.Columns.Add(NumbersCol);

				GridColumn RolesCol = new GridColumn();
				RolesCol.FieldName = "Roles";
				RolesCol.Caption = "Роли";
				RolesCol.VisibleIndex = 3;
				grdUsers.RightGridView.Columns.Add(RolesCol);
			}
			finally
			{
				grdUsers.RightGridView.EndUpdate();
			}
		}
		
		/// <summary>
		/// Освобождение ресурсов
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
		private void InitializeComponent()
		{
			this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
			this.grdUsers = new galriTra.Controls.lanvariaDoubleGrid();
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.SuspendLayout();
			// 
			// lanvariaLabel1
			// 
			this.lanvariaLabel1.AutoSize = true;
			this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lanvariaLabel1.Location = new System.Drawing.Point(16, 8);
			this.lanvariaLabel1.Name = "lanvariaLabel1";
			this.lanvariaLabel1.Size = new System.Drawing.Size(131, 16);
			this.lanvariaLabel1.TabIndex = 0;
			this.lanvariaLabel1.Text = "Пользователи системы:";
			// 
			// grdUsers
			// 
			this.grdUsers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.grdUsers.ColorScheme = galriTra.Controls.EColorGroup.Silver;
			this.grdUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.grdUsers.Location = new System.Drawing.Point(16, 32);
			this.grdUsers.Name = "grdUsers";
			this.grdUsers.Size = new System.Drawing.Size(608, 376);
			this.grdUsers.TabIndex = 1;
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font= new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 2;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// UsersViewControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.grdUsers);
			this.Controls.Add(this.lanvariaLabel1);
			this.Name = "UsersViewControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// Обновляет данные
		/// </summary>
		private void RefreshData()
		{
			// Both collections are cleared before the call that fills them by ref.
			users.Clear();
			groups.Clear();
			ClientStatic.CP.Admin_UserGroup_GetAll(ref users, ref groups);
			grdUsers.LeftGridView.BeginUpdate();
			try
			{
				// The list is emptied and the data source detached before rebuilding, so the grid
				// re-reads the new rows when it is attached again.
				alGroups.Clear();
				grdUsers.LeftGridView.GridControl.RefreshDataSource();
				grdUsers.LeftGridView.GridControl.DataSource = null;

				// добавляем группу ко всеми пользователями
				CGroup Group = new CGroup();
				// This built-in group exists only in the grid; it holds every loaded user and gets
				// Index 0 so it sorts first.
				Group.Name = "Все группы";
				foreach (CUser user in users)
				{
					Group.Users.Add(user);
				}

				CGroupGridRow GroupRow = new CGroupGridRow(Group);
				GroupRow.Index = 0;
				alGroups.Add(GroupRow);

				foreach (CGroup group in groups)
				{
					alGroups.Add(new CGroupGridRow(group));
				}

				grdUsers.LeftGridView.GridControl.DataSource = alGroups;
				grdUsers.LeftGridView.GridControl.RefreshDataSource();
			}
			finally
			{
				grdUsers.LeftGridView.EndUpdate();
			}
		}

		/// <summary>
		/// Отображает контрол
		/// </summary>
		public void ClientShow()
		{
			RefreshData();
		}

		/// <summary>
		/// Скрывает контрол
		/// </summary>
		public void ClientHide()
		{
		}

		/// <summary>
		/// Обрабатывает нажатие клавиши на родительском контроле
		/// </summary>
		/// <param name="e"></param>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Forwarding the parent's keys lets the bar's Ctrl+N, Ctrl+E and Ctrl+Del shortcuts
			// fire.
			ButtonBar.KeyDownFromMainForm(e);
		}
	
		private void grdUsers_LeftGridRowChanged(object sender, System.EventArgs e)
		{
			grdUsers.RightGridView.BeginUpdate();
			try
			{
				alUsers.Clear();
				grdUsers.RightGridView.GridControl.RefreshDataSource();
				grdUsers.RightGridView.GridControl.DataSource = null;

				CGroupGridRow Row = grdUsers.LeftGridView.GetRow(grdUsers.LeftGridView.FocusedRowHandle) as CGroupGridRow;

				// With no focused group row, the right grid is left bound to an empty list.
				if (Row != null)
				{
					foreach (CUser user in Row.Group.Users)
					{
						alUsers.Add(new CUserGridRow(user));
					}	
				}

				grdUsers.RightGridView.GridControl.DataSource = alUsers;
				grdUsers.LeftGridView.GridControl.RefreshDataSource();
			}
			finally
			{
				grdUsers.RightGridView.EndUpdate();
			}
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			int FocRowHandle = grdUsers.RightGridView.FocusedRowHandle;

			CUserGridRow UserRow;
					
			// Modify and Delete act on the focused right-grid row and do nothing when there is
			// none; Add raises ModifyUser with a null user. Delete calls the server by ID, and the
			// grids keep their rows until RefreshData runs again.
			switch((int)Tag)
			{
				case (int)Button.Add:
					OnModifyUser(null);
					break;

				case (int)Button.Modify:
					UserRow = grdUsers.RightGridView.GetRow(FocRowHandle) as CUserGridRow;
							
					if (UserRow != null)
					{
						OnModifyUser(UserRow.User);
					}	
					break;

				case (int)Button.Delete:
					UserRow = grdUsers.RightGridView.GetRow(FocRowHandle) as CUserGridRow;

					if (UserRow != null)
					{
						ClientStatic.CP.Admin_UserGroup_User_Delete(UserRow.User.ID);	
					}
					break;
			}
		}
		
		private void OnModifyUser(CUser user)
		{
			// The user is stored before the event is raised so handlers can read it from User; the
			// sender passed is null.
			m_LastUser = user;
			if (ModifyUser != null)
			{
				ModifyUser(null, EventArgs.Empty);
			}
		}

		private void grdUsers_RightGridDoubleClick(object sender, System.EventArgs e)
		{
			// A double-click goes through the same path as the Modify button.
			ButtonBar_OnButtonPressed((int)Button.Modify);
		}

		private void LeftGridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
			// Пользователей нет
			if (e.Column.ColumnHandle == 1 && e.CellValue.Equals(0))
			{
				e.Appearance.ForeColor = Color.DimGray;
				e.DisplayText = "нет";
			}
		}
	}
}
