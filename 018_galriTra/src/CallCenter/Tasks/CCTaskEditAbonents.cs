using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// The Abonents tab of a call task: the abonent list of the project it works on, and whether
	/// an abonent's record is updated on a repeated incoming call (deleting it after a successful
	/// call is left as CCTaskEditOther keeps it).
	/// </summary>
	public class CCTaskEditAbonents : CCTaskEditPage
	{
		private Task m_Task;
		private lanvariaComboBox2 cbxList;
		private lanvariaCheckBox chkUpdate;

		public CCTaskEditAbonents()
		{
			cbxList = AddField("abonents.list", "Таблица абонентов:", new lanvariaComboBox2(), 20);
			chkUpdate = AddCheck("abonents.incomingupdate", "Обновлять запись абонента при входящем");
		}

		public Task TaskInfo
		{
			get
			{
				if (m_Task != null)
				{
					CTaskListInfo li = cbxList.SelectedItem as CTaskListInfo;
					m_Task.Parameters.IdList = li == null ? Guid.Empty : li.Id;
					m_Task.Parameters.IncomingUpdateExisting = chkUpdate.Checked;
				}
				return m_Task;
			}
			set
			{
				if (value == null) return;
				m_Task = value;
				cbxList.Properties.Items.Clear();
				cbxList.Properties.Items.Add("");
				int sel = 0;
				foreach (CTaskListInfo li in ClientStatic.CP.CallCenter_List_GetAll(projectID))
				{
					cbxList.Properties.Items.Add(li);
					if (li.Id == m_Task.Parameters.IdList) sel = cbxList.Properties.Items.Count - 1;
				}
				cbxList.SelectedIndex = sel;
				chkUpdate.Checked = m_Task.Parameters.IncomingUpdateExisting;
			}
		}
	}
}
