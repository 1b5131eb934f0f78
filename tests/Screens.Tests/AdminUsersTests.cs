using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.Numbers.Sub;
using galriTra.Admin.Rights;
using galriTra.Admin.Workplaces;
using galriTra.Admin.Workplaces.Drawing;
using galriTra.Admin.Workplaces.PropertyPages;
using galriTra.Admin.Workplaces.Sub;
using galriTra.Admin.Rights.Sub;
using galriTra.Admin.Users;
using galriTra.Admin.Users.Sub;
using galriTra.Admin.Users.Sub.Roles;
using galriTra.Admin.Users.Sub.Users;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.ServerStandIn;
using lanvaria.Service;
using Xunit;

namespace Screens.Tests
{
	public class AdminUsersTests : AdminSession
	{
		/// <summary>Opens the editor of a new user and fills its card (a generated password); returns the password.</summary>
		private static string FillNewUser(AdminUserViewControl scr, string name, string login, string department)
		{
			Invoke(scr, "UserList_OnEditUser", new object[] { null });
			AdminUserSettings ed = Field<AdminUserSettings>(scr, "m_UserEdit");
			AdminUserCardControl card = Field<AdminUserCardControl>(ed, "adminUserCardControl");
			Field<lanvariaTextEdit2>(card, "FullNameTextEdit").Text = name;
			Field<lanvariaTextEdit2>(card, "LoginTextEdit").Text = login;
			lanvariaComboBox2 dep = Field<lanvariaComboBox2>(card, "OtdelComboBox");
			dep.SelectedIndex = Enumerable.Range(0, dep.Properties.Items.Count).First(i => dep.Properties.Items[i].ToString() == department);
			Invoke(card, "lblLinkGeneratePass_LinkClicked", null, null);
			return Field<lanvariaTextEditPass2>(card, "PasswordTextEdit").Text;
		}

		private static void Save(AdminUserViewControl scr)
		{
			Invoke(Field<AdminUserSettings>(scr, "m_UserEdit"), "ButtonBar_OnButtonPressed", 1);
		}

		private static void Focus(AdminViewUserControl list, string login)
		{
			OGrid2 grid = Field<OGrid2>(list, "oUserGridControl");
			grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).First(i => ((AdminViewUserControl.CUserInfo)grid.GetRow(i)).Login == login);
		}

		/// <summary>Reloads the list (the list takes a reload a second after the last).</summary>
		private static void Refresh(AdminViewUserControl list)
		{
			Pump(() => false, 1100);
			Invoke(list, "UserRefresh");
		}

