using System;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// The Resources tab of a call task: its operators and how a call finds one, its supervisors
	/// and the external lines an outgoing task dials on.
	/// </summary>
	public class CCTaskEditResources : CCTaskEditPage
	{
		private Task m_Task;
		private lanvariaCheckBoxList listOpers, listSupers, listLines;
		private lanvariaComboBox2 cbxChoice;

		public CCTaskEditResources()
		{
			listOpers = AddField("resources.operators", "Операторы:", new lanvariaCheckBoxList(), 120);
			cbxChoice = AddField("resources.choice", "Вариант обхода операторов:", new lanvariaComboBox2(), 20);
			foreach (EChoiceOperator c in Enum.GetValues(typeof(EChoiceOperator))) cbxChoice.Properties.Items.Add(c);
			listSupers = AddField("resources.supervisors", "Супервизоры:", new lanvariaCheckBoxList(), 100);
			listLines = AddField("resources.lines", "Внешние линии:", new lanvariaCheckBoxList(), 80);
		}

		private static void Fill(lanvariaCheckBoxList list, System.Collections.Generic.IEnumerable<CGuidString> items)
		{
			list.Items.Clear();
			foreach (CGuidString gs in items) list.Items.Add(new ItemInfo(gs.Id, gs.Name));
			list.Items.SortByName();
		}

		public Task TaskInfo
		{
			get
			{
				if (m_Task != null)
				{
					ReadIds(listOpers, m_Task.Parameters.Operators);
					ReadIds(listSupers, m_Task.Parameters.Supervisors);
					ReadIds(listLines, m_Task.Parameters.AvailableExtLines);
					if (cbxChoice.SelectedItem is EChoiceOperator) m_Task.Parameters.ChoiceOperator = (EChoiceOperator)cbxChoice.SelectedItem;
				}
				return m_Task;
			}
			set
			{
				if (value == null) return;
				m_Task = value;
				CallCenterGroupItemCollection groups;
				CallCenterOperatorItemCollection operators;
				ClientStatic.CP.CC_GetOperatorsAndGroups(out groups, out operators);
				Fill(listOpers, operators.ConvertAll(o => new CGuidString(o.Id, o.Name)));
				Fill(listSupers, ClientStatic.CP.Info_GetAllUsersGS());
				Fill(listLines, ClientStatic.CP.GetAllExtLinesEnabledForTask());
				listLines.Enabled = m_Task.Parameters.IsOutputTask;
				CheckIds(listOpers, m_Task.Parameters.Operators);
				CheckIds(listSupers, m_Task.Parameters.Supervisors);
				CheckIds(listLines, m_Task.Parameters.AvailableExtLines);
				cbxChoice.SelectedIndex = (int)m_Task.Parameters.ChoiceOperator;
			}
		}
	}
}
