/*
 * A dialog for editing a list of variable and argument pairs. Setting Operations stores a
 * collection, and PrepareShowing copies its pairs into GridRowAppr rows in an ArrayList bound to
 * the grid. The Add, Insert and Delete buttons edit that list. Reading Operations calls
 * UpdateValue, which rebuilds the pairs from the rows. The button editors in both columns open the
 * shared ArgumentForm and write the choice back into the focused row. Operations must be set
 * before PrepareShowing runs, and PrepareShowing must run before Operations is read, because the
 * getter walks ds.
 */
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Objects;
using System.Windows.Forms;
using System;
using lanvaria;
using galriTra;
using galriTra.Controls;
namespace galriTra.Management.ScriptRedactors {
    public class MultipleApproprForm:PropertyForm {
		private CApproprColl m_Operations;
		private ArgumentForm m_ArgForm;
		private CScriptHandle m_ScriptH;
		public CApproprColl Operations {
			get {
				// Syncs first so that grid edits reach the returned collection.
				UpdateValue();
				return this.m_Operations; 
			}
			set {
				if (value == null) {
					this.m_Operations = new CApproprColl();
					return;
				}
				// Keeps the object returned by GetAnotherExample rather than the caller's
				// reference. A null value gives an empty collection instead.
				this.m_Operations = (CApproprColl)value.GetAnotherExample();
			}
		}
		public ArgumentForm ArgForm
		{
			get {return this.m_ArgForm;}
			set {this.m_ArgForm = value;}
		}
		public CScriptHandle ScriptH
		{
			get { return this.m_ScriptH; }
			set {this.m_ScriptH = value;}
		}
		/// <summary>
		/// By default the pickers allow local, const and global variables. The setter replaces the
		/// whole mask rather than adding to it.
		/// </summary>
		EVarType m_VarType = EVarType.Local | EVarType.Const | EVarType.Global;
		public EVarType VarType {
			set {m_VarType = value;}
		}
		EArgumentType m_ArgType = EArgumentType.Value|EArgumentType.Accordence;
		public EArgumentType ArgType {
			set { m_ArgType = value; }
		}
		/// <summary>
		/// Row list bound to the grid. The grid edits it, and UpdateValue reads it back.
		/// </summary>
		private System.Collections.ArrayList ds;
		private galriTra.Controls.lanvariaButton BtnAdd;
		private galriTra.Controls.lanvariaButton BtnDel;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaButton BtnInsert;
		private galriTra.Controls.lanvariaGridUI Grid;
		protected EColorGroup m_ColorGroup;
		/// <summary>
		/// InitializeGridControl must run before SetLanguage, because SetLanguage captions the
		/// columns it creates. The color group is applied after the designer code so it replaces
		/// the Orange set there.
		/// </summary>
		public MultipleApproprForm(EColorGroup cg) {
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();
			this.Tab.Caption = Lang.Get(m_LangPref + "header", "Множественное присвоение");
			this.KeyPreview = false;
			this.m_ColorGroup = cg;
			this.Tab.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.BtnOk.UseColorGroup = true;
			this.BtnOk.ColorGroup = m_ColorGroup;
			this.BtnCancel.UseColorGroup = true;
			this.BtnCancel.ColorGroup = m_ColorGroup;
			this.Grid.ColorGroup = m_ColorGroup;
			this.BtnAdd.UseColorGroup = true;
			BtnAdd.ColorGroup = m_ColorGroup;
			this.BtnDel.UseColorGroup = true;
			this.BtnDel.ColorGroup = m_ColorGroup;
			this.BtnInsert.UseColorGroup = true;
			this.BtnInsert.ColorGroup = m_ColorGroup;
			VarEdit.UseColorGroup = true;
			VarEdit.ColorGroup = m_ColorGroup;
			this.ArgEdit.UseColorGroup = true;
			this.ArgEdit.ColorGroup = m_ColorGroup;
			UpdateSizes();
		}
		private ORepositoryItemButtonEdit VarEdit;
		private ORepositoryItemButtonEdit ArgEdit;
		private galriTra.Controls.OGrid2.CDataColumn colVariable;
		private galriTra.Controls.OGrid2.CDataColumn colArgument;
		private void InitializeGridControl() {
			this.VarEdit = new ORepositoryItemButtonEdit();
			this.ArgEdit = new ORepositoryItemButtonEdit();
			this.colVariable = new galriTra.Controls.OGrid2.CDataColumn("", "Var");
			this.colVariable.ColumnEdit = this.VarEdit;
			this.colVariable.Width = 100;
			this.colArgument = new galriTra.Controls.OGrid2.CDataColumn("", "Arg");
			this.colArgument.ColumnEdit = this.ArgEdit;
			this.colArgument.Width = 100;
			this.Grid.AllowSort = false;
			// The second constructor arguments, "Var" and "Arg", match the property names of
			// GridRowAppr.
			this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { this.colVariable, this.colArgument };
			this.Grid.ResetSort();
			this.Grid.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(Grid_CustomDrawCell);
			this.VarEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(VarEdit_ButtonPressed);
			this.ArgEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(ArgEdit_ButtonPressed);
			this.ArgEdit.EditValueChanged += new EventHandler(ArgEdit_EditValueChanged);
			this.ArgEdit.ParseEditValue += new ConvertEditValueEventHandler(ArgEdit_ParseEditValue);
		}
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.BtnAdd = new galriTra.Controls.lanvariaButton();
			this.BtnDel = new galriTra.Controls.lanvariaButton();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.BtnInsert = new galriTra.Controls.lanvariaButton();
			this.Grid = new galriTra.Controls.lanvariaGridUI();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(510, 48);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(262, 344);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(374, 344);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(24, 320);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(510, 1);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.BtnAdd);
			this.MainPanel.Controls.Add(this.BtnDel);
			this.MainPanel.Controls.Add(this.BtnInsert);
			this.MainPanel.Controls.Add(this.lblHeader);
			this.MainPanel.Controls.Add(this.Grid);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(506, 276);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(510, 394);
			// 
			// BtnAdd
			// 
			this.BtnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.BtnAdd.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
			this.BtnAdd.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
			this.BtnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.BtnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.BtnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.BtnAdd.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
			this.BtnAdd.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			this.BtnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.BtnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.BtnAdd.Image = null;
			this.BtnAdd.Location = new System.Drawing.Point(400, 32);
			this.BtnAdd.Name = "BtnAdd";
			this.BtnAdd.ShowFocusRect = true;
			this.BtnAdd.Size = new System.Drawing.Size(80, 24);
			this.BtnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.BtnAdd.TabIndex = 2;
			this.BtnAdd.Text = "#Добавить";
			this.BtnAdd.UseColorGroup = false;
			this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
			// 
			// BtnDel
			// 
			this.BtnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.BtnDel.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
			this.BtnDel.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
			this.BtnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.BtnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.BtnDel.BackColorPressedTop = System.Drawing.Color.Empty;
			this.BtnDel.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
			this.BtnDel.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			this.BtnDel.DialogResult = System.Windows.Forms.DialogResult.None;
			this.BtnDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.BtnDel.Image = null;
			this.BtnDel.Location = new System.Drawing.Point(400, 96);
			this.BtnDel.Name = "BtnDel";
			this.BtnDel.ShowFocusRect = true;
			this.BtnDel.Size = new System.Drawing.Size(80, 24);
			this.BtnDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.BtnDel.TabIndex = 2;
			this.BtnDel.Text = "#Удалить";
			this.BtnDel.UseColorGroup = false;
			this.BtnDel.Click += new System.EventHandler(this.BtnDel_Click);
			// 
			// lblHeader
			// 
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(24, 16);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(360, 16);
			this.lblHeader.TabIndex = 4;
			this.lblHeader.Text = "#Заполните таблицу переменных и аргументов:";
			// 
			// BtnInsert
			// 
			this.BtnInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.BtnInsert.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
			this.BtnInsert.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
			this.BtnInsert.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.BtnInsert.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.BtnInsert.BackColorPressedTop = System.Drawing.Color.Empty;
			this.BtnInsert.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
			this.BtnInsert.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			this.BtnInsert.DialogResult = System.Windows.Forms.DialogResult.None;
			this.BtnInsert.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.BtnInsert.Image = null;
			this.BtnInsert.Location = new System.Drawing.Point(400, 64);
			this.BtnInsert.Name = "BtnInsert";
			this.BtnInsert.ShowFocusRect = true;
			this.BtnInsert.Size = new System.Drawing.Size(80, 24);
			this.BtnInsert.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.BtnInsert.TabIndex = 2;
			this.BtnInsert.Text = "#Вставить";
			this.BtnInsert.UseColorGroup = false;
			this.BtnInsert.Click += new System.EventHandler(this.BtnInsert_Click);
			// 
			// Grid
			// 
			this.Grid.BackColor = System.Drawing.Color.White;
			this.Grid.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
			this.Grid.BorderWidth = 1;
			this.Grid.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.Grid.DataSource = null;
			this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(152)), ((byte)(192)), ((byte)(109)));
			this.Grid.HeaderHeight = 22;
			this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((byte)(248)), ((byte)(251)), ((byte)(245)));
			this.Grid.HoverColor = System.Drawing.Color.FromArgb(((byte)(40)), ((byte)(152)), ((byte)(192)), ((byte)(109)));
			this.Grid.LoadColumnWidthFromRegistry = true;
			this.Grid.Location = new System.Drawing.Point(24, 32);
			this.Grid.Name = "Grid";
			this.Grid.SelectColor = System.Drawing.Color.FromArgb(((byte)(229)), ((byte)(239)), ((byte)(218)));
			this.Grid.Size = new System.Drawing.Size(360, 228);
			this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)), ((byte)(0)));
			this.Grid.TabIndex = 16;
			this.Grid.Text = "oGrid1";
			// 
			// MultipleApproprForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(510, 394);
			this.Name = "MultipleApproprForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Each localization key is this prefix followed by a suffix such as "btnadd".
		/// </summary>
		string m_LangPref = "cli.modules.admin.scripts.forms.appropriate.";
		void SetLanguage()
		{
			this.BtnAdd.Text = Lang.Get(m_LangPref + "btnadd","Добавить");
			this.BtnDel.Text = Lang.Get(m_LangPref + "btndelete","Удалить");
			this.BtnInsert.Text = Lang.Get(m_LangPref + "btninsert","Вставить");
			this.colVariable.Caption = Lang.Get(m_LangPref+"colvariable","Переменная");
			this.colArgument.Caption = Lang.Get(m_LangPref+"colvalue","Значение");
			this.lblHeader.Text = Lang.Get(m_LangPref+"table","Заполните таблицу переменных и аргументов:");
		}
		public void PrepareShowing()
		{
			this.Grid.BeginUpdate();
			try
			{
				if(ds==null)
				{
					ds = new System.Collections.ArrayList();
				}
				ds.Clear();
				// Detaches the grid before the list is refilled, then rebinds it. BeginUpdate and
				// EndUpdate bracket the change.
				this.Grid.DataSource = null;
				for(int i=0;i<m_Operations.Pairs.Count;i++)
				{
					CApproprPair ap = m_Operations.Pairs[i];
					GridRowAppr r = new GridRowAppr(ap.Variable,ap.Argument);
					ds.Add(r);
				}
				this.Grid.DataSource = ds;
			}
			finally
			{
				this.Grid.EndUpdate();
			}
		}
		public void UpdateValue()
		{
			// Rebuilds the pairs from scratch. A row with both sides null is skipped, while a row
			// with only one side set still becomes a pair. For example, rows (a,1), (null,null)
			// and (b,null) yield two pairs.
			m_Operations.Pairs.Clear();
			for(int i=0;i<ds.Count;i++)
			{
				GridRowAppr r = ds[i] as GridRowAppr;
				if(r!=null)
				{
					if(r.Var!=null || r.Arg!=null)
					{
						CApproprPair p = new CApproprPair(r.Var,r.Arg);
						m_Operations.Pairs.Add(p);
					}
				}
			}
		}
		private void BtnAdd_Click(object sender, System.EventArgs e)
		{
			// The grid is unbound and rebound so it shows the appended row. Focus then moves to
			// it; with three rows, the new row's handle is 3.
			this.Grid.DataSource = null;
			ds.Add(new GridRowAppr(null,null));
			this.Grid.DataSource = ds;
			this.Grid.FocusedRowHandle = ds.Count-1;
		}
		private void BtnInsert_Click(object sender, System.EventArgs e)
		{
			// Inserts an empty row before the focused one. If nothing is focused, or the row is
			// not found in ds, it inserts at index 0. With handle 2 focused, the new row takes
			// index 2, the old row moves to 3, and focus stays on the new row.
			int selrow = this.Grid.FocusedRowHandle;
			if(selrow<0)
			{
				selrow = 0;
			}
			GridRowAppr r1 = this.Grid.GetRow(selrow) as GridRowAppr;
			int index = ds.IndexOf(r1);
			if(index<0)
			{
				index = 0;
			}
			this.Grid.DataSource = null;
			ds.Insert(index,new GridRowAppr(null,null));
			this.Grid.DataSource = ds;
			this.Grid.FocusedRowHandle = index;
		}
		private void BtnDel_Click(object sender, System.EventArgs e)
		{
			int selrow = this.Grid.FocusedRowHandle;
			if(selrow<0)
			{
				return;
			}
			// Commits any open cell edit before the row is removed. The deletion goes through the
			// grid, not through ds.
			this.Grid.CloseEditor();
			this.Grid.GetRow(selrow);
			Grid.BeginDataUpdate();
			try
			{
			   this.Grid.DeleteRow(selrow);
			}
			finally
			{
				Grid.EndDataUpdate();
			}
			try
			{
				// Refocuses the same handle, which now points at the following row. When the last
				// row was deleted, for example handle 2 of three rows, RowCount becomes 2 and
				// focus is left unchanged.
				if(Grid.RowCount>selrow)
				{
					Grid.FocusedRowHandle = selrow;
				}
			}
			catch(Exception exp)
			{
				ClientStatic.Log(exp);
			}
		}
		/// <summary>
		/// ArgumentForm works with arguments, so the row's variable is wrapped in a Variable-type
		/// CArgument. Only that type is allowed, and VarsWithoutDev is added to the variable mask.
		/// On a selection, both the row and the cell editor receive the chosen variable.
		/// </summary>
		private void VarEdit_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			int selrow = this.Grid.FocusedRowHandle;
			if(selrow<0)
			{
				return;
			}
			GridRowAppr r = this.Grid.GetRow(selrow) as GridRowAppr;
			CArgument arg = new CArgument();
			arg.ArgType = EArgumentType.Variable;
			arg.Variable = r.Var;
			this.m_ArgForm.Caption = Lang.Get(m_LangPref+"variablechoice","Выбор переменной");
			m_ArgForm.allowarg = EArgumentType.Variable;
			m_ArgForm.allowvar = m_VarType|EVarType.VarsWithoutDev;
			m_ArgForm.ScriptH = this.m_ScriptH;
			m_ArgForm.SelectedArgument = arg;
			m_ArgForm.PrepareShowing();
			m_ArgForm.ShowDialog(this);
			if(m_ArgForm.IsSelected)
			{
				try
				{
					arg = m_ArgForm.SelectedArgument;
					r.Var = arg.Variable;
					((galriTra.Controls.ORepositoryItemButtonEdit)sender).Value = r.Var;
				}
				catch(Exception exp)
				{
					ClientStatic.Log("MultipleApproprForm sel var",exp);
				}
			}
		}
		/// <summary>
		/// Uses the configured argument and variable masks unchanged. It passes the row's current
		/// argument, which may be null, as the starting selection.
		/// </summary>
		private void ArgEdit_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			int selrow = this.Grid.FocusedRowHandle;
			if(selrow<0)
			{
				return;
			}
			GridRowAppr r = this.Grid.GetRow(selrow) as GridRowAppr;
			this.m_ArgForm.Caption = Lang.Get(m_LangPref+"valuechoice","Выбор значения");
			m_ArgForm.allowarg = m_ArgType;
			m_ArgForm.allowvar = m_VarType;
			m_ArgForm.ScriptH = this.m_ScriptH;
			m_ArgForm.SelectedArgument = r.Arg;
			m_ArgForm.PrepareShowing();
			m_ArgForm.ShowDialog(this);
			if(m_ArgForm.IsSelected)
			{
				try
				{
					r.Arg = m_ArgForm.SelectedArgument;
					((galriTra.Controls.ORepositoryItemButtonEdit)sender).Value = r.Arg;
				}
				catch(Exception exp)
				{
					ClientStatic.Log("MultipleApproprForm sel arg",exp);
				}
			}
		}
		private void ArgEdit_ParseEditValue(object sender, ConvertEditValueEventArgs e)
		{
		}
		private void ArgEdit_EditValueChanged(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// A cell whose value is null shows the localized placeholder in gray. Any drawing error is
		/// logged rather than thrown.
		/// </summary>
		private void Grid_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
		{
			try
			{
				e.Appearance.Font = Grid.Font;
				if(e.CellValue==null)
				{
					e.DisplayText = Lang.Get(m_LangPref+"notset", "<Не задано>");
					e.Appearance.ForeColor = System.Drawing.Color.Gray;
				}
			}
			catch(Exception exp)
			{
				ClientStatic.Log(exp);
			}
		}
	}
	/// <summary>
	/// One editable grid row. Either side may be null, and the parameterless constructor leaves
	/// both null.
	/// </summary>
	public class GridRowAppr
	{
		private CVariable m_Var;
		public CVariable Var 
		{
			get { return this.m_Var; }
			set { this.m_Var = value; }
		}
		private CArgument m_Arg;
		public CArgument Arg
		{
			get { return this.m_Arg; }
			set { this.m_Arg = value; }
		}
		public GridRowAppr()
		{
		}
		public GridRowAppr(CVariable var,CArgument arg)
		{
			this.m_Var = var;
			this.m_Arg = arg;
		}
	}
}
