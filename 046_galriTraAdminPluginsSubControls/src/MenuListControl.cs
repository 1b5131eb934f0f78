/*
 * A Windows Forms control lists the modules shown in the main menu as a grid of
 * CPluginMenuModuleInfo items, and lets the user switch an entry on or off and move it up or down.
 * RefreshData binds the caller's ArrayList to the grid. Click edits items in that list in place,
 * rebinds the grid through RefreshGridData and saves each changed item with
 * Admin_PluginMenuModules_SaveSimple. grdList_CustomDrawCell paints the status box and the order
 * arrows, and it records their horizontal pixel ranges in fields that the click handler later
 * tests, so a click only acts on an area that has already been painted. Add, edit and delete are
 * not done here: the button bar, and a double click, raise the three events with the chosen entry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using lanvaria.Objects;

namespace galriTra.Admin.Plugins.SubControls
{
    public class MenuListControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
    {
        #region Declarations
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaLabel lblHeader;
        private galriTra.Controls.lanvariaGridUI grdList;
        /// <summary>
        /// colId is not placed in grdList.Columns. It serves only as the key column for
        /// LocateByValue when focus is restored by Id.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn colId;
        private galriTra.Controls.OGrid2.CDataColumn colState;
        private galriTra.Controls.OGrid2.CDataColumn colOrder;
        private galriTra.Controls.OGrid2.CDataColumn colName;
        private galriTra.Controls.OGrid2.CDataColumn colType;
        private galriTra.Controls.OGrid2.CDataColumn colModuleInfo;

        /// <summary>
        /// Backing delegate for OpenMenuLink. It is raised by the edit button (tag 2) and by a
        /// double click, with the row's item as the argument.
        /// </summary>
        private MenuOperationHandler OpenMenuEvent;
        /// <summary>
        /// Создать модуль в главном меню
        /// </summary>
        public event MenuOperationHandler OpenMenuLink
        {
            add { OpenMenuEvent += value; }
            remove { OpenMenuEvent -= value; }
        }

        /// <summary>
        /// Backing delegate for DeleteMenuLink. It is raised only by the delete button (tag 3),
        /// with the focused row's item.
        /// </summary>
        private MenuOperationHandler DeleteMenuEvent;
        /// <summary>
        /// Удаление модуля из главного меню
        /// </summary>
        public event MenuOperationHandler DeleteMenuLink
        {
            add { DeleteMenuEvent += value; }
            remove { DeleteMenuEvent -= value; }
        }

        /// <summary>
        /// Backing delegate for CreateMenuLink. It is raised by the add button (tag 1) and takes no
        /// argument, so the subscriber decides what to create.
        /// </summary>
        private System.Windows.Forms.MethodInvoker CreateMenuFromList;
        /// <summary>
        /// Вызват создния модуля из списка
        /// </summary>
        public event System.Windows.Forms.MethodInvoker CreateMenuLink
        {
            add { CreateMenuFromList += value; }
            remove { CreateMenuFromList -= value; }
        }

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// This prefix is joined to a relative key: for example, m_LangPref + "table.state" gives
        /// "cli.modules.admin.plugins.table.state".
        /// </summary>
        private const string m_LangPref = "cli.modules.admin.plugins.";
        /// <summary>
        /// The constructor applies this colour group to the button bar and the grid. When painting,
        /// it is cast to int to index ClientColors.c_MainColor.
        /// </summary>
        private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.BigInterprise;

        /// <summary>
        /// This flag controls both whether the order arrows are drawn and whether clicks on the
        /// order column are handled, so the two stay in step.
        /// </summary>
        private bool m_CanSort = true;
        
        /// <summary>
        /// These are pixel ranges in grid client coordinates. grdList_CustomDrawCell writes them
        /// and grdList_Click reads them. Before the first paint every range is (0, 0), and no X can
        /// satisfy X &gt; 0 &amp;&amp; X &lt; 0, so an early click does nothing.
        /// </summary>
        private int m_cbEnableStartX = 0;
        private int m_cbEnableStopX = 0;
        private int m_btDownStartX = 0;
        private int m_btDownStopX = 0;
        private int m_btUpStartX = 0;
        private int m_btUpStopX = 0;

        /// <summary>
        /// Holds the item that had focus before a rebind. Keeping the object, not a row index, lets
        /// its Id still be read after the old list is cleared.
        /// </summary>
        private CPluginMenuModuleInfo m_LastPM = null;
        /// <summary>
        /// Holds the caller's list bound to the grid. The click handler changes its items directly
        /// and scans it to find the neighbour to swap with.
        /// </summary>
        private ArrayList m_ViewedList = null;
        #endregion

        public MenuListControl()
        {
            // InitializeComponent must run first because it creates grdList and ButtonBar.
            // InitializeGridControl then creates the columns, which SetLanguage captions.
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();

            string sCap = "";
            sCap = Lang.Get("cli.buttons.add", "Добавить");
            // Each button's last argument is its tag, and ButtonBar_OnButtonPressed switches on
            // it: 1 is add, 2 is edit, 3 is delete.
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(sCap, "Ctrl+N", System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N, 1));

            sCap = Lang.Get("cli.buttons.edit", "Редактировать");
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(sCap, "Ctrl+E", System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E, 2));

            sCap = Lang.Get("cli.buttons.delete", "Удалить");
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(sCap, "Ctrl+Del", System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Delete, 3));

            // Replaces the Standart colour group set in InitializeComponent.
            ButtonBar.ColorGroup = m_ColorGroup;

            grdList.ColorGroup = m_ColorGroup;
        }


        /// <summary>
        /// Builds the columns and binds each one to a property of CPluginMenuModuleInfo by name. It
        /// also hooks the grid events that handle drawing and clicks.
        /// </summary>
        private void InitializeGridControl()
        {
            
            colId = new galriTra.Controls.OGrid2.CDataColumn("", "Id");

            colState = new galriTra.Controls.OGrid2.CDataColumn("", "Enabled");
            colState.AllowSort = false;
            colState.Width = 2f;

            colOrder = new galriTra.Controls.OGrid2.CDataColumn("", "OrderIndex");
            colOrder.AllowSort = false;
            colOrder.Width = 1f;

            colName = new galriTra.Controls.OGrid2.CDataColumn("", "MenuItemText");
            colName.AllowSort = false;
            colName.Width = 4;

            colType = new galriTra.Controls.OGrid2.CDataColumn("", "TypeString");
            colType.AllowSort = false;
            colType.Width = 1;

            colModuleInfo = new galriTra.Controls.OGrid2.CDataColumn("", "AddressString");
            colModuleInfo.AllowSort = false;
            colModuleInfo.Width = 4;

            // Columns appear in this order: status, order, name, type, module/page.
            grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { colState, colOrder, colName, colType, colModuleInfo };
            // Rows are sorted on OrderIndex, so after an up or down swap the rebind shows the two
            // entries in their new places. Because each column has AllowSort set to false, the
            // header cannot change this sort.
            grdList.SortColumn(colOrder, true);
            grdList.AllowSort = true;

            // This handler must be hooked for clicks to work, because it is the only code that
            // fills the checkbox and arrow hit ranges.
            grdList.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(grdList_CustomDrawCell);
            grdList.DoubleClick += new EventHandler(grdList_DoubleClick);
            grdList.Click += new EventHandler(grdList_Click);
        }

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
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.grdList = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Standart;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 373);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.Location = new System.Drawing.Point(16, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(274, 16);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "#Список модулей, отображаемых в главном меню:";
            // 
            // grdList
            // 
            this.grdList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.grdList.BackColor = System.Drawing.Color.White;
            this.grdList.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.grdList.BorderWidth = 1;
            this.grdList.ColorGroup = galriTra.Controls.EColorGroup.Standart;
            this.grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdList.DataSource = null;
            this.grdList.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.grdList.HeaderHeight = 22;
            this.grdList.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.grdList.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.grdList.LoadColumnWidthFromRegistry = true;
            this.grdList.Location = new System.Drawing.Point(16, 32);
            this.grdList.Name = "grdList";
            this.grdList.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.grdList.Size = new System.Drawing.Size(608, 328);
            this.grdList.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.grdList.TabIndex = 7;
            this.grdList.Text = "oGrid1";
            // 
            // MenuListControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.grdList);
            this.Name = "MenuListControl";
            this.Size = new System.Drawing.Size(640, 432);
            this.ResumeLayout(false);

        }
        #endregion
        #region Set language events

        /// <summary>
        /// Each Lang.Get call takes a key and a Russian fallback text. The columns must already
        /// exist, which is why this runs after InitializeGridControl.
        /// </summary>
        private void SetLanguage()
        {
            // set language data to objects

            // set columns
            colState.Caption = Lang.Get(m_LangPref + "table.state", "Статус");
            colOrder.Caption = Lang.Get(m_LangPref + "table.order", "Порядок");
            colName.Caption = Lang.Get(m_LangPref + "table.name", "Наименование");
            colType.Caption = Lang.Get(m_LangPref + "table.type", "Тип");
            colModuleInfo.Caption = Lang.Get(m_LangPref + "table.link", "Модуль / страница");

            // set controls text
            lblHeader.Text = Lang.Get(m_LangPref + "labels.mmenumodules", "Список модулей, отображаемых в главном меню:");
        }

        #endregion
        #region buttons events
        /// <summary>
        /// Handles a press on the button bar. Tag is unboxed to int both here and in the finally
        /// block.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            int index = 0;
            try
            {
                // The pressed button stays disabled while its subscriber runs (for example, an
                // editor dialog), so the same button cannot be pressed again during that time.
                ButtonBar.ChangeButtonEnable((int)Tag, false);

                switch ((int)Tag)
                {
                        #region buttons case
                    case 1:
                        if (CreateMenuFromList != null) CreateMenuFromList();
                        break;
                    case 2:
                        // FocusedRowHandle is negative when no row has focus. In that case edit
                        // and delete raise nothing.
                        index = grdList.FocusedRowHandle;
                        if (index >= 0)
                        {
                            CPluginMenuModuleInfo pmmi = grdList.GetRow(index) as CPluginMenuModuleInfo;
                            if (OpenMenuEvent != null) OpenMenuEvent(pmmi);
                        }
                        break;
                    case 3:
                        index = grdList.FocusedRowHandle;
                        if (index >= 0)
                        {
                            CPluginMenuModuleInfo pmmi = grdList.GetRow(index) as CPluginMenuModuleInfo;
                            if (DeleteMenuEvent != null) DeleteMenuEvent(pmmi);
                        }
                        break; 
                        #endregion
                }
            }
            finally
            {
                // Даём гарантию, что кнопки снова будут разблокированы.
                ButtonBar.ChangeButtonEnable((int)Tag, true);
            }
        } 

        #endregion

        #region Форма стала активной (выбрана вкладка, свернуто окно, ...)
        public void ClientShow()
        {
        }
        #endregion
        #region Форма стала НЕактивной (форма активна и выбрана другая вкладка, окно свёрнуто, ...)
        public void ClientHide()
        {
        }
        #endregion

        #region Обработка клавишь пришедших с формы
        /// <summary>
        /// Keys forwarded from the main form are not handled in this control.
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
        } 
        #endregion
        #region Click/DblClick

        /// <summary>
        /// On a double click, the mouse position is read again and hit-tested. The status column is
        /// excluded so that a double click there only toggles the entry, through the click handler,
        /// and does not also open it.
        /// </summary>
        private void grdList_DoubleClick(object sender, EventArgs e)
        {
            System.Drawing.Point point = grdList.PointToClient(System.Windows.Forms.Control.MousePosition);
            galriTra.Controls.OGrid2.GridHitInfo hitInfo = grdList.CalcHitInfo(point);
            if (hitInfo.InRow && hitInfo.Column != colState)
            {
                CPluginMenuModuleInfo pmmi = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;
                if (OpenMenuEvent != null) OpenMenuEvent(pmmi);
            }
        }

        /// <summary>
        /// Hit-tests the current mouse position against the grid. A status click flips Enabled. An
        /// order click swaps OrderIndex with the neighbouring entry, moves the cursor to follow the
        /// entry, and saves both items.
        /// </summary>
        private void grdList_Click(object sender, EventArgs e)
        {
            System.Drawing.Point point = grdList.PointToClient(System.Windows.Forms.Control.MousePosition);
            galriTra.Controls.OGrid2.GridHitInfo hitInfo = grdList.CalcHitInfo(point);
            if (hitInfo.InRow)
            {
                CPluginMenuModuleInfo pmmi = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;

                //Сужаем интерфейс для защиты от кражи пароля
                if (!ClientStatic.BlockAdmin_Check()) return;

                if (hitInfo.Column == colState)
                {
                    // The test is strict on both sides, so the border pixels of the painted box do
                    // not count. Every row's status cell shares the same left and right edges, so
                    // one range serves all rows.
                    if (point.X > m_cbEnableStartX && point.X < m_cbEnableStopX)
                    {
                        pmmi.Enabled = !pmmi.Enabled;
                        RefreshGridData();
                        // The change is saved after the grid shows it, and the saved item is the
                        // same object held in m_ViewedList.
                        ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmmi);
                    }
                }
                else if (hitInfo.Column == colOrder && m_CanSort)
                {
                    // When the up and down arrow ranges overlap, the up arrow is tested first, so
                    // a click on the shared pixels moves the entry up.
                    if (point.X > m_btUpStartX && point.X < m_btUpStopX)
                    {
                        // OrderIndex is treated as running from 1 to the list count, so an entry
                        // at 1 cannot move up. Example: clicking up on entry 3 sets idx to 2. The
                        // entry at 2 becomes 3 and is saved, then the clicked entry becomes 2.
                        if (pmmi.OrderIndex > 1)
                        {
                            int idx = pmmi.OrderIndex - 1;
                            // Every item whose OrderIndex equals idx takes the clicked entry's old
                            // value. This is why pmmi.OrderIndex must still hold that old value
                            // while the loop runs.
                            for (int i = 0; i < m_ViewedList.Count; i++)
                            {
                                CPluginMenuModuleInfo pmui = m_ViewedList[i] as CPluginMenuModuleInfo;
                                if (pmui.OrderIndex == idx)
                                {
                                    pmui.OrderIndex = pmmi.OrderIndex;
                                    ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmui);
                                }
                            }
                            // pmmi is changed only after the loop. If it were changed first, the
                            // neighbour would be given idx, the clicked entry's new value, and no
                            // swap would take place.
                            pmmi.OrderIndex = idx;
                            RefreshGridData();

                            // mouse
                            System.Drawing.Point mousePos = System.Windows.Forms.Control.MousePosition;
                            // After the rebind the entry sits one row higher. The cursor, in
                            // screen coordinates, is moved up one row height so that it stays on
                            // the up arrow of the same entry for repeated clicks.
                            mousePos.Y -= grdList.RowHeight;
                            System.Drawing.Point point2 = grdList.PointToClient(mousePos);
                            hitInfo = grdList.CalcHitInfo(point2);
                            if (hitInfo.InRow)
                            {
                                CPluginMenuModuleInfo pmui = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;
                                // The cursor moves only if the row at the new position really
                                // holds the clicked entry, which is checked by Id.
                                if (pmui.Id == pmmi.Id)
                                {
                                    System.Windows.Forms.Cursor.Position = mousePos;
                                }
                            }

                            // The neighbour was saved in the loop above; the clicked entry is saved here.
                            ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmmi);
                        }
                    }
                    else if (point.X > m_btDownStartX && point.X < m_btDownStopX &&
                        pmmi.OrderIndex < m_ViewedList.Count)
                    {
                        // The down arrow needs OrderIndex < Count. Example: with 5 entries, entry
                        // 4 becomes 5, the entry at 5 becomes 4, and an entry already at 5 is
                        // ignored.
                        int idx = pmmi.OrderIndex + 1;
                        for (int i = 0; i < m_ViewedList.Count; i++)
                        {
                            CPluginMenuModuleInfo pmui = m_ViewedList[i] as CPluginMenuModuleInfo;
                            if (pmui.OrderIndex == idx)
                            {
                                pmui.OrderIndex = pmmi.OrderIndex;
                                ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmui);
                            }
                        }
                        pmmi.OrderIndex = idx;
                        RefreshGridData();

                        // mouse
                        System.Drawing.Point mousePos = System.Windows.Forms.Control.MousePosition;
                        // Mirrors the up case: the cursor follows the entry one row down, provided
                        // that row now holds it.
                        mousePos.Y += grdList.RowHeight;
                        System.Drawing.Point point2 = grdList.PointToClient(mousePos);
                        hitInfo = grdList.CalcHitInfo(point2);
                        if (hitInfo.InRow)
                        {
                            CPluginMenuModuleInfo pmui = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;
                            if (pmui.Id == pmmi.Id)
                            {
                                System.Windows.Forms.Cursor.Position = mousePos;
                            }
                        }

                        ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmmi);
                    }
                }
            }
        }
 
        #endregion

        #region Refresh Data
        /// <summary>
        /// Rebinds the same list after an in-place edit so the grid repaints and re-sorts it. The
        /// focused entry is then found again by Id.
        /// </summary>
        private void RefreshGridData()
        {
            m_LastPM = null;
            int row = grdList.FocusedRowHandle;
            if (row >= 0)
            {
                m_LastPM = grdList.GetRow(row) as CPluginMenuModuleInfo;
            }
            try
            {
                // A failure during binding is logged and not rethrown. The finally block still
                // restores focus.
                grdList.DataSource = m_ViewedList;
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
            finally
            {
                if (m_LastPM != null)
                {
                    int rowLast = grdList.LocateByValue(0, colId, m_LastPM.Id);
                    // If the entry is not found again, focus falls back to the first row.
                    grdList.FocusedRowHandle = rowLast < 0 ? 0 : rowLast;
                }
            }
        }

        /// <summary>
        /// The control keeps the caller's list itself and later changes Enabled and OrderIndex on
        /// its items directly. A previous, different list is cleared before it is replaced.
        /// </summary>
        public void RefreshData(ArrayList plugins)
        {
            // get last selecteds
            m_LastPM = null;
            // Records the focused entry before the list is replaced, so focus can return to the
            // entry with the same Id in the new list.
            int row = grdList.FocusedRowHandle;
            if (row >= 0)
            {
                m_LastPM = grdList.GetRow(row) as CPluginMenuModuleInfo;
            }

            // EndDataUpdate sits in the finally block, so the grid leaves update mode even when
            // binding throws.
            grdList.BeginDataUpdate();
            try
            {
                // set data source
                if (m_ViewedList != null && m_ViewedList != plugins) m_ViewedList.Clear();
                // If the same instance is passed again, it is not cleared. Clearing it would empty
                // the very list that is about to be bound.
                m_ViewedList = plugins;
                grdList.DataSource = m_ViewedList;
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
            finally
            {
                grdList.EndDataUpdate();

                if (m_LastPM != null)
                {
                    int rowLast = grdList.LocateByValue(0, colId, m_LastPM.Id);
                    grdList.FocusedRowHandle = rowLast < 0 ? 0 : rowLast;
                }
            }
        }
        #endregion 

        #region Custom Draw Cell

        /// <summary>
        /// Paints the status and order cells itself. Every other column only gets its fore colour
        /// set: black for an enabled entry, gray for a disabled one. Negative row handles and a
        /// null column are skipped before GetRow is called.
        /// </summary>
        private void grdList_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
        {
            if (e.RowHandle < 0) return;
            if (e.Column == null) return;
            CPluginMenuModuleInfo pmmi = grdList.GetRow(e.RowHandle) as CPluginMenuModuleInfo;
            e.Appearance.ForeColor = pmmi.Enabled ? System.Drawing.Color.Black : ClientColors.c_GrayTextColor;

            if (e.Column == colState)
            {
                int cbSize = 14;
                int paddingRight = 4;
                // The box is 14 px square, 4 px in from the cell's left edge, and centred
                // vertically. Example: with a 22 px cell, its top is (22 - 14) / 2 = 4 px down.
                System.Drawing.Rectangle cbRect = new System.Drawing.Rectangle(e.Bounds.Left + paddingRight, e.Bounds.Top + (e.Bounds.Height - cbSize) / 2, cbSize, cbSize);
                System.Drawing.Pen pen = e.Cache.GetPen(ClientColors.c_MainColor[(int)m_ColorGroup], 1);
                e.Graphics.DrawRectangle(pen, cbRect);

                // Stores the box's edges for grdList_Click. The last painted row sets the range.
                m_cbEnableStartX = cbRect.Left;
                m_cbEnableStopX = cbRect.Right;

                if (pmmi.Enabled)
                {
                    pen = e.Cache.GetPen(ClientColors.c_MainColor[(int)m_ColorGroup], 2);
                    // An enabled entry is marked with an X drawn inside the box, inset 3 px on
                    // each side, which leaves an 8 px square.
                    cbRect.Inflate(-3, -3);
                    System.Drawing.Drawing2D.SmoothingMode oldMode = e.Graphics.SmoothingMode;
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    e.Graphics.DrawLine(pen, cbRect.Left, cbRect.Top, cbRect.Right, cbRect.Bottom);
                    e.Graphics.DrawLine(pen, cbRect.Right, cbRect.Top, cbRect.Left, cbRect.Bottom);
                    // The previous smoothing mode is restored because the Graphics object is
                    // shared with the rest of the grid's painting.
                    e.Graphics.SmoothingMode = oldMode;
                }

                System.Drawing.Rectangle rect = e.Bounds;

                int shift = (cbSize + paddingRight)/2;
                int paddingLeft = 4;
                // With shift = (14 + 4) / 2 = 9 and paddingLeft = 4, the rectangle shrinks by 11
                // px on each side and then moves right by 13 px. The text therefore starts 24 px
                // from the cell's left edge, to the right of the box, which ends at 18 px.
                rect.Inflate(-shift - paddingLeft / 2, 0);
                rect.Offset(shift + paddingLeft, 0);
                string strEnabled = Lang.Get(m_LangPref + "sets.viewmode.enabled", "Доступен");
                string strDisabled = Lang.Get(m_LangPref + "sets.viewmode.disabled", "Скрыт");
                string str = pmmi.Enabled ? strEnabled : strDisabled;
                e.Graphics.DrawString(str, e.Appearance.Font, e.Cache.GetSolidBrush(e.Appearance.ForeColor), rect, ClientStatic.SF_NearCenter_dots);
                // Marks the cell as drawn here.
                e.Handled = true;
            }
            else if (e.Column == colOrder)
            {
                // The order number is drawn left-aligned with a 2 px inset. The arrows take a 20
                // px strip at the cell's right edge: after Inflate(-1, -1) that strip starts 21 px
                // left of the cell's right edge.
                System.Drawing.Rectangle rectOrder = e.Bounds;
                rectOrder.Inflate(-2, 0);
                System.Drawing.Brush brush = e.Cache.GetSolidBrush(e.Appearance.ForeColor);
                string order = pmmi.OrderIndex.ToString();
                e.Graphics.DrawString(order, e.Appearance.Font, brush, rectOrder, ClientStatic.SF_NearCenter);

                if (m_CanSort)
                {
                    System.Drawing.Rectangle rectOrderButtons = e.Bounds;
                    rectOrderButtons.Inflate(-1, -1);
                    rectOrderButtons.X = rectOrderButtons.Right - 20;
                    rectOrderButtons.Width = 20;

                    System.Drawing.Color brushColor = pmmi.Enabled ? ClientColors.c_MainColor[(int)m_ColorGroup] : ClientColors.c_GrayTextColor;

                    //пикчи кнопок
                    int buttonWidth = 1; //чтобы было видно, если с пиктограммой что-то не так
                    System.Drawing.Image btnPictureUp1 = galriTra.Controls.CGraphic.GetTriangePicture(true, brushColor);
                    lock (btnPictureUp1)
                    {
                        buttonWidth = btnPictureUp1.Width;
                        int buttonHeight = btnPictureUp1.Height;
                    }

                    //кнопка 
                    m_btUpStartX = rectOrderButtons.X - 1;
                    // The up arrow's hit range starts 1 px before the strip and is as wide as its
                    // image.
                    m_btUpStopX = m_btUpStartX + buttonWidth;
                    galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics, btnPictureUp1,
                        new System.Drawing.Point(m_btUpStartX, rectOrderButtons.Y + 1));

                    //пикча кнопки
                    System.Drawing.Image btnPictureDn2 = galriTra.Controls.CGraphic.GetTriangePicture(false, brushColor);
                    lock (btnPictureDn2)
                    {
                        buttonWidth = btnPictureDn2.Width;
                        int buttonHeight = btnPictureDn2.Height;
                    }

                    //кнопка 
                    m_btDownStartX = rectOrderButtons.X + 6;
                    // The down arrow's range starts 7 px to the right of the up arrow's start. The
                    // up arrow is drawn 1 px lower than the down arrow.
                    m_btDownStopX = m_btDownStartX + btnPictureDn2.Width;
                    galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics, btnPictureDn2,
                        new System.Drawing.Point(m_btDownStartX, rectOrderButtons.Y));
                }
                // The order cell is marked as handled even when m_CanSort is false and only the
                // number was drawn.
                e.Handled = true;
            }

        }
        #endregion

    }
}
