using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Scheduler
{
	/// <summary>
	/// The scheduler's "New task" page: the title, the executor (one of the users), the term,
	/// the priority and a comment. Create hands the new task (set by the current user) to
	/// TaskCreate; Cancel hands null.
	/// </summary>
	public class lanvariaCreateTaskControl : UserControl
	{
		public delegate void TaskCreateHandler(CScheduleTask task);
		public event TaskCreateHandler TaskCreate;

		private const string m_LangPref = "cli.modules.office.scheduler.";
		private readonly lanvariaScheduler m_Scheduler;
		private readonly lanvariaTextEdit2 txeTitle = new lanvariaTextEdit2();
		private readonly ComboBox cbxExecutor = new ComboBox();
		private readonly DateTimePicker dtStart = new DateTimePicker();
		private readonly DateTimePicker dtStop = new DateTimePicker();
		private readonly NumericUpDown numPriority = new NumericUpDown();
		private readonly TextBox txtComment = new TextBox();
		private readonly lanvariaButton btnCreate = new lanvariaButton();
		private readonly lanvariaButton btnCancel = new lanvariaButton();

		public lanvariaCreateTaskControl(lanvariaScheduler scheduler)
		{
			m_Scheduler = scheduler;
			BackColor = Color.White;
			int y = 16;
			AddRow(Lang.Get(m_LangPref + "table.task", "Задача (сценарий)"), txeTitle, ref y);
			cbxExecutor.DropDownStyle = ComboBoxStyle.DropDownList;
			AddRow(Lang.Get(m_LangPref + "table.performer", "Исполнитель"), cbxExecutor, ref y);
			dtStart.Format = dtStop.Format = DateTimePickerFormat.Custom;
			dtStart.CustomFormat = dtStop.CustomFormat = "dd.MM.yyyy HH:mm";
			dtStart.Value = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
			dtStop.Value = dtStart.Value.AddDays(1);
			AddRow(Lang.Get(m_LangPref + "table.target", "Постановка"), dtStart, ref y);
			AddRow(Lang.Get(m_LangPref + "table.date", "Срок сдачи"), dtStop, ref y);
			numPriority.Minimum = 1;
			numPriority.Maximum = 9;
			numPriority.Value = 5;
			AddRow(Lang.Get(m_LangPref + "labels.priority", "Приоритет"), numPriority, ref y);
			txtComment.Multiline = true;
			AddRow(Lang.Get(m_LangPref + "labels.comment", "Комментарий"), txtComment, ref y);
			txtComment.Height = 80;
			btnCreate.Text = Lang.Get("cli.buttons.create", "Создать");
			btnCreate.SetBounds(140, y + 60, 100, 26);
			btnCreate.Click += delegate { Create(); };
			btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отменить");
			btnCancel.SetBounds(250, y + 60, 100, 26);
			btnCancel.Click += delegate { if (TaskCreate != null) TaskCreate(null); };
			Controls.Add(btnCreate);
			Controls.Add(btnCancel);

			if (ClientStatic.CP != null)
			{
				GuidStringItemCollection users = ClientStatic.CP.Admin_UserGroup_GetUsersDBInGS();
				users.Sort();
				foreach (CGuidString u in users)
				{
					cbxExecutor.Items.Add(u);
					if (ClientStatic.User != null && u.Id == ClientStatic.User.ID) cbxExecutor.SelectedItem = u;
				}
			}
		}

		private void AddRow(string caption, Control edit, ref int y)
		{
			lanvariaLabel l = new lanvariaLabel();
			l.Text = caption + ":";
			l.SetBounds(16, y + 3, 120, 18);
			edit.SetBounds(140, y, 320, 22);
			Controls.Add(l);
			Controls.Add(edit);
			y += 30;
		}

		/// <summary>The task as the page holds it, set by the current user, planned over its whole term.</summary>
		private void Create()
		{
			CScheduleTask t = new CScheduleTask();
			t.Id = Guid.NewGuid();
			t.Title = txeTitle.Text.Trim();
			t.Director = new CGuidString(ClientStatic.User.ID, ClientStatic.User.NonEmptyName);
			t.Executor = cbxExecutor.SelectedItem as CGuidString ?? t.Director;
			t.Start = t.MyStart = dtStart.Value;
			t.Stop = t.MyStop = dtStop.Value;
			t.Priority = (byte)numPriority.Value;
			t.Comment = txtComment.Text;
			if (TaskCreate != null) TaskCreate(t);
		}
	}
}
