using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.CallCenter.Lists;
using galriTra.CallCenter.Lists.Forms;
using galriTra.CallCenter.Operators;
using galriTra.CallCenter.Projects;
using galriTra.CallCenter.Projects.Controls;
using galriTra.CallCenter.Resources;
using galriTra.CallCenter.Tasks;
using galriTra.CallCenter.Workplace;
using galriTra.CallCenter.Workplace.Controls;
using galriTra.Controls;
using galriTra.Controls.OptionListSpace;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The call centre's operators, projects, lists, tasks, resources and the operator's workplace (018).</summary>
	public class CallCenterTests : ScreenSession
	{
		private static bool Shown(string text)
		{
			return ClientStatic.Notify.Records.Any(r => r.TextInfo.StartsWith(text));
		}

		/// <summary>Focuses the grid's row whose object passes the test.</summary>
		private static T Focus<T>(OGrid2 grid, Func<T, bool> which) where T : class
		{
			for (int i = 0; i < grid.RowCount; i++)
			{
				int h = grid.GetRowHandle(i);
				T row = grid.GetRow(h) as T;
				if (row != null && which(row)) { grid.FocusedRowHandle = h; return row; }
			}
			throw new ArgumentException("No such row");
		}

		private static CTimePeriods Periods(DayOfWeek day, int from, int to)
		{
			CTimePeriods p = new CTimePeriods();
			p.PeriodAdd(new TimePeriod(day, DateTime.Today.AddHours(from), DateTime.Today.AddHours(to)));
			return p;
		}

		[Fact]
		public void Operators_ListEditTimetableLunchSkillTags_StateJournal()
		{
			LogIn("admin", "admin");
			CCOperators screen = (CCOperators)Open(ERoleRights.ViewCallCenterOperators);
			CCOperatorsView view = Field<CCOperatorsView>(screen, "operatorsView");
			Guid ivanov = Server.FindUser("ivanov").User.ID;
			Focus<CCallCenterOperator>(Field<lanvariaGridUI>(view, "grdOperators"), o => o.Id == ivanov);
			Invoke(view, "ButtonBar_OnButtonPressed", 1);

			// The card: a work and a lunch timetable, skill tags put in their canonical form.
			CCOperatorCard card = Field<CCOperatorCard>(screen, "operatorCard");
			Assert.Equal("english, sales", Field<lanvariaTextEdit2>(card, "txtSkillTags").Text);
			Assert.Equal("Свободен", Field<lanvariaLabel>(card, "lblState").Text);
			PreciseTimetableControl table = Field<PreciseTimetableControl>(card, "Timetable");
			table.SetPeriods1(Periods(DayOfWeek.Tuesday, 8, 12));
			table.SetPeriods2(Periods(DayOfWeek.Tuesday, 10, 11));
			Field<lanvariaTextEdit2>(card, "txtSkillTags").Text = "Sales; VIP, sales";
			Invoke(card, "buttonBar_OnButtonPressed", 1);
			CCallCenterOperator saved = Server.CCOperators().GetById(ivanov);
			Assert.Equal("sales, vip", saved.SkillTags);
			TimePeriod work = saved.TimeTablePeriods.PeriodArray.Cast<TimePeriod>().Single();
			Assert.Equal(DayOfWeek.Tuesday, work.WeekDay);
			Assert.Equal(new TimeSpan(8, 0, 0), work.StartTime.TimeOfDay);
			Assert.Equal(new TimeSpan(10, 0, 0), saved.TimeTablePeriodsLunch.PeriodArray.Cast<TimePeriod>().Single().StartTime.TimeOfDay);

			// The state tab: the operator's state changes of a day, from the server's journal.
			Focus<CCallCenterOperator>(Field<lanvariaGridUI>(view, "grdOperators"), o => o.Id == ivanov);
			Invoke(view, "ButtonBar_OnButtonPressed", 1);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			CCOperatorStatus status = Field<CCOperatorStatus>(screen, "operatorStatus");
			lanvariaCalendarComboBox dates = Field<lanvariaCalendarComboBox>(status, "cbxDate");
			dates.DateStart = dates.DateStop = new DateTime(2026, 12, 1);
			Invoke(status, "btnShow_Click", null, EventArgs.Empty);
			ArrayList states = (ArrayList)Field<lanvariaGridUI>(status, "grdStatuses").DataSource;
			Assert.Equal(new[] { "Ready2", "Lunch", "Ready2" }, states.Cast<CUserStateInfo>().Select(s => s.state.ToString()));

			// The information tab takes the keys its bar shows, pressed in the window: Esc goes back to the list, F2 saves the card.
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 2;
			Control bar = Field<Control>(Field<Control>(screen, "operatorInfo"), "ButtonBar");
			ScriptEditorTests.Xdo(bar, new Point(5, 5), "click 1 key Escape");
			Assert.True(view.Visible);
			Focus<CCallCenterOperator>(Field<lanvariaGridUI>(view, "grdOperators"), o => o.Id == ivanov);
			Invoke(view, "ButtonBar_OnButtonPressed", 1);
			Field<lanvariaTextEdit2>(card, "txtSkillTags").Text = "vip";
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 2;
			ScriptEditorTests.Xdo(bar, new Point(5, 5), "click 1 key F2");
			Assert.True(view.Visible);
			Assert.Equal("vip", Server.CCOperators().GetById(ivanov).SkillTags);
		}

		[Fact]
		public void Projects_CreateEditExportImportDelete()
		{
			LogIn("admin", "admin");
			CallCenterProjects screen = (CallCenterProjects)Open(ERoleRights.ViewCallCenterProjects);
			CCProjectEditor list = Field<CCProjectEditor>(screen, "m_ProjectList");

			// Two new projects, the second with its own user results.
			foreach (string name in new[] { "Spring", "Autumn" })
			{
				Invoke(list, "buttonBar_OnButtonPressed", 1);
				CCProjectProperties props = Field<CCProjectProperties>(screen, "m_ProjectEditor");
				Field<lanvariaTextEdit2>(Field<CCProjectBaseProps>(props, "m_BaseProps"), "teName").Text = name;
				if (name == "Autumn")
				{
					Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
					Field<lanvariaRadioBox>(Field<CCProjectUResults>(props, "m_UResults"), "rUProject").Checked = true;
				}
				Invoke(props, "ButtonBar_OnButtonPressed", 1);
			}
			Assert.Contains(Server.CC_Projects(), p => p.Name == "Spring");
			TaskProject autumn = Server.CC_Projects().Single(p => p.Name == "Autumn");
			Assert.Equal(TaskProject.EUserResultMode.ProjectOnly, autumn.UserResultMode);

			// Edit one: rename it.
			Invoke(list, "RefreshData");
			Focus<object>(Field<lanvariaGridUI>(list, "grdProjects"), r => IdOf(r) == autumn.Id);
			Invoke(list, "buttonBar_OnButtonPressed", 2);
			CCProjectProperties editor = Field<CCProjectProperties>(screen, "m_ProjectEditor");
			Field<lanvariaTextEdit2>(Field<CCProjectBaseProps>(editor, "m_BaseProps"), "teName").Text = "Autumn sale";
			Invoke(editor, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal("Autumn sale", Server.CC_Projects().Single(p => p.Id == autumn.Id).Name);

			// Export it to a file, delete it, import it back.
			string file = Path.Combine(Path.GetTempPath(), "cc-" + Guid.NewGuid().ToString("N") + ".prz");
			try
			{
				Set(list, "m_ExportTP", Server.CC_Projects().Single(p => p.Id == autumn.Id));
				Set(list, "m_ExportFilename", file);
				Invoke(list, "ExportThreadFunc");
				Assert.True(Shown("Экспорт проекта завершен"));

				Invoke(list, "RefreshData");
				Focus<object>(Field<lanvariaGridUI>(list, "grdProjects"), r => IdOf(r) == autumn.Id);
				Answer(DialogResult.Yes);
				Invoke(list, "buttonBar_OnButtonPressed", 3);
				Assert.DoesNotContain(Server.CC_Projects(), p => p.Id == autumn.Id);

				Set(list, "m_ImportFilenames", new[] { file });
				Invoke(list, "ImportThreadFunc");
				// the list (refreshed from the window's queue, as the import thread asks) shows the project focused
				Assert.True(Pump(() => Field<Guid>(list, "m_JustImported") == Guid.Empty, 2000));
				Assert.Equal(autumn.Id, IdOf(Field<lanvariaGridUI>(list, "grdProjects").GetRow(Field<lanvariaGridUI>(list, "grdProjects").FocusedRowHandle)));
				TaskProject back = Server.CC_Projects().Single(p => p.Id == autumn.Id);
				Assert.Equal("Autumn sale", back.Name);
				Assert.Equal(TaskProject.EUserResultMode.ProjectOnly, back.UserResultMode);

				// A file that is no project file gets the code's own message.
				File.WriteAllText(file, "not a project");
				Set(list, "m_ImportFilenames", new[] { file });
				Invoke(list, "ImportThreadFunc");
				Assert.True(Shown("При импорте проекта"));
				Pump(() => false, 100); // its refresh of the list, while the session lasts
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void Lists_CreateTableWithColumns_ImportCsvRows_Edit_TheListOfATask()
		{
			LogIn("admin", "admin");
			TaskProject project = new TaskProject() { Name = "Lists" };
			Server.CC_SaveProject(project);
			ParentCallcenterLists screen = (ParentCallcenterLists)Open(ERoleRights.ViewCallCenterLists);
			CCListsView view = Field<CCListsView>(screen, "listsView");
			lanvariaComboBox2 projects = Field<lanvariaComboBox2>(view, "cbxProject");
			for (int i = 0; i < projects.Properties.Items.Count; i++)
				if (projects.Properties.Items[i].ToString() == "Lists") projects.SelectedIndex = i;
			Invoke(view, "buttonBar_OnButtonPressed", 2);
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(screen, "tabPanel");

			// No table given: the code's own alert, and the screen stays on the connection tab.
			CCListParamsExtended par = Field<CCListParamsExtended>(screen, "listParams");
			Field<lanvariaTextEdit2>(par, "txtName").Text = "Winter abonents";
			Answer(DialogResult.OK);
			tab.ActiveTabIndex = 1;
			Assert.Same(par, Field<UserControl>(screen, "m_ActiveControl"));

			// A table of its own; its columns and rows come from a CSV file.
			Field<lanvariaTextEdit2>(par, "txtTable").Text = "winter_abonents";
			tab.ActiveTabIndex = 1;
			CCListDataExtended data = Field<CCListDataExtended>(screen, "listData");
			// Its data grid paints with no notice: with the hidden Id column only, and with the rows.
			int notices = ClientStatic.Notify.Records.Length;
			Control grid = Field<Control>(Field<StandardGrid>(data, "gridData"), "grid");
			grid.Refresh();
			Assert.Equal(notices, ClientStatic.Notify.Records.Length);
			string csv = Path.Combine(Path.GetTempPath(), "cc-" + Guid.NewGuid().ToString("N") + ".csv");
			File.WriteAllText(csv, "Name,Phone\r\nOlga Smirnova,+74951234567\r\nIgor Petrov,+74957654321\r\n");
			try
			{
				using (ExcelImportForm import = new ExcelImportForm())
				{
					Field<lanvariaButtonEdit2>(import, "bteFileName").Text = csv;
					Field<lanvariaComboBox2>(import, "cbxListsNames").SelectedIndex = 1;
					Field<lanvariaCheckBox>(import, "chkHeader").Checked = true;
					Invoke(import, "btnOk_Click", null, EventArgs.Empty);
					Invoke(data, "ImportFromExcel", import.Table);
					// Shown again and OK pressed with no file chosen: no table, not this one once more.
					import.Show();
					Field<lanvariaButton>(import, "btnOk").PerformClick();
					Assert.Null(import.Table);
				}
			}
			finally
			{
				File.Delete(csv);
			}
			grid.Refresh();
			Assert.Equal(notices, ClientStatic.Notify.Records.Length);
			Bitmap shown = new Bitmap(grid.Width, grid.Height);
			grid.DrawToBitmap(shown, new Rectangle(Point.Empty, grid.Size));
			Assert.True(grid.Visible && Enumerable.Range(0, 8000).Any(i => shown.GetPixel(i % 200, i / 200).R < 128)); // its captions are drawn
			// Imported through the menu, the chosen file gone (deleted since it was picked) when OK is
			// clicked: the error is shown, as a file that can't be read is, and no row is added.
			int rowsBefore = Field<DataTable>(data, "table").Rows.Count, ticks = 0;
			Timer ok = NewTimer();
			ok.Tick += delegate
			{
				ExcelImportForm f = Application.OpenForms.OfType<ExcelImportForm>().FirstOrDefault();
				if (f == null || !f.Visible) return;
				if (ticks++ == 0)
				{
					Field<lanvariaButtonEdit2>(f, "bteFileName").Text = csv;
					Control b = Field<lanvariaButton>(f, "btnOk");
					Point p = b.PointToScreen(new Point(b.Width / 2, b.Height / 2));
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "mousemove " + p.X + " " + p.Y + " click 1") { UseShellExecute = false }).WaitForExit();
				}
				else if (ticks > 40)
					f.DialogResult = DialogResult.Cancel; // the click missed
			};
			ok.Start();
			Invoke(data, "Import");
			ok.Stop();
			Assert.True(ClientStatic.Notify.Records.Skip(notices).Any(r => r.TextInfo.Contains(csv)));
			Assert.Equal(rowsBefore, Field<DataTable>(data, "table").Rows.Count);
			foreach (object c in Field<ArrayList>(data, "m_Columns"))
			{
				bool phone = (string)c.GetType().GetProperty("Name").GetValue(c, null) == "Phone";
				c.GetType().GetProperty("ColumnType").SetValue(c, phone ? EColumnType.Phone : EColumnType.Name, null);
			}
			// A column of its own size, through the column dialog.
			Timer t = NewTimer();
			t.Tick += delegate
			{
				EditColumnForm f = Application.OpenForms.OfType<EditColumnForm>().FirstOrDefault();
				if (f == null) return;
				t.Stop();
				f.CtrlEdit.ColName = "City";
				f.CtrlEdit.ColumnDataType = EColumnDataType.NVarchar;
				f.CtrlEdit.ColDataSize = 30;
				f.DialogResult = DialogResult.OK;
			};
			t.Start();
			Invoke(data, "btnAddColumn_Click", null, EventArgs.Empty);
			DataTable rows = Field<DataTable>(data, "table");
			DataRow added = rows.NewRow();
			added["Name"] = "Anna Orlova";
			added["Phone"] = "+74950000000";
			rows.Rows.Add(added);
			Invoke(data, "buttonBar_OnButtonPressed", 1);
			CTaskListInfo list = Server.CC_Lists(project.Id).Cast<CTaskListInfo>().Single();
			Assert.Equal("Winter abonents", list.Name);
			Assert.Equal(new[] { "Phone" }, list.ColumnsPhone);
			Assert.Equal("Name", list.ColumnName);
			Assert.Equal(new[] { "Anna Orlova", "Igor Petrov", "Olga Smirnova" }, Server.CC_ListData(list).Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(x => x));

			// Edit it: a phone changes; a task working on the list shows beside it.
			Task task = new Task() { Name = "Winter calls", IdProject = project.Id };
			task.Parameters.IdList = list.Id;
			Server.CC_SaveTask(task);
			Invoke(view, "RefreshLists");
			object row = Focus<object>(Field<lanvariaGridUI>(view, "grdLists"), r => IdOf(r) == list.Id);
			Assert.Equal("Winter calls", row.GetType().GetProperty("Tasks").GetValue(row, null));
			Invoke(view, "buttonBar_OnButtonPressed", 1);
			tab.ActiveTabIndex = 1;
			rows = Field<DataTable>(data, "table");
			rows.Select("Name = 'Igor Petrov'")[0]["Phone"] = "+74951112233";
			Invoke(data, "buttonBar_OnButtonPressed", 1);
			Assert.Equal("+74951112233", Server.CC_ListData(list).Select("Name = 'Igor Petrov'")[0]["Phone"]);

			// A new list on the kept table: its columns come back with their sizes.
			Invoke(view, "buttonBar_OnButtonPressed", 2);
			Field<lanvariaTextEdit2>(par, "txtName").Text = "Winter 2";
			Field<lanvariaTextEdit2>(par, "txtTable").Text = "winter_abonents";
			tab.ActiveTabIndex = 1;
			Assert.Contains(Field<ArrayList>(data, "m_Columns").Cast<object>(), c => c.GetType().GetProperty("DataType").GetValue(c, null).ToString() == "NVarchar (30)");
		}

		[Fact]
		public void Resources_TasksOperatorsLines_TwoOperatorsToATask_MoveAbonents()
		{
			LogIn("admin", "admin");
			TaskProject project = new TaskProject() { Name = "Spring" };
			Server.CC_SaveProject(project);
			Task task = new Task() { Name = "Spring sale", IdProject = project.Id };
			task.Parameters.IsOutputTask = true;
			task.ExtraParameters.OperatorQueryType = EOperatorQueryType.OutputQuery_PersonalCarusels;
			Server.CC_SaveTask(task);
			Guid ivanov = Server.FindUser("ivanov").User.ID, petrova = Server.FindUser("petrova").User.ID;

			// Tasks, operators and lines as the board shows them.
			BaseResourceControl screen = (BaseResourceControl)Open(ERoleRights.ViewCallCenterResources);
			Invoke(screen, "RefreshDataSync", true);
			ResourceTasksControl tasks = Field<ResourceTasksControl>(screen, "m_TaskPage");
			Assert.Contains(Field<TaskGrid>(tasks, "TaskList").Items.Cast<CTaskResourceInfo>(), r => r.Id == task.Id);
			Assert.Contains(Field<ResourceSquareList>(tasks, "OperatorSquareList").Items.Cast<CTaskResourceInfo>(), r => r.Id == ivanov);
			Assert.Contains(Field<ResourceSquareList>(tasks, "LineSquareList").Items.Cast<CTaskResourceInfo>(), r => r.Name == "City line 1");

			// An operator's state: taken off the call centre, put into manual mode.
			ResourceSquareList squares = Field<ResourceSquareList>(tasks, "OperatorSquareList");
			Set(squares, "m_SelectedIndex", Field<ArrayList>(squares, "m_Items").Cast<CTaskResourceInfo>().ToList().FindIndex(r => r.Id == petrova));
			Invoke(squares, "miTakeOffCC_Click", null, EventArgs.Empty);
			Assert.Equal("Off", Server.CC_State(petrova).ToString());
			Invoke(screen, "RefreshDataSync", true);
			Set(squares, "m_SelectedIndex", Field<ArrayList>(squares, "m_Items").Cast<CTaskResourceInfo>().ToList().FindIndex(r => r.Id == ivanov));
			Invoke(squares, "miPutOnCCManualMode_Click", null, EventArgs.Empty);
			Invoke(screen, "RefreshDataSync", true);
			Assert.Equal(19, Field<ResourceSquareList>(tasks, "OperatorSquareList").Items.Cast<CTaskResourceInfo>().Single(r => r.Id == ivanov).Tag);

			// Two operators dragged from their squares onto the task's row, dropped as the grid takes a drop.
			TaskGrid taskList = Field<TaskGrid>(tasks, "TaskList");
			Control pBox = Field<Control>(taskList, "pBox");
			Assert.True(Pump(() => Field<ArrayList>(taskList, "m_TaskRectangles").Count > 0, 2000));
			Rectangle row = (Rectangle)Field<ArrayList>(taskList, "m_TaskRectangles").Cast<object[]>().First(a => (Guid)a[1] == task.Id)[0];
			Point at = pBox.PointToScreen(new Point(row.X + row.Width / 2, row.Y + row.Height / 2 - (Field<bool>(taskList, "m_LargeBitmap") ? Field<int>(taskList, "m_TopOffset") : 0)));
			foreach (Guid op in new[] { ivanov, petrova })
				Invoke(taskList, "pBox_DragDrop", pBox, new DragEventArgs(new DataObject(new CDragResourceHelper(op, Guid.Empty)), 0, at.X, at.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.Copy));
			Assert.Equal(new[] { ivanov, petrova }.OrderBy(x => x), Server.CC_CallTasks(project.Id).Single().Parameters.Operators.OrderBy(x => x));
			Field<lanvariaTabPanel>(screen, "Tab").ActiveTabIndex = 1;
			Invoke(screen, "RefreshDataSync", true);
			TaskResourceGrid cross = Field<TaskResourceGrid>(Field<ResourceOperatorsControl>(screen, "m_OperatorPage"), "Grid");
			Assert.Equal(100.0, cross.GetCross(task.Id, ivanov));

			// Abonents: ivanov's five "call back" ones go to petrova.
			Field<lanvariaTabPanel>(screen, "Tab").ActiveTabIndex = 3;
			ResourceAbonentsControl abon = Field<ResourceAbonentsControl>(screen, "m_AbonPage");
			lanvariaComboBox2 projectbox = Field<lanvariaComboBox2>(abon, "cbxProject");
			for (int i = 0; i < projectbox.Properties.Items.Count; i++)
				if (((CGuidString)projectbox.Properties.Items[i]).Id == project.Id) projectbox.SelectedIndex = i;
			lanvariaComboBox2 taskbox = Field<lanvariaComboBox2>(abon, "cbxTask");
			for (int i = 0; i < taskbox.Properties.Items.Count; i++)
				if (taskbox.Properties.Items[i].ToString().StartsWith("Spring sale")) taskbox.SelectedIndex = i;
			foreach (TreeSimpleItemInfo st in Field<lanvariaComboCheckSet>(abon, "cbxState").Items) st.Checked = true;
			Invoke(abon, "btnShow_Click", null, EventArgs.Empty);
			OperAbonentGrid grid = Field<OperAbonentGrid>(abon, "Grid");
			int from = grid.Items.Cast<CGuidString>().ToList().FindIndex(o => o.Id == ivanov);
			int to = grid.Items.Cast<CGuidString>().ToList().FindIndex(o => o.Id == petrova);
			int callback = grid.States.Cast<CIntString>().ToList().FindIndex(st => st.Id == 2);
			Assert.Equal(5, grid.GetCount(from, callback));
			Timer t = NewTimer();
			t.Tick += delegate
			{
				MoveAbonentsQueryForm f = Application.OpenForms.OfType<MoveAbonentsQueryForm>().FirstOrDefault();
				if (f == null) return;
				t.Stop();
				f.SelectedCount = 3;
				f.DialogResult = DialogResult.OK;
			};
			t.Start();
			Invoke(grid, "MoveAbonents", from, to, callback);
			Assert.Equal(2, grid.GetCount(from, callback));
			Assert.Equal(3, grid.GetCount(to, callback));
		}

		[Fact]
		public void Resources_ALineDroppedOnAnIncomingTaskOfUnlimitedLines_LeavesItUnlimited()
		{
			LogIn("admin", "admin");
			TaskProject project = new TaskProject() { Name = "Hotline" };
			Server.CC_SaveProject(project);
			Task task = new Task() { Name = "Hotline calls", IdProject = project.Id };
			task.Parameters.IsOutputTask = false;
			Server.CC_SaveTask(task);
			// A negative count of parallel incoming calls: as many as there are lines.
			Server.CC_SetIncoming(task.Id, -1);

			BaseResourceControl screen = (BaseResourceControl)Open(ERoleRights.ViewCallCenterResources);
			Invoke(screen, "RefreshDataSync", true);
			ResourceTasksControl tasks = Field<ResourceTasksControl>(screen, "m_TaskPage");
			TaskGrid taskList = Field<TaskGrid>(tasks, "TaskList");
			Control pBox = Field<Control>(taskList, "pBox");
			Assert.True(Pump(() => Field<ArrayList>(taskList, "m_TaskRectangles").Count > 0, 2000));
			Rectangle row = (Rectangle)Field<ArrayList>(taskList, "m_TaskRectangles").Cast<object[]>().First(a => (Guid)a[1] == task.Id)[0];
			Point at = pBox.PointToScreen(new Point(row.X + row.Width / 2, row.Y + row.Height / 2 - (Field<bool>(taskList, "m_LargeBitmap") ? Field<int>(taskList, "m_TopOffset") : 0)));
			Guid line = Field<ResourceSquareList>(tasks, "LineSquareList").Items.Cast<CTaskResourceInfo>().First(r => r.Name == "City line 1").Id;

			// The service lets the board change the counts; a line dropped on the task's row.
			bool canDrag = lanvaria.Service.ServiceSettings.b_ClientResourcesCanDragVirtualLines;
			lanvaria.Service.ServiceSettings.b_ClientResourcesCanDragVirtualLines = true;
			try
			{
				Invoke(taskList, "pBox_DragDrop", pBox, new DragEventArgs(new DataObject(new CDragResourceHelper(line, Guid.Empty)), 0, at.X, at.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.Copy));
			}
			finally { lanvaria.Service.ServiceSettings.b_ClientResourcesCanDragVirtualLines = canDrag; }
			Assert.Equal(-1, (int)((object[])Server.CC_Resources().Cast<CTaskResourceInfo>().Single(r => r.Id == task.Id).Val)[3]);
		}

		[Fact]
		public void Tasks_AnIncomingIvrTaskWithAQueueOutputModeNotListed_OpensOnItsOtherTab()
		{
			LogIn("admin", "admin");
			TaskProject project = new TaskProject() { Name = "Spring" };
			Server.CC_SaveProject(project);
			CCTasksControl screen = (CCTasksControl)Open(ERoleRights.ViewCallCenterTasks);
			CCTasksView view = Field<CCTasksView>(screen, "tasksView");
			lanvariaComboBox2 projects = Field<lanvariaComboBox2>(view, "cbxProject");
			for (int i = 0; i < projects.Properties.Items.Count; i++)
				if (projects.Properties.Items[i].ToString() == "Spring") projects.SelectedIndex = i;
			CreateTask(view, 0, "Spring IVR");
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			Invoke(Field<CCTaskEditResources>(screen, "taskEditResources"), "buttonBar_OnButtonPressed", (int)ButtonTag.Save);
			// An incoming IVR task whose stored queue output mode is 1, a code the page's list does not have.
			Task ivr = Server.CC_CallTasks(project.Id).Single();
			ivr.Parameters.TaskType = ETaskType.Ivr;
			ivr.Parameters.IsOutputTask = false;
			ivr.ExtraParameters.QueueOutputMode = 1;
			Server.CC_SaveTask(ivr);

			Invoke(view, "RefreshTasks");
			Focus<object>(Field<lanvariaGridUI>(view, "grdTasks"), r => IdOf(r) == ivr.Id);
			Invoke(view, "buttonBar_OnButtonPressed", 1);
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 3;
			Assert.Equal(ivr.Id, Field<CCTaskEditOther>(screen, "taskEditOther").TaskInfo.Id);
		}

		/// <summary>Creates a task through TaskCreationForm (the dialog answered with the kind and name).</summary>
		private static void CreateTask(CCTasksView view, int type, string name)
		{
			Timer t = NewTimer();
			t.Tick += delegate
			{
				TaskCreationForm f = Application.OpenForms.OfType<TaskCreationForm>().FirstOrDefault();
				if (f == null) return;
				t.Stop();
				f.SelectedType = type;
				f.SelectedName = name;
				f.DialogResult = DialogResult.OK;
			};
			t.Start();
			Invoke(view, "buttonBar_OnButtonPressed", 2);
		}

		[Fact]
		public void Tasks_CreateCallAndTextTask_OperatorsQueueDialling_StartStop()
		{
			LogIn("admin", "admin");
			TaskProject project = new TaskProject() { Name = "Winter" };
			Server.CC_SaveProject(project);
			Guid ivanov = Server.FindUser("ivanov").User.ID, petrova = Server.FindUser("petrova").User.ID;
			CCTasksControl screen = (CCTasksControl)Open(ERoleRights.ViewCallCenterTasks);
			CCTasksView view = Field<CCTasksView>(screen, "tasksView");
			lanvariaComboBox2 projects = Field<lanvariaComboBox2>(view, "cbxProject");
			for (int i = 0; i < projects.Properties.Items.Count; i++)
				if (projects.Properties.Items[i].ToString() == "Winter") projects.SelectedIndex = i;
			Assert.Equal(project.Id, view.projectId);

			// An outgoing call task: dialling and queue on the first tab, two operators on the second.
			CreateTask(view, 0, "Winter calls");
			CCTaskEditMain main = Field<CCTaskEditMain>(screen, "taskEditMain");
			Field<lanvariaCheckBox>(main, "chkProgress").Checked = true;
			Field<NumericUpDown>(main, "numBusy").Value = 3;
			Field<lanvariaCheckBox>(main, "chkQueue").Checked = true;
			Field<NumericUpDown>(main, "numQueueCount").Value = 20;
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 3;
			Assert.NotNull(Field<CCTaskEditOther>(screen, "taskEditOther").TaskInfo);
			// The abonents' page leaves deleting an abonent after a successful call as «Дополнительно» keeps it.
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 2;
			Assert.DoesNotContain(Field<Control>(Field<CCTaskEditAbonents>(screen, "taskEditAbonents"), "pnlFields").Controls.Cast<Control>(), c => c.Text.StartsWith("Удалять абонента"));
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			CCTaskEditResources res = Field<CCTaskEditResources>(screen, "taskEditResources");
			lanvariaCheckBoxList opers = Field<lanvariaCheckBoxList>(res, "listOpers");
			opers.Items.GetById(ivanov).Checked = true;
			opers.Items.GetById(petrova).Checked = true;
			Invoke(res, "buttonBar_OnButtonPressed", (int)ButtonTag.Save);
			Task call = Server.CC_CallTasks(project.Id).Single();
			Assert.Equal("Winter calls", call.Name);
			Assert.True(call.Parameters.IsOutputTask && call.Parameters.ProgressCall && call.Parameters.QueueUse);
			Assert.Equal(3, call.Parameters.MaxEffortCountBusy);
			Assert.Equal(20, call.Parameters.QueueMaxCount);
			Assert.Equal(new[] { ivanov, petrova }.OrderBy(x => x), call.Parameters.Operators.OrderBy(x => x));

			// An incoming text task.
			CreateTask(view, 3, "Winter SMS");
			Invoke(Field<CCTaskEditSMS>(screen, "taskEditSMS"), "buttonBar_OnButtonPressed", (int)ButtonTag.Save);
			TextTask text = Server.CC_TextTasks(project.Id).Single();
			Assert.Equal("Winter SMS", text.Name);
			Assert.False(text.Parameters.IsOutputTask);

			// Start the call task, then stop it.
			Invoke(view, "RefreshTasks");
			Focus<object>(Field<lanvariaGridUI>(view, "grdTasks"), r => IdOf(r) == call.Id);
			Invoke(view, "buttonBar_OnButtonPressed", 4);
			Assert.True(Server.CC_CallTasks(project.Id).Single().Active);
			Invoke(view, "buttonBar_OnButtonPressed", 4);
			Assert.False(Server.CC_CallTasks(project.Id).Single().Active);
		}

		[Fact]
		public void Workplace_OwnIndexesQueueAndTasks_AttachTheCurrentCall()
		{
			LogIn("ivanov", "1234");
			ClientStatic.User.Rights.AddRange(new[] { "ViewCallCenter", "ViewCallCenterWorkplace" });
			Guid ivanov = ClientStatic.User.ID;
			Task mine = new Task() { Name = "Spring sale" };
			mine.Parameters.Operators.Add(ivanov);
			Task other = new Task() { Name = "Hotline 2" };
			Server.CC_SaveTask(mine);
			Server.CC_SaveTask(other);

			CCWorkplaceControl screen = (CCWorkplaceControl)Open(ERoleRights.ViewCallCenterWorkplace);
			InformationPage info = (InformationPage)Field<UserControl[]>(screen, "m_Pages")[0];
			Assert.Equal(ivanov, info.Operator.Id);
			Invoke(info, "RefreshDbDataSync");
			Invoke(info, "RefreshData", true, true, true);
			Assert.Equal("12", Field<OptionItemLabel>(info, "dbsuccess").Value);
			Assert.Equal("3", Field<OptionItemLabel>(info, "queuedepth").Value);
			GroupItem tasks = Field<GroupItem>(info, "tasks");
			IOptionItem task = tasks.Items[0];
			Assert.Equal(mine.Id, (Guid)task.Tag);

			// The current call goes to the task; to a task the operator is not in, the code's own warning.
			Invoke(info, "tasks_Clicked", task);
			Assert.Equal(mine.Id, Server.CC_Talk(ivanov).AttachedTask);
			task.Tag = other.Id;
			Invoke(info, "tasks_Clicked", task);
			Assert.True(Shown("Не удалось запустить задачу с привязкой к текущему звонку"));

			// The state page shows the own state journal.
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 1;
			StatePage state = (StatePage)Field<UserControl[]>(screen, "m_Pages")[1];
			Assert.Equal(ivanov, state.Operator.Id);

			// The timetable page: today's time in the call centre and at work.
			Field<lanvariaTabPanel>(screen, "tabPanel").ActiveTabIndex = 2;
			TimetablePage timetable = (TimetablePage)Field<UserControl[]>(screen, "m_Pages")[2];
			Assert.StartsWith("7 ", Field<OptionItemLabel>(timetable, "o_TotalCC").Value);
			Assert.StartsWith("6 ", Field<OptionItemLabel>(timetable, "o_TotalCCOnline").Value);
		}

		/// <summary>The Id of a grid row (a screen's own row class).</summary>
		private static Guid IdOf(object row)
		{
			return (Guid)row.GetType().GetProperty("Id").GetValue(row, null);
		}

		/// <summary>Answers the next message box shown (a modal lanvariaMB) with the given button.</summary>
		private static void Answer(DialogResult result)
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

		private static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