		[Fact]
		public void UsersAddedWithPhotoRoleAndNumberSearchedEditedDeletedAndLogIn()
		{
			AdminUserViewControl scr = (AdminUserViewControl)Open(ERoleRights.ViewAdminUsers);
			AdminViewUserControl list = Field<AdminViewUserControl>(scr, "m_UserList");

			// A user with a photo (as the card's Choose makes it), the Operators role and a number.
			string pass = FillNewUser(scr, "Oleg Kuznetsov", "kuznetsov", "Operators");
			AdminUserSettings ed = Field<AdminUserSettings>(scr, "m_UserEdit");
			string photo = Path.Combine(LanvariaApp.TempDirectory, "UserPhoto", "new.jpg");
			Directory.CreateDirectory(Path.GetDirectoryName(photo));
			using (Bitmap bmp = new Bitmap(40, 30)) bmp.Save(photo, ImageFormat.Jpeg);
			CUserPhotoImage img = new CUserPhotoImage() { ModifiedUser = new CGuidString(ClientStatic.User.ID, ClientStatic.User.Name), Data = File.ReadAllBytes(photo) };
			img.ImageFileInfo.Name = "new.jpg";
			img.ImageFileInfo.Location = photo;
			Field<AdminUserCardControl>(ed, "adminUserCardControl").UserImageData = img;
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(scr, "Tab");
			tab.ActiveTabIndex = 1;
			AdminUserAccess access = Field<AdminUserAccess>(ed, "adminUserAccess");
			TreeSimpleItemInfo operators = Field<lanvariaTreeSimple>(access, "roleTree").Items.Cast<TreeSimpleItemInfo>().First(i => i.Text == "Operators");
			operators.Checked = true;
			Invoke(access, "roleTree_NodeChecked", operators, true);
			tab.ActiveTabIndex = 2;
			AdminUserNumbersControl nums = Field<AdminUserNumbersControl>(ed, "adminUserNumbersControl");
			Invoke(nums, "CrButton_Click", null, EventArgs.Empty);
			InnerNumberEditor numed = Field<InnerNumberEditor>(nums, "innerNumberEditor");
			Field<lanvariaTextEdit2>(numed, "txeNumber").Text = "150";
			Field<lanvariaTextEdit2>(numed, "txeDescription").Text = "Kuznetsov";
			Field<galriTra.Admin.Numbers.Sub.Editors.CtrlStandard>(numed, "m_CtrlStandard").HuntMode = CRule.EMode.Circle;
			Save(scr);
			StandInServer.UserRecord sid = Server.FindUser("kuznetsov");
			Assert.Equal(new object[] { "Oleg Kuznetsov", "Operators", pass }, new object[] { sid.User.Name, sid.User.ParentGroup.Name, sid.Password });
			Assert.NotNull(Server.Photos[sid.User.ID].Data);
			Assert.Contains(Server.Numbers, n => n.Prefix == "150");

			// The new user logs in, with the rights of its role.
			CUser user = null; CWorkPlace wp = null; LoginData data = null;
			Assert.Equal(0, new ClientHandler(Server).Login(ELoginMode.Lanvaria, "kuznetsov", pass, "", "t2", ref user, ref wp, ref data));
			Assert.True(user.RightIsSet("ViewOfficePersonels"));

			// A second user; search; edit; delete.
			FillNewUser(scr, "Olga Smirnova", "smirnova", "Administrators");
			Save(scr);
			Assert.NotNull(Server.FindUser("smirnova"));
			Refresh(list);
			Invoke(list, "GridSearch", "Smirn");
			Assert.True(Field<ArrayList>(list, "m_UserInfo").Cast<AdminViewUserControl.CUserInfo>().Single(u => u.SearchTop).Login == "smirnova");
			Focus(list, "smirnova");
			Invoke(list, "EditUser");
			Field<lanvariaTextEdit2>(Field<AdminUserCardControl>(ed, "adminUserCardControl"), "FullNameTextEdit").Text = "Olga Smirnova-Petrova";
			Save(scr);
			Assert.Equal("Olga Smirnova-Petrova", Server.FindUser("smirnova").User.Name);
			Refresh(list);
			Focus(list, "smirnova");
			Answer(DialogResult.Yes);
			Invoke(list, "DeleteUser");
			Assert.Null(Server.FindUser("smirnova"));

			// A duplicate login is refused with the screen's message; the editor stays open.
			FillNewUser(scr, "Ivan Second", "ivanov", "Operators");
			Answer(DialogResult.OK);
			Save(scr);
			Assert.Equal("Ivan Ivanov", Server.FindUser("ivanov").User.Name);
			Assert.True(Field<AdminUserSettings>(scr, "m_UserEdit").Visible);
		}

		/// <summary>Presses the button of this text as the mouse does: the control on top at the button's centre is the button itself.</summary>
		internal static void Press(Control page, string text)
		{
			Func<Control, System.Collections.Generic.IEnumerable<Control>> all = null;
			all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
			ButtonBase b = all(page).OfType<ButtonBase>().First(x => x.Visible && x.Text == text);
			Point at = b.PointToScreen(new Point(b.Width / 2, b.Height / 2));
			Control hit = page;
			for (Control c = page; c != null; c = c.GetChildAtPoint(c.PointToClient(at), GetChildAtPointSkip.Invisible)) hit = c;
			Assert.Same(b, hit);
			Invoke(b, "OnClick", EventArgs.Empty);
		}

