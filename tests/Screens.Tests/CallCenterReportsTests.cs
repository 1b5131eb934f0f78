using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.CallCenter.Events;
using galriTra.CallCenter.Events.Controls;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ControlEvents;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The call centre's control events, indicators, statistics and reports (018), on the stand-in's call records.</summary>
	public class CallCenterReportsTests : ScreenSession
	{
		private static bool Shown(string text)
		{
			return ClientStatic.Notify.Records.Any(r => r.TextInfo.StartsWith(text));
		}

		/// <summary>Picks the item of a combo whose text is given.</summary>
		private static void Pick(lanvariaComboBox2 combo, string text)
		{
			for (int i = 0; i < combo.Properties.Items.Count; i++)
				if (combo.Properties.Items[i].ToString() == text) { combo.SelectedIndex = i; return; }
			throw new ArgumentException(text);
		}

		[Fact]
		public void ControlEvents_CreatePredefinedAndSql_NotifyActivateEditDelete_JournalFromCallRecords()
		{
			ParentCallcenterEvents screen = (ParentCallcenterEvents)Open(ERoleRights.ViewCallCenterControlEvents);
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(screen, "Tab");
			tab.ActiveTabIndex = 1;
			SettingsControl settings = Field<SettingsControl>(screen, "m_SettingsCtrl");

			// Saving a new event with no type gets the code's own warning and saves nothing.
			Invoke(settings, "ButtonBar_OnButtonPressed", 1);
			PropsCommon common = Field<PropsCommon>(screen, "m_PropsCommon");
			Field<lanvariaTextEdit2>(common, "txtCaption").Text = "Missed";
			Invoke(common, "ButtonBar_OnButtonPressed", 1);
			Assert.True(Shown("Не выбран тип контрольного события"));
			Assert.Empty(Server.ControlEvents());

			// A predefined event: a missed call, notifying ivanov.
			Pick(Field<lanvariaComboBox2>(common, "cbxType"), "Пропуск оператором входящего вызова");
			Field<lanvariaCheckBox>(common, "chkUserNotify").Checked = true;
			lanvariaTreeSimple users = Field<lanvariaTreeSimple>(common, "treeUsers");
			foreach (TreeSimpleItemInfo u in users.Items) u.Checked = u.Text == "Ivan Ivanov";
			Invoke(common, "ButtonBar_OnButtonPressed", 1);
			CCEBase missed = (CCEBase)Server.ControlEvents()[0];
			Assert.Equal("Missed", missed.Name);
			Assert.Equal((int)ECEPredefined.CCEPredefined_CallMissed, missed.Type2);
			Assert.Equal(EControlEventActionType.UserNotify, missed.ActionType);
			Assert.Equal(Server.FindUser("ivanov").User.ID, (Guid)missed.NotifiedObjects[0]);

			// An SQL event: its query is checked on the call records, its value column mapped.
			Invoke(settings, "ButtonBar_OnButtonPressed", 1);
			Field<lanvariaTextEdit2>(common, "txtCaption").Text = "Long waits";
			Pick(Field<lanvariaComboBox2>(common, "cbxType"), "SQL-запрос");
			Field<lanvariaCheckBox>(common, "chkSupervisorNotify").Checked = true;
			tab.ActiveTabIndex = 1;
			PropsData data = Field<PropsData>(screen, "m_PropsData");
			Field<lanvariaSqlTextEditor>(data, "mmeSQL").MultilineText = "SELECT TaskName, WaitSec FROM calls WHERE WaitSec > 40";
			Invoke(data, "btnRunSQL_Click", null, EventArgs.Empty);
			IList rows = (IList)Field<OGrid2>(data, "grdMapping").DataSource;
			Assert.Equal(2, rows.Count);
			((PropsData.CMappingRow)rows[1]).MappingType.MappingType = (int)EMappingType.Value;
			Invoke(data, "ButtonBar_OnButtonPressed", EButtons.Accept);
			CCESQL sql = Server.ControlEvents().OfType<CCESQL>().Single();
			Assert.Equal("Long waits", sql.Name);
			Assert.Equal(1, sql.ValueColumnIndex);
			Assert.Equal(EControlEventActionType.SupervisorWindow, sql.ActionType);

			// Activate both in the list.
			OGrid2 list = Field<OGrid2>(settings, "grdList");
			OGrid2.CDataColumn active = Field<OGrid2.CDataColumn>(settings, "colChecked");
			for (int i = 0; i < ((IList)list.DataSource).Count; i++) list.SetRowCellValue(list.GetRowHandle(i), active, true);
			Assert.True(Server.ControlEvents().Cast<CCEBase>().All(e => e.Active));

			// The journal: the missed calls of 1-2 December and the two long waits.
			tab.ActiveTabIndex = 0;
			NotifiesControl journal = Field<NotifiesControl>(screen, "m_NotifiesCtrl");
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(journal, "cbxDate");
			dates.DateStart = new DateTime(2026, 12, 1);
			dates.DateStop = new DateTime(2026, 12, 2);
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStart = DateTime.Today;
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStop = DateTime.Today;
			Invoke(journal, "RefreshData");
			DataTable fired = (DataTable)Field<OGrid2>(journal, "grdJournal").DataSource;
			Assert.Equal(new[] { "+74950000002", "+74950000006" }, fired.Select("EventName = 'Missed'").Select(r => (string)r["ValStr"]).OrderBy(x => x));
			Assert.Equal(new[] { "45", "90" }, fired.Select("EventName = 'Long waits'").Select(r => (string)r["ValStr"]).OrderBy(x => x));

			// Edit the first one's name, then delete it.
			tab.ActiveTabIndex = 1;
			list.FocusedRowHandle = list.GetRowHandle(0);
			Invoke(settings, "ButtonBar_OnButtonPressed", 2);
			Field<lanvariaTextEdit2>(common, "txtCaption").Text = "Missed calls";
			Invoke(common, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal("Missed calls", Server.ControlEvents().Cast<CCEBase>().Single(e => e.Id == missed.Id).Name);
			list.FocusedRowHandle = list.GetRowHandle(0);
			Invoke(settings, "ButtonBar_OnButtonPressed", 3);
			Assert.Single(Server.ControlEvents());
		}
	}
}
