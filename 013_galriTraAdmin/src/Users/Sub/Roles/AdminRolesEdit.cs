using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Users.Sub.Roles
{
	/// <summary>
	/// The role editor: its name, its base role and its rights. A right is granted, denied, or
	/// (with a base role) inherited from the base role, shown gray. The tree of rights follows
	/// their knots (the numbers of the rights from the root, dot-separated).
	/// </summary>
	public class AdminRolesEdit : UserControl, IClientKeyDown, IClientControl
	{
		private static string m_LangPref = "cli.modules.admin.users.";

		public delegate void BtnClickHandler(CRole2 role);
		public event BtnClickHandler SaveClick;
		public delegate void CancelClickHandler();
		public event CancelClickHandler CancelClick;

		private lanvariaLabel lblName;
		private lanvariaTextEdit2 NameEdit;
		private lanvariaLabel lblBase;
		private lanvariaComboBox2 BaseCombo;
		private lanvariaLabel lblRights;
		private lanvariaTreeSimple RightsTree;
		private lanvariaButtonBar ButtonBar;

		private CRole2 m_Role;
		private ArrayList m_Rights = new ArrayList();
		private bool m_Filling;

		public AdminRolesEdit()
		{
			Font f = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblName = new lanvariaLabel() { Text = Lang.Get(m_LangPref + "labels.rolename", "Название роли:"), Location = new Point(16, 16), AutoSize = true, Font = f };
			NameEdit = new lanvariaTextEdit2() { Location = new Point(160, 12), Size = new Size(300, 20), Font = f };
			lblBase = new lanvariaLabel() { Text = Lang.Get(m_LangPref + "labels.baserole", "Базовая роль:"), Location = new Point(16, 44), AutoSize = true, Font = f };
			BaseCombo = new lanvariaComboBox2() { Location = new Point(160, 40), Size = new Size(300, 20), Font = f };
			lblRights = new lanvariaLabel() { Text = Lang.Get(m_LangPref + "labels.rolerights", "Права роли:"), Location = new Point(16, 72), AutoSize = true, Font = f };
			RightsTree = new lanvariaTreeSimple();
			RightsTree.Location = new Point(16, 92);
			RightsTree.Size = new Size(568, 320);
			RightsTree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			RightsTree.DrawCheckBoxes = true;
			RightsTree.AutoCheckParent = false;
			RightsTree.ItemHeight = 20;
			RightsTree.Font = f;
			RightsTree.NodeCanChecked += new DoOnNodeCanCheckedTreeSimple(RightsTree_NodeCanChecked);
			ButtonBar = new lanvariaButtonBar();
			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.Size = new Size(600, 59);
			ButtonBar.ButtonHeight = 24;
			ButtonBar.MaxWidth = 110;
			ButtonBar.Font = f;
			ButtonBar.ShortCutFont = f;
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "Ctrl+S", Keys.Control | Keys.S, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отмена"), "Esc", Keys.Escape, 2));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
			BaseCombo.SelectedIndexChanged += new EventHandler(BaseCombo_SelectedIndexChanged);
			BackColor = Color.White;
			// Sized before its anchored tree is added, so the tree keeps its margins to the button bar.
			Size = new Size(600, 480);
			Controls.AddRange(new Control[] { lblName, NameEdit, lblBase, BaseCombo, lblRights, RightsTree, ButtonBar });
		}

		#region knots of the rights
		/// <summary>Whether the right of knot1 comes before (or is) that of knot2: by their numbers from the root, a parent first.</summary>
		public static bool Compare(string knot1, string knot2)
		{
			string[] a = (knot1 ?? "").Split('.');
			string[] b = (knot2 ?? "").Split('.');
			for (int i = 0; i < a.Length && i < b.Length; i++)
			{
				long x, y;
				if (long.TryParse(a[i], out x) && long.TryParse(b[i], out y))
				{
					if (x != y) return x < y;
				}
				else
				{
					int c = String.CompareOrdinal(a[i], b[i]);
					if (c != 0) return c < 0;
				}
			}
			return a.Length <= b.Length;
		}

		/// <summary>The depth of a right in the tree: 0 for a root.</summary>
		public static int Level(string knot)
		{
			if (String.IsNullOrEmpty(knot)) return 0;
			int n = 0;
			foreach (char c in knot)
				if (c == '.') n++;
			return n;
		}

		/// <summary>Gives the role its own value of every right it inherits now (before it loses its base role).</summary>
		public static void InheritAllRights(CRole2 role, ArrayList rights)
		{
			if (role == null || rights == null) return;
			foreach (CRoleRight2 right in rights)
				if (role.Rights[right.Code] == -1)
					role.Rights[right.Code] = role.RightIsSet(right.Code) ? 1 : 0;
		}
		#endregion

		/// <summary>Shows the role (a copy is edited) with the roles it may build on and the list of rights.</summary>
		public void SetRole(CRole2 role, ArrayList roles, ArrayList rights)
		{
			m_Filling = true;
			try
			{
				m_Role = new CRole2() { Id = role.Id, Name = role.Name, IsAdmin = role.IsAdmin, IsBasic = role.IsBasic, ParentRole = role.ParentRole, UserCount = role.UserCount };
				foreach (CRoleRight2 right in rights ?? new ArrayList())
					m_Role.Rights[right.Code] = role.Rights[right.Code];
				m_Rights = rights == null ? new ArrayList() : new ArrayList(rights);
				NameEdit.Text = role.Name;
				BaseCombo.Properties.Items.Clear();
				BaseCombo.Properties.Items.Add(new CGuidString(Guid.Empty, Lang.Get(m_LangPref + "nobaserole", "<нет>")));
				BaseCombo.SelectedIndex = 0;
				if (roles != null)
					foreach (CRole2 r in roles)
					{
						if (r.Id == role.Id || IsDescendant(r, role)) continue;
						BaseCombo.Properties.Items.Add(r);
						if (role.ParentRole != null && r.Id == role.ParentRole.Id)
						{
							BaseCombo.SelectedIndex = BaseCombo.Properties.Items.Count - 1;
							m_Role.ParentRole = r;
						}
					}
			}
			finally
			{
				m_Filling = false;
			}
			RefreshRights();
		}

		private static bool IsDescendant(CRole2 r, CRole2 of)
		{
			for (CRole2 p = r.ParentRole; p != null; p = p.ParentRole)
				if (p.Id == of.Id) return true;
			return false;
		}

		/// <summary>The role as edited, or null (with the message) when it has no name.</summary>
		public CRole2 GetRole()
		{
			if (m_Role == null) return null;
			string name = NameEdit.Text.Trim();
			if (name.Length == 0)
			{
				lanvariaMB.ShowInfo(Lang.Get(m_LangPref + "notify.emptyrolename", "Введите название роли"));
				return null;
			}
			m_Role.Name = name;
			return m_Role;
		}

		private void BaseCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_Filling || m_Role == null) return;
			m_Role.ParentRole = BaseCombo.SelectedItem as CRole2;
			RefreshRights();
		}

		private void RefreshRights()
		{
			RightsTree.Items.Clear();
			ArrayList sorted = new ArrayList(m_Rights);
			sorted.Sort(new KnotComparer());
			ArrayList parents = new ArrayList();
			foreach (CRoleRight2 right in sorted)
			{
				TreeSimpleItemInfo item = new TreeSimpleItemInfo();
				item.Text = right.Name;
				item.Tag = right;
				item.ParentTree = RightsTree;
				item.Visible = true;
				ShowValue(item);
				int level = Level(right.Knot);
				if (level == 0 || parents.Count < level)
					RightsTree.Items.Add(item);
				else
				{
					TreeSimpleItemInfo parent = (TreeSimpleItemInfo)parents[level - 1];
					parent.Children.Add(item);
					item.Parent = parent;
				}
				if (parents.Count > level) parents[level] = item;
				else parents.Add(item);
			}
			RightsTree.Redraw(true);
		}

		private class KnotComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				string a = ((CRoleRight2)x).Knot, b = ((CRoleRight2)y).Knot;
				if (a == b) return 0;
				return AdminRolesEdit.Compare(a, b) ? -1 : 1;
			}
		}

		/// <summary>Shows the role's value of the item's right: gray for inherited.</summary>
		private void ShowValue(TreeSimpleItemInfo item)
		{
			string code = ((CRoleRight2)item.Tag).Code;
			int v = m_Role.Rights[code];
			item.Gray = v == -1;
			item.ForeColor = v == -1 ? Color.Gray : Color.Black;
			item.Checked = m_Role.RightIsSet(code);
		}

		/// <summary>A click goes to the next value: with a base role inherited, granted, denied; without one granted and denied.</summary>
		private bool RightsTree_NodeCanChecked(TreeSimpleItemInfo item, bool value)
		{
			string code = ((CRoleRight2)item.Tag).Code;
			int v = m_Role.Rights[code];
			if (m_Role.ParentRole == null) v = v == 1 ? 0 : 1;
			else v = v == -1 ? 1 : (v == 1 ? 0 : -1);
			m_Role.Rights[code] = v;
			ShowValue(item);
			RightsTree.Redraw(true);
			return false;
		}

		private void ButtonBar_OnButtonPressed(object tag)
		{
			if ((int)tag == 1) { if (SaveClick != null) SaveClick(m_Role); }
			else if (CancelClick != null) CancelClick();
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}
	}
}
