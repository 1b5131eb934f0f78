/*
 * Shows the call-center control-event rules in a grid and lets the user add, edit, delete and
 * switch rules on or off, with each action gated by a user right. Rows are loaded from
 * ClientStatic.CP on ClientShow and wrapped in CCtrlEventRow so the grid can show Active and Name.
 * Add and edit open no editor here: they store the chosen rule (null for a new one) in m_Rule and
 * raise ModifyClick, and the handler reads it back through Rule. Deletion and activity changes go
 * straight to the server, and a later RefreshData refocuses the row whose Id matches m_Rule.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Service.ControlEvents;

namespace galriTra.CallCenter.Events.Controls
{
    public class SettingsControl : UserControl, IClientControl, IClientKeyDown
    {
        private lanvariaButtonBar ButtonBar;
        private lanvariaLabel lblCaption;
        private System.ComponentModel.Container components;
        private lanvariaGridUI grdList;
        private ORepositoryItemCheckEdit chkSelected;
        private OGrid2.CDataColumn colChecked;
        private OGrid2.CDataColumn colId = new OGrid2.CDataColumn("", "Id");

        private OGrid2.CDataColumn colName;
        private OGrid2.CDataColumn colConsistence;
        private OGrid2.CDataColumn colInterval;
        private OGrid2.CDataColumn colLevel;

        #region Свойства

        public event EventHandler ModifyClick;
        /// <summary>
        /// Returns null both for a new rule and when the stored object is not a CCEBase; the setter
        /// accepts any value, and RefreshData uses it to choose the row to focus.
        /// </summary>
        public CCEBase Rule
        {
            get { return m_Rule as CCEBase; }
            set { m_Rule = value; }
        }
        #endregion

        #region Переменные

        private object m_Rule = null;
        /// <summary>
        /// Prefix for localisation keys, so for example the name column caption is looked up as
        /// cli.modules.cc.cevents.table.name.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.cevents.";
        #endregion

        #region Конструктор

        public SettingsControl()
        {
            // Order matters: InitializeComponent creates grdList, InitializeGridControl then
            // creates the column objects and hooks grid events, and only after that can
            // SetLanguage set column captions without reaching null fields.
            InitializeComponent();
            InitializeGridControl();

            SetLanguage();

            EColorGroup cg = ParentCallcenterEvents.ColorGroup;

            ButtonBar.ColorGroup = cg;
            grdList.ColorGroup = cg;

            colChecked.HighLighted = true;
            colName.HighLighted = true;

            string lang;

            // Each button is added only when the user holds the matching right; the last argument
            // (1, 2 or 3) is the tag ButtonBar_OnButtonPressed switches on, so a missing right
            // leaves neither button nor shortcut for that action.
            if (ClientStatic.User.RightIsSet("CCEvents_Create"))
            {
                lang = lanvaria.Objects.Lang.Get("cli.buttons.add", "Добавить");
                ButtonBar.RightButtons.Add(new ButtonProperty(lang, "Ctrl + N", Keys.N | Keys.Control, 1));
            }
            if (ClientStatic.User.RightIsSet("CCEvents_Redactor"))
            {
                lang = lanvaria.Objects.Lang.Get("cli.buttons.edit", "Редактировать");
                ButtonBar.RightButtons.Add(new ButtonProperty(lang, "Ctrl + E", Keys.E | Keys.Control, 2));
            }
            if (ClientStatic.User.RightIsSet("CCEvents_Delete"))
            {
                lang = lanvaria.Objects.Lang.Get("cli.buttons.delete", "Удалить");
                ButtonBar.RightButtons.Add(new ButtonProperty(lang, "Del", Keys.Delete, 3));
            }
            // Without the activity right the Active checkbox cannot be toggled, so no activity
            // change is sent.
            chkSelected.Readonly = !ClientStatic.User.RightIsSet("CCEvents_Activity");
        }

        #endregion

        #region Работа с гридом

        private void InitializeGridControl()
        {
            chkSelected = new ORepositoryItemCheckEdit();
            colChecked = new OGrid2.CDataColumn("", "Active");
            colChecked.ColumnEdit = chkSelected;
            colChecked.Width = 1.73f;

            colName = new OGrid2.CDataColumn("", "Name");
            colName.Width = 21.19f;
            colConsistence = new OGrid2.CDataColumn("", "#Состав");
            colConsistence.Width = 9.025f;

            colInterval = new OGrid2.CDataColumn("", "#Интервал");
            colInterval.Width = 9.025f;

            colLevel = new OGrid2.CDataColumn("", "#Граница");
            colLevel.Width = 9.025f;

            grdList.CellValueChanged += new OGrid2.CellValueChangedEventHandler(grdList_CellValueChanged);
            grdList.DoubleClick += new EventHandler(grdList_DoubleClick);

            grdList.Columns = new OGrid2.CDataColumn[] { colChecked, colName, colConsistence, colInterval, colLevel };
            grdList.SortColumn(colName, true);
        }
        #endregion

        #region Component Designer generated code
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

        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.lblCaption = new galriTra.Controls.lanvariaLabel();
            this.grdList = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(696, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblCaption.Location = new System.Drawing.Point(16, 16);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(176, 13);
            this.lblCaption.TabIndex = 3;
            this.lblCaption.Text = "#Правила контрольных событий:";
            // 
            // grdList
            // 
            this.grdList.AllowColumnResize = true;
            this.grdList.AllowSort = true;
            this.grdList.AllowToolTip = false;
            this.grdList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdList.BackColor = System.Drawing.Color.White;
            this.grdList.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdList.BorderWidth = 1;
            this.grdList.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdList.DataSource = null;
            this.grdList.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdList.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdList.DrawLines = false;
            this.grdList.FocusedColumn = null;
            this.grdList.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdList.HeaderHeight = 22;
            this.grdList.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.grdList.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdList.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdList.LoadColumnWidthFromRegistry = true;
            this.grdList.Location = new System.Drawing.Point(16, 32);
            this.grdList.MultiSelect = false;
            this.grdList.Name = "grdList";
            this.grdList.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.grdList.Size = new System.Drawing.Size(664, 381);
            this.grdList.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdList.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdList.TabIndex = 17;
            this.grdList.Text = "oGrid1";
            this.grdList.TopPixel = 0;
            this.grdList.TopRowIndex = 0;
            // 
            // SettingsControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.grdList);
            this.Controls.Add(this.lblCaption);
            this.Name = "SettingsControl";
            this.Size = new System.Drawing.Size(696, 480);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Work with language

        private void SetLanguage()
        {
            colName.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.name", "Название");
            colConsistence.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.structure", "Состав");
            colInterval.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.interval", "Интервал");
            colLevel.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.level", "Граница");
            lblCaption.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.rulesheader", "Правила контрольных событий:");
        }
        #endregion

        #region IClientControl
        public void ClientShow()
        {
            RefreshData();
        }

        public void ClientHide()
        {
        }

        #endregion

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            this.ButtonBar.KeyDownFromMainForm(e);
        }
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Edit and delete act on the focused row and do nothing when no row is focused, that
            // is when the handle is below 0.
            switch ((int)Tag)
            {
                case 1: // добавить
                    CreateRule();
                    break;
                case 2: // редактировать
                    if (grdList.FocusedRowHandle >= 0)
                    {
                        object o = grdList.GetRow(grdList.FocusedRowHandle);
                        CCtrlEventRow f = o as CCtrlEventRow;
                        object rule = f.CtrlEvent;
                        ModifyRule(rule);
                    }
                    break;
                case 3: // удалить
                    if (grdList.FocusedRowHandle >= 0)
                    {
                        object o = grdList.GetRow(grdList.FocusedRowHandle);

                        CCtrlEventRow f = o as CCtrlEventRow;
                        object rule = f.CtrlEvent;
                        DeleteRule(rule);
                    }
                    break;
            }
        }

        private void grvList_DoubleClick(object sender, EventArgs e)
        {
            Point pt = grdList.PointToClient(System.Windows.Forms.Control.MousePosition);
            OGrid2.GridHitInfo hi = grdList.CalcHitInfo(pt);
            if (hi.InRow && hi.RowHandle >= 0)
            {
                object o = grdList.GetRow(hi.RowHandle);
                CCtrlEventRow f = o as CCtrlEventRow;
                object rule = f.CtrlEvent;
                ModifyRule(rule);
            }
        }

        private void CreateRule()
        {
            ModifyRule(null);
        }
        /// <summary>
        /// The value stays in m_Rule until RefreshData finds a row with the same Id; ModifyClick
        /// carries null sender and arguments, so handlers must read Rule to tell a new rule from an
        /// edit.
        /// </summary>
        private void ModifyRule(object rule)
        {
            m_Rule = rule;
            if (ModifyClick != null)
                ModifyClick(null, null);
        }
        private void DeleteRule(object rule)
        {
            if (rule == null || ClientStatic.CP == null) return;
            try
            {
                // On success the grid is reloaded; if the delete throws, the error is logged under
                // the CCEEvents tag and the grid keeps its old rows.
                ClientStatic.CP.CallCenter_Events_Delete((rule as CCEBase).Id);
                RefreshData();
            }
            catch (Exception ex)
            {
                ClientStatic.Log("CCEEvents", ex);
            }
        }

        /// <summary>
        /// Grid row wrapper around one rule: Active reads and writes the wrapped rule itself, so a
        /// checkbox change alters the same CCEBase that grdList_CellValueChanged then sends.
        /// </summary>
        public class CCtrlEventRow
        {
            public CCtrlEventRow(CCEBase cevent)
            {
                this.m_Event = cevent;
            }
            public bool Active
            {
                get { return m_Event.Active; }
                set { m_Event.Active = value; }
            }
            public string Name
            {
                get { return m_Event.Name; }
            }
            public CCEBase CtrlEvent
            {
                get { return m_Event; }
            }
            private CCEBase m_Event;
        }

        /// <summary>
        /// Skipped in the designer or without a server connection; otherwise every rule is wrapped
        /// in a fresh CCtrlEventRow list that replaces the grid's data source.
        /// </summary>
        private void RefreshData()
        {
            if (this.DesignMode || ClientStatic.CP == null) return;

            try
            {
                ArrayList lst = ClientStatic.CP.CallCenter_Events_GetAll();

                try
                {
                    ArrayList ObjList = new ArrayList();

                    foreach (CCEBase cevent in lst)
                    {
                        ObjList.Add(new CCtrlEventRow(cevent));
                    }

                    // EndUpdate sits in the finally block so the grid leaves update mode even if
                    // the focus search throws; the outer catch then logs the error.
                    grdList.BeginUpdate();
                    grdList.DataSource = ObjList;

                    // Focuses the rule last passed to ModifyRule, matched by Id, then clears
                    // m_Rule so later refreshes keep the user's own focus; if no row matches,
                    // m_Rule stays set for the next refresh.
                    if (m_Rule != null)
                        for (int i = 0; i < ObjList.Count; i++)
                            if ((ObjList[i] as CCtrlEventRow).CtrlEvent.Id == ((CCEBase)m_Rule).Id)
                            {
                                grdList.FocusedRowHandle = grdList.GetRowHandle(i);
                                m_Rule = null;
                                break;
                            }
                }
                finally
                {
                    grdList.EndUpdate();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Reacts only to the Active column and sends the rule's Id with its Active flag; nothing
        /// is sent without a server connection.
        /// </summary>
        private void grdList_CellValueChanged(object sender, OGrid2.CellValueChangedEventArgs e)
        {
            if (e.Column != colChecked)
                return;

            object o = grdList.GetRow(e.RowHandle);
            if (o == null) return;

            CCtrlEventRow f = o as CCtrlEventRow;
            object rule = f.CtrlEvent;

            CCEBase cevent = rule as CCEBase;
            if (ClientStatic.CP != null)
                ClientStatic.CP.CallCenter_Events_ChangeActive(cevent.Id, cevent.Active);
        }


        private void grdList_DoubleClick(object sender, EventArgs e)
        {
            // The screen cursor position is converted into grid coordinates to find the
            // double-clicked row.
            Point pt = Cursor.Position;
            System.Drawing.Point crdMouse = this.grdList.PointToClient(pt);
            OGrid2.GridHitInfo hitinfo = grdList.CalcHitInfo(crdMouse);

            if (hitinfo == null)
                return;
            if (!hitinfo.InRow)
                return;
            int handle = hitinfo.RowHandle;
            if (!this.grdList.IsValidRowHandle(handle))
                return;
            // Clicks on the checkbox column are ignored so toggling Active does not also open the
            // editor, and users without the edit right get no editor, matching the hidden edit
            // button.
            if (hitinfo.Column == colChecked)
                return;

            if (!ClientStatic.User.RightIsSet("CCEvents_Redactor"))
                return;
            object o = grdList.GetRow(handle);
            CCtrlEventRow f = o as CCtrlEventRow;
            object rule = f.CtrlEvent;
            ModifyRule(rule);
        }
    }
}
