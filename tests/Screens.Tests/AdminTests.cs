using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.Hardware;
using galriTra.Admin.Hardware.Sub;
using galriTra.Admin.Lines;
using galriTra.Admin.Lines.Sub;
using galriTra.Admin.Numbers;
using galriTra.Admin.Numbers.Sub;
using galriTra.Admin.Numbers.Sub.Editors;
using galriTra.Admin.Plugins;
using galriTra.Admin.Settings;
using galriTra.Admin.Settings.Sub;
using galriTra.Admin.Settings.Sub.Settings;
using galriTra.Admin.Settings.Sub.Settings.Controls;
using lanvaria.Service.TaskManagerSpace.SVC;
using galriTra.Admin.Plugins.SubControls;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using galriTra.Office.Monitoring;
using galriTra.Office.Monitoring.Sub;
using lanvaria.ServerStandIn;
using lanvaria.Service;
using System.IO;
using galriTra.Controls;
using lanvaria.Objects;
using Xunit;
using static galriTra.Controls.OGrid2;

namespace Screens.Tests
{
	/// <summary>Helpers of the administration screens' tests.</summary>
	public abstract class AdminSession : ScreenSession
	{
		/// <summary>Answers the next message box shown (a modal lanvariaMB) with the given button.</summary>
		protected static void Answer(DialogResult result)
		{
			Timer t = NewTimer();
			t.Tick += delegate
			{
				lanvariaMB.MsgBox mb = Application.OpenForms.OfType<lanvariaMB.MsgBox>().FirstOrDefault();
				if (mb == null) return;
				t.Stop();
				mb.CanClose = true;
				mb.DialogResult = result;
				mb.Close();
			};
			t.Start();
		}

		/// <summary>Shows the screen of the administration place with this caption (one with no right of its own).</summary>
		protected Control OpenAdmin(string caption)
		{
			Open(ERoleRights.ViewAdminLines);
			ScreenPlaces.Place p = MainForm.ScreenPlaces.ShownPlaces.First(x => x.Caption == caption);
			MainForm.ScreenPlaces.ShowPlace(p);
			Application.DoEvents();
			return MainForm.ScreenPlaces.CurrentScreen;
		}

		/// <summary>Answers the next file dialog with the file (Mono's dialog: its name box, then Open).</summary>
		protected static void AnswerFile(string path)
		{
			const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			Timer t = NewTimer();
			t.Tick += delegate
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "DialogForm");
				if (f == null) return;
				t.Stop();
				object dlg = f.GetType().GetFields(AnyInstance).Where(x => typeof(CommonDialog).IsAssignableFrom(x.FieldType)).Select(x => x.GetValue(f)).First();
				((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", AnyInstance).GetValue(dlg)).Text = path;
				((Button)typeof(FileDialog).GetField("openSaveButton", AnyInstance).GetValue(dlg)).PerformClick();
			};
			t.Start();
		}

		/// <summary>Clicks the middle of a grid's cell, through the grid's own mouse handlers.</summary>
		internal static void ClickCell(OGrid2 grid, int row, CDataColumn column)
		{
			System.Drawing.Rectangle r = grid.GetCellBounds(row, column);
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
			Invoke(grid, "OnMouseDown", e);
			Invoke(grid, "OnMouseUp", e);
		}

		/// <summary>Types the text into an editor key by key and presses Enter.</summary>
		internal static void Type(Control editor, string text)
		{
			foreach (char c in text) Invoke(editor, "OnKeyPress", new KeyPressEventArgs(c));
			Invoke(editor, "ProcessCmdKey", new Message(), Keys.Return);
		}

		/// <summary>Writes a cell as the grid's editor does (the row's value, then RowUpdated).</summary>
		protected static void Edit(OGrid2 grid, string column, object owner, Func<object, bool> row, object value)
		{
			int h = Enumerable.Range(0, grid.RowCount).First(i => row(grid.GetRow(i)));
			grid.SetRowCellValue(h, Field<CDataColumn>(owner, column), value);
		}
	}

	public class LinesTests : AdminSession
	{
		[Fact]
		public void LinesAreSavedAndRoutesAddedEditedDeleted()
		{
			ParentAdminLines scr = (ParentAdminLines)Open(ERoleRights.ViewAdminLines);
			AdminExtLinesControl ext = Field<AdminExtLinesControl>(scr, "adminExtLinesControl");
			OGrid2 grid = Field<OGrid2>(ext, "gridItems");
			Edit(grid, "colPrefix", ext, r => ((CExtLine)r).SystemNumStr == "E1", "9");
			Edit(grid, "colCanAutoDial", ext, r => ((CExtLine)r).SystemNumStr == "E2", true);
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(scr, "Tab");
			tab.ActiveTabIndex = 1;
			AdminIntLinesControl intl = Field<AdminIntLinesControl>(scr, "adminIntLinesControl");
			Edit(Field<OGrid2>(intl, "gridItems"), "colName", intl, r => ((CIntLine)r).SystemNumStr == "103", "Hall");
			Assert.Equal("9", Server.ExtLines.GetById(Server.ExtLines.Find(l => l.SystemNumStr == "E1").ID).Prefix);
			Assert.True(Server.ExtLines.Find(l => l.SystemNumStr == "E2").CanAutoDial);
			Assert.Equal("Hall", Server.IntLines.Find(l => l.SystemNumStr == "103").Caption);

			// A route: added with two lines, edited, deleted.
			tab.ActiveTabIndex = 2;
			Invoke(scr, "ButtonBar_OnButtonPressed", 1);
			AdminDirectionEditorControl ed = Field<AdminDirectionEditorControl>(scr, "adminDirectionEditorControl");
			Field<lanvariaTextEdit2>(ed, "txtName").Text = "City";
			CheckedListBox lines = Field<CheckedListBox>(ed, "listLines");
			lines.SetItemChecked(0, true);
			lines.SetItemChecked(1, true);
			Invoke(scr, "ButtonBar_OnButtonPressed", 1);
			CCallRoute saved = Assert.Single(Server.Routes);
			Assert.Equal("City", saved.Name);
			Assert.Equal(2, saved.Lines.Count);

			AdminDirectionsControl dirs = Field<AdminDirectionsControl>(scr, "adminDirectionsControl");
			Field<OGrid2>(dirs, "gridItems").FocusedRowHandle = 0;
			Invoke(scr, "ButtonBar_OnButtonPressed", 2);
			Field<lanvariaTextEdit2>(ed, "txtName").Text = "City lines";
			Invoke(scr, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal("City lines", Assert.Single(Server.Routes).Name);
			Assert.Equal(2, Server.Routes[0].Lines.Count);

			Field<OGrid2>(dirs, "gridItems").FocusedRowHandle = 0;
			Answer(DialogResult.Yes);
			Invoke(scr, "ButtonBar_OnButtonPressed", 3);
			Assert.Empty(Server.Routes);
		}

		[Fact]
		public void ComLineFlagsAreNotEdited()
		{
			ParentAdminLines scr = (ParentAdminLines)Open(ERoleRights.ViewAdminLines);
			AdminExtLinesControl ext = Field<AdminExtLinesControl>(scr, "adminExtLinesControl");
			OGrid2 grid = Field<OGrid2>(ext, "gridItems");
			grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).First(i => ((CExtLine)grid.GetRow(i)).LineType == ELineType.COM);
			grid.FocusedColumn = Field<CDataColumn>(ext, "colCanAutoDial");
			CancelEventArgs e = new CancelEventArgs();
			Invoke(ext, "gridItems_ShowingEditor", grid, e);
			Assert.True(e.Cancel);
		}
		}

