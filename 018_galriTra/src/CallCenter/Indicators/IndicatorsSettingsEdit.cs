/*
 * Edits an SQL-based cube indicator: the user writes a query, runs a server check on it, and gives
 * each result column a role (group, value, interval, interval label, or not shown) with an
 * optional description. ClientShow calls RefreshData, which loads the stored SQL into the editor,
 * forces a fresh check through CompileProc and then marks the stored field names on the resulting
 * grid rows. ApplyChanges writes the SQL text and the chosen roles back into the indicator
 * parameters. The shared state is tableColumns, the lowercase result column names in the same
 * order as the grid rows, and the Compiled flag on the parameters, which SetCompiled keeps in step
 * with the editor's background colour. Save and Cancel reach the host only through the SaveClick
 * and CancelClick events.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.CallCenter.Indicators
{
    /// <summary>
    /// Host-facing panel: the host assigns CubeIndicator, calls ClientShow to load it, and calls
    /// ApplyChanges to write edits back; keys from the main form arrive through
    /// KeyDownFromMainForm.
    /// </summary>
    public class IndicatorsSettingsEdit : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
    {
        private lanvariaLabel lblSqlQuery;
        private lanvariaLabel lblMapping;
        private lanvariaButtonBar buttonBar;
        private lanvariaButton btnRunSQL;
        private lanvariaBevel bvl2;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Holds the query text; any edit in it marks the parameters as not compiled through
        /// mmeSQL_EditValueChanged.
        /// </summary>
        private lanvariaSqlTextEditor mmeSQL;

        /// <summary>
        /// Indicator being edited; while it is null, RefreshData and ApplyChanges do nothing and
        /// running the query is refused.
        /// </summary>
        private lanvaria.Objects.CCubeIndicator m_CubeIndicator = null;
        /// <summary>
        /// Plain pass-through: setting it does not reload the view, the next ClientShow does.
        /// </summary>
        public lanvaria.Objects.CCubeIndicator CubeIndicator
        {
            get { return m_CubeIndicator; }
            set { m_CubeIndicator = value; }
        }

        /// <summary>
        /// Its DataSource is a list of CAssignmentRow, one per result column of the last successful
        /// check.
        /// </summary>
        galriTra.Controls.lanvariaGridUI gridItems;
        /// <summary>
        /// Backing delegate invoked by the button bar for Tag 1; it receives null sender and null
        /// args.
        /// </summary>
        event EventHandler m_SaveClick;
        public event EventHandler SaveClick
        {
            add { m_SaveClick = (EventHandler)Delegate.Combine(m_SaveClick, value); }
            remove { m_SaveClick = (EventHandler)Delegate.Remove(m_SaveClick, value); }
        }
        /// <summary>
        /// Backing delegate invoked for Tag 2 (Esc); it receives null sender and null args.
        /// </summary>
        event EventHandler m_CancelClick;
		public event EventHandler CancelClick
        {
            add { m_CancelClick = (EventHandler)Delegate.Combine(m_CancelClick, value); }
            remove { m_CancelClick = (EventHandler)Delegate.Remove(m_CancelClick, value); }
        }

        galriTra.Controls.OGrid2.CDataColumn colFieldName;
        galriTra.Controls.OGrid2.CDataColumn colViewType;
        galriTra.Controls.OGrid2.CDataColumn colDescription;

        /// <summary>
        /// txtEdit edits Description; cbxEdit edits AssignType, and its items are rebuilt each time
        /// the editor opens.
        /// </summary>
        ORepositoryItemTextBox txtEdit;
        ORepositoryItemComboBox cbxEdit;

        /// <summary>
        /// True while a grid cell editor is open, so Escape closes that editor instead of reaching
        /// the Cancel button.
        /// </summary>
        private bool m_ShownCellEditor = false;

        #region Цветовые схемы
        /// <summary>
        /// Single colour group applied in the constructor to every themed control; ClientColors
        /// arrays are indexed by its int value.
        /// </summary>
        private galriTra.Controls.EColorGroup m_ColorGroup = EColorGroup.Gray;
        #endregion Цветовые схемы

        #region Перечисляемые типы
        /// <summary>
        /// Role a result column can take; None means the column is not shown.
        /// </summary>
        public enum EAssignType
        {
            None,
            Group,
            Value,
            Interval,
            Time
        }
        #endregion Перечисляемые типы

        #region Классы-обертки для перечислений
        /// <summary>
        /// One grid row per result column: Name is the column name, AssignType its role,
        /// Description the text kept for Group and Value roles.
        /// </summary>
        public class CAssignmentRow
        {
            public CAssignmentRow()
			{

			}
            private string m_Name = "";
            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }
            private string m_Description = "";
            public string Description
            {
                get { return m_Description; }
                set { m_Description = value; }
            }

            /// <summary>
            /// Each row owns its own CAssignType instance; the setter below copies the enum into it
            /// instead of replacing the reference.
            /// </summary>
            private galriTra.CallCenter.Indicators.IndicatorsSettingsEdit.CAssignType m_AssignType = new CAssignType();
            public galriTra.CallCenter.Indicators.IndicatorsSettingsEdit.CAssignType AssignType
            {
                get { return m_AssignType; }
                // Copies only the enum value; the description survives for Group and Value and is
                // cleared for every other role, matching ApplyChanges, which reads descriptions
                // only for those two.
                set
                {
                    m_AssignType.AssignType = value.AssignType;
                    switch (value.AssignType)
                    {
                        case EAssignType.None:
                            m_Description = "";
                            break;
                        case EAssignType.Group:
                        case EAssignType.Value:
                            break;
                        case EAssignType.Interval:
                            m_Description = "";
                            break;
                        case EAssignType.Time:
                            m_Description = "";
                            break;
                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// Необходим для корректного обновления грида (FieldName = Name).
            /// </summary>
            public override bool Equals(object obj)
            {
                // Rows compare by Name alone with ordinal string equality, so CompileProc's
                // IndexOf finds the old row for a column that reappears, e.g. "Calls" matches
                // "Calls" but not "calls".
                return obj as CAssignmentRow != null && m_Name.Equals((obj as CAssignmentRow).m_Name);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Wraps EAssignType for the combo box and grid cell; ToString returns the localized role
        /// name.
        /// </summary>
        public class CAssignType
        {
		    public CAssignType() : this(EAssignType.None)
			{
				
			}

            /// <summary>
            /// Cached display name, recomputed each time AssignType is set.
            /// </summary>
            private string m_AssignTypeName = "";
            public CAssignType(EAssignType assignType)
            {
                AssignType = assignType;
            }

            private EAssignType m_AssignType;

            public EAssignType AssignType
            {
                get { return m_AssignType; }
                set 
                { 
                    m_AssignType = value;
                    m_AssignTypeName = SetName();
                }
            }

            public override string ToString()
            {
                return m_AssignTypeName;
            }

            /// <summary>
            /// Looks up the localized role name under the prefix plus the role key; an unlisted
            /// enum value yields an empty name.
            /// </summary>
            private string SetName()
            {
                string lang_pref = "cli.modules.cc.indicators.assigntypes.";
                switch (m_AssignType)
                {
                    case EAssignType.None:
                        return lanvaria.Objects.Lang.Get(lang_pref + "none", "Не отображается");
                    case EAssignType.Group:
                        return lanvaria.Objects.Lang.Get(lang_pref + "group", "Группировка");
                    case EAssignType.Value:
                        return lanvaria.Objects.Lang.Get(lang_pref + "value", "Значение");
                    case EAssignType.Interval:
                        return lanvaria.Objects.Lang.Get(lang_pref + "interval", "Интервал");
                    case EAssignType.Time:
                        return lanvaria.Objects.Lang.Get(lang_pref + "time", "Подпись интервала");
                    default:
                        return "";
                }
            }
            /// <summary>
            /// Compares by enum value, so separate instances with the same role are equal, which
            /// lets a grid value match a combo item.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj as CAssignType != null && m_AssignType.Equals((obj as CAssignType).m_AssignType);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        #endregion Классы-обертки для перечислений

        /// <summary>
        /// Lowercase column names of the last successful check, in result order; index i is the
        /// column shown in grid row i, which RefreshData relies on.
        /// </summary>
        ArrayList tableColumns = new ArrayList();


        #region Текстовые ресурсы

        /// <summary>
        /// Prefix for this panel's localization keys.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.indicators.";
        #endregion Текстовые ресурсы


        /// <summary>
        /// InitializeGridControl must run before SetLanguage, because SetLanguage sets captions on
        /// the column objects it creates.
        /// </summary>
        public IndicatorsSettingsEdit()
        {
            InitializeComponent();
            InitializeGridControl();

            SetLanguage();

            string s = "";
            s = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
            // Tags 1 and 2 are the values switched on in buttonBar_OnButtonPressed; F2 and Escape
            // are the shortcuts.
            buttonBar.RightButtons.Add(new ButtonProperty(s, "F2", Keys.F2, 1));
            s = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            buttonBar.RightButtons.Add(new ButtonProperty(s, "Esc", Keys.Escape, 2));
            buttonBar.ColorGroup = m_ColorGroup;

            bvl2.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            btnRunSQL.UseColorGroup = true;
            btnRunSQL.ColorGroup = m_ColorGroup;

            mmeSQL.BackColor = Color.White;
            mmeSQL.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            mmeSQL.DisabledBackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
            mmeSQL.DisabledBorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            gridItems.ColorGroup = m_ColorGroup;

            cbxEdit.UseColorGroup = true;
            cbxEdit.ColorGroup = m_ColorGroup;

            txtEdit.ColorGroup = m_ColorGroup;

            // Initial list holds all five roles; gridItems_ShowingEditor replaces it with only the
            // roles still free.
            cbxEdit.Properties.Items.Clear();
            cbxEdit.Properties.Items.Add(new CAssignType());
            cbxEdit.Properties.Items.Add(new CAssignType(EAssignType.Group));
            cbxEdit.Properties.Items.Add(new CAssignType(EAssignType.Interval));
            cbxEdit.Properties.Items.Add(new CAssignType(EAssignType.Time));
            cbxEdit.Properties.Items.Add(new CAssignType(EAssignType.Value));
        }

        private void InitializeGridControl()
        {
            txtEdit = new ORepositoryItemTextBox();
            cbxEdit = new ORepositoryItemComboBox();
            // Hides the text part so a role can only be picked from the list.
            cbxEdit.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            cbxEdit.EditValueChanged += new EventHandler(cbxEdit_EditValueChanged);

            // The '#' captions are overwritten with localized text by SetLanguage; FieldName
            // values bind to CAssignmentRow properties.
            colFieldName = new CDataColumn();
            colFieldName.Caption = "#Столбец";
            colFieldName.FieldName = "Name";
            colFieldName.HighLighted = true;
            colViewType = new CDataColumn();
            colViewType.Caption = "#Тип";
            colViewType.FieldName = "AssignType";
            colViewType.ColumnEdit = cbxEdit;
            colDescription = new CDataColumn();
            colDescription.Caption = "#Описание";
            colDescription.FieldName = "Description";
            colDescription.ColumnEdit = txtEdit;

            // Sorting stays off so row positions keep matching tableColumns positions.
            gridItems.AllowSort = false;
            gridItems.Columns = new CDataColumn[] { colFieldName, colViewType, colDescription };
            gridItems.ResetSort();

            gridItems.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(gridItems_CustomDrawCell);

            // These three handlers limit which cells can be edited and track whether an editor is
            // open.
            gridItems.ShowingEditor += new CancelEventHandler(gridItems_ShowingEditor);
            gridItems.ShownEditor += new EventHandler(gridItems_ShownEditor);
            gridItems.HiddenEditor += new EventHandler(gridItems_HiddenEditor);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lanvaria.UI.SQLKeywords sqlKeywords1 = new lanvaria.UI.SQLKeywords();
            this.lblSqlQuery = new galriTra.Controls.lanvariaLabel();
            this.lblMapping = new galriTra.Controls.lanvariaLabel();
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
            this.btnRunSQL = new galriTra.Controls.lanvariaButton();
            this.bvl2 = new galriTra.Controls.lanvariaBevel();
            this.mmeSQL = new galriTra.Controls.lanvariaSqlTextEditor();
            this.gridItems = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lblSqlQuery
            // 
            this.lblSqlQuery.AutoSize = true;
            this.lblSqlQuery.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSqlQuery.Location = new System.Drawing.Point(16, 16);
            this.lblSqlQuery.Name = "lblSqlQuery";
            this.lblSqlQuery.Size = new System.Drawing.Size(77, 13);
            this.lblSqlQuery.TabIndex = 0;
            this.lblSqlQuery.Text = "#SQL запрос:";
            // 
            // lblMapping
            // 
            this.lblMapping.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMapping.AutoSize = true;
            this.lblMapping.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblMapping.Location = new System.Drawing.Point(16, 224);
            this.lblMapping.Name = "lblMapping";
            this.lblMapping.Size = new System.Drawing.Size(78, 13);
            this.lblMapping.TabIndex = 1;
            this.lblMapping.Text = "#Назначение:";
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Location = new System.Drawing.Point(0, 421);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Size = new System.Drawing.Size(640, 59);
            this.buttonBar.TabIndex = 2;
            this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
            // 
            // btnRunSQL
            // 
            this.btnRunSQL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRunSQL.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(228)), ((System.Byte)(231)), ((System.Byte)(210)));
            this.btnRunSQL.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
            this.btnRunSQL.BackColor3 = System.Drawing.Color.White;
            this.btnRunSQL.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnRunSQL.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnRunSQL.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnRunSQL.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.btnRunSQL.ColorGroup = default(galriTra.Controls.EColorGroup);
            this.btnRunSQL.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnRunSQL.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnRunSQL.Image = null;
            this.btnRunSQL.Location = new System.Drawing.Point(514, 172);
            this.btnRunSQL.Name = "btnRunSQL";
            this.btnRunSQL.ShowFocusRect = true;
            this.btnRunSQL.Size = new System.Drawing.Size(110, 24);
            this.btnRunSQL.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnRunSQL.TabIndex = 15;
            this.btnRunSQL.Text = "#Выполнить";
            this.btnRunSQL.UseColorGroup = false;
            this.btnRunSQL.Click += new System.EventHandler(this.btnRunSQL_Click);
            // 
            // bvl2
            // 
            this.bvl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bvl2.BevelType = galriTra.Controls.EBevelType.LineTop;
            this.bvl2.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.bvl2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bvl2.LineMargin = 0;
            this.bvl2.Location = new System.Drawing.Point(16, 208);
            this.bvl2.Name = "bvl2";
            this.bvl2.Size = new System.Drawing.Size(608, 3);
            this.bvl2.TabIndex = 14;
            this.bvl2.Text = "bvl2";
            // 
            // mmeSQL
            // 
            this.mmeSQL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.mmeSQL.BackColor = System.Drawing.Color.White;
            this.mmeSQL.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.mmeSQL.DisabledBackColor = System.Drawing.Color.White;
            this.mmeSQL.DisabledBorderColor = System.Drawing.Color.Black;
            this.mmeSQL.Font = new System.Drawing.Font("Courier New", 13.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.mmeSQL.HideScrolls = true;
            this.mmeSQL.Keywords = sqlKeywords1;
            this.mmeSQL.LargeFormCaption = "#Редактор SQL";
            this.mmeSQL.LineHeight = 16;
            this.mmeSQL.Location = new System.Drawing.Point(16, 32);
            this.mmeSQL.MultilineText = "";
            this.mmeSQL.Name = "mmeSQL";
            this.mmeSQL.SelectionLength = 0;
            this.mmeSQL.SelectionStart = 0;
            this.mmeSQL.ShowLargeByDblClick = true;
            this.mmeSQL.Size = new System.Drawing.Size(489, 164);
            this.mmeSQL.SqlVisibleType = true;
            this.mmeSQL.TabIndex = 21;
            this.mmeSQL.Tag = "oktellsqltexteditor";
            this.mmeSQL.UseHighlighting = true;
            this.mmeSQL.EditValueChanged += new System.EventHandler(this.mmeSQL_EditValueChanged);
            // 
            // gridItems
            // 
            this.gridItems.AllowColumnResize = true;
            this.gridItems.AllowSort = true;
            this.gridItems.AllowToolTip = false;
            this.gridItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridItems.BackColor = System.Drawing.Color.White;
            this.gridItems.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridItems.BorderWidth = 1;
            this.gridItems.ColorGroup = default(galriTra.Controls.EColorGroup);
            this.gridItems.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridItems.DataSource = null;
            this.gridItems.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.gridItems.DisabledForeColor = System.Drawing.Color.Gray;
            this.gridItems.DrawLines = false;
            this.gridItems.FocusedColumn = null;
            this.gridItems.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridItems.HeaderHeight = 22;
            this.gridItems.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.gridItems.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridItems.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.gridItems.LoadColumnWidthFromRegistry = true;
            this.gridItems.Location = new System.Drawing.Point(16, 240);
            this.gridItems.MultiSelect = true;
            this.gridItems.Name = "gridItems";
            this.gridItems.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.gridItems.Size = new System.Drawing.Size(489, 173);
            this.gridItems.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.gridItems.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.gridItems.TabIndex = 22;
            this.gridItems.Text = "oGrid1";
            this.gridItems.TopPixel = 0;
            this.gridItems.TopRowIndex = 0;
            // 
            // IndicatorsSettingsEdit
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridItems);
            this.Controls.Add(this.mmeSQL);
            this.Controls.Add(this.btnRunSQL);
            this.Controls.Add(this.bvl2);
            this.Controls.Add(this.buttonBar);
            this.Controls.Add(this.lblSqlQuery);
            this.Controls.Add(this.lblMapping);
            this.Name = "IndicatorsSettingsEdit";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region Добавленные методы

        /// <summary>
        /// Replaces the designer placeholder texts and column captions with localized strings, each
        /// key falling back to the Russian text given with it.
        /// </summary>
        private void SetLanguage()
        {
            lblSqlQuery.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.sqlquery", "SQL запрос:");
            lblMapping.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.mapping", "Назначение:");

            colFieldName.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.fieldname", "Столбец");
            colViewType.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.viewtype", "Тип");
            colDescription.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.paramdescription", "Описание");

            btnRunSQL.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnrun", "Выполнить");

            mmeSQL.LargeFormCaption = lanvaria.Objects.Lang.Get(m_LangPref + "sqlqueryheader", "Редактор SQL");
        }

        #region Работа с данными
        /// <summary>
        /// Reloads the editor from the indicator: copies the SQL text, sets read-only from the
        /// user's rights, recompiles, then marks the stored fields on the fresh rows.
        /// </summary>
        private void RefreshData()
        {
            if (m_CubeIndicator == null)
                return;

            // For an SQLQueryResult indicator, parameters of any other class stop the refresh
            // here.
            if (m_CubeIndicator.Type == lanvaria.Objects.ECubeIndicatorType.SQLQueryResult)
                if (!(m_CubeIndicator.Parameters is lanvaria.Objects.CCubeIndicatorSQL))
                    return;

            lanvaria.Objects.CCubeIndicatorSQL sqlParams = m_CubeIndicator.Parameters as lanvaria.Objects.CCubeIndicatorSQL;

            mmeSQL.MultilineText = sqlParams.SQLText;
            // The editor is read-only unless the current user has the "CanEditSQL" right.
            mmeSQL.ReadOnly = !ClientStatic.User.RightIsSet("CanEditSQL");


            // Clearing the flag first makes CompileProc rerun the check, so the grid is rebuilt
            // from the current result columns.
            SetCompiled(false);
            CompileProc();


            //Установим заполненность grid`а
            IList rows = gridItems.DataSource as IList;
            // The list is null when the SQL text is empty, leaving nothing to mark.
            if (rows == null)
                return;
            int pos = -1;
            // Stored names are matched case-insensitively, e.g. GroupField "Operator" finds
            // "operator" at position 2, so row 2 gets Group and the stored group description; if
            // two stored fields name the same column, the later match (group, interval, time,
            // value) wins.
            pos = tableColumns.IndexOf(sqlParams.GroupField.ToLower());
            if (pos >= 0)
            {
                (rows[pos] as CAssignmentRow).AssignType.AssignType = EAssignType.Group;
                (rows[pos] as CAssignmentRow).Description = sqlParams.GroupDescription;
            }
            pos = tableColumns.IndexOf(sqlParams.IntervalField.ToLower());
            if (pos >= 0)
            {
                (rows[pos] as CAssignmentRow).AssignType.AssignType = EAssignType.Interval;
                (rows[pos] as CAssignmentRow).Description = "";
            }
            pos = tableColumns.IndexOf(sqlParams.TimeField.ToLower());
            if (pos >= 0)
            {
                (rows[pos] as CAssignmentRow).AssignType.AssignType = EAssignType.Time;
                (rows[pos] as CAssignmentRow).Description = "";
            }
            pos = tableColumns.IndexOf(sqlParams.ValueField.ToLower());
            if (pos >= 0)
            {
                (rows[pos] as CAssignmentRow).AssignType.AssignType = EAssignType.Value;
                (rows[pos] as CAssignmentRow).Description = sqlParams.ValueDescription;
            }

            gridItems.DataSource = rows;
        }
        #endregion Работа с данными
        #endregion Добавленные методы

        /// <summary>
        /// Tag is the id given when the buttons were added: 1 raises SaveClick, 2 raises
        /// CancelClick, any other value does nothing.
        /// </summary>
        private void buttonBar_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                case 1: if (m_SaveClick != null) m_SaveClick(null, null); break;
                case 2: if (m_CancelClick != null) m_CancelClick(null, null); break;
            }
        }

        /// <summary>
        /// Running the query needs an indicator that is either just created or grants the
        /// IndicatorEdit privilege; otherwise a localized warning is shown and nothing runs.
        /// </summary>
        private void btnRunSQL_Click(object sender, EventArgs e)
        {
            bool canEdit = true;
            canEdit &= m_CubeIndicator != null && (m_CubeIndicator.IsJustCreated || m_CubeIndicator.UserPrivileges.Contains(lanvaria.Objects.PolicyConstants.PrivilegeId_IndicatorEdit));
            if (!canEdit)
            {
                string message = "Недостаточно прав для выполнения действия.";
                message = lanvaria.Objects.Lang.Get("cli.notify.deniedbyrole", message);

                ClientStatic.Notify.ShowWarning(message);

                return;
            }

            CompileProc();
        }

        /// <summary>
        /// Copies changed editor text into the parameters and, only when they are not compiled,
        /// runs the server check and rebuilds the grid rows from the result columns; any exception
        /// is logged and the grid is left as it was at that point.
        /// </summary>
        private void CompileProc()
        {
            try
            {
                DataTable dt = null;
                Exception err = null;
                ArrayList rows = new ArrayList();
                // Current rows are kept so that roles and descriptions of columns still in the
                // result carry over.
                ArrayList gridRows = gridItems.DataSource as ArrayList;
                if(gridRows == null)
                    gridRows = new ArrayList();
                tableColumns.Clear();

                var sqlParams = m_CubeIndicator.Parameters as lanvaria.Objects.CCubeIndicatorSQL;
                if (sqlParams == null)
                    return;


                // Text is copied only when it differs after trimming, and a real change also
                // clears the compiled flag.
                if (sqlParams.SQLText.Trim() != mmeSQL.MultilineText.Trim())
                {
                    sqlParams.SQLText = mmeSQL.MultilineText;
                    SetCompiled(false);
                }

                if (!sqlParams.Compiled)
                {
                    // Grid is emptied first; with empty SQL text it stays null.
                    gridItems.DataSource = null;

                    if (sqlParams.SQLText != "")
                    {
                        // The check returns either a result table in dt or an exception in err.
                        ClientStatic.CP.CallCenter_IndicatorSQL_Check(m_CubeIndicator, ref dt, ref err);

                        if (err == null)
                        {
                            // A result with no columns leaves an empty grid and the parameters
                            // uncompiled.
                            if (dt.Columns.Count > 0)
                            {
                                foreach (DataColumn col in dt.Columns)
                                {
                                    tableColumns.Add(col.ColumnName.ToLower());
                                    CAssignmentRow row = new CAssignmentRow();
                                    row.Name = col.ColumnName;
                                    // Uses CAssignmentRow.Equals, so a column seen before keeps
                                    // its old row object and role.
                                    int index = gridRows.IndexOf(row);
                                    if (index > -1)
                                    {
                                        rows.Add(gridRows[index]);
                                    }
                                    else
                                    {
                                        rows.Add(row);
                                    }
                                }
                                
                                // Marked compiled only after at least one column was read.
                                SetCompiled(true);
                            }
                        }
                        else
                        {
                            string notify = "Проверка завершилась неудачей\n\nОписание ошибки\n{0}";
                            notify = lanvaria.Objects.Lang.Get(m_LangPref + "notify.checkerror", notify);
                            notify = string.Format(notify, err.Message);
                            lanvariaMB.ShowAlert(notify);



                            // On failure the previous rows are shown again so the mapping is not
                            // lost, while tableColumns stays empty.
                            rows = gridRows;
                        }

                        gridItems.DataSource = rows;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// Rows whose role is None are drawn in dim grey.
        /// </summary>
        private void gridItems_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            var item = gridItems.GetRow(e.RowHandle) as CAssignmentRow;
            if (item != null && item.AssignType.AssignType == EAssignType.None)
                e.Appearance.ForeColor = Color.DimGray;
        }

        /// <summary>
        /// Sets the flag on SQL parameters and tints the editor: compiled uses the grid main column
        /// colour of ParentCallcenterIndicators' colour group, not compiled uses white.
        /// </summary>
        private void SetCompiled(bool val)
        {
            if (m_CubeIndicator != null && m_CubeIndicator.Parameters is lanvaria.Objects.CCubeIndicatorSQL)
                (m_CubeIndicator.Parameters as lanvaria.Objects.CCubeIndicatorSQL).Compiled = val;

            mmeSQL.BackColor = val ? ClientColors.c_GridMainColumnBackColor[(int)ParentCallcenterIndicators.ColorGroup] : Color.White;
        }

        #region IClientControl Members

        /// <summary>
        /// Each show reloads everything from CubeIndicator, discarding unapplied grid edits.
        /// </summary>
        public void ClientShow()
        {
            RefreshData();
        }

        public void ClientHide()
        {
        }

        #endregion

        #region IClientKeyDown Members

        /// <summary>
        /// While a cell editor is open, Escape only clears the flag and is not passed on, so it
        /// does not fire the Esc (Cancel) button.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && m_ShownCellEditor)
            {
                m_ShownCellEditor = false;
                return;
            }
            buttonBar.KeyDownFromMainForm(e);
        }

        #endregion

        /// <summary>
        /// Blocks editing of Description for roles without a description, and before the role combo
        /// opens fills it with roles not yet used.
        /// </summary>
        private void gridItems_ShowingEditor(object sender, CancelEventArgs e)
        {
            int focusedRow = gridItems.FocusedRowHandle;
            if (!gridItems.IsValidRowHandle(focusedRow))
                return;

            if (gridItems.FocusedColumn == colDescription)
            {
                var row = gridItems.GetRow(focusedRow) as CAssignmentRow;
                // Only Group and Value rows may edit Description; Interval, Time and None rows are
                // cancelled.
                switch (row.AssignType.AssignType)
                {
                    case EAssignType.Group: break;

                    case EAssignType.Value: break;

                    case EAssignType.Interval:
                    case EAssignType.Time:
                    case EAssignType.None:
                        e.Cancel = true;
                        break;

                    default: break;
                }
            }

            // Roles held by any row, the edited row included, are left out; None is always
            // offered, and Group also needs a filter other than None and OperatorStates. Example:
            // if one row has Value, another row's combo shows None, Group (filter permitting),
            // Interval and Time.
            if (gridItems.FocusedColumn == colViewType)
            {
                var combo = cbxEdit;
                Hashtable assignTypes = new Hashtable();
                foreach (CAssignmentRow item in gridItems.DataSource as IList)
                {
                    // Hashtable returns null for an absent key, hence the null checks below.
                    assignTypes[item.AssignType.AssignType] = true;
                }
                
                // EndUpdate runs in finally so the combo leaves update mode even if filling it
                // fails.
                combo.Properties.BeginUpdate();

                try
                {
                    combo.Properties.Items.Clear();
                    combo.Properties.Items.Add(new CAssignType());
                    if (assignTypes[EAssignType.Group] == null || assignTypes[EAssignType.Group].Equals(false))
                        if (m_CubeIndicator.Filter != lanvaria.Objects.EIndicatorFilter.None)
                            if (m_CubeIndicator.Filter != lanvaria.Objects.EIndicatorFilter.OperatorStates)
                                combo.Properties.Items.Add(new CAssignType(EAssignType.Group));
                    if (assignTypes[EAssignType.Interval] == null || assignTypes[EAssignType.Interval].Equals(false))
                        combo.Properties.Items.Add(new CAssignType(EAssignType.Interval));
                    if (assignTypes[EAssignType.Time] == null || assignTypes[EAssignType.Time].Equals(false))
                        combo.Properties.Items.Add(new CAssignType(EAssignType.Time));
                    if (assignTypes[EAssignType.Value] == null || assignTypes[EAssignType.Value].Equals(false))
                        combo.Properties.Items.Add(new CAssignType(EAssignType.Value));

                    // Drop-down height equals the item count, so every offered role is visible
                    // without scrolling.
                    combo.Properties.DropDownRows = combo.Properties.Items.Count;
                }

                finally
                {
                    combo.Properties.EndUpdate();
                }
            }
        }

        private void gridItems_ShownEditor(object sender, EventArgs e)
        {
            // ShownEditor and HiddenEditor keep m_ShownCellEditor true exactly while a cell editor
            // is open.
            m_ShownCellEditor = true;
        }

        private void gridItems_HiddenEditor(object sender, EventArgs e)
        {
            m_ShownCellEditor = false;
        }

        private void mmeSQL_EditValueChanged(object sender, EventArgs e)
        {
            // Any edit of the SQL text marks it not compiled, so the next CompileProc runs the
            // check again.
            SetCompiled(false);
        }

        #region IClientControl Members
        /// <summary>
        /// Writes editor text and roles into the parameters: all six field and description values
        /// are cleared first, so a role removed in the grid is erased too.
        /// </summary>
        public void ApplyChanges()
        {
            if (m_CubeIndicator == null)
                return;
            if (m_CubeIndicator.Parameters == null)
                return;


            lanvaria.Objects.CCubeIndicatorSQL sqlParams = m_CubeIndicator.Parameters as lanvaria.Objects.CCubeIndicatorSQL;
            sqlParams.SQLText = mmeSQL.MultilineText;
            sqlParams.GroupDescription = "";
            sqlParams.GroupField = "";
            sqlParams.IntervalField = "";
            sqlParams.TimeField = "";
            sqlParams.ValueDescription = "";
            sqlParams.ValueField = "";
            // With no grid rows every field stays empty; otherwise each row writes its role, a
            // later row overwriting an earlier one with the same role, and None rows are ignored.
            if (gridItems.DataSource != null)
                foreach (CAssignmentRow param in gridItems.DataSource as IList)
                {
                    switch (param.AssignType.AssignType)
                    {
                        // Group and Value store both name and description; Interval and Time store
                        // only the column name.
                        case EAssignType.Group:
                            sqlParams.GroupField = param.Name;
                            sqlParams.GroupDescription = param.Description;
                            break;
                        case EAssignType.Value:
                            sqlParams.ValueField = param.Name;
                            sqlParams.ValueDescription = param.Description;
                            break;
                        case EAssignType.Interval:
                            sqlParams.IntervalField = param.Name;
                            break;
                        case EAssignType.Time:
                            sqlParams.TimeField = param.Name;
                            break;
                    }
                }
        }
        #endregion IClientControl Members


        private void cbxEdit_EditValueChanged(object sender, EventArgs e)
        {

        }
    }
}
