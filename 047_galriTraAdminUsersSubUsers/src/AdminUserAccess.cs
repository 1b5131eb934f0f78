/*
 * Lets an administrator edit one user's roles and per-right overrides in two checkbox trees.
 * SetUser stores the user and loads the full rights list, then fills the role tree from all roles
 * and the right tree from the sorted rights, nested by each right's Knot level. Each right shows
 * one of three values: -1 (gray, inherited from the user's roles), 0 (denied) or 1 (granted), and
 * the explicit values are kept by right code in the user's DominateRole.Rights. Ticking a role
 * changes m_User.Roles and rebuilds the right tree, while clicking a right cycles its value and
 * pushes it to ancestors and descendants. ApplyUpdates passes the user with the granted and denied
 * right ids to ClientStatic.CP.AdminRoles_SaveUserRoles.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Admin.Users.Sub.Roles;

namespace galriTra.Admin.Users.Sub.Users
{
	
	public class AdminUserAccess : UserControl, IClientControl
	{
		
		#region Controls
		private lanvariaTreeSimple rightTree;
		private lanvariaLabel lblRoles;
		private lanvariaLabel lblRights;
		#endregion
		
		/// <summary>
		/// Each item's Tag holds the CRole2 it shows, which roleTree_NodeChecked reads back.
		/// </summary>
		private lanvariaTreeSimple roleTree;
		
		#region Data
		
		/// <summary>
		/// Пользователь, которого редактируем
		/// </summary>
		private CUser m_User = null;
		/// <summary>
		/// Список прав
		/// </summary>
		private ArrayList RightsList;
		
		#endregion
		
		#region Other
		
		/// <summary>
		/// Read-only; the user is replaced only through SetUser.
		/// </summary>
		public CUser User
		{
			get { return m_User; }
		}
		
		/// <summary>
		/// Установить пользователя для редактирования
		/// </summary>
		public void SetUser(CUser user)
		{
			m_User = user;
			// Reloads the rights list and rebuilds both trees for the new user.
			RefreshData();
		}
		
		/// <summary>
		/// Обязательная для дизайнера переменная.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		string newRoleName = "#<Индивидуальная роль>";

		#endregion

		// конструктор
		public AdminUserAccess()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the localized texts overwrite the designer's
			// placeholder label texts.
			SetLanguage();
		}

		/// <summary>
		/// Освободить все используемые ресурсы.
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

		// -------------------------------------------------------
		// Дизайнер
		// -------------------------------------------------------
		#region Designer generated code
		/// <summary>
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblRoles = new galriTra.Controls.lanvariaLabel();
			this.rightTree = new galriTra.Controls.lanvariaTreeSimple();
			this.roleTree = new galriTra.Controls.lanvariaTreeSimple();
			this.lblRights = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// lblRoles
			// 
			this.lblRoles.AutoSize = true;
			this.lblRoles.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblRoles.Location = new System.Drawing.Point(16, 16);
			this.lblRoles.Name = "lblRoles";
			this.lblRoles.Size = new System.Drawing.Size(117, 16);
			this.lblRoles.TabIndex = 0;
			this.lblRoles.Text = "#Роли пользователя:";
			// 
			// rightTree
			// 
			this.rightTree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.rightTree.AutoCheckParent = false;
			this.rightTree.BackColor = System.Drawing.Color.White;
			this.rightTree.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.rightTree.ColorGroup = galriTra.Controls.EColorGroup.Office2003;
			this.rightTree.DrawCheckBoxes = true;
			this.rightTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rightTree.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(220)), ((System.Byte)(220)));
			this.rightTree.ItemHeight = 20;
			this.rightTree.Location = new System.Drawing.Point(16, 243);
			this.rightTree.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.rightTree.MultiSelect = false;
			this.rightTree.Name = "rightTree";
			this.rightTree.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.rightTree.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
			this.rightTree.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.rightTree.Size = new System.Drawing.Size(608, 216);
			this.rightTree.TabIndex = 14;
			this.rightTree.UniqueStepSize = 24;
			this.rightTree.UseUniqueStepSize = false;
			this.rightTree.NodeCanChecked += new galriTra.Controls.DoOnNodeCanCheckedTreeSimple(this.rightTree_NodeCanChecked);
			// 
			// roleTree
			// 
			this.roleTree.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Top));
			this.roleTree.AutoCheckParent = false;
			this.roleTree.BackColor = System.Drawing.Color.White;
			this.roleTree.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.roleTree.ColorGroup = galriTra.Controls.EColorGroup.Office2003;
			this.roleTree.DrawCheckBoxes = true;
			this.roleTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.roleTree.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(220)), ((System.Byte)(220)));
			this.roleTree.ItemHeight = 20;
			this.roleTree.Location = new System.Drawing.Point(16, 32);
			this.roleTree.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.roleTree.MultiSelect = false;
			this.roleTree.Name = "roleTree";
			this.roleTree.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.roleTree.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
			this.roleTree.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.roleTree.Size = new System.Drawing.Size(608, 184);
			this.roleTree.TabIndex = 15;
			this.roleTree.UniqueStepSize = 24;
			this.roleTree.UseUniqueStepSize = false;
			this.roleTree.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.roleTree_NodeChecked);
			// 
			// lblRights
			// 
			this.lblRights.AutoSize = true;
			this.lblRights.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblRights.Location = new System.Drawing.Point(16, 227);
			this.lblRights.Name = "lblRights";
			this.lblRights.Size = new System.Drawing.Size(153, 16);
			this.lblRights.TabIndex = 16;
			this.lblRights.Text = "#Привилегии пользователя:";
			// 
			// AdminUserAccess
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.roleTree);
			this.Controls.Add(this.rightTree);
			this.Controls.Add(this.lblRights);
			this.Controls.Add(this.lblRoles);
			this.Name = "AdminUserAccess";
			this.Size = new System.Drawing.Size(640, 472);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Prefix for every Lang.Get key in this control; each call also passes a fallback text.
		/// </summary>
		const string m_LangPref = "cli.modules.admin.users.";

		private void SetLanguage()
		{
			newRoleName = Lang.Get(m_LangPref + "individualrole", "<Индивидуальная роль>");
			
			// label's русификация
			lblRoles.Text = Lang.Get(m_LangPref + "labels.userroles","Роли пользователя:");
			lblRights.Text = Lang.Get(m_LangPref + "labels.userrights","Привилегии пользователя:");
		}

		/// <summary>
		/// Обновить данные
		/// </summary>
		private void RefreshData()
		{
			// Nothing is loaded in the designer or before a user is set, so RightsList stays unset
			// until SetUser is called with a user.
			if (DesignMode || m_User == null) return;
			
			// RightsList is shared by RefreshRightTree, ApplyUpdates and the right-tree handlers,
			// so it must be loaded before any of them run.
			RightsList = ClientStatic.CP.AdminRoles_GetAllRights();
			
			RefreshRoleTree();
			RefreshRightTree();
		}

		/// <summary>
		/// Обновить наблюдалку Ролей
		/// </summary>
		public void RefreshRoleTree()
		{
			roleTree.Items.Clear();
			
			TreeSimpleItemInfo item;
			// An item starts checked when the user already has a role with the same Id.
			ArrayList ret = ClientStatic.CP.AdminRoles_LoadRoles(false);
			for (int i = 0; i < ret.Count; i++)
			{
				CRole2 role = (CRole2)ret[i];
				
				item = new TreeSimpleItemInfo();
				
				item.Checked = m_User.RoleIsSet(role.Id);
				item.Text = role.Name;
				item.Tag = role;
				
				roleTree.Items.Add(item);
			}
			
			roleTree.Redraw(true);
		}
		
		/// <summary>
		/// Обновить наблюдалку Прав
		/// </summary>
		public void RefreshRightTree()
		{
			rightTree.Items.Clear();
			
			TreeSimpleItemInfo item;
			
			// Сортировка RightsList
			int i = 0;
			// Swaps any adjacent pair that AdminRolesEdit.Compare rejects and restarts from index
			// 0, so the loop ends only when every adjacent pair passes Compare.
			while(i < RightsList.Count - 1)
			{
				CRoleRight2 right1 = (CRoleRight2)RightsList[i];
				CRoleRight2 right2 = (CRoleRight2)RightsList[i + 1];
				
				if (AdminRolesEdit.Compare(right1.Knot, right2.Knot))
					i++;
				else
				{
					RightsList[i] = right2;
					RightsList[i + 1] = right1;
					i = 0;
				}
			}
			
			// parents[n] holds the most recent item seen at level n and serves as the parent for
			// the next level n+1 item.
			ArrayList parents = new ArrayList();
			
			for (int j = 0; j < RightsList.Count; j++)
			{
				CRoleRight2 right = (CRoleRight2)RightsList[j];
				
				// The ViewOfficeScheduler right is left out of the tree when the current license's
				// product code is 103.
				if (ClientStatic.CurrentLic != null && ClientStatic.CurrentLic.Registration.GeneralProductCode == 103 && right.Code == "ViewOfficeScheduler")
					continue;
				
				item = new TreeSimpleItemInfo();
				item.Text = right.Name;
				
				// Without a DominateRole every right counts as inherited (-1); otherwise the
				// stored override decides.
				int value = (m_User.DominateRole == null) ? -1 : m_User.DominateRole.Rights[right.Code];
				switch (value)
				{
					case -1:
					item.Gray = true;
					bool found = false;
					// An inherited right is shown checked when any of the user's roles grants it.
					for (int k = 0; k < m_User.Roles.Count; k++)
					{
						if (((CRole2)m_User.Roles[k]).RightIsSet(right.Code))
						{
							found = true;
							break;
						}
					}
					item.Checked = found;
					break;
					case 0:
					item.Gray = false;
					item.Checked = false;
					break;
					case 1:
					item.Gray = false;
					item.Checked = true;
					break;
				}
				
				if (item.Gray)
					item.ForeColor = Color.Gray;
				
				item.ParentTree = rightTree;
				item.Visible = true;
				item.Color = ClientColors.c_GridVertLineColor[(int)(rightTree.ColorGroup)];
				item.Selected = false;
				item.Tag = right;
				
				int level = AdminRolesEdit.Level(right.Knot);
				
				// Level 2 items start collapsed.
				if (level == 2)
					item.Opened = false;
				
				// For Knot levels 0,1,2,1 the items a,b,c,d give parents [a], [a,b], [a,b,c],
				// [a,d,c], so d hangs under a; an item whose level exceeds parents.Count is not
				// placed in the tree.
				if (level == 0)
					rightTree.Items.Add(item);
				else if (parents.Count > level - 1)
				{
					TreeSimpleItemInfo parent = (TreeSimpleItemInfo)parents[level - 1];
					parent.Children.Add(item);
					item.Parent = parent;
				}
				
				if (parents.Count > level)
					parents[level] = item;
				else if (parents.Count == level)
					parents.Add(item);
			}
			
			rightTree.Redraw(true);
		}
		

		/// <summary>
		/// Страница активируется
		/// </summary>
		public void ClientShow()
		{
		}
		
		/// <summary>
		/// Со страницы уходят
		/// </summary>
		public void ClientHide()
		{
		}
		
		/// <summary>
		/// Применить обновления
		/// </summary>
		public void ApplyUpdates()
		{
			ArrayList checkedRights = new ArrayList();
			ArrayList uncheckedRights = new ArrayList();
			
			// With no DominateRole both lists stay empty and only the user's roles are saved.
			if (m_User.DominateRole != null)
			{
				for (int j = 0; j < RightsList.Count; j++)
				{
					CRoleRight2 right = (CRoleRight2)RightsList[j];
					// An override of 0 goes to uncheckedRights, 1 falls through to checkedRights,
					// and -1 or any other value is skipped.
					switch (m_User.DominateRole.Rights[right.Code])
					{
						case 0:
						uncheckedRights.Add(right.Id);
						continue;
						
						case 1:
						break;
						
						default:
						continue;
					}
						checkedRights.Add(right.Id);
				}
			}
			
			ClientStatic.CP.AdminRoles_SaveUserRoles(m_User, checkedRights, uncheckedRights);
		}
		
		/// <summary>
		/// Нажали на CheckBox роли
		/// </summary>
		private void roleTree_NodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			CRole2 role = (CRole2)item.Tag;
			if (Value)
			{
				// The Id check keeps a role from being added twice.
				if (!m_User.RoleIsSet(role.Id))
					m_User.Roles.Add(role);
			}
			else
			{
				if (m_User.RoleIsSet(role.Id))
					for (int j = 0; j < m_User.Roles.Count; j++)
					{
						CRole2 currentRole = (CRole2)m_User.Roles[j];
						if (role.Id == currentRole.Id)
						{
							// Only the first role with a matching Id is removed.
							m_User.Roles.Remove(currentRole);
							break;
						}
					}
			}
			
			// The right tree is rebuilt because its inherited (gray) values depend on the user's
			// current roles.
			RefreshRightTree();
		}
		
		/// <summary>
		/// Gray takes precedence over Checked, so an inherited item reads -1 even when it is shown
		/// checked.
		/// </summary>
		private int GetValue(TreeSimpleItemInfo item)
		{
			if (item.Gray) return -1;
			if (item.Checked) return 1;
			return 0;
		}
		private void SetValue(TreeSimpleItemInfo item, int Value)
		{
			switch (Value)
			{
				case -1:
				// The inherited value needs at least one role to inherit from; otherwise a
				// localized exception is thrown.
				if (m_User.Roles == null || m_User.Roles.Count == 0)
				{
					string mess = "Невозможно установить значение -1 так как базовая роль отсутствует";
					mess = Lang.Get(m_LangPref + "notify.baseroleabsent",mess);
					throw new Exception(mess);
				}
				item.Gray = true;
				item.ForeColor = Color.Gray;
				// An inherited item takes its check mark from what the user's roles grant for this
				// code.
				item.Checked = m_User.RightIsSet(((CRoleRight2)item.Tag).Code);
				break;
				
				case 0:
				item.Gray = false;
				item.ForeColor = Color.Black;
				item.Checked = false;
				break;
				
				case 1:
				item.Gray = false;
				item.ForeColor = Color.Black;
				item.Checked = true;
				break;
			}
		}
		private void SetNextValue(TreeSimpleItemInfo item)
		{
			int cur = GetValue(item);
			// With no roles the value just toggles 0 and 1, and a gray item becomes 0.
			if (m_User.Roles == null || m_User.Roles.Count == 0)
			{
				if (cur == 0)
					SetValue(item, 1);
				else
					SetValue(item, 0);
				return;
			}
			//если текущее состояние равно -1 переключаем в противоположное сост.
			if(cur == -1)
			{
				//0->1->0 ....
				if (item.Checked)
					SetValue(item, 0);
				else
					SetValue(item, 1);
				return;
			}
			
			//если у нашей роли есть текущее право
			string code = ((CRoleRight2)item.Tag).Code;
			// When some role grants the right the cycle is -1, 0, 1, -1; otherwise it is -1, 1, 0,
			// -1, so entering the inherited state comes from the value matching the roles.
			bool found = false;
			for (int j = 0; j < m_User.Roles.Count; j++)
			{
				CRole2 role = (CRole2)m_User.Roles[j];
				if (role.RightIsSet(code))
				{
					found=true;
					break;
				}
			}
			//если у нашей роли есть текущее право -1->1 ->-1
			if (found)
			{
				if (cur==1)
					SetValue(item, -1);
				else
					SetValue(item, 1);
			}
			else
			{
				// nofound all 0  ->-1 - >0
				if (cur==0)
					SetValue(item, -1);
				else 
					SetValue(item, 0);
			}
		}		
		private void SetParent(TreeSimpleItemInfo item)
		{
			switch (GetValue(item))
			{
				case 1:
					// Granting a right grants each ancestor up to the first one already at 1,
					// recording each as an override of 1.
					while(item.Parent != null)
					{
						item = item.Parent;
						if (GetValue(item) == 1)
							break;
						SetValue(item, 1);
						CRoleRight2 right = item.Tag as CRoleRight2;
						if (right != null)
						{
							if (m_User.DominateRole == null)
								m_User.DominateRole = new CRole2(m_User.Name, m_User.ID.ToString());
							m_User.DominateRole.Rights[right.Code] = 1;
						}
					}
					break;

				case -1:
					// Making a right inherited makes denied ancestors inherited too, stopping at
					// the first ancestor that is not 0.
					while(item.Parent != null)
					{
						item = item.Parent;
						if (GetValue(item) != 0)
							break;
						SetValue(item, -1);
						
						CRoleRight2 right = ((CRoleRight2)item.Tag);
						m_User.DominateRole.Rights[right.Code] = -1;
						
						bool found = false;
						for (int i = 0; i < RightsList.Count; i++)
						{
							// When no right in RightsList still has an override of 0 or 1,
							// DominateRole is dropped so the user relies on roles only.
							if (m_User.DominateRole.Rights[((CRoleRight2)RightsList[i]).Code] >= 0)
							{
								found=true;
								break;
							}
						}
						if (!found)
							m_User.DominateRole = null;
					}
					break;
			}
		}
		private void UnsetAllChildrens(TreeSimpleItemInfo item)
		{
			// Убрать все дочерние
			SetValue(item, 0);
			
			CRoleRight2 right = (CRoleRight2)item.Tag;
			if (m_User.DominateRole == null)
				m_User.DominateRole = new CRole2(m_User.Name, m_User.ID.ToString());
			m_User.DominateRole.Rights[right.Code] = 0;
			
			if (item.Children != null)
				for (int i = 0; i < item.Children.Count; i++)
				{
					// Children already at 0 are skipped together with their descendants.
					if (GetValue(item.Children[i]) != 0)
					{
						UnsetAllChildrens(item.Children[i]);
					}
				}
		}
		private void SetAllChildrens(TreeSimpleItemInfo item)
		{
			// Установить все дочерние
			SetValue(item, 1);
			CRoleRight2 right = (CRoleRight2)item.Tag;
			// Relies on DominateRole existing; the click handler creates it before any value of 1
			// is recorded.
			m_User.DominateRole.Rights[right.Code] = 1;
			
			if (item.Children != null)
				for (int i = 0; i < item.Children.Count; i++)
				{
					if (GetValue(item.Children[i]) != 1)
					{
						SetAllChildrens(item.Children[i]);
					}
				}
		}
		private void InheritAllChildrens(TreeSimpleItemInfo item)
		{
			// Установить наследование для всех дочерних
			SetValue(item, -1);
			CRoleRight2 right = (CRoleRight2)item.Tag;
			
			// Inheritance is recorded only when an override role exists, and this method never
			// creates one.
			if (m_User.DominateRole != null)
				m_User.DominateRole.Rights[right.Code] = -1;
			
			if (item.Children != null)
				for (int i = 0; i < item.Children.Count; i++)
				{
					if (GetValue(item.Children[i]) != -1)
					{
						InheritAllChildrens(item.Children[i]);
					}
				}
		}
		
		private bool rightTree_NodeCanChecked(TreeSimpleItemInfo item, bool Value)
		{
			// The new value comes from SetNextValue, not from the Value argument.
			SetNextValue(item);
			CRoleRight2 right = (CRoleRight2)item.Tag;
			
			int value = GetValue(item);
			// An explicit value is stored in DominateRole, creating it with the user's name and ID
			// when absent.
			if (value != -1)
			{
				if (m_User.DominateRole == null)
					m_User.DominateRole = new CRole2(m_User.Name, m_User.ID.ToString());
				m_User.DominateRole.Rights[right.Code] = value;
			}
			else
			{
				if (m_User.DominateRole != null)
					m_User.DominateRole.Rights[right.Code] = -1;
				
				bool found = false;
				for (int i = 0; i < RightsList.Count; i++)
				{
					if (m_User.DominateRole.Rights[((CRoleRight2)RightsList[i]).Code] >= 0)
					{
						found=true;
						break;
					}
				}
				if (!found)
					m_User.DominateRole = null;
			}
			
			// Ancestors are updated first; SetParent changes only ancestors, so the item's own
			// value read below stays the same.
			SetParent(item);
			
			if (GetValue(item) == 0)
			{
				UnsetAllChildrens(item);
			}
			else if (GetValue(item) == 1)
			{
				SetAllChildrens(item);
			}
			else if (GetValue(item) == -1)
			{
				InheritAllChildrens(item);
			}
			rightTree.Redraw(true);
			// Returns false after the handler has already set the item's value and redrawn the
			// tree.
			return false;
		}
	}
}
