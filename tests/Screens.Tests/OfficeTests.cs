using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Office.Personal;
using galriTra.Office.Redirection;
using galriTra.Office.Scheduler;
using galriTra.Mobile;
using galriTra.Office.Stat;
using galriTra.Office.Stat.StatFrames;
using lanvaria.Objects;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The Office screens, each from its place in the main window, on the stand-in.</summary>
	public class OfficeTests : ScreenSession
	{
		/// <summary>Logs in and starts the session's server events, as the start does after the login.</summary>
		private Control OpenWithEvents(ERoleRights right)
		{
			LogIn("admin", "admin");
			galriTra.ClientStatic.StartCallback();
			galriTra.ClientStatic.Callback.Reattach();
			return Open(right);
		}

		[Fact]
		public void StaffBoard_ShowsUsersWithState_InEachView_AndStateChanges()
		{
			PersonalControl screen = Assert.IsType<PersonalControl>(OpenWithEvents(ERoleRights.ViewOfficePersonels));
			PersonalViewControl icons = Assert.IsType<PersonalViewControl>(screen.CurrentView);
			// with the presence the icons draw: admin is logged in, the others are not
			Assert.Equal(new[] { "100:Ready", "101:Disconnected", "102:Disconnected", "103:Disconnected" }, icons.Objects.Select(o => o.Number.Name + ":" + o.UserState).OrderBy(x => x));

			ComboBox views = Field<ComboBox>(screen, "cbxView");
			views.SelectedIndex = 3;
			PersonalDepartmentList deps = Assert.IsType<PersonalDepartmentList>(screen.CurrentView);
			Assert.Equal(EPersonalViewMode.Table, deps.View);
			galriTra.Controls.OGrid2 table = Field<galriTra.Controls.OGrid2>(Field<PersonalTable>(deps, "m_PersonalTable"), "Grid");
			Assert.Equal(4, table.RowCount);

			// ivanov logs in elsewhere
			CObjectPersonal ivanov = icons.Objects.First(o => o.Number.Name == "101");
			Server.OpenSession(Server.FindUser("ivanov"), "elsewhere", null);
			Assert.True(Pump(() => ivanov.UserState == EUserState.Ready, 5000));
		}
	

		/// <summary>Types a text over a box's own (all of it selected) and presses Enter.</summary>
		private static void Type(lanvaria.UI.OTextBox box, string text)
		{
			box.SelectAll();
			foreach (char c in text + "\r") Invoke(box, "OnKeyPress", new KeyPressEventArgs(c));
		}

		/// <summary>Types a date period's digits into a date box's mask from its start (Home), and goes on to the next box.</summary>
		private static void TypeDates(lanvariaCalendarComboBox box, DateTime from, DateTime to, Control next)
		{
			box.Focus();
			Invoke(box, "ProcessCmdKey", new Message(), Keys.Home);
			foreach (char c in from.ToShortDateString() + to.ToShortDateString())
				if (char.IsDigit(c)) Invoke(box, "ProcessCmdKey", new Message(), Keys.D0 + (c - '0'));
			next.Focus();
		}

		/// <summary>A key as the main window hands it to the screen shown.</summary>
		private void Key(Keys k)
		{
			MainForm.ScreenPlaces.KeyDownFromMainForm(new KeyEventArgs(k));
			Application.DoEvents();
		}

		/// <summary>The Clients card being edited: a new one (Ctrl+N) named, with a phone contact and in a group.</summary>
		private void FillCard(lanvariaOfficeClients screen, string name, string phone, CClientGroupInfo group)
		{
			ClientEdit edit = Field<ClientEdit>(Field<ClientEditControl>(screen, "clientEdit"), "clientEdit");
			Field<lanvariaTextEdit2>(edit, "txeName").Text = name;
			if (phone != null)
			{
				Invoke(edit, "btnAddContact_Click", null, EventArgs.Empty);
				OGrid2 phones = Field<OGrid2>(edit, "gridPhones");
				phones.FocusedColumn.ColumnEdit.Value = phone;
				phones.CloseEditor();
			}
			if (group != null)
			{
				Invoke(edit, "btnAddGroup_Click", null, EventArgs.Empty);
				Invoke(edit, "gridGroups_ValidatingEditor", null, new OGrid2.BaseContainerValidateEditorEventArgs(group));
			}
		}

		[Fact]
		public void Clients_AddEditDelete_WithGroupsContactsJournalAndNotes()
		{
			lanvariaOfficeClients screen = Assert.IsType<lanvariaOfficeClients>(Open(ERoleRights.ViewOfficeClients));
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(screen, "Tab");

			// a group: added, renamed in its row (saved), another added and deleted
			tab.ActiveTabIndex = 1;
			ClientGroupsControl groups = Field<ClientGroupsControl>(screen, "clientGroups");
			Invoke(groups, "RefreshData");
			OGrid2 grd = Field<OGrid2>(groups, "grd");
			Invoke(groups, "ButtonBar_OnButtonPressed", 1);
			grd.SetRowCellValue(grd.FocusedRowHandle, Field<OGrid2.CDataColumn>(groups, "gridColumnGroupName"), "VIP");
			Invoke(groups, "ButtonBar_OnButtonPressed", 1);
			grd.SetRowCellValue(grd.FocusedRowHandle, Field<OGrid2.CDataColumn>(groups, "gridColumnGroupName"), "Old");
			Invoke(groups, "ButtonBar_OnButtonPressed", 2);
			CClientGroupInfo vip = Assert.Single(galriTra.ClientStatic.CP.OfficeClients_Group_GetAll());
			Assert.Equal("VIP", vip.Name);

			// two clients: Ctrl+N, the card, F2
			tab.ActiveTabIndex = 0;
			ClientView view = Field<ClientView>(screen, "clientView");
			Key(Keys.Control | Keys.N);
			FillCard(screen, "", null, null);
			Key(Keys.F2);
			Assert.Equal(0, tab.ActiveTabIndex);
			Assert.Equal(3, tab.TabCount);
			Assert.Contains(galriTra.ClientStatic.Notify.Records, r => r.TextInfo == "Не задано имя клиента");
			FillCard(screen, "Romashka Ltd", "5551001", vip);
			Key(Keys.F2);
			Key(Keys.Control | Keys.N);
			FillCard(screen, "Vasilek", "5559999", null);
			Key(Keys.F2);
			Invoke(view, "RefreshData");
			OGrid2 list = Field<OGrid2>(view, "ogrdClients");
			Assert.Equal(2, list.RowCount);

			// the group filter finds the client in VIP, with its number
			lanvariaComboBox2 byGroup = Field<lanvariaComboBox2>(view, "cbxClientGroup");
			Invoke(view, "RefreshGroups");
			byGroup.SelectedIndex = 1;
			Invoke(view, "RefreshData");
			Assert.Equal(1, list.RowCount);
			Assert.Equal("5551001", list.GetRowCellValue(0, Field<OGrid2.CDataColumn>(view, "ogridColumnPhone")));
			byGroup.SelectedIndex = 0;
			Invoke(view, "RefreshData");

			// Esc drops an edit, F2 keeps one
			list.FocusedRowHandle = list.LocateByValue(0, Field<OGrid2.CDataColumn>(view, "oNameGridColumn"), "Vasilek");
			Key(Keys.Enter);
			FillCard(screen, "Lost", null, null);
			Key(Keys.Escape);
			ClientCollection clients = null; ClientGroupCollection gs = null; ClientContactTypeCollection types = null;
			galriTra.ClientStatic.CP.OfficeClients_Clients_GetAllForUser(ref clients, ref gs, ref types);
			Assert.Contains(clients, c => c.Name == "Vasilek");
			Assert.Contains(types, t => t.IsPhone);
			CClientInfo romashka = clients.First(c => c.Name == "Romashka Ltd");

			// Romashka's card: its call journal from the stand-in's records, and a note added to its history
			Invoke(view, "RefreshData");
			list.FocusedRowHandle = list.LocateByValue(0, Field<OGrid2.CDataColumn>(view, "oNameGridColumn"), "Romashka Ltd");
			Key(Keys.Enter);
			tab.ActiveTabIndex = 1;
			ClientEditControl card = Field<ClientEditControl>(screen, "clientEdit");
			ClientJournalControl journal = Field<ClientJournalControl>(card, "clientJournal");
			typeof(ClientJournalControl).GetField("m_StartDate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(journal, new DateTime(2026, 12, 1));
			Invoke(journal, "RefreshData");
			DataTable calls = (DataTable)Field<OGrid2>(journal, "grdJournal").DataSource;
			Assert.Equal(new[] { 1, 0 }, calls.Rows.Cast<DataRow>().Select(r => (int)r["Direction"]));
			// its recorded call: a double-click on its record cell shows the player on the journal, with the call's two
			// lines' files fetched from the server (125 s of sound), playing; the player's play button pauses it
			OGrid2 grdJournal = Field<OGrid2>(journal, "grdJournal");
			OGrid2.CDataColumn recorded = Field<OGrid2.CDataColumn>(journal, "gridColumnIsRecorded");
			System.Drawing.Rectangle cell = grdJournal.GetCellBounds(grdJournal.LocateByValue(0, recorded, 1), recorded);
			Cursor.Position = grdJournal.PointToScreen(cell.Location + new System.Drawing.Size(4, 4));
			MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 2, cell.X + 4, cell.Y + 4, 0);
			foreach (string e in new[] { "OnMouseDown", "OnMouseUp", "OnDoubleClick" }) Invoke(grdJournal, e, click);
			lanvariaMediaPlayer player = Assert.Single(journal.Controls.OfType<lanvariaMediaPlayer>(), p => p.Visible);
			Assert.Equal(new[] { "5551001", "101" }, Field<LineDescription[]>(player, "m_Lines").Select(l => l.Number));
			Assert.Equal(125000u, Field<uint>(player, "m_Duration"));
			Assert.True(Pump(() => Field<uint>(player, "m_Position") > 0, 5000));
			System.Drawing.Rectangle play = Field<System.Drawing.Rectangle>(player, "m_PlayButton");
			MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, play.X + 4, play.Y + 4, 0);
			foreach (string e in new[] { "OnMouseDown", "OnMouseUp" }) Invoke(player, e, press);
			Assert.True(Field<bool>(player, "m_Paused"));
			tab.ActiveTabIndex = 2;
			ClientsHistoryControl notes = Field<ClientsHistoryControl>(card, "clientHistory");
			Invoke(notes, "btnAddHistory_Click", null, EventArgs.Empty);
			OGrid2 notesGrid = Field<OGrid2>(notes, "gridTable");
			notesGrid.SetRowCellValue(notesGrid.FocusedRowHandle, Field<OGrid2.CDataColumn>(notes, "colContent"), "called back");
			Key(Keys.F2);
			Assert.Equal("called back", Assert.Single(galriTra.ClientStatic.CP.OfficeClients_History_GetAllForClient(romashka.Id, DateTime.MinValue, DateTime.MaxValue)).Content);

			// Ctrl+Del deletes the focused client
			Invoke(view, "RefreshData");
			list.FocusedRowHandle = list.LocateByValue(0, Field<OGrid2.CDataColumn>(view, "oNameGridColumn"), "Vasilek");
			list.SelectRow(list.FocusedRowHandle);
			Key(Keys.Control | Keys.Delete);
			galriTra.ClientStatic.CP.OfficeClients_Clients_GetAllForUser(ref clients, ref gs, ref types);
			Assert.Equal(new[] { "Romashka Ltd" }, clients.Select(c => c.Name));
		}
	

		[Fact]
		public void Clients_CardWithGroupCleared_GroupsGoneAndGroupEditDoesNotCrash()
		{
			lanvariaOfficeClients screen = Assert.IsType<lanvariaOfficeClients>(Open(ERoleRights.ViewOfficeClients));
			Key(Keys.Control | Keys.N);
			CClientGroupInfo vip = new CClientGroupInfo { Name = "VIP" };
			FillCard(screen, "Romashka Ltd", null, vip);
			ClientEdit edit = Field<ClientEdit>(Field<ClientEditControl>(screen, "clientEdit"), "clientEdit");

			edit.ClientInfo = null;
			Invoke(edit, "gridGroups_ValidatingEditor", null, new OGrid2.BaseContainerValidateEditorEventArgs(vip));
			Assert.Null(Field<OGrid2>(edit, "gridGroups").DataSource);
		}

		[Fact]
		public void Clients_JournalDateAndTimeBoxes_OpenTheirCalendarsOnAClick()
		{
			Assert.IsType<lanvariaOfficeClients>(Open(ERoleRights.ViewOfficeClients));
			using (Form form = new Form { Size = new System.Drawing.Size(1000, 700) })
			{
				ClientJournalControl journal = new ClientJournalControl();
				journal.Dock = DockStyle.Fill;
				form.Controls.Add(journal);
				form.Show();
				Application.DoEvents();
				// each box's calendar opens on a click on the box
				foreach (string[] box in new[] { new[] { "cbxDate", "m_Calendar" }, new[] { "cbxTime", "m_TimeCalendar" } })
				{
					Control c = Field<Control>(journal, box[0]);
					ScriptEditorTests.Xdo(c, new System.Drawing.Point(c.Width / 2, c.Height / 2), "click 1");
					Assert.True(Field<Form>(journal, box[1]).Visible, box[1]);
					Field<Form>(journal, box[1]).Hide();
				}
			}
		}

		/// <summary>A new forwarding rule (Ctrl+N) with its name and number, saved with F2.</summary>
		private void AddRule(RedirectionControl screen, string caption, string number)
		{
			Key(Keys.Control | Keys.N);
			RedirectionRuleEditor editor = Field<RedirectionRuleEditor>(screen, "redirectRuleEditor");
			Field<lanvariaTextEdit2>(editor, "txeCaption").Text = caption;
			Field<lanvariaTextEdit2>(editor, "txeNumber").Text = number;
			Key(Keys.F2);
		}

		[Fact]
		public void Clients_ContactTypes_AddRenameDelete_DuplicateNameRefused()
		{
			Open(ERoleRights.ViewOfficeClients);
			Key(Keys.Control | Keys.N);
			lanvariaOfficeClients screen = (lanvariaOfficeClients)MainForm.ScreenPlaces.CurrentScreen;
			ClientEdit edit = Field<ClientEdit>(Field<ClientEditControl>(screen, "clientEdit"), "clientEdit");
			Invoke(edit, "btnType_ButtonPressed", null, null);
			ClientContactTypesPopupForm types = Field<ClientContactTypesPopupForm>(edit, "m_ContactTypesPopup");
			OGrid2 grid = Field<OGrid2>(types, "grdContactTypes");
			OGrid2.CDataColumn name = Field<OGrid2.CDataColumn>(types, "gridColumnTypeName");
			Invoke(types, "mniAddCType_Click", null, EventArgs.Empty);
			grid.SetRowCellValue(grid.FocusedRowHandle, name, "E-mail");
			Invoke(types, "mniAddCType_Click", null, EventArgs.Empty);
			grid.SetRowCellValue(grid.FocusedRowHandle, name, "e-mail");
			Assert.Equal(new[] { "E-mail" }, galriTra.ClientStatic.CP.OfficeClients_ContactType_GetAll().Select(t => t.Name));
			Assert.Contains(galriTra.ClientStatic.Notify.Records, r => r.TextInfo == "Тип с названием «e-mail» уже существует в списке");
			grid.SetRowCellValue(grid.FocusedRowHandle, name, "Skype");
			grid.FocusedRowHandle = grid.LocateByValue(0, name, "E-mail");
			Invoke(types, "mniDeleteCType_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "Skype" }, galriTra.ClientStatic.CP.OfficeClients_ContactType_GetAll().Select(t => t.Name));
			types.Dispose();
		}

		[Fact]
		public void Forwarding_AddEnableChooseCallersDelete_KeptAfterNewLogin()
		{
			RedirectionControl screen = Assert.IsType<RedirectionControl>(Open(ERoleRights.ViewOfficeRedirect));
			UserRedirectionView view = Field<UserRedirectionView>(screen, "redirectView");
			OGrid2 rules = Field<OGrid2>(view, "ogrdRedirect");
			AddRule(screen, "To mobile", "89160000001");
			AddRule(screen, "To Ivanov", "101");
			AddRule(screen, "Spare", "102");
			Assert.Equal(3, rules.RowCount);

			// the second rule: off (Ctrl+A), and only for Petrova's calls (the Callers tab)
			rules.FocusedRowHandle = rules.LocateByValue(0, Field<OGrid2.CDataColumn>(view, "ogridColumnName"), "To Ivanov");
			Key(Keys.Control | Keys.A);
			Assert.Equal(ERedirectState.Disabled, rules.GetRowCellValue(rules.FocusedRowHandle, Field<OGrid2.CDataColumn>(view, "ogridColumnStatus")));
			Key(Keys.Control | Keys.E);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			RedirectionAbonents callers = Field<RedirectionAbonents>(screen, "redirectAbonents");
			Field<lanvariaCheckBox>(callers, "chkAllCalls").Checked = false;
			TreeSimpleItemInfo petrova = Field<lanvariaTreeSimple>(callers, "treePersonel").Items[0].Children.Cast<TreeSimpleItemInfo>()
				.SelectMany(g => g.Children.Cast<TreeSimpleItemInfo>()).First(u => u.Text == "Anna Petrova");
			petrova.Checked = true;
			Key(Keys.F2);

			// the third deleted (Ctrl+Del)
			rules.FocusedRowHandle = rules.LocateByValue(0, Field<OGrid2.CDataColumn>(view, "ogridColumnName"), "Spare");
			rules.ClearSelection();
			rules.SelectRow(rules.FocusedRowHandle);
			Key(Keys.Control | Keys.Delete);

			// a new login gets them back
			galriTra.ClientStatic.CP.Logoff();
			LogIn("admin", "admin");
			CRedirectRule[] kept = galriTra.ClientStatic.CP.Redirect_GetAll().Cast<CRedirectRule>().OrderBy(r => r.Priority).ToArray();
			Assert.Equal(new[] { "To mobile", "To Ivanov" }, kept.Select(r => r.Caption));
			Assert.Equal(new[] { true, false }, kept.Select(r => r.Enabled));
			Assert.Equal("101", kept[1].NumberDestination);
			CRedirectAbonent only = Assert.Single(kept[1].Sources);
			Assert.Equal(ERedirectAbonentType.User, only.Type);
			Assert.Empty(kept[0].Sources);
		}
	

		[Fact]
		public void Cabinet_NotificationsLog_ByDatesAndText_DeleteOne()
		{
			CabinetMessageLogControl screen = Assert.IsType<CabinetMessageLogControl>(Open(ERoleRights.ViewOfficeCabinet));
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(screen, "DateCB");
			dates.DateStart = new DateTime(2026, 12, 1);
			dates.DateStop = new DateTime(2026, 12, 3);
			Invoke(screen, "btnShow_Click", null, EventArgs.Empty);
			OGrid2 log = Field<OGrid2>(screen, "MessageLogGridControl");
			Assert.Equal(2, log.RowCount);

			Field<lanvariaTextEdit2>(screen, "SearchTextEdit").Text = "the client";
			Invoke(screen, "btnShow_Click", null, EventArgs.Empty);
			Assert.Equal("Ivan Ivanov", Assert.Single(Field<CNotifyLogRecordItemCollection>(screen, "nlrcoll")).TextSender);

			Field<lanvariaTextEdit2>(screen, "SearchTextEdit").Text = "";
			Invoke(screen, "btnShow_Click", null, EventArgs.Empty);
			log.FocusedRowHandle = 0;
			log.ClearSelection();
			log.SelectRow(0);
			string deleted = (string)log.GetRowCellValue(0, Field<OGrid2.CDataColumn>(screen, "MessageGridColumn"));
			Key(Keys.Control | Keys.Delete);
			Assert.Equal(1, log.RowCount);
			CNotifyLogRecordItemCollection left = galriTra.ClientStatic.CP.NotifyLog_GetDataByParams(new DateTime(2026, 1, 1), new DateTime(2026, 12, 31),
				new DateTime(1, 1, 1), new DateTime(1, 1, 1, 23, 59, 59), ENotifyLogType.nltNone, "", "");
			Assert.Equal(2, left.Count);
			Assert.DoesNotContain(left, r => r.TextInfo == deleted);
		}
	

		[Fact]
		public void Scheduler_AddEditCancelTask_OnTheCalendar()
		{
			lanvaria.Service.ServiceSettings.o_WorkTime = new CTimePeriods(); // as a client starts, before the server's settings
			TaskSchedulerControl screen = Assert.IsType<TaskSchedulerControl>(Open(ERoleRights.ViewOfficeScheduler));
			lanvariaScheduler calendar = Field<lanvariaScheduler>(screen, "Schedul");
			// the week of the server's working time (the stand-in's: Monday to Friday)
			Assert.Equal(lanvariaScheduler.DayOfWeekFlag.Saturday | lanvariaScheduler.DayOfWeekFlag.Sunday, calendar.WeekendDay);

			// a new task on the "New task" page
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 1;
			lanvariaCreateTaskControl create = Field<lanvariaCreateTaskControl>(screen, "TaskCreateControl");
			Field<lanvariaTextEdit2>(create, "txeTitle").Text = "Call Romashka";
			Field<DateTimePicker>(create, "dtStart").Value = DateTime.Now.AddHours(-1);
			Field<DateTimePicker>(create, "dtStop").Value = DateTime.Now.AddDays(7);
			Invoke(create, "Create");
			int index = calendar.TaskList.FindIndex(t => t.Title == "Call Romashka");
			Assert.True(index >= 0);
			Assert.Equal(calendar.ColorTaskPresent, calendar.ColorOf(calendar.TaskList[index]));

			// a click on it opens the editor, with its length and what is left in working days; a new title, saved
			Invoke(screen, "Schedul_TaskClick", index);
			lanvariaTaskEditForm editor = Field<lanvariaTaskEditForm>(screen, "TaskEditForm");
			Assert.Contains(" дн.", Field<lanvariaLabel>(editor, "LenghtLabel").Text);
			Assert.Contains(" дн.", Field<lanvariaLabel>(editor, "RemainLabel").Text);
			Invoke(editor, "TitleLabel_MouseDown", null, null);
			Field<lanvariaTextEdit2>(editor, "TitleEdit").Text = "Call Romashka back";
			Invoke(editor, "SaveButton_Click", null, EventArgs.Empty);

			// and canceled
			Invoke(screen, "Schedul_TaskClick", index);
			Invoke(Field<lanvariaTaskEditForm>(screen, "TaskEditForm"), "CancelButton_Click", null, EventArgs.Empty);

			CScheduleTask saved = Assert.Single(galriTra.ClientStatic.CP.OfficeScheduler_GetTasksByUser());
			Assert.Equal("Call Romashka back", saved.Title);
			Assert.True(saved.Canceled);
			Assert.Equal(galriTra.ClientStatic.User.ID, saved.Director.Id);
		}
	

		/// <summary>Presses a mask list's button; "Add" (1) opens the modal dialog, which gets the mask and is saved.</summary>
		private static void MaskButton(Control list, int button, string mask = null, string note = null)
		{
			Timer t = NewTimer();
			t.Tick += delegate
			{
				AddNumbersForm f = Application.OpenForms.OfType<AddNumbersForm>().FirstOrDefault();
				if (f == null || !f.Visible) return;
				t.Stop();
				Field<lanvariaTextEdit2>(f, "MaskTextEdit").Text = mask;
				Field<lanvaria.UI.OMultilineEditor>(f, "DescrEdit").MultilineText = note;
				Invoke(f, "lanvariaButtonBar_OnButtonPressed", 1);
				// an empty mask keeps the dialog open, saving nothing: it is closed with Esc's button
				if (f.Visible) Invoke(f, "lanvariaButtonBar_OnButtonPressed", 2);
			};
			if (button == 1) t.Start();
			Invoke(list, "lanvariaButtonBar_OnButtonPressed", button);
			t.Dispose();
		}

		/// <summary>Two rows of two columns as Excel puts them on the clipboard ("XML Spreadsheet").</summary>
		private static void CopyFromExcel(string mask1, string note1, string mask2, string note2)
		{
			string xml = "<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">"
				+ "<Worksheet ss:Name=\"Sheet1\"><Table ss:ExpandedColumnCount=\"2\" ss:ExpandedRowCount=\"2\">"
				+ "<Row><Cell><Data ss:Type=\"String\">" + mask1 + "</Data></Cell><Cell><Data ss:Type=\"String\">" + note1 + "</Data></Cell></Row>"
				+ "<Row><Cell><Data ss:Type=\"String\">" + mask2 + "</Data></Cell><Cell><Data ss:Type=\"String\">" + note2 + "</Data></Cell></Row>"
				+ "</Table></Worksheet></Workbook>";
			DataObject data = new DataObject();
			data.SetData("XML Spreadsheet", new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
			Clipboard.SetDataObject(data);
		}

		[Fact]
		public void Mobile_DeniedAndAllowedMasks_AddPasteEditDelete_JournalWithSummary()
		{
			lanvariaDisabledNumbersControl masks = Assert.IsType<lanvariaDisabledNumbersControl>(Open(ERoleRights.ViewAdminMobileMasks));
			DeniedNumbersCtrl denied = Field<DeniedNumbersCtrl>(masks, "deniedNumbersCtrl");
			MaskButton(denied, 1, "8916*", "MTS");
			MaskButton(denied, 1, "", "");
			CopyFromExcel("8903*", "Beeline", "8926*", "Megafon");
			MaskButton(denied, 2);
			OGrid2 grid = Field<OGrid2>(denied, "NumbersGridControl");
			Assert.Equal(3, grid.RowCount);
			// A note edited in its cell: the screen opens the grid's text editor on the same cell's second request.
			OGrid2.CDataColumn descr = Field<OGrid2.CDataColumn>(denied, "DescrGridColumn");
			for (int i = 0; i < 3; i++) AdminSession.ClickCell(grid, grid.LocateByValue(0, descr, "MTS"), descr);
			AdminSession.Type(Assert.IsAssignableFrom<Control>(grid.ActiveEditor), "MTS Moscow");
			grid.FocusedRowHandle = grid.LocateByValue(0, Field<OGrid2.CDataColumn>(denied, "DescrGridColumn"), "Beeline");
			MaskButton(denied, 3);
			Assert.Equal(new[] { "8916*:MTS Moscow", "8926*:Megafon" },
				galriTra.ClientStatic.CP.MobileControl_MaskDenied_GetAll().Select(m => m.Mask + ":" + m.Description).OrderBy(x => x));

			Field<lanvariaTabPanel>(masks, "lanvariaTabPanel").ActiveTabIndex = 1;
			MaskButton(Field<MaskedNumbersCtrl>(masks, "maskedNumbersCtrl"), 1, "89161234567", "Director");
			Assert.Equal("89161234567", Assert.Single(galriTra.ClientStatic.CP.MobileControl_MaskFree_GetAll()).Mask);

			// the journal of December's first three days, and the per-user summary with its cost (the server's price of a minute: 2)
			MobileNumbersControl stat = Assert.IsType<MobileNumbersControl>(Open(ERoleRights.ViewAdminMobileStatistics));
			MobileStatControl body = Field<MobileStatControl>(stat, "mobileStatControl");
			Field<DateTimePicker>(body, "dtStartDate").Value = new DateTime(2026, 12, 1);
			Field<DateTimePicker>(body, "dtFinishDate").Value = new DateTime(2026, 12, 3);
			body.ShowTab(0);
			JounalControl journal = Field<JounalControl>(body, "m_Journal");
			Assert.Equal(3, Field<MobileJournalRecordCollection>(journal, "RC").Count);
			// one call of the three is recorded: the record mark the grid draws and plays by
			Assert.Equal(new object[] { false, false, true }, Enumerable.Range(0, 3).Select(h => Field<OGrid2>(journal, "TalkTableGridControl").GetRowCellValue(h, Field<OGrid2.CDataColumn>(journal, "RecGridColumn"))).OrderBy(v => v));
			body.ShowTab(2);
			Assert.Equal(new[] { "Anna Petrova:5:10", "Ivan Ivanov:4:8" }, Field<ArrayList>(Field<SummaryControl>(body, "m_Summary"), "m_Sum").Cast<SumInfo>()
				.Select(x => x.UserName + ":" + Math.Round(x.Length) + ":" + Math.Round(x.Sum)).OrderBy(x => x));
			body.ShowTab(1);
			lanvariaHistogrammItemCollection byhours = Field<lanvariaHistogramm>(Field<StatsControl>(body, "m_Stats"), "HourHistogramm").Items;
			Assert.Equal(24, byhours.Count);
			Assert.Equal(new[] { "10:00", "11:00", "15:00" }, Enumerable.Range(0, 24).Where(i => byhours[i].Value > 0).Select(i => byhours[i].Caption.Name));
		}

		[Fact]
		public void Mobile_Summary_OverADayOfCalls_ShowsTheWholeTotal()
		{
			// ivanov's November: an hour's call on each of 26 days, 26 hours in all
			lanvaria.ServerStandIn.StandInServer.UserRecord ivanov = Server.FindUser("ivanov");
			for (int d = 0; d < 26; d++)
				Field<System.Collections.Generic.List<CMobileJournalRecord>>(Server, "m_MobileCalls").Add(new CMobileJournalRecord { Id = Guid.NewGuid(), Start = new DateTime(2026, 11, 2 + d, 10, 0, 0),
					UserId = ivanov.User.ID, UserName = ivanov.User.NonEmptyName, OutNumber = "89161234567", Length = 1 / 24.0 });
			MobileNumbersControl stat = Assert.IsType<MobileNumbersControl>(Open(ERoleRights.ViewAdminMobileStatistics));
			MobileStatControl body = Field<MobileStatControl>(stat, "mobileStatControl");
			Field<DateTimePicker>(body, "dtStartDate").Value = new DateTime(2026, 11, 1);
			Field<DateTimePicker>(body, "dtFinishDate").Value = new DateTime(2026, 11, 30);
			body.ShowTab(2);
			SummaryControl summary = Field<SummaryControl>(body, "m_Summary");
			Assert.Equal("1.02:00:00", Field<lanvariaGridUI>(summary, "SummaryGridControl").GetDisplayText(0, Field<OGrid2.CDataColumn>(summary, "LengthGridColumn")));
		}
	

		[Fact]
		public void Statistics_JournalDiagramsAndTimeScale_ForADateRange()
		{
			lanvariaStatControl screen = Assert.IsType<lanvariaStatControl>(Open(ERoleRights.ViewOfficeStatistics));
			TypeDates(Field<lanvariaCalendarComboBox>(screen, "cbxDate"), new DateTime(2026, 12, 1), new DateTime(2026, 12, 3), Field<lanvariaTimeComboBox>(screen, "cbxTime"));
			Type(Field<lanvariaTimeComboBox>(screen, "cbxTime"), new DateTime(1, 1, 1, 10, 0, 0).ToShortTimeString() + " - " + new DateTime(1, 1, 1, 20, 0, 0).ToShortTimeString());
			Invoke(screen, "btnApply_Click", null, EventArgs.Empty);
			// the journal: the calls of the three days from 10:00 that were talked (the least talk time is a second)
			DataTable journal = Field<StatJournalControl>(screen, "m_StatJournal").Journal;
			Assert.Equal(3, journal.Rows.Count);

			// the diagram, calls by day, queried in the background
			Field<lanvariaTabPanel>(screen, "atpTop").ActiveTabIndex = 1;
			lanvariaHistogramm byday = Field<lanvariaHistogramm>(Field<StatDiagramsControl>(screen, "m_StatDiagrams"), "ahgInfo");
			Assert.True(Pump(() => byday.Items.Count == 3, 5000));
			Assert.Equal(new float[] { 1, 1, 1 }, Enumerable.Range(0, 3).Select(i => byday.Items[i].Value));

			// the time scale: a column a day, the calls by hour (the 9:15 call is before the hours)
			Field<lanvariaTabPanel>(screen, "atpTop").ActiveTabIndex = 2;
			OVerticalGrid scale = Field<OVerticalGrid>(Field<StatTimeScaleControl>(screen, "m_StatTimeScale"), "gridScale");
			Assert.Equal(3, scale.RecordCount);
			Assert.Equal(0, scale.GetCellValue(0, Array.IndexOf(scale.Columns, scale.GetColumn("col9"))));
			Assert.Equal(1, scale.GetCellValue(0, Array.IndexOf(scale.Columns, scale.GetColumn("col11"))));
		}

		// office

		[Fact]
		public void Mobile_StatsFilterPanels_DoNotOverlap()
		{
			MobileNumbersControl stat = Assert.IsType<MobileNumbersControl>(Open(ERoleRights.ViewAdminMobileStatistics));
			MobileStatControl body = Field<MobileStatControl>(stat, "mobileStatControl");
			body.ShowTab(1);
			Application.DoEvents();
			StatsControl stats = Field<StatsControl>(body, "m_Stats");
			Panel left = Field<Panel>(stats, "pnlLeft"), right = Field<Panel>(stats, "pnlRight");
			Assert.True(right.Left >= left.Right, left.Right + " > " + right.Left);
			Assert.True(right.Right <= Field<Control>(stats, "btnShow").Left);
		}

		[Fact]
		public void Statistics_TimeScale_ClickOnTheLastHour_JournalOfThatHour()
		{
			Field<System.Collections.Generic.List<lanvaria.ServerStandIn.StandInServer.OfficeCall>>(Server, "m_OfficeCalls")
				.Add(new lanvaria.ServerStandIn.StandInServer.OfficeCall { Id = Guid.NewGuid(), Start = new DateTime(2026, 12, 2, 23, 20, 0), Length = 30, A = "5551001", B = "101" });
			lanvariaStatControl screen = Assert.IsType<lanvariaStatControl>(Open(ERoleRights.ViewOfficeStatistics));
			TypeDates(Field<lanvariaCalendarComboBox>(screen, "cbxDate"), new DateTime(2026, 12, 1), new DateTime(2026, 12, 3), Field<lanvariaTimeComboBox>(screen, "cbxTime"));
			Type(Field<lanvariaTimeComboBox>(screen, "cbxTime"), new DateTime(1, 1, 1, 0, 0, 0).ToShortTimeString() + " - " + new DateTime(1, 1, 1, 23, 59, 0).ToShortTimeString());
			Invoke(screen, "btnApply_Click", null, EventArgs.Empty);
			Field<lanvariaTabPanel>(screen, "atpTop").ActiveTabIndex = 2;
			OVerticalGrid scale = Field<OVerticalGrid>(Field<StatTimeScaleControl>(screen, "m_StatTimeScale"), "gridScale");
			Application.DoEvents();
			// the 23:00 row of 2 December (the second record)
			int hour23 = Array.IndexOf(scale.Columns, scale.GetColumn("col23"));
			Assert.Equal(1, scale.GetCellValue(1, hour23));
			int y = scale.HeaderRowHeight + scale.Columns.Take(hour23).Where(c => c != scale.HeaderColumn && c.Visible).Sum(c => c.RowHeight);
			ScriptEditorTests.Xdo(scale, new System.Drawing.Point(scale.HeaderColumnWidth + scale.ColumnWidth * 3 / 2, y + scale.Columns[hour23].RowHeight / 2), "click 1");
			Assert.True(Pump(() => Field<StatJournalControl>(screen, "m_StatJournal").Journal.Rows.Count == 1, 5000));
		}

		[Fact]
		public void Clients_SaveFailsOnTheServer_CardStaysInEditWithNotice()
		{
			lanvariaOfficeClients screen = Assert.IsType<lanvariaOfficeClients>(Open(ERoleRights.ViewOfficeClients));
			Key(Keys.Control | Keys.N);
			FillCard(screen, "Romashka Ltd", "5551001", null);
			int notices = galriTra.ClientStatic.Notify.Records.Length;
			Server.Stop();
			Key(Keys.F2);
			Assert.Equal(3, Field<lanvariaTabPanel>(screen, "Tab").TabCount);
			Assert.True(galriTra.ClientStatic.Notify.Records.Length > notices);
			Assert.Equal("Romashka Ltd", Field<lanvariaTextEdit2>(Field<ClientEdit>(Field<ClientEditControl>(screen, "clientEdit"), "clientEdit"), "txeName").Text);
		}

		[Fact]
		public void Clients_NameTypedThenJournalTabAndBack_NameKeptAndSaved()
		{
			lanvariaOfficeClients screen = Assert.IsType<lanvariaOfficeClients>(Open(ERoleRights.ViewOfficeClients));
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(screen, "Tab");
			// a card saved without a name first: the notice of the refusal leaves the keyboard to the main window
			Key(Keys.Control | Keys.N);
			Key(Keys.F2);
			Assert.True(Pump(() => galriTra.Controls.PopupMessaging.PopupManager.Shown.Count > 0, 3000));
			FillCard(screen, "Romashka", "5551001", null);
			Key(Keys.F2);
			ClientView view = Field<ClientView>(screen, "clientView");
			Invoke(view, "RefreshData");
			Key(Keys.Enter);
			// the name typed as a user types it, then the journal tab's header clicked and the data tab's again
			ClientEdit edit = Field<ClientEdit>(Field<ClientEditControl>(screen, "clientEdit"), "clientEdit");
			lanvariaTextEdit2 name = Field<lanvariaTextEdit2>(edit, "txeName");
			Assert.Equal("Romashka", name.Text);
			ScriptEditorTests.Xdo(name, new System.Drawing.Point(name.Width / 2, name.Height / 2), "click 1");
			// (the click alone leaves mono's focus elsewhere under Xvfb)
			name.Focus();
			ScriptEditorTests.Xdo(name, System.Drawing.Point.Empty, "key End type \" Ltd\"");
			Assert.Equal("Romashka Ltd", name.Text);
			Control strip = Field<Control>(tab, "pb");
			foreach (int i in new[] { 1, 0 })
			{
				System.Drawing.RectangleF r = (System.Drawing.RectangleF)Field<ArrayList>(tab, "m_Rects")[i];
				ScriptEditorTests.Xdo(strip, new System.Drawing.Point((int)(r.X + r.Width / 2), (int)(r.Y + r.Height / 2)), "click 1");
				Assert.Equal(i, tab.ActiveTabIndex);
			}
			Assert.Equal("Romashka Ltd", name.Text);
			Key(Keys.F2);
			ClientCollection clients = null; ClientGroupCollection gs = null; ClientContactTypeCollection types = null;
			galriTra.ClientStatic.CP.OfficeClients_Clients_GetAllForUser(ref clients, ref gs, ref types);
			Assert.Equal(new[] { "Romashka Ltd" }, clients.Select(c => c.Name));
		}
	}
}
