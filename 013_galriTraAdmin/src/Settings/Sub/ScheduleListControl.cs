using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace.SVC;
using static galriTra.Controls.OGrid2;

namespace galriTra.Admin.Settings.Sub
{
	/// <summary>
	/// The list of the server's service tasks (SchedulerControl's list view): Add and Edit raise
	/// ModifySvcTask with Task the one to edit (a new one for Add); SaveTask sends an edited task
	/// and shows the list anew; Delete removes the selected one.
	/// </summary>
	public class ScheduleListControl : UserControl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.settings.svctasks.";
		private EColorGroup m_ColorGroup = EColorGroup.Administrator;
		private lanvariaGridUI gridTasks;
		private lanvariaButtonBar ButtonBar;
		private List<SvcTask> m_Tasks = new List<SvcTask>();
		private SvcTask m_Task;

		public event EventHandler ModifySvcTask;

		public ScheduleListControl()
		{
			gridTasks = new lanvariaGridUI();
			gridTasks.Columns = new CDataColumn[]
			{
				new CDataColumn(Lang.Get(m_LangPref + "table.name", "Название"), "Name") { Width = 200, HighLighted = true },
				new CDataColumn(Lang.Get(m_LangPref + "table.script", "Сценарий"), "ScriptName") { Width = 180 },
				new CDataColumn(Lang.Get(m_LangPref + "table.start", "Начало"), "StartTime") { Width = 130, DisplayFormat = "{0:dd.MM.yyyy HH:mm}" },
				new CDataColumn(Lang.Get(m_LangPref + "table.period", "Период, мин"), "PeriodMinutes") { Width = 90 },
				new CDataColumn(Lang.Get(m_LangPref + "table.enabled", "Вкл."), "Enabled") { Width = 50 },
			};
			gridTasks.Bounds = new Rectangle(16, 16, 664, 320);
			gridTasks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gridTasks.ColorGroup = m_ColorGroup;
			gridTasks.DoubleClick += delegate { ButtonBar_OnButtonPressed(2); };

			ButtonBar = new lanvariaButtonBar();
			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.Height = 59;
			ButtonBar.ColorGroup = m_ColorGroup;
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.add", "Добавить"), "Ins", Keys.Insert, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.edit", "Редактировать"), "F4", Keys.F4, 2));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.delete", "Удалить"), "Del", Keys.Delete, 3));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);

			BackColor = Color.White;
			Size = new Size(696, 420);
			Controls.Add(gridTasks);
			Controls.Add(ButtonBar);
		}

		/// <summary>The task to edit (set when ModifySvcTask is raised).</summary>
		public SvcTask Task
		{
			get { return m_Task; }
		}

		private SvcTask Focused
		{
			get { return gridTasks.GetRow(gridTasks.FocusedRowHandle) as SvcTask; }
		}

		private void RefreshData()
		{
			try
			{
				m_Tasks = ClientStatic.CP.Admin_SvcTasks_GetAll();
				gridTasks.DataSource = m_Tasks;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>Sends the edited task to the server (behind the admin lock) and shows the list anew.</summary>
		public void SaveTask(SvcTask task)
		{
			if (task == null || !ClientStatic.BlockAdmin_Check()) return;
			ClientStatic.CP.Admin_SvcTasks_Save(task);
			RefreshData();
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					m_Task = new SvcTask() { Id = Guid.NewGuid() };
					if (ModifySvcTask != null) ModifySvcTask(this, EventArgs.Empty);
					break;
				case 2:
					if (Focused == null) return;
					m_Task = Focused.Clone();
					if (ModifySvcTask != null) ModifySvcTask(this, EventArgs.Empty);
					break;
				case 3:
					SvcTask t = Focused;
					if (t == null) return;
					if (lanvariaMB.ShowQuestion(Lang.Get(m_LangPref + "notify.delete", "Удалить задачу?")) != DialogResult.Yes) return;
					if (!ClientStatic.BlockAdmin_Check()) return;
					ClientStatic.CP.Admin_SvcTasks_Delete(t.Id);
					RefreshData();
					break;
			}
		}

		public void ClientShow()
		{
			RefreshData();
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}
	}
}
