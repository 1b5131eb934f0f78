using System;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// The Parameters tab of a call task: its name and, for an outgoing task, how it dials
	/// (progressive or predictive, attempts, waits); the queue of an incoming one.
	/// </summary>
	public class CCTaskEditMain : CCTaskEditPage
	{
		private Task m_Task;
		private lanvariaTextEdit2 txtName;
		private lanvariaCheckBox chkProgress, chkPredict, chkQueue;
		private NumericUpDown numBusy, numNoAnswer, numConnect, numQueueCount, numQueueMinutes;

		public CCTaskEditMain()
		{
			txtName = AddField("main.name", "Наименование задачи:", new lanvariaTextEdit2(), 20);
			chkProgress = AddCheck("main.progresscall", "Прогрессивный обзвон");
			chkPredict = AddCheck("main.predictcall", "Предиктивный обзвон");
			numBusy = AddNumber("main.maxeffortbusy", "Попыток при занятости:", 100);
			numNoAnswer = AddNumber("main.maxeffortnotrespond", "Попыток при неответе:", 100);
			numConnect = AddNumber("main.tryconnecttime", "Время дозвона, с:", 600);
			chkQueue = AddCheck("main.queueuse", "Использовать очередь");
			numQueueCount = AddNumber("main.queuemaxcount", "Наибольшая длина очереди:", 1000);
			numQueueMinutes = AddNumber("main.queuemaxtime", "Наибольшее ожидание в очереди, мин:", 1000);
		}

		public Task TaskInfo
		{
			get
			{
				if (m_Task != null)
				{
					m_Task.Name = txtName.Text;
					m_Task.Parameters.ProgressCall = chkProgress.Checked;
					m_Task.Parameters.PredictCall = chkPredict.Checked;
					m_Task.Parameters.MaxEffortCountBusy = (int)numBusy.Value;
					m_Task.Parameters.MaxEffortCountNotRespond = (int)numNoAnswer.Value;
					m_Task.Parameters.TryConnectTime = (int)numConnect.Value;
					m_Task.Parameters.QueueUse = chkQueue.Checked;
					m_Task.Parameters.QueueMaxCount = (int)numQueueCount.Value;
					m_Task.Parameters.QueueMaxTimeMinutes = (int)numQueueMinutes.Value;
				}
				return m_Task;
			}
			set
			{
				if (value == null) return;
				m_Task = value;
				txtName.Text = m_Task.Name;
				bool output = m_Task.Parameters.IsOutputTask;
				chkProgress.Enabled = chkPredict.Enabled = numBusy.Enabled = numNoAnswer.Enabled = numConnect.Enabled = output;
				chkProgress.Checked = m_Task.Parameters.ProgressCall;
				chkPredict.Checked = m_Task.Parameters.PredictCall;
				numBusy.Value = Math.Min(numBusy.Maximum, m_Task.Parameters.MaxEffortCountBusy);
				numNoAnswer.Value = Math.Min(numNoAnswer.Maximum, m_Task.Parameters.MaxEffortCountNotRespond);
				numConnect.Value = Math.Min(numConnect.Maximum, m_Task.Parameters.TryConnectTime);
				chkQueue.Checked = m_Task.Parameters.QueueUse;
				numQueueCount.Value = Math.Min(numQueueCount.Maximum, m_Task.Parameters.QueueMaxCount);
				numQueueMinutes.Value = Math.Min(numQueueMinutes.Maximum, m_Task.Parameters.QueueMaxTimeMinutes);
			}
		}
	}
}