		[Fact]
		public void RolesCreatedWithUsersEditedDeleted()
		{
			AdminUserViewControl scr = (AdminUserViewControl)Open(ERoleRights.ViewAdminUsers);
			Field<lanvariaTabPanel>(scr, "Tab").ActiveTabIndex = 1;
			AdminRolesList roles = Field<AdminRolesList>(scr, "m_RolesList");
			Invoke(roles, "ButtonBar_OnButtonPressed", (int)BtnClicked.Add);
			AdminRolesEdit ed = Field<AdminRolesEdit>(scr, "m_RoleEdit");
			Field<lanvariaTextEdit2>(ed, "NameEdit").Text = "Supervisors";
			TreeSimpleItemInfo right = Field<lanvariaTreeSimple>(ed, "RightsTree").Items.Cast<TreeSimpleItemInfo>().First(i => i.Text == "VoiceMonitor");
			Invoke(ed, "RightsTree_NodeCanChecked", right, true);
			Press(ed, "Сохранить");
			CRole2 saved = Server.BuildRoles().Values.Single(r => r.Name == "Supervisors");
			Assert.Equal(1, saved.Rights["VoiceMonitor"]);

			// The users that have it: ivanov is given it through his access, then shown and taken off.
			CUser ivanov = ClientStatic.CP.Admin_UserGroup_GetUserDB(Server.FindUser("ivanov").User.ID);
			ivanov.Roles.Add(saved);
			ClientStatic.CP.AdminRoles_SaveUserRoles(ivanov, new ArrayList(), new ArrayList());
			Assert.True(Server.FindUser("ivanov").User.RightIsSet("VoiceMonitor"));
			AdminRolesList.BtnClickHandler open = (AdminRolesList.BtnClickHandler)Delegate.CreateDelegate(typeof(AdminRolesList.BtnClickHandler), scr, "RolesList_BtnClick");
			open(roles.RolesList.Cast<CRole2>().Single(r => r.Name == "Supervisors"));
			AdminRightsTree users = Field<AdminRightsTree>(scr, "m_RoleUsers");
			TreeSimpleItemInfo dep = Field<lanvariaTreeSimple>(users, "UsersTree").Items[0].Children[0];
			TreeSimpleItemInfo iv = dep.Children.Cast<TreeSimpleItemInfo>().Single();
			Assert.Equal(new object[] { "Ivan Ivanov", true }, new object[] { iv.Text, iv.Checked });
			iv.Checked = false;
			Invoke(users, "UsersTree_NodeChecked", iv, false);
			Field<lanvariaTextEdit2>(ed, "NameEdit").Text = "Seniors";
			Invoke(users, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal(0, Server.BuildRoles().Values.Single(r => r.Name == "Seniors").UserCount);
			Assert.False(Server.FindUser("ivanov").User.RightIsSet("VoiceMonitor"));

			// Deleted when the question is answered yes; the administrators' role cannot be.
			OGrid2 grid = Field<OGrid2>(roles, "RolesGridControl");
			grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).First(i => ((CRole2)grid.GetRow(i)).Name == "Seniors");
			Answer(DialogResult.No);
			Press(roles, "Удалить");
			Assert.Contains(Server.BuildRoles().Values, r => r.Name == "Seniors");
			Answer(DialogResult.Yes);
			Press(roles, "Удалить");
			Assert.DoesNotContain(Server.BuildRoles().Values, r => r.Name == "Seniors");
			grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).First(i => ((CRole2)grid.GetRow(i)).Name == "Administrators");
			Answer(DialogResult.OK);
			Invoke(roles, "ButtonBar_OnButtonPressed", (int)BtnClicked.Delete);
			Assert.Contains(Server.BuildRoles().Values, r => r.Name == "Administrators");
		}
	}

	public class AdminRightsTests : AdminSession
	{
		/// <summary>Shows the tab, chooses the user on the left and clicks the boxes of the items of these texts on the right (one clicked twice is unticked), then Apply.</summary>
		private static Control Tick(AdminRightsControl scr, int tab, Guid user, params string[] items)
		{
			Field<lanvariaTabPanel>(scr, "TabPanel").ActiveTabIndex = tab;
			Control page = Field<Control>(scr, "m_CurrentControl");
			((IAdminRightsSelectedUser)page).SelectedUser = user;
			foreach (string text in items) Click(page, "List2", text, true);
			Invoke(page, "ButtonBar_OnButtonPressed", 1);
			return page;
		}

		/// <summary>Clicks the row of the page's list whose text starts so: on its box, or on its text.</summary>
		private static void Click(Control page, string list, string text, bool box)
		{
			lanvariaCheckBox b = Field<Panel>(Field<lanvariaCheckBoxList>(page, list), "m_Panel").Controls.OfType<lanvariaCheckBox>().First(c => c.Text.StartsWith(text));
			Xdo(b, box ? new Point(b.LeftMargin + b.RectSize / 2, b.TopMargin + b.RectSize / 2) : new Point(b.RectSize + 30, b.Height / 2));
		}

		/// <summary>A click of the X server's mouse (xdotool, as a user's) at a point of a control; the windows take it.</summary>
		private static void Xdo(Control c, Point at)
		{
			Point p = c.PointToScreen(at);
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "mousemove " + p.X + " " + p.Y + " click 1") { UseShellExecute = false }).WaitForExit();
			Pump(() => false, 300);
		}

		/// <summary>The middle of the arrow a box draws pointing up: of its two arrows (pixels of its arrow colour), the one whose lowest row is its widest.</summary>
		private static Point UpArrow(lanvariaCheckBox box)
		{
			Assert.True(box.Enabled);
			using (Bitmap bmp = new Bitmap(box.Width, box.Height))
			{
				box.DrawToBitmap(bmp, new Rectangle(Point.Empty, box.Size));
				int arrow = Field<Color>(box, "m_ArrowsColor").ToArgb();
				var px = (from x in Enumerable.Range(box.Width - 40, 40) from y in Enumerable.Range(0, box.Height) where bmp.GetPixel(x, y).ToArgb() == arrow select new Point(x, y)).ToList();
				foreach (var a in px.GroupBy(p => p.X < px.Min(q => q.X) + 10))
				{
					int top = a.Min(p => p.Y), bottom = a.Max(p => p.Y);
					if (a.Count(p => p.Y == bottom) > a.Count(p => p.Y == top)) return new Point((int)a.Average(p => p.X), (top + bottom) / 2);
				}
				throw new Xunit.Sdk.XunitException("no arrow drawn up");
			}
		}

		private static string[] Checked(Control page)
		{
			return Field<lanvariaCheckBoxList>(page, "List2").Items.Cast<ItemInfo>().Where(i => i.Checked && i.Enabled).Select(i => i.Text).ToArray();
		}

		[Fact]
		public void ControlledUsersLinesAndLineOrderAreSavedAndShownAgain()
		{
			AdminRightsControl scr = (AdminRightsControl)Open(ERoleRights.ViewAdminRights);
			StandInServer.UserRecord admin = Server.FindUser("admin"), ivanov = Server.FindUser("ivanov"), petrova = Server.FindUser("petrova");
			Tick(scr, 0, admin.User.ID, "Ivan Ivanov", "Anna Petrova");
			Tick(scr, 1, admin.User.ID, "101", "102");
			Control ext = Tick(scr, 2, admin.User.ID, "E1", "E2", "E3", "E3");
			// A line chosen by a click on its text, then the user by a click on his (his boxes only choose): E3's box ticks
			// it last, and the ▲ drawn on E2's row moves it above E1, still ticked.
			Click(ext, "List2", "E1", false);
			Click(ext, "List1", "Administrator", false);
			Assert.Equal(admin.User.ID, ((IAdminRightsSelectedUser)ext).SelectedUser);
			Click(ext, "List2", "E3", true);
			lanvariaCheckBox e2 = Field<Panel>(Field<lanvariaCheckBoxList>(ext, "List2"), "m_Panel").Controls.OfType<lanvariaCheckBox>().Single(b => b.Text.StartsWith("E2"));
			Xdo(e2, UpArrow(e2));
			Invoke(ext, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal(new[] { ivanov.User.ID, petrova.User.ID }.OrderBy(g => g), admin.User.ControlledByMeGuids.Cast<Guid>().OrderBy(g => g));
			Assert.Contains(admin.User.ID, ivanov.User.ControlsMeGuids.Cast<Guid>());
			Assert.Equal(2, Server.LineControls[admin.User.ID].Count);
			Assert.Equal(new[] { "E2", "E1", "E3" }.Select(n => Server.ExtLines.Find(l => l.SystemNumStr == n).ID), Server.ExtLineOrder[admin.User.ID]);

			// A new login gets whom it controls; the screen shown again has it all.
			CUser user = null; CWorkPlace wp = null; LoginData data = null;
			Assert.Equal(0, new ClientHandler(Server).Login(ELoginMode.Lanvaria, "admin", "admin", "", "t3", ref user, ref wp, ref data));
			Assert.Equal(2, user.ControlledByMeGuids.Count);
			scr.ClientHide();
			scr.ClientShow();
			string[][] shown = new string[3][];
			for (int tab = 0; tab < 3; tab++)
			{
				Field<lanvariaTabPanel>(scr, "TabPanel").ActiveTabIndex = tab;
				Control page = Field<Control>(scr, "m_CurrentControl");
				((IAdminRightsSelectedUser)page).SelectedUser = admin.User.ID;
				shown[tab] = Checked(page);
			}
			Assert.Equal(new[] { "Anna Petrova", "Ivan Ivanov" }, shown[0].OrderBy(t => t));
			Assert.Equal(2, shown[1].Count(t => t.StartsWith("101") || t.StartsWith("102")));
			Assert.Equal(new[] { "E2", "E1", "E3" }, shown[2].Select(t => t.Substring(0, 2)));
		}
	}

	public class AdminWorkplacesTests : AdminSession
	{
		/// <summary>Adds an object of the kind as the map's context menu does, at the point.</summary>
		private static CObjectWP Add(WPEditorControl ed, string menu, int x, int y)
		{
			typeof(WPEditorControl).GetField("PopupMouseX", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ed, x);
			typeof(WPEditorControl).GetField("PopupMouseY", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ed, y);
			Invoke(ed, menu, null, EventArgs.Empty);
			return (CObjectWP)ed.Script.ObjectList[ed.Script.ObjectList.Count - 1];
		}

		[Fact]
		public void MapIsLockedDrawnSavedLoadedExportedAndSavedAsImage()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			ParentAdminWorkplaces scr = (ParentAdminWorkplaces)Open(ERoleRights.ViewAdminOfficeMap);
			WPEditorControl ed = Field<WPEditorControl>(scr, "WPEditor");

			// The map's lock is this session's: another admin session is refused it, and its save too.
			CUser other = null; CWorkPlace wp = null; LoginData data = null;
			ClientHandler second = new ClientHandler(Server);
			Assert.Equal(0, second.Login(ELoginMode.Lanvaria, "admin", "admin", "", "t4", ref other, ref wp, ref data));
			Assert.False(second.Admin_SetMonopoly("WP"));
			Assert.NotNull(second.Admin_SaveWPStreamArray(new byte[] { 1 })[0]);

			// A server, two IP phones linked to it, and a room.
			CObjectWP srv = Add(ed, "miAddSrv_Click", 100, 100);
			CObjectWPIpPhone ph1 = (CObjectWPIpPhone)Add(ed, "miAddSip_Click", 300, 100);
			CObjectWPIpPhone ph2 = (CObjectWPIpPhone)Add(ed, "miAddSip_Click", 300, 200);
			Invoke(ed, "CreateNewObject", EObjectWPType.wptypeRoom, 250, 50, 200, 250, true);
			Invoke(ed, "BuildRelationLine", srv, ph1, ERelationType.rtypeTCP, "");
			// The second link drawn with the tool window's link: from the server to the phone, a click on each.
			AdminUsersTests.Press(Field<ObjectPanelForm>(ed, "ObjectForm"), "Связь");
			Control map = Field<Control>(ed, "pBox");
			foreach (CObjectWP o in new[] { srv, ph2 })
			{
				Point at = new Point(o.Left + o.Width / 2 - Field<int>(ed, "offsX"), o.Top + o.Height / 2 - Field<int>(ed, "offsY"));
				Invoke(map, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0));
				Invoke(map, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
				Invoke(map, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
			}
			Assert.Equal(2, ed.Script.LineList.Count);

			// The first phone's properties.
			ed.Locate(ph1);
			ed.SetProperties();
			PropertyIP pip = Field<PropertyIP>(scr, "pIP");
			Field<lanvariaTextEdit2>(pip, "NameEdit").Text = "Reception";
			Field<lanvariaTextEdit2>(pip, "AccountEdit").Text = "201";
			Invoke(pip, "ButtonBar_OnButtonPressed", 0);
			Assert.Equal(new object[] { "Reception", "201" }, new object[] { ph1.Name, ph1.AccountName });

			// Saved from the saving page, and loaded again as saved.
			Field<lanvariaTabPanel>(scr, "Tab").ActiveTabIndex = 2;
			AdminUsersTests.Press(Field<TestSave>(scr, "tsCtrl"), "Сохранить");
			Assert.NotNull(Server.Map);
			ed.ReloadDB();
			CObjectWPIpPhone back = ed.Script.ObjectList.OfType<CObjectWPIpPhone>().Single(o => o.Name == "Reception");
			Assert.Equal("201", back.AccountName);
			Assert.Equal(4, ed.Script.ObjectList.Count);
			Assert.Equal(2, ed.Script.LineList.Count);

			// Exported to CSV, saved as an image.
			string csv = Path.Combine(Path.GetTempPath(), "map-" + Guid.NewGuid().ToString("N") + ".csv");
			string png = Path.ChangeExtension(csv, ".png");
			Invoke(ed, "ExportSettingsCSV", csv, false);
			Assert.Contains("Reception", File.ReadAllText(csv));
			ed.SaveToBitmap(png, true, 1.0f);
			using (Image img = Image.FromFile(png)) Assert.True(img.Width > 0);
			File.Delete(csv);
			File.Delete(png);
		}

		[Fact]
		public void SipGateWithAnIncomingStreamIsLinkedToAnIpPhone()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			ParentAdminWorkplaces scr = (ParentAdminWorkplaces)Open(ERoleRights.ViewAdminOfficeMap);
			WPEditorControl ed = Field<WPEditorControl>(scr, "WPEditor");
			CObjectWPSipGate gate = (CObjectWPSipGate)Add(ed, "miAddGate_Click", 100, 100);
			CObjectWPIpPhone phone = (CObjectWPIpPhone)Add(ed, "miAddSip_Click", 300, 100);
			gate.SipStreams.Add(new CSipChannelStream() { Id = Guid.NewGuid(), Name = "Trunk", LineType = ESipStreamLineType.Incoming });

			// A link drawn with the tool window's link: from the gate to the phone, a click on each.
			AdminUsersTests.Press(Field<ObjectPanelForm>(ed, "ObjectForm"), "Связь");
			Control map = Field<Control>(ed, "pBox");
			foreach (CObjectWP o in new CObjectWP[] { gate, phone })
			{
				Point at = new Point(o.Left + o.Width / 2 - Field<int>(ed, "offsX"), o.Top + o.Height / 2 - Field<int>(ed, "offsY"));
				Invoke(map, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0));
				Invoke(map, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
				Invoke(map, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
			}
			CRelationLine line = Assert.Single(ed.Script.LineList.Cast<CRelationLine>());
			Assert.Equal(ERelationType.rtypeTCP, line.Type);
			Assert.Same(gate, phone.ParentLAN);
		}

		[Fact]
		public void MapLockIsTakenAgainWhenTheMapIsShownAgain()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			Open(ERoleRights.ViewAdminOfficeMap);
			CUser other = null; CWorkPlace wp = null; LoginData data = null;
			ClientHandler second = new ClientHandler(Server);
			Assert.Equal(0, second.Login(ELoginMode.Lanvaria, "admin", "admin", "", "t4", ref other, ref wp, ref data));
			Assert.False(second.Admin_SetMonopoly("WP"));

			// Hidden with no edits (the lock is let go), then shown again: the lock is this session's again.
			Open(ERoleRights.ViewAdminLines);
			Open(ERoleRights.ViewAdminOfficeMap);
			Assert.False(second.Admin_SetMonopoly("WP"));
		}
	}
}
