using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// The scripts list of the call centre's scripts screen (BaseControl(true)): the list with the
	/// call-centre project whose scripts are edited chosen above it. Choosing a project makes its
	/// folder the screen's folder of scripts and is remembered ("FocusedProject").
	/// </summary>
	public class ScriptListProjectControl : ScriptListControl
	{
		private readonly Panel pnlProject = new Panel();
		private readonly ComboBox cbProject = new ComboBox();
		private TaskProject m_CurrentProject;

		/// <summary>The folder of scripts changed (the project chosen).</summary>
		public event handler_ChangeBaseDir OnChangeBaseDir;

		public ScriptListProjectControl(EColorGroup cg) : base(cg)
		{
			Label lbl = new Label();
			lbl.Text = Lang.Get("cli.modules.admin.scripts.project", "Проект:");
			lbl.SetBounds(8, 8, 70, 20);
			cbProject.DropDownStyle = ComboBoxStyle.DropDownList;
			cbProject.SetBounds(80, 5, 300, 21);
			cbProject.SelectedIndexChanged += new EventHandler(cbProject_SelectedIndexChanged);
			pnlProject.Height = 32;
			pnlProject.Dock = DockStyle.Top;
			pnlProject.Controls.Add(lbl);
			pnlProject.Controls.Add(cbProject);
			Controls.Add(pnlProject);
			VisibleChanged += delegate { if (Visible) LoadProjects(); };
		}

		/// <summary>The project whose scripts are edited (null before one is chosen).</summary>
		public TaskProject CurrentProject { get { return m_CurrentProject; } }

		private void LoadProjects()
		{
			if (ClientStatic.CP == null) return;
			List<TaskProject> projects = ClientStatic.CP.CallCenter_Project_GetAllViewed();
			Guid focused = Guid.Empty;
			try { focused = new Guid(ClientStatic.Registry_GetString("FocusedProject", Guid.Empty.ToString())); }
			catch (FormatException) { }
			cbProject.BeginUpdate();
			cbProject.Items.Clear();
			int sel = -1;
			if (projects != null)
				foreach (TaskProject p in projects)
				{
					int i = cbProject.Items.Add(p);
					if (p.Id == focused || (m_CurrentProject != null && p.Id == m_CurrentProject.Id)) sel = i;
				}
			cbProject.EndUpdate();
			if (sel < 0 && cbProject.Items.Count > 0) sel = 0;
			cbProject.SelectedIndex = sel;
		}

		private void cbProject_SelectedIndexChanged(object sender, EventArgs e)
		{
			TaskProject p = cbProject.SelectedItem as TaskProject;
			if (p == null || (m_CurrentProject != null && m_CurrentProject.Id == p.Id)) return;
			m_CurrentProject = p;
			ClientStatic.Registry_Set("FocusedProject", p.Id.ToString());
			if (OnChangeBaseDir != null) OnChangeBaseDir(StaticFunctions.GetProjectPath(p.Id));
			LoadScripts();
		}

		/// <summary>The list is the chosen project's scripts: the server's (those the project names) and the local ones in its folder.</summary>
		protected override void ScriptsAddLocal(ref ArrayList ScriptList)
		{
			ScriptList = new ArrayList();
			if (m_CurrentProject == null) return;
			if (ClientStatic.CP != null)
				foreach (TaskProject p in ClientStatic.CP.CallCenter_Project_GetAllViewed().FindAll(x => x.Id == m_CurrentProject.Id))
					foreach (object[] k in new[] { new object[] { EScriptType.IVR, p.IvrScripts }, new object[] { EScriptType.Talk, p.DialogScripts }, new object[] { EScriptType.SVC, p.ServiceScripts } })
						foreach (string name in (List<string>)k[1])
						{
							CScriptInfo si = ClientStatic.CP.GetServerScriptInfo((EScriptType)k[0], p.Id, name);
							if (si != null) ScriptList.Add(si);
						}
			string dir = Path.Combine(LanvariaApp.WorkDirectory, StaticFunctions.GetProjectPath(m_CurrentProject.Id));
			foreach (EScriptType t in new[] { EScriptType.IVR, EScriptType.Talk, EScriptType.SVC })
				ScriptsAddLocal(ref ScriptList, dir, StaticFunctions.GetDir(t), t);
		}
	}
}
