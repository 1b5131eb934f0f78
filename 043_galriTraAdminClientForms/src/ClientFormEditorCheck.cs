/*
 * A user control that shows a client form's server and local version timestamps and its creator
 * above a read-only check-results grid, with a button bar at the bottom. A host assigns ClientForm
 * and then shows the control. The VisibleChanged handler then calls RefreshData, which fills the
 * labels once and clears m_bNeedRefresh. Clear empties the labels and sets the flag again, so the
 * next showing reloads them. Button presses become the OnSaveLocal, OnSaveServer and OnExit events
 * or a check, and key presses from the host are forwarded to the button bar.
 */
namespace galriTra.Admin.ClientForms {
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;


    using galriTra.Controls;

    public class ClientFormEditorCheck: System.Windows.Forms.UserControl, IClientKeyDown, IClientFormEditor
    {
        #region Свойства и переменные
        private galriTra.Controls.lanvariaGridControl Grid;
        private galriTra.Controls.lanvariaGridView GView;
        private galriTra.Controls.lanvariaGridColumn ElementGridColumn;
        private galriTra.Controls.lanvariaGridColumn StatusGridColumn;
        private galriTra.Controls.lanvariaGridColumn DescriptionGridColumn;
        private galriTra.Controls.lanvariaLabel ResultLabel;
        private galriTra.Controls.lanvariaLabel InfoLabel;
        private galriTra.Controls.lanvariaBevel lanvariaBevel1;
        private galriTra.Controls.lanvariaLabel SrvVersLabel;
        private galriTra.Controls.lanvariaLabel LocalVersLabel;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaLabel SrvVersion;
        private galriTra.Controls.lanvariaLabel LocVersion;
        private galriTra.Controls.lanvariaLabel SrvCreator;
        private galriTra.Controls.lanvariaLabel lanvariaLabel2;

        private galriTra.Controls.EColorGroup m_eColorGroup;
        private lanvaria.Objects.CClientForm m_ClientForm;
        /// <summary>
        /// Starts true so that the first showing with a ClientForm set fills the labels.
        /// RefreshData sets it false, and only Clear sets it back.
        /// </summary>
        private bool m_bNeedRefresh = true;

        public lanvaria.Objects.CClientForm ClientForm {
            get { return m_ClientForm; }
            set { m_ClientForm = value; }
        }
        #endregion

