using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// The Tasks tab of CCTasksControl: the call and text tasks of the project chosen above them.
	/// Create (F3) asks the new task's kind and name (TaskCreationForm), Edit (F2) and View (F4)
	/// open the focused task, Start/stop (F5) turns it on or off.
	/// </summary>
	public class CCTasksView : UserControl, IClientControl, IClientKeyDown
	{
		private const int BtnEdit = 1, BtnCreate = 2, BtnView = 3, BtnActive = 4;

		/// <summary>A row of the list: the task and how it is shown.</summary>
		private class TaskRow
		{
			public CommonTask Task;
			public Guid Id { get { return Task.Id; } }
			public string Name { get { return Task.Name; } }
			public string Kind { get; set; }
			public string State { get; set; }
		}

		private string m_LangPref = "cli.modules.cc.tasks.";
		private lanvariaComboBox2 cbxProject;
		private lanvariaGridUI grdTasks;
		private OGrid2.CDataColumn colName, colKind, colState;
		private lanvariaButtonBar buttonBar;
		private Guid m_LocateId = Guid.Empty;

		public event TaskEventHandler ModifyTask;
		public event TaskEventHandler ViewTask;
		public event TaskEventHandler CreateTask;

		/// <summary>The project whose tasks are listed (Guid.Empty: none chosen).</summary>
		public Guid projectId = Guid.Empty;

		public CCTasksView()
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
			cbxProject.SelectedIndexChanged += delegate { OnProjectChanged(); };
			top.Controls.Add(lbl);
			top.Controls.Add(cbxProject);

			grdTasks = new lanvariaGridUI();
			colName = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.name", "Задача"), "Name");
			colName.Width = 250;
			colKind = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.kind", "Вид"), "Kind");
			colKind.Width = 200;
			colState = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.state", "Состояние"), "State");
			colState.Width = 120;
			grdTasks.Columns = new OGrid2.CDataColumn[] { colName, colKind, colState };
			grdTasks.Dock = DockStyle.Fill;
			grdTasks.DoubleClick += delegate { Raise(ModifyTask); };

			buttonBar = new lanvariaButtonBar();
			buttonBar.Dock = DockStyle.Bottom;
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.create", "Создать"), "F3", Keys.F3, BtnCreate));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.edit", "Изменить"), "F2", Keys.F2, BtnEdit));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.view", "Просмотр"), "F4", Keys.F4, BtnView));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get(m_LangPref + "commands.startstop", "Запустить/остановить"), "F5", Keys.F5, BtnActive));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);

			BackColor = Color.White;
			Controls.Add(grdTasks);
			Controls.Add(top);
			Controls.Add(buttonBar);
		}

		/// <summary>The task to focus when the list is shown next (the one just saved).</summary>
		public Guid LocateItemId
		{
			get { return m_LocateId; }
			set { m_LocateId = value; }
		}

		/// <summary>The task of the focused row, or null.</summary>
		public CommonTask FocusedTask
		{
			get
			{
				TaskRow r = grdTasks.GetRow(grdTasks.FocusedRowHandle) as TaskRow;
				return r == null ? null : r.Task;
			}
		}

		private void RefreshProjects()
		{
			cbxProject.Properties.Items.Clear();
			int sel = -1;
			foreach (TaskProject p in ClientStatic.CP.CallCenter_Project_GetAllViewed())
			{
				cbxProject.Properties.Items.Add(new CGuidString(p.Id, p.Name));
				if (p.Id == projectId) sel = cbxProject.Properties.Items.Count - 1;
			}
			if (sel < 0 && cbxProject.Properties.Items.Count > 0) sel = 0;
			if (cbxProject.SelectedIndex != sel) cbxProject.SelectedIndex = sel;
			else OnProjectChanged();
		}

		private void OnProjectChanged()
		{
			CGuidString p = cbxProject.SelectedItem as CGuidString;
			projectId = p == null ? Guid.Empty : p.Id;
			RefreshTasks();
		}

		private void RefreshTasks()
		{
			List<TaskRow> rows = new List<TaskRow>();
			if (projectId != Guid.Empty)
			{
				foreach (Task t in ClientStatic.CP.CallTask_GetAllInProject(projectId)) rows.Add(MakeRow(t));
				foreach (TextTask t in ClientStatic.CP.TextTask_GetAllInProject(projectId)) rows.Add(MakeRow(t));
			}
			grdTasks.DataSource = new ArrayList(rows);
			grdTasks.SortColumn(colName, true);
			if (m_LocateId != Guid.Empty)
			{
				for (int i = 0; i < grdTasks.RowCount; i++)
				{
					int h = grdTasks.GetRowHandle(i);
					if (((TaskRow)grdTasks.GetRow(h)).Id == m_LocateId) grdTasks.FocusedRowHandle = h;
				}
				m_LocateId = Guid.Empty;
			}
		}

		private TaskRow MakeRow(CommonTask t)
		{
			TaskRow r = new TaskRow() { Task = t };
			bool text = t.TaskContactType == ETaskContactType.SMS;
			bool output = t.Parameters.IsOutputTask;
			r.Kind = text
				? (output ? Lang.Get(m_LangPref + "kind.textout", "Рассылка сообщений") : Lang.Get(m_LangPref + "kind.textin", "Обработка сообщений"))
				: (output ? Lang.Get(m_LangPref + "kind.callout", "Исходящие звонки") : Lang.Get(m_LangPref + "kind.callin", "Входящие звонки"));
			r.State = t.Active ? Lang.Get(m_LangPref + "state.active", "Запущена") : Lang.Get(m_LangPref + "state.stopped", "Остановлена");
			return r;
		}

		private void Raise(TaskEventHandler h)
		{
			CommonTask t = FocusedTask;
			if (t != null && h != null) h(t);
		}

		/// <summary>Asks the kind and name of a new task of the project and hands it to CreateTask.</summary>
		private void Create()
		{
			if (projectId == Guid.Empty) return;
			using (TaskCreationForm f = new TaskCreationForm(EColorGroup.Red))
			{
				if (f.ShowDialog(this) != DialogResult.OK) return;
				int type = f.SelectedType;
				CommonTask t = type >= 2 ? new TextTask() : new Task();
				t.Id = Guid.NewGuid();
				t.IdProject = projectId;
				t.Name = f.SelectedName;
				t.Parameters.IsOutputTask = type == 0 || type == 2;
				t.IsJustCreated = true;
				if (CreateTask != null) CreateTask(t);
			}
		}

		/// <summary>Starts the focused task, or stops it when it runs.</summary>
		private void SwitchActive()
		{
			CommonTask t = FocusedTask;
			if (t == null) return;
			t.Active = !t.Active;
			ClientStatic.CP.CCTask_Save(t);
			m_LocateId = t.Id;
			RefreshTasks();
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			try
			{
				switch ((int)Tag)
				{
					case BtnCreate: Create(); break;
					case BtnEdit: Raise(ModifyTask); break;
					case BtnView: Raise(ViewTask); break;
					case BtnActive: SwitchActive(); break;
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log("CCTasksView", ex);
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
				ClientStatic.Log("CCTasksView", ex);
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
