namespace galriTra.Controls.FormObjectInspector.PropForms
{
	using lanvaria.Objects;
	using lanvaria.Service.ScriptLogicSpace;
	using lanvaria.Service.ScriptLogicSpace.Talk.Form;
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The query page of the save/source dialog (FormDataSave): whether a query runs (for an
	/// element only when it is checked), its text, and the identifiers of the group it may name
	/// in square brackets.
	/// </summary>
	public class PropFormSQL : UserControl
	{
		private lanvariaCheckBox m_cbRunQuery;
		private lanvariaCheckBox m_cbIfCheckSelected;
		private lanvariaSqlTextEditor m_tbSql;
		private lanvariaLabel m_lblIdentificators;
		private string m_LangPref = "cli.modules.admin.scripts.forms.savesql.";
		private EColorGroup m_eColorGroup;
		private CScriptHandle m_Script;

		public PropFormSQL(EColorGroup eColorGroup)
		{
			m_eColorGroup = eColorGroup;
			InitializeComponent();
			SetLanguage();
			m_cbRunQuery.ColorGroup = m_eColorGroup;
			m_cbIfCheckSelected.ColorGroup = m_eColorGroup;
		}

		private void InitializeComponent()
		{
			m_cbRunQuery = new lanvariaCheckBox();
			m_cbIfCheckSelected = new lanvariaCheckBox();
			m_tbSql = new lanvariaSqlTextEditor();
			m_lblIdentificators = new lanvariaLabel();
			SuspendLayout();
			m_cbRunQuery.Location = new Point(13, 8);
			m_cbRunQuery.Size = new Size(300, 20);
			m_cbRunQuery.CheckedChanged += new EventHandler(m_cbRunQuery_CheckedChanged);
			m_cbIfCheckSelected.Location = new Point(13, 32);
			m_cbIfCheckSelected.Size = new Size(300, 20);
			m_tbSql.Location = new Point(13, 58);
			m_tbSql.Size = new Size(420, 150);
			m_tbSql.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			m_lblIdentificators.Location = new Point(13, 214);
			m_lblIdentificators.Size = new Size(420, 36);
			m_lblIdentificators.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			Controls.Add(m_cbRunQuery);
			Controls.Add(m_cbIfCheckSelected);
			Controls.Add(m_tbSql);
			Controls.Add(m_lblIdentificators);
			Name = "PropFormSQL";
			Size = new Size(446, 256);
			ResumeLayout(false);
		}

		private void SetLanguage()
		{
			m_cbRunQuery.Text = Lang.Get(m_LangPref + "runquery", "Выполнить запрос");
			m_cbIfCheckSelected.Text = Lang.Get(m_LangPref + "ifcheckselected", "Только если элемент отмечен");
		}

		public CScriptHandle ScriptH
		{
			set { m_Script = value; }
		}

		public bool RunQueryChecked
		{
			get { return m_cbRunQuery.Checked; }
			set { m_cbRunQuery.Checked = value; }
		}

		public bool IfCheckSelected
		{
			get { return m_cbIfCheckSelected.Checked; }
			set { m_cbIfCheckSelected.Checked = value; }
		}

		public string SqlText
		{
			get { return m_tbSql.Text; }
			set { m_tbSql.Text = value ?? ""; }
		}

		/// <summary>
		/// Shows the page for an element (composite: it has a check box) or a group, and the
		/// identifiers the query may name: the group's (a talk form's group or a web form).
		/// </summary>
		public void PrepareShowing(bool bIsCompositControl, object group, object control, EFormSaveType eFormSaveType)
		{
			m_cbIfCheckSelected.Visible = bIsCompositControl;
			ArrayList names = new ArrayList();
			DataGroup g = group as DataGroup;
			if (g != null)
				foreach (CIdentificator id in g.Identificators) names.Add("[" + id.Name + "]");
			if (m_Script != null)
				foreach (CVariable v in m_Script.Variables) names.Add("[" + v.Name + "]");
			m_lblIdentificators.Text = Lang.Get(m_LangPref + "identificators", "Можно использовать:") + " " + string.Join(", ", (string[])names.ToArray(typeof(string)));
			m_cbRunQuery_CheckedChanged(null, EventArgs.Empty);
		}

		private void m_cbRunQuery_CheckedChanged(object sender, EventArgs e)
		{
			m_tbSql.Enabled = m_cbRunQuery.Checked;
			m_cbIfCheckSelected.Enabled = m_cbRunQuery.Checked;
		}
	}
}
