/*
 * A two-pane editor that assigns external lines to users for outgoing calls. The left list holds
 * users and the right list holds lines. Selecting an item on one side checks its partners on the
 * other side, and toggling a checkbox updates two mirrored maps (user to lines, line to users).
 * The order of a user's line list is its priority, and it can be edited with the up/down arrows.
 * Edited users are recorded, and Save sends only their line lists to the server. Build must run
 * before any selection, check or save, because it fills the users, the lines and both maps.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.Rights.Sub
{
	public class AdminRightsExtControl : System.Windows.Forms.UserControl, IClientControl, IAdminRightsSelectedUser
	{
		private galriTra.Controls.lanvariaCheckBoxList List2;
		private galriTra.Controls.lanvariaCheckBoxList List1;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaLabel lblLines;
		private galriTra.Controls.lanvariaLabel lblUsers;
		private galriTra.Controls.lanvariaLabel lblHeader;

		#region Component Designer generated code
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// Raised after the Save button (tag 0) has saved, carrying the button tag.
		/// </summary>
		public event OnBP OnButtonClicked;

		private bool m_Modified = false;
		private int m_FirstVisibleRow;
		/// <summary>
		/// Users as returned by the server; Build casts each entry to CUserSimple.
		/// </summary>
		private System.Collections.ArrayList m_Users = new ArrayList();
		private lanvaria.Objects.ExtLineItemCollection m_Lines = new ExtLineItemCollection();
		/// <summary>
		/// Used as a set of user Guids edited since the last successful save; only their line lists
		/// are sent.
		/// </summary>
		private System.Collections.Hashtable m_ModifiedU = new Hashtable();
		/// <summary>
		/// Maps a row ID to its ItemInfo so checks and grays can reach rows directly. The
		/// right-hand map is rebuilt whenever the line list is redrawn.
		/// </summary>
		private System.Collections.Hashtable LeftItemInfoById = new Hashtable();
		private System.Collections.Hashtable RightItemInfoById = new Hashtable();
		private System.Collections.Hashtable m_Controls = new Hashtable();
		private System.Collections.Hashtable m_Controlled = new Hashtable();
		/// <summary>
		/// For each user, the IDs of the lines they may use, in priority order. m_L keeps the
		/// inverse, and UpdateChecked keeps the two in step.
		/// </summary>
		private System.Collections.Hashtable m_U = new Hashtable(); // g to lines
		private System.Collections.Hashtable m_L = new Hashtable(); // g to users
		private static string m_LangPref = "cli.modules.admin.rights.";
		/// <summary>
		/// Set by checkbox edits so the left list is re-grayed once on the next idle pass, not
		/// inside the check handler.
		/// </summary>
		private bool InvalidGray = false;
		private System.Guid m_SelectedUser = System.Guid.Empty;





		public AdminRightsExtControl()
		{
			InitializeComponent();

			SetLanguage();

			System.String ss;

			// Apply goes on the left with tag 1 and Save on the right with tag 0 and F2.
			// ButtonBar_OnButtonPressed switches on these tags.
			ss = lanvaria.Objects.Lang.Get("cli.buttons.apply", "Применить");
			ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(ss, "", Keys.None, 1));

			ss = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(ss, "F2", Keys.F2, 0));
			ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(ButtonBar_OnButtonPressed);
			ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;

			List1.UseColorGroup = true;
			List1.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			List2.UseColorGroup = true;
			List2.ColorGroup = galriTra.Controls.EColorGroup.Blue;

			System.Windows.Forms.Application.Idle += new EventHandler(Application_Idle);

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

		private void InitializeComponent()
		{
			galriTra.Controls.ItemInfo lanvariaCellInfo1 = new galriTra.Controls.ItemInfo();
			galriTra.Controls.ItemInfo lanvariaCellInfo2 = new galriTra.Controls.ItemInfo();
			this.List2 = new galriTra.Controls.lanvariaCheckBoxList();
			this.List1 = new galriTra.Controls.lanvariaCheckBoxList();
			this.lblLines = new galriTra.Controls.lanvariaLabel();
			this.lblUsers = new galriTra.Controls.lanvariaLabel();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.SuspendLayout();
			// 
			// List2
			// 
			this.List2.BlockCheckBoxes = false;
			this.List2.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.List2.ColorGroup = galriTra.Controls.EColorGroup.Normal;
			this.List2.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.List2.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.List2.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.List2.DisabledBackColor = System.Drawing.Color.White;
			this.List2.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.List2.FirstVisible = 0;
			this.List2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.List2.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.List2.Location = new System.Drawing.Point(408, 40);
			this.List2.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.List2.Name = "List2";
			this.List2.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.List2.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
			this.List2.SelectedItem = lanvariaCellInfo1;
			this.List2.ShowUpDown = true;
			this.List2.Size = new System.Drawing.Size(344, 379);
			this.List2.TabIndex = 17;
			this.List2.UseColorGroup = false;
			this.List2.ItemSelected += new galriTra.Controls.DoOnItemSelected(this.List2_ItemSelected);
			this.List2.ItemChecked += new galriTra.Controls.DoOnItemChecked(this.List2_ItemChecked);
			this.List2.ItemUpClick += new galriTra.Controls.DoOnItemUp(this.List2_ItemUpClick);
			this.List2.ItemDownClick += new galriTra.Controls.DoOnItemDown(this.List2_ItemDownClick);
			// 
			// List1
			// 
			this.List1.BlockCheckBoxes = false;
			this.List1.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.List1.ColorGroup = galriTra.Controls.EColorGroup.Normal;
			this.List1.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.List1.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.List1.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.List1.DisabledBackColor = System.Drawing.Color.White;
			this.List1.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.List1.FirstVisible = 0;
			this.List1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.List1.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.List1.Location = new System.Drawing.Point(16, 40);
			this.List1.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.List1.Name = "List1";
			this.List1.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.List1.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
			this.List1.SelectedItem = lanvariaCellInfo2;
			this.List1.ShowUpDown = false;
			this.List1.Size = new System.Drawing.Size(360, 379);
			this.List1.TabIndex = 16;
			this.List1.UseColorGroup = false;
			this.List1.ItemSelected += new galriTra.Controls.DoOnItemSelected(this.List1_ItemSelected);
			this.List1.ItemChecked += new galriTra.Controls.DoOnItemChecked(this.List1_ItemChecked);
			// 
			// lblLines
			// 
			this.lblLines.AutoSize = true;
			this.lblLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLines.ForeColor = System.Drawing.Color.Gray;
			this.lblLines.Location = new System.Drawing.Point(408, 424);
			this.lblLines.Name = "lblLines";
			this.lblLines.Size = new System.Drawing.Size(278, 13);
			this.lblLines.TabIndex = 15;
			this.lblLines.Text = "#Внешние линии, по которым разрешены исходящие";
			// 
			// lblUsers
			// 
			this.lblUsers.AutoSize = true;
			this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblUsers.ForeColor = System.Drawing.Color.Gray;
			this.lblUsers.Location = new System.Drawing.Point(24, 424);
			this.lblUsers.Name = "lblUsers";
			this.lblUsers.Size = new System.Drawing.Size(328, 13);
			this.lblUsers.TabIndex = 14;
			this.lblUsers.Text = "#Пользователи, имеющие право совершать звонки по линиям";
			// 
			// lblHeader
			// 
			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(16, 16);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(388, 13);
			this.lblHeader.TabIndex = 13;
			this.lblHeader.Text = "#Использование пользователями внешних линий для исходящих звонков:";
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Normal;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 461);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(768, 59);
			this.ButtonBar.TabIndex = 12;
			// 
			// AdminRightsExtControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.List2);
			this.Controls.Add(this.List1);
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.lblUsers);
			this.Controls.Add(this.lblLines);
			this.Name = "AdminRightsExtControl";
			this.Size = new System.Drawing.Size(768, 520);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void SetLanguage()
		{
			lblHeader.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.outheader", "Использование пользователями внешних линий (по приоритетам) для исходящих звонков:");
			lblUsers.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.outusers", "Пользователи, имеющие право совершать звонки по линиям");
			lblLines.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.outlines", "Внешние линии, по которым разрешены исходящие");
		}

		protected override void OnResize(System.EventArgs e)
		{
			// Both lists share the width left after three 16-pixel margins. At 768x520 with a
			// 59-pixel bar, List1 is (768-48)/2 = 360 wide at x=16, List2 is 360 wide at x=392,
			// and both are 520-40-59-28 = 393 high.
			int offs = 16;
			List1.Location = new System.Drawing.Point(offs, 40);
			List1.Size = new System.Drawing.Size((this.Width - offs * 3) / 2, this.Height - List1.Top - ButtonBar.Height - 28);
			List2.Location = new System.Drawing.Point((List1.Width + offs * 2), 40);
			List2.Size = new System.Drawing.Size(this.Width - offs * 3 - List1.Width, this.Height - List2.Top - ButtonBar.Height - 28);

			lblHeader.Left = offs;

			lblUsers.Location = new Point(offs, List1.Height + List1.Top + 4);
			lblLines.Location = new Point(List2.Left, List1.Height + List1.Top + 4);

			lblUsers.Width = List1.Width;
			lblLines.Width = List1.Width;


			base.OnResize (e);
		}

		public bool Modified
		{
			get
			{
				return m_Modified;
			}
			set
			{
				m_Modified = value;
			}
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Nothing happens if the admin check fails. Otherwise the pressed button stays
			// disabled and a wait cursor shows until the finally block restores both, even if the
			// action throws.
			if (!ClientStatic.BlockAdmin_Check()) return;
			System.Guid g = ClientStatic.CursorSet(Cursors.WaitCursor);

			try
			{
				ButtonBar.ChangeButtonEnable(Tag, false);

				switch ((System.Int32)Tag)
				{
					case 0:
						Save();
						if (OnButtonClicked != null) OnButtonClicked (Tag);
						break;
					// Apply saves first, so the reload requested for rights works on the
					// just-saved data.
					case 1:
						Save();
						string comment = "";
						ClientStatic.Admin_ReloadServerFromDB(ESrvReloadDirection.srdRights, ref comment);
						break;
				}
			}
			finally
			{
				ButtonBar.ChangeButtonEnable(Tag, true);
				ClientStatic.CursorClear(g);
			}
		}

		/// <summary>
		/// Emptying List1 lets the next Build reload everything, because Build returns early while
		/// List1 still has rows.
		/// </summary>
		public void ClearLists()
		{
			List1.Items.Clear();
			List2.Items.Clear();
			LeftItemInfoById.Clear();
			RightItemInfoById.Clear();
		}

		public void Build()
		{
			if (DesignMode) return;
			// Build loads only once. Call ClearLists first to force a fresh load from the server.
			if (List1.Items.Count > 0) return;

			List1.Items.Clear();
			List2.Items.Clear();
			m_ModifiedU.Clear();
			LeftItemInfoById.Clear();
			RightItemInfoById.Clear();

			galriTra.Controls.ItemInfo row = new galriTra.Controls.ItemInfo();

			m_Users = ClientStatic.CP.Admin_UserGroup_GetUserNamesAndGroupsDB();
			m_Lines = ClientStatic.CP.Admin_LinesExt_GetAll();

			// Fills m_U and m_L by reference from the server, replacing whatever they held before.
			ClientStatic.CP.Admin_UserExtLineSequence_GetHashes(ref m_U, ref m_L);

			for(int i=0; i<m_Users.Count; i++)
			{
				CUserSimple us = m_Users[i] as CUserSimple;
				row = new galriTra.Controls.ItemInfo();
				row.ID = us.Id;
				row.Text = us.Name;
				// A department name is shown only when it is non-empty.
				if (us.DepartmentName != null && us.DepartmentName != "") row.SubText = us.DepartmentName;
				List1.Items.Add (row);
				LeftItemInfoById[row.ID] = row;
			}
			List1.Items.SortByName();

			List2.BlockCheckBoxes = false;
			// With at least one user, the first user after sorting is selected and the control
			// starts in user mode. In that mode the user list's checkboxes are blocked and the
			// line list's are editable.
			if (List1.Items.Count > 0)
			{
				List1.SelectedItem = List1.Items[0];
				List1.BlockCheckBoxes = true;
				RedrawLinesList();
				SelectInLists(List1.SelectedItem.ID, 1);
			}
		}

		public void Save()
		{
			// Skips the server call when nothing changed since the last successful save.
			if (!Modified) return;

			try
			{
				Hashtable xU = new Hashtable();
				foreach (DictionaryEntry de in LeftItemInfoById)
				{
					System.Guid g = (System.Guid)de.Key;
					// Only users that are still shown and were edited are sent. An edited user
					// with no entry in m_U is sent an empty list, which carries that user with no
					// lines.
					if (m_ModifiedU.Contains(g))
					{
						ArrayList a = m_U[g] as ArrayList;
						if (a == null) a = new ArrayList();
						xU[g] = a;
					}
				}

			// Modified and m_ModifiedU are reset only after a successful send. If the call throws,
			// the exception is logged and both are kept, so the next Save resends the same users.
			if (xU.Count > 0) ClientStatic.CP.Admin_UserExtLineSequence_SaveHashes(xU);
				Modified = false;
				m_ModifiedU.Clear();
			}
			catch (System.Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		/// <summary>
		/// list 1 means id is a user, whose lines get checked on the right. Any other value means
		/// id is a line, whose users get checked on the left. IDs with no row in the target list
		/// are ignored.
		/// </summary>
		private void SelectInLists(System.Guid id, int list)
		{
			List1.EmptyAll();
			List2.EmptyAll();

			int i;
			System.Collections.ArrayList a = new ArrayList();

			if (list == 1)
			{
				List1.SelectedItem = LeftItemInfoById[id] as galriTra.Controls.ItemInfo;
				a = m_U[id] as ArrayList;
				if (a != null)
				{
					for (i=0; i<a.Count; i++)
					{
						galriTra.Controls.ItemInfo ci = RightItemInfoById[(System.Guid)a[i]] as galriTra.Controls.ItemInfo;
						if (ci != null) ci.Checked = true;
					}
				}
				GrayControlledByMe(id);
			}
			else
			{
				List2.SelectedItem = RightItemInfoById[id] as galriTra.Controls.ItemInfo;
				a = m_L[id] as ArrayList;
				if (a != null)
				{
					for (i=0; i<a.Count; i++)
					{
						galriTra.Controls.ItemInfo ci = LeftItemInfoById[(System.Guid)a[i]] as galriTra.Controls.ItemInfo;
						if (ci != null) ci.Checked = true;
					}
				}
				GrayControlsMe();
			}
			List1.Redraw();
			List2.Redraw();
		}

		/// <summary>
		/// Clears gray on the left list, then for every checked user follows m_Controlled, graying
		/// users through DoGrayControlsMe.
		/// </summary>
		private void GrayControlsMe()
		{
			List1.DegrayAll();

			System.Guid g;
			galriTra.Controls.ItemInfo cil;

			foreach (DictionaryEntry de in LeftItemInfoById)
			{
				g = (System.Guid)de.Key;
				cil = de.Value as galriTra.Controls.ItemInfo;
				if (cil != null && cil.Checked) DoGrayControlsMe(g);
			}
			List1.Redraw();
		}

		/// <summary>
		/// Grays each user listed under id in m_Controlled and recurses into it. A row that is
		/// already gray is not revisited, which stops the recursion on cycles.
		/// </summary>
		private void DoGrayControlsMe(System.Guid id)
		{
			ArrayList a = m_Controlled[id] as ArrayList;
			if (a == null) a = new ArrayList();
			for (int i=0; i<a.Count; i++)
			{
				System.Guid g = (System.Guid)a[i];
				galriTra.Controls.ItemInfo ci = LeftItemInfoById[g] as galriTra.Controls.ItemInfo;
				if (ci != null && !ci.Gray)
				{
					ci.Gray = true;
					DoGrayControlsMe(g);
				}
			}
		}

		/// <summary>
		/// Starts from an ungrayed right list and grays the lines assigned to the selected user. It
		/// then walks m_Controls from that ID.
		/// </summary>
		private void GrayControlledByMe(System.Guid id)
		{
			List2.DegrayAll();
			ColorLinesByUser(id);
			DoGrayControlledByMe(id);
		}

		private void DoGrayControlledByMe(System.Guid id)
		{
			// For each ID under id in m_Controls that has an ungrayed row on the right, the row is
			// grayed, the lines m_U lists for that ID are grayed, and the walk recurses. The Gray
			// test stops repeats.
			ArrayList a = m_Controls[id] as ArrayList;
			if (a == null) a = new ArrayList();
			for (int i=0; i<a.Count; i++)
			{
				System.Guid g = (System.Guid)a[i];
				galriTra.Controls.ItemInfo ci = RightItemInfoById[g] as galriTra.Controls.ItemInfo;
				if (ci != null && !ci.Gray)
				{
					ci.Gray = true;
					ColorLinesByUser(g);
					DoGrayControlledByMe(g);
				}
			}
		}

		private void ColorLinesByUser(System.Guid id)
		{
			ArrayList a = m_U[id] as ArrayList;
			if (a == null) return;
			for (int i=0; i<a.Count; i++)
			{
				galriTra.Controls.ItemInfo ci = RightItemInfoById[(System.Guid)a[i]] as galriTra.Controls.ItemInfo;
				if (ci != null) ci.Gray = true;
			}
		}


		public int FirstVisibleRow
		{
			get { return m_FirstVisibleRow; }
			// Negative values are ignored. A valid value is also applied to List1's scroll
			// position.
			set
			{
				if (value >= 0)
				{
					m_FirstVisibleRow = value;
					List1.FirstVisible = value;
				}
			}

		}

		public System.Guid SelectedUser
		{
			get
			{
				return m_SelectedUser;
			}
			set
			{
				m_SelectedUser = value;
				// Setting Guid.Empty only stores the value. A user ID found in List1 is selected,
				// scrolled into view and handled as if clicked. An ID not in the list changes
				// nothing on screen.
				if (m_SelectedUser != System.Guid.Empty)
				{
					foreach (galriTra.Controls.ItemInfo item in List1.Items)
					{
						if (item.ID == m_SelectedUser)
						{
							List1.SelectedItem = item;
							List1.MakeSelectedVisible();
							List1_ItemSelected(item);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Switches to user mode: the line list is rebuilt in this user's priority order, and only
		/// the line side is checkable and reorderable.
		/// </summary>
		private void List1_ItemSelected(galriTra.Controls.ItemInfo item)
		{
			m_SelectedUser = item.ID;
			m_FirstVisibleRow = List1.FirstVisible;
			RedrawLinesList();
			SelectInLists(item.ID, 1);
			List1.BlockCheckBoxes = true;
			List2.BlockCheckBoxes = false;
			List2.ShowUpDown = true;
		}

		/// <summary>
		/// Switches to line mode. No user is selected, the user checkboxes become editable, and
		/// reordering is turned off because the order belongs to a single user.
		/// </summary>
		private void List2_ItemSelected(galriTra.Controls.ItemInfo item)
		{
			m_SelectedUser = System.Guid.Empty;
			SelectInLists(item.ID, 2);
			List1.BlockCheckBoxes = false;
			List2.BlockCheckBoxes = true;
			List2.ShowUpDown = false;
		}

		/// <summary>
		/// g1 is a user and g2 a line. Lists are created on first use, and Contains keeps out
		/// duplicates, so a newly allowed line goes to the end of the user's list, lowest priority.
		/// Unchecking removes the pair from both maps. The user is marked as edited either way.
		/// </summary>
		private void UpdateChecked(System.Guid g1, System.Guid g2, bool Value)
		{
			ArrayList userLines = m_U[g1] as ArrayList;
			if (userLines == null)
			{
				userLines = new ArrayList();
				m_U[g1] = userLines;
			}

			m_ModifiedU[g1] = true;

			ArrayList lineUsers = m_L[g2] as ArrayList;
			if (lineUsers == null)
			{
				lineUsers = new ArrayList();
				m_L[g2] = lineUsers;
			}

			if (Value)
			{
				if (!userLines.Contains(g2)) userLines.Add(g2);
				if (!lineUsers.Contains(g1)) lineUsers.Add(g1);
			}
			else
			{
				userLines.Remove(g2);
				lineUsers.Remove(g1);
			}
			Modified = true;
		}

		/// <summary>
		/// In line mode, checking a user allows or removes the selected line for that user.
		/// </summary>
		private void List1_ItemChecked(galriTra.Controls.ItemInfo item, bool Value)
		{
			System.Guid g1 = item.ID;
			System.Guid g2 = List2.SelectedItem.ID;
			UpdateChecked(g1, g2, Value);
			InvalidGray = true;
		}

		/// <summary>
		/// In user mode, checking a line allows or removes it for the selected user.
		/// </summary>
		private void List2_ItemChecked(galriTra.Controls.ItemInfo item, bool Value)
		{
			System.Guid g1 = List1.SelectedItem.ID;
			System.Guid g2 = item.ID;
			UpdateChecked(g1, g2, Value);
			InvalidGray = true;
		}

		private void Application_Idle(object sender, System.EventArgs e)
		{
			if (InvalidGray)
			{
				InvalidGray = false;
				GrayControlsMe();
			}
		}

		private void List2_ItemUpClick(galriTra.Controls.ItemInfo item)
		{
			SetLinesOrderForUser();
		}

		private void List2_ItemDownClick(galriTra.Controls.ItemInfo item)
		{
			SetLinesOrderForUser();	
		}

		/// <summary>
		/// After an up/down move, the user's priority list is rebuilt from the checked rows in
		/// their new on-screen order. Unchecked rows are left out.
		/// </summary>
		private void SetLinesOrderForUser()
		{
			ArrayList a = new ArrayList();
			for (int i=0; i<List2.Items.Count; i++)
			{
				galriTra.Controls.ItemInfo item = List2.Items[i];
				if (item.Checked) 
					a.Add(item.ID);
			}
			
			m_U[List1.SelectedItem.ID] = a;
			Modified = true;
			m_ModifiedU[List1.SelectedItem.ID] = true;
		}


		private string GetLineTypeName(lanvaria.Objects.ELineType ltype)
		{
			return TextFunctions.GetLineTypeNameLower(ltype);			
		}

		/// <summary>
		/// Assigned lines come first in the user's priority order, then every other line in m_Lines
		/// order. hashAll tracks lines not yet added, so none appears twice.
		/// </summary>
		private void RedrawLinesList()
		{
			List2.Items.Clear();
			RightItemInfoById.Clear();

			Hashtable hashAll = new Hashtable();
			for (int i=0; i<m_Lines.Count; i++) hashAll.Add(m_Lines[i].ID, i);
			string selname = List1.SelectedItem.Text;
			// Requires a selected user; Build and List1_ItemSelected set one before calling.
			ArrayList AssignedRows = m_U[List1.SelectedItem.ID] as ArrayList;

			if (AssignedRows != null)
			{
				for(int i=0; i<AssignedRows.Count; i++)
				{
					galriTra.Controls.ItemInfo row = new galriTra.Controls.ItemInfo();
					CExtLine lin = m_Lines.GetById( (System.Guid)AssignedRows[i] );

					if (lin != null)
					{
						// Lines of stream, SIP line and invitation types are never shown. continue
						// skips the removal from hashAll, but the second loop skips the same
						// types.
						switch (lin.LineType)
						{
							case ELineType.SIP_Stream: continue; // skip streams
							case ELineType.SIP_Line: continue; // skip streams
							case ELineType.NoLineType: break;
							case ELineType.Invitation: continue; // skip invitations
						}

						row.ID = lin.ID;
						row.Text = lin.ToString();

						string TypeName = GetLineTypeName(lin.LineType);

						string ServerName = lin.ServerName;
						// The parent stream's name, when it has one, replaces the server name in
						// the subtitle. For example, type "x" with server "s" gives "x, s".
						if (lin.ParentStream != null && lin.ParentStream.Name != string.Empty) ServerName = lin.ParentStream.Name;
						if (ServerName != string.Empty) TypeName += ", " + ServerName;

						row.SubText = TypeName;
						List2.Items.Add (row);
						RightItemInfoById[row.ID] = row;
					}
					hashAll.Remove(row.ID);
				}// for
			}

			for(int i = 0; i < m_Lines.Count; i++)
			{
				CExtLine lin = m_Lines[i];
				switch (lin.LineType)
				{
					case ELineType.SIP_Stream: continue; // skip streams
					case ELineType.SIP_Line: continue; // skip streams
					case ELineType.NoLineType: break;
					case ELineType.Invitation: continue; // skip invitations
				}
				// Adds only the lines that the first loop did not already add as assigned.
				if (hashAll[lin.ID] != null)
				{
					galriTra.Controls.ItemInfo row = new galriTra.Controls.ItemInfo();
					row.ID = lin.ID;
					row.Text = lin.ToString();

					string TypeName = GetLineTypeName(lin.LineType);
					string ServerName = lin.ServerName;
					if (lin.ParentStream != null && lin.ParentStream.Name != string.Empty) ServerName = lin.ParentStream.Name;
					if (ServerName != string.Empty) TypeName += ", " + ServerName;

					row.SubText = TypeName;
					List2.Items.Add (row);
					RightItemInfoById[row.ID] = row;
				}
			}

		}

		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}
	}
}
