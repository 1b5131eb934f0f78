using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace.SVC;

namespace galriTra.Admin.Settings.Sub
{
	/// <summary>
	/// The editor of one service task (SchedulerControl's edit view): its name, the service
	/// script it runs, its start and period, whether it is on. Task is the task shown; reading it
	/// writes the fields back. Save and Cancel raise SaveClick and CancelClick.
	/// </summary>
	public class ScheduleEditControl : UserControl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.settings.svctasks.";
		private EColorGroup m_ColorGroup = EColorGroup.Administrator;
		private SvcTask m_Task;
		private lanvariaTextEdit2 txtName = new lanvariaTextEdit2();
		private ComboBox cbxScript = new ComboBox();
		private DateTimePicker dtStart = new DateTimePicker();
		private NumericUpDown numPeriod = new NumericUpDown();
		private lanvariaCheckBox chkEnabled = new lanvariaCheckBox();
		private lanvariaButtonBar ButtonBar = new lanvariaButtonBar();

		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		public ScheduleEditControl()
		{
			dtStart.Format = DateTimePickerFormat.Custom;
			dtStart.CustomFormat = "dd.MM.yyyy HH:mm";
			numPeriod.Maximum = 100000;
			int y = 16;
			foreach (object[] row in new object[][]
			{
				new object[] { Lang.Get(m_LangPref + "labels.name", "Название:"), txtName },
				new object[] { Lang.Get(m_LangPref + "labels.script", "Служебный сценарий:"), cbxScript },
				new object[] { Lang.Get(m_LangPref + "labels.start", "Начало:"), dtStart },
				new object[] { Lang.Get(m_LangPref + "labels.period", "Повторять через, мин (0 — один раз):"), numPeriod },
			})
			{
				lanvariaLabel l = new lanvariaLabel() { Text = (string)row[0], Bounds = new Rectangle(16, y + 3, 240, 16) };
				Control c = (Control)row[1];
				c.Bounds = new Rectangle(264, y, 300, 20);
				Controls.Add(l);
				Controls.Add(c);
				y += 28;
			}
			chkEnabled.Text = Lang.Get(m_LangPref + "labels.enabled", "Задача включена");
			chkEnabled.Bounds = new Rectangle(264, y, 300, 20);
			chkEnabled.ColorGroup = m_ColorGroup;
			Controls.Add(chkEnabled);

			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.Height = 59;
			ButtonBar.ColorGroup = m_ColorGroup;
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отмена"), "Esc", Keys.Escape, 2));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
			Controls.Add(ButtonBar);
			BackColor = Color.White;
			Size = new Size(696, 420);
		}

		/// <summary>The task edited; reading it writes the fields into it.</summary>
		public SvcTask Task
		{
			get
			{
				if (m_Task == null) return null;
				m_Task.Name = txtName.Text.Trim();
				m_Task.ScriptName = cbxScript.Text.Trim();
				m_Task.StartTime = dtStart.Value;
				m_Task.PeriodMinutes = (int)numPeriod.Value;
				m_Task.Enabled = chkEnabled.Checked;
				return m_Task;
			}
			set
			{
				m_Task = value;
				if (m_Task == null) return;
				txtName.Text = m_Task.Name;
				cbxScript.Items.Clear();
				try
				{
					ArrayList scripts = ClientStatic.CP.GetServerSvcNames();
					if (scripts != null) cbxScript.Items.AddRange(scripts.ToArray());
				}
				catch (Exception ex)
				{
					ClientStatic.Log(ex);
				}
				cbxScript.Text = m_Task.ScriptName;
				dtStart.Value = m_Task.StartTime < dtStart.MinDate ? DateTime.Now : m_Task.StartTime;
				numPeriod.Value = Math.Max(0, m_Task.PeriodMinutes);
				chkEnabled.Checked = m_Task.Enabled;
			}
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					if (SaveClick != null) SaveClick(this, EventArgs.Empty);
					break;
				case 2:
					if (CancelClick != null) CancelClick(this, EventArgs.Empty);
					break;
			}
		}

		public void ClientShow()
		{
			txtName.Focus();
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
