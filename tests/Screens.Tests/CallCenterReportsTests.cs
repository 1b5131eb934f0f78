using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using galriTra;
using galriTra.CallCenter.Events;
using galriTra.CallCenter.Events.Controls;
using galriTra.CallCenter.Indicators;
using galriTra.CallCenter.Reports;
using galriTra.CallCenter.Statistics;
using galriTra.CallCenter.Statistics.ViewControls;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ControlEvents;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.TaskManagerSpace;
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

		/// <summary>Runs an action that shows the client's message box; gives the box's text and closes it.</summary>
		private static string Modal(Action action)
		{
			string text = null;
			Timer t = NewTimer();
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f is galriTra.Activation.Components.MsgBox && f.Visible)
					{
						t.Stop();
						text = ((galriTra.Activation.Components.MsgBox)f).Message;
						galriTra.Activation.Components.lanvariaMB.CloseDialog();
						return;
					}
			};
			t.Start();
			try { action(); }
			finally { t.Stop(); t.Dispose(); }
			return text;
		}

		/// <summary>Opens a combo's list and clicks the item whose text is given, as the mouse does.</summary>
		private static void Pick(lanvariaComboBox2 combo, string text)
		{
			combo.MakePopup();
			lanvariaListBox list = Field<lanvariaListBox>(combo, "listBox");
			int i = Enumerable.Range(0, list.Items.Count).First(k => list.Items[k].ToString() == text);
			Invoke(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, i * list.ItemHeight - list.PageTop + 1, 0));
		}

		/// <summary>Opens a check list's popup and clicks the check box of the row shown with this text, as the mouse does; closes it.</summary>
		private static void ClickBox(lanvariaComboCheckSet combo, string text)
		{
			Control rows = Field<Control>(combo.BoxTree, "panel");
			combo.ShowPopup();
			galriTra.Controls.Tree.lanvariaTreeCheckBox row = null;
			Assert.True(Pump(() => (row = rows.Controls.OfType<galriTra.Controls.Tree.lanvariaTreeCheckBox>().FirstOrDefault(r => r.Visible && r.Text == text)) != null, 5000));
			Invoke(row, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 3 + row.Step * row.StepSize + 6, row.Height / 2, 0));
			combo.ClosePopup();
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

			// A predefined event: a missed call in the task Hotline (under its project Sales), notifying ivanov.
			Pick(Field<lanvariaComboBox2>(common, "cbxType"), "Пропуск оператором входящего вызова");
			ClickBox(Field<CEParamPanel>(common, "pnl").Controls.OfType<lanvariaComboCheckSet>().Last(), "Hotline");
			Field<lanvariaCheckBox>(common, "chkUserNotify").Checked = true;
			lanvariaTreeSimple users = Field<lanvariaTreeSimple>(common, "treeUsers");
			foreach (TreeSimpleItemInfo u in users.Items) u.Checked = u.Text == "Ivan Ivanov";
			Invoke(common, "ButtonBar_OnButtonPressed", 1);
			CCEBase missed = (CCEBase)Server.ControlEvents()[0];
			Assert.Equal("Missed", missed.Name);
			Assert.Equal((int)ECEPredefined.CCEPredefined_CallMissed, missed.Type2);
			Assert.Equal(EControlEventActionType.UserNotify, missed.ActionType);
			Assert.Equal(Server.FindUser("ivanov").User.ID, (Guid)missed.NotifiedObjects[0]);
			Assert.Equal(new object[] { Server.CCTasks().Cast<Task>().Single(t => t.Name == "Hotline").Id }, ((CCEOperatorAction)missed).Tasks.ToArray());

			// An SQL event: its query is checked on the call records, its value column mapped; it starts a kept service script.
			ClientStatic.CP.Files_UploadPart(Path.Combine("Scripts", "SVC", "Cleanup", "root.json"), true, 0, new byte[] { 123, 125 });
			Invoke(settings, "ButtonBar_OnButtonPressed", 1);
			Field<lanvariaTextEdit2>(common, "txtCaption").Text = "Long waits";
			Pick(Field<lanvariaComboBox2>(common, "cbxType"), "SQL-запрос");
			Field<lanvariaCheckBox>(common, "chkSupervisorNotify").Checked = true;
			Field<lanvariaCheckBox>(common, "chkServiceScript").Checked = true;
			Pick(Field<lanvariaComboBox2>(common, "cbxSvcScript"), "Cleanup");
			int notices = ClientStatic.Notify.Records.Length;
			tab.ActiveTabIndex = 1;
			Assert.Equal(notices, ClientStatic.Notify.Records.Length);
			PropsData data = Field<PropsData>(screen, "m_PropsData");
			// The query typed into the page's editor after a click on it.
			lanvariaSqlTextEditor query = Field<lanvariaSqlTextEditor>(data, "mmeSQL");
			ScriptEditorTests.Xdo(query, new System.Drawing.Point(50, 20), "click 1");
			ScriptEditorTests.Xdo(query, new System.Drawing.Point(50, 20), "type \"SELECT TaskName, WaitSec FROM calls WHERE WaitSec > 40\"");
			Assert.True(Pump(() => query.MultilineText == "SELECT TaskName, WaitSec FROM calls WHERE WaitSec > 40", 3000));
			Invoke(data, "btnRunSQL_Click", null, EventArgs.Empty);
			IList rows = (IList)Field<OGrid2>(data, "grdMapping").DataSource;
			Assert.Equal(2, rows.Count);
			((PropsData.CMappingRow)rows[1]).MappingType.MappingType = (int)EMappingType.Value;
			Invoke(data, "ButtonBar_OnButtonPressed", EButtons.Accept);
			CCESQL sql = Server.ControlEvents().OfType<CCESQL>().Single();
			Assert.Equal("Long waits", sql.Name);
			Assert.Equal(1, sql.ValueColumnIndex);
			Assert.Equal(EControlEventActionType.SupervisorWindow | EControlEventActionType.ServiceScriptStart, sql.ActionType);
			Assert.Equal("Cleanup", sql.ActionServiceScript);

			// Activate both in the list, by a click on each one's box.
			OGrid2 list = Field<OGrid2>(settings, "grdList");
			OGrid2.CDataColumn active = Field<OGrid2.CDataColumn>(settings, "colChecked");
			for (int h = 0; h < list.RowCount; h++) { System.Drawing.Rectangle r = list.GetCellBounds(h, active); ScriptEditorTests.Xdo(list, new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2), "click 1"); }
			Assert.True(Server.ControlEvents().Cast<CCEBase>().All(e => e.Active));

			// The journal of 2 December: its missed call and its long wait, at the call's time.
			tab.ActiveTabIndex = 0;
			NotifiesControl journal = Field<NotifiesControl>(screen, "m_NotifiesCtrl");
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(journal, "cbxDate");
			dates.DateStart = new DateTime(2026, 12, 2);
			dates.DateStop = new DateTime(2026, 12, 2);
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStart = DateTime.Today;
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStop = DateTime.Today;
			Invoke(journal, "RefreshData");
			DataTable fired = (DataTable)Field<OGrid2>(journal, "grdJournal").DataSource;
			Assert.Equal(new[] { "+74950000006" }, fired.Select("EventName = 'Missed'").Select(r => (string)r["ValStr"]));
			Assert.Equal(new[] { "90 " + new DateTime(2026, 12, 2, 10, 20, 0) }, fired.Select("EventName = 'Long waits'").Select(r => r["ValStr"] + " " + r["EventDateTime"]));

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

		/// <summary>Defines an SQL indicator on the settings tab: its name, thresholds, query and the roles of its columns; saved.</summary>
		private void DefineIndicator(ParentCallcenterIndicators screen, string name, string low, string high, string sql)
		{
			Invoke(Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings"), "ButtonBar_OnButtonPressed", 1);
			IndicatorSettingsMain main = Field<IndicatorSettingsMain>(screen, "m_IndicatorSettingsMain");
			Field<lanvariaTextEdit2>(main, "txeName").Text = name;
			Field<lanvariaTextEdit2>(main, "txeLow").Text = low;
			Field<lanvariaTextEdit2>(main, "txeHigh").Text = high;
			Invoke(main, "buttonBar_OnButtonPressed", 1);
			IndicatorsSettingsEdit edit = Field<IndicatorsSettingsEdit>(screen, "m_IndicatorsSettingsEdit");
			Field<lanvariaSqlTextEditor>(edit, "mmeSQL").MultilineText = sql;
			Invoke(edit, "btnRunSQL_Click", null, EventArgs.Empty);
			foreach (IndicatorsSettingsEdit.CAssignmentRow row in (IList)Field<OGrid2>(edit, "gridItems").DataSource)
				row.AssignType.AssignType = row.Name == "Interval" ? IndicatorsSettingsEdit.EAssignType.Interval
					: row.Name == "Time" ? IndicatorsSettingsEdit.EAssignType.Time : IndicatorsSettingsEdit.EAssignType.Value;
			Invoke(edit, "buttonBar_OnButtonPressed", 1);
		}

		/// <summary>Opens the folders of a page's indicators, as a click on each folder's triangle does.</summary>
		private static void OpenFolders(Control page)
		{
			foreach (SettingsFolder f in Field<SettingsList>(page, "SL").Folders)
				if (f.Collapsed) Invoke(f, "ChangeSize");
		}

		[Fact]
		public void Indicators_TwoWithThresholds_ValuesAndTimeGraphFromCallRecords_OverTheThresholdMarked()
		{
			ParentCallcenterIndicators screen = (ParentCallcenterIndicators)Open(ERoleRights.ViewCallCenterIndicators);
			// With nothing watched yet the screen opens on its settings tab.
			Assert.Equal(2, Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex);

			// A query that does not run gets the code's own message.
			Invoke(Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings"), "ButtonBar_OnButtonPressed", 1);
			Invoke(Field<IndicatorSettingsMain>(screen, "m_IndicatorSettingsMain"), "buttonBar_OnButtonPressed", 1);
			IndicatorsSettingsEdit edit = Field<IndicatorsSettingsEdit>(screen, "m_IndicatorsSettingsEdit");
			Field<lanvariaSqlTextEditor>(edit, "mmeSQL").MultilineText = "SELEC 1";
			Assert.StartsWith("Проверка завершилась неудачей", Modal(() => Invoke(edit, "btnRunSQL_Click", null, EventArgs.Empty)));
			Invoke(edit, "buttonBar_OnButtonPressed", 2);

			// Interval 0 is the last day of the records, 1 the day before it (2 Dec).
			const string day = "CAST(julianday(substr((SELECT MAX(CallDate) FROM calls), 1, 10)) - julianday(substr(CallDate, 1, 10)) AS INTEGER) AS Interval, MAX(CallDate) AS Time";
			DefineIndicator(screen, "Missed", "0", "5", "SELECT " + day + ", SUM(CASE WHEN Answered = 0 THEN 1 ELSE 0 END) AS Missed FROM calls GROUP BY 1");
			DefineIndicator(screen, "Talk", "100", "500", "SELECT " + day + ", SUM(TalkSec) AS Talk FROM calls GROUP BY 1");
			ArrayList saved = Server.Indicators(ClientStatic.User);
			Assert.Equal(new[] { "Missed", "Talk" }, saved.Cast<CCubeIndicator>().Select(i => i.Name));
			Assert.Equal(500, ((CCubeIndicator)saved[1]).HighValue);
			Assert.Equal("Talk", ((CCubeIndicatorSQL)((CCubeIndicator)saved[1]).Parameters).ValueField);

			// Watch both: each shows in its folder with the value of 2 Dec; 850 s of talk is over 500.
			SIndicatorsSettings settings = Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings");
			foreach (SIndicatorsSettings.CIndicatorRow row in (IList)Field<OGrid2>(settings, "grdList").DataSource) row.Selected = true;
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 0;
			OpenFolders(Field<SIndicatorsIconGraph>(screen, "m_IndicatorsIconGraph"));
			IndicatorGraphs.RefreshGraphs(true);
			Func<CCubeIndicator, lanvariaBoxDiagramm> tile = i => (lanvariaBoxDiagramm)Field<IList>(IndicatorsIconGraphControl.GetByVGI(IndicatorGraphs.VGC.GetByRule(i.Id)), "graphs")[0];
			lanvariaBoxDiagramm missed = tile((CCubeIndicator)saved[0]), talk = tile((CCubeIndicator)saved[1]);
			Assert.Equal(1, missed.Value);
			Assert.True(missed.Value < missed.HighAlarmValue);
			Assert.Equal(850, talk.Value);
			Assert.True(talk.Value >= talk.HighAlarmValue);

			// The time graph: the bars of the days before the last, the latest 2 Dec.
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			OpenFolders(Field<SIndicatorsTimeGraph>(screen, "m_IndicatorsTimeGraph"));
			IndicatorGraphs.RefreshGraphs(true);
			IndicatorsTimeGraphControl graph = IndicatorsTimeGraphControl.GetByVGI(IndicatorGraphs.VGC.GetByRule(((CCubeIndicator)saved[1]).Id));
			IndicatorsTimeGraphItemControl strip = (IndicatorsTimeGraphItemControl)Field<IList>(graph, "graphs")[0];
			Assert.Equal(850, strip.Value);
			Assert.Equal(new DateTime(2026, 12, 2, 16, 45, 0), ((BarItem)strip.GII.Graph[strip.GII.Graph.Count - 1]).Date);
			Assert.Equal(695, ((BarItem)strip.GII.Graph[strip.GII.Graph.Count - 2]).Value);
			// As the window's close does: the graphs' refresh timer stops with the screen hidden.
			MainForm.ScreenPlaces.HideCurrent();
		}

		[Fact]
		public void Indicators_OneEditedAfterAnothersDataPage_SavedFromTheAccessTab_KeepsItsEdit()
		{
			ParentCallcenterIndicators screen = (ParentCallcenterIndicators)Open(ERoleRights.ViewCallCenterIndicators);
			const string day = "CAST(julianday(substr((SELECT MAX(CallDate) FROM calls), 1, 10)) - julianday(substr(CallDate, 1, 10)) AS INTEGER) AS Interval, MAX(CallDate) AS Time";
			DefineIndicator(screen, "Missed", "0", "5", "SELECT " + day + ", SUM(CASE WHEN Answered = 0 THEN 1 ELSE 0 END) AS Missed FROM calls GROUP BY 1");
			DefineIndicator(screen, "Talk", "100", "500", "SELECT " + day + ", SUM(TalkSec) AS Talk FROM calls GROUP BY 1");

			// The first one edited: renamed on its first tab, then its access tab and Save, its data tab not opened.
			SIndicatorsSettings settings = Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings");
			OGrid2 list = Field<OGrid2>(settings, "grdList");
			list.FocusedRowHandle = Enumerable.Range(0, list.RowCount).Select(i => list.GetRowHandle(i))
				.First(h => ((SIndicatorsSettings.CIndicatorRow)list.GetRow(h)).Indicator.Name == "Missed");
			Invoke(settings, "ButtonBar_OnButtonPressed", 2);
			Field<lanvariaTextEdit2>(Field<IndicatorSettingsMain>(screen, "m_IndicatorSettingsMain"), "txeName").Text = "Missed calls";
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 2;
			Invoke(Field<UserControl>(screen, "m_Access"), "buttonBar_OnButtonPressed", 1);

			Assert.Equal(new[] { "Missed calls", "Talk" }, Server.Indicators(ClientStatic.User).Cast<CCubeIndicator>().Select(i => i.Name).OrderBy(n => n));
		}

		[Fact]
		public void Indicators_AThresholdEditedToText_Warned_TheOldThresholdKept()
		{
			ParentCallcenterIndicators screen = (ParentCallcenterIndicators)Open(ERoleRights.ViewCallCenterIndicators);
			const string day = "CAST(julianday(substr((SELECT MAX(CallDate) FROM calls), 1, 10)) - julianday(substr(CallDate, 1, 10)) AS INTEGER) AS Interval, MAX(CallDate) AS Time";
			DefineIndicator(screen, "Talk", "100", "500", "SELECT " + day + ", SUM(TalkSec) AS Talk FROM calls GROUP BY 1");

			// Edited: the red threshold typed with letter O for zeros, Next, Save.
			SIndicatorsSettings settings = Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings");
			OGrid2 list = Field<OGrid2>(settings, "grdList");
			list.FocusedRowHandle = list.GetRowHandle(0);
			Invoke(settings, "ButtonBar_OnButtonPressed", 2);
			IndicatorSettingsMain main = Field<IndicatorSettingsMain>(screen, "m_IndicatorSettingsMain");
			Field<lanvariaTextEdit2>(main, "txeHigh").Text = "5OO";
			Invoke(main, "buttonBar_OnButtonPressed", 1);
			Assert.True(Shown("Красная граница: \"5OO\""));
			Invoke(Field<IndicatorsSettingsEdit>(screen, "m_IndicatorsSettingsEdit"), "buttonBar_OnButtonPressed", 1);
			Assert.Equal(500, ((CCubeIndicator)Server.Indicators(ClientStatic.User)[0]).HighValue);
		}

		[Fact]
		public void Indicators_SaveFailsOnTheServer_TheEditTabsStayWithTheError()
		{
			ParentCallcenterIndicators screen = (ParentCallcenterIndicators)Open(ERoleRights.ViewCallCenterIndicators);
			Invoke(Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings"), "ButtonBar_OnButtonPressed", 1);
			IndicatorSettingsMain main = Field<IndicatorSettingsMain>(screen, "m_IndicatorSettingsMain");
			Field<lanvariaTextEdit2>(main, "txeName").Text = "Talk";
			Invoke(main, "buttonBar_OnButtonPressed", 1);
			IndicatorsSettingsEdit edit = Field<IndicatorsSettingsEdit>(screen, "m_IndicatorsSettingsEdit");
			Server.Stop();
			Invoke(edit, "buttonBar_OnButtonPressed", 1);
			Assert.Same(edit, Field<UserControl>(screen, "m_ActiveControl"));
			Assert.Contains(ClientStatic.Notify.Records, r => r.LogType == ENotifyLogType.nltApplicationErr);
		}

		/// <summary>Defines or edits a report on the settings tab: its name and view, its query, filter and columns' roles; saved.</summary>
		private void DefineReport(CallCenterStatistics screen, bool edit, string name, int view, string sql)
		{
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(screen, "tabPanel");
			tab.ActiveTabIndex = 2;
			Invoke(Field<CCStatisticsSettings>(screen, "m_settings"), "buttonBar_OnButtonPressed", edit ? 2 : 1);
			CCStatisticsDiagramProperties props = Field<CCStatisticsDiagramProperties>(screen, "m_properties");
			Field<lanvariaTextEdit2>(props, "txeName").Text = name;
			Field<lanvariaComboBox2>(props, "cbxDiagramType").SelectedIndex = view;
			Invoke(props, "buttonBar_OnButtonPressed", 1);
			CCStatisticsDiagramData data = Field<CCStatisticsDiagramData>(screen, "m_data");
			Field<lanvariaSqlTextEditor>(data, "mmeSQL").MultilineText = sql;
			if (!edit)
			{
				for (int i = 0; i < 3; i++) Invoke(data, "buttonBar_OnButtonPressed", 3);
				IList filter = (IList)Field<OGrid2>(data, "grdFilter").DataSource;
				((CCStatisticsDiagramData.CFilterRow)filter[0]).Code = "From";
				((CCStatisticsDiagramData.CFilterRow)filter[0]).Caption = "Даты";
				((CCStatisticsDiagramData.CFilterRow)filter[1]).Code = "To";
				((CCStatisticsDiagramData.CFilterRow)filter[1]).FilterType = EFilterType.DateTimeStop;
				((CCStatisticsDiagramData.CFilterRow)filter[2]).Code = "Ops";
				((CCStatisticsDiagramData.CFilterRow)filter[2]).Caption = "Операторы";
				((CCStatisticsDiagramData.CFilterRow)filter[2]).FilterType = EFilterType.OperatorSet;
			}
			Invoke(data, "btnCheck_Click", null, EventArgs.Empty);
			foreach (CCStatisticsDiagramData.CFieldRow row in (IList)Field<OGrid2>(data, "grdFields").DataSource)
				row.RoleItem = new CCStatisticsDiagramData.CRole(row.Field == "OperatorName" ? CCStatisticsDiagramData.EFieldRole.Group1 : CCStatisticsDiagramData.EFieldRole.Value);
			Invoke(data, "buttonBar_OnButtonPressed", 1);
		}

		/// <summary>Shows the report on the diagrams tab for 1-2 December and ivanov; waits for the calculation.</summary>
		private ILanvariaCallCenterViewCtrl ShowReport(CallCenterStatistics screen, CCubeReport report)
		{
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			CCStatisticsDiagrams diagrams = Field<CCStatisticsDiagrams>(screen, "m_diagrams");
			diagrams.SetCubeReport(report);
			CCFilterControl filter = Field<CCFilterControl>(diagrams, "m_ActiveFilter");
			IList controls = Field<IList>(filter, "m_FilterControls");
			lanvariaCalendarComboBox dates = (lanvariaCalendarComboBox)controls[0];
			// the period typed over the box's text (a double click selects it) through the X server, the later date
			// first: the box puts them in order as it loses the focus to Show (a notice shown before, as the first
			// run's, leaves the keyboard here)
			System.Drawing.Point at = dates.PointToScreen(new System.Drawing.Point(dates.Width / 3, dates.Height / 2));
			Xdo("mousemove " + at.X + " " + at.Y + " click --repeat 2 1");
			Xdo("type \"" + new DateTime(2026, 12, 2).ToShortDateString() + " - " + new DateTime(2026, 12, 1).ToShortDateString() + "\"");
			foreach (TreeSimpleItemInfo op in ((lanvariaComboCheckSet)controls[1]).Items) op.Checked = op.Text == "Ivan Ivanov";
			Control show = Field<Control>(filter, "btnShow");
			at = show.PointToScreen(new System.Drawing.Point(show.Width / 2, show.Height / 2));
			Xdo("mousemove " + at.X + " " + at.Y + " click 1");
			Assert.True(Pump(() => Field<System.Threading.Thread>(diagrams, "m_QueryThread") == null, 10000));
			Pump(() => false, 200);
			return (ILanvariaCallCenterViewCtrl)Field<UserControl>(diagrams, "m_ActiveControl");
		}

		/// <summary>Runs xdotool (the X server's mouse and keys, as a user's) and lets the windows take it.</summary>
		private static void Xdo(string args)
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", args) { UseShellExecute = false }).WaitForExit();
			Pump(() => false, 300);
		}

		[Fact]
		public void Statistics_CubeReportWithFilter_AsTableAndDiagram_CsvExport_Journal()
		{
			CallCenterStatistics screen = (CallCenterStatistics)Open(ERoleRights.ViewCallCenterStat);
			const string sql = "SELECT OperatorName, COUNT(*) AS Calls, SUM(TalkSec) AS Talk FROM calls"
				+ " WHERE substr(CallDate, 1, 10) BETWEEN substr(@From, 1, 10) AND substr(@To, 1, 10)"
				+ " AND (NOT EXISTS (SELECT 1 FROM Ops) OR OperatorId IN (SELECT Id FROM Ops)) GROUP BY OperatorName";

			// A query with a mistake is saved, and running it gets the code's own warning.
			DefineReport(screen, false, "Operators", 6, sql.Replace("COUNT(*)", "COUNT(Nothing)"));
			CCubeReport report = (CCubeReport)Server.Reports(ClientStatic.User)[0];
			Assert.Equal(3, ((CCubeReportSQL)report.Parameters).Filter.Items.Count);
			ShowReport(screen, report);
			Assert.True(Shown("При расчете возникло исключение"));

			// Corrected, as a table: ivanov's calls of 1-2 December, summed; exported to CSV.
			DefineReport(screen, true, "Operators", 6, sql);
			report = (CCubeReport)Server.Reports(ClientStatic.User)[0];
			Assert.Equal(new[] { "Calls", "Talk" }, ((CCubeReportSQL)report.Parameters).ValueFields);
			CtrlTable table = (CtrlTable)ShowReport(screen, report);
			DataTable rows = table.Table;
			Assert.Equal(1, rows.Rows.Count);
			Assert.Equal("Ivan Ivanov", rows.Rows[0]["OperatorName"]);
			Assert.Equal(4, Convert.ToInt32(rows.Rows[0]["Calls"]));
			Assert.Equal(1030, Convert.ToInt32(rows.Rows[0]["Talk"]));
			string csv = System.IO.Path.GetTempFileName();
			table.Export(csv);
			Assert.Contains("Ivan Ivanov;4;1030", System.IO.File.ReadAllText(csv));
			System.IO.File.Delete(csv);

			// As a diagram: a slice for ivanov of 4 calls.
			DefineReport(screen, true, "Operators", 3, sql);
			CtrlDiagramm pie = (CtrlDiagramm)ShowReport(screen, (CCubeReport)Server.Reports(ClientStatic.User)[0]);
			lanvariaCircleDiagramm dia = Field<lanvariaCircleDiagramm>(pie, "Dia");
			Assert.Equal(1, dia.Items.Count);
			Assert.Equal(4, dia.Items[0].Value);
			// As a plane: ivanov's row.
			DefineReport(screen, true, "Operators", 4, sql);
			CtrlPlane plane = (CtrlPlane)ShowReport(screen, (CCubeReport)Server.Reports(ClientStatic.User)[0]);
			Assert.Equal("Ivan Ivanov", ((DataTable)Field<OVerticalGrid>(plane, "gridTable").DataSource).Rows[0][0]);
			// Another report's box given another period, the journal and back, this report chosen again in the list: its box
			// shows the period it holds, and Show gives that period's figures.
			DefineReport(screen, false, "Calls", 6, sql);
			lanvariaTabPanel tabs = Field<lanvariaTabPanel>(screen, "tabPanel");
			tabs.ActiveTabIndex = 1;
			CCStatisticsDiagrams diagrams = Field<CCStatisticsDiagrams>(screen, "m_diagrams");
			Pick(Field<lanvariaComboBox2>(diagrams, "cbxDiagram"), "Calls");
			Invoke(Field<IList>(Field<CCFilterControl>(diagrams, "m_ActiveFilter"), "m_FilterControls")[0], "calendar_OnSelected", new DateTime(2026, 12, 5), new DateTime(2026, 12, 7));
			tabs.ActiveTabIndex = 0;
			tabs.ActiveTabIndex = 1;
			Pick(Field<lanvariaComboBox2>(diagrams, "cbxDiagram"), "Operators");
			CCFilterControl filter = Field<CCFilterControl>(diagrams, "m_ActiveFilter");
			Assert.Equal(new DateTime(2026, 12, 1).ToShortDateString() + " - " + new DateTime(2026, 12, 2).ToShortDateString(), ((Control)Field<IList>(filter, "m_FilterControls")[0]).Text);
			Control show = Field<Control>(filter, "btnShow");
			ScriptEditorTests.Xdo(show, new System.Drawing.Point(show.Width / 2, show.Height / 2), "click 1");
			Assert.True(Pump(() => Field<System.Threading.Thread>(diagrams, "m_QueryThread") == null, 10000));
			Assert.Equal(4, Convert.ToInt32(plane.Table.Rows[0]["Calls"]));

			// The call journal of 1-2 December: seven calls, two of them missed without a record.
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 0;
			CCStatisticsJournal journal = Field<CCStatisticsJournal>(screen, "m_journal");
			lanvariaCalendarComboBox jdates = Field<lanvariaCalendarComboBox>(journal, "cbxDate");
			jdates.DateStart = new DateTime(2026, 12, 1);
			jdates.DateStop = new DateTime(2026, 12, 2);
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStart = DateTime.Today;
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStop = DateTime.Today;
			Invoke(journal, "RefreshData");
			DataTable calls = (DataTable)Field<OGrid2>(journal, "grdJournal").DataSource;
			Assert.Equal(7, calls.Rows.Count);
			Assert.Equal(5, calls.Select("IsRecorded = 1").Length);
			// Each call's talk in whole seconds, as the journal draws it (mm:ss and the seconds).
			Assert.Equal(1545, calls.Rows.Cast<DataRow>().Sum(r => Convert.ToInt32(r["LenTime"])));

			// «Выгрузить звук» → all records of the filter, into the folder chosen in the dialog: the recorded calls' line files.
			string folder = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Guid.NewGuid().ToString())).FullName;
			string summary = Modal(() => ChooseFolder(() => Field<MenuItem>(journal, "BtnUploadClient").PerformClick(), folder));
			Assert.EndsWith("Файлов выгружено: 5", summary);
			Assert.Equal(calls.Select("IsRecorded = 1").Select(r => r["Id"] + "_" + r["ALineNum"] + ".wav").OrderBy(n => n),
				Directory.GetFiles(folder).Where(f => new FileInfo(f).Length > 44).Select(Path.GetFileName).OrderBy(n => n));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void Statistics_JournalExportedAsText_TheRecordedCallsMarked()
		{
			CallCenterStatistics screen = (CallCenterStatistics)Open(ERoleRights.ViewCallCenterStat);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 0;
			CCStatisticsJournal journal = Field<CCStatisticsJournal>(screen, "m_journal");
			lanvariaCalendarComboBox jdates = Field<lanvariaCalendarComboBox>(journal, "cbxDate");
			jdates.DateStart = new DateTime(2026, 12, 1);
			jdates.DateStop = new DateTime(2026, 12, 2);
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStart = DateTime.Today;
			Field<lanvariaTimeComboBox>(journal, "cbxTime").TimeStop = DateTime.Today;
			Invoke(journal, "RefreshData");

			// Экспорт → text, the save dialog answered with a new file (Mono's dialog: its name box, then Save).
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			const System.Reflection.BindingFlags AnyInstance = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
			Timer t = NewTimer();
			t.Tick += delegate
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "DialogForm");
				if (f == null) return;
				t.Stop();
				object dlg = f.GetType().GetFields(AnyInstance).Where(x => typeof(CommonDialog).IsAssignableFrom(x.FieldType)).Select(x => x.GetValue(f)).First();
				((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", AnyInstance).GetValue(dlg)).Text = file;
				((Button)typeof(FileDialog).GetField("openSaveButton", AnyInstance).GetValue(dlg)).PerformClick();
			};
			t.Start();
			try { Field<MenuItem>(journal, "BtnExportText").PerformClick(); }
			finally { t.Stop(); t.Dispose(); }

			// The five recorded calls of 1-2 December are written as 1 in the record column.
			OGrid2 grid = Field<OGrid2>(journal, "grdJournal");
			int col = Array.IndexOf((OGrid2.CDataColumn[])typeof(OGrid2).GetProperty("VisibleColumns", AnyInstance).GetValue(grid), Field<OGrid2.CDataColumn>(journal, "colIsRecorded"));
			Assert.Equal(5, File.ReadAllLines(file).Skip(1).Count(l => l.Split('\t')[col] == "1"));
			File.Delete(file);
		}

		[Fact]
		public void Statistics_WithoutTheJournalRight_AReportDoubleClickedInTheSettings_ShowsOnTheDiagramsTab()
		{
			CallCenterStatistics screen = (CallCenterStatistics)Open(ERoleRights.ViewCallCenterStat);
			DefineReport(screen, false, "Operators", 6, "SELECT OperatorName, COUNT(*) AS Calls FROM calls GROUP BY OperatorName");
			// A user with the reports' right but not the journal's: the tabs are the diagrams (0) and the settings (1).
			ClientStatic.User.Rights.Remove("CCStat_Journal");
			typeof(CallCenterStatistics).GetMethod("HeadersChange", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(bool), typeof(int) }, null).Invoke(screen, new object[] { true, 1 });
			lanvariaTabPanel tabs = Field<lanvariaTabPanel>(screen, "tabPanel");
			Assert.Equal(2, tabs.TabCount);
			CCStatisticsSettings settings = Field<CCStatisticsSettings>(screen, "m_settings");
			Assert.Same(settings, Field<UserControl>(screen, "m_ActiveControl"));
			Assert.Null(Field<CCStatisticsDiagrams>(screen, "m_diagrams"));

			OGrid2 grid = Field<OGrid2>(settings, "grdList");
			System.Drawing.Rectangle cell = grid.GetCellBounds(0, Field<OGrid2.CDataColumn>(settings, "colName"));
			ScriptEditorTests.Xdo(grid, new System.Drawing.Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2), "click --repeat 2 1");

			Assert.Equal(0, tabs.ActiveTabIndex);
			CCStatisticsDiagrams diagrams = Field<CCStatisticsDiagrams>(screen, "m_diagrams");
			Assert.NotNull(diagrams);
			Assert.Same(diagrams, Field<UserControl>(screen, "m_ActiveControl"));
		}

		/// <summary>Runs an action that shows the folder dialog; chooses the folder in its tree and presses OK.</summary>
		private static void ChooseFolder(Action action, string folder)
		{
			Timer t = NewTimer();
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					TreeView tree = f.Controls.OfType<TreeView>().FirstOrDefault();
					if (tree == null || !f.Visible) continue;
					t.Stop();
					tree.GetType().GetProperty("SelectedPath").SetValue(tree, folder);
					f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
					return;
				}
			};
			t.Start();
			try { action(); }
			finally { t.Stop(); t.Dispose(); }
		}

		/// <summary>Answers the client's input box with a text (OK).</summary>
		private static void Answer(Action action, string text)
		{
			Timer t = NewTimer();
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f is galriTra.Activation.Components.MsgBox && f.Visible)
					{
						t.Stop();
						galriTra.Activation.Components.MsgBox mb = (galriTra.Activation.Components.MsgBox)f;
						Field<Control>(mb, "txtInput").Text = text;
						mb.CanClose = true;
						mb.DialogResult = DialogResult.OK;
						return;
					}
			};
			t.Start();
			try { action(); }
			finally { t.Stop(); t.Dispose(); }
		}

		[Fact]
		public void Reports_Counters_AddResetDelete()
		{
			LogIn("admin", "admin");
			BaseReportControl screen = (BaseReportControl)Open(ERoleRights.ViewCallCenterReports);
			CCCounterList list = Field<CCCounterList>(Field<CountersControl>(screen, "counters"), "ccCounterList");
			lanvariaGridUI grid = Field<lanvariaGridUI>(list, "grdCounters");
			Guid[] before = ClientStatic.CP.CallCenter_Counters_GetAll().Select(c => c.Id).ToArray();

			// The list's widths (10/20/7/7/9) are parts of the grid's width: a third of the way in is the description's header.
			Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, grid.Width / 3, 5, 0));
			Assert.Same(Field<OGrid2.CDataColumn>(list, "gridColumnDescr"), grid.SortedColumn);

			Invoke(list, "btnAdd_Click", null, EventArgs.Empty);
			CCounter added = ClientStatic.CP.CallCenter_Counters_GetAll().Single(c => !before.Contains(c.Id));
			Assert.Equal(added.Id, ((CCounter)grid.GetRow(grid.FocusedRowHandle)).Id);

			Answer(() => Invoke(list, "btnReset_Click", null, EventArgs.Empty), "7");
			Assert.Equal(7, ClientStatic.CP.CallCenter_Counters_GetAll().GetById(added.Id).Value);

			Invoke(list, "btnDelete_Click", null, EventArgs.Empty);
			Assert.Null(ClientStatic.CP.CallCenter_Counters_GetAll().GetById(added.Id));
			Assert.Equal(before.Length, grid.RowCount);
		}

		private static readonly Guid SatisfiedCard = new Guid("5c0f0a1e-7a3b-4c2d-9e1f-000000000001");
		private static readonly Guid ContactElement = new Guid("5c0f0a1e-7a3b-4c2d-9e1f-000000000002");

		/// <summary>Sends Sales' talk script "Survey" (the one the data file's Hotline follows) to the server: a question (object 1) and a form (object 2) whose cards the data file's talk results name.</summary>
		private static void PutSurveyScript()
		{
			TaskProject sales = ClientStatic.CP.CallCenter_Project_GetAll().Single(p => p.Name == "Sales");
			CTalkScript s = new CTalkScript();
			s.Name = "Survey";
			CObjectHDlgRadio question = (CObjectHDlgRadio)CScriptHandle.static_GetObjectByType((int)EObjectH.DlgRadio);
			question.Id = 1; question.StaticMessage = "Satisfied?"; question.TableId = SatisfiedCard;
			question.RadioPairs.Arr.Add(new CRadioPair("Yes", null));
			question.RadioPairs.Arr.Add(new CRadioPair("No", null));
			CObjectHDlgForm form = (CObjectHDlgForm)CScriptHandle.static_GetObjectByType((int)EObjectH.DlgForm);
			form.Id = 2; form.Top = 100;
			DataRadioGroup contact = new DataRadioGroup();
			contact.Id = ContactElement;
			foreach (string text in new[] { "By e-mail", "By phone" })
			{
				CArgument a = new CArgument(EArgumentType.Const);
				a.Value = text;
				contact.SubItems.Add(a);
			}
			form.Properties.ItemCollection.Add(contact);
			s.ObjectList.Add(question);
			s.ObjectList.Add(form);
			byte[] data = Encoding.UTF8.GetBytes(ParserJSON.GetString(s.GetJson("admin"), true, false));
			ClientStatic.CP.Files_UploadPart(Path.Combine(StaticFunctions.GetProjectPath(sales.Id), StaticFunctions.TalkDir, "Survey", "root.json"), true, 0, data);
			ClientStatic.CP.Script_Save(EScriptType.Talk, sales.Id, "Survey", false);
		}

		private static string[] Pie(lanvariaCircleDiagramm pie)
		{
			return pie.Items.Cast<lanvariaCircleDiagrammItem>().Select(i => i.Caption.Name + "=" + i.Value).ToArray();
		}

		[Fact]
		public void Reports_TaskStatistics_AQuestionsAnswersInTheDates()
		{
			LogIn("admin", "admin");
			PutSurveyScript();
			BaseReportControl screen = (BaseReportControl)Open(ERoleRights.ViewCallCenterReports);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			CCTaskFilter filter = Field<CCTaskFilter>(screen, "taskFilter");
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(filter, "cbxDate");
			dates.DateStart = new DateTime(2026, 12, 1);
			dates.DateStop = new DateTime(2026, 12, 1);
			Invoke(filter, "cbxTasks_QueryPopUp", null, new System.ComponentModel.CancelEventArgs());
			Pick(Field<lanvariaComboBox2>(filter, "cbxTasks"), "Hotline");
			CCTaskStat stat = Field<CCTaskStat>(filter, "taskStat");
			galriTra.Management.ScriptRedactors.ScriptRedactor script = Field<galriTra.Management.ScriptRedactors.ScriptRedactor>(stat, "talkScript");

			// Two clicks on the question on the scheme: the first shows its text, the second its answers.
			CObject question = script.ScriptH.GetObjectById(1);
			for (int i = 0; i < 2; i++)
				Invoke(Field<Control>(script, "pBox"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, question.Left + 5 - Field<int>(script, "offsX"), question.Top + 5 - Field<int>(script, "offsY"), 0));
			lanvariaCircleDiagramm pie = Field<lanvariaCircleDiagramm>(stat, "circDiag");
			Assert.Equal(new[] { "Yes=1", "No=1" }, Pie(pie));

			dates.DateStop = new DateTime(2026, 12, 2);
			Invoke(filter, "btnShow_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "Yes=2", "No=1" }, Pie(pie));
		}

		[Fact]
		public void Reports_TaskStatistics_ATaskPickedAfterTheChosenOneLeftTheList_ItsStatisticsShow()
		{
			LogIn("admin", "admin");
			Guid sales = Server.CCProjects().Single(p => p.Name == "Sales").Id;
			Task winter = new Task() { Name = "Winter calls", IdProject = sales };
			Server.CC_SaveTask(winter);
			BaseReportControl screen = (BaseReportControl)Open(ERoleRights.ViewCallCenterReports);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			CCTaskFilter filter = Field<CCTaskFilter>(screen, "taskFilter");
			lanvariaComboBox2 tasks = Field<lanvariaComboBox2>(filter, "cbxTasks");
			Invoke(filter, "cbxTasks_QueryPopUp", null, new System.ComponentModel.CancelEventArgs());
			Pick(tasks, "Hotline");
			CCTaskStat stat = Field<CCTaskStat>(filter, "taskStat");
			Assert.True(stat.Visible);

			// The chosen task leaves the server's list: the next list has no choice and hides the view.
			Field<TaskItemCollection>(Server, "m_CCTasks").RemoveAll(t => t.Name == "Hotline");
			Invoke(filter, "cbxTasks_QueryPopUp", null, new System.ComponentModel.CancelEventArgs());
			Assert.False(stat.Visible);
			Pick(tasks, "Winter calls");
			Assert.True(stat.Visible);
			Assert.Equal(winter.Id, Field<Guid>(filter, "m_TaskId"));
		}

		[Fact]
		public void Reports_TalkStatistics_AFormElementsValuesInTheDates()
		{
			LogIn("admin", "admin");
			PutSurveyScript();
			BaseReportControl screen = (BaseReportControl)Open(ERoleRights.ViewCallCenterReports);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 2;
			CCTalkStat stat = Field<CCTalkStat>(screen, "talkStat");
			lanvariaComboBox2 tasks = Field<lanvariaComboBox2>(stat, "cbxTasks");
			Invoke(stat, "cbxTasks_QueryPopUp", null, new System.ComponentModel.CancelEventArgs());
			Pick(tasks, "Hotline");
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(stat, "cbxDate");
			dates.DateStart = new DateTime(2026, 12, 1);
			dates.DateStop = new DateTime(2026, 12, 2);
			galriTra.Management.ScriptRedactors.ScriptRedactor script = Field<galriTra.Management.ScriptRedactors.ScriptRedactor>(stat, "talkScript");
			CObjectH form = script.ScriptH.GetObjectById(2);
			Invoke(stat, "talkScript_OnChangeSelection", form);
			Invoke(stat, "talkScript_OnChangeSelection", form);
			lanvariaComboBox2 elements = Field<lanvariaComboBox2>(stat, "cbxElement");
			Assert.Equal(ContactElement, ((AbstractDataObject_Control)elements.Properties.Items[0]).Id);
			elements.SelectedIndex = 0;

			Invoke(stat, "btnShow_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "By e-mail=1", "By phone=2" }, Pie(Field<lanvariaCircleDiagramm>(stat, "diagCircle")));
			dates.DateStop = new DateTime(2026, 12, 1);
			Invoke(stat, "btnShow_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "By phone=2" }, Pie(Field<lanvariaCircleDiagramm>(stat, "diagCircle")));
		}

		[Fact]
		public void Reports_AnEndDateTypedBeforeTheStart_TheFilterTakesThePeriodTheRightWayRound()
		{
			LogIn("admin", "admin");
			BaseReportControl screen = (BaseReportControl)Open(ERoleRights.ViewCallCenterReports);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			CCTaskFilter filter = Field<CCTaskFilter>(screen, "taskFilter");
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(filter, "cbxDate");
			dates.Text = new DateTime(2026, 12, 2).ToShortDateString() + " - " + new DateTime(2026, 12, 1).ToShortDateString();
			Invoke(dates, "TrySetManualPeriod");

			Invoke(filter, "btnShow_Click", null, EventArgs.Empty);
			CTaskStatData f = Field<CTaskStatData>(filter, "m_Filter");
			Assert.Equal(new DateTime(2026, 12, 1), f.StartDate);
			Assert.Equal(new DateTime(2026, 12, 2), f.StopDate.Date);
		}
	}
}
