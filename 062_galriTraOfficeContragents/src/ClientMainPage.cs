/*
 * Shows a tree of client groups beside a grid of contragents, and above them a collapsible filter
 * area with a search box and up to ten search-condition controls added at run time. Selecting a
 * tree node asks ClientStatic.CP for that group's clients, wraps each one in a CContragentRow
 * inside m_alContragents and rebinds the grid to that list. Adding or removing a condition moves
 * the controls below it and grows or shrinks the nested filter panels by the same step. The Add
 * and Edit buttons and a row double-click report through the OnEdit field. The group tree is
 * rebuilt whenever the control becomes visible while OnShown is assigned.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using galriTra.Controls;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace galriTra.Office.Contragents
{
    /// <summary>
    /// Implements IContragentPage through write-only Dock, Parent and Visible setters that forward
    /// to the base control, and IClientControl with empty show and hide methods.
    /// </summary>
    public class ClientMainPage : System.Windows.Forms.UserControl, IContragentPage, IClientControl
    {
        /// <summary>
        /// Chains to the EColorGroup constructor with the Default group, so both constructors run
        /// the same setup.
        /// </summary>
        public ClientMainPage()
            : this(EColorGroup.Default)
        {
        }
        #region Variables
        /// <summary>
        /// Used by RefreshTopFilterCaption both as the whole caption and as the prefix of the
        /// condition count.
        /// </summary>
        private const string m_csTopFilterCaption = "Фильтр";
        private System.Windows.Forms.Panel pnlFilter;
        private System.Windows.Forms.Panel pnlTopFilter;
        private galriTra.Controls.lanvariaUpDownButton btnShowHide;
        private System.Windows.Forms.Panel pnlShowHide;
        private System.Windows.Forms.Panel pnlLeft;
        private galriTra.Controls.lanvariaLabel lblFilter1;
        private galriTra.Controls.lanvariaButton btnShow;
        private galriTra.Controls.lanvariaLabel pnlVert1;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.Windows.Forms.Panel pnlClient;
        private galriTra.Controls.lanvariaLabel lanvariaLabel1;
        private galriTra.Controls.lanvariaTextEdit txtSearch;
        private galriTra.Controls.lanvariaButton btnAddCondition;
        private galriTra.Controls.lanvariaLinkLabel lbtnDeleteAll;
        private System.Windows.Forms.PictureBox pbDelete;
        private galriTra.Controls.lanvariaLabel lblCaption;
        private galriTra.Controls.lanvariaGridControl grdClients;
        private System.Windows.Forms.Panel pnlClientMain;
        private System.Windows.Forms.Splitter splitter;
        private galriTra.Controls.lanvariaTreeSimple treeGroups;
        private galriTra.Controls.lanvariaGridColumn ColumnNumber;
        private galriTra.Controls.lanvariaGridColumn ColumnCode;
        private galriTra.Controls.lanvariaGridColumn ColumnName;
        private galriTra.Controls.lanvariaGridView grvClients;
        private galriTra.Controls.lanvariaGridColumn ColumnTags;
        private galriTra.Controls.lanvariaLabel lblClientsCaption;
        private galriTra.Controls.lanvariaLabel lblF3;
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// RefreshData skips the tree rebuild while this is false; the constructor sets it true and
        /// nothing here clears it, so each qualifying VisibleChanged rebuilds the tree.
        /// </summary>
        private bool m_bNeedRefreshGroups;
        private lanvaria.Objects.CContragent m_Contragent;
        private EColorGroup m_eColorGroup;

        /// <summary>
        /// SearchConditionControl instances in on-screen order, top to bottom; RemoveCondition
        /// relies on that order to shift later entries up, and btnAddCondition_Click caps the count
        /// at 10.
        /// </summary>
        private System.Collections.ArrayList m_Conditions = new System.Collections.ArrayList();
        /// <summary>
        /// Data source of grdClients, holding CContragentRow wrappers; the edit paths index it
        /// through GetDataSourceRowIndex, not through the view's row handle.
        /// </summary>
        private System.Collections.ArrayList m_alContragents = new System.Collections.ArrayList();

        /// <summary>
        /// Returns pnlLeft, which SetSearchPanel may have replaced with a caller's panel.
        /// </summary>
        public Panel SearchPanel
        {
            get
            {
                return pnlLeft;
            }
        }

        /// <summary>
        /// Called with null for the Add button, and with the focused contragent for the Edit button
        /// and for a row double-click.
        /// </summary>
        public ContragentEventHandler OnEdit = null;
        /// <summary>
        /// Besides being raised, this also gates the refresh: ClientMainPage_VisibleChanged
        /// rebuilds the tree only when it is non-null.
        /// </summary>
        public EventHandler OnShown = null;
        /// <summary>
        /// Cross geometry used by DrawCross: its centre is at (Width - dstx, dsty) and each arm
        /// reaches w1 pixels each way; with the 12-pixel-wide pbDelete the lines run from (5,2) to
        /// (11,8) and from (5,8) to (11,2).
        /// </summary>
        private int dstx = 4;
        private int dsty = 5;
        private int w1 = 3;
        private galriTra.Controls.lanvariaGridColumn ColumnTag;

        /// <summary>
        /// InitializeComponent must run first, because the controls coloured and configured below
        /// are created there.
        /// </summary>
        public ClientMainPage(EColorGroup eColorGroup)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            m_eColorGroup = eColorGroup;
            ButtonBar.ColorGroup = txtSearch.ColorGroup = btnAddCondition.ColorGroup = btnShow.ColorGroup = treeGroups.ColorGroup = grvClients.ColorGroup = m_eColorGroup;
            grvClients.UseColorGroup = true;
            // The last argument is the tag that ButtonBar_OnButtonPressed switches on: 1 adds, 2
            // edits, 3 deletes.
            ButtonBar.RightButtons.Add(new ButtonProperty("Добавить", "Ctrl+N", (Keys)(Keys.Control | Keys.N), 1));
            ButtonBar.RightButtons.Add(new ButtonProperty("Редактировать", "Ctrl+E", (Keys)(Keys.Control | Keys.E), 2));
            ButtonBar.RightButtons.Add(new ButtonProperty("Удалить", "Ctrl+Del", (Keys)(Keys.Control | Keys.Delete), 3));
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
            m_bNeedRefreshGroups = true;
            // Gives pbDelete its first image; the disabled pen has the same colour as the
            // pnlShowHide background, so the cross blends in until a condition exists.
            DrawCross(false);

            // The grid stays bound to this one list instance; SearchClientsByGroup refills it in
            // place.
            this.grdClients.DataSource = m_alContragents;

            ColumnName.HighLighted = true;
        }

        #region Dispose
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

            // The image comes from DrawCross, not from the designer, so it is disposed here
            // whatever the value of disposing is.
            if (pbDelete.Image != null)
            {
                pbDelete.Image.Dispose();
                pbDelete.Image = null;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.pnlShowHide = new System.Windows.Forms.Panel();
            this.lblF3 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pbDelete = new System.Windows.Forms.PictureBox();
            this.lbtnDeleteAll = new galriTra.Controls.lanvariaLinkLabel();
            this.txtSearch = new galriTra.Controls.lanvariaTextEdit();
            this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.btnAddCondition = new galriTra.Controls.lanvariaButton();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlTopFilter = new System.Windows.Forms.Panel();
            this.lblCaption = new galriTra.Controls.lanvariaLabel();
            this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.pnlClientMain = new System.Windows.Forms.Panel();
            this.grdClients = new galriTra.Controls.lanvariaGridControl();
            this.grvClients = new galriTra.Controls.lanvariaGridView();
            this.ColumnCode = new galriTra.Controls.lanvariaGridColumn();
            this.ColumnName = new galriTra.Controls.lanvariaGridColumn();
            this.ColumnTag = new galriTra.Controls.lanvariaGridColumn();
            this.ColumnNumber = new galriTra.Controls.lanvariaGridColumn();
            this.splitter = new System.Windows.Forms.Splitter();
            this.treeGroups = new galriTra.Controls.lanvariaTreeSimple();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.lblClientsCaption = new galriTra.Controls.lanvariaLabel();
            this.ColumnTags = new galriTra.Controls.lanvariaGridColumn();
            this.pnlFilter.SuspendLayout();
            this.pnlShowHide.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSearch.Properties)).BeginInit();
            this.pnlTopFilter.SuspendLayout();
            this.pnlClient.SuspendLayout();
            this.pnlClientMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdClients)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grvClients)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlFilter
            // 
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(640, 108);
            this.pnlFilter.TabIndex = 5;
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.pnlShowHide.Controls.Add(this.lblF3);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new System.Drawing.Size(608, 68);
            this.pnlShowHide.TabIndex = 3;
            this.pnlShowHide.Resize += new System.EventHandler(this.pnlShowHide_Resize);
            // 
            // lblF3
            // 
            this.lblF3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblF3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblF3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.lblF3.Location = new System.Drawing.Point(486, 16);
            this.lblF3.Name = "lblF3";
            this.lblF3.Size = new System.Drawing.Size(24, 16);
            this.lblF3.TabIndex = 9;
            this.lblF3.Text = "F3";
            // 
            // pnlLeft
            // 
            this.pnlLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLeft.Controls.Add(this.pbDelete);
            this.pnlLeft.Controls.Add(this.lbtnDeleteAll);
            this.pnlLeft.Controls.Add(this.txtSearch);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Controls.Add(this.btnAddCondition);
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(480, 68);
            this.pnlLeft.TabIndex = 6;
            // 
            // pbDelete
            // 
            this.pbDelete.Location = new System.Drawing.Point(170, 42);
            this.pbDelete.Name = "pbDelete";
            this.pbDelete.Size = new System.Drawing.Size(12, 16);
            this.pbDelete.TabIndex = 22;
            this.pbDelete.TabStop = false;
            // 
            // lbtnDeleteAll
            // 
            this.lbtnDeleteAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbtnDeleteAll.LinkColor = System.Drawing.SystemColors.ControlText;
            this.lbtnDeleteAll.Location = new System.Drawing.Point(186, 40);
            this.lbtnDeleteAll.Name = "lbtnDeleteAll";
            this.lbtnDeleteAll.Size = new System.Drawing.Size(120, 16);
            this.lbtnDeleteAll.TabIndex = 21;
            this.lbtnDeleteAll.TabStop = true;
            this.lbtnDeleteAll.Text = "Удалить все условия";
            this.lbtnDeleteAll.Visible = false;
            this.lbtnDeleteAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbtnDeleteAll_LinkClicked);
            // 
            // txtSearch
            // 
            this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearch.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.txtSearch.EditValue = "";
            this.txtSearch.Location = new System.Drawing.Point(48, 8);
            this.txtSearch.MainColor = System.Drawing.Color.Empty;
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtSearch.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.txtSearch.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.txtSearch.Properties.Appearance.Options.UseBackColor = true;
            this.txtSearch.Properties.Appearance.Options.UseBorderColor = true;
            this.txtSearch.Properties.Appearance.Options.UseFont = true;
            this.txtSearch.Properties.AutoHeight = false;
            this.txtSearch.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.txtSearch.Size = new System.Drawing.Size(424, 19);
            this.txtSearch.TabIndex = 20;
            this.txtSearch.UseColorGroup = true;
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.pnlVert1.Location = new System.Drawing.Point(478, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 56);
            this.pnlVert1.TabIndex = 6;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblFilter1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(40, 16);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "Найти:";
            // 
            // btnAddCondition
            // 
            this.btnAddCondition.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnAddCondition.BackColor2 = System.Drawing.Color.White;
            this.btnAddCondition.BackColor3 = System.Drawing.Color.White;
            this.btnAddCondition.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.btnAddCondition.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.btnAddCondition.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAddCondition.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnAddCondition.Image = null;
            this.btnAddCondition.Location = new System.Drawing.Point(48, 36);
            this.btnAddCondition.Name = "btnAddCondition";
            this.btnAddCondition.Size = new System.Drawing.Size(112, 24);
            this.btnAddCondition.TabIndex = 2;
            this.btnAddCondition.Text = "Добавить условие";
            this.btnAddCondition.UseColorGroup = false;
            this.btnAddCondition.Click += new System.EventHandler(this.btnAddCondition_Click);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.White;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(488, 34);
            this.btnShow.Name = "btnShow";
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "Показать";
            this.btnShow.UseColorGroup = false;
            // 
            // pnlTopFilter
            // 
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.pnlTopFilter.Controls.Add(this.lblCaption);
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
            this.pnlTopFilter.TabIndex = 6;
            this.pnlTopFilter.DoubleClick += new System.EventHandler(this.pnlTopFilter_DoubleClick);
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCaption.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblCaption.Location = new System.Drawing.Point(8, 4);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(48, 17);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "Фильтр";
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnShowHide.Location = new System.Drawing.Point(584, 8);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(12, 12);
            this.btnShowHide.TabIndex = 1;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 56;
            // 
            // pnlClient
            // 
            this.pnlClient.Controls.Add(this.pnlClientMain);
            this.pnlClient.Controls.Add(this.lanvariaLabel1);
            this.pnlClient.Controls.Add(this.lblClientsCaption);
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(0, 108);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(640, 313);
            this.pnlClient.TabIndex = 57;
            // 
            // pnlClientMain
            // 
            this.pnlClientMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlClientMain.BackColor = System.Drawing.Color.White;
            this.pnlClientMain.Controls.Add(this.grdClients);
            this.pnlClientMain.Controls.Add(this.splitter);
            this.pnlClientMain.Controls.Add(this.treeGroups);
            this.pnlClientMain.Location = new System.Drawing.Point(18, 24);
            this.pnlClientMain.Name = "pnlClientMain";
            this.pnlClientMain.Size = new System.Drawing.Size(597, 276);
            this.pnlClientMain.TabIndex = 23;
            // 
            // grdClients
            // 
            this.grdClients.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdClients.EmbeddedNavigator.Name = "";
            this.grdClients.Location = new System.Drawing.Point(223, 0);
            this.grdClients.MainView = this.grvClients;
            this.grdClients.Name = "grdClients";
            this.grdClients.Size = new System.Drawing.Size(374, 276);
            this.grdClients.TabIndex = 22;
            this.grdClients.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.grvClients});
            // 
            // grvClients
            // 
            this.grvClients.Appearance.FocusedCell.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(228)))));
            this.grvClients.Appearance.FocusedCell.ForeColor = System.Drawing.SystemColors.WindowText;
            this.grvClients.Appearance.FocusedCell.Options.UseBackColor = true;
            this.grvClients.Appearance.FocusedCell.Options.UseForeColor = true;
            this.grvClients.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(228)))));
            this.grvClients.Appearance.FocusedRow.ForeColor = System.Drawing.SystemColors.WindowText;
            this.grvClients.Appearance.FocusedRow.Options.UseBackColor = true;
            this.grvClients.Appearance.FocusedRow.Options.UseForeColor = true;
            this.grvClients.Appearance.HeaderPanel.BackColor = System.Drawing.Color.White;
            this.grvClients.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.grvClients.Appearance.HeaderPanel.Options.UseBackColor = true;
            this.grvClients.Appearance.HeaderPanel.Options.UseFont = true;
            this.grvClients.Appearance.Row.Options.UseTextOptions = true;
            this.grvClients.Appearance.Row.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.grvClients.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.grvClients.ColumnPanelRowHeight = 20;
            this.grvClients.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.ColumnCode,
            this.ColumnName,
            this.ColumnTag,
            this.ColumnNumber});
            this.grvClients.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.grvClients.GridControl = this.grdClients;
            this.grvClients.Name = "grvClients";
            this.grvClients.OptionsBehavior.Editable = false;
            this.grvClients.OptionsCustomization.AllowColumnMoving = false;
            this.grvClients.OptionsCustomization.AllowFilter = false;
            this.grvClients.OptionsCustomization.AllowGroup = false;
            this.grvClients.OptionsMenu.EnableColumnMenu = false;
            this.grvClients.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.grvClients.OptionsSelection.EnableAppearanceHideSelection = false;
            this.grvClients.OptionsView.ShowGroupPanel = false;
            this.grvClients.OptionsView.ShowHorzLines = false;
            this.grvClients.OptionsView.ShowIndicator = false;
            this.grvClients.PaintStyleName = "Flat";
            this.grvClients.RowHeight = 18;
            this.grvClients.DoubleClick += new System.EventHandler(this.grvClients_DoubleClick);
            // 
            // ColumnCode
            // 
            this.ColumnCode.Caption = "Код клиента";
            this.ColumnCode.FieldName = "Code";
            this.ColumnCode.Name = "ColumnCode";
            this.ColumnCode.Visible = true;
            this.ColumnCode.VisibleIndex = 0;
            // 
            // ColumnName
            // 
            this.ColumnName.Caption = "Наименование / Имя";
            this.ColumnName.FieldName = "Name";
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.Visible = true;
            this.ColumnName.VisibleIndex = 1;
            // 
            // ColumnTag
            // 
            this.ColumnTag.Caption = "Теги";
            this.ColumnTag.FieldName = "Tags";
            this.ColumnTag.Name = "ColumnTag";
            this.ColumnTag.Visible = true;
            this.ColumnTag.VisibleIndex = 2;
            // 
            // ColumnNumber
            // 
            this.ColumnNumber.Caption = "Номер";
            this.ColumnNumber.FieldName = "Number";
            this.ColumnNumber.Name = "ColumnNumber";
            this.ColumnNumber.Visible = true;
            this.ColumnNumber.VisibleIndex = 3;
            // 
            // splitter
            // 
            this.splitter.Location = new System.Drawing.Point(218, 0);
            this.splitter.MinExtra = 100;
            this.splitter.MinSize = 110;
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(5, 276);
            this.splitter.TabIndex = 21;
            this.splitter.TabStop = false;
            this.splitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter_SplitterMoved);
            // 
            // treeGroups
            // 
            this.treeGroups.AutoCheckParent = false;
            this.treeGroups.BackColor = System.Drawing.Color.White;
            this.treeGroups.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.treeGroups.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.treeGroups.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeGroups.DrawCheckBoxes = false;
            this.treeGroups.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.treeGroups.Location = new System.Drawing.Point(0, 0);
            this.treeGroups.MainColor = System.Drawing.Color.Empty;
            this.treeGroups.MultiSelect = false;
            this.treeGroups.Name = "treeGroups";
            this.treeGroups.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.treeGroups.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
            this.treeGroups.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
            this.treeGroups.Size = new System.Drawing.Size(218, 276);
            this.treeGroups.TabIndex = 20;
            this.treeGroups.NodeSelected += new galriTra.Controls.DoOnNodeSelectedTreeSimple(this.treeGroups_NodeSelected);
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lanvariaLabel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lanvariaLabel1.Location = new System.Drawing.Point(16, 8);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(98, 16);
            this.lanvariaLabel1.TabIndex = 0;
            this.lanvariaLabel1.Text = "Группы клиентов:";
            // 
            // lblClientsCaption
            // 
            this.lblClientsCaption.AutoSize = true;
            this.lblClientsCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblClientsCaption.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblClientsCaption.Location = new System.Drawing.Point(238, 8);
            this.lblClientsCaption.Name = "lblClientsCaption";
            this.lblClientsCaption.Size = new System.Drawing.Size(97, 16);
            this.lblClientsCaption.TabIndex = 0;
            this.lblClientsCaption.Text = "Список клиентов:";
            // 
            // ColumnTags
            // 
            this.ColumnTags.Caption = "Теги";
            this.ColumnTags.FieldName = "Tags";
            this.ColumnTags.Name = "ColumnTags";
            this.ColumnTags.Visible = true;
            this.ColumnTags.VisibleIndex = 2;
            // 
            // ClientMainPage
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlClient);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.pnlFilter);
            this.Name = "ClientMainPage";
            this.Size = new System.Drawing.Size(640, 480);
            this.VisibleChanged += new System.EventHandler(this.ClientMainPage_VisibleChanged);
            this.pnlFilter.ResumeLayout(false);
            this.pnlShowHide.ResumeLayout(false);
            this.pnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtSearch.Properties)).EndInit();
            this.pnlTopFilter.ResumeLayout(false);
            this.pnlClient.ResumeLayout(false);
            this.pnlClientMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdClients)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grvClients)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// With the designer layout, sender's parent is pnlLeft (pnl3), then pnlShowHide and
        /// pnlFilter; the fourth level is this UserControl, which is not a Panel, so pnl stays null
        /// and only Panel ancestors are resized.
        /// </summary>
        private void RemoveCondition(object sender, SearchConditionControl ConditionControl)
        {
            Panel pnl3 = ((sender as Control).Parent as Panel);
            Panel pnl2 = (pnl3.Parent as Panel);
            Panel pnl1 = (pnl2.Parent as Panel);
            Panel pnl = ((pnl1.Parent as Panel) == null) ? null : (pnl1.Parent as Panel);

            // The index is taken before removal, so the loop starts at the entry that moved into
            // the removed slot and shifts only the controls that were below it.
            int iIndex = m_Conditions.IndexOf(ConditionControl);
            m_Conditions.Remove(ConditionControl);
            // Each condition takes its height plus an 8-pixel gap; with a 24-pixel control, h is
            // 32, and every later condition, each panel and the button, link and cross move up or
            // shrink by 32.
            int h = (ConditionControl).Height + 8;
            for (int i = iIndex; i < m_Conditions.Count; i++)
            {
                SearchConditionControl control = (m_Conditions[i] as SearchConditionControl);
                control.Location -= new Size(0, h);
            }
            pnl1.Height -= h;
            pnl2.Height -= h;
            pnl3.Height -= h;

            if (pnl != null)
            {
                pnl.Height -= h;
            }

            pnlVert1.Height -= h;
            btnAddCondition.Location -= new Size(0, h);
            lbtnDeleteAll.Location -= new Size(0, h);
            pbDelete.Location -= new Size(0, h);
            // Disposing the control also removes it from pnl3.
            ConditionControl.Dispose();
            ConditionControl = null;

            // After the last condition goes, the link is hidden and the cross is redrawn in the
            // background colour.
            if (m_Conditions.Count == 0)
            {
                lbtnDeleteAll.Visible = false;
                DrawCross(false);
            }
        }

        /// <summary>
        /// The count is taken once because the list shrinks on each call; removing index 0 every
        /// time empties it, and each removal shifts the rest up.
        /// </summary>
        private void RemoveConditions(object sender)
        {
            int iAmount = m_Conditions.Count;
            for (int i = 0; i < iAmount; i++)
            {
                RemoveCondition(sender, m_Conditions[0] as SearchConditionControl);
            }
        }

        /// <summary>
        /// Each call replaces pbDelete.Image with a fresh bitmap the size of the box and draws two
        /// 2-pixel diagonals: red when enabled, background-coloured when not.
        /// </summary>
        private void DrawCross(bool bEnable)
        {
            pbDelete.Image = new Bitmap(pbDelete.Width, pbDelete.Height);

            Graphics g = Graphics.FromImage(pbDelete.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Pen p = null;
            if (bEnable)
            {
                p = new Pen(Color.FromArgb(220, 49, 39), 2.0f);
            }
            else
            {
                p = new Pen(Color.FromArgb(235, 240, 220), 2.0f);
            }

            g.DrawLine(p, (pbDelete.Width - dstx - w1), (dsty - w1), (pbDelete.Width - dstx + w1), (dsty + w1));
            g.DrawLine(p, (pbDelete.Width - dstx - w1), (dsty + w1), (pbDelete.Width - dstx + w1), (dsty - w1));
            g.Dispose();
        }

        /// <summary>
        /// Counts only conditions whose IsSet is true; for example 3 set out of 5 gives "Фильтр:
        /// задано 3 условий", and none set gives the plain caption.
        /// </summary>
        private void RefreshTopFilterCaption()
        {
            bool bEnable = false;
            int iSearchConditionCount = 0;
            foreach (SearchConditionControl condition in m_Conditions)
            {
                if (condition.IsSet)
                {
                    bEnable = true;
                    iSearchConditionCount++;
                }
            }
            if (bEnable)
            {
                lblCaption.Text = string.Format("{0}: задано {1} условий", m_csTopFilterCaption, iSearchConditionCount);
            }
            else
            {
                lblCaption.Text = m_csTopFilterCaption;
            }
        }

        /// <summary>
        /// Returns without work when there is no CP service, in design mode, or when the refresh
        /// flag is false.
        /// </summary>
        private void RefreshData()
        {
            if (ClientStatic.CP == null || DesignMode || !m_bNeedRefreshGroups) return;
            RefreshGroupsTree(treeGroups);
        }

        /// <summary>
        /// Items[0] is always the "all clients" root, tagged Guid.Empty, which
        /// treeGroups_NodeSelected checks for. Each group row is an object[] of {id, parent id,
        /// name}. A group with an empty parent goes under the root. Any other group is attached
        /// only if its parent appeared earlier in the list, because the lookup sees only groups
        /// already processed.
        /// </summary>
        private void RefreshGroupsTree(galriTra.Controls.lanvariaTreeSimple Tree)
        {
            Tree.Items.Clear();
            Tree.Redraw();
            System.Collections.Hashtable hashTable = new System.Collections.Hashtable();

            TreeSimpleItemInfo noGroupNode = new TreeSimpleItemInfo();
            noGroupNode.Tag = Guid.Empty;
            noGroupNode.Text = "Все клиенты";
            noGroupNode.Opened = true;
            noGroupNode.Checked = false;
            noGroupNode.ParentTree = Tree;
            noGroupNode.Parent = null;
            Tree.Items.Add(noGroupNode);
            ArrayList alClientGroups = null;

            // The list is filled by reference, and the loop below relies on the call leaving it
            // non-null.
            ClientStatic.CP.OfficeContragents_GetClientGroups(ref alClientGroups);
            object[] arrClientGroups = null;

            for (int iGroup = 0; iGroup < alClientGroups.Count; iGroup++)
            {
                arrClientGroups = alClientGroups[iGroup] as object[];
                Guid gClientGroup = (Guid)arrClientGroups[0];
                Guid gParent = (Guid)arrClientGroups[1];
                string sName = Convert.ToString(arrClientGroups[2]);
                TreeSimpleItemInfo node = new TreeSimpleItemInfo();
                node.Tag = gClientGroup;
                node.Text = sName;
                node.Opened = true;
                node.Checked = false;
                node.ParentTree = Tree;
                if (gParent == Guid.Empty)
                {
                    node.Parent = noGroupNode;
                    noGroupNode.Children.Add(node);
                }
                else if (hashTable.Contains(gParent))
                {
                    TreeSimpleItemInfo parentNode = hashTable[gParent] as TreeSimpleItemInfo;
                    node.Parent = parentNode;
                    parentNode.Children.Add(node);
                }
                else
                {
                    // The orphan is logged and left without a parent, but it is still added to the
                    // table below, so its own children attach to that detached node.
                    ClientStatic.Log("ClientContragents: Incorrect DB data found");
                }
                // Hashtable.Add throws on a group id already present, so duplicate ids end the
                // build with an exception.
                hashTable.Add(gClientGroup, node);
            }
            Tree.Redraw();
        }

        /// <summary>
        /// A null or empty panel is ignored. Otherwise pnlLeft points at the new panel, which moves
        /// into pnlShowHide, and pnlFilter grows by the height difference; for example, a 100-pixel
        /// panel against a 68-pixel pnlShowHide adds 32 to pnlFilter.
        /// </summary>
        public void SetSearchPanel(Panel SearchPanel)
        {
            if (SearchPanel != null && SearchPanel.Controls.Count > 0)
            {
                pnlLeft = SearchPanel;
                SearchPanel.Parent = pnlShowHide;
                int deltaHeight = SearchPanel.Height - pnlShowHide.Height;
                pnlShowHide.Height = pnlLeft.Height = SearchPanel.Height;
                pnlFilter.Height += deltaHeight;
            }
        }

        /// <summary>
        /// Guid.Empty matches the tag of the root "all clients" node.
        /// </summary>
        private void SearchClientsByGroup()
        {
            SearchClientsByGroup(Guid.Empty);
        }

        /// <summary>
        /// Refills m_alContragents from CP, then rebinds the grid inside BeginUpdate/EndUpdate.
        /// Setting DataSource to null and back makes the grid re-read the refilled list. Focus goes
        /// back to the first row whose Name equals the previously focused one, or to row 0 when
        /// nothing was focused. Any exception is logged, not rethrown.
        /// </summary>
        private void SearchClientsByGroup(Guid gIdGroup)
        {
            if (ClientStatic.CP == null || DesignMode) return;

            System.Collections.ArrayList al;
            try
            {
                m_alContragents.Clear();
                ClientStatic.CP.OfficeContragents_SearchClientsByGroup(gIdGroup, out al);

                if (al == null)
                {
                    ClientStatic.Log("ClientContragents: Ошибка при получении данных из БД");
                }

                CContragentRow ccontrr;
                foreach (lanvaria.Objects.CContragent con in al)
                {
                    ccontrr = new CContragentRow(con);
                    m_alContragents.Add(ccontrr);
                }

                CContragentRow contFocused = null;
                int index = this.grvClients.FocusedRowHandle;
                if (index >= 0)
                {
                    contFocused = this.grvClients.GetRow(index) as CContragentRow;
                }

                this.grvClients.BeginUpdate();
                try
                {
                    this.grdClients.RefreshDataSource();
                    this.grdClients.DataSource = null;
                    this.grdClients.DataSource = m_alContragents;
                    this.grdClients.RefreshDataSource();

                    if (contFocused != null)
                    {
                        // LocateByValue searches from row 0, so when names repeat, the first match
                        // gets focus.
                        index = this.grvClients.LocateByValue(0, ColumnName, contFocused.Name) ;

                        if (index >= 0)
                        {
                            this.grvClients.FocusedRowHandle = index;
                        }

                    }
                    else if (this.grvClients.RowCount > 0)
                    {
                        this.grvClients.FocusedRowHandle = 0;
                    }
                }
                finally
                {
                    this.grvClients.EndUpdate();
                }
            }
            catch (Exception e)
            {
                ClientStatic.Log(e);
            }
        }

        #region User Events
        /// <summary>
        /// Double-clicking the header strip flips the arrow itself and then applies it, giving the
        /// same result as the button.
        /// </summary>
        private void pnlTopFilter_DoubleClick(object sender, System.EventArgs e)
        {
            if (btnShowHide.ButtonType == EUpDownButtonType.Up)
            {
                btnShowHide.ButtonType = EUpDownButtonType.Down;
            }
            else
            {
                btnShowHide.ButtonType = EUpDownButtonType.Up;
            }
            SetShowHideState();
        }

        /// <summary>
        /// Applies whatever ButtonType the button has at this point, without changing it here.
        /// </summary>
        private void btnShowHide_Click(object sender, System.EventArgs e)
        {
            SetShowHideState();
        }

        private void SetShowHideState()
        {
            pnlFilter.SuspendLayout();
            try
            {
                if (btnShowHide.ButtonType == EUpDownButtonType.Down)
                {
                    pnlShowHide.Hide();
                    // 40 pixels keeps just the header strip (pnlTopFilter at y 16, 24 high), and
                    // the caption is refreshed to show how many conditions are set.
                    pnlFilter.Height = 40;
                    RefreshTopFilterCaption();
                }
                else
                {
                    // Restores the designer height plus one step per condition, assuming all
                    // conditions share the first one's height; for example, two 24-pixel
                    // conditions give 108 + 2 × 32 = 172.
                    pnlFilter.Height = 108;
                    if (m_Conditions.Count > 0)
                    {
                        pnlFilter.Height += m_Conditions.Count * ((m_Conditions[0] as SearchConditionControl).Height + 8);
                    }
                    pnlShowHide.Show();
                }
            }
            finally
            {
                pnlFilter.ResumeLayout();
            }
        }

        private void ButtonBar_OnButtonPressed(Object Tag)
        {
            // Tag 3, the delete button, has no action here, and so does any other tag.
            switch ((int)Tag)
            {
                case 1:
                    if (OnEdit != null) OnEdit.Invoke(null);
                    break;
                case 2:
                    if (OnEdit != null)
                    {
                        int i = this.grvClients.FocusedRowHandle;
                        // A negative handle means no focused row. The focused handle is mapped to a data source
                        // index because sorting can make the view order differ from
                        // m_alContragents.
                        if (i >= 0)
                        {
                            OnEdit.Invoke((m_alContragents[this.grvClients.GetDataSourceRowIndex(i)] as CContragentRow).Contragent);
                        }
                    }
                    break;
                case 3:
                    break;
                default:
                    break;
            }
        }

        private void btnAddCondition_Click(object sender, System.EventArgs e)
        {
            // Walks the same parent chain as RemoveCondition, starting from the button, so adding
            // and removing resize the same panels.
            Panel pnl3 = ((sender as lanvariaButton).Parent as Panel);
            Panel pnl2 = (pnl3.Parent as Panel);
            Panel pnl1 = (pnl2.Parent as Panel);
            Panel pnl = ((pnl1.Parent as Panel) == null) ? null : (pnl1.Parent as Panel);
            // The link and the red cross are set before the limit check, so they stay on even when
            // the eleventh add is refused.
            lbtnDeleteAll.Visible = true;
            DrawCross(true);

            if (m_Conditions.Count >= 10)
            {
                ClientStatic.Notify.ShowWarning("Количество условий не может быть больше 10");
                return;
            }

            SearchConditionControl control = new SearchConditionControl();
            // The new condition takes the button's current slot, 30 pixels further left, and the
            // button, link and cross then move down one step below it.
            control.Location = new Point(btnAddCondition.Location.X - 30, btnAddCondition.Location.Y);
            control.Parent = pnl3;
            control.OnRemove += new EventHandler(ConditionControl_Remove);
            control.OnEditValueChanged += new EventHandler(ConditionControl_EditValueChanged);
            m_Conditions.Add(control);
            int h = (control).Height + 8;
            pnl3.Height += h;
            pnl2.Height += h;
            pnl1.Height += h;

            if (pnl != null)
            {
                pnl.Height += h;
            }

            pnlVert1.Height += h;
            btnAddCondition.Location += new Size(0, h);
            lbtnDeleteAll.Location += new Size(0, h);
            pbDelete.Location += new Size(0, h);
        }

        private void lbtnDeleteAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            RemoveConditions(sender);
            lbtnDeleteAll.Visible = false;
        }

        /// <summary>
        /// The sender is the condition control itself, whose parent is pnl3, so RemoveCondition's
        /// parent walk works from it.
        /// </summary>
        private void ConditionControl_Remove(object sender, EventArgs args)
        {
            SearchConditionControl SearchConditionControl = sender as SearchConditionControl;
            RemoveCondition(sender, SearchConditionControl);
        }

        private void ConditionControl_EditValueChanged(object sender, EventArgs args)
        {
            RefreshTopFilterCaption();
        }
        #endregion

        #region IContragentPage
        System.Windows.Forms.DockStyle IContragentPage.Dock
        {
            set
            {
                this.Dock = value;
            }
        }

        System.Windows.Forms.Control IContragentPage.Parent
        {
            set
            {
                base.Parent = value;
            }
        }

        bool IContragentPage.Visible
        {
            set
            {
                base.Visible = value;
            }
        }

        public lanvaria.Objects.CContragent Contragent
        {
            set
            {
                m_Contragent = value;
            }
            get
            {
                return m_Contragent;
            }
        }
        #endregion
        #region IClientControl
        public void ClientShow()
        {
        }

        public void ClientHide()
        {
        }
        #endregion

        /// <summary>
        /// Acts only on a left-button double-click over a data row, and maps the focused row handle
        /// through GetDataSourceRowIndex so a sorted view still picks the right contragent.
        /// </summary>
        private void grvClients_DoubleClick(object sender, EventArgs e)
        {
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                Point pt = this.grdClients.PointToClient(Control.MousePosition);
                DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = this.grvClients.CalcHitInfo(pt);
                if (info.InRow)
                {
                    this.OnRowDblClick((m_alContragents[this.grvClients.GetDataSourceRowIndex(this.grvClients.FocusedRowHandle)] as CContragentRow).Contragent);
                }
            }
        }

        private void OnRowDblClick(lanvaria.Objects.CContragent Contragent)
        {
            if(this.OnEdit != null)
                this.OnEdit(Contragent);
        }

        /// <summary>
        /// Refreshes and notifies only on becoming visible, and only when OnShown is assigned.
        /// </summary>
        private void ClientMainPage_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible == true && this.OnShown != null)
            {
                this.RefreshData();
                this.OnShown(sender, e);
            }
        }

        /// <summary>
        /// Right-aligns btnShow at a fixed 96 pixels with a 10-pixel margin, puts lblF3 above it,
        /// and gives pnlLeft and every condition the remaining width; for example, a 608-pixel
        /// pnlShowHide gives btnShow.Left 502 and a width of 494.
        /// </summary>
        private void pnlShowHide_Resize(object sender, EventArgs e)
        {
            pnlFilter.SuspendLayout();
            this.SuspendLayout();
            int left = 10;
            this.btnShow.Width = 96;
            this.btnShow.Left = this.pnlShowHide.Width - this.btnShow.Width - left;
            this.btnShowHide.Left = pnlTopFilter.Width - this.btnShowHide.Width - left;
            this.lblF3.Left = this.btnShow.Left;
            int width = this.pnlShowHide.Size.Width - this.btnShow.Width - (left * 2) + 2;
            try
            {
                this.pnlLeft.Width = width;
                foreach (SearchConditionControl condition in m_Conditions)
                    condition.Width = width;
            }
            finally
            {
                this.pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
        }

        private void splitter_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Keeps the list caption 15 pixels right of the grid's left edge, which moves with the
            // splitter.
            this.lblClientsCaption.Left = this.grdClients.Left + 15;
        }

        private void treeGroups_NodeSelected(TreeSimpleItemInfo item)
        {
            // The root node is compared by reference and loads with Guid.Empty; any other node's
            // Tag holds its group Guid.
            if (item == treeGroups.Items[0])
            {
                this.SearchClientsByGroup();
                return;
            }
            Guid gContragent = (Guid)item.Tag;
            this.SearchClientsByGroup(gContragent);
        }

    }
}