        #region Конструкторы
        public ClientFormEditorCheck(): this(EColorGroup.eBlue) {}
        /// <summary>
        /// The chosen colour group is applied after InitializeComponent, so it replaces the green
        /// one set there.
        /// </summary>
        public ClientFormEditorCheck(galriTra.Controls.EColorGroup eColorGroup)
        {
            this.m_eColorGroup = eColorGroup;
            InitializeComponent();
            this.ButtonBar.ColorGroup = this.m_eColorGroup;

            // The last argument is the tag passed back to ButtonBar_OnButtonPressed: 2 runs the
            // check, 3 raises OnSaveServer and 4 raises OnExit.
            ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty("Проверить", "Ctrl+D", Keys.Control | Keys.D, 2));
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty("Сохранить", "Ctrl+Shift+S", Keys.Control | Keys.Shift | Keys.S, 3));
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty("Закрыть", "Esc", Keys.Escape, 4));

            ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(ButtonBar_OnButtonPressed);
        }
        #endregion
        #region Освобождение ресурсов
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }

            }
            base.Dispose(disposing);
        }
        #endregion
        #region События
        public event handler_SaveLocal OnSaveLocal;
        public event handler_SaveServer OnSaveServer;
        public event handler_Exit OnExit;
        public event System.EventHandler CancelClick;
        public event System.EventHandler NextClick;
        #endregion

        #region Component Designer generated code
        // Required by the Component Designer 
        private System.ComponentModel.Container components = null;
		
  	

        #endregion
        #region Методы

        private void InitializeComponent()
        {
            this.Grid = new galriTra.Controls.lanvariaGridControl();
            this.GView = new galriTra.Controls.lanvariaGridView();
            this.ElementGridColumn = new galriTra.Controls.lanvariaGridColumn();
            this.StatusGridColumn = new galriTra.Controls.lanvariaGridColumn();
            this.DescriptionGridColumn = new galriTra.Controls.lanvariaGridColumn();
            this.ResultLabel = new galriTra.Controls.lanvariaLabel();
            this.InfoLabel = new galriTra.Controls.lanvariaLabel();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.SrvVersLabel = new galriTra.Controls.lanvariaLabel();
            this.LocalVersLabel = new galriTra.Controls.lanvariaLabel();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.SrvVersion = new galriTra.Controls.lanvariaLabel();
            this.LocVersion = new galriTra.Controls.lanvariaLabel();
            this.SrvCreator = new galriTra.Controls.lanvariaLabel();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GView)).BeginInit();
            this.SuspendLayout();
            // 
            // Grid
            // 
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.Grid.EmbeddedNavigator.Name = "";
            this.Grid.Location = new System.Drawing.Point(16, 141);
            this.Grid.MainView = this.GView;
            this.Grid.Name = "Grid";
            this.Grid.Size = new System.Drawing.Size(784, 331);
            this.Grid.TabIndex = 45;
            this.Grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.GView});
            // 
            // GView
            // 
            this.GView.Appearance.FocusedCell.BackColor = System.Drawing.Color.FromArgb(((byte)(225)), ((byte)(235)), ((byte)(245)));
            this.GView.Appearance.FocusedCell.Options.UseBackColor = true;
            this.GView.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((byte)(225)), ((byte)(235)), ((byte)(245)));
            this.GView.Appearance.FocusedRow.Options.UseBackColor = true;
            this.GView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.White;
            this.GView.Appearance.HeaderPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.GView.Appearance.HeaderPanel.Options.UseBackColor = true;
            this.GView.Appearance.HeaderPanel.Options.UseFont = true;
            this.GView.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.FromArgb(((byte)(225)), ((byte)(235)), ((byte)(245)));
            this.GView.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.GView.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(((byte)(225)), ((byte)(235)), ((byte)(245)));
            this.GView.Appearance.SelectedRow.Options.UseBackColor = true;
            this.GView.Appearance.TopNewRow.BackColor = System.Drawing.Color.FromArgb(((byte)(225)), ((byte)(235)), ((byte)(245)));
            this.GView.Appearance.TopNewRow.Options.UseBackColor = true;
            this.GView.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(((byte)(120)), ((byte)(133)), ((byte)(144)));
            this.GView.Appearance.VertLine.Options.UseBackColor = true;
            this.GView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.GView.ColumnPanelRowHeight = 20;
            this.GView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.ElementGridColumn,
            this.StatusGridColumn,
            this.DescriptionGridColumn});
            this.GView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.GView.GridControl = this.Grid;
            this.GView.Name = "GView";
            this.GView.OptionsBehavior.Editable = false;
            this.GView.OptionsCustomization.AllowColumnMoving = false;
            this.GView.OptionsCustomization.AllowFilter = false;
            this.GView.OptionsCustomization.AllowGroup = false;
            this.GView.OptionsMenu.EnableColumnMenu = false;
            this.GView.OptionsMenu.EnableFooterMenu = false;
            this.GView.OptionsMenu.EnableGroupPanelMenu = false;
            this.GView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.GView.OptionsSelection.EnableAppearanceHideSelection = false;
            this.GView.OptionsView.ShowDetailButtons = false;
            this.GView.OptionsView.ShowFilterPanel = false;
            this.GView.OptionsView.ShowGroupPanel = false;
            this.GView.OptionsView.ShowHorzLines = false;
            this.GView.OptionsView.ShowIndicator = false;
            this.GView.PaintStyleName = "Flat";
            this.GView.RowHeight = 18;
            // 
            // ElementGridColumn
            // 
            this.ElementGridColumn.Caption = "Элемент";
            this.ElementGridColumn.FieldName = "Element";
            this.ElementGridColumn.Name = "ElementGridColumn";
            this.ElementGridColumn.OptionsColumn.AllowEdit = false;
            this.ElementGridColumn.OptionsColumn.AllowFocus = false;
            this.ElementGridColumn.OptionsColumn.ReadOnly = true;
            this.ElementGridColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.ElementGridColumn.OptionsFilter.AllowAutoFilter = false;
            this.ElementGridColumn.OptionsFilter.AllowFilter = false;
            this.ElementGridColumn.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.ElementGridColumn.Visible = true;
            this.ElementGridColumn.VisibleIndex = 0;
            this.ElementGridColumn.Width = 156;
            // 
            // StatusGridColumn
            // 
            this.StatusGridColumn.Caption = "Статус";
            this.StatusGridColumn.FieldName = "Status";
            this.StatusGridColumn.Name = "StatusGridColumn";
            this.StatusGridColumn.OptionsColumn.AllowEdit = false;
            this.StatusGridColumn.OptionsColumn.AllowFocus = false;
            this.StatusGridColumn.OptionsColumn.ReadOnly = true;
            this.StatusGridColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.StatusGridColumn.OptionsFilter.AllowAutoFilter = false;
            this.StatusGridColumn.OptionsFilter.AllowFilter = false;
            this.StatusGridColumn.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.StatusGridColumn.Visible = true;
            this.StatusGridColumn.VisibleIndex = 1;
            this.StatusGridColumn.Width = 139;
            // 
            // DescriptionGridColumn
            // 
            this.DescriptionGridColumn.Caption = "Описание";
            this.DescriptionGridColumn.FieldName = "Description";
            this.DescriptionGridColumn.Name = "DescriptionGridColumn";
            this.DescriptionGridColumn.OptionsColumn.AllowEdit = false;
            this.DescriptionGridColumn.OptionsColumn.AllowFocus = false;
            this.DescriptionGridColumn.OptionsColumn.ReadOnly = true;
            this.DescriptionGridColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.DescriptionGridColumn.OptionsFilter.AllowAutoFilter = false;
            this.DescriptionGridColumn.OptionsFilter.AllowFilter = false;
            this.DescriptionGridColumn.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.DescriptionGridColumn.Visible = true;
            this.DescriptionGridColumn.VisibleIndex = 2;
            this.DescriptionGridColumn.Width = 487;
            // 
            // ResultLabel
            // 
            this.ResultLabel.AutoSize = true;
            this.ResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ResultLabel.Location = new System.Drawing.Point(16, 125);
            this.ResultLabel.Name = "ResultLabel";
            this.ResultLabel.Size = new System.Drawing.Size(163, 16);
            this.ResultLabel.TabIndex = 44;
            this.ResultLabel.Text = "Результаты проверки формы:";
            // 
            // InfoLabel
            // 
            this.InfoLabel.AutoSize = true;
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.InfoLabel.Location = new System.Drawing.Point(16, 8);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(186, 16);
            this.InfoLabel.TabIndex = 35;
            this.InfoLabel.Text = "Информация о клиентской форме";
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.eSunkenOuter;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(16, 105);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(784, 8);
            this.lanvariaBevel1.TabIndex = 32;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // SrvVersLabel
            // 
            this.SrvVersLabel.AutoSize = true;
            this.SrvVersLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.SrvVersLabel.ForeColor = System.Drawing.Color.Gray;
            this.SrvVersLabel.Location = new System.Drawing.Point(24, 40);
            this.SrvVersLabel.Name = "SrvVersLabel";
            this.SrvVersLabel.Size = new System.Drawing.Size(107, 16);
            this.SrvVersLabel.TabIndex = 38;
            this.SrvVersLabel.Text = "Версия на сервере:";
            // 
            // LocalVersLabel
            // 
            this.LocalVersLabel.AutoSize = true;
            this.LocalVersLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LocalVersLabel.ForeColor = System.Drawing.Color.Gray;
            this.LocalVersLabel.Location = new System.Drawing.Point(24, 88);
            this.LocalVersLabel.Name = "LocalVersLabel";
            this.LocalVersLabel.Size = new System.Drawing.Size(104, 16);
            this.LocalVersLabel.TabIndex = 33;
            this.LocalVersLabel.Text = "Локальная версия:";
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.eGreen;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 485);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(816, 59);
            this.ButtonBar.TabIndex = 31;
            // 
            // SrvVersion
            // 
            this.SrvVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SrvVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.SrvVersion.ForeColor = System.Drawing.Color.Gray;
            this.SrvVersion.Location = new System.Drawing.Point(216, 40);
            this.SrvVersion.Name = "SrvVersion";
            this.SrvVersion.Size = new System.Drawing.Size(576, 23);
            this.SrvVersion.TabIndex = 42;
            // 
            // LocVersion
            // 
            this.LocVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LocVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LocVersion.ForeColor = System.Drawing.Color.Gray;
            this.LocVersion.Location = new System.Drawing.Point(216, 88);
            this.LocVersion.Name = "LocVersion";
            this.LocVersion.Size = new System.Drawing.Size(576, 23);
            this.LocVersion.TabIndex = 43;
            // 
            // SrvCreator
            // 
            this.SrvCreator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SrvCreator.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.SrvCreator.ForeColor = System.Drawing.Color.Gray;
            this.SrvCreator.Location = new System.Drawing.Point(216, 64);
            this.SrvCreator.Name = "SrvCreator";
            this.SrvCreator.Size = new System.Drawing.Size(576, 23);
            this.SrvCreator.TabIndex = 40;
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel2.ForeColor = System.Drawing.Color.Gray;
            this.lanvariaLabel2.Location = new System.Drawing.Point(24, 64);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(64, 16);
            this.lanvariaLabel2.TabIndex = 34;
            this.lanvariaLabel2.Text = "Создатель:";
            // 
            // ClientFormEditorCheck
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.Grid);
            this.Controls.Add(this.ResultLabel);
            this.Controls.Add(this.InfoLabel);
            this.Controls.Add(this.lanvariaBevel1);
            this.Controls.Add(this.SrvVersLabel);
            this.Controls.Add(this.LocalVersLabel);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.SrvVersion);
            this.Controls.Add(this.LocVersion);
            this.Controls.Add(this.SrvCreator);
            this.Controls.Add(this.lanvariaLabel2);
            this.Name = "ClientFormEditorCheck";
            this.Size = new System.Drawing.Size(816, 544);
            this.VisibleChanged += new System.EventHandler(this.ClientFormEditorCheck_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GView)).EndInit();
            this.ResumeLayout(false);
        }
        #region Обновление данных

        /// <summary>
        /// Does nothing when ClientForm is null and leaves the flag set, so a later showing can
        /// still fill the labels. Once they are filled, hiding and reshowing the control keeps the
        /// old text until Clear is called.
        /// </summary>
        private void RefreshData()
        {
            if (ClientForm != null)
            {
                if(m_bNeedRefresh)
                {
                    // Both versions are timestamps shown day first with 24-hour time.
                    this.SrvVersion.Text = ClientForm.VersionServer.ToString("dd.MM.yyyy HH:mm:ss");
                    this.LocVersion.Text = ClientForm.VersionClient.ToString("dd.MM.yyyy HH:mm:ss");
                    this.SrvCreator.Text = ClientForm.OwnerName;

                    m_bNeedRefresh = false;
                }
            }
        }
        #endregion
        #region События формы
        /// <summary>
        /// Fires on hide as well as on show; only the show path reloads.
        /// </summary>
        private void ClientFormEditorCheck_VisibleChanged(object sender, System.EventArgs e)
        {
            if (this.Visible)  //Если контрол переключился видимым
            {
                RefreshData();
            }
        }
        #endregion
        
        #region Функции
        private bool CheckForm()
        {
            return true;
        }
            
	  #endregion
        #endregion

        #region Обработка событий контролов
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // The tag is unboxed as int, so every button added to the bar must carry an int tag.
            // Each event is raised only when a handler is attached.
            switch ((int)Tag)
            {
                // Сохранить локально
                case 0:
                    {
                        if (OnSaveLocal != null)
                            OnSaveLocal();
                    }
                    break;

                // Проверить
                case 2:
                    CheckForm();
                    break;

                // Обновить на сервере
                case 3:
                    {
                        if (OnSaveServer != null)
                            OnSaveServer();
                    }
                    break;

                    // Выход
                case 4:
                    {
                        if (OnExit != null)
                            OnExit();
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Lets key presses received by the host form reach the button bar, where the shortcuts
        /// registered in the constructor live.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        System.EventHandler IClientFormEditor.NextClick
        {
            get { return NextClick; } set { NextClick = value; } 
        }
        System.EventHandler IClientFormEditor.CancelClick
        {
            get { return CancelClick; }
            set { CancelClick = value; }
        }

        System.Windows.Forms.DockStyle IClientFormEditor.Dock
        {
            set 
            {
                base.Dock = value;
            }
        }

        System.Windows.Forms.Control IClientFormEditor.Parent
        {
            set
            {
                base.Parent = value;
            }
        }

        /// <summary>
        /// Setting visibility through the interface raises VisibleChanged, so showing the control
        /// this way triggers RefreshData.
        /// </summary>
        bool IClientFormEditor.Visible
        {
            set
            {
                base.Visible = value;
            }
        }

        /// <summary>
        /// Empties the three value labels and marks the data stale, so that a different ClientForm
        /// is read on the next showing.
        /// </summary>
        public void Clear()
        {
            this.SrvVersion.Text = string.Empty;
            this.SrvCreator.Text = string.Empty;
            this.LocVersion.Text = string.Empty;

            this.m_bNeedRefresh = true;
        }
    }
}
