/*
 * Provides an expression builder: a multiline editor on the left, and on the right a tree of
 * script variables above a tree of functions grouped by chapter and group. Double-clicking a
 * variable inserts it at the caret as [name]. Double-clicking a function inserts a call with one
 * empty slot per parameter. ScriptH must be set before Expression, because the Expression setter
 * loads the text and the variable list only when a script handle is present; it always rebuilds
 * the function tree. The check link validates the editor text against sample variable values and
 * reports the result in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.UI;
using galriTra;

namespace galriTra.Controls
{
	/// <summary>
	/// Description of CtrlExpression.
	/// </summary>
	public class CtrlExpression : System.Windows.Forms.UserControl
	{
		lanvariaTreeSimple    TreeFunc;
		System.Windows.Forms.Panel pnlBottom;
		System.Windows.Forms.Panel pnlLeft;
		System.Windows.Forms.Panel pnlRight;
		System.Windows.Forms.Panel pnlRightBottom;
		System.Windows.Forms.Splitter spltHor;
		System.Windows.Forms.Panel pnlRightTop;
		lanvariaLabel         lblExpr;
		lanvariaLabel         lblVars;
		lanvariaLabel         lblCheck;
		System.Windows.Forms.Splitter spltVert;
		lanvariaTreeSimple    TreeVars;
		
		private System.ComponentModel.Container components;

        protected   lanvaria.UI.OMultilineEditor    txtExpr;
		#region Конструктор

		protected	EColorGroup	    m_ColorGroup;

		/// <summary>
		/// Keywords and the colour group are applied after InitializeComponent, which leaves
		/// Keywords null and gives both trees the cgOffice group.
		/// </summary>
		public CtrlExpression(EColorGroup cg)
		{
			InitializeComponent();
            txtExpr.Keywords = new lanvaria.UI.LanvariaKeywords();
            SetLanguage();
			m_ColorGroup = cg;
			TreeVars.ColorGroup = TreeFunc.ColorGroup = m_ColorGroup;
			txtExpr.BorderColor = galriTra.ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
		    this.lblExpr = new lanvariaLabel();
		    this.lblVars = new lanvariaLabel();
		    this.lblCheck = new lanvariaLabel();
		    this.TreeFunc = new galriTra.Controls.lanvariaTreeSimple();
		    this.pnlBottom = new System.Windows.Forms.Panel();
		    this.pnlRight = new System.Windows.Forms.Panel();
		    this.pnlRightTop = new System.Windows.Forms.Panel();
		    this.TreeVars = new galriTra.Controls.lanvariaTreeSimple();
		    this.spltHor = new System.Windows.Forms.Splitter();
		    this.pnlRightBottom = new System.Windows.Forms.Panel();
		    this.spltVert = new System.Windows.Forms.Splitter();
		    this.pnlLeft = new System.Windows.Forms.Panel();
		    this.txtExpr = new lanvaria.UI.OMultilineEditor();
		    this.pnlBottom.SuspendLayout();
		    this.pnlRight.SuspendLayout();
		    this.pnlRightTop.SuspendLayout();
		    this.pnlRightBottom.SuspendLayout();
		    this.pnlLeft.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // lblExpr
		    // 
		    this.lblExpr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left))
		                | System.Windows.Forms.AnchorStyles.Right);
		    this.lblExpr.AutoSize = true;
		    this.lblExpr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
		    this.lblExpr.Location = new System.Drawing.Point(24, 16);
		    this.lblExpr.Name = "lblExpr";
		    this.lblExpr.Size = new System.Drawing.Size(141, 16);
		    this.lblExpr.TabIndex = 3;
		    this.lblExpr.Text = "#Построитель выражения";
		    // 
		    // lblVars
		    // 
		    this.lblVars.AutoSize = true;
		    this.lblVars.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
		    this.lblVars.Location = new System.Drawing.Point(2, 16);
		    this.lblVars.Name = "lblVars";
		    this.lblVars.Size = new System.Drawing.Size(82, 16);
		    this.lblVars.TabIndex = 3;
		    this.lblVars.Text = "#Переменные:";
		    // 
		    // lblCheck
		    // 
		    this.lblCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		    this.lblCheck.AutoSize = true;
		    this.lblCheck.Cursor = System.Windows.Forms.Cursors.Hand;
		    this.lblCheck.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
		    this.lblCheck.Location = new System.Drawing.Point(24, 0);
		    this.lblCheck.Name = "lblCheck";
		    this.lblCheck.Size = new System.Drawing.Size(204, 16);
		    this.lblCheck.TabIndex = 9;
		    this.lblCheck.Text = "#Проверить корректность выражения";
		    this.lblCheck.Click += new System.EventHandler(this.BtnCheck_Click);
		    // 
		    // TreeFunc
		    // 
		    this.TreeFunc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
		                | System.Windows.Forms.AnchorStyles.Left) 
		                | System.Windows.Forms.AnchorStyles.Right)));
		    this.TreeFunc.AutoCheckParent = false;
		    this.TreeFunc.BackColor = System.Drawing.Color.White;
		    this.TreeFunc.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
		    this.TreeFunc.ColorGroup = EColorGroup.cgOffice;
		    this.TreeFunc.DrawCheckBoxes = true;
		    this.TreeFunc.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
		    this.TreeFunc.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(220)))));
		    this.TreeFunc.ItemHeight = 20;
		    this.TreeFunc.Location = new System.Drawing.Point(2, 2);
		    this.TreeFunc.MainColor = System.Drawing.Color.Empty;
		    this.TreeFunc.MultiSelect = false;
		    this.TreeFunc.Name = "TreeFunc";
		    this.TreeFunc.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
		    this.TreeFunc.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
		    this.TreeFunc.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
		    this.TreeFunc.Size = new System.Drawing.Size(182, 126);
		    this.TreeFunc.TabIndex = 10;
		    this.TreeFunc.UniqueStepSize = 24;
		    this.TreeFunc.UseUniqueStepSize = false;
		    this.TreeFunc.NodeDblClicked += new galriTra.Controls.DoOnNodeDblClickedTreeSimple(this.TreeFunc_NodeDblClicked);
		    // 
		    // pnlBottom
		    // 
		    this.pnlBottom.Controls.Add(this.lblCheck);
		    this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.pnlBottom.Location = new System.Drawing.Point(0, 320);
		    this.pnlBottom.Name = "pnlBottom";
		    this.pnlBottom.Size = new System.Drawing.Size(528, 16);
		    this.pnlBottom.TabIndex = 11;
		    // 
		    // pnlRight
		    // 
		    this.pnlRight.Controls.Add(this.pnlRightTop);
		    this.pnlRight.Controls.Add(this.spltHor);
		    this.pnlRight.Controls.Add(this.pnlRightBottom);
		    this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
		    this.pnlRight.Location = new System.Drawing.Point(320, 0);
		    this.pnlRight.Name = "pnlRight";
		    this.pnlRight.Size = new System.Drawing.Size(208, 320);
		    this.pnlRight.TabIndex = 14;
		    // 
		    // pnlRightTop
		    // 
		    this.pnlRightTop.Controls.Add(this.TreeVars);
		    this.pnlRightTop.Controls.Add(this.lblVars);
		    this.pnlRightTop.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.pnlRightTop.Location = new System.Drawing.Point(0, 0);
		    this.pnlRightTop.Name = "pnlRightTop";
		    this.pnlRightTop.Size = new System.Drawing.Size(208, 188);
		    this.pnlRightTop.TabIndex = 13;
		    // 
		    // TreeVars
		    // 
		    this.TreeVars.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
		                | System.Windows.Forms.AnchorStyles.Left) 
		                | System.Windows.Forms.AnchorStyles.Right)));
		    this.TreeVars.AutoCheckParent = false;
		    this.TreeVars.BackColor = System.Drawing.Color.White;
		    this.TreeVars.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
		    this.TreeVars.ColorGroup = EColorGroup.cgOffice;
		    this.TreeVars.DrawCheckBoxes = true;
		    this.TreeVars.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
		    this.TreeVars.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(220)))));
		    this.TreeVars.ItemHeight = 20;
		    this.TreeVars.Location = new System.Drawing.Point(2, 32);
		    this.TreeVars.MainColor = System.Drawing.Color.Empty;
		    this.TreeVars.MultiSelect = false;
		    this.TreeVars.Name = "TreeVars";
		    this.TreeVars.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
		    this.TreeVars.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
		    this.TreeVars.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
		    this.TreeVars.Size = new System.Drawing.Size(182, 154);
		    this.TreeVars.TabIndex = 12;
		    this.TreeVars.UniqueStepSize = 24;
		    this.TreeVars.UseUniqueStepSize = false;
		    this.TreeVars.NodeDblClicked += new galriTra.Controls.DoOnNodeDblClickedTreeSimple(this.TreeVars_NodeDblClicked);
		    // 
		    // spltHor
		    // 
		    this.spltHor.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.spltHor.Location = new System.Drawing.Point(0, 188);
		    this.spltHor.MinExtra = 100;
		    this.spltHor.MinSize = 100;
		    this.spltHor.Name = "spltHor";
		    this.spltHor.Size = new System.Drawing.Size(208, 4);
		    this.spltHor.TabIndex = 12;
		    this.spltHor.TabStop = false;
		    // 
		    // pnlRightBottom
		    // 
		    this.pnlRightBottom.Controls.Add(this.TreeFunc);
		    this.pnlRightBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.pnlRightBottom.Location = new System.Drawing.Point(0, 192);
		    this.pnlRightBottom.Name = "pnlRightBottom";
		    this.pnlRightBottom.Size = new System.Drawing.Size(208, 128);
		    this.pnlRightBottom.TabIndex = 11;
		    // 
		    // spltVert
		    // 
		    this.spltVert.Dock = System.Windows.Forms.DockStyle.Right;
		    this.spltVert.Location = new System.Drawing.Point(316, 0);
		    this.spltVert.MinExtra = 120;
		    this.spltVert.MinSize = 200;
		    this.spltVert.Name = "spltVert";
		    this.spltVert.Size = new System.Drawing.Size(4, 320);
		    this.spltVert.TabIndex = 15;
		    this.spltVert.TabStop = false;
		    // 
		    // pnlLeft
		    // 
		    this.pnlLeft.Controls.Add(this.txtExpr);
		    this.pnlLeft.Controls.Add(this.lblExpr);
		    this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.pnlLeft.Location = new System.Drawing.Point(0, 0);
		    this.pnlLeft.Name = "pnlLeft";
		    this.pnlLeft.Size = new System.Drawing.Size(316, 320);
		    this.pnlLeft.TabIndex = 12;
		    // 
		    // txtExpr
		    // 
		    this.txtExpr.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
		                | System.Windows.Forms.AnchorStyles.Left) 
		                | System.Windows.Forms.AnchorStyles.Right)));
		    this.txtExpr.DisabledBackColor = System.Drawing.Color.White;
		    this.txtExpr.DisabledBorderColor = System.Drawing.Color.Black;
		    this.txtExpr.Keywords = null;
		    this.txtExpr.LineHeight = 16;
		    this.txtExpr.Location = new System.Drawing.Point(24, 32);
		    this.txtExpr.MultilineText = "";
		    this.txtExpr.Name = "txtExpr";
		    this.txtExpr.SelectionLength = 0;
		    this.txtExpr.SelectionStart = 0;
		    this.txtExpr.Size = new System.Drawing.Size(292, 288);
		    this.txtExpr.TabIndex = 4;
		    // 
		    // CtrlExpression
		    // 
		    this.BackColor = System.Drawing.Color.White;
		    this.Controls.Add(this.pnlLeft);
		    this.Controls.Add(this.spltVert);
		    this.Controls.Add(this.pnlRight);
		    this.Controls.Add(this.pnlBottom);
		    this.Name = "CtrlExpression";
		    this.Size = new System.Drawing.Size(528, 336);
		    this.SizeChanged += new System.EventHandler(this.CtrlExpression_SizeChanged);
		    this.pnlBottom.ResumeLayout(false);
		    this.pnlRight.ResumeLayout(false);
		    this.pnlRightTop.ResumeLayout(false);
		    this.pnlRightBottom.ResumeLayout(false);
		    this.pnlLeft.ResumeLayout(false);
		    this.ResumeLayout(false);
		}
		#endregion

		void SetLanguage()
		{

			string pref = m_LangPref;
			lblExpr.Text = Lang.Get( pref + "lblexpression",		"Построитель выражения:" );
			lblVars.Text = Lang.Get( pref + "lblexpressionvars",	"Переменные:" );
			lblCheck.Text = Lang.Get( pref + "lblexpressioncheck",	"Проверить корректность выражения" );
		}

		#region Свойства

		/// <summary>
		/// The getter reads the live editor text, so m_Expr only caches the last value read or
		/// written.
		/// </summary>
		public string Expression
		{
			get 
			{
				m_Expr = txtExpr.MultilineText;
				return m_Expr;
			}
			set
			{
				// Without a script handle the editor text and the variable tree are left
				// untouched, and only the function list is rebuilt.
				if( m_ScriptH != null )
					SetExpr( value );

				FillFuncList();
			}
		}
		public CScriptHandle ScriptH
		{
			get {	return m_ScriptH; }
			set 
			{	
				m_ScriptH = value;
			}
		}
		CScriptHandle m_ScriptH;
		string m_LangPref = "cli.modules.admin.scripts.forms.argument.";
		string m_Expr = "";
		#endregion

		#region Методы

		private void SetExpr( string expr )
		{
			// The text is rewritten unless expr matches both the cache and the editor and is
			// non-empty. An empty value is therefore always pushed into the editor.
			if(	expr != m_Expr || expr == "" || expr != txtExpr.MultilineText ) 
			{
				m_Expr = expr;
				txtExpr.MultilineText = m_Expr;
			}

			// Sorting is done in place on the list returned by Variables, and it depends on how
			// CVariable compares.
			ArrayList al = m_ScriptH.Variables;
			al.Sort();
			TreeVars.ItemHeight = 16;
			TreeVars.Items.Clear();
			TreeVars.Enabled = true;
			TreeVars.DrawCheckBoxes = false;

			foreach( CVariable v in al )
			{
				TreeSimpleItemInfo it = new TreeSimpleItemInfo();
				it.Text = v.Name;
				it.Parent = null;
				it.ParentTree = TreeFunc;
				it.Visible = true;
				it.Opened = true;
				it.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				it.Selected = false;
				it.ForeColor = Color.Black;
				it.Tag = new object[] {0, 1, 0, Guid.Empty };

				// Variables of any type not listed here, such as Array, get no type caption.
				switch( v.VarType )
				{
					case EVarType.Number:
						it.SubText = Lang.Get( m_LangPref + "valuetypessub.number", "число" );
						break;
					case EVarType.String:
						it.SubText = Lang.Get( m_LangPref + "valuetypessub.string", "строка" );
						break;
					case EVarType.DateTime:
						it.SubText = Lang.Get( m_LangPref + "valuetypessub.datetime", "дата/время" );
						break;
                    case EVarType.Field:
                        it.SubText = Lang.Get(m_LangPref + "valuetypessub.field", "поле таблицы");
                        break;
				}
				TreeVars.Items.Add( it );
			}
			TreeVars.Redraw();
			TreeVars.Refresh();
		}

		private void FillFuncList()
		{
			TreeFunc.ItemHeight = 16;
			TreeFunc.Items.Clear();
			TreeFunc.Enabled = true;
			TreeFunc.DrawCheckBoxes = false;

			// Builds three levels: chapters open at the root, groups collapsed under each chapter,
			// and functions under each group. Only function items get a non-null Parent, which the
			// double-click handler uses to tell them apart.
			List<CIntString> Chapters = ExpArg.GetFunctionChapters( null ); 

			for( int idx = 0; idx < Chapters.Count; idx++ )
			{	
				CIntString Chapter = Chapters[idx];

				// Выводим главу
				TreeSimpleItemInfo it_chapter = new TreeSimpleItemInfo();
				it_chapter.Text = Chapter.Name;
				it_chapter.Parent = null;
				it_chapter.ParentTree = TreeFunc;
				it_chapter.Visible = true;
				it_chapter.Opened = true;
				it_chapter.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				it_chapter.Selected = false;
				it_chapter.ForeColor = Color.Black;
				it_chapter.Tag = new object[] {0, 1, 0, Guid.Empty };

				TreeFunc.Items.Add( it_chapter );		
		
				// Выводим группы из данной категории

				List<CIntString> Groups = ExpArg.GetFunctionGroups( Chapter.Id, null );

				for( int idx_group = 0; idx_group < Groups.Count; idx_group++ )
				{
					CIntString Group = Groups[idx_group];

					// Выводим группу
					TreeSimpleItemInfo it_group = new TreeSimpleItemInfo();
					it_group.Text = Group.Name;
					it_group.Parent = null;
					it_group.ParentTree = TreeFunc;
					it_group.Visible = true;
					it_group.Opened = false;
					it_group.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
					it_group.Selected = false;
					it_group.ForeColor = Color.Black;
					it_group.Tag = new object[] { 1, 0, 0, Guid.Empty };

					it_chapter.Children.Add( it_group );
				
					// Выводим функции из данной группы

					List<string[]> Funcs = ExpArg.GetFunctionsInGroup( Group.Id );

					for( int idx_func = 0; idx_func < Funcs.Count; idx_func++ )
					{
						string[] Func = Funcs[idx_func];

						TreeSimpleItemInfo it_func = new TreeSimpleItemInfo();
						it_func.Text = Func[0];
						// The second entry holds the parameter list text; the double-click handler
						// counts its commas to build the call template.
						if( !string.IsNullOrEmpty( Func[1] ) )
							it_func.SubText = Func[1];
						it_func.Parent = it_group;
						it_func.ParentTree = TreeFunc;
						it_func.Visible = true;
						it_func.Opened = false;
						it_func.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
						it_func.Selected = false;
						it_func.ForeColor = Color.Black;
						it_func.Tag = new object[] { 1, 1, 0, Guid.Empty };
						
						it_group.Children.Add( it_func );
					}
				}
			}
			TreeFunc.Redraw( true );
		}

		/// <summary>
		/// Maps each variable name to a sample value of its type so that validation has something
		/// to evaluate: 0 for numbers, an empty string for strings and fields, and the current time
		/// for dates. Array variables are left out. A repeated name keeps the value of its last
		/// occurrence.
		/// </summary>
		private Hashtable CreateVariableHash()
		{	
			ArrayList al = new ArrayList();
			al = m_ScriptH.Variables;

			Hashtable ht = new Hashtable();
			foreach( CVariable v in al )
			{
				switch( v.VarType )
				{
				case EVarType.Number: 
					ht[v.Name] = 0;
					break;
                    case EVarType.Field:
				case EVarType.String:
					ht[v.Name] = "";
					break;
				case EVarType.DateTime:
					ht[v.Name] = DateTime.Now;
					break;
				case EVarType.Array:
					// не допускается
					break;
				}
			}
			return ht;
		}
		#endregion

		#region COMMANDS

		private void panel_Paint(object sender, PaintEventArgs e)
		{
			Pen p = new Pen( ClientColors.c_MainColor[(int)m_ColorGroup], 1 );
			Panel pnl = sender as Panel;
			e.Graphics.DrawRectangle( p,0,0,pnl.ClientSize.Width-1,pnl.ClientSize.Height-1 );

			p.Dispose();
		}
		private void BtnCheck_Click(object sender, EventArgs e)
		{
			Hashtable htVariables = CreateVariableHash();
			// Validation uses the sample values only, so it checks that the expression is well
			// formed, not that it gives the intended result.
			CVariablesBlackBox vbb = new CVariablesBlackBox( htVariables, false );
			if(  ExpArg.Valid( txtExpr.MultilineText, vbb ) )
			{
				String strMsg = "Выражение корректно";
				strMsg = Lang.Get( m_LangPref + "txtexpressioncorrect", strMsg );
				lanvariaMB.ShowInfo( strMsg );
			}
			else
			{
				String strMsg = "Выражение некорректно";
				strMsg = Lang.Get( m_LangPref + "txtexpressioninvalid", strMsg );
				lanvariaMB.ShowAlert( strMsg );
			}

		}
		
		private void TreeFunc_NodeDblClicked(TreeSimpleItemInfo item)
		{
			// Chapters and groups have a null Parent, so only function leaves insert text.
			if( item == null || item.Parent == null )
				return;

			// Any selected text is removed first, so the inserted text replaces it at the
			// selection start.
			int idx_carret = txtExpr.SelectionStart;
			if( txtExpr.SelectionLength > 0 )
				txtExpr.MultilineText = txtExpr.MultilineText.Remove( idx_carret, txtExpr.SelectionLength );

			String strAdd;

			if( item.SubText != "" )
			{
				char ch = ',';

				// One slot is created per parameter. For example, SubText "a, b, c" has 2 commas,
				// which gives ",," and then ", , ", so Name becomes "Name( , ,  )". With no commas
				// the result is "Name(  )".
				strAdd = item.Text + "( " + new string( ch, Regex.Matches( item.SubText, @"\"+ch ).Count )
					.Replace( ch.ToString(), "," + " " ) + " )";

				txtExpr.MultilineText = txtExpr.MultilineText.Insert(
					idx_carret, strAdd );

				txtExpr.Focus();
				// Puts the caret just after "( ", so typing starts in the first parameter slot.
				txtExpr.SelectionStart = idx_carret + item.Text.Trim().Length + 2;
			}
			else
			{
				strAdd = item.Text;

				txtExpr.MultilineText = txtExpr.MultilineText.Insert(
					idx_carret, strAdd );

				txtExpr.Focus();
				txtExpr.SelectionStart = idx_carret + item.Text.Trim().Length;
			}


			// When the insertion ends at the end of the text, a trailing space is added. Example:
			// empty text plus "Now" gives "Now " with the caret moved from 3 to 4, after the
			// space.
			if( idx_carret + strAdd.Length == txtExpr.MultilineText.Length )
			{
				idx_carret = txtExpr.SelectionStart;
				if( idx_carret == txtExpr.MultilineText.Length ) ++idx_carret;

				txtExpr.MultilineText += " ";
				txtExpr.SelectionStart = idx_carret;
			}

			txtExpr.ScrollToView();
		}

		/// <summary>
		/// Keeps the editor side at least 200 px wide and the variable tree at least 100 px tall.
		/// </summary>
		private void CtrlExpression_SizeChanged(object sender, EventArgs e)
		{
			// Example: at width 400 with a 4 px splitter, the right panel is limited to 196 px.
			if( this.Width - 200 - spltVert.Width < pnlRight.Width )
				pnlRight.Width = this.Width - 200 - spltVert.Width;

			// Example: height 336, bottom bar 16 and splitter 4 leave at most 216 px for the
			// function tree; the default of 128 px fits.
			if( this.Height - pnlBottom.Height - 100 - spltHor.Height < pnlRightBottom.Height )
				pnlRightBottom.Height = this.Height - pnlBottom.Height - 100 - spltHor.Height;
		}

		private void TreeVars_NodeDblClicked(TreeSimpleItemInfo item)
		{
			if( item == null ) 
				return;

			int idx_carret = txtExpr.SelectionStart;
			if( txtExpr.SelectionLength > 0 )
				txtExpr.MultilineText = txtExpr.MultilineText.Remove( idx_carret, txtExpr.SelectionLength );

			// Example: variable x becomes "[x]", and the caret is moved by 3 to sit after the
			// closing bracket.
			txtExpr.MultilineText = txtExpr.MultilineText.Insert(
				idx_carret, "[" + item.Text + "]" );

			txtExpr.Focus();
			txtExpr.SelectionStart = idx_carret + item.Text.Length + 2;
			txtExpr.ScrollToView();
		}

		#endregion
	}
}
