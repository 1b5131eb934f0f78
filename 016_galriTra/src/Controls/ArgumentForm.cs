/*
 * Edits one script argument in a dialog with one tab per allowed kind (constant, variable,
 * expression, function, SQL query), each tab backed by a child editor docked in MainPanel. Callers
 * set allowarg to build the tabs, then allowvar, ScriptH and SelectedArgument; reading
 * SelectedArgument back builds the result from the active tab's editor. allowarg must come first,
 * because allowvar and SetArg both depend on the tab list it builds. Renaming a variable in the
 * variable editor walks the whole script's object graph by reflection and rewrites bracketed
 * references in expression, template and query arguments.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Objects;
using lanvaria.Classes;



namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for ArgumentForm.
	/// </summary>
	public class ArgumentForm : PropertyForm
	{
		#region Fields

		/// <summary>
		/// Set by SetArg to the result of CArgument.GetAnotherExample, or to a new argument when
		/// that returns null; GetArg writes into it, so SelectedArgument must be set before it is
		/// read.
		/// </summary>
		private CArgument m_arg = null;
		private CScriptHandle m_scripth = null;
		private EArgumentType m_allowarg = EArgumentType.None;
		private EVarType m_allowvar = EVarType.None;

		/// <summary>
		/// Maps tab index to EArgumentType in the order ChangePageVisible added the tabs;
		/// Tab_TabChange and GetArg index it with Tab.ActiveTabIndex, so it must stay in step with
		/// the tab strip.
		/// </summary>
		private System.Collections.ArrayList idxa = new ArrayList();

		private CtrlVariable ctrlVar;
		private CtrlConstant ctrlConst;
		private CtrlFunction ctrlFunc;
		private CtrlExpression ctrlExpr;
		private CtrlSqlQuery ctrlSql;
        protected EColorGroup m_ColorGroup;

        private EScriptType m_ScriptType = EScriptType.None;

		/// <summary>
		/// The editor shown last; Tab_TabChange hides it when a different editor is chosen.
		/// </summary>
		private Control m_CurrentCtrl = null;

		/// <summary>
		/// Prefix for Lang keys, e.g. the constant tab caption is looked up as this prefix plus
		/// "tabconstant".
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.argument.";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// Each editor starts hidden and docked to fill MainPanel, so only the one Tab_TabChange
		/// shows is visible; cg indexes the ClientColors arrays.
		/// </summary>
		public ArgumentForm( EColorGroup cg )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SetLanguage();
		
			ctrlConst = new CtrlConstant(cg);
			ctrlConst.Dock = DockStyle.Fill;
			ctrlConst.Visible = false;
			ctrlConst.Parent = MainPanel;

			ctrlVar = new CtrlVariable(cg);
			ctrlVar.Dock = DockStyle.Fill;
			ctrlVar.Visible = false;
			ctrlVar.Parent = MainPanel;
			// Only the variable editor raises rename events.
			ctrlVar.OnVarRename += new CtrlVariable.VarRenameInvoker(ctrlVar_OnVarRename);

			ctrlFunc = new CtrlFunction(cg);
			ctrlFunc.Dock = DockStyle.Fill;
			ctrlFunc.Visible = false;
			ctrlFunc.Parent = MainPanel;

			ctrlExpr = new CtrlExpression(cg);
			ctrlExpr.Dock = DockStyle.Fill;
			ctrlExpr.Visible = false;
			ctrlExpr.Parent = MainPanel;

			ctrlSql = new CtrlSqlQuery(cg);
			ctrlSql.Dock = DockStyle.Fill;
			ctrlSql.Visible = false;
			ctrlSql.Parent = MainPanel;
        
            m_ColorGroup = cg;

			// m_ColorGroup is assigned just above, so these lookups use the caller's colour group.
			this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            
			BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			this.MinimumSize = PropertyForm.PropertyDefaultSize;
			this.m_CanResize = true;

			UpdateSizes();
		}

		/// <summary>
		/// Does nothing without a script handle or when the SkipAutoRenameVarsInExpressions setting
		/// reads true (a missing setting counts as false). Renaming "a" to "b" replaces every "[a]"
		/// with "[b]" in the arguments reachable from each entry of the script's ObjectList.
		/// </summary>
		private void ctrlVar_OnVarRename(CVariable var, string lastname, string newname)
		{
			if(m_scripth==null)
				return;
            if (lanvaria.Objects.Utils.IsNullBool(AppConfiguration.AppSettings["SkipAutoRenameVarsInExpressions"], false))
                return;

			CScript script = (CScript)m_scripth;
			ClientStatic.Log(string.Format("Rename variable in script '{0}' ({1} -> {2})", script.Name, lastname, newname));
			CRenameContext ctx = new CRenameContext();
			ctx.lastname = lastname;
			ctx.newname = newname;
			ctx.lastx = string.Format("[{0}]", lastname);
			ctx.newx = string.Format("[{0}]", newname);
			ctx.var = var;
			for(int i=0;i<script.ObjectList.Count;i++)
			{
				CObjectH o = script.ObjectList[i] as CObjectH;
				UpgradeObject( o, ctx );
			}
			ClientStatic.Log("Rename finished");
		}

		/// <summary>
		/// Shared state for one rename pass; objectshash holds every object already visited so
		/// shared references and cycles are processed once.
		/// </summary>
		private class CRenameContext
		{
			public CVariable var = null;
			public Hashtable objectshash = new Hashtable();
			public string lastx = "";
			public string newx= "";
			public string lastname = "";
			public string newname = "";
		}

		/// <summary>
		/// Depth-first walk over public instance properties. A CArgument property is rewritten
		/// according to its ArgType, and constant, variable and function arguments are left as they
		/// are. Any other property whose type is a non-sealed class is read, walked itself, and, if
		/// enumerable, has each item walked too.
		/// </summary>
		private void UpgradeObject(object obj,CRenameContext context)
		{
			// Stops here on an object already reached by another path, which keeps cyclic graphs
			// from recursing forever.
			if(context.objectshash.Contains(obj))
				return;

			context.objectshash[obj] = obj;
			Type t = obj.GetType();
			PropertyInfo[] pi = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			for(int i=0;i<pi.Length;i++)
			{
				//CArgument type (Argument property type)
				if(pi[i].PropertyType == typeof(CArgument))
				{
					CArgument arg = pi[i].GetValue(obj, null) as CArgument;
					if(arg==null)
						continue;

					switch(arg.ArgType)
					{
						case EArgumentType.Expression:
							// Here continue moves to the next property, so an argument that
							// doesn't contain the old name is left untouched.
							if(arg.Expression.IndexOf(context.lastx)<0)
								continue;
							arg.Expression = arg.Expression.Replace(context.lastx, context.newx);
							break;
						case EArgumentType.Template:
							if(arg.Template.IndexOf(context.lastx)<0)
								continue;
							arg.Template = arg.Template.Replace(context.lastx, context.newx);
							break;
						case EArgumentType.Query:
							if(arg.QueryString.IndexOf(context.lastx)<0)
								continue;
							arg.QueryString = arg.QueryString.Replace(context.lastx, context.newx);
							break;
					}

				}
				else
				{
					// Sealed classes such as string are skipped, and so are value types.
					if(pi[i].PropertyType.IsClass==true && pi[i].PropertyType.IsSealed==false)
					{
						object o=null;

						try
						{
							// Indexed properties need arguments, so o stays null and the property
							// is skipped.
							ParameterInfo[] pparams = pi[i].GetIndexParameters();
							if(pparams==null || pparams.Length==0)
								o = pi[i].GetValue(obj, null);

							if(o==null)
								continue ;
						}
						catch(Exception ex)
						{
							// A getter that throws is logged and skipped so one bad property does
							// not stop the rename of the rest.
							ClientStatic.Log(t.ToString() + "." +pi[i].Name + " --> " + pi[i].PropertyType.ToString() + "\r\n" + obj.ToString()+"\r\n"+ex.ToString());
							continue;
						}

						// An array is not walked for its own properties, but its elements are
						// still walked through the IEnumerable branch below.
						if(!pi[i].PropertyType.IsArray)
							UpgradeObject(o, context);

						IEnumerable items = o as IEnumerable;
						if(items!=null)
						{
							IEnumerator en = items.GetEnumerator();
							while(en.MoveNext())
							{
								UpgradeObject( en.Current, context );
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(510, 48);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(288, 344);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnCancel.Location = new System.Drawing.Point(400, 344);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(24, 300);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(502, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Location = new System.Drawing.Point(0, 45);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(512, 277);
			// 
			// ArgumentForm
			// 
			this.AcceptButton = this.BtnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.BtnCancel;
			this.ClientSize = new System.Drawing.Size(510, 394);
			this.Name = "ArgumentForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ArgumentForm_Closing);
			this.KeyPreview = false;
			this.Activated += new System.EventHandler(this.ArgumentForm_Activated);
			this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
        }
    
		/// <summary>
		/// Passes the handle on to the variable, expression and SQL editors; the constant and
		/// function editors never receive it.
		/// </summary>
		public CScriptHandle ScriptH
		{
			set 
			{
				m_scripth = value;
                LoadVariablesFromScript();
			}
		}

        public EScriptType ScriptType
        {
            get { return m_ScriptType; }
            set { m_ScriptType = value; }
        }



		/// <summary>
		/// ChangeTypesVisible only updates editors whose kind is already in m_allowarg, so set
		/// allowarg before this.
		/// </summary>
		public EVarType allowvar
		{
			get	{return m_allowvar;}
			set 
			{
				m_allowvar = value;
                ChangeTypesVisible();
			}
		}

		/// <summary>
		/// Rebuilds the tabs and idxa from the flags, which drops the previous tab selection.
		/// </summary>
		public EArgumentType allowarg
		{
			get	{return m_allowarg;}
			set 
			{
				m_allowarg = value;
                ChangePageVisible();
			}
		}

        public CArgument SelectedArgument
        {
            get { return GetArg(); }
            set { SetArg(value); }
        }

		public string Caption
		{
			get{return  Tab.Caption;}
			set{Tab.Caption = value;}
		}

		public bool ShowQueryField
		{
			set{ctrlSql.ShowQueryField = value;}
		}

		/// <summary>
		/// Expression and Template share ctrlExpr. The new editor is shown before the previous one
		/// is hidden, so the panel is not left empty while switching.
		/// </summary>
		protected override void Tab_TabChange(object sender, System.EventArgs e)
		{
			EArgumentType type =(EArgumentType)idxa[Tab.ActiveTabIndex];
			Control clp = null;

			switch(type)
			{
				case EArgumentType.Constant:
					clp = ctrlConst;
					break;
				case EArgumentType.Variable:
					clp = ctrlVar;
					break;
				case EArgumentType.Expression:
				case EArgumentType.Template:
					clp = ctrlExpr;
					break;
				case EArgumentType.Function:
					clp = ctrlFunc;
					break;
				case EArgumentType.Query:
					clp = ctrlSql;
					break;
			}
			clp.Visible = true;
			clp.Parent = MainPanel;

			if(m_CurrentCtrl!=null && m_CurrentCtrl!=clp)
			{
				m_CurrentCtrl.Hide();
			}
			m_CurrentCtrl = clp;
		}

		/// <summary>
		/// Tabs are always added in the fixed order Constant, Variable, Expression, Function,
		/// Query. For example, Variable|Query gives two tabs with idxa = [Variable, Query], so tab
		/// 1 means Query. Template never gets a tab of its own, and the second Lang.Get argument is
		/// the fallback caption.
		/// </summary>
		private void ChangePageVisible()
		{
			Tab.ClearTabs();
			idxa.Clear();
			string c = "";
			if((m_allowarg & EArgumentType.Constant) >0)
			{
				c =Lang.Get(m_LangPref + "tabconstant", "Константа");
                Tab.AddTab(c);
				idxa.Add(EArgumentType.Constant);
            }
			if((m_allowarg & EArgumentType.Variable) >0)
			{
				c = Lang.Get(m_LangPref + "tabvariable", "Переменная");
				Tab.AddTab(c);
				idxa.Add(EArgumentType.Variable);
			}

			if((m_allowarg & EArgumentType.Expression) >0)
			{
				c = Lang.Get(m_LangPref + "tabexpression", "Выражение");
				Tab.AddTab(c);
				idxa.Add(EArgumentType.Expression);
			}
			if((m_allowarg & EArgumentType.Function) >0)
			{
				c = Lang.Get(m_LangPref + "tabfunction", "Функция");
				Tab.AddTab(c);
                idxa.Add(EArgumentType.Function);
			}
			if((m_allowarg & EArgumentType.Query) >0)
			{
				c = Lang.Get(m_LangPref + "tabsql", "SQL-запрос");
				Tab.AddTab(c);
				idxa.Add(EArgumentType.Query);
			}
		}


        private void ChangeTypesVisible()
		{
			if((m_allowarg & EArgumentType.Variable)>0)
				ctrlVar.ChangeTypesVisible(m_allowvar);


			if((m_allowarg & EArgumentType.Constant)>0)
				ctrlConst.ChangeTypesVisible(m_allowvar);
		}

		private void LoadVariablesFromScript()
		{
            if (ctrlVar != null)
                ctrlVar.ScriptH = m_scripth;
            if (ctrlExpr != null)
                ctrlExpr.ScriptH = m_scripth;
            if (ctrlSql != null)
                ctrlSql.ScriptH = m_scripth;
		}

		/// <summary>
		/// With no argument, the new one takes the first of Variable, Constant or Function that
		/// allowvar allows. Every editor is loaded from the argument whatever its kind. A kind that
		/// has no tab selects tab 0.
		/// </summary>
		private void SetArg(CArgument arg)
		{
            m_arg = CArgument.GetAnotherExample(arg);
            if (m_arg == null)
            {
                m_arg = new CArgument();
                if ((allowvar & EVarType.Variable) > 0)
                    m_arg.VarType = EVarType.Variable;
                else
                    if ((allowvar & EVarType.Constant) > 0)
                    m_arg.VarType = EVarType.Constant;
                else
                        if ((allowvar & EVarType.Function) > 0)
                    m_arg.VarType = EVarType.Function;
            }

            ctrlConst.Value = m_arg;
			ctrlVar.Var = m_arg.Variable;
			ctrlFunc.Func = m_arg.Function;
			ctrlSql.QueryString = m_arg.QueryString;
			ctrlSql.QueryField = m_arg.QueryField;
            ctrlExpr.Expression = m_arg.Expression;
            // A template is converted to expression text and the argument is retyped as
            // Expression, so it opens on the expression tab.
            if (m_arg.ArgType == EArgumentType.Template)
            {
                bool b = false;
                string s = "";
                // The flag and message returned by reference are not used here.
                ctrlExpr.Expression = ExpArg.TemplateToExpression(m_arg.Template, null, ref b, ref s);
                m_arg.ArgType = EArgumentType.Expression;
            }

			int idx = idxa.IndexOf(m_arg.ArgType);
			if(idx<0)
				idx =0;
			Tab.ActiveTabIndex = idx;
		}

		/// <summary>
		/// Clears every kind-specific field and then fills only the active tab's kind, so the
		/// result carries data for one kind only. The Constant case replaces m_arg with the
		/// constant editor's argument object. A tab kind matched by no case yields null.
		/// </summary>
		private CArgument GetArg()
		{
			EArgumentType type =(EArgumentType)idxa[Tab.ActiveTabIndex];
			m_arg.Value = "";
			m_arg.Expression = "";
			m_arg.Variable = null;
            m_arg.Function = EFunctionType.None;
			m_arg.QueryString = "";
			m_arg.QueryField = "";

			switch(type)
			{
				case EArgumentType.Constant:
					m_arg.ArgType = EArgumentType.Constant;
					m_arg = ctrlConst.Value;
					return m_arg;
				case EArgumentType.Variable:
					m_arg.ArgType = EArgumentType.Variable;
					m_arg.Variable = ctrlVar.Var ; 
					return m_arg;
				case EArgumentType.Expression:
					m_arg.ArgType = EArgumentType.Expression;
					m_arg.Expression = ctrlExpr.Expression;
					return m_arg;
				case EArgumentType.Function:
					m_arg.ArgType = EArgumentType.Function;
					m_arg.Function = ctrlFunc.Func ; 
					return   m_arg;
				case EArgumentType.Query:
					m_arg.ArgType = EArgumentType.Query;
					m_arg.QueryString = ctrlSql.QueryString;
					m_arg.QueryField = ctrlSql.QueryField;
					return  m_arg;
			}
			return null;
		}

		public void PrepareShowing()
		{

		}

		/// <summary>
		/// initialtab indexes the tab order that ChangePageVisible built.
		/// </summary>
		public void PrepareShowing(int initialtab)
		{
			Tab.ActiveTabIndex = initialtab;
		}

		/// <summary>
		/// Resets IsSelected on each activation, so it is true only after DblClickedArgument during
		/// the current showing.
		/// </summary>
		private void ArgumentForm_Activated(object sender, System.EventArgs e)
		{
			IsSelected = false;
		}

        /// <summary>
        /// Closing only hides the form so it can be shown again. The form really closes only while
        /// the session is ending, or as a modal dialog (its close ends the dialog; under Mono only a
        /// close, not a hide, enables its owner windows again).
        /// </summary>
        private void ArgumentForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ClientStatic.SessionEnding || Modal)
                return;

            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// The accept path: it stores the argument built from the active tab, then sets
        /// DialogResult to OK and hides the form so its caller can read the result.
        /// </summary>
        public void DblClickedArgument()
		{
			IsSelected = true;
			m_arg = SelectedArgument;
			DialogResult = DialogResult.OK;
			this.Hide();
		}
	}
}