	public class NumbersTests : AdminSession
	{
		/// <summary>Opens the editor of a new number (the list's Add) and fills the number and its type.</summary>
		private static InnerNumberEditor AddNumber(InnerNumbersControl scr, string number, int type)
		{
			Invoke(Field<InnerNumbersList>(scr, "numberList"), "ButtonBar_OnButtonPressed", 1);
			InnerNumberEditor ed = Field<InnerNumberEditor>(scr, "numberEditor");
			Assert.True(ed.Visible);
			Field<lanvariaTextEdit2>(ed, "txeNumber").Text = number;
			lanvariaComboBox2 types = Field<lanvariaComboBox2>(ed, "cbxNumberType");
			Pick(types, types.Properties.Items[type].ToString());
			return ed;
		}

		/// <summary>Opens a combo's list with a click on it and clicks the item of this text, through the X server.</summary>
		private static void Pick(lanvariaComboBox2 combo, string text)
		{
			ScriptEditorTests.Xdo(combo, new Point(combo.Width - 8, combo.Height / 2), "click 1");
			lanvariaListBox list = Field<lanvariaListBox>(combo, "listBox");
			Assert.True(Pump(() => list.Visible, 3000));
			int i = Enumerable.Range(0, list.Items.Count).First(k => list.Items[k].ToString() == text);
			ScriptEditorTests.Xdo(list, new Point(5, i * list.ItemHeight - list.PageTop + list.ItemHeight / 2), "click 1");
			Assert.Equal(text, combo.Text);
		}

		/// <summary>Clicks the editor's Save button, through the X server.</summary>
		private static void Save(InnerNumberEditor ed)
		{
			Button save = Field<lanvariaButtonBar>(ed, "ButtonBar").Controls.OfType<Button>().Single(b => Equals(b.Tag, 1));
			ScriptEditorTests.Xdo(save, new Point(save.Width / 2, save.Height / 2), "click 1");
		}

		[Fact]
		public void NumbersAddedSearchedEditedExportedDeleted()
		{
			InnerNumbersControl scr = (InnerNumbersControl)Open(ERoleRights.ViewAdminInnerNumbers);
			InnerNumbersList list = Field<InnerNumbersList>(scr, "numberList");

			// A standard number ringing a user in turn.
			InnerNumberEditor ed = AddNumber(scr, "200", 0);
			Field<lanvariaTextEdit2>(ed, "txeDescription").Text = "Sales";
			CtrlStandard std = Field<CtrlStandard>(ed, "m_CtrlStandard");
			CGuidString ivanov = Server.GetUsers().Find(u => u.Name == "Ivan Ivanov");
			Invoke(std, "OnItemSelectedTree", new object[] { new object[] { ivanov.Id, ivanov.Name, EInnerPhAddress.User } });
			std.HuntMode = CRule.EMode.Circle;
			Save(ed);
			CNumberPlan sales = Assert.Single(Server.Numbers);
			CRule rule = (CRule)sales.Actions[0].ReactObject;
			Assert.Equal(new object[] { "200", EIntNumberType.Standard, "Sales", CRule.EMode.Circle, ivanov.Id },
				new object[] { sales.Prefix, sales.Actions[0].Type, rule.Name, rule.HuntMode, Assert.Single(rule.RuleRec).ReactID });

			// An IVR number, its script picked from the kept ones.
			ClientStatic.CP.Files_UploadPart(Path.Combine("Scripts", "IVR", "Main menu", "root.json"), true, 0, new byte[] { 123, 125 });
			ed = AddNumber(scr, "300", 1);
			Pick(Field<lanvariaComboBox2>(Field<CtrlIvr>(ed, "m_CtrlIvr"), "cbxIVR"), "Main menu");
			Save(ed);
			CNumberPlan ivr = Server.Numbers.Find(n => n.Prefix == "300");
			Assert.Equal(EIntNumberType.Ivr, ivr.Actions[0].Type);
			Assert.Equal("Main menu", ivr.Actions[0].Address);

			// Search puts the match on top; the edit of it is saved.
			OGrid2 grid = Field<OGrid2>(list, "grdNumbers");
			Assert.Equal(2, grid.RowCount);
			Invoke(list, "GridSearch", "300");
			grid.FocusedRowHandle = 0;
			Assert.Equal("300", ((CNumberPlan)Field<object>(grid.GetRow(0), "m_NP")).Prefix);
			Invoke(list, "ButtonBar_OnButtonPressed", 2);
			ed = Field<InnerNumberEditor>(scr, "numberEditor");
			Field<lanvariaTextEdit2>(ed, "txeNumber").Text = "301";
			Save(ed);
			Assert.Equal("301", Server.Numbers.Find(n => n.ID == ivr.ID).Prefix);

			// Export, then delete.
			string csv = Path.GetTempFileName();
			grid.ExportToCsv(csv);
			string text = File.ReadAllText(csv);
			File.Delete(csv);
			Assert.Contains("200", text);
			Assert.Contains("301", text);
			Invoke(list, "GridSearch", "");
			grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).First(h => grid.GetDisplayText(h, Field<CDataColumn>(list, "gridColumnNumber")) == "200");
			Answer(DialogResult.Yes);
			list.DeleteNumber();
			Assert.Equal("301", Assert.Single(Server.Numbers).Prefix);
		}

		[Fact]
		public void StandardNumberWithoutDescriptionIsNamedAfterWhomItRings()
		{
			InnerNumbersControl scr = (InnerNumbersControl)Open(ERoleRights.ViewAdminInnerNumbers);
			InnerNumberEditor ed = AddNumber(scr, "500", 0);
			CtrlStandard std = Field<CtrlStandard>(ed, "m_CtrlStandard");
			CGuidString ivanov = Server.GetUsers().Find(u => u.Name == "Ivan Ivanov");
			Invoke(std, "OnItemSelectedTree", new object[] { new object[] { ivanov.Id, ivanov.Name, EInnerPhAddress.User } });
			std.HuntMode = CRule.EMode.Circle;
			// A refusal for the missing description would be closed, so the check below tells it.
			Answer(DialogResult.OK);
			Save(ed);
			CNumberPlan saved = Assert.Single(Server.Numbers);
			Assert.Equal("Ivan Ivanov", ((CRule)saved.Actions[0].ReactObject).Name);
		}

