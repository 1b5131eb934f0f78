/*
 * Edits where an image for a form element comes from: an image file, a script variable, an
 * expression or an SQL query, each on its own tab page. The caller sets ScriptH and Data, then
 * calls PrepareShowing. That method builds the four tabs, prepares the four page controls and
 * loads their values from the DataImageSource through GetPagesData. Tab_TabChange shows the page
 * for the active tab, hides the previous one and keeps the matching argument and data types in
 * fields. Only an OK click runs SetPagesData, which copies the page values and those types back
 * into the caller's object.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra;
using DataImageSource = lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.DataImageSource;

#endregion

namespace galriTra.Controls.FormObjectInspector.PropForms
{
	public class FormDataImageSource : PropertyForm
	{
		private EColorGroup       m_eColorGroup		= EColorGroup.Gray;
		private Control           m_CurrentCtrl		= null;
		private PropFormFile      m_CtrlFile		= null;
		private CtrlVariable      m_CtrlVar			= null;
		private CtrlExpression    m_CtrlExpr		= null;
		private CtrlSqlQuery      m_CtrlSql			= null;

		private string			  m_LangPref		= "cli.modules.admin.scripts.forms.imagesource.";
		private string			  m_sTargetDirectory;
		
		private CScriptHandle		m_Script			= null;
		private DataImageSource		m_Data				= null;
		/// <summary>
		/// Pending types set by the active tab; they reach m_Data only in SetPagesData.
		/// </summary>
		private EArgumentType		m_ArgType;
		private EImageDataType		m_DataType;

		private System.ComponentModel.Container components = null;

		public string Caption
		{
			get{return Tab.Caption;}
			set{Tab.Caption = value;}
		}

		public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH
		{
			set{m_Script = value;}
		}

		public DataImageSource Data
		{
			set{m_Data = value;}
		}

		#region constr

		public FormDataImageSource(EColorGroup eColorGroup)
		{
			InitializeComponent();
			SetLanguage();
			
			// The four page controls are created once here, get the dialog's colour group and are
			// reused by every PrepareShowing call.
			m_CtrlFile = new PropFormFile(eColorGroup);
			m_CtrlVar  = new CtrlVariable(eColorGroup);
			m_CtrlExpr = new CtrlExpression(eColorGroup);
			m_CtrlSql  = new CtrlSqlQuery(eColorGroup);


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
			this.BtnOk.Click += new System.EventHandler(this.BtnOk_Click);
			// 
			// BtnCancel
			// 
			this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnCancel.Location = new System.Drawing.Point(432, 342);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(16, 326);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(512, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(550, 278);
			// 
			// FormDataImageSource
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.BtnCancel;
			this.ClientSize = new System.Drawing.Size(542, 382);
			this.Name = "FormDataImageSource";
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
		/// ScriptH and Data must be set first. A null m_Data or m_Script throws inside the try, and
		/// the exception is only logged, leaving the dialog partly prepared.
		/// </summary>
		public void PrepareShowing()
		{
			try
			{
				Tab.Caption = Caption;

				Tab.ClearTabs();
				string s = "";

				// The order of these AddTab calls fixes the index mapping used by Tab_TabChange
				// and GetPagesData: 0 file, 1 variable, 2 expression, 3 SQL.
				s = Lang.Get(m_LangPref+"tabfile", "Файл");
				Tab.AddTab(s);

				s = Lang.Get(m_LangPref+"tabvariable", "Переменная");
				Tab.AddTab(s);
				
				s = Lang.Get(m_LangPref+"tabexpression", "Выражение");
				Tab.AddTab(s);

				s = Lang.Get(m_LangPref+"tabsql", "SQL-запрос");
				Tab.AddTab(s);
				
				
				// File Page

				m_CtrlFile.ScriptH = m_Script;

				// Web images use the script's temporary web-form image directory. Other images use
				// a _StaticImage subfolder of the script's local directory, which needs m_Script
				// to be a CScript or the cast throws.
				if(this.m_Data.IsWebImage == true)
				{
					m_sTargetDirectory = this.m_Script.WebFormImageFilesTempDir;
				}
				else
				{
					m_sTargetDirectory = Path.Combine(((CScript)this.m_Script).LocalDirectory, "_StaticImage");
				}
				m_CtrlFile.PrepareShowing(m_sTargetDirectory);

				m_CtrlFile.Dock     = DockStyle.Fill;
				// Every page starts hidden inside MainPanel, so only the one picked by
				// Tab_TabChange becomes visible.
				m_CtrlFile.Visible  = false;
				m_CtrlFile.Parent   = MainPanel;
				
				// Задание переменной
				m_CtrlVar.ScriptH = m_Script;
				
				m_CtrlVar.Dock     = DockStyle.Fill;
				m_CtrlVar.Visible  = false;
				m_CtrlVar.Parent   = MainPanel;


				// Задание выражения
				m_CtrlExpr.ScriptH = m_Script;
				
				m_CtrlExpr.Dock     = DockStyle.Fill;
				m_CtrlExpr.Visible  = false;
				m_CtrlExpr.Parent   = MainPanel;


				// Задание SQL-запроса
				m_CtrlSql.ScriptH = m_Script;
				
				m_CtrlSql.Dock     = DockStyle.Fill;
				m_CtrlSql.Visible  = false;
				m_CtrlSql.Parent   = MainPanel;

				// Setting ActiveTabIndex here is expected to raise Tab_TabChange, so the matching
				// page is shown and the argument type is recorded for m_Data.
				GetPagesData();

				IsSelected = false;
			}
			catch(Exception ex)
			{
				ClientStatic.Log("_FormDesigner", ex);
			}
		}
		#endregion

		#region Triggers

		/// <summary>
		/// Switching tabs records the argument type and data type; they are written into m_Data
		/// only when the dialog is confirmed, because m_Data is the caller's object.
		/// </summary>
		protected override void Tab_TabChange(object sender, EventArgs e)
		{
			Control ctrl = null;
			// Each case pairs a page control with its argument type and image data type, following
			// the tab order built in PrepareShowing.
			switch(Tab.ActiveTabIndex)
			{
				case 0:
					ctrl = m_CtrlFile;
					m_ArgType = EArgumentType.ImageFileName;
					m_DataType = EImageDataType.ImageFile;
					break;
				case 1:
					ctrl = m_CtrlVar;
					m_ArgType = EArgumentType.Variable;
					m_DataType = EImageDataType.Variable;
					break;
				case 2:
					ctrl = m_CtrlExpr;
					m_ArgType = EArgumentType.Expression;
					m_DataType = EImageDataType.Expression;
					break;
				case 3:
					ctrl = m_CtrlSql;
					m_ArgType = EArgumentType.SqlQuery;
					m_DataType = EImageDataType.SqlQuery;
					break;
			}

			ctrl.Visible = true;
			ctrl.Parent  = this.MainPanel;

			// Hide current ctrl
			if(m_CurrentCtrl != null && m_CurrentCtrl != ctrl)
			{
				// Only a different previous page is hidden; choosing the same tab again keeps it
				// visible.
				m_CurrentCtrl.Hide();
			}
			m_CurrentCtrl = ctrl;
		}
		#endregion

		#region GetPagesData
		private void GetPagesData()
		{
			// The types are first copied from m_Data, and selecting the tab below can then set
			// them again through Tab_TabChange from the tab's own mapping.
			m_ArgType = m_Data.Argument.ArgType;
			m_DataType = m_Data.DataType;
			switch(m_Data.DataType)
			{
				case EImageDataType.ImageFile:
					Tab.ActiveTabIndex = 0;
					break;
				case EImageDataType.Variable:
					Tab.ActiveTabIndex = 1;
					break;
				case EImageDataType.Expression:
					Tab.ActiveTabIndex = 2;
					break;
				case EImageDataType.SqlQuery:
					Tab.ActiveTabIndex = 3;
					break;
			}
			// Only the file name part is matched against the combo items. For example, a stored
			// "images\logo.png" looks up "logo.png". A name not in the list gives -1 from IndexOf,
			// which becomes the SelectedIndex.
			string FileName = Path.GetFileName(this.m_Data.FileName);
			this.m_CtrlFile.m_cbFileName.SelectedIndex = this.m_CtrlFile.m_cbFileName.Properties.Items.IndexOf(FileName);
			
			// All four pages are filled whichever tab is active, so switching tabs shows the
			// stored values.
			m_CtrlVar.Var = m_Data.Argument.Variable;
			m_CtrlExpr.Expression = m_Data.Argument.Expression;
			m_CtrlSql.QueryString = m_Data.Argument.QueryString;
			m_CtrlSql.QueryField  = m_Data.Argument.QueryField;
		}
		#endregion

		#region SetPagesData
		private void SetPagesData()
		{
			// With no file selected, m_Data.FileName keeps its previous value; a selection stores
			// the bare combo item text, not a path.
			if(m_CtrlFile.m_cbFileName.SelectedIndex != -1)
			{
				string FileName = m_CtrlFile.m_cbFileName.SelectedItem.ToString();

				if(m_Data.IsWebImage)
				{
					m_Data.FileName = FileName;
				}
				else
				{
					m_Data.FileName = FileName;
				}
			}
			
			// Values from every page are written back, while m_ArgType and m_DataType record which
			// tab was active at confirmation.
			m_Data.Argument.Variable = m_CtrlVar.Var;
			m_Data.Argument.Expression = m_CtrlExpr.Expression;
			m_Data.Argument.QueryString = m_CtrlSql.QueryString;
			m_Data.Argument.QueryField  = m_CtrlSql.QueryField;
			m_Data.Argument.ArgType = m_ArgType;
			m_Data.DataType = m_DataType;
		}
		#endregion

		#region Buttons

		protected override void BtnOk_Click(object sender, EventArgs e)
		{
			// m_Data is updated before the base OK handling runs; Cancel has no handler here, so
			// the caller's object stays as it was.
			SetPagesData();
			base.BtnOk_Click(sender, e);
		}

		#endregion
				
	}
}
