/*
 * Edits which users control which lines and call routes: the left list holds users, the right list
 * holds routes and lines, and selecting an item on one side shows its links as checks on the
 * other. Build loads users, lines, routes, the user-to-line map and the user-to-user map from
 * ClientStatic.CP, then inverts each map so both directions can be looked up. Check changes go
 * through UpdateChecked, which edits both directions and marks the touched ids, and Save writes
 * only the lists of those ids. Gray marking shows indirect control through the user-to-user map
 * and is recomputed on the next idle pass after a check change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Rights.Sub
{
	public class AdminRightsLinesControl : System.Windows.Forms.UserControl, IClientControl, IAdminRightsSelectedUser
	{
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaCheckBoxList List1;
		private galriTra.Controls.lanvariaCheckBoxList List2;
		private galriTra.Controls.lanvariaLabel lblLines;
		private galriTra.Controls.lanvariaLabel lblUsers;
		private static string m_LangPref = "cli.modules.admin.rights.";

		///<summary>
		///возникает при нажатии кнопки Сохранить.
		/// Возвращает код нажатой кнопки.
		///</summary>
		public event OnBP OnButtonClicked;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private System.ComponentModel.Container components = null;
		private bool m_Modified = false; // если были какие-либо изменения 
		/// <summary>
		/// Loaded in Build as CUserSimple entries; only used there to fill List1.
		/// </summary>
		private System.Collections.ArrayList m_Users = new System.Collections.ArrayList();
		private lanvaria.Objects.IntLineItemCollection m_Lines = new IntLineItemCollection();
		private CCallRouteCollection m_Routes = new CCallRouteCollection();
		/// <summary>
		/// Id-to-ItemInfo lookups for the two lists, so check and gray state can be set by id
		/// without scanning the lists; they also define which ids Save considers.
		/// </summary>
		private System.Collections.Hashtable LeftItemInfoById = new System.Collections.Hashtable();
		private System.Collections.Hashtable RightItemInfoById = new System.Collections.Hashtable();

		private int m_FirstVisibleRow = 0;  // первый визуальный ряд - для сохранения после Save

		// Признак Modified каждого пользователя и каждой линии
		private System.Collections.Hashtable m_ModifiedU = new System.Collections.Hashtable();
		private System.Collections.Hashtable m_ModifiedL = new System.Collections.Hashtable();
		/// <summary>
		/// m_Controls maps a user id to an ArrayList of user ids as loaded; m_Controlled is its
		/// inverse, built in Build, so m_Controlled[x] lists the users whose m_Controls entry
		/// contains x.
		/// </summary>
		private System.Collections.Hashtable m_Controls = new System.Collections.Hashtable();
		private System.Collections.Hashtable m_Controlled = new System.Collections.Hashtable();

		/// <summary>
		/// m_U maps a user id to an ArrayList of line or route ids; m_L is the inverse, line id to
		/// user ids. UpdateChecked keeps the two in step.
		/// </summary>
		private System.Collections.Hashtable m_U = new System.Collections.Hashtable();
		private System.Collections.Hashtable m_L = new System.Collections.Hashtable();
		/// <summary>
		/// Set by both check handlers and consumed by Application_Idle, so the gray pass runs once
		/// after the check event has finished.
		/// </summary>
		private bool InvalidGray = false;
		/// <summary>
		/// Visited set for one GrayControlledByMe pass; it is cleared at the start of each pass.
		/// </summary>
		private System.Collections.Hashtable m_GrayVisited = new System.Collections.Hashtable();


		private System.Guid m_SelectedUser = System.Guid.Empty;



		public AdminRightsLinesControl()
		{
			//
			// Required designer vars
			//
			InitializeComponent();
			SetLanguage();

			string strParam = "";

			strParam = Lang.Get("cli.buttons.apply", "Применить");
			// The integer tags (1 for Apply, 0 for Save with F2) are the values switched on in
			// ButtonBar_OnButtonPressed.
			ButtonBar.LeftButtons.Add(new ButtonProperty(strParam, "", Keys.None, 1));

			strParam = Lang.Get("cli.buttons.save", "Сохранить");
			ButtonBar.RightButtons.Add(new ButtonProperty(strParam, "F2", Keys.F2, 0));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
			ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;

			List1.UseColorGroup = true;
			List1.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			List2.UseColorGroup = true;
			List2.ColorGroup = galriTra.Controls.EColorGroup.Blue;

			// Idle hook that runs the deferred gray recompute flagged by InvalidGray.
			Application.Idle += new EventHandler(Application_Idle);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            galriTra.Controls.ItemInfo itemInfo1 = new galriTra.Controls.ItemInfo();
            galriTra.Controls.ItemInfo itemInfo2 = new galriTra.Controls.ItemInfo();
            this.lblLines = new galriTra.Controls.lanvariaLabel();
            this.lblUsers = new galriTra.Controls.lanvariaLabel();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.List1 = new galriTra.Controls.lanvariaCheckBoxList();
            this.List2 = new galriTra.Controls.lanvariaCheckBoxList();
            this.SuspendLayout();
            // 
            // lblLines
            // 
            this.lblLines.AutoSize = true;
            this.lblLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLines.ForeColor = System.Drawing.Color.Gray;
            this.lblLines.Location = new System.Drawing.Point(408, 424);
            this.lblLines.Name = "lblLines";
            this.lblLines.Size = new System.Drawing.Size(131, 13);
            this.lblLines.TabIndex = 9;
            this.lblLines.Text = "#Подчиняющиеся линии";
            // 
            // lblUsers
            // 
            this.lblUsers.AutoSize = true;
            this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUsers.ForeColor = System.Drawing.Color.Gray;
            this.lblUsers.Location = new System.Drawing.Point(24, 424);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new System.Drawing.Size(176, 13);
            this.lblUsers.TabIndex = 8;
            this.lblUsers.Text = "#Контролирующие пользователи";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.Location = new System.Drawing.Point(24, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(343, 13);
            this.lblHeader.TabIndex = 7;
            this.lblHeader.Text = "#Контролирование пользователями внутренних и внешних линий:";
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Orange;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 461);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(784, 59);
            this.ButtonBar.TabIndex = 6;
            // 
            // List1
            // 
            this.List1.BlockCheckBoxes = false;
            this.List1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.List1.ColorGroup = galriTra.Controls.EColorGroup.Orange;
            this.List1.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.List1.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.List1.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.List1.DisabledBackColor = System.Drawing.Color.White;
            this.List1.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.List1.FirstVisible = 0;
            this.List1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.List1.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.List1.Location = new System.Drawing.Point(24, 36);
            this.List1.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.List1.Name = "List1";
            this.List1.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.List1.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.List1.SelectedItem = itemInfo1;
            this.List1.ShowUpDown = false;
            this.List1.Size = new System.Drawing.Size(360, 384);
            this.List1.TabIndex = 10;
            this.List1.UseColorGroup = false;
            this.List1.ItemSelected += new galriTra.Controls.DoOnItemSelected(this.List1_ItemSelected);
            this.List1.ItemChecked += new galriTra.Controls.DoOnItemChecked(this.List1_ItemChecked);
            // 
            // List2
            // 
            this.List2.BlockCheckBoxes = false;
            this.List2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.List2.ColorGroup = galriTra.Controls.EColorGroup.Orange;
            this.List2.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.List2.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.List2.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.List2.DisabledBackColor = System.Drawing.Color.White;
            this.List2.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.List2.FirstVisible = 0;
            this.List2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.List2.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.List2.Location = new System.Drawing.Point(408, 36);
            this.List2.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.List2.Name = "List2";
            this.List2.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.List2.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.List2.SelectedItem = itemInfo2;
            this.List2.ShowUpDown = false;
            this.List2.Size = new System.Drawing.Size(344, 384);
            this.List2.TabIndex = 11;
            this.List2.UseColorGroup = false;
            this.List2.ItemSelected += new galriTra.Controls.DoOnItemSelected(this.List2_ItemSelected);
            this.List2.ItemChecked += new galriTra.Controls.DoOnItemChecked(this.List2_ItemChecked);
            // 
            // AdminRightsLinesControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.List2);
            this.Controls.Add(this.List1);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lblLines);
            this.Controls.Add(this.lblUsers);
            this.Name = "AdminRightsLinesControl";
            this.Size = new System.Drawing.Size(784, 520);
            this.Load += new System.EventHandler(this.AdminRightsLinesControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		private void SetLanguage()
		{
			lblHeader.Text = Lang.Get(m_LangPref + "labels.linheader", "Контролирование пользователями внутренних и внешних линий:");
			lblUsers.Text = Lang.Get(m_LangPref + "labels.linusers", "Контролирующие пользователи");
			lblLines.Text = Lang.Get(m_LangPref + "labels.linlines", "Подчиняющиеся линии");
		}

		protected override void OnResize(EventArgs e)
		{
			int	lftBr = 16;

			List1.Location	= new Point(lftBr, 36);
			// Worked example with the designer size 784x520 and a 59-pixel button bar: List1 is
			// (784-48)/2 = 368 wide, List2 starts at 368+32 = 400 and is 784-48-368 = 368 wide,
			// and both are 520-36-59-28 = 397 high.
			List1.Size		= new Size((Width - lftBr * 3) / 2, Height - List1.Top - ButtonBar.Height - 28);
			List2.Location	= new Point(List1.Width + lftBr * 2, 36);
			List2.Size		= new Size(Width - lftBr * 3 - List1.Width, Height - List2.Top - ButtonBar.Height - 28);

			lblHeader.Left = lftBr;
			lblUsers.Location = new Point(lftBr, List1.Height + List1.Top + 4);
			lblLines.Location = new Point(List2.Left, List1.Height + List1.Top + 4);
			lblUsers.Width = List1.Width;
			lblLines.Width = List1.Width;

			base.OnResize (e);
		}


		#region IClientControl Members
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
		#endregion

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// When BlockAdmin_Check returns false nothing is saved and no button state changes.
			if (!ClientStatic.BlockAdmin_Check()) return;

			Guid cur = ClientStatic.CursorSet(Cursors.WaitCursor);
			// The pressed button stays disabled while the work runs; the finally block re-enables
			// it and restores the cursor even if Save or the reload throws.
			try {  ButtonBar.ChangeButtonEnable(Tag, false);

				switch ((int)Tag)
				{
					case 0:
						Save();
						// Save (tag 0) raises OnButtonClicked with the same tag after saving.
						if (OnButtonClicked != null) OnButtonClicked(Tag);
						break;

					case 1:
						Save();
						string strErr = "";
						// Apply (tag 1) saves, then asks the server to reload rights from the
						// database; the error text it returns is not used.
						ClientStatic.Admin_ReloadServerFromDB(lanvaria.Objects.ESrvReloadDirection.srdRights, ref strErr);
						break;
				}
			}
			finally { 
				ButtonBar.ChangeButtonEnable(Tag, true);
				ClientStatic.CursorClear(cur);
			}
		}

		private void AdminRightsLinesControl_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Build returns at once while List1 has items, so this is needed before Build can reload;
		/// the maps themselves are replaced inside Build.
		/// </summary>
		public void ClearLists()
		{
			List1.Items.Clear();
			List2.Items.Clear();
			LeftItemInfoById.Clear();
			RightItemInfoById.Clear();
		}
		
		private string GetLineTypeName(ELineType ltype)
		{
			return TextFunctions.GetLineTypeNameLower(ltype);
		}

		public void Build()
		{
			if (DesignMode) return;
			// Repeated calls are no-ops until ClearLists empties List1.
			if (List1.Items.Count != 0) return;

			List1.Items.Clear();
			List2.Items.Clear();
			m_ModifiedU.Clear();
			m_ModifiedL.Clear();
			LeftItemInfoById.Clear();
			RightItemInfoById.Clear();

			ItemInfo	item = new ItemInfo();
			ItemInfo	rightItem = new ItemInfo();


			m_Users = ClientStatic.CP.Admin_UserGroup_GetUserNamesAndGroupsDB();
			m_Lines = ClientStatic.CP.Admin_LinesInt_GetAll();
			m_Routes = ClientStatic.CP.Admin_CallRoutes_GetAll();
			m_U = ClientStatic.CP.Admin_UserGroup_GetUsersLineControlsDB();
			m_L.Clear();
			Guid allLines = new Guid("11111111-1111-1111-1111-111111111111"); // ВСЕ ЛИНИИ
			foreach(DictionaryEntry enu in m_U)
			{
				Guid uid = (Guid)enu.Key;
				ArrayList cal = (ArrayList)enu.Value;
				for (int i = 0; i < cal.Count; i++)
				{
					Guid lid = (Guid)cal[i];
					// Entries equal to this fixed id are rewritten in place to
					// CCallRoute.SvcAllLinesId, so m_U, m_L and the route item all use the same
					// key.
					if (lid.Equals(allLines))
					{
						lid = CCallRoute.SvcAllLinesId;
						cal[i] = lid;
					}
					ArrayList al = null;
					// m_L is filled as the inverse of m_U: for user A with lines [L1, L2], A is
					// appended to m_L[L1] and m_L[L2].
					al = m_L[lid] as ArrayList;
					if (al == null) 
					{
						al = new ArrayList();
						m_L[lid] = al;
					}
					al.Add(uid);
				}
			}

			m_Controls = ClientStatic.CP.Admin_UserGroup_GetUsersControlsDB();
			m_Controlled.Clear();
			foreach(DictionaryEntry enu in m_Controls)
			{
				Guid uid = (Guid)enu.Key;
				ArrayList cal = (ArrayList)enu.Value;
				for (int i = 0; i < cal.Count; i++)
				{
					Guid lid = (Guid)cal[i];
					ArrayList al = null;
					// Same inversion for user-to-user links: m_Controls[A] = [B] puts A into
					// m_Controlled[B].
					al = m_Controlled[lid] as ArrayList;
					if (al == null) 
					{
						al = new ArrayList();
						m_Controlled[lid] = al;
					}
					al.Add(uid);
				}
			}

			// заполняем списки 
			int count = m_Users.Count;
			lanvaria.Objects.CUserSimple us;
			for (int i = 0; i < count; i++)
			{
				us = m_Users[i] as lanvaria.Objects.CUserSimple;
				item = new ItemInfo();
				item.ID = us.Id;
				item.Text = us.Name;
				// Users with an empty or null department get no subtext.
				if (us.DepartmentName != null && us.DepartmentName != "")
				{
					item.SubText = us.DepartmentName;
				}
				List1.Items.Add(item);
				LeftItemInfoById[item.ID] = item;
			}
			// Sorting happens after LeftItemInfoById is filled; the lookup does not depend on list
			// order.
			List1.Items.SortByName();

			galriTra.Controls.ItemInfo XchRoute = null;
			galriTra.Controls.ItemInfo AllRoute = null;

			m_Routes.Sort();
			for (int i = 0; i < m_Routes.Count; i++)
			{
				CCallRoute intLineItem = m_Routes[i];
				rightItem = new ItemInfo();
				rightItem.ID = intLineItem.Id;
				rightItem.Text = intLineItem.Name;
				if (!string.IsNullOrWhiteSpace(intLineItem.RouteCode))
					rightItem.SubText = intLineItem.RouteCode.ToLower();

				// The all-lines and exchange routes are held back and appended after the other
				// routes, exchange first, so they sit between the routes and the lines.
				if (intLineItem.Id.Equals(CCallRoute.SvcAllLinesId))
				{
					AllRoute = rightItem;
				}
				else if (intLineItem.Id.Equals(CCallRoute.SvcXchLinesId))
				{
					XchRoute = rightItem;
				}
				else
				{
					List2.Items.Add(rightItem);
					RightItemInfoById[rightItem.ID] = rightItem;
				}
			}

			if (XchRoute != null)
			{
				List2.Items.Add(XchRoute);
				RightItemInfoById[XchRoute.ID] = XchRoute;
			}

			if (AllRoute != null)
			{
				List2.Items.Add(AllRoute);
				RightItemInfoById[AllRoute.ID] = AllRoute;
			}

			count = m_Lines.Count;
			for (int i = 0; i < count; i++)
			{
				lanvaria.Objects.CIntLine intLineItem = m_Lines[i];
				// OpcServer lines are never shown, so they get no right-side item and cannot be
				// checked or grayed.
				if (intLineItem.LineType != ELineType.OpcServer)
				{
					rightItem = new ItemInfo();
					rightItem.ID = intLineItem.ID;
					rightItem.Text = intLineItem.SystemNumStr + " " + intLineItem.Caption;
					string subt = GetLineTypeName(intLineItem.LineType);
					if (intLineItem.Department != null && intLineItem.Department.Name != string.Empty) subt += ", " +intLineItem.Department.Name;
					rightItem.SubText = subt;
					List2.Items.Add(rightItem);
					RightItemInfoById[rightItem.ID] = rightItem;
				}
			}

			List2.BlockCheckBoxes = false;

			// выбираем текущего пользователя
			if (List1.Items.Count > 0)
			{
				// The first user is selected on load and List1 checkboxes are blocked, so checks
				// are edited on the right-hand side.
				List1.SelectedItem = List1.Items[0];
				List1.BlockCheckBoxes = true;
				SelectInLists(List1.SelectedItem.ID, 1);
			}
		}

		public void Save()
		{
			// Nothing is sent unless a check change set Modified.
			if (!m_Modified)
				return;
			try
			{
				// обновляем контроль линий пользователем

				Hashtable h1 = new Hashtable();
				foreach (DictionaryEntry enu in LeftItemInfoById)
				{
					Guid id = (Guid)enu.Key;
					if (m_ModifiedU.Contains(id))
					{
						ArrayList al = m_U[id] as ArrayList;
						if (al == null)
							al = new ArrayList();
						// Each modified user's full current line list is sent, not just the
						// changed pair; an id with no list is sent as an empty list.
						h1[id] = al;
					}
				}

				// обновляем контроль пользователя линиями
				Hashtable h2 = new Hashtable();
				foreach (DictionaryEntry enu in RightItemInfoById)
				{
					Guid id = (Guid)enu.Key;
					if (m_ModifiedL.Contains(id))
					{
						ArrayList al = m_L[id] as ArrayList;
						if (al == null)
							al = new ArrayList();
						h2[id] = al;
					}
				}

				// UpdateChecked always marks both ends of a changed pair, so either hash carries
				// every change; only one is sent, h1 keyed by user when it is no larger than h2
				// keyed by line. Example: one user edited against three lines gives h1 = 1 and h2
				// = 3, so h1 is sent.
				if (h1.Count > 0 && h1.Count <= h2.Count)
					ClientStatic.CP.Admin_UserControlledLines_SaveHashes(h1, true);
				else if (h2.Count > 0)
					ClientStatic.CP.Admin_UserControlledLines_SaveHashes(h2, false);

				// Flags are cleared only after the call returns; if it throws, they stay set and
				// the next Save sends the same ids again.
				m_Modified = false;
				m_ModifiedU.Clear();
				m_ModifiedL.Clear();

			}
			catch (Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		private void SelectInLists(Guid id, int list)
		{
			List1.EmptyAll();
			List2.EmptyAll();

			int m;
			ArrayList al = new ArrayList();
			// list 1 means id is a user: its lines are checked on the right and lines of users it
			// reaches through m_Controls are grayed. Any other value treats id as a line: its
			// users are checked on the left and grayed by GrayControlsMe.
			if (list == 1) // left selected
			{
				List1.SelectedItem = LeftItemInfoById[id] as ItemInfo;
				al = m_U[id] as ArrayList;
				if (al != null)
				{
					for (m = 0; m < al.Count; m++)
					{
						ItemInfo itm = RightItemInfoById[(Guid)al[m]] as ItemInfo;
						if (itm != null)
							itm.Checked = true;
					}
				}
				GrayControlledByMe(id); // контролируемые линии выделяются для выбранного пользователя
			}
			else // right selected 
			{
				List2.SelectedItem = RightItemInfoById[id] as ItemInfo;
				al = m_L[id] as ArrayList;
				if (al != null)
				{
					for (m = 0; m < al.Count; m++)
					{
						ItemInfo itm = LeftItemInfoById[(Guid)al[m]] as ItemInfo;
						if (itm != null)
							itm.Checked = true;
					}
				}
				GrayControlsMe(); // контролирущие пользователи выделяются для выбранной линии
			}

			List1.Redraw();
			List2.Redraw();
		}

		/// <summary>
		/// Grays, on the left, every user that reaches a checked user through m_Controlled,
		/// transitively; the checked users themselves are grayed only if another checked user leads
		/// to them.
		/// </summary>
		private void GrayControlsMe()
		{
			List1.DegrayAll();
			foreach(DictionaryEntry enu in LeftItemInfoById)
			{
				Guid id = (Guid)enu.Key;
				ItemInfo itm = enu.Value as ItemInfo;
				if (itm != null && itm.Checked)
				{
					DoGrayControlsMe(id);
				}
			}
			List1.Redraw();
		}

		private void DoGrayControlsMe(Guid id)
		{
			ArrayList c = m_Controlled[id] as ArrayList;
			if (c == null)
				c = new ArrayList();
			for (int i = 0; i < c.Count; i++)
			{
				Guid gid = (Guid)c[i];
				ItemInfo itm = LeftItemInfoById[gid] as ItemInfo;
				// Already-gray items are skipped, which ends recursion on cycles such as A
				// controls B and B controls A.
				if (itm != null && !itm.Gray)
				{
					itm.Gray = true;
					DoGrayControlsMe(gid);
				}
			}
		}
		private void GrayControlledByMe(Guid id)
		{
			List2.DegrayAll();
			m_GrayVisited.Clear();
			// The selected user is marked visited first, so recursion never returns to it and its
			// own lines are not grayed unless another path colors them.
			m_GrayVisited[id] = true;
			DoGrayControlledByMe(id);
		}
		/// <summary>
		/// For each id in m_Controls, the lines in its m_U list are greyed on the right. Recursion
		/// continues only through ids that have a left-side item, and m_GrayVisited stops cycles.
		/// </summary>
		private void DoGrayControlledByMe(Guid id)
		{
			ArrayList c = m_Controls[id] as ArrayList;
			if (c == null)
				c = new ArrayList();
			for (int i = 0; i < c.Count; i++)
			{
				Guid gid = (Guid)c[i];
				if (LeftItemInfoById.Contains(gid) && !m_GrayVisited.Contains(gid))
				{
					m_GrayVisited[gid] = true;
					ColorLinesByUser(gid);
					DoGrayControlledByMe(gid);
				}
			}
		}
		private void ColorLinesByUser(Guid id)
		{
			// Users with no m_U entry gray nothing; ids without a right-side item are skipped.
			ArrayList al = m_U[id] as ArrayList;
			if (al == null)
				return;
			for (int m = 0; m < al.Count; m++)
			{
				ItemInfo itm = RightItemInfoById[(Guid)al[m]] as ItemInfo;
				if (itm != null)
					itm.Gray = true;
			}
		}

		#region IAdminRightsSelectedUser
		public int FirstVisibleRow
		{
			get { return m_FirstVisibleRow; }
			set
			{
				// Negative rows are ignored and the old value is kept.
				if (value < 0) return;

				m_FirstVisibleRow = value;
				List1.FirstVisible = value;
			}
		}

		public Guid SelectedUser
		{
			get { return m_SelectedUser; }
			set
			{
				m_SelectedUser = value;
				// Guid.Empty is only stored. Another id is searched linearly in List1; if found it
				// is selected, scrolled into view and handled as a click, and if not found it is
				// stored with no visible change.
				if (m_SelectedUser != Guid.Empty)
				{
					for (int i = 0; i < List1.Items.Count; i++)
					{
						ItemInfo itm = List1.Items[i];
						if (itm.ID == m_SelectedUser)
						{
							List1.SelectedItem = itm;
							List1.MakeSelectedVisible();
							List1_ItemSelected(itm);
							break;
						}
					}
				}
			}
		}

        #endregion

        #region Events
        private void List1_ItemSelected(ItemInfo item)
		{
			// Records the user and scroll row so they can be restored after Save; the selected
			// side's checkboxes are then blocked and the other side's opened.
			m_SelectedUser = item.ID;
			m_FirstVisibleRow = List1.FirstVisible;
			SelectInLists(item.ID, 1);

			List1.BlockCheckBoxes = true;
			List2.BlockCheckBoxes = false;
		}
		private void List2_ItemSelected(ItemInfo item)
		{
			// Selecting a line clears the stored user, since the left list now shows that line's
			// users.
			m_SelectedUser = Guid.Empty;
			SelectInLists(item.ID, 2);

			List1.BlockCheckBoxes = false;
			List2.BlockCheckBoxes = true;
		}
		private void UpdateChecked(Guid g1, Guid g2, bool Value)
		{
			// Example: checking line L for user U adds L to m_U[U] and U to m_L[L]; unchecking
			// removes both. The Contains tests stop duplicates when a check is repeated.
			ArrayList u = m_U[g1] as ArrayList;
			if (u == null)
			{
				u = new ArrayList();
				m_U[g1] = u;
			}
			m_ModifiedU[g1] = true;

			ArrayList l = m_L[g2] as ArrayList;
			if (l == null)
			{
				l = new ArrayList();
				m_L[g2] = l;
			}
			m_ModifiedL[g2] = true;

			if (Value)
			{
				if (!u.Contains(g2))
					u.Add(g2);
				if (!l.Contains(g1))
					l.Add(g1);
			}
			else
			{
				u.Remove(g2);
				l.Remove(g1);
			}

			Modified = true;
		}
		private void List1_ItemChecked(ItemInfo item, bool Value)
		{
			Guid lid1 = item.ID;
			// Left checkboxes are open only while a line is selected on the right, so that line is
			// the second end of the pair.
			Guid lid2 = List2.SelectedItem.ID;
			UpdateChecked(lid1, lid2, Value);
			InvalidGray = true;
		}
		private void List2_ItemChecked(ItemInfo item, bool Value)
		{
			// Mirror case: the selected user on the left is the first end of the pair.
			Guid lid1 = List1.SelectedItem.ID;
			Guid lid2 = item.ID;
			UpdateChecked(lid1, lid2, Value);
			InvalidGray = true;
		}
		private void Application_Idle(object sender, EventArgs e)
		{
			// Only GrayControlsMe is rerun here, whichever side is selected; the flag is cleared
			// first, so one recompute covers any number of checks made before the idle pass.
			if (InvalidGray)
			{
				InvalidGray = false;
				GrayControlsMe();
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
	}
}
