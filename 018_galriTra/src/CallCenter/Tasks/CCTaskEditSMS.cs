using System;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace.Text;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// The Parameters tab of a text (SMS) task: its name, the abonent list of the project it
	/// sends to and how many messages go at once.
	/// </summary>
	public class CCTaskEditSMS : CCTaskEditPage
	{
		private TextTask m_Task;
		private lanvariaTextEdit2 txtName;
		private lanvariaComboBox2 cbxList;
		private NumericUpDown numThreads;

		public CCTaskEditSMS()
		{
			txtName = AddField("text.name", "Наименование задачи:", new lanvariaTextEdit2(), 20);
			cbxList = AddField("text.list", "Таблица абонентов:", new lanvariaComboBox2(), 20);
			numThreads = AddNumber("text.threads", "Сообщений одновременно:", 100);
		}

		public TextTask TaskInfo
		{
			get
			{
				if (m_Task != null)
				{
					m_Task.Name = txtName.Text;
					CTaskListInfo li = cbxList.SelectedItem as CTaskListInfo;
					m_Task.Parameters.IdList = li == null ? Guid.Empty : li.Id;
					m_Task.Parameters.ThreadMaxCount = (int)numThreads.Value;
					m_Task.Parameters.IsMultiThread = numThreads.Value > 1;
				}
				return m_Task;
			}
			set
			{
				if (value == null) return;
				m_Task = value;
				txtName.Text = m_Task.Name;
				cbxList.Properties.Items.Clear();
				cbxList.Properties.Items.Add("");
				int sel = 0;
				foreach (CTaskListInfo li in ClientStatic.CP.CallCenter_List_GetAll(projectID))
				{
					cbxList.Properties.Items.Add(li);
					if (li.Id == m_Task.Parameters.IdList) sel = cbxList.Properties.Items.Count - 1;
				}
				cbxList.SelectedIndex = sel;
				numThreads.Value = Math.Max(numThreads.Minimum, Math.Min(numThreads.Maximum, m_Task.Parameters.ThreadMaxCount));
			}
		}
	}
}
