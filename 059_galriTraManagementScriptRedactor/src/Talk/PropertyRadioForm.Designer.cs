namespace galriTra.Management.ScriptRedactors.Talk
{
    using lanvaria;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using lanvaria.Service.GF;
    using galriTra;
    using lanvaria.Objects;
    using lanvaria.Service.ScriptLogicSpace;
    using System.ComponentModel;
    using galriTra.Controls;
    using lanvaria.Service.ScriptLogicSpace.Talk;

    /// <summary>
    /// Форма для настройки свойств компонента выбора одного из вариантов
    /// </summary>
    public class PropertyRadioForm : galriTra.Controls.lanvariaForm
    {
        /// <summary>
        /// Конструктор формы
        /// </summary>
        public PropertyRadioForm( galriTra.Controls.EColorGroup cg )
        {
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();

            m_ColorGroup = cg;

            gridVals.ColorGroup = m_ColorGroup;

            cbxEdit.UseColorGroup = true;
            cbxEdit.ColorGroup = m_ColorGroup;
            cbxEdit.UseColorGroup = true;
            cbxEdit.ColorGroup = m_ColorGroup;

            ObjectNameEdit.UseColorGroup = true;
            ObjectNameEdit.ColorGroup = m_ColorGroup;

            SimpleTextEdit.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            SimpleTextEdit.Font = this.Font;

            lanvariaBevel1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            OKBtn.UseColorGroup = true;
            OKBtn.ColorGroup = m_ColorGroup;

            CancelBtn.UseColorGroup = true;
            CancelBtn.ColorGroup = m_ColorGroup;

            AddBtn.UseColorGroup = true;
            AddBtn.ColorGroup = m_ColorGroup;

            DelBtn.UseColorGroup = true;
            DelBtn.ColorGroup = m_ColorGroup;
        }

        /// <summary>
        /// Очищает все используемые ресурсы.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #region Объявление переменных
        /// <summary>
        /// объект форма свойств
        /// </summary>
        private CObjectHDlgRadio m_RadioObject;

        /// <summary>
        /// объект форма свойств
        /// </summary>
        public CObjectHDlgRadio RadioObject
        {
            get { return m_RadioObject; }
            set { m_RadioObject = value; }
        }

        public bool IsSelected = false;

        /// <summary>
        /// оболочка скрипта
        /// </summary>
        public CScriptHandle ScriptH = null;

        private galriTra.Controls.lanvariaLabel lblVariants;
        private lanvaria.UI.OMultilineEditor SimpleTextEdit;
        private galriTra.Controls.lanvariaLabel lblMessage;
        private galriTra.Controls.lanvariaTextEdit2 ObjectNameEdit;
        private galriTra.Controls.lanvariaLabel lblName;
        private galriTra.Controls.lanvariaButton DelBtn;
        private galriTra.Controls.lanvariaButton AddBtn;
        private galriTra.Controls.lanvariaButton OKBtn;
        private galriTra.Controls.lanvariaBevel lanvariaBevel1;
        private galriTra.Controls.lanvariaButton CancelBtn;
        private galriTra.Controls.lanvariaGridUI gridVals;
        private OGrid2.CDataColumn colVal;
        private OGrid2.CDataColumn colTrans;
        private galriTra.Controls.ORepositoryItemComboBox cbxEdit;
        private ORepositoryItemTextBox txtEdit;

        // Обязательная переменная конструктора.
        private System.ComponentModel.Container components = null;

        private EColorGroup m_ColorGroup = EColorGroup.Gray;
        private string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";
        private string m_Empty = "";

        #endregion
		#region Код, автоматически созданный конструктором форм Windows
        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblVariants = new galriTra.Controls.lanvariaLabel();
            this.SimpleTextEdit = new lanvaria.UI.OMultilineEditor();
            this.lblMessage = new galriTra.Controls.lanvariaLabel();
            this.ObjectNameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.DelBtn = new galriTra.Controls.lanvariaButton();
            this.AddBtn = new galriTra.Controls.lanvariaButton();
            this.OKBtn = new galriTra.Controls.lanvariaButton();
            this.CancelBtn = new galriTra.Controls.lanvariaButton();
            this.gridVals = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lblVariants
            // 
            this.lblVariants.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblVariants.Location = new System.Drawing.Point(16, 156);
            this.lblVariants.Name = "lblVariants";
            this.lblVariants.Size = new System.Drawing.Size(392, 15);
            this.lblVariants.TabIndex = 32;
            this.lblVariants.Text = "#Предлагаемые варианты:";
            // 
            // SimpleTextEdit
            // 
            this.SimpleTextEdit.MultilineText = "";
            this.SimpleTextEdit.Location = new System.Drawing.Point(16, 74);
            this.SimpleTextEdit.Name = "SimpleTextEdit";
            this.SimpleTextEdit.BackColor = System.Drawing.Color.White;
            this.SimpleTextEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.SimpleTextEdit.Size = new System.Drawing.Size(496, 67);
            this.SimpleTextEdit.TabIndex = 38;
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblMessage.Location = new System.Drawing.Point(16, 59);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(488, 15);
            this.lblMessage.TabIndex = 37;
            this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
            // 
            // ObjectNameEdit
            // 
            this.ObjectNameEdit.AutoSize = false;
            this.ObjectNameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.ObjectNameEdit.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.ObjectNameEdit.EditValue = "";
            this.ObjectNameEdit.ForeColor = System.Drawing.Color.Black;
            this.ObjectNameEdit.Location = new System.Drawing.Point(16, 30);
            this.ObjectNameEdit.MainColor = System.Drawing.Color.Empty;
            this.ObjectNameEdit.Name = "ObjectNameEdit";
            this.ObjectNameEdit.SelectionLength = 0;
            this.ObjectNameEdit.SelectionStart = 0;
            this.ObjectNameEdit.Size = new System.Drawing.Size(232, 19);
            this.ObjectNameEdit.TabIndex = 36;
            this.ObjectNameEdit.UseColorGroup = false;
            // 
            // lblName
            // 
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblName.Location = new System.Drawing.Point(16, 15);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(232, 15);
            this.lblName.TabIndex = 35;
            this.lblName.Text = "#Название элемента:";
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(16, 327);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(496, 7);
            this.lanvariaBevel1.TabIndex = 46;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // DelBtn
            // 
            this.DelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DelBtn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.DelBtn.BackColor2 = System.Drawing.Color.White;
            this.DelBtn.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.DelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.DelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.DelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
            this.DelBtn.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.DelBtn.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.DelBtn.DialogResult = System.Windows.Forms.DialogResult.None;
            this.DelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.DelBtn.Image = null;
            this.DelBtn.Location = new System.Drawing.Point(424, 201);
            this.DelBtn.Name = "DelBtn";
            this.DelBtn.ShowFocusRect = true;
            this.DelBtn.Size = new System.Drawing.Size(88, 22);
            this.DelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.DelBtn.TabIndex = 45;
            this.DelBtn.Text = "#Удалить";
            this.DelBtn.UseColorGroup = false;
            this.DelBtn.Click += new System.EventHandler(this.DelBtn_Click);
            // 
            // AddBtn
            // 
            this.AddBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.AddBtn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.AddBtn.BackColor2 = System.Drawing.Color.White;
            this.AddBtn.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.AddBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.AddBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.AddBtn.BackColorPressedTop = System.Drawing.Color.Empty;
            this.AddBtn.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.AddBtn.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.AddBtn.DialogResult = System.Windows.Forms.DialogResult.None;
            this.AddBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.AddBtn.Image = null;
            this.AddBtn.Location = new System.Drawing.Point(424, 171);
            this.AddBtn.Name = "AddBtn";
            this.AddBtn.ShowFocusRect = true;
            this.AddBtn.Size = new System.Drawing.Size(88, 22);
            this.AddBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.AddBtn.TabIndex = 44;
            this.AddBtn.Text = "#Добавить";
            this.AddBtn.UseColorGroup = false;
            this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
            // 
            // OKBtn
            // 
            this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKBtn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.OKBtn.BackColor2 = System.Drawing.Color.White;
            this.OKBtn.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.OKBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.OKBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.OKBtn.BackColorPressedTop = System.Drawing.Color.Empty;
            this.OKBtn.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.OKBtn.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.OKBtn.Image = null;
            this.OKBtn.Location = new System.Drawing.Point(328, 349);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.ShowFocusRect = true;
            this.OKBtn.Size = new System.Drawing.Size(88, 22);
            this.OKBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.OKBtn.TabIndex = 43;
            this.OKBtn.Text = "#ОК";
            this.OKBtn.UseColorGroup = false;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.CancelBtn.BackColor2 = System.Drawing.Color.White;
            this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.CancelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.CancelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.CancelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
            this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.CancelBtn.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.CancelBtn.Image = null;
            this.CancelBtn.Location = new System.Drawing.Point(424, 349);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.ShowFocusRect = true;
            this.CancelBtn.Size = new System.Drawing.Size(88, 22);
            this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.CancelBtn.TabIndex = 42;
            this.CancelBtn.Text = "#Отмена";
            this.CancelBtn.UseColorGroup = false;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // gridVals
            // 
            this.gridVals.AllowSort = true;
            this.gridVals.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridVals.BackColor = System.Drawing.Color.White;
            this.gridVals.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridVals.BorderWidth = 1;
            this.gridVals.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.gridVals.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridVals.DataSource = null;
            this.gridVals.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridVals.HeaderHeight = 22;
            this.gridVals.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.gridVals.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridVals.LoadColumnWidthFromRegistry = true;
            this.gridVals.Location = new System.Drawing.Point(16, 171);
            this.gridVals.MultiSelect = false;
            this.gridVals.Name = "gridVals";
            this.gridVals.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.gridVals.Size = new System.Drawing.Size(400, 149);
            this.gridVals.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridVals.TabIndex = 47;
            // 
            // PropertyRadioForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(530, 383);
            this.Controls.Add(this.gridVals);
            this.Controls.Add(this.lanvariaBevel1);
            this.Controls.Add(this.DelBtn);
            this.Controls.Add(this.AddBtn);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.SimpleTextEdit);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.ObjectNameEdit);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVariants);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertyRadioForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "#Свойства компонента «Выбор одного из вариантов»";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyRadioForm_Closing);
            this.Closed += new System.EventHandler(this.PropertyRadioForm_Closed);
            this.ResumeLayout(false);
        }
        #endregion
        #region Инициализация
        /// <summary>
        /// Обзываем языки
        /// </summary>
        private void SetLanguage()
        {
            this.lblName.Text = Lang.Get(m_LangPref + "lblname", "Название элемента:");
            this.lblVariants.Text = Lang.Get(m_LangPref + "lblvariants", "Предлагаемые варианты");
            this.lblMessage.Text = Lang.Get( m_LangPref + "lblmessage", "Текст для постоянного отображения внутри карточки:");
            this.colVal.Caption = Lang.Get( m_LangPref + "colvalue", "Значение" );
            this.colTrans.Caption = Lang.Get( m_LangPref + "coltransfer", "Переход" );
            this.CancelBtn.Text = Lang.Get( m_LangPref + "btncancel", "Отмена" );
            this.OKBtn.Text = Lang.Get( m_LangPref + "btnok", "ОК" );
            this.AddBtn.Text = Lang.Get( m_LangPref + "btnadd", "Добавить" );
            this.DelBtn.Text = Lang.Get( m_LangPref + "btndelete", "Удалить" );

            this.Text = Lang.Get( m_LangPref + "checkheader", "Свойства компонента «Выбор одного из вариантов»" );

            m_Empty = Lang.Get( m_LangPref + "empty", "<Не назначено>" );
        }

        /// <summary>
        /// инициализация вида грида и колонок для выбора переходов и значений
        /// </summary>
        private void InitializeGridControl()
        {
            this.txtEdit = new ORepositoryItemTextBox();
            this.txtEdit.Name = "txtEdit";
            this.cbxEdit = new ORepositoryItemComboBox();
            this.cbxEdit.Name = "cbxEdit";
            this.cbxEdit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;

            //создаем колонку значения
            colVal = new OGrid2.CDataColumn();
            colVal.Caption = "#Значение";
            colVal.FieldName = "RadioLabel";
            colVal.ColumnEdit = this.txtEdit;
            colVal.Alignment = StringAlignment.Near;
            colVal.Width = 188;

            //создаем колонку переход
            colTrans = new OGrid2.CDataColumn();
            colTrans.Caption = "#Переход";
            colTrans.FieldName = "RadioObject";
            colTrans.ColumnEdit = this.cbxEdit;
            colTrans.Alignment = StringAlignment.Near;
            colTrans.Width = 197;

            this.gridVals.CustomColumnDisplayText +=
                new OGrid2.CustomColumnDisplayTextEventHandler( gridVals_CustomColumnDisplayText );

            this.gridVals.LostFocus +=
                new EventHandler( gridVals_LostFocus );

            this.gridVals.AllowSort = false;
            this.gridVals.Columns = new OGrid2.CDataColumn[] {this.colVal, this.colTrans };
        }
        #endregion
        #region Обработчики событий формы
        /// <summary>
        /// форма закрывается спрятать форму
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertyRadioForm_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            if( ClientStatic.SessionEnding )
                return;
            this.cbxEdit.Properties.Items.Clear();
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Клик по кнопке - заполняем объект из полей формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKBtn_Click( object sender, System.EventArgs e )
        {
            //закрываем редактор если он открыт
            this.gridVals.CloseEditor();

            IsSelected = true;

            //удаляем пустые варианты из массива вариантов
            for ( int i = m_RadioObject.RadioPairs.Arr.Count -1; i >= 0; i-- )
            {
                CRadioPair cr = (CRadioPair)m_RadioObject.RadioPairs.Arr[ i ];
                if ( cr.RadioLabel.Trim() == "" || cr.RadioLabel.Trim() == m_Empty )
                    m_RadioObject.RadioPairs.Arr.RemoveAt( i );
            }

            m_RadioObject.StaticMessage = this.SimpleTextEdit.MultilineText;
            m_RadioObject.Name = this.ObjectNameEdit.Text;
        }
        #endregion
        #region Функции работы с данными
        /// <summary>
        /// формирует вид формы св-в для обьекта
        /// </summary>
        public void CreateView( CScriptHandle script, System.Collections.ArrayList SelectedObj )
        {
            IsSelected = false;
            ScriptH = script;

            //формируем выборку для комбобокса переходов
            for ( int i = 0; i < ScriptH.ObjectList.Count; i++ )
            {
                if ( !SelectedObj.Contains( ScriptH.ObjectList[ i ] ) )
                    cbxEdit.Properties.Items.Add( (CObjectH)( ScriptH.ObjectList[ i ] ) );
            }
            cbxEdit.Properties.Sorted = true;

            //если не был еще создан объект, создаем пустой с 1 вариантом
            if ( m_RadioObject.RadioPairs == null )
                m_RadioObject.RadioPairs = new CRadioPairArray();

            if ( m_RadioObject.RadioPairs.Arr.Count == 0 )
                    m_RadioObject.RadioPairs.Arr.Add( new CRadioPair( "", null ) );

            if ( m_RadioObject.RadioPairs.Arr.Count > 0 )
                this.gridVals.DataSource = m_RadioObject.RadioPairs.Arr;

            this.SimpleTextEdit.MultilineText = m_RadioObject.StaticMessage;
            this.ObjectNameEdit.Text = m_RadioObject.Name;
        }

        #endregion
        #region Обработчики событий кнопок
        /// <summary>
        /// Добавление нового значения
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddBtn_Click( object sender, System.EventArgs e )
        {
            //добавляем пустое значение без перехода
            m_RadioObject.RadioPairs.Arr.Add( new CRadioPair( "", null ) );
            this.gridVals.DataSource = m_RadioObject.RadioPairs.Arr;
        }

        /// <summary>
        /// Удаляет выбранный в гриде вариант
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DelBtn_Click(object sender, System.EventArgs e)
        {
            int rHandle = this.gridVals.FocusedRowHandle;
            if ( gridVals.IsValidRowHandle(rHandle) )
            {
                int rIndex = gridVals.GetDataSourceRowIndex( rHandle );
                if ( rIndex >=0 )
                { 
                    m_RadioObject.RadioPairs.Arr.RemoveAt ( rIndex );
                }
            }

            this.gridVals.DataSource = m_RadioObject.RadioPairs.Arr;
        }

        private void PropertyRadioForm_Closed( object sender, System.EventArgs e )
        {
        }

        private void CancelBtn_Click( object sender, System.EventArgs e )
        {
        }
        #endregion
        #region Обработчики событий грида
        //пустое значение отображаем как «не назначено»
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridVals_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
        {
            if ( e.Column == colVal )
            {
                CRadioPair cp = e.RowObject as CRadioPair;
                if ( cp.RadioLabel == "" )
                    e.DisplayText = m_Empty;
            }
        }

        /// <summary>
        /// при потачу фокуса закрывыем редактор
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridVals_LostFocus(object sender, EventArgs e)
        {
            gridVals.CloseEditor();
        }
        #endregion
    }
}
