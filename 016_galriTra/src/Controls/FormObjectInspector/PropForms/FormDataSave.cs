/*
 * Edits how a form control's value is saved: into script variables, by running an SQL query, or
 * both. The caller sets ScriptH, Data and FormSaveType, then calls PrepareShowing. That method
 * builds the tabs (groups and web forms get only the SQL tab), prepares the variable and SQL page
 * controls and loads their state from the DataSave through GetPagesData. Tab_TabChange swaps the
 * visible page. On OK, SetPagesData writes the page state back, creating new script variables
 * where a new name was typed.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra;

#endregion

namespace galriTra.Controls.FormObjectInspector.PropForms
{
	public class FormDataSave : PropertyForm
	{
		private EColorGroup m_eColorGroup			= EColorGroup.Gray;
		private Control	m_CurrentCtrl				= null;
		private PropFormVariable m_CtrlVariable		= null;
		private PropFormSQL m_CtrlSQL				= null;

		private string	m_LangPref					= "cli.modules.admin.scripts.forms.datasave.";

		/// <summary>
		/// True when the data has a group or web form; then the variables tab is left out and tab
		/// index 0 is the SQL page.
		/// </summary>
		private bool m_bIsGroup						= false;
		private bool m_bIsCompositControl			= false;

		private System.ComponentModel.Container components = null;


		#region Properties

		public string Caption
		{
			get{return Tab.Caption;}
			set{Tab.Caption = value;}
		}

		public bool IsCompositControl
		{
			get{return m_bIsCompositControl;}
			set{m_bIsCompositControl = value;}
		}
		
		private CScriptHandle m_Script		= null;
		public CScriptHandle ScriptH
		{
			set{m_Script = value;}
		}


		private DataSave m_Data				= null;
		public DataSave Data
		{
			set{m_Data = value;}
		}

		/// <summary>
		/// Read only when it is passed to the SQL page's PrepareShowing.
		/// </summary>
		private EFormSaveType m_eFormSaveType;

		public EFormSaveType FormSaveType
		{
			get
			{
				return m_eFormSaveType;
			}
			set
			{
				m_eFormSaveType = value;
			}
		}
		#endregion

		#region constr

		public FormDataSave(EColorGroup eColorGroup)
		{
			InitializeComponent();
			SetLanguage();

			m_CtrlVariable = new PropFormVariable(eColorGroup);
			m_CtrlSQL	   = new PropFormSQL(eColorGroup);

			this.m_eColorGroup = eColorGroup;
						
			Tab.BackColor = ClientColors.c_MainColor[(int)m_eColorGroup];
												
			BtnOk.UseColorGroup = true;
			BtnOk.ColorGroup    = this.m_eColorGroup;

			BtnCancel.UseColorGroup = true;
			BtnCancel.ColorGroup    = this.m_eColorGroup;
			
			this.UpdateSizes();
		}

		#endregion

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if (disposing)
				if (components != null) 
					components.Dispose();
			
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(542, 48);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(328, 342);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnCancel.Location = new System.Drawing.Point(432, 342);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(16, 320);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(512, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(542, 272);
			// 
			// FormDataSave
			// 
			this.AcceptButton = this.BtnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.BtnCancel;
			this.ClientSize = new System.Drawing.Size(542, 382);
			this.KeyPreview = false;
			this.Name = "FormDataSave";
			this.Load += new System.EventHandler(this.FormDataSave_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region SetLanguage
		private void SetLanguage()
		{
		}
		#endregion

		#region PrepareShowing
		/// <summary>
		/// ScriptH and Data must be set beforehand; any exception, such as from a null m_Data, is
		/// logged and the dialog may be left half prepared.
		/// </summary>
		public void PrepareShowing()
		{
			try
			{
				Tab.Caption = Caption;

				IsCompositControl = m_Data.IsCompositeControl;
				m_bIsGroup = m_Data.DGroup != null || m_Data.DWebForm != null;

				Tab.ClearTabs();
				string s = "";

				if(!m_bIsGroup)
				{
					s = Lang.Get(m_LangPref+"tabvars", "Переменные сценария");
					Tab.AddTab(s);
				}

				// Variabes Page

				m_CtrlVariable.ScriptH = m_Script;
				m_CtrlVariable.Dock     = DockStyle.Fill;

				// The variables page is prepared even for groups, but it is placed in MainPanel
				// only when its tab exists.
				m_CtrlVariable.PrepareShowing(IsCompositControl);

				if(!m_bIsGroup)
				{
					m_CtrlVariable.Parent   = this.MainPanel;
				}

				s = Lang.Get(m_LangPref+"tabsql", "SQL-запрос");
				Tab.AddTab(s);
				
				// SQL Page

				m_CtrlSQL.ScriptH = m_Script;
				m_CtrlSQL.Dock     = DockStyle.Fill;

				// Mode chooses the overload: Windows forms pass the group and control, web forms
				// pass the web form and web control. Any other Mode skips preparing the SQL page.
				if(this.m_Data.Mode == EDataSaveMode.WindowsForm)
				{
					m_CtrlSQL.PrepareShowing(IsCompositControl, m_Data.DGroup, m_Data.DControl, m_eFormSaveType);
				}
				else if(this.m_Data.Mode == EDataSaveMode.Webform)
				{
					m_CtrlSQL.PrepareShowing(IsCompositControl, m_Data.DWebForm, m_Data.DWebControl, m_eFormSaveType);
				}

				m_CtrlSQL.Parent   = this.MainPanel;

				GetPagesData();

				// Tab 0 is the variables page, or the SQL page for groups.
				Tab.ActiveTabIndex = 0;

				IsSelected = false;
			}
			catch(Exception ex)
			{
				ClientStatic.Log("_FormDesigner", ex);
			}
		}
		#endregion

		#region Triggers

		protected override void Tab_TabChange(object sender, EventArgs e)
		{

			Control ctrl = null;
			switch(Tab.ActiveTabIndex)
			{
				case 0:
					// Groups have a single tab, so index 0 must map to the SQL page there.
					if(!m_bIsGroup)
						ctrl = m_CtrlVariable;
					else
						ctrl = m_CtrlSQL;		// Только для групп или веб-группы
					break;
				case 1:
					ctrl = m_CtrlSQL;
					break;
					
			}

			ctrl.Visible = true;
			ctrl.Parent  = this.MainPanel;

			// Hide current ctrl
			if(m_CurrentCtrl != null && m_CurrentCtrl != ctrl)
			{
				m_CurrentCtrl.Hide();
			}
			m_CurrentCtrl = ctrl;
		}
		#endregion

		#region GetPagesData
		private void GetPagesData()
		{
			// For example, with SaveCheckToVar true the box goes to false and then true, so a
			// handler that reacts only to real changes still runs for the final value.
			m_CtrlVariable.m_cbSaveCheckToVar.Checked = !m_Data.SaveCheckToVar;	// для отработки событий от CheckedChanged
			m_CtrlVariable.m_cbSaveCheckToVar.Checked = m_Data.SaveCheckToVar;
			m_CtrlVariable.m_cbSaveToVar.Checked = !m_Data.SaveToVar;	// для отработки событий от CheckedChanged
			m_CtrlVariable.m_cbSaveToVar.Checked = m_Data.SaveToVar;
			m_CtrlVariable.m_cbIfCheckSelected.Checked = m_Data.IfChecked_Variables;
			// A stored variable selects the existing-variable option and clears the new-name box.
			// Without one, the combo is cleared through both SelectedItem and SelectedIndex.
			if(m_Data.VarValue != null)
			{
				m_CtrlVariable.m_rbSaveValue_Existing.Checked = true;
				m_CtrlVariable.m_cbVarExisting.SelectedItem	= m_Data.VarValue;
				m_CtrlVariable.m_tbNewVar.Text = String.Empty;
			}
			else
			{
				m_CtrlVariable.m_cbVarExisting.SelectedItem	= null;
				m_CtrlVariable.m_cbVarExisting.SelectedIndex = -1;
			}

			// The variable that receives the check value is loaded the same way.
			if(m_Data.VarCheckValue != null)
			{
				m_CtrlVariable.m_rbSaveCheckValue_Existing.Checked = true;
				m_CtrlVariable.m_cbCheckVarExisting.SelectedItem	= m_Data.VarCheckValue;
				m_CtrlVariable.m_tbCheckNewVar.Text = String.Empty;
			}
			else
			{
				m_CtrlVariable.m_cbCheckVarExisting.SelectedItem	= null;
				m_CtrlVariable.m_cbCheckVarExisting.SelectedIndex = -1;
			}

			// The same flip-then-set pattern as the check boxes above, applied through the SQL
			// page's RunQueryChecked property.
			m_CtrlSQL.RunQueryChecked = !m_Data.RunQuery;	// для отработки событий от CheckedChanged
			m_CtrlSQL.RunQueryChecked = m_Data.RunQuery;
			m_CtrlSQL.IfCheckSelected = m_Data.IfChecked_SQL;
			m_CtrlSQL.SqlText = m_Data.SQL;
		}
		#endregion

		#region SetPagesData
		private void SetPagesData()
		{
			m_Data.SaveToVar = m_CtrlVariable.m_cbSaveToVar.Checked;
			m_Data.SaveCheckToVar = m_CtrlVariable.m_cbSaveCheckToVar.Checked;
			m_Data.IfChecked_Variables = m_CtrlVariable.m_cbIfCheckSelected.Checked;

			// Type 1 means a new variable: with a non-empty name, a String CVariable is created,
			// stored in m_Data and added to the script's Variables on every confirmation. Type 2
			// looks up an existing variable by the combo text. Any other type, or type 1 with an
			// empty name, leaves VarValue unchanged.
			if(m_CtrlVariable.SaveValueToVarType == 1 && m_CtrlVariable.m_tbNewVar.Text != String.Empty)
			{
				CVariable VarValue = new CVariable(m_CtrlVariable.m_tbNewVar.Text, EVarType.String);
				m_Data.VarValue = VarValue;
				m_Script.Variables.Add(VarValue);
			}
			else if(m_CtrlVariable.SaveValueToVarType == 2)
			{
				m_Data.VarValue = m_Script.GetVariableByName(m_CtrlVariable.m_cbVarExisting.Text);
			}


			// The check value follows the same three cases through SaveCheckValueToVarType and its
			// own text box and combo.
			if(m_CtrlVariable.SaveCheckValueToVarType == 1 && m_CtrlVariable.m_tbCheckNewVar.Text != String.Empty)
			{
				CVariable VarCheckValue = new CVariable(m_CtrlVariable.m_tbCheckNewVar.Text, EVarType.String);
				m_Data.VarCheckValue = VarCheckValue;
				m_Script.Variables.Add(VarCheckValue);
			}
			else if(m_CtrlVariable.SaveCheckValueToVarType == 2)
			{
				m_Data.VarCheckValue = m_Script.GetVariableByName(m_CtrlVariable.m_cbCheckVarExisting.Text);
			}

			m_Data.RunQuery = m_CtrlSQL.RunQueryChecked;
			m_Data.IfChecked_SQL = m_CtrlSQL.IfCheckSelected;
			m_Data.SQL = m_CtrlSQL.SqlText;
		}
		#endregion

		#region Form Events

		private void FormDataSave_Load(object sender, EventArgs e)
		{
		
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
		}

		#endregion

		#region Buttons

		/// <summary>
		/// Page state is written into m_Data before the base OK handling; Cancel bypasses this and
		/// leaves m_Data unchanged.
		/// </summary>
		protected override void BtnOk_Click(object sender, EventArgs e)
		{
			SetPagesData();
			base.BtnOk_Click(sender, e);
		}

		#endregion
				
	}
}
