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
using lanvaria.Objects;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The Office screens (issue 15), each from its place in the main window, on the stand-in.</summary>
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
			Assert.Equal(new[] { "100", "101", "102", "103" }, icons.Objects.Select(o => o.Number.Name).OrderBy(x => x));
			CObjectPersonal admin = icons.Objects.First(o => o.Number.Name == "100");
			Assert.Equal(EUserState.Online, admin.UserState);

			ComboBox views = Field<ComboBox>(screen, "cbxView");
			views.SelectedIndex = 3;
			PersonalDepartmentList deps = Assert.IsType<PersonalDepartmentList>(screen.CurrentView);
			Assert.Equal(EPersonalViewMode.Table, deps.View);
			galriTra.Controls.OGrid2 table = Field<galriTra.Controls.OGrid2>(Field<PersonalTable>(deps, "m_PersonalTable"), "Grid");
			Assert.Equal(4, table.RowCount);

			CObjectPersonal ivanov = icons.Objects.First(o => o.Number.Name == "101");
			Server.RaiseEvent(EMessageFromServerToClient.UserStatusChanged, new object[] { ivanov.NumberId, EUserState.Busy }, null);
			Assert.True(Pump(() => ivanov.UserState == EUserState.Busy, 5000));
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
			TaskSchedulerControl screen = Assert.IsType<TaskSchedulerControl>(Open(ERoleRights.ViewOfficeScheduler));
			lanvariaScheduler calendar = Field<lanvariaScheduler>(screen, "Schedul");

			// a new task on the "New task" page
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 1;
			lanvariaCreateTaskControl create = Field<lanvariaCreateTaskControl>(screen, "TaskCreateControl");
			Field<lanvariaTextEdit2>(create, "txeTitle").Text = "Call Romashka";
			Field<DateTimePicker>(create, "dtStart").Value = DateTime.Now.AddHours(-1);
			Field<DateTimePicker>(create, "dtStop").Value = DateTime.Now.AddDays(1);
			Invoke(create, "Create");
			int index = calendar.TaskList.FindIndex(t => t.Title == "Call Romashka");
			Assert.True(index >= 0);
			Assert.Equal(calendar.ColorTaskPresent, calendar.ColorOf(calendar.TaskList[index]));

			// a click on it opens the editor: a new title, saved
			Invoke(screen, "Schedul_TaskClick", index);
			lanvariaTaskEditForm editor = Field<lanvariaTaskEditForm>(screen, "TaskEditForm");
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
	}
}
