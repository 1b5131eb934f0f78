/*
 * Edits a menu's list of value and transition pairs in a property form with a two-column grid.
 * CreateView fills the transition combo box with the script's objects and turns each pair in m_MPA
 * into a GridRow kept in m_Data, which the grid is bound to. The add and delete buttons change
 * those rows. Reading MPA calls GetValue, which rewrites m_MPA's list from the rows. MPA must be
 * set before CreateView, and CreateView must run before MPA or GetValue is read, since both use
 * m_MPA and m_Data.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// Property form for editing menu values and their transitions
	/// </summary>
	public class MenuForm : galriTra.Controls.PropertyForm
	{   
        //members
        #region
        private CMenuPairArray m_MPA;
        private CScriptHandle m_ScriptH;
        private EVarType VarType = EVarType.All;
        /// <summary>
        /// Prefix joined to every key passed to Lang.Get; the second argument of each call is the
        /// Russian fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.menu.";
        /// <summary>
        /// GridRow list used as the grid's data source; filled by CreateView and extended by
        /// BtnAdd_Click.
        /// </summary>
        private ArrayList m_Data;
        #endregion 

        #region //Controls
        private galriTra.Controls.lanvariaButton BtnAdd;
		private galriTra.Controls.lanvariaButton BtnDel;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private System.ComponentModel.Container components = null;

        private lanvariaGridUI Grid;
        protected EColorGroup m_ColorGroup;
        private galriTra.Controls.OGrid2.CDataColumn colVal;
        private galriTra.Controls.OGrid2.CDataColumn colTrans;
        
        //Repository
        private galriTra.Controls.ORepositoryItemComboBox TransEdit;
        private galriTra.Controls.ORepositoryItemTextBox ValEdit;
        #endregion
        
        #region Properties
        #region MPA
        /// <summary>
        /// Each get goes through GetValue, so the pair list is rebuilt from the current rows. A set
        /// only stores the array, whose Arr CreateView later reads.
        /// </summary>
        public CMenuPairArray MPA
        {
            get { return GetValue(); }
            set {m_MPA = value; }
        }
        #endregion
        #region ScriptH
        public CScriptHandle ScriptH
        {
            get { return m_ScriptH; }
            set { m_ScriptH = value; }
        }
        #endregion
        #endregion Properties

        #region Constructor
        public MenuForm(EColorGroup cg)
		{
            InitializeComponent();
            // InitializeGridControl must run before SetLanguage, because SetLanguage writes
            // captions to colVal and colTrans, which are created there.
            InitializeGridControl();
			SetLanguage();
            this.Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"header","Свойства меню");
            m_ColorGroup = cg;
            // ClientColors arrays are indexed by the color group's integer value, so the tab and
            // all four buttons take that group's colors.
            this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			this.BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			this.BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			this.BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			this.BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			this.BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			this.BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			this.BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.Grid.ColorGroup = m_ColorGroup;
            
            this.BtnAdd.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			this.BtnAdd.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			this.BtnAdd.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			this.BtnAdd.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			this.BtnDel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			this.BtnDel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			this.BtnDel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			this.BtnDel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            
            UpdateSizes();
        }
        #endregion

        #region DS
        /// <summary>
        /// Builds the two bound columns. Their FieldName values must match the GridRow property
        /// names ValueFld and TransferFld. Values are typed into a text box, and transitions are
        /// picked from a combo box that CreateView fills.
        /// </summary>
        private void InitializeGridControl()
        {
            this.ValEdit = new galriTra.Controls.ORepositoryItemTextBox();
            this.TransEdit = new galriTra.Controls.ORepositoryItemComboBox();
                    
            this.colVal = new galriTra.Controls.OGrid2.CDataColumn();
            this.colVal.Caption = "";
            this.colVal.FieldName = "ValueFld";
            this.colVal.ColumnEdit = this.ValEdit;
            this.colTrans = new galriTra.Controls.OGrid2.CDataColumn();
            this.colTrans.Caption = "";
            this.colTrans.FieldName = "TransferFld";
            this.colTrans.ColumnEdit = this.TransEdit;
            
            // Leaving the grid closes any open cell editor, through Grid_LostFocus.
            this.Grid.LostFocus += new EventHandler(Grid_LostFocus);
            // With sorting off, the rows keep m_Data's order, which is also the order GetValue
            // writes the pairs in.
            this.Grid.AllowSort = false;
            this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {this.colVal, this.colTrans};

            this.Grid.ResetSort();
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Only managed components are released when disposing; the base form then releases its
			// own resources.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.BtnAdd = new galriTra.Controls.lanvariaButton();
            this.BtnDel = new galriTra.Controls.lanvariaButton();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.Grid = new lanvariaGridUI();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(494, 48);
            this.BtnOk.Location = new System.Drawing.Point(246, 336);
            this.BtnOk.Name = "BtnOk";
            this.BtnCancel.Location = new System.Drawing.Point(358, 336);
            this.BtnCancel.Name = "BtnCancel";
            this.BVL.Location = new System.Drawing.Point(24, 312);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(494, 1);
            this.MainPanel.Controls.Add(this.lblHeader);
            this.MainPanel.Controls.Add(this.BtnAdd);
            this.MainPanel.Controls.Add(this.BtnDel);
            this.MainPanel.Controls.Add(this.Grid);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(490, 268);
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(494, 386);
            this.BtnAdd.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.BtnAdd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.BtnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnAdd.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.BtnAdd.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
            this.BtnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BtnAdd.Image = null;
            this.BtnAdd.Location = new System.Drawing.Point(384, 32);
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.ShowFocusRect = true;
            this.BtnAdd.Size = new System.Drawing.Size(80, 24);
            this.BtnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnAdd.TabIndex = 2;
            this.BtnAdd.Text = "#Добавить";
            this.BtnAdd.UseColorGroup = false;
            this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            this.BtnDel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.BtnDel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.BtnDel.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnDel.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnDel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.BtnDel.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
            this.BtnDel.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BtnDel.Image = null;
            this.BtnDel.Location = new System.Drawing.Point(384, 64);
            this.BtnDel.Name = "BtnDel";
            this.BtnDel.ShowFocusRect = true;
            this.BtnDel.Size = new System.Drawing.Size(80, 24);
            this.BtnDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnDel.TabIndex = 2;
            this.BtnDel.Text = "#Удалить";
            this.BtnDel.UseColorGroup = false;
            this.BtnDel.Click += new System.EventHandler(this.BtnDel_Click);
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.Location = new System.Drawing.Point(24, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(360, 16);
            this.lblHeader.TabIndex = 4;
            this.lblHeader.Text = "#Заполните значения и соответствующие переходы:";
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)); 
                        
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
            this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.Grid.DataSource = null;
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.HeaderHeight = 22;
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(24, 32);
            this.Grid.Name = "Grid";
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.Grid.Size = new System.Drawing.Size(344, 220);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.Grid.TabIndex = 16;
            this.Grid.Text = "oGrid1";
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(510, 394);
            this.Name = "MenuForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
        }
        #endregion

        #region OnLoad
        /// <summary>
        /// Replaces the designer's placeholder texts with localized strings looked up under
        /// m_LangPref, falling back to the built-in Russian text.
        /// </summary>
        private void SetLanguage()
		{
			this.BtnAdd.Text = lanvaria.Objects.Lang.Get(m_LangPref+"add","Добавить");
			this.BtnDel.Text = lanvaria.Objects.Lang.Get(m_LangPref+"delete","Удалить");
            this.colVal.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"value","Значение");
            this.colTrans.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "transfer", "Переход");
            this.lblHeader.Text = lanvaria.Objects.Lang.Get(m_LangPref + "tableheader","Заполните значения и соответствующие переходы:");
		}
        #endregion

        #region GetPublic
        /// <summary>
        /// Clears m_MPA.Arr in place, then adds a CMenuPair for each GridRow whose transition is
        /// set, wrapping the row's value string in a CArgument. Rows with no transition are
        /// skipped. For example, rows ("1", A), ("2", null) and ("3", B) give two pairs, "1" and
        /// "3", in that order.
        /// </summary>
        public CMenuPairArray GetValue()
        {
            ArrayList al = m_MPA.Arr;
            al.Clear();
            for (int i = 0; i < m_Data.Count; i++)
            {
                CObject tr = null;
                GridRow row = m_Data[i] as GridRow;
                if (row != null)
                {
                    tr = row.TransferFld;
                    if (tr != null)
                    {
                        string val = row.ValueFld;
                        CArgument arg = new CArgument();
                        arg.Value = val;
                        // The transition goes through an as cast to CObjectH, so an object of
                        // another type gives a pair with a null object.
                        CMenuPair mp = new CMenuPair(arg, (object)tr as CObjectH, 0);
                        al.Add(mp);
                    }
                }
            }
            m_MPA.Arr = al;
            return m_MPA;
        }
        /// <summary>
        /// Stores the script handle and type, rebuilds the transition choices and the rows, then
        /// binds the rows to the grid. The ref parameters are only read.
        /// </summary>
        public void CreateView(ref CScriptHandle scripth, ref ArrayList SelectedObj, EVarType VT)
        {
            m_ScriptH = scripth;
            VarType = VT;
            // BeginUpdate is paired with EndUpdate in the finally block, so the grid is resumed
            // even if building throws, for example on a list item that is not a CObjectH.
            Grid.BeginUpdate();
            
            try
            {
                if (m_Data == null)
                {
                    m_Data = new ArrayList();
                }
                m_Data.Clear();
                // The grid stays unbound while m_Data is refilled and is bound again at the end of
                // the try block.
                Grid.DataSource = null;
                
                ArrayList al = m_MPA.Arr;
                TransEdit.Properties.Items.Clear();
                for (int i = 0; i < scripth.ObjectList.Count; i++)
                {
                    CObjectH obj = (CObjectH)scripth.ObjectList[i];
                    // Init objects and objects already in SelectedObj are left out of the
                    // transition choices.
                    if (obj.TypeH != EObjectH.Init
                        && !SelectedObj.Contains(obj))
                    {
                        TransEdit.Properties.Items.Add(obj);
                    }
                }
                TransEdit.Properties.Sorted = true;
                for (int i = 0; i < al.Count; i++)
                {
                    CMenuPair mp = (CMenuPair)al[i];
                    // The argument's string form becomes the editable value text, and the pair's
                    // object becomes the preselected transition.
                    GridRow row = new GridRow(mp.Argument.ToString(), mp.Object);  
                    m_Data.Add(row);                    
                }
                Grid.DataSource = m_Data;
            }
            finally
            {
                Grid.EndUpdate();
            }
        }
        public void MakeResultPairs()
        {
        }
        #endregion
        #region OnClick
        /// <summary>
        /// Appends a row with the localized placeholder text and no transition. Rebinding makes the
        /// grid show it, and focus moves to its index; with 3 rows the new one gets handle 3.
        /// GetValue skips this row until a transition is chosen.
        /// </summary>
        private void BtnAdd_Click(object sender, System.EventArgs e)
        {
            Grid.DataSource = null;
            string str = lanvaria.Objects.Lang.Get(m_LangPref + "newvalue", "<новое значение>");
            m_Data.Add(new GridRow(str, null));
            Grid.DataSource = m_Data;
            Grid.FocusedRowHandle = m_Data.Count - 1;
        }
        private void BtnDel_Click(object sender, System.EventArgs e)
        {
            // A negative handle means no row is focused, so nothing is deleted.
            if (Grid.FocusedRowHandle >= 0)
            {
                Grid.GetRow(Grid.FocusedRowHandle);
                Grid.BeginDataUpdate();
                try
                {
                    // The focused row is deleted between BeginDataUpdate and EndDataUpdate, and
                    // the finally block ends the update even if the delete throws.
                    Grid.DeleteRow(Grid.FocusedRowHandle);
                }
                finally
                {
                    Grid.EndDataUpdate();
                }
            }
        }
        #endregion
        #region + handlers
        /// <summary>
        /// Paints each combo item: selected items get the color group's focused-row color and
        /// others get white. The text is the item's Name, or empty for items that are not a
        /// CObject. Setting Handled marks the item as already drawn.
        /// </summary>
        private void TransEdit_DrawItem(System.Object sender, ListBoxDrawItemEventArgs e)
        {
            if ((e.State & System.Windows.Forms.DrawItemState.Selected) > 0)
            {
                e.Graphics.FillRectangle(e.Cache.GetSolidBrush(ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup]), e.Bounds);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, e.Bounds);
            }
            CObject obj = e.Item as CObject;
            string str = obj != null ? obj.Name : "";
            e.Graphics.DrawString(str, Grid.Font, Brushes.Black, e.Bounds, ClientStatic.SF_NearCenter_dots);
            e.Handled = true;
        }
        private void TransEdit_SelectedIndexChanged(object sender, EventArgs e)
        {
            int handle = Grid.FocusedRowHandle;
            Grid.FocusedRowHandle = handle;
        }
        private void Grid_LostFocus(object sender, System.EventArgs e)
        {
            Grid.CloseEditor();
        }
        #endregion

    }

    /// <summary>
    /// One grid row: the menu value text and the chosen transition object. The grid columns read
    /// its public properties by name, and the parameterless constructor leaves both properties
    /// null.
    /// </summary>
    public class GridRow
    {
        private string m_ValueFld;
        private CObject m_TransferFld;
        
        public string ValueFld
        {
            get { return m_ValueFld; }
            set { m_ValueFld = value; }
        }
        public CObject TransferFld
        {
            get { return m_TransferFld; }
            set { m_TransferFld = value; }
        }
        public GridRow() { }
        public GridRow(string vf, CObject tf)
        {
            m_ValueFld = vf;
            m_TransferFld = tf;
        }
    }
}