		[Fact]
		public void DuplicateNumberIsRefused()
		{
			InnerNumbersControl scr = (InnerNumbersControl)Open(ERoleRights.ViewAdminInnerNumbers);
			ClientStatic.CP.Files_UploadPart(Path.Combine("Scripts", "IVR", "Main menu", "root.json"), true, 0, new byte[] { 123, 125 });
			InnerNumberEditor ed = AddNumber(scr, "400", 1);
			Pick(Field<lanvariaComboBox2>(Field<CtrlIvr>(ed, "m_CtrlIvr"), "cbxIVR"), "Main menu");
			Save(ed);
			ed = AddNumber(scr, "400", 1);
			Pick(Field<lanvariaComboBox2>(Field<CtrlIvr>(ed, "m_CtrlIvr"), "cbxIVR"), "Main menu");
			string shown = null;
			Timer t = NewTimer();
			t.Tick += delegate
			{
				lanvariaMB.MsgBox mb = Application.OpenForms.OfType<lanvariaMB.MsgBox>().FirstOrDefault();
				if (mb == null) return;
				t.Stop();
				shown = mb.Message;
				mb.CanClose = true;
				mb.Close();
			};
			t.Start();
			Save(ed);
			Assert.Equal("Такой номер уже существует", shown);
			Assert.Single(Server.Numbers);
			Assert.True(ed.Visible);
		}
		}

	public class MonitoringTests : AdminSession
	{
		[Fact]
		public void LinesClientsAndScriptsShowAndAreActedOn()
		{
			// A second client, logged in as ivanov.
			CUser u = null; CWorkPlace wp = null; LoginData data = null;
			Assert.Equal(0, new ClientHandler(Server).Login(ELoginMode.Lanvaria, "ivanov", "1234", "", "ivanov-pc", ref u, ref wp, ref data));

			MonitoringControl scr = (MonitoringControl)Open(ERoleRights.ViewAdminMonitoring);
			CtrlLines lines = Field<CtrlLines>(scr, "m_Lines");
			Invoke(lines, "RefreshLinesSync");
			OGrid2 grid = Field<OGrid2>(lines, "gridItems");
			Assert.Equal(new[] { "101", "102", "E1", "E2" },
				Enumerable.Range(0, grid.RowCount).Select(h => ((MonitoringOneRow)grid.GetRow(h)).linenumber).OrderBy(x => x).ToArray());

			// The service scripts (tab 1 without the hardware page): listed, one aborted.
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(scr, "Tab");
			tab.ActiveTabIndex = 1;
			CtrlSvcScripts scripts = Field<CtrlSvcScripts>(scr, "m_Scripts");
			Invoke(scripts, "RefreshData");
			OGrid2 sgrid = Field<OGrid2>(scripts, "Grid");
			Assert.Equal("Nightly report", ((lanvaria.Service.TaskManagerSpace.SVC.CSVCScriptRunningInfo)sgrid.GetRow(0)).ScriptName);
			sgrid.FocusedRowHandle = 0;
			Invoke(scripts, "AbortSelectedScript");
			Assert.Empty(Server.SvcScripts);

			// The connected clients: ivanov's connection closed.
			tab.ActiveTabIndex = 2;
			CtrlUsers users = Field<CtrlUsers>(scr, "m_Clients");
			Invoke(users, "RefreshData");
			OGrid2 ugrid = Field<OGrid2>(users, "Grid");
			Assert.Equal(2, ugrid.RowCount);
			ugrid.FocusedRowHandle = Enumerable.Range(0, ugrid.RowCount).First(h => ((CUserConnection)ugrid.GetRow(h)).UserName == "Ivan Ivanov");
			Invoke(users, "miClose_Click", null, EventArgs.Empty);
			Assert.Equal(wp.Id, Assert.Single(Server.ClosedWorkplaces));
			Assert.DoesNotContain(Server.SessionsNow(), x => x.User.Login == "ivanov");
		}

		[Fact]
		public void ConnectedClientsRefreshKeepsFocusOnTheSameWorkplace()
		{
			CUser u = null; CWorkPlace wp = null; LoginData data = null;
			ClientHandler ivanov = new ClientHandler(Server);
			Assert.Equal(0, ivanov.Login(ELoginMode.Lanvaria, "ivanov", "1234", "", "ivanov-pc", ref u, ref wp, ref data));
			Assert.Equal(0, new ClientHandler(Server).Login(ELoginMode.Lanvaria, "petrova", "4321", "", "petrova-pc", ref u, ref wp, ref data));
			MonitoringControl scr = (MonitoringControl)Open(ERoleRights.ViewAdminMonitoring);
			Field<lanvariaTabPanel>(scr, "Tab").ActiveTabIndex = 2;
			CtrlUsers users = Field<CtrlUsers>(scr, "m_Clients");
			Invoke(users, "MonitorTimer_Tick", null, EventArgs.Empty);
			OGrid2 ugrid = Field<OGrid2>(users, "Grid");
			// petrova's row is clicked with the X server's mouse (xdotool, as a user's).
			int row = Enumerable.Range(0, ugrid.RowCount).First(h => ((CUserConnection)ugrid.GetRow(h)).UserName == "Anna Petrova");
			Rectangle cell = ugrid.GetCellBounds(row, Field<CDataColumn>(users, "colUserName"));
			Point p = ugrid.PointToScreen(new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "mousemove " + p.X + " " + p.Y + " click 1") { UseShellExecute = false }).WaitForExit();
			Assert.True(Pump(() => ugrid.FocusedRowHandle == row, 3000));

			// Between two ticks ivanov leaves and sidorov connects; the focus stays on petrova's row.
			ivanov.Logoff();
			Assert.Equal(0, new ClientHandler(Server).Login(ELoginMode.Lanvaria, "sidorov", "5678", "", "sidorov-pc", ref u, ref wp, ref data));
			Invoke(users, "MonitorTimer_Tick", null, EventArgs.Empty);
			Assert.Equal(3, ugrid.RowCount);
			Assert.Equal("Anna Petrova", ((CUserConnection)ugrid.GetRow(ugrid.FocusedRowHandle)).UserName);
		}
		}

	public class HardwareTests : AdminSession
	{
		[Fact]
		public void HalSettingsAreSavedAndReadBack()
		{
			ParentAdminHardware scr = (ParentAdminHardware)OpenAdmin("Оборудование");
			HalSettings hal = Field<HalSettings>(scr, "m_SettingsCtrl");
			Assert.True(hal.Visible);
			OGrid2 grid = Field<OGrid2>(hal, "gridItems");
			Edit(grid, "colValue", hal, r => ((HalSettings.CHalSetting)r).Name == "JitterBufferMs", "80");
			Invoke(hal, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal("80", Server.HalSettings["JitterBufferMs"]);
			Invoke(hal, "ButtonBar_OnButtonPressed", 4);
			Assert.Equal("80", Enumerable.Range(0, grid.RowCount).Select(h => (HalSettings.CHalSetting)grid.GetRow(h)).First(x => x.Name == "JitterBufferMs").Value);
		}
		}

	public class PluginsTests : AdminSession
	{
		/// <summary>The product's own plugin (WebClientPlugin.dll, built into bin/), copied into a folder of its own.</summary>
		private static string PluginCopy()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "bin", "WebClientPlugin.dll"))) dir = Path.GetDirectoryName(dir);
			string to = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(to);
			File.Copy(Path.Combine(dir, "bin", "WebClientPlugin.dll"), Path.Combine(to, "WebClientPlugin.dll"));
			return Path.Combine(to, "WebClientPlugin.dll");
		}

		[Fact]
		public void PluginRegisteredWithLoadModeAndMenuEntryWithRights()
		{
			// The plugin is checked in a domain of its own (the default, a process of its own, needs
			// lanvaria.PluginStarter.exe beside the client, which the tests' folder lacks).
			lanvaria.Classes.AppConfiguration.UpdateValues(new System.Collections.Hashtable() { { "PlugRegLoadType", "0" } });
			AdminPluginsMainControl scr = (AdminPluginsMainControl)Open(ERoleRights.ViewAdminPlugins);

			// Register the assembly: the check reads its id, name and version; the load mode set.
			Invoke(scr, "m_PluginListControl_CreatePlugin");
			PluginEditControl ed = Field<PluginEditControl>(scr, "m_PluginEditControl");
			AnswerFile(PluginCopy());
			Invoke(ed, "btnBrowse_Click", null, EventArgs.Empty);
			lanvariaComboBox2 load = Field<lanvariaComboBox2>(ed, "cbLoadType");
			load.SelectedItem = load.Properties.Items.Cast<object>().First(i => ((CIntString)i).Id == (int)CPluginInfo.ELoadType.Far);
			Invoke(ed, "ButtonBar_OnButtonPressed", 1);
			// Read under the stand-in's own lock: it saves on its connection's thread.
			Assert.True(Pump(() => { lock (Server.AdminLock) return Server.Plugins.Count == 1 && Server.PluginFiles.ContainsKey(Server.Plugins[0].Id); }, 10000));
			CPluginInfo saved = Server.Plugins[0];
			Assert.Equal(new Guid("C71615EA-8088-440B-AF71-ED5EBFF395D8"), saved.Id);
			Assert.Equal(CPluginInfo.ELoadType.Far, saved.LoadType);
			Assert.Contains(Server.PluginFiles[saved.Id], f => f.FileName == "WebClientPlugin.dll" && f.FileData != null);

			// A menu entry: a web page, hidden from ivanov.
			Invoke(scr, "m_MenuListControl_CreateMenuLink");
			MenuEditControl menu = Field<MenuEditControl>(scr, "m_MenuEditPropsControl");
			lanvariaComboBox2 type = Field<lanvariaComboBox2>(menu, "cbxType");
			type.SelectedItem = type.Properties.Items.Cast<object>().First(i => ((CIntString)i).Id == (int)CPluginMenuModuleInfo.EMenuPluginType.Web);
			Field<lanvariaTextEdit2>(menu, "txtMenu").Text = "Portal";
			Field<lanvariaTextEdit2>(menu, "txtLink").Text = "http://127.0.0.1/portal?user=[user_login]";
			MenuEditRightsControl rights = Field<MenuEditRightsControl>(scr, "m_MenuEditRightsControl");
			lanvariaCheckBoxList users = Field<lanvariaCheckBoxList>(rights, "lstUsers");
			Guid ivanov = Server.FindUser("ivanov").User.ID;
			users.Items.GetById(ivanov).Checked = true;
			Invoke(scr, "m_MenuEditControl_SaveChanges");
			CPluginMenuModuleInfo entry = Assert.Single(Server.MenuModules);
			Assert.Equal(new object[] { "Portal", CPluginMenuModuleInfo.EMenuPluginType.Web, "http://127.0.0.1/portal?user=[user_login]" },
				new object[] { entry.MenuItemText, entry.Type, entry.AddressString });
			Assert.Equal(new object[] { ivanov }, Server.MenuNegativeUsers[entry.Id].ToArray());
			MenuListControl list = Field<MenuListControl>(scr, "m_MenuListControl");
			Assert.Equal("Веб-страница", Field<OGrid2>(list, "grdList").GetRowCellValue(0, Field<OGrid2.CDataColumn>(list, "colType")));

			// Both deleted.
			Invoke(scr, "m_MenuListControl_DeleteMenuLink", entry);
			Assert.Empty(Server.MenuModules);
			Invoke(scr, "m_PluginListControl_DeletePlugin", saved);
			Assert.Empty(Server.Plugins);
		}

		[Fact]
		public void MenuEntryMovedUpSavesBothEntriesOrder()
		{
			CPluginMenuModuleInfo first = new CPluginMenuModuleInfo() { Id = Guid.NewGuid(), MenuItemText = "First", Type = CPluginMenuModuleInfo.EMenuPluginType.Web, OrderIndex = 1 };
			CPluginMenuModuleInfo second = new CPluginMenuModuleInfo() { Id = Guid.NewGuid(), MenuItemText = "Second", Type = CPluginMenuModuleInfo.EMenuPluginType.Web, OrderIndex = 2 };
			lock (Server.AdminLock) { Server.MenuModules.Add(first); Server.MenuModules.Add(second); }
			AdminPluginsMainControl scr = (AdminPluginsMainControl)Open(ERoleRights.ViewAdminPlugins);
			Field<lanvariaTabPanel>(scr, "Tab").ActiveTabIndex = 1;
			scr.RefreshData_Menus();
			MenuListControl list = Field<MenuListControl>(scr, "m_MenuListControl");
			OGrid2 grid = Field<OGrid2>(list, "grdList");
			Assert.True(Pump(() => grid.RowCount == 2 && Field<int>(list, "m_btUpStopX") > 0, 5000));

			// The second entry's up arrow, clicked with the pointer.
			int row = Enumerable.Range(0, grid.RowCount).First(h => ((CPluginMenuModuleInfo)grid.GetRow(h)).Id == second.Id);
			Rectangle r = grid.GetCellBounds(row, Field<CDataColumn>(list, "colOrder"));
			ScriptEditorTests.Xdo(grid, new Point((Field<int>(list, "m_btUpStartX") + Field<int>(list, "m_btUpStopX")) / 2, r.Y + r.Height / 2), "click 1");
			Assert.True(Pump(() => { lock (Server.AdminLock) return Server.MenuModules.Find(m => m.Id == second.Id).OrderIndex == 1; }, 5000));
			lock (Server.AdminLock) Assert.Equal(2, Server.MenuModules.Find(m => m.Id == first.Id).OrderIndex);
		}

		[Fact]
		public void AppliedPluginReachesTheClientAndItsMenuFormOpens()
		{
			lanvaria.Classes.AppConfiguration.UpdateValues(new System.Collections.Hashtable() { { "PlugRegLoadType", "0" } });
			AdminPluginsMainControl scr = (AdminPluginsMainControl)Open(ERoleRights.ViewAdminPlugins);
			// The client takes the server's Plugins event with the login window's handler, as its start does.
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.Plugins, (CommonHandler)Delegate.CreateDelegate(typeof(CommonHandler), typeof(LoginForm).GetMethod("CP_Plugins", BindingFlags.Static | BindingFlags.NonPublic)));
			Action<lanvariaComboBox2, string> pick = (combo, text) =>
			{
				combo.MakePopup();
				lanvariaListBox items = Field<lanvariaListBox>(combo, "listBox");
				int i = Enumerable.Range(0, items.Items.Count).First(k => items.Items[k].ToString() == text);
				Invoke(items, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, i * items.ItemHeight - items.PageTop + 1, 0));
			};

			// Registered (checked in a domain of its own, as above; loaded in the client's, its default), saved, applied: the client fetches and unpacks it.
			PluginListControl list = Field<PluginListControl>(scr, "m_PluginListControl");
			AdminUsersTests.Press(list, "Добавить");
			AnswerFile(PluginCopy());
			AdminUsersTests.Press(Field<PluginEditControl>(scr, "m_PluginEditControl"), "Обзор");
			AdminUsersTests.Press(Field<PluginEditControl>(scr, "m_PluginEditControl"), "Сохранить");
			Assert.True(Pump(() => Field<OGrid2>(list, "grdList").RowCount == 1, 10000));
			Guid id = Server.Plugins[0].Id;
			string placed = Path.Combine(LanvariaApp.PluginDirectory, "[" + id + "]", "Files", "WebClientPlugin.dll");
			AdminUsersTests.Press(list, "Применить");
			Assert.True(Pump(() => File.Exists(placed), 10000));

			// A menu entry of the plugin: the plugin is found on this client (no warning) and loaded.
			Field<lanvariaTabPanel>(scr, "Tab").ActiveTabIndex = 1;
			AdminUsersTests.Press(Field<MenuListControl>(scr, "m_MenuListControl"), "Добавить");
			MenuEditControl menu = Field<MenuEditControl>(scr, "m_MenuEditPropsControl");
			Field<lanvariaTextEdit2>(menu, "txtMenu").Text = "Service form";
			pick(Field<lanvariaComboBox2>(menu, "cbxType"), "Plugin-модуль");
			pick(Field<lanvariaComboBox2>(menu, "cbxPlugin"), "WebClient service plugin");
			Assert.DoesNotContain(ClientStatic.Notify.Records, r => r.LogType == ENotifyLogType.nltApplicationWarn);
			AdminUsersTests.Press(menu, "Сохранить");
			Assert.Equal(id, Assert.Single(Server.MenuModules).IdPlugin);

			// The main window anew: the entry in the plugins group opens the plugin's module page.
			MainForm.Dispose();
			scr = (AdminPluginsMainControl)Open(ERoleRights.ViewAdminPlugins);
			Invoke(MainForm.ScreenPlaces.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<lanvariaButton>().First(b => b.Text == "Service form"), "OnClick", EventArgs.Empty);
			Assert.IsType<galriTra.PluginViewer.PluginViewerMainPage>(MainForm.ScreenPlaces.CurrentScreen);

			// Deleted and applied: the client removes it.
			Open(ERoleRights.ViewAdminPlugins);
			list = Field<PluginListControl>(scr, "m_PluginListControl");
			ClickCell(Field<OGrid2>(list, "grdList"), 0, Field<CDataColumn>(list, "colName"));
			Answer(DialogResult.Yes);
			AdminUsersTests.Press(list, "Удалить");
			Assert.Empty(Server.Plugins);
			AdminUsersTests.Press(list, "Применить");
			Assert.True(Pump(() => !File.Exists(placed), 10000));
		}
		}

	public class SettingsTests : AdminSession
	{
		private static System.Collections.Generic.IEnumerable<ISettingItem> Items(SystemSettingsControl sys)
		{
			SettingsList list = Field<SettingsList>(sys, "List");
			for (int i = 0; i < list.Folders.Count; i++)
				for (int j = 0; j < list.Folders[i].Items.Count; j++)
					if (list.Folders[i].Items[j].Ctrl != null) yield return list.Folders[i].Items[j].Ctrl;
		}

		private SystemSettingsControl OpenSettings(out SettingsPageControl page)
		{
			AdminSettingsControl scr = (AdminSettingsControl)Open(ERoleRights.ViewAdminSettings);
			page = Field<SettingsPageControl>(scr, "m_Settings");
			return Field<SystemSettingsControl>(page, "SysSet");
		}

		[Fact]
		public void SystemSettingsSavedShownAgainAndDefaults()
		{
			Server.Settings["s_SMTPAddress"] = "mail.local";
			Server.Settings["s_SMTPFrom"] = "pbx@local";
			Server.Settings["s_ServiceDebugStr"] = "trace";
			Server.Settings["o_HolidaysSettings"] = new CHolidaysObject() { Holidays = { new CHolidaysField(DateTime.Today, true, 0, "Day off", false) } };
			SettingsPageControl page;
			SystemSettingsControl sys = OpenSettings(out page);
			Items(sys).First(i => "mail.local".Equals(i.Value)).Value = "mail2.local";
			Items(sys).First(i => "pbx@local".Equals(i.Value)).Value = "pbx2@local";
			Button save = Field<lanvariaButtonBar>(page, "ButtonBar").Controls.OfType<Button>().Single(b => Equals(b.Tag, ButtonTag.Save));
			ScriptEditorTests.Xdo(save, new Point(save.Width / 2, save.Height / 2), "click 1");
			Assert.Equal("mail2.local", Server.Settings["s_SMTPAddress"]);
			Assert.Equal("pbx2@local", Server.Settings["s_SMTPFrom"]);
			// The notice of the save leaves the keyboard to the main window: the numbers' search takes typing.
			Assert.True(Pump(() => galriTra.Controls.PopupMessaging.PopupManager.Shown.Count > 0, 3000));
			lanvariaTextEdit2 find = Field<lanvariaTextEdit2>(Field<InnerNumbersList>(Open(ERoleRights.ViewAdminInnerNumbers), "numberList"), "FindEdit");
			ScriptEditorTests.Xdo(find, new Point(find.Width / 2, find.Height / 2), "click 1");
			ScriptEditorTests.Xdo(find, Point.Empty, "type 200");
			Assert.Equal("200", find.Text);

			// The main window anew: the screen loads what was saved; Defaults shows the server's defaults.
			MainForm.Dispose();
			sys = OpenSettings(out page);
			Assert.Contains(Items(sys), i => "mail2.local".Equals(i.Value));
			Assert.Contains(Items(sys), i => "pbx2@local".Equals(i.Value));
			Assert.Contains(Items(sys), i => "trace".Equals(i.Value)); // a row the list loads after the admin lock's
			// The year's day clicked, then Defaults: the year shown has no day left, and the rows after it load too.
			HolidaysControl hol = Field<HolidaysControl>(Items(sys).OfType<WeekWorkTimeControl>().Single(), "HControl");
			ClickCell(Field<OGrid2>(hol, "grdHoliday"), 0, Field<CDataColumn>(hol, "pDescription"));
			Invoke(page, "ButtonBar_OnButtonPressed", ButtonTag.Defaults);
			Assert.Equal(0, Field<OGrid2>(hol, "grdHoliday").RowCount);
			Assert.DoesNotContain(Items(sys), i => "mail2.local".Equals(i.Value) || "pbx2@local".Equals(i.Value) || "trace".Equals(i.Value));
		}

		/// <summary>ClientStatic.CP as it is, but its write of a settings table fails as a server's does.</summary>
		private class TableWriteFails : RealProxy
		{
			private readonly ICPInternal m_Server;
			public TableWriteFails(ICPInternal server) : base(typeof(ICPInternal)) { m_Server = server; }
			public override IMessage Invoke(IMessage msg)
			{
				IMethodCallMessage call = (IMethodCallMessage)msg;
				if (call.MethodName == "Admin_Settings_SetDBTableData") return new ReturnMessage(new InvalidOperationException("The table is locked"), call);
				object[] args = call.Args;
				try { return new ReturnMessage(call.MethodBase.Invoke(m_Server, args), args, args.Length, call.LogicalCallContext, call); }
				catch (TargetInvocationException e) { return new ReturnMessage(e.InnerException, call); }
			}
		}

		[Fact]
		public void ABreakTypeTheServerFailsToWriteIsNoticedAsAnError()
		{
			SettingsPageControl page;
			SystemSettingsControl sys = OpenSettings(out page);
			// The call centre's folder opened, a break type added to its table.
			DBTableControl breaks = Field<DBTableControl>(sys, "dbtcontrol_lc");
			SettingsList list = Field<SettingsList>(sys, "List");
			for (int i = 0; i < list.Folders.Count; i++)
				for (int j = 0; j < list.Folders[i].Items.Count; j++)
					if (list.Folders[i].Items[j].Ctrl == breaks) Invoke(list.Folders[i], "Enlarge", true);
			Field<lanvariaButton>(breaks, "btnAdd").PerformClick();
			Assert.Equal(1, Field<OGrid2>(breaks, "gridTable").RowCount);
			// Saved while the server fails the table's write: the save's error notice, not its notice of success.
			int notices = ClientStatic.Notify.Records.Length;
			ICPInternal server = ClientStatic.CP;
			ClientStatic.CP = (ICPInternal)new TableWriteFails(server).GetTransparentProxy();
			try { Invoke(page, "ButtonBar_OnButtonPressed", ButtonTag.Save); }
			finally { ClientStatic.CP = server; }
			Assert.Equal(ENotifyLogType.nltApplicationErr, Assert.Single(ClientStatic.Notify.Records.Skip(notices)).LogType);
		}

		[Fact]
		public void HolidaysWithDaysBeforeTheYearlyOnesShowAndSave()
		{
			// The server lists a day of last year and one of this year before two yearly holidays, and after them this
			// year's change of the first into a worked Monday.
			int year = DateTime.Today.Year;
			Server.Settings["o_HolidaysSettings"] = new CHolidaysObject() { Holidays = {
				new CHolidaysField(new DateTime(year - 1, 3, 15), true, 0, "Last year", false),
				new CHolidaysField(new DateTime(year, 3, 16), true, 0, "Day off", false),
				new CHolidaysField(new DateTime(2000, 1, 2), true, 0, "Yearly", true),
				new CHolidaysField(new DateTime(2000, 1, 3), false, 1, "Yearly worked", true),
				new CHolidaysField(new DateTime(year, 1, 2), false, 1, "Yearly", false) } };
			SettingsPageControl page;
			SystemSettingsControl sys = OpenSettings(out page);
			HolidaysControl hol = Field<HolidaysControl>(Items(sys).OfType<WeekWorkTimeControl>().Single(), "HControl");
			OGrid2 hgrid = Field<OGrid2>(hol, "grdHoliday");
			Assert.Equal(new[] { "1/2 False True", "1/3 False True", "3/16 True False" }, Enumerable.Range(0, hgrid.RowCount).Select(i => (CHolidaysField)hgrid.GetRow(i))
				.OrderBy(x => x.Date).Select(x => x.Date.Month + "/" + x.Date.Day + " " + x.Type + " " + x.Default));
			// A yearly holiday's day and description take no editor, clicked twice.
			int yearly = Enumerable.Range(0, hgrid.RowCount).First(i => ((CHolidaysField)hgrid.GetRow(i)).Default);
			foreach (string column in new[] { "pDescription", "pDate" })
			{
				ClickCell(hgrid, yearly, Field<CDataColumn>(hol, column));
				ClickCell(hgrid, yearly, Field<CDataColumn>(hol, column));
				Assert.False(hgrid.IsEditing);
			}
			// Saved, the calendar shown goes back whole.
			Server.Settings["o_HolidaysSettings"] = new CHolidaysObject();
			Invoke(page, "ButtonBar_OnButtonPressed", ButtonTag.Save);
			Assert.Equal(new[] { "2000-01-02 True True", "2000-01-03 False True", (year - 1) + "-03-15 True False", year + "-01-02 False False", year + "-03-16 True False" },
				((CHolidaysObject)Server.Settings["o_HolidaysSettings"]).Holidays.Cast<CHolidaysField>().OrderBy(x => x.Date)
				.Select(x => x.Date.ToString("yyyy-MM-dd") + " " + x.Type + " " + x.Default));
			// The year's day deleted and a day added with the buttons, next year picked and this one again, no cell edited:
			// saved, the server holds the added day and not the deleted one.
			ClickCell(hgrid, Enumerable.Range(0, hgrid.RowCount).First(i => ((CHolidaysField)hgrid.GetRow(i)).Date.Month == 3), Field<CDataColumn>(hol, "pDescription"));
			Invoke(hol, "ButtonDel_Click", null, EventArgs.Empty);
			Assert.Equal(2, hgrid.RowCount);
			Invoke(hol, "ButtonAdd_Click", null, EventArgs.Empty);
			Assert.Equal(3, hgrid.RowCount);
			lanvariaComboBox2 years = Field<lanvariaComboBox2>(hol, "ComboYears");
			foreach (int shown in new[] { year + 1, year })
			{
				years.MakePopup();
				lanvariaListBox items = Field<lanvariaListBox>(years, "listBox");
				int i = Enumerable.Range(0, items.Items.Count).First(k => items.Items[k].ToString() == shown.ToString());
				Invoke(items, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, i * items.ItemHeight - items.PageTop + 1, 0));
				Assert.Equal(shown.ToString(), years.Text);
			}
			Server.Settings["o_HolidaysSettings"] = new CHolidaysObject();
			Invoke(page, "ButtonBar_OnButtonPressed", ButtonTag.Save);
			Assert.Equal(new[] { "2000-01-02 True True", "2000-01-03 False True", (year - 1) + "-03-15 True False", year + "-01-01 True False", year + "-01-02 False False" },
				((CHolidaysObject)Server.Settings["o_HolidaysSettings"]).Holidays.Cast<CHolidaysField>().OrderBy(x => x.Date)
				.Select(x => x.Date.ToString("yyyy-MM-dd") + " " + x.Type + " " + x.Default));
		}

		[Fact]
		public void HolidaysLoadedAgainWithOtherYearlyOnesSaveNoChangesOfThem()
		{
			// The yearly holidays change on the server while the screen is open; Cancel loads them, Save sends them as they are.
			Server.Settings["o_HolidaysSettings"] = new CHolidaysObject() { Holidays = { new CHolidaysField(new DateTime(2000, 1, 2), true, 0, "Yearly", true) } };
			SettingsPageControl page;
			OpenSettings(out page);
			Server.Settings["o_HolidaysSettings"] = new CHolidaysObject() { Holidays = {
				new CHolidaysField(new DateTime(2000, 1, 1), false, 1, "Yearly worked", true),
				new CHolidaysField(new DateTime(2000, 1, 2), true, 0, "Yearly", true) } };
			Invoke(page, "ButtonBar_OnButtonPressed", ButtonTag.Cancel);
			Invoke(page, "ButtonBar_OnButtonPressed", ButtonTag.Save);
			Assert.Equal(new[] { "2000-01-01 False True", "2000-01-02 True True" },
				((CHolidaysObject)Server.Settings["o_HolidaysSettings"]).Holidays.Cast<CHolidaysField>().OrderBy(x => x.Date)
				.Select(x => x.Date.ToString("yyyy-MM-dd") + " " + x.Type + " " + x.Default));
		}

		[Fact]
		public void RecordingRulesServiceTaskHolidaysAndLogs()
		{
			AdminSettingsControl scr = (AdminSettingsControl)Open(ERoleRights.ViewAdminSettings);
			SystemSettingsControl sys = Field<SystemSettingsControl>(Field<SettingsPageControl>(scr, "m_Settings"), "SysSet");
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(scr, "Tab");

			// Holidays of a year: days added, each picked in its cell's calendar (the screen keeps the year shown and
			// warns of a day it has), saved with the settings.
			HolidaysControl hol = Field<HolidaysControl>(Items(sys).OfType<WeekWorkTimeControl>().Single(), "HControl");
			int year = int.Parse(Field<lanvariaComboBox2>(hol, "ComboYears").Text);
			OGrid2 hgrid = Field<OGrid2>(hol, "grdHoliday");
			ORepositoryItemDateEdit calendar = Field<ORepositoryItemDateEdit>(hol, "cbxDate");
			Func<int> add = () =>
			{
				Invoke(hol, "ButtonAdd_Click", null, EventArgs.Empty);
				return Enumerable.Range(0, hgrid.RowCount).First(i => ((CHolidaysField)hgrid.GetRow(i)).IsNew);
			};
			Action<int, DateTime> pick = (row, day) =>
			{
				ClickCell(hgrid, row, Field<CDataColumn>(hol, "pDate"));
				ClickCell(hgrid, row, Field<CDataColumn>(hol, "pDate"));
				Invoke(calendar, "calendar_OnSelectedFirstDate", null, day);
				Invoke(calendar, "ProcessCmdKey", new Message(), Keys.Enter);
			};
			Func<bool> warned = () => galriTra.ClientStatic.Notify.Records.Any(r => r.LogType == ENotifyLogType.nltApplicationWarn);
			int h = add();
			pick(h, new DateTime(year + 1, 1, 7));
			hgrid.SetRowCellValue(h, Field<CDataColumn>(hol, "pDescription"), "Christmas");
			Assert.False(warned());
			h = add();
			pick(h, new DateTime(year, 1, 7));
			Assert.True(warned());
			// Refused, the row keeps its day: saved with the button, the server holds that day once.
			Button save = Field<lanvariaButtonBar>(Field<SettingsPageControl>(scr, "m_Settings"), "ButtonBar").Controls.OfType<Button>().Single(b => Equals(b.Tag, ButtonTag.Save));
			ScriptEditorTests.Xdo(save, new Point(save.Width / 2, save.Height / 2), "click 1");
			Assert.Single(((CHolidaysObject)Server.Settings["o_HolidaysSettings"]).Holidays.Cast<CHolidaysField>(), x => x.Date == new DateTime(year, 1, 7));
			pick(h, new DateTime(year, 1, 8));
			// A third day, and the day on the first row deleted with the button.
			pick(add(), new DateTime(year, 1, 9));
			ClickCell(hgrid, 0, Field<CDataColumn>(hol, "pDescription"));
			DateTime first = ((CHolidaysField)hgrid.GetRow(0)).Date;
			Invoke(hol, "ButtonDel_Click", null, EventArgs.Empty);
			Assert.Equal(2, hgrid.RowCount);
			if (first.Day != 9) pick(Enumerable.Range(0, 2).First(i => ((CHolidaysField)hgrid.GetRow(i)).Date.Day == 9), first);
			Invoke(Field<SettingsPageControl>(scr, "m_Settings"), "ButtonBar_OnButtonPressed", ButtonTag.Save);
			Assert.Equal(new[] { new DateTime(year, 1, 7) + " Christmas True", new DateTime(year, 1, 8) + "  True" },
				((CHolidaysObject)Server.Settings["o_HolidaysSettings"]).Holidays.Cast<CHolidaysField>().OrderBy(x => x.Date).Select(x => x.Date + " " + x.Description + " " + x.Type));

			// The log collection for yesterday: this client (answering the server's request as the start makes it) is listed,
			// its item checked and packed for 12:00-13:00: the pack holds the client's lines of that span only.
			typeof(LoginForm).GetField("LF", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new LoginForm());
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.LogObtain, (CommonHandler)Delegate.CreateDelegate(typeof(CommonHandler), typeof(LoginForm).GetMethod("CP_LogObtain", BindingFlags.Static | BindingFlags.NonPublic)));
			DateTime yesterday = DateTime.Today.AddDays(-1);
			string day = "exc_" + yesterday.ToString("yyyy-MM-dd") + ".log", clientlog = Path.Combine(LanvariaApp.WorkDirectory, "Log", "Exception", day);
			Directory.CreateDirectory(Path.GetDirectoryName(clientlog));
			File.WriteAllLines(clientlog, new[] { "09:00:00:000        1   before", "12:30:00:000        1   inside", "15:00:00:000        1   after" });
			LogObtainerCtrl log = Items(sys).OfType<LogObtainerCtrl>().Single();
			SettingsList list = Field<SettingsList>(sys, "List");
			for (int i = 0; i < list.Folders.Count; i++)
				for (int j = 0; j < list.Folders[i].Items.Count; j++)
					if (list.Folders[i].Items[j].Ctrl == log) Invoke(list.Folders[i], "Enlarge", true);
			Pump(() => log.ParentForm != null, 2000);
			Invoke(Field<lanvariaCalendarComboBox>(log, "cbDate"), "calendar_OnSelectedFirstDate", null, yesterday);
			Field<Button>(log, "btnObtain").PerformClick();
			Invoke(Field<lanvariaTimeComboBox>(log, "cbTime"), "timeCalendar_OnSelectedPeriod", null, new DateTime(1900, 1, 1, 12, 0, 0), new DateTime(1900, 1, 1, 13, 0, 0));
			lanvariaTreeSimple tree = Field<lanvariaTreeSimple>(log, "TreeLog");
			Assert.True(Pump(() => Field<Panel>(tree, "panel").Controls.OfType<galriTra.Controls.Tree.lanvariaTreeCheckBox>().Any(r => r.Visible && r.Text == day), 3000));
			ClickTreeRow(tree, "admin", false);
			string dest = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
			Timer t = NewTimer();
			t.Tick += delegate
			{
				LogQueryForm f = Application.OpenForms.OfType<LogQueryForm>().FirstOrDefault();
				if (f == null) return;
				t.Stop();
				f.DestinationPath = dest;
				Field<Button>(f, "BtnOk").PerformClick();
			};
			t.Start();
			Field<Button>(log, "btnGet").PerformClick();
			string archive = Path.Combine(dest, "logs_" + yesterday.ToString("yyyyMMdd") + ".zip");
			Assert.True(Pump(() => File.Exists(archive) && new FileInfo(archive).Length > 0, 10000));
			ZipLib.UnZip(archive, dest);
			Assert.Equal(new[] { "12:30:00:000        1   inside" }, File.ReadAllLines(Path.Combine(dest, "admin", "Log", "Exception", day)));
			File.Delete(archive);
			File.Delete(clientlog);
			Directory.Delete(dest, true);

			// A recording rule added, its direction picked from its cell's list, its abonent from its tree, and saved.
			tab.ActiveTabIndex = 1;
			RecordPageControl rec = Field<RecordPageControl>(scr, "m_Record");
			Invoke(rec, "bAdd_Click", null, EventArgs.Empty);
			OGrid2 rgrid = Field<OGrid2>(rec, "gridTable");
			ClickCell(rgrid, 1, Field<CDataColumn>(rec, "colDirection"));
			ClickCell(rgrid, 1, Field<CDataColumn>(rec, "colDirection"));
			ORepositoryItemComboBox direction = Field<ORepositoryItemComboBox>(rec, "cbxDirection");
			Invoke(direction, "lanvariaComboBox2_ButtonRightClick", null, EventArgs.Empty);
			lanvariaListBox items = Field<lanvariaListBox>(direction, "listBox");
			Invoke(items, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, items.ItemHeight + 5, 0));
			// Its first abonent picked in the tree of the column's editor: a user, two levels down.
			ClickCell(rgrid, 1, Field<CDataColumn>(rec, "colAbonent1"));
			ClickCell(rgrid, 1, Field<CDataColumn>(rec, "colAbonent1"));
			ORepositoryItemContainerEdit abonent = Field<ORepositoryItemContainerEdit>(rec, "cbxAbonent");
			Action button = () => { foreach (string m in new[] { "OnMouseDown", "OnMouseUp" }) Invoke(abonent, m, new MouseEventArgs(MouseButtons.Left, 1, abonent.Width - 8, abonent.Height / 2, 0)); };
			button();
			lanvariaTreeSimple abonents = Field<lanvariaTreeSimple>(rec, "Tree");
			ClickTreeRow(abonents, "Все пользователи", true);
			ClickTreeRow(abonents, "Operators", true);
			ClickTreeRow(abonents, "Ivan Ivanov", false);
			button();
			// Opened again, the editor shows the cell's abonent in the rule's colour, not its list's type name.
			ClickCell(rgrid, 1, Field<CDataColumn>(rec, "colAbonent1"));
			System.Drawing.Bitmap shown = new System.Drawing.Bitmap(abonent.Width, abonent.Height);
			abonent.DrawToBitmap(shown, new System.Drawing.Rectangle(0, 0, abonent.Width, abonent.Height));
			Assert.True(rgrid.IsEditing && abonent.Text == "");
			Assert.True(Enumerable.Range(0, abonent.Width / 2).Count(x => Enumerable.Range(0, abonent.Height).Any(y => shown.GetPixel(x, y).G > 150 && shown.GetPixel(x, y).R < 140)) > 10);
			Invoke(rec, "buttonBar_OnButtonPressed", 0);
			Assert.Equal(new[] { "1 AllCalls", "2 Incoming" }, Server.RecordRules.Cast<RecordRuleInfo>().Select(r => r.Number + " " + r.Direction).ToArray());
			Assert.Equal(Server.FindUser("ivanov").User.ID, ((RecordRuleTreeInfo)Assert.Single(((RecordRuleInfo)Server.RecordRules[1]).Abonent1)).ID);

			// A service task added.
			tab.ActiveTabIndex = 2;
			SchedulerControl sch = Field<SchedulerControl>(scr, "m_Scheduler");
			Invoke(Field<ScheduleListControl>(sch, "scheduleList"), "ButtonBar_OnButtonPressed", 1);
			ScheduleEditControl ed = Field<ScheduleEditControl>(sch, "scheduleEditor");
			Field<lanvariaTextEdit2>(ed, "txtName").Text = "Nightly report";
			Field<ComboBox>(ed, "cbxScript").Text = "Report";
			Invoke(ed, "ButtonBar_OnButtonPressed", 1);
			SvcTask task = Assert.Single(Server.SvcTasks);
			Assert.Equal(new object[] { "Nightly report", "Report" }, new object[] { task.Name, task.ScriptName });
		}

		/// <summary>Clicks the check box of the tree's shown row of this text, or (open) its +.</summary>
		private static void ClickTreeRow(lanvariaTreeSimple tree, string text, bool open)
		{
			galriTra.Controls.Tree.lanvariaTreeCheckBox row = null;
			Assert.True(Pump(() => (row = Field<Panel>(tree, "panel").Controls.OfType<galriTra.Controls.Tree.lanvariaTreeCheckBox>().FirstOrDefault(r => r.Visible && r.Text == text)) != null, 3000));
			int x = row.LeftMargin + row.Step * row.StepSize + row.RectSize / 2 - (open ? row.StepSize : 0);
			Invoke(row, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, row.TopMargin + row.Height / 2, 0));
		}

		[Fact]
		public void AdminLockAsksForItsPassword()
		{
			Server.Settings["b_BlockAdmin"] = 1;
			Server.Settings["s_BlockAdminPass"] = Crypt.GetMD5_ANSI_1251("secret");
			Open(ERoleRights.ViewAdminSettings);
			foreach (string pass in new[] { "wrong", "secret" })
			{
				Timer t = NewTimer();
				t.Tick += delegate
				{
					BlockAdminForm f = Application.OpenForms.OfType<BlockAdminForm>().FirstOrDefault();
					if (f == null) return;
					t.Stop();
					Field<lanvariaTextEditPass2>(f, "txtPass").Text = pass;
					f.DialogResult = DialogResult.OK;
				};
				t.Start();
				if (pass == "wrong") Answer(DialogResult.OK);
				Assert.Equal(pass == "secret", galriTra.ClientStatic.BlockAdmin_Check());
			}
		}
	}
}
