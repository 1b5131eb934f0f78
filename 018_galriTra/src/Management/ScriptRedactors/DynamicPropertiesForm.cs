/*
 * Lets the user map a plugin's declared parameters to script arguments or variables, working on a
 * CDynamicProperties object held in m_Selected. The caller assigns Selected first, then optionally
 * ScriptH, and then calls SetView with a mode and a list of Hashtable rows describing the
 * parameters; RefreshTables reads m_Selected, so that order matters. RefreshTables drops stored
 * parameters whose keys no longer appear in the rows, builds one GridFields per row, fills in
 * values already stored under the same key, and binds the result to the input or the output grid.
 * Edits go through ArgumentForm dialogs, or through a combo box for fixed-list rows. Each edit
 * replaces the CPluginModuleParam under the row's key in m_Selected.Input or m_Selected.Output and
 * updates m_IsModified.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using lanvaria.Plugins;
using lanvaria.Objects;
using galriTra.Controls;
using lanvaria.Service.ScriptLogicSpace;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;

namespace galriTra.Management.ScriptRedactors
{
    public class DynamicPropertiesForm : PropertyForm
    {
        /// <summary>
        /// Row object bound to both grids. The columns find its properties by the FieldName strings
        /// set in InitializeGridControl, so renaming a property here breaks that column silently.
        /// FixedTypeStr and FixedTypeId are read pairwise by index when the fixed-list combo is
        /// filled, so FixedTypeId needs at least as many entries as FixedTypeStr.
        /// </summary>
        private class GridFields {
            private string m_paramKey;
            private int m_paramIdx;
            private string m_paramName;
            private EPluginInputParamType m_paramType;
            private string m_paramValue;
            public string paramKey {get {return m_paramKey;} set {m_paramKey=value;}}
            public int paramIdx {get {return m_paramIdx;} set {m_paramIdx=value;}}
            public string paramName {get {return m_paramName;} set {m_paramName=value;}}
            public EPluginInputParamType paramType {get {return m_paramType;} set {m_paramType=value;}}
            /// <summary>
            /// Localized label for the parameter type, looked up under the plugins prefix with a
            /// Russian fallback. Table and TableQuery share the same fallback text, and any type
            /// without a case here, such as NotDefined, gives an empty string.
            /// </summary>
            public string paramTypeStr {
                get {
                    string lpref="cli.modules.admin.scripts.forms.plugins.";
                    string str="";
                    switch (m_paramType) {
                        case EPluginInputParamType.Argument:
                            str=Lang.Get(lpref+"paramtypes.argument","Аргумент");
                        break;
                        case EPluginInputParamType.DateTime:
                            str=Lang.Get(lpref+"paramtypes.datetime","Дата/Время");
                        break;
                        case EPluginInputParamType.FixedList:
                            str=Lang.Get(lpref+"paramtypes.fixedlist","Перечислимый");
                        break;
                        case EPluginInputParamType.Int:
                            str=Lang.Get(lpref+"paramtypes.int","Числовой");
                        break;
                        case EPluginInputParamType.String:
                            str=Lang.Get(lpref+"paramtypes.string","Строковый");
                        break;
                        case EPluginInputParamType.Table:
                            str=Lang.Get(lpref+"paramtypes.table","Набор");
                        break;
                        case EPluginInputParamType.TableQuery:
                            str=Lang.Get(lpref+"paramtypes.tablequery","Набор");
                        break;
                    }
                    return str;
                }
            }
            private string m_paramDescription="";
            public string paramDescription {get {return m_paramDescription;} set {m_paramDescription=value;}}
            private bool m_paramApplied=true;
            public bool paramApplied {get {return m_paramApplied;} set {m_paramApplied=value;}}
            public string paramValue {get {return m_paramValue;} set {m_paramValue=value;}}
            private string m_paramExtraDefinition="";
            public string paramExtraDefinition {get {return m_paramExtraDefinition;} set {m_paramExtraDefinition=value;}}
            /// <summary>
            /// Display texts and ids of a fixed-list parameter's choices; entry i of one list pairs
            /// with entry i of the other.
            /// </summary>
            public StringCollection FixedTypeStr = new StringCollection();
            public StringCollection FixedTypeId = new StringCollection();
            /// <summary>
            /// Held per row but not read anywhere in this form.
            /// </summary>
            public string TQ_ConnectionType = "1";
            public string TQ_ConnectionString = "";
            public string TQ_SqlText = "";
        }
        /// <summary>
        /// Item placed in the fixed-list combo editor. ToString returns Str, so the combo shows the
        /// text while Id carries the value that gets stored. gridInput_CustomUnboundColumnData
        /// unwraps it when the grid writes it back to the cell.
        /// </summary>
        private class StrAndId: IConvertible {
            private string m_Str="";
            public string Str {get {return m_Str;} set {m_Str=value;}}
            private string m_Id="";
            public string Id {get {return m_Id;} set {m_Id=value;}}
            public StrAndId(string Str,string Id) {
                m_Str=Str;
                m_Id=Id;
            }
            public override string ToString() {
                return m_Str;
            }
            public UInt64 ToUInt64(IFormatProvider provider) {
                return 0;
            }
            public SByte ToSByte(IFormatProvider provider) {
                return 0;
            }
            public Double ToDouble(IFormatProvider provider) {
                return 0;
            }
            public DateTime ToDateTime(IFormatProvider provider){
                return new DateTime();
            }
            public Single ToSingle(IFormatProvider provider) {
                return 0;
            }
            public Boolean ToBoolean(IFormatProvider provider) {
                return false;
            }
            public Int32 ToInt32(IFormatProvider provider) {
                return 0;
            }
            public UInt16 ToUInt16(IFormatProvider provider) {
                return 0;
            }
            public Int16 ToInt16(IFormatProvider provider) {
                return 0;
            }
            /// <summary>
            /// The explicit IConvertible form also returns the display text, so a conversion to
            /// string gives the same text the combo shows.
            /// </summary>
            string IConvertible.ToString(IFormatProvider provider) {
                return m_Str;
            }
            public byte ToByte(IFormatProvider provider) { 
                return 0; 
            } 
            public char ToChar(IFormatProvider provider) { 
                return '\0'; 
            }
            public Int64 ToInt64(IFormatProvider provider) { 
                return 0; 
            }
            public TypeCode GetTypeCode() { 
                return TypeCode.Empty; 
            }
            public Decimal ToDecimal(IFormatProvider provider) {
                return 0;
            }
            public object ToType(Type conversionType, IFormatProvider provider) { 
                return null; 
            }
            public UInt32 ToUInt32(IFormatProvider provider) { 
                return 0; 
            }
        }

        /// <summary>
        /// Set once in the constructor; it colors the buttons and grids and is passed to every
        /// ArgumentForm opened here.
        /// </summary>
        protected EColorGroup m_ColorGroup;
        /// <summary>
        /// Prefix for every localization key used by this form's captions and notifications.
        /// </summary>
        protected string m_LangPref="cli.modules.admin.scripts.forms.dynamicprops.";
        private System.ComponentModel.Container components = null;
        private lanvariaGridUI gridInput;
        private lanvariaGridUI gridOutput;
        private ORepositoryItemButtonEdit btnEditInput;
        private ORepositoryItemComboBox cbxEditInput;
        private ORepositoryItemCheckEdit chEditInput;
        private CDataColumn colKeyInput;
        private CDataColumn colIdxInput;
        private CDataColumn colNameInput;
        private CDataColumn colTypeInput;
        private CDataColumn colDescriptionInput;
        private CDataColumn colAppliedInput;
        private CDataColumn colValueInput;
        private ORepositoryItemButtonEdit btnEditOutput;
        private CDataColumn colKeyOutput;
        private CDataColumn colIdxOutput;
        private CDataColumn colNameOutput;
        private CDataColumn colTypeOutput;
        private CDataColumn colDescriptionOutput;
        private CDataColumn colValueOutput;
        #region ScriptH
        /// <summary>
        /// Write-only here; handed to each ArgumentForm so the chooser can list the script's
        /// arguments and variables.
        /// </summary>
        private CScriptHandle m_ScriptH;
        public CScriptHandle ScriptH {set {m_ScriptH=value;}}
        #endregion
        #region ArgForm
        private ArgumentForm m_ArgForm;
        public ArgumentForm ArgForm {set {m_ArgForm=value;}}
        #endregion
        #region Views
        /// <summary>
        /// Parameter descriptions from the caller, each expected to be a Hashtable with "key",
        /// "name", "type" and "descr" entries. The mode chooses which grid shows them.
        /// </summary>
        private IList m_Rows;
        private int m_Mode=1;
        /// <summary>
        /// Mode 0 shows the output grid. Mode 1 shows the input grid without the Applied checkbox,
        /// and mode 2 shows it with the checkbox. Any other value leaves visibility as it was, and
        /// RefreshTables then fills neither list, so both grids end up empty.
        /// </summary>
        public void SetView(int mode, IList rows) {
            m_Mode=mode;
            m_Rows=rows;
            switch (m_Mode) {
                case 0:
                    gridOutput.Visible=true;
                    gridInput.Visible=false;
                break;
                case 1:
                    gridInput.Visible=true;
                    colAppliedInput.Visible=false;
                    gridOutput.Visible=false;
                break;
                case 2:
                    gridInput.Visible=true;
                    colAppliedInput.Visible=true;
                    gridOutput.Visible=false;
                break;
            }
            RefreshTables();
        }
        #endregion
        #region Selected
        private CDynamicProperties m_Selected;
        private bool m_IsModified=false;
        /// <summary>
        /// The getter returns the working object that the edits change, so callers read results
        /// from here after the dialog closes. The setter stores the result of GetAnotherExample
        /// rather than the given object, substitutes an empty CDynamicProperties for null, and
        /// clears the modified flag.
        /// </summary>
        public CDynamicProperties Selected {
            get {return m_Selected;}
            set {
                if (value!=null) m_Selected=value.GetAnotherExample() as CDynamicProperties;
                else m_Selected=new CDynamicProperties();
                m_IsModified=false;
            }
        }

        private void UpdateSelection() {
        }
        #endregion
        /// <summary>
        /// InitializeComponent must run before InitializeGridControl because the latter assigns
        /// columns to the grids the former creates. The tab color comes from
        /// ClientColors.c_MainColor, indexed by the color group's integer value.
        /// </summary>
        public DynamicPropertiesForm(EColorGroup cg)
        {
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();
            Tab.Caption=Lang.Get(m_LangPref+"header","Назначение свойств");
            m_ColorGroup=cg;
            Tab.BackColor=ClientColors.c_MainColor[(int)m_ColorGroup];
            BtnOk.UseColorGroup=true;
            BtnOk.ColorGroup=m_ColorGroup;
            BtnCancel.UseColorGroup=true;
            BtnCancel.ColorGroup=m_ColorGroup;
            gridInput.ColorGroup=m_ColorGroup;
            gridOutput.ColorGroup=m_ColorGroup;
            UpdateSizes();
        }
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null) components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout. Both grids occupy the same rectangle inside MainPanel, and SetView
        /// decides which of the two is visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridInput = new galriTra.Controls.lanvariaGridUI();
            this.gridOutput = new galriTra.Controls.lanvariaGridUI();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Size = new System.Drawing.Size(510, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(231, 323);
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(343, 323);
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(24, 299);
            this.BVL.Size = new System.Drawing.Size(501, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.gridOutput);
            this.MainPanel.Controls.Add(this.gridInput);
            this.MainPanel.Location = new System.Drawing.Point(0, 48);
            this.MainPanel.Size = new System.Drawing.Size(506, 275);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Size = new System.Drawing.Size(510, 393);
            // 
            // gridInput
            // 
            this.gridInput.AllowColumnResize = true;
            this.gridInput.AllowSort = true;
            this.gridInput.AllowToolTip = false;
            this.gridInput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridInput.BackColor = System.Drawing.Color.White;
            this.gridInput.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridInput.BorderWidth = 1;
            this.gridInput.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.gridInput.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridInput.DataSource = null;
            this.gridInput.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridInput.DisabledForeColor = System.Drawing.Color.Gray;
            this.gridInput.DrawLines = false;
            this.gridInput.FocusedColumn = null;
            this.gridInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.gridInput.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridInput.HeaderHeight = 22;
            this.gridInput.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.gridInput.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridInput.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridInput.LoadColumnWidthFromRegistry = true;
            this.gridInput.Location = new System.Drawing.Point(12, 12);
            this.gridInput.MultiSelect = false;
            this.gridInput.Name = "gridInput";
            this.gridInput.RowHeight = 20;
            this.gridInput.ScrollToFocusedRowAfterSort = true;
            this.gridInput.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.gridInput.Size = new System.Drawing.Size(482, 254);
            this.gridInput.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridInput.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridInput.SplitterWidth = 2;
            this.gridInput.TabIndex = 24;
            this.gridInput.TopPixel = 0;
            this.gridInput.TopRowIndex = 0;
            // 
            // gridOutput
            // 
            this.gridOutput.AllowColumnResize = true;
            this.gridOutput.AllowSort = true;
            this.gridOutput.AllowToolTip = false;
            this.gridOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridOutput.BackColor = System.Drawing.Color.White;
            this.gridOutput.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridOutput.BorderWidth = 1;
            this.gridOutput.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.gridOutput.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridOutput.DataSource = null;
            this.gridOutput.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridOutput.DisabledForeColor = System.Drawing.Color.Gray;
            this.gridOutput.DrawLines = false;
            this.gridOutput.FocusedColumn = null;
            this.gridOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.gridOutput.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridOutput.HeaderHeight = 22;
            this.gridOutput.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.gridOutput.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridOutput.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridOutput.LoadColumnWidthFromRegistry = true;
            this.gridOutput.Location = new System.Drawing.Point(12, 12);
            this.gridOutput.MultiSelect = false;
            this.gridOutput.Name = "gridOutput";
            this.gridOutput.RowHeight = 20;
            this.gridOutput.ScrollToFocusedRowAfterSort = true;
            this.gridOutput.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.gridOutput.Size = new System.Drawing.Size(482, 254);
            this.gridOutput.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridOutput.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridOutput.SplitterWidth = 2;
            this.gridOutput.TabIndex = 25;
            this.gridOutput.TopPixel = 0;
            this.gridOutput.TopRowIndex = 0;
            // 
            // DynamicPropertiesForm
            // 
            this.ClientSize = new System.Drawing.Size(510, 393);
            this.Name = "DynamicPropertiesForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private void SetLanguage() {
        }
        /// <summary>
        /// Builds the editors and columns for both grids. Every FieldName must match a GridFields
        /// property name. The value columns start with the button editor, which the input grid's
        /// handlers swap for the combo on fixed-list rows. colTypeInput is created but left out of
        /// the Columns array, so the type is not shown.
        /// </summary>
        private void InitializeGridControl() {
            btnEditInput=new ORepositoryItemButtonEdit();
            btnEditInput.ButtonPressed+=new ButtonPressedEventHandler(btnEditInput_ButtonPressed);
            cbxEditInput=new ORepositoryItemComboBox();
            chEditInput=new ORepositoryItemCheckEdit();

            // Hidden column that keeps paramKey on the row; parameter records are matched by this
            // key throughout the form.
            colKeyInput=new CDataColumn(); 
            colKeyInput.Caption="#Id";
            colKeyInput.FieldName="paramKey";
            colKeyInput.Name="paramKeyInput";
            colKeyInput.Visible=false;

            colIdxInput=new CDataColumn(); 
            colIdxInput.Caption="#№";
            colIdxInput.FieldName="paramIdx";
            colIdxInput.Name="paramIdxInput";
            colIdxInput.Width=24;

            colNameInput=new CDataColumn(); 
            colNameInput.Caption="#Название";
            colNameInput.FieldName="paramName";
            colNameInput.Name="paramNameInput";
            colNameInput.Width=111;

            colTypeInput=new CDataColumn(); 
            colTypeInput.Caption="#Тип";
            colTypeInput.FieldName="paramTypeStr";
            colTypeInput.Name="paramTypeInput";
            colTypeInput.Width=68;
            colTypeInput.Visible=false;

            colDescriptionInput=new CDataColumn(); 
            colDescriptionInput.Caption="#Описание";
            colDescriptionInput.FieldName="paramDescription";
            colDescriptionInput.Name="paramDescriptionInput";
            colDescriptionInput.Width=163;

            // Checkbox column bound to paramApplied. SetView shows it only in mode 2, and toggling
            // it reaches m_Selected through gridInput_RowUpdated.
            colAppliedInput=new CDataColumn();
            colAppliedInput.Caption=""; 
            colAppliedInput.ColumnEdit=chEditInput;
            colAppliedInput.HideEditor=false;
            colAppliedInput.FieldName="paramApplied";
            colAppliedInput.Name="paramAppliedInput";
            colAppliedInput.Width=24;

            colValueInput=new CDataColumn();
            colValueInput.Caption="#Значение"; 
            colValueInput.ColumnEdit=btnEditInput;
            colValueInput.HideEditor=true;
            colValueInput.FieldName="paramValue";
            colValueInput.Name="paramValueInput";
            colValueInput.Width=120;

            // ShowingEditor and FocusedRowChanged pick the value editor from the row's type, and
            // HiddenEditor resets it. CustomUnboundColumnData turns a combo choice into a stored
            // constant, and RowUpdated copies the Applied flag into m_Selected.
            gridInput.FocusedRowChanged+=new OGrid2.FocusedRowChangedEventHandler(gridInput_SelectedIndexChanged);
            gridInput.ShowingEditor+=new CancelEventHandler(gridInput_ShowingEditor);
            gridInput.HiddenEditor+=new EventHandler(gridInput_HiddenEditor);
            gridInput.CustomUnboundColumnData+=new OGrid2.CustomColumnDataEventHandler(gridInput_CustomUnboundColumnData);
            gridInput.MouseDown+=new MouseEventHandler(gridInput_MouseDown);
            gridInput.RowUpdated+=new OGrid2.RowObjectEventHandler(gridInput_RowUpdated);
            gridInput.Columns=new OGrid2.CDataColumn[] {colKeyInput, colIdxInput, colNameInput, colDescriptionInput,colAppliedInput, colValueInput };
            // Rows start sorted by parameter number ascending, which is the order they appear in
            // m_Rows.
            gridInput.SortColumn(colIdxInput,true);

            // The output grid has only a button editor and no Applied column; its values are
            // always chosen through the variable dialog.
            btnEditOutput=new ORepositoryItemButtonEdit();
            btnEditOutput.ButtonPressed+=new ButtonPressedEventHandler(btnEditOutput_ButtonPressed);

            colKeyOutput=new CDataColumn(); 
            colKeyOutput.Caption="#Id";
            colKeyOutput.FieldName="paramKey";
            colKeyOutput.Name="paramKeyOutput";
            colKeyOutput.Visible=false;

            colIdxOutput=new CDataColumn(); 
            colIdxOutput.Caption="#№";
            colIdxOutput.FieldName="paramIdx";
            colIdxOutput.Name="paramIdxOutput";
            colIdxOutput.Width=24;

            colNameOutput=new CDataColumn(); 
            colNameOutput.Caption="#Название";
            colNameOutput.FieldName="paramName";
            colNameOutput.Name="paramNameOutput";
            colNameOutput.Width=111;

            colTypeOutput=new CDataColumn(); 
            colTypeOutput.Caption="#Тип";
            colTypeOutput.FieldName="paramTypeStr";
            colTypeOutput.Name="paramTypeOutput";
            colTypeOutput.Width=68;
            colTypeOutput.Visible=false;

            colDescriptionOutput=new CDataColumn(); 
            colDescriptionOutput.Caption="#Описание";
            colDescriptionOutput.FieldName="paramDescription";
            colDescriptionOutput.Name="paramDescriptionOutput";
            colDescriptionOutput.Width=163;

            colValueOutput=new CDataColumn(); 
            colValueOutput.Caption="#Значение";
            colValueOutput.FieldName="paramValue";
            colValueOutput.Name="paramValueOutput";
            colValueOutput.ColumnEdit=btnEditOutput;
            colValueOutput.HideEditor=true;
            colValueOutput.Width=120;

            gridOutput.MouseDown+=new MouseEventHandler(gridOutput_MouseDown);
            gridOutput.Columns=new OGrid2.CDataColumn[] {colKeyOutput, colIdxOutput, colNameOutput, colDescriptionOutput, colValueOutput };
            gridOutput.SortColumn(colIdxOutput,true);
       }

        #region GridInput
        /// <summary>
        /// Runs just before the value editor opens. For fixed-list rows it refills the combo from
        /// the row's own choice lists every time, so items from another row never carry over. For
        /// example, FixedTypeStr {"Yes","No"} with FixedTypeId {"1","0"} gives two items that show
        /// Yes and No and carry 1 and 0. A type with no case here leaves the current editor
        /// unchanged.
        /// </summary>
        private void gridInput_ShowingEditor(object sender, CancelEventArgs e) {
            GridFields rt=(GridFields)gridInput.GetRow(gridInput.FocusedRowHandle);
            switch (rt.paramType) {
                case EPluginInputParamType.Argument:
                case EPluginInputParamType.DateTime:
                case EPluginInputParamType.Int:
                case EPluginInputParamType.String:
                case EPluginInputParamType.Table:
                case EPluginInputParamType.TableQuery:
                    colValueInput.ColumnEdit=btnEditInput;
                    break;
                case EPluginInputParamType.FixedList:
                    cbxEditInput.Properties.Items.Clear();
                    for (int i=0; i<rt.FixedTypeStr.Count; i++) {
                        StrAndId SAI=new StrAndId(rt.FixedTypeStr[i],rt.FixedTypeId[i]);
                        cbxEditInput.Properties.Items.Add(SAI);
                    }
                    colValueInput.ColumnEdit=cbxEditInput;
               break;
            }
        }
        /// <summary>
        /// Restores the button editor after any edit ends, so the next row starts from the default
        /// until its own type is checked.
        /// </summary>
        private void gridInput_HiddenEditor(object sender, EventArgs e) {
            colValueInput.ColumnEdit=btnEditInput;
        }
        /// <summary>
        /// Chooses the editor the same way as gridInput_ShowingEditor but does not fill the combo
        /// items; that happens only when the editor actually opens.
        /// </summary>
        private void gridInput_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
        {
            GridFields rt=(GridFields)gridInput.GetRow(gridInput.FocusedRowHandle);
            switch (rt.paramType) {
                case EPluginInputParamType.Argument:
                case EPluginInputParamType.DateTime:
                case EPluginInputParamType.Int:
                case EPluginInputParamType.String:
                case EPluginInputParamType.Table:
                case EPluginInputParamType.TableQuery:
                    colValueInput.ColumnEdit=btnEditInput;
                    break;
                case EPluginInputParamType.FixedList:
                    colValueInput.ColumnEdit=cbxEditInput;
               break;
            }
            
        }
        /// <summary>
        /// Acts only when the grid writes a StrAndId into the value column. The id is stored as a
        /// constant argument through UpdateComboValue, and the cell value is then replaced by the
        /// display text, so paramValue holds text rather than the item object.
        /// </summary>
        private void gridInput_CustomUnboundColumnData(object sender, OGrid2.CustomColumnDataEventArgs e){
            if ((e.Column==colValueInput)&&(e.IsSetData)&&(e.Value is StrAndId)) {
                StrAndId so=e.Value as StrAndId;
                UpdateComboValue(so);
                e.Value=so.Str;
            }
        }
        /// <summary>
        /// Argument, DateTime, Int and String rows open the argument chooser with a variable-type
        /// filter, and an Argument row is filtered to TableQuery variables. FixedList, Table and
        /// TableQuery rows fall through the switch, so the button does nothing for them.
        /// </summary>
        private void btnEditInput_ButtonPressed(object sender, ButtonPressedEventArgs e) {
            GridFields rt=(GridFields)gridInput.GetRow(gridInput.FocusedRowHandle);
            EVarType vt;
            switch (rt.paramType) {
                case EPluginInputParamType.Argument:
                    vt=EVarType.TableQuery;
                    ShowArgument(vt);
                break;
                case EPluginInputParamType.DateTime:
                    vt=EVarType.DateTime;
                    ShowArgument(vt);
                break;
                case EPluginInputParamType.Int:
                    vt=EVarType.Int;
                    ShowArgument(vt);
                break;
                case EPluginInputParamType.String:
                    vt=EVarType.String;
                    ShowArgument(vt);
                break;
            }
        }
        /// <summary>
        /// Returns early when no valid row is focused. The current stored value for the row's key
        /// is preselected in the chooser. On confirmation the grid cell text and the stored
        /// parameter are both replaced, and any exception is only logged.
        /// </summary>
        private void ShowArgument(EVarType vt) {
            int Idx=gridInput.FocusedRowHandle;
            if (!gridInput.IsValidRowHandle(Idx)) return;
            GridFields rt=(GridFields)gridInput.GetRow(Idx);

            ArgumentForm af=new ArgumentForm(m_ColorGroup);
            af.Caption=Lang.Get(m_LangPref+"argumentchoice","Выбор аргумента");
            af.ScriptType=EScriptType.Incall;
            af.allowarg=EArgumentType.All;
            af.allowvar=vt;
            af.ScriptH=m_ScriptH;

            // A stored value that is not a CArgument gives no preselection, the same as having no
            // stored parameter.
            CPluginModuleParam smp=m_Selected.Input.GetByKey(rt.paramKey);
            CArgument ca=null;
            if (smp!=null) ca=smp.Value as CArgument;
            else ca=null;

            af.SelectedArgument=ca;
            af.PrepareShowing();
            af.ShowDialog(this);
            if (af.IsSelected) {
                try {
                    CArgument a=af.SelectedArgument;
                    rt.paramValue=a.ToString();
                    btnEditInput.Value=a.ToString();

                    // Removing by key before adding keeps a single entry per key in Input. The new
                    // record is built from the row's own type and extra definition.
                    m_Selected.Input.RemoveByKey(rt.paramKey);
                    smp=new CPluginModuleParam();
                    smp.Key=rt.paramKey;
                    smp.Type=(int)rt.paramType;
                    smp.Direction=(int)EPluginParamDirection.Input;
                    smp.ExtraDefinition=rt.paramExtraDefinition;
                    smp.Value=a;

                    m_Selected.Input.Add(smp);

                    // m_IsModified is set from this edit alone: it is true only when the chosen
                    // argument does not Equal the previous one.
                    m_IsModified=(!a.Equals(ca));
                } catch (Exception err) {
                    ClientStatic.Log(err);
                }
            }
        }
        /// <summary>
        /// Fires when a row edit is committed, which includes toggling the Applied checkbox. An
        /// existing record only gets its Applied flag updated. A missing one is created with a null
        /// value so that the Applied choice is still kept for that key.
        /// </summary>
        private void gridInput_RowUpdated(object sender, OGrid2.RowObjectEventArgs e) {
            GridFields rt=(GridFields)e.Row;
            CPluginModuleParam smp=m_Selected.Input.GetByKey(rt.paramKey);
            if (smp!=null) {
                smp.Applied=rt.paramApplied;
            } else {
                smp=new CPluginModuleParam();
                smp.Key=rt.paramKey;
                smp.Applied=rt.paramApplied;
                smp.Type=(int)rt.paramType;
                smp.Direction=(int)EPluginParamDirection.Input;
                smp.ExtraDefinition=rt.paramExtraDefinition;
                smp.Value=null;

                m_Selected.Input.Add(smp);
            }

        }
        #endregion
        #region GridOutput
        /// <summary>
        /// Clicking a description cell shows the full description as an info notification. The
        /// popup shown last by either grid is hidden first, through the shared m_DescriptionId. The
        /// hit test uses the current mouse position converted to grid coordinates, not the event
        /// arguments.
        /// </summary>
        private void gridInput_MouseDown(object sender, MouseEventArgs e)
        {
            Point p=gridInput.PointToClient(Control.MousePosition);

            OGrid2.GridHitInfo hi=gridInput.CalcHitInfo(p);
            if ((hi.InRow)&&(gridInput.FocusedRowHandle>=0)&&(hi.Column==colDescriptionInput)) {
                GridFields rf=(GridFields)gridInput.GetRow(gridInput.FocusedRowHandle);
                ClientStatic.Notify.Hide(m_DescriptionId);
                m_DescriptionId=ClientStatic.Notify.ShowInfo(rf.paramDescription);
            }
        }
        /// <summary>
        /// Id of the description notification shown last; it starts as Guid.Empty and is shared by
        /// both grids' mouse handlers.
        /// </summary>
        private Guid m_DescriptionId=Guid.Empty;
        #endregion
        #region GridG
        /// <summary>
        /// Stores a fixed-list choice as a constant string argument holding the item's Id,
        /// replacing any record under the focused row's key. Choosing ("Yes","1"), for instance,
        /// stores a ConstantValue String argument with value "1" while the cell shows "Yes". Unlike
        /// ShowArgument, this always marks the form modified.
        /// </summary>
        private void UpdateComboValue(StrAndId obj) {
            if (obj==null) return;
            string s=obj.Id;
            GridFields rt=(GridFields)gridInput.GetRow(gridInput.FocusedRowHandle);

            CArgument ca=new CArgument();
            ca.ArgType=EArgumentType.ConstantValue;
            ca.VarType=EVarType.String;
            ca.Value=s;

            CPluginModuleParam smp=new CPluginModuleParam();
            smp.Key=rt.paramKey;
            smp.Type=(int)rt.paramType;
            smp.Direction=(int)EPluginParamDirection.Input;
            smp.ExtraDefinition=rt.paramExtraDefinition;
            smp.Value=ca;
            
            m_Selected.Input.RemoveByKey(smp.Key);
            m_Selected.Input.Add(smp);
            
            m_IsModified=true;
        }
        #endregion
        #region Output
        /// <summary>
        /// The chooser is limited to Variable arguments of TableQuery type, and any stored variable
        /// is preselected wrapped in a CArgument. Only a confirmed Variable result is stored; other
        /// argument types change nothing. The cell shows the variable's text, or empty when it is
        /// null. Modification is judged by reference identity of the variable.
        /// </summary>
        private void btnEditOutput_ButtonPressed(object sender, ButtonPressedEventArgs e) {
            int Idx=gridOutput.FocusedRowHandle;
            if (!gridOutput.IsValidRowHandle(Idx)) return;
            GridFields rt=(GridFields)gridOutput.GetRow(Idx);

            ArgumentForm af=new ArgumentForm(m_ColorGroup);
            af.Caption=Lang.Get(m_LangPref+"variablechoice","Выбор переменной");
            af.ScriptType=EScriptType.Incall;
            af.allowarg=EArgumentType.Variable;
            af.allowvar=EVarType.TableQuery;
            af.ScriptH=m_ScriptH;

            CPluginModuleParam smp=m_Selected.Output.GetByKey(rt.paramKey);
            CVariable cv=null;
            if (smp!=null) {
                cv=smp.Value as CVariable;
                CArgument ca=new CArgument();
                ca.ArgType=EArgumentType.Variable;
                ca.Variable=cv;

                af.SelectedArgument=ca;
            } else af.SelectedArgument=null;

            af.PrepareShowing();
            af.ShowDialog(this);
            if (af.IsSelected) {
                try {
                    CArgument a=af.SelectedArgument;
                    if (a.ArgType==EArgumentType.Variable) {
                        rt.paramValue=(a.Variable!=null)?a.Variable.ToString():"";
                        btnEditOutput.Value=a.ToString();
                        m_Selected.Output.RemoveByKey(rt.paramKey);
                        smp=new CPluginModuleParam();
                        smp.Key=rt.paramKey;
                        smp.Type=(int)rt.paramType;
                        smp.Direction=(int)EPluginParamDirection.Output;
                        smp.ExtraDefinition=rt.paramExtraDefinition;
                        smp.Value=a.Variable;

                        m_Selected.Output.Add(smp);

                        m_IsModified=(!Object.ReferenceEquals(cv,a.Variable));
                    }
                } catch (Exception err) {
                    ClientStatic.Log(err);
                }
            }
        }
        /// <summary>
        /// Same description popup as gridInput_MouseDown, but for the output grid's description
        /// column.
        /// </summary>
        private void gridOutput_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point p=gridOutput.PointToClient(Control.MousePosition);
            OGrid2.GridHitInfo hi=gridOutput.CalcHitInfo(p);
            if ((hi.InRow)&&(gridOutput.FocusedRowHandle>=0)&&(hi.Column==colDescriptionOutput)) {
                GridFields rf=(GridFields)gridOutput.GetRow(gridOutput.FocusedRowHandle);
                ClientStatic.Notify.Hide(m_DescriptionId);
                m_DescriptionId=ClientStatic.Notify.ShowInfo(rf.paramDescription);
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds both grids from m_Rows and m_Selected. Numbering runs over parsed rows, and a
        /// rejected duplicate still takes a number, so keys a, b, a, c get 1, 2, 3 and 4, and the
        /// second a is dropped with a warning, leaving a gap at 3. Any exception is logged and
        /// reported as a warning; the grids are then left cleared because ClearGrids has already
        /// run.
        /// </summary>
        private void RefreshTables() {
            try {
                ClearGrids();
 
                ArrayList alinput=new ArrayList();
                ArrayList aloutput=new ArrayList();

                // Pruning runs before the rows are built, so values stored under keys absent from
                // m_Rows are removed from m_Selected and never reach the grid.
                FilterValueByExistingKeys();
            
                int Idx=0;
                switch (m_Mode) {
                    case 1:
                    case 2: {
                        // Tracks keys already added. The first row with a key wins, and each later
                        // row with the same key triggers a warning naming the row and its key.
                        Hashtable existkeys=new Hashtable();
                        if (m_Rows!=null) for (int i=0; i<m_Rows.Count; i++) {
                            Hashtable ht=m_Rows[i] as Hashtable;
                            GridFields rt=new GridFields();
                            rt.paramIdx=Idx+1;
                            rt.paramApplied=true;
                            if (ParseRow(ht,rt)) {
                                Idx++;
                                CPluginModuleParam smp=m_Selected.Input.GetByKey(rt.paramKey);
                                if (smp!=null) {
                                    // A fixed-list row does not take its text from the stored
                                    // value, so its cell stays empty after a refresh even when an
                                    // id is stored for the key.
                                    if (rt.paramType!=EPluginInputParamType.FixedList) {
                                        rt.paramValue=(smp.Value==null)?"":smp.Value.ToString();
                                    }
                                    rt.paramApplied=smp.Applied;
                                }

                                if (!existkeys.Contains(rt.paramKey)) {
                                    alinput.Add(rt);
                                    existkeys[rt.paramKey]=true;
                                } else {
                                    string nd=Lang.Get(m_LangPref+"notify.keydublicate","Элемент \"{0}\" не добавлен.\nПовторяется ключ \"{1}\"");
                                    nd=string.Format(nd,rt.paramName,rt.paramKey);
                                    ClientStatic.Notify.ShowWarning(nd);
                                }
                            }
                        }
                    }
                    break;
                    // Output mode follows the same steps against m_Selected.Output. The Applied
                    // flag is copied too, although the output grid has no column for it.
                    case 0: {
                        Hashtable existkeys=new Hashtable();
                        if (m_Rows!=null) for (int i=0; i<m_Rows.Count; i++) {
                            Hashtable ht=m_Rows[i] as Hashtable;
                            GridFields rt=new GridFields();
                            rt.paramIdx=Idx+1;
                            rt.paramApplied=true;
                            if (ParseRow(ht,rt)) {
                                Idx++;
                                CPluginModuleParam smp=m_Selected.Output.GetByKey(rt.paramKey);
                                if (smp!=null) {
                                    rt.paramValue=(smp.Value==null)?"":smp.Value.ToString();
                                    rt.paramApplied=smp.Applied;
                                }

                                if (!existkeys.Contains(rt.paramKey)) {
                                    aloutput.Add(rt);
                                    existkeys[rt.paramKey]=true;
                                } else {
                                    string nd=Lang.Get(m_LangPref+"notify.keydublicate","Элемент \"{0}\" не добавлен.\nПовторяется ключ \"{1}\"");
                                    nd=string.Format(nd,rt.paramName,rt.paramKey);
                                    ClientStatic.Notify.ShowWarning(nd);
                                }
                            }
                        }
                    }
                    break;
                }
                SetupGrids(alinput,aloutput);
            } catch (Exception err) {
                ClientStatic.Log(err);
                string nd=Lang.Get(m_LangPref+"notify.propviewerror","Ошибка при отображении свойств");
                ClientStatic.Notify.ShowWarning(nd);
            }
        }
        /// <summary>
        /// Removes every stored Input and Output parameter whose key is not the "key" of some row;
        /// a row without a key counts as the empty key. For example, rows with keys {a, b} and
        /// stored Input {a, x} leave only a. Both loops run backward so that RemoveAt does not
        /// shift entries still to be visited.
        /// </summary>
        private void FilterValueByExistingKeys() {
            Hashtable ht=new Hashtable();
            for (int i=0; i<m_Rows.Count; i++) {
                Hashtable row=m_Rows[i] as Hashtable;
                string key=Utils.IsNullString(row["key"],"");
                ht[key]=row;
            }
            for (int i=m_Selected.Input.Count-1; i>=0; i--) {
                CPluginModuleParam smp=m_Selected.Input[i];
                if (!ht.Contains(smp.Key)) {
                    m_Selected.Input.RemoveAt(i);
                }
            }
            for (int i=m_Selected.Output.Count-1; i>=0; i--) {
                CPluginModuleParam smp=m_Selected.Output[i];
                if (!ht.Contains(smp.Key)) {
                    m_Selected.Output.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Fills a row from one parameter Hashtable. "type" is first read as an integer. When that
        /// gives NotDefined, it is read as a text code instead, with "arg" passed as the default.
        /// An unrecognized code leaves the type NotDefined, and Table and TableQuery have no text
        /// code. The method returns true in every path, so the caller counts every row.
        /// </summary>
        private bool ParseRow(Hashtable prophash, GridFields elt) {
            elt.paramKey=Utils.IsNullString(prophash["key"],"");
            elt.paramName=Utils.IsNullString(prophash["name"],"–");
            elt.paramType=(EPluginInputParamType)Utils.IsNullInt(prophash["type"],0);
            if (elt.paramType==EPluginInputParamType.NotDefined) {
                string at=Utils.IsNullString(prophash["type"],"arg");
                switch (at) {
                    case "arg": elt.paramType=EPluginInputParamType.Argument; break;
                    case "int": elt.paramType=EPluginInputParamType.Int; break;
                    case "string": elt.paramType=EPluginInputParamType.String; break;
                    case "dt": elt.paramType=EPluginInputParamType.DateTime; break;
                    case "fixedlist": elt.paramType=EPluginInputParamType.FixedList; break;
                }
            }

            elt.paramDescription=Utils.IsNullString(prophash["descr"],"");
            elt.paramExtraDefinition="";
            return true;
        }
        /// <summary>
        /// Detaches both data sources inside a BeginDataUpdate/EndDataUpdate pair. The finally
        /// block ends the update even if detaching throws, so neither grid is left mid-update.
        /// </summary>
        private void ClearGrids() {
            gridInput.BeginDataUpdate();
            gridOutput.BeginDataUpdate();
            try {
                gridInput.DataSource=null;
                gridOutput.DataSource=null;
            } catch (Exception err) {
                ClientStatic.Log(err);
            } finally {
                gridInput.EndDataUpdate();
                gridOutput.EndDataUpdate();
            }
        }
        /// <summary>
        /// Binds the freshly built lists inside the same update pairing as ClearGrids. In any one
        /// mode only one list has rows, so the hidden grid is bound to an empty list.
        /// </summary>
        private void SetupGrids(ArrayList alinput,ArrayList aloutput) {
            gridInput.BeginDataUpdate();
            gridOutput.BeginDataUpdate();
            try {
                gridInput.DataSource=alinput;
                gridOutput.DataSource=aloutput;

            } catch (Exception err) {
                ClientStatic.Log(err);
            } finally {
                gridInput.EndDataUpdate();
                gridOutput.EndDataUpdate();
            }
        }
    }
}
