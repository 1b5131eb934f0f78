using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Office.Personal;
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
	}
}
