using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;

namespace galriTra.CallCenter.Lists
{
	/// <summary>
	/// The Lists tab of ParentCallcenterLists: the abonent lists of the project chosen above them,
	/// each with the tasks that work on it. Create (F3) starts a new list of the project, Edit (F2)
	/// or a double click opens the focused one (ModifyTaskList).
	/// </summary>
	public class CCListsView : UserControl, IClientControl, IClientKeyDown
	{
		private const int BtnEdit = 1, BtnCreate = 2;

		/// <summary>A row of the list: the list and the names of its tasks.</summary>
		private class ListRow
		{
			public CTaskListInfo Info;
			public Guid Id { get { return Info.Id; } }
			public string Name { get { return Info.Name; } }
			public string Table { get { return Info.JoinedTable; } }
			public string Tasks { get; set; }
		}

		private string m_LangPref = "cli.modules.cc.lists.";
		private lanvariaComboBox2 cbxProject;
		private lanvariaGridUI grdLists;
		private OGrid2.CDataColumn colName, colTable, colTasks;
		private lanvariaButtonBar buttonBar;
		private List<TaskProject> m_Projects = new List<TaskProject>();
		private Guid m_LocateId = Guid.Empty;

		public event TaskListEventHandler ModifyTaskList;

		public CCListsView()
		{
			Panel top = new Panel();
			top.Dock = DockStyle.Top;
			top.Height = 36;
			lanvariaLabel lbl = new lanvariaLabel();
			lbl.Text = Lang.Get(m_LangPref + "label.project", "Проект:");
			lbl.ForeColor = Color.Gray;
			lbl.Location = new Point(12, 10);
			lbl.Size = new Size(80, 16);
			cbxProject = new lanvariaComboBox2();
			cbxProject.Location = new Point(100, 7);
			cbxProject.Size = new Size(300, 20);
			cbxProject.SelectedIndexChanged += delegate { RefreshLists(); };
			top.Controls.Add(lbl);
			top.Controls.Add(cbxProject);

			grdLists = new lanvariaGridUI();
			colName = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.name", "Список"), "Name");
			colName.Width = 220;
			colTable = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.table", "Таблица"), "Table");
			colTable.Width = 160;
			colTasks = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.tasks", "Задачи"), "Tasks");
			colTasks.Width = 260;
			grdLists.Columns = new OGrid2.CDataColumn[] { colName, colTable, colTasks };
			grdLists.Dock = DockStyle.Fill;
			grdLists.DoubleClick += delegate { Edit(); };

			buttonBar = new lanvariaButtonBar();
			buttonBar.Dock = DockStyle.Bottom;
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.create", "Создать"), "F3", Keys.F3, BtnCreate));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.edit", "Изменить"), "F2", Keys.F2, BtnEdit));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);

			BackColor = Color.White;
			Controls.Add(grdLists);
			Controls.Add(top);
			Controls.Add(buttonBar);
		}

		/// <summary>The project chosen, or null.</summary>
		public TaskProject CurrentProject
		{
			get
			{
				int i = cbxProject.SelectedIndex;
				return i >= 0 && i < m_Projects.Count ? m_Projects[i] : null;
			}
		}

		/// <summary>The list to focus when the lists are shown next (the one just saved).</summary>
		public Guid LocateItemId
		{
			get { return m_LocateId; }
			set { m_LocateId = value; }
		}

		private void RefreshProjects()
		{
			TaskProject cur = CurrentProject;
			m_Projects = ClientStatic.CP.CallCenter_Project_GetAllViewed();
			cbxProject.Properties.Items.Clear();
			int sel = m_Projects.Count > 0 ? 0 : -1;
			for (int i = 0; i < m_Projects.Count; i++)
			{
				cbxProject.Properties.Items.Add(m_Projects[i].Name);
				if (cur != null && m_Projects[i].Id == cur.Id) sel = i;
			}
			if (cbxProject.SelectedIndex != sel) cbxProject.SelectedIndex = sel;
			else RefreshLists();
		}

		private void RefreshLists()
		{
			ArrayList rows = new ArrayList();
			TaskProject p = CurrentProject;
			if (p != null)
			{
				List<CommonTask> tasks = new List<CommonTask>();
				foreach (Task t in ClientStatic.CP.CallTask_GetAllInProject(p.Id)) tasks.Add(t);
				foreach (TextTask t in ClientStatic.CP.TextTask_GetAllInProject(p.Id)) tasks.Add(t);
				foreach (CTaskListInfo li in ClientStatic.CP.CallCenter_List_GetAll(p.Id))
				{
					List<string> names = tasks.FindAll(t => t.Parameters.IdList == li.Id).ConvertAll(t => t.Name);
					names.Sort();
					rows.Add(new ListRow() { Info = li, Tasks = string.Join(", ", names) });
				}
			}
			grdLists.DataSource = rows;
			grdLists.SortColumn(colName, true);
			if (m_LocateId != Guid.Empty)
			{
				for (int i = 0; i < grdLists.RowCount; i++)
				{
					int h = grdLists.GetRowHandle(i);
					if (((ListRow)grdLists.GetRow(h)).Id == m_LocateId) grdLists.FocusedRowHandle = h;
				}
				m_LocateId = Guid.Empty;
			}
		}

		private void Edit()
		{
			ListRow r = grdLists.GetRow(grdLists.FocusedRowHandle) as ListRow;
			if (r != null && ModifyTaskList != null) ModifyTaskList(r.Info);
		}

		/// <summary>A new list of the chosen project: a table of its own in the lists' database.</summary>
		private void Create()
		{
			if (CurrentProject == null || ModifyTaskList == null) return;
			CTaskListInfo li = new CTaskListInfo();
			li.Id = Guid.NewGuid();
			li.Type = ETaskListType.TableLocal;
			li.IsJustCreated = true;
			ModifyTaskList(li);
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			try
			{
				switch ((int)Tag)
				{
					case BtnCreate: Create(); break;
					case BtnEdit: Edit(); break;
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log("CCListsView", ex);
			}
		}

		public void ClientShow()
		{
			try
			{
				RefreshProjects();
			}
			catch (Exception ex)
			{
				ClientStatic.Log("CCListsView", ex);
			}
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
	}
}
