using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Admin.Users.Sub;
using galriTra.Admin.Users.Sub.Roles;
using galriTra.Admin.Users.Sub.Users;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Users
{
	/// <summary>
	/// The users screen of the administration (right ViewAdminUsers): the users list and its
	/// editor (card, access, numbers), and the roles list with the role editor and the users
	/// that have the role.
	/// </summary>
	public class AdminUserViewControl : UserControl, IClientControl, IClientKeyDown
	{
		private enum State
		{
			Users,
			UserEdit,
			Roles,
			RoleEdit,
		}

		private static string m_LangPref = "cli.modules.admin.users.";
		private EColorGroup m_ColorGroup = EColorGroup.Blue;
		private State m_State = State.Users;
		private bool m_SelfTab;

		private lanvariaTabPanel Tab;
		private Panel MainPanel;
		private AdminViewUserControl m_UserList;
		private AdminUserSettings m_UserEdit;
		private AdminRolesList m_RolesList;
		private AdminRolesEdit m_RoleEdit;
		private AdminRightsTree m_RoleUsers;
		private Control m_Current;

		public AdminUserViewControl()
		{
			Tab = new lanvariaTabPanel();
			Tab.Dock = DockStyle.Top;
			Tab.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			Tab.Size = new Size(752, 84);
			Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Tab.TabChange += new EventHandler(Tab_TabChange);
			MainPanel = new Panel();
			MainPanel.Dock = DockStyle.Fill;
			BackColor = Color.White;
			Controls.Add(MainPanel);
			Controls.Add(Tab);
			Size = new Size(752, 544);
			SetTabs(State.Users);
		}

		/// <summary>The tabs of a state: the list's two sections, or the pages of the editor open.</summary>
		private void SetTabs(State state)
		{
			m_SelfTab = true;
			try
			{
				m_State = state;
				Tab.ClearTabs();
				switch (state)
				{
					case State.Users:
					case State.Roles:
						Tab.Caption = Lang.Get(m_LangPref + "tab.header", "Пользователи");
						Tab.AddTab(Lang.Get(m_LangPref + "tab.users", "Пользователи"));
						Tab.AddTab(Lang.Get(m_LangPref + "tab.roles", "Роли"));
						Tab.ActiveTabIndex = state == State.Users ? 0 : 1;
						break;
					case State.UserEdit:
						Tab.Caption = Lang.Get(m_LangPref + "tab.useredit", "Пользователь");
						Tab.AddTab(Lang.Get(m_LangPref + "tab.card", "Карточка"));
						Tab.AddTab(Lang.Get(m_LangPref + "tab.access", "Доступ"));
						Tab.AddTab(Lang.Get(m_LangPref + "tab.numbers", "Номера"));
						Tab.ActiveTabIndex = 0;
						break;
					case State.RoleEdit:
						Tab.Caption = Lang.Get(m_LangPref + "tab.roleedit", "Роль");
						Tab.AddTab(Lang.Get(m_LangPref + "tab.rolerights", "Права роли"));
						Tab.AddTab(Lang.Get(m_LangPref + "tab.roleusers", "Пользователи роли"));
						Tab.ActiveTabIndex = 0;
						break;
				}
			}
			finally
			{
				m_SelfTab = false;
			}
		}

		private void Show(Control c)
		{
			if (c == m_Current) return;
			Control old = m_Current;
			m_Current = c;
			if (c.Parent == null)
			{
				c.Dock = DockStyle.Fill;
				c.Visible = false;
				MainPanel.Controls.Add(c);
			}
			c.Visible = true;
			if (c is IClientControl) ((IClientControl)c).ClientShow();
			if (old != null)
			{
				if (old is IClientControl) ((IClientControl)old).ClientHide();
				old.Visible = false;
			}
		}

		private void Tab_TabChange(object sender, EventArgs e)
		{
			if (m_SelfTab) return;
			switch (m_State)
			{
				case State.Users:
				case State.Roles:
					if (Tab.ActiveTabIndex == 0) ShowUsers();
					else ShowRoles();
					break;
				case State.UserEdit:
					m_UserEdit.SwitchControls(Tab.ActiveTabIndex);
					break;
				case State.RoleEdit:
					if (Tab.ActiveTabIndex == 0) Show(m_RoleEdit);
					else Show(m_RoleUsers);
					break;
			}
		}

		#region users
		private void ShowUsers()
		{
			if (m_UserList == null)
			{
				m_UserList = new AdminViewUserControl();
				m_UserList.SetParent(this);
				m_UserList.OnEditUser += new EditUserInvoker(UserList_OnEditUser);
			}
			m_State = State.Users;
			Show(m_UserList);
		}

		/// <summary>Opens the editor on the user (null: a new one).</summary>
		private bool UserList_OnEditUser(CUser user)
		{
			if (m_UserEdit == null)
			{
				m_UserEdit = new AdminUserSettings();
				m_UserEdit.SetParent(this);
				m_UserEdit.OnSaveUser += new EditUserInvoker(UserEdit_OnSaveUser);
				m_UserEdit.OnCloseEditUser += new MethodInvoker(UserEdit_OnCloseEditUser);
			}
			m_UserEdit.SetupUserForEdit(user);
			SetTabs(State.UserEdit);
			Show(m_UserEdit);
			m_UserEdit.SwitchControls(0);
			return true;
		}

		/// <summary>
		/// Saves the user the editor made; a user without a name or login, or with the login of
		/// another user, is not saved and the editor stays open.
		/// </summary>
		private bool UserEdit_OnSaveUser(CUser user)
		{
			if (String.IsNullOrEmpty(user.Name == null ? null : user.Name.Trim()))
			{
				lanvariaMB.ShowInfo(Lang.Get(m_LangPref + "notify.emptyname", "Введите имя пользователя"));
				return false;
			}
			if (String.IsNullOrEmpty(user.Login == null ? null : user.Login.Trim()))
			{
				lanvariaMB.ShowInfo(Lang.Get(m_LangPref + "notify.emptylogin", "Введите логин пользователя"));
				return false;
			}
			foreach (CGuidString gs in ClientStatic.CP.Admin_UserGroup_GetUsersDBInGS())
			{
				if (gs.Id == user.ID) continue;
				CUser other = ClientStatic.CP.Admin_UserGroup_GetUserDB(gs.Id);
				if (other != null && String.Equals(other.Login, user.Login, StringComparison.OrdinalIgnoreCase))
				{
					lanvariaMB.ShowInfo(String.Format(Lang.Get(m_LangPref + "notify.loginexists", "Логин «{0}» уже есть у пользователя «{1}»"), user.Login, other.NonEmptyName));
					return false;
				}
			}
			m_UserList.SaveUser(user);
			user.IsJustCreated = false;
			return true;
		}

		private void UserEdit_OnCloseEditUser()
		{
			SetTabs(State.Users);
			Show(m_UserList);
			m_UserList.CheckRefreshUserAfterSave();
		}
		#endregion

		#region roles
		private void ShowRoles()
		{
			if (m_RolesList == null)
			{
				m_RolesList = new AdminRolesList();
				m_RolesList.BtnClick += new AdminRolesList.BtnClickHandler(RolesList_BtnClick);
			}
			m_State = State.Roles;
			RefreshRoles();
			Show(m_RolesList);
		}

		private void RefreshRoles()
		{
			m_RolesList.RightsList = ClientStatic.CP.AdminRoles_GetAllRights();
			m_RolesList.RolesList = ClientStatic.CP.AdminRoles_LoadRoles(true);
			m_RolesList.GridUpdate();
		}

		/// <summary>Opens the role editor (a new role or the one chosen) with the users that have it.</summary>
		private void RolesList_BtnClick(CRole2 role)
		{
			if (role == null) return;
			if (m_RoleEdit == null)
			{
				m_RoleEdit = new AdminRolesEdit();
				m_RoleEdit.SaveClick += new AdminRolesEdit.BtnClickHandler(Role_SaveClick);
				m_RoleEdit.CancelClick += new AdminRolesEdit.CancelClickHandler(Role_CancelClick);
				m_RoleUsers = new AdminRightsTree();
				m_RoleUsers.SaveClick += new AdminRightsTree.BtnClickHandler(Role_SaveClick);
				m_RoleUsers.CancelClick += new AdminRightsTree.CancelClickHandler(Role_CancelClick);
			}
			m_RoleEdit.SetRole(role, m_RolesList.RolesList, m_RolesList.RightsList);
			m_RoleUsers.CurrentRole = role;
			m_RoleUsers.RefreshUsers();
			m_RolesList.SetSelectedRole(role.Id);
			SetTabs(State.RoleEdit);
			Show(m_RoleEdit);
		}

		/// <summary>Saves the role and gives it to, or takes it from, the users whose mark was changed.</summary>
		private void Role_SaveClick(CRole2 role)
		{
			if (!ClientStatic.BlockAdmin_Check()) return;
			CRole2 r = m_RoleEdit.GetRole();
			if (r == null) return;
			Guid cursor = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				ClientStatic.CP.AdminRole_SaveRole(r);
				foreach (CUser u in m_RoleUsers.ModifedUsers())
				{
					bool set = (bool)m_RoleUsers.RoleIsSet[u];
					for (int i = u.Roles.Count - 1; i >= 0; i--)
						if (((CRole2)u.Roles[i]).Id == r.Id) u.Roles.RemoveAt(i);
					if (set) u.Roles.Add(r);
					ArrayList granted = new ArrayList(), denied = new ArrayList();
					if (u.DominateRole != null)
						foreach (CRoleRight2 right in m_RolesList.RightsList)
						{
							int v = u.DominateRole.Rights[right.Code];
							if (v == 1) granted.Add(right.Id);
							else if (v == 0) denied.Add(right.Id);
						}
					ClientStatic.CP.AdminRoles_SaveUserRoles(u, granted, denied);
				}
				m_RoleUsers.Save();
			}
			finally
			{
				ClientStatic.CursorClear(cursor);
			}
			Role_CancelClick();
		}

		private void Role_CancelClick()
		{
			m_RoleUsers.Cancel();
			SetTabs(State.Roles);
			ShowRoles();
		}
		#endregion

		#region IClientControl, IClientKeyDown
		public void ClientShow()
		{
			if (m_Current == null) ShowUsers();
			else if (m_Current is IClientControl) ((IClientControl)m_Current).ClientShow();
		}

		public void ClientHide()
		{
			if (m_Current is IClientControl) ((IClientControl)m_Current).ClientHide();
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (m_Current is IClientKeyDown) ((IClientKeyDown)m_Current).KeyDownFromMainForm(e);
			else if (m_Current == m_UserEdit && m_UserEdit != null) m_UserEdit.KeyDownFromMainForm(e);
		}
		#endregion
	}
}
