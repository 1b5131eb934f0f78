/*
 * Wraps one TaskProject as a row of the project grid. The constructor counts the project's tasks,
 * lists and scripts once, keeping each number for cell colouring and a localized text from
 * TextRuler for display; the counts are not recomputed if the project changes later. Id, Name,
 * CreationDate and Project read through to the wrapped project, and RefreshData fills
 * UserPrivileges.
 */
using System;
using System.Collections;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Objects;

namespace galriTra.CallCenter.Projects
{
	partial class CCProjectEditor
	{
		class CProjectRow
		{
			public string Name { get { return m_Project.Name; } }
			private int m_TaskCount = 0;
			private int m_ListCount = 0;
			private int m_ScriptCount = 0;

			private string m_Tasks = "";
			public int TaskCount { get { return m_TaskCount; } }
			public string Tasks { get { return m_Tasks; } }
			private string m_Lists = "";
			public int ListCount { get { return m_ListCount; } }
			public string Lists { get { return m_Lists; } }
			private string m_Scripts;
			public int ScriptCount { get { return m_ScriptCount; } }
			public string Scripts { get { return m_Scripts; } }

			public Guid Id { get { return m_Project.Id; } }
			public DateTime CreationDate { get { return m_Project.CreationDT; } }
			public TaskProject Project { get { return m_Project; } }

			TaskProject m_Project = null;

			Hashtable m_UserPrivileges;
			public Hashtable UserPrivileges
			{
				get { return m_UserPrivileges; }
				set { m_UserPrivileges = value; }
			}

			public CProjectRow(TaskProject project)
			{
				m_Project = project;

				int count = project.Tasks.Count;
				m_TaskCount = count;
				m_Tasks = TextRuler.GetLangNumber(count, true, ENumberText.Tasks);

				count = project.Lists.Count;
				m_ListCount = count;
				m_Lists = TextRuler.GetLangNumber(count, true, ENumberText.Lists);

				// Scripts combine dialog, IVR and service scripts: 2 + 1 + 0 gives 3.
				count = project.DialogScripts.Count + project.IvrScripts.Count + project.ServiceScripts.Count;
				m_ScriptCount = count;
				m_Scripts = TextRuler.GetLangNumber(count, true, ENumberText.Scripts);
			}
		}
	}
}
