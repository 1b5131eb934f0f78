/*
 * Shows the main-menu module items in a grid, with a button bar to add, edit and delete them, and
 * lets the user switch an item on or off and move it up or down from inside the grid. Add, edit
 * and delete only raise events with the focused item; the owner does the actual work and passes a
 * new list back through RefreshData. The custom cell painter draws the check box and the arrow
 * buttons, and it stores their x-ranges in fields that the click handler then tests. Painting must
 * therefore happen before a click can hit these areas. Toggling and reordering change the shown
 * objects directly, redraw the grid and save each changed item through ClientStatic.CP.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

#endregion

namespace galriTra.Admin.Plugins.SubControls
{
    /// <summary>
    /// Контрол, содержащий в себе грид со списком модулей главного меню
    /// </summary>
    public class MenuListControl : UserControl, IClientControl, IClientKeyDown
    {
        /// <summary>
        /// Обработчик операции над пунктом меню
        /// </summary>
        /// <param name="item">объект, характеризующий страницу</param>

        #region Events

        /// <summary>
        /// Событие открытия страницы для правки
        /// </summary>
        public event MenuOperationHandler OpenMenuLink;
        /// <summary>
        /// Событие удаления страницы из списка
        /// </summary>
        public event MenuOperationHandler DeleteMenuLink;
        /// <summary>
        /// Событие создания страницы для главного меню
        /// </summary>
        public event MethodInvoker CreateMenuLink;

        #endregion

        #region Variables

        /// <summary>
        /// Цветовая группа контрола
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Gray;
        /// <summary>
        /// Можно ли сортировать список
        /// </summary>
        private bool m_CanSort = true;

        /// <summary>
        /// Начало области Вкл/Выкл от левого края столбца "Состояние"
        /// </summary>
        private int m_cbEnableStartX;
        /// <summary>
        /// Конец области Вкл/Выкл от левого края столбца "Состояние"
        /// </summary>
        private int m_cbEnableStopX;
        /// <summary>
        /// Начало области Вниз от левого края столбца "Порядок"
        /// </summary>
        private int m_btDownStartX;
        /// <summary>
        /// Конец области Вниз от левого края столбца "Порядок"
        /// </summary>
        private int m_btDownStopX;
        /// <summary>
        /// Начало области Вверх от левого края столбца "Порядок"
        /// </summary>
        private int m_btUpStartX;
        /// <summary>
        /// Конец области Вверх от левого края столбца "Порядок"
        /// </summary>
        private int m_btUpStopX;

        /// <summary>
        /// Последний выделенный элемент
        /// </summary>
        private CPluginMenuModuleInfo m_LastPM;
        /// <summary>
        /// Список отображаемых объектов
        /// </summary>
        private ArrayList m_ViewedList;

        /// <summary>
        /// Prefix for every localisation key used here; the second argument of each Lang.Get call
        /// is the fallback text.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.plugins.";

        #endregion

        #region Create window

        /// <summary>
        /// The designer builds the controls, the grid columns are created, and the captions are
        /// filled in, in that order. SetLanguage writes to the column objects, so it would fail on
        /// null columns if it ran before InitializeGridControl.
        /// </summary>
        public MenuListControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            InitializeGridControl();

            SetLanguage();

            String btnLang;

            // The last argument of each ButtonProperty (1, 2, 3) is the tag that
            // ButtonBar_OnButtonPressed switches on, so the two must stay in step.
            btnLang = Lang.Get("cli.buttons.add", "Добавить");
            ButtonBar.RightButtons.Add(new ButtonProperty(btnLang, "Ctrl+N", Keys.N | Keys.Control, 1));

            btnLang = Lang.Get("cli.buttons.edit", "Редактировать");
            ButtonBar.RightButtons.Add(new ButtonProperty(btnLang, "Ctrl+E", Keys.E | Keys.Control, 2));

            btnLang = Lang.Get("cli.buttons.delete", "Удалить");
            ButtonBar.RightButtons.Add(new ButtonProperty(btnLang, "Ctrl+Del", Keys.Delete | Keys.Control, 3));

            // Replaces the Green group set by the designer with this control's Gray group, both
            // for the bar and for the grid.
            ButtonBar.ColorGroup = m_ColorGroup;

            grdList.ColorGroup = m_ColorGroup;
        }


        /// <summary>
        /// Инициализация грида
        /// </summary>
        private void InitializeGridControl()
        {
            //============================
            // создаем колонки
            colId = new CDataColumn("", "Id");

            // The Id column is created but left out of Columns. It stays hidden and is used only
            // by LocateByValue to find an item again by Id after a refresh.
            colState = new CDataColumn("", "Enabled");
            colState.AllowSort = false;
            colState.Width = 2;

            colOrder = new CDataColumn("", "OrderIndex");
            colOrder.AllowSort = false;
            colOrder.Width = 1;

            colName = new CDataColumn("", "MenuItemText");
            colName.AllowSort = false;
            colName.Width = 4;

            colType = new CDataColumn("", "TypeString");
            colType.AllowSort = false;
            colType.Width = 1;

            colModuleInfo = new CDataColumn("", "AddressString");
            colModuleInfo.AllowSort = false;
            colModuleInfo.Width = 4;

            //============================
            // Добавляем колонки
            grdList.Columns = new CDataColumn[] {colState, colOrder, colName, colType, colModuleInfo};

            // Сортируем полученный грид
            grdList.SortColumn(colOrder, true);

            // Разрешаем сортировку
            grdList.AllowSort = true;

            // Добавляем обработчики событий
            grdList.CustomDrawCell += grdList_CustomDrawCell;
            // A double click opens an item, while a single click runs the toggle and reorder
            // hit-tests, which depend on ranges saved during grid_CustomDrawCell.
            grdList.DoubleClick += grdList_DoubleClick;
            grdList.Click += grdList_Click;
        }

        #endregion

        #region Set language

        /// <summary>
        /// Only captions and the header text are set here. Key names are built from m_LangPref, for
        /// example "cli.modules.admin.plugins.table.state".
        /// </summary>
        private void SetLanguage()
        {
            colState.Caption = Lang.Get(m_LangPref + "table.state", "Статус");
            colOrder.Caption = Lang.Get(m_LangPref + "table.order", "Порядок");
            colName.Caption = Lang.Get(m_LangPref + "table.name", "Наименование");
            colType.Caption = Lang.Get(m_LangPref + "table.type", "Тип");
            colModuleInfo.Caption = Lang.Get(m_LangPref + "table.link", "Модуль / страница");

            lblHeader.Text = Lang.Get(m_LangPref + "labels.mmenumodules", "Список модулей, отображаемых в главном меню:");
        }

        #endregion

        #region Button bar event handler

        /// <summary>
        /// The pressed button is disabled while its handler runs, and the finally block enables it
        /// again even if an event handler throws.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            int index = 0;
            CPluginMenuModuleInfo currItem;

            try
            {
                ButtonBar.ChangeButtonEnable(Tag, false);

                switch ((int) Tag)
                {
                    case 1: // add
                        if (CreateMenuLink != null)
                            CreateMenuLink();

                        break;

                    case 2: // edit
                        // Edit and delete act only when a row has focus, since FocusedRowHandle
                        // below zero means there is none. The item may still be null if the row is
                        // not a CPluginMenuModuleInfo, and it is passed to the event as it is.
                        if ((index = grdList.FocusedRowHandle) >= 0)
                        {
                            currItem = grdList.GetRow(index) as CPluginMenuModuleInfo;

                            if (OpenMenuLink != null)
                                OpenMenuLink(currItem);
                        }
                        break;

                    case 3: // del
                        if ((index = grdList.FocusedRowHandle) >= 0)
                        {
                            currItem = grdList.GetRow(index) as CPluginMenuModuleInfo;

                            if (DeleteMenuLink != null)
                                DeleteMenuLink(currItem);
                        }
                        break;

                    default:
                        break;
                }
            }
            finally
            {
                ButtonBar.ChangeButtonEnable(Tag, true);
            }
        }

        #endregion

        #region IClientControl members

        /// <summary>
        /// Part of IClientControl; showing or hiding the control needs no work here.
        /// </summary>
        public void ClientShow()
        {
        }

        public void ClientHide()
        {
        }

        #endregion

        #region IClientKeyDown

        /// <summary>
        /// Обработчик событий нажатия клавиш
        /// </summary>
        /// <param name="e">объект события нажатия клавиш</param>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        #endregion

        #region Grid event handlers
        /// <summary>
        /// Обработчик двойного щелчка по элементам грида
        /// </summary>
        /// <param name="sender">объект - вызвавший событие</param>
        /// <param name="e">аргументы к событию</param>
        private void grdList_DoubleClick(object sender, EventArgs e)
        {
            // The mouse position is read at handler time and converted to grid client coordinates,
            // because the event arguments carry no point.
            Point clientPoint = grdList.PointToClient(Control.MousePosition);
            GridHitInfo hitInfo = grdList.CalcHitInfo(clientPoint);

            // Double clicks in the state column are left out so that clicking the check box does
            // not also open the editor.
            if (hitInfo.InRow && hitInfo.Column != colState)
            {
                CPluginMenuModuleInfo currItem = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;

                if (OpenMenuLink != null)
                    OpenMenuLink(currItem);
            }
        }
        /// <summary>
        /// Обработчик одинарного щелчка по элементам грида
        /// </summary>
        /// <param name="sender">объект - вызвавший событие</param>
        /// <param name="e">аргументы к событию</param>
        private void grdList_Click(object sender, EventArgs e)
        {
            // получаем точку на экране, с которой был выполнен клик мышью
            Point clientPoint = grdList.PointToClient(Control.MousePosition);
            // Получаем информацию об элементе грида, по которому был выполнен щелчок
            GridHitInfo hitInfo = grdList.CalcHitInfo(clientPoint);

            // The admin-block check runs before any change, so when it fails the item is neither
            // toggled nor moved.
            if (hitInfo.InRow)
            {
                // Получили выбранную строку грида
                CPluginMenuModuleInfo pmmi = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;

                // Проверяем, открыто ли окно администрирования
                if (!ClientStatic.BlockAdmin_Check())
                    return;

                // Щелчок выполнен по колонке состояния
                if (hitInfo.Column == colState)
                {
                    // Strict comparison with the check box edges saved by the last paint of this
                    // column; a click on the status text next to the box does nothing.
                    if (clientPoint.X > m_cbEnableStartX && clientPoint.X < m_cbEnableStopX)
                    {
                        // Выполняем инверсию состояния
                        pmmi.Enabled = !pmmi.Enabled;
                        // Обновляем грид
                        RefreshGridData();
                        // Сохраняем новое состояние пункта меню
                        ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmmi);
                    }
                }

                // Щелчок выполнен по колонке сортировки
                else if (hitInfo.Column == colOrder && m_CanSort)
                {
                    // Up arrow range. The move assumes OrderIndex values run from 1 to the list
                    // count, so moving up is allowed only above position 1.
                    if (clientPoint.X > m_btUpStartX && clientPoint.X < m_btUpStopX)
                    {
                        if (pmmi.OrderIndex > 1)
                        {
                            // Смещаемся на позицию влево
                            int tmp = pmmi.OrderIndex - 1;

                            // Двигаем элемент влево
                            CPluginMenuModuleInfo tmpPM;
                            // Each item that holds the target position takes this item's old
                            // position and is saved. For example, moving item 3 up turns item 2
                            // into 3, then the clicked item becomes 2. The clicked item itself
                            // never matches, because its index differs from tmp.
                            for (int i = 0; i < m_ViewedList.Count; i++)
                            {
                                tmpPM = m_ViewedList[i] as CPluginMenuModuleInfo;

                                if (tmpPM.OrderIndex == tmp)
                                {
                                    tmpPM.OrderIndex = pmmi.OrderIndex;
                                    ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(tmpPM);
                                }
                            }

                            pmmi.OrderIndex = tmp;
                            // Обновляем грид
                            RefreshGridData();

                            // The grid is sorted by order, so after the refresh the item sits one
                            // row higher. If the row one RowHeight above the cursor now holds the
                            // same Id, the cursor is moved there, so repeated clicks keep moving
                            // the same item.
                            Point moveUp = Control.MousePosition;
                            moveUp.Y -= grdList.RowHeight;

                            clientPoint = grdList.PointToClient(moveUp);
                            hitInfo = grdList.CalcHitInfo(clientPoint);

                            if (hitInfo.InRow)
                            {
                                CPluginMenuModuleInfo pm = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;

                                if (pm.Id == pmmi.Id)
                                {
                                    Cursor.Position = moveUp;
                                }
                            }

                            // Сохраняем
                            ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmmi);
                        }
                    }
                    else if (clientPoint.X > m_btDownStartX && clientPoint.X < m_btDownStopX)
                    {
                        // Down arrow mirrors the up case. The upper bound is the list count, for
                        // example the last of 5 items (index 5) cannot move down.
                        if (pmmi.OrderIndex < m_ViewedList.Count)
                        {
                            // Смещаемся на позицию вправо
                            int tmp = pmmi.OrderIndex + 1;

                            // Двигаем элемент вправо
                            CPluginMenuModuleInfo tmpPM;
                            for (int i = 0; i < m_ViewedList.Count; i++)
                            {
                                tmpPM = m_ViewedList[i] as CPluginMenuModuleInfo;

                                if (tmpPM.OrderIndex == tmp)
                                {
                                    tmpPM.OrderIndex = pmmi.OrderIndex;
                                    ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(tmpPM);
                                }
                            }

                            // The clicked item is saved last, after its neighbours and after the
                            // cursor has been adjusted.
                            pmmi.OrderIndex = tmp;
                            // Обновляем грид
                            RefreshGridData();

                            Point moveDown = Control.MousePosition;
                            moveDown.Y += grdList.RowHeight;

                            clientPoint = grdList.PointToClient(moveDown);
                            hitInfo = grdList.CalcHitInfo(clientPoint);

                            if (hitInfo.InRow)
                            {
                                CPluginMenuModuleInfo pm = grdList.GetRow(hitInfo.RowHandle) as CPluginMenuModuleInfo;

                                if (pm.Id == pmmi.Id)
                                {
                                    Cursor.Position = moveDown;
                                }
                            }

                            // Сохраняем
                            ClientStatic.CP.Admin_PluginMenuModules_SaveSimple(pmmi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Метод, обновляющий представление данных грида
        /// </summary>
        private void RefreshGridData()
        {
            // The focused item is remembered before DataSource is reassigned, so focus can be put
            // back on the same Id afterwards.
            m_LastPM = null;
            int index = grdList.FocusedRowHandle;
            if (index >= 0)
                m_LastPM = grdList.GetRow(index) as CPluginMenuModuleInfo;

            try
            {
                // Reassigning the same list makes the grid read it again and re-sort it after
                // OrderIndex or Enabled changed. Errors are logged and not rethrown.
                grdList.DataSource = m_ViewedList;
            }
            catch (Exception E)
            {
                ClientStatic.Log(E);
            }
            finally
            {
                if (m_LastPM != null)
                {
                    // When the remembered Id is no longer found, focus falls back to the first
                    // row.
                    int fIndex = grdList.LocateByValue(0, colId, m_LastPM.Id);
                    grdList.FocusedRowHandle = fIndex < 0 ? 0 : fIndex;
                }
            }
        }

        /// <summary>
        /// Обновление грида модулей
        /// </summary>
        /// <param name="plugins">Список модулей для отображения</param>
        public void RefreshData(ArrayList plugins)
        {
            // Replaces the shown list with one supplied by the owner, keeping focus on the same
            // item where it still exists.
            m_LastPM = null;
            int index = grdList.FocusedRowHandle;
            if (index >= 0)
                m_LastPM = grdList.GetRow(index) as CPluginMenuModuleInfo;

            // Begin/EndDataUpdate bracket the swap, and EndDataUpdate sits in finally so the pair
            // stays matched even when the assignment throws.
            grdList.BeginDataUpdate();
            try
            {
                // A previous, different list is emptied before replacement.
                if (m_ViewedList != null && m_ViewedList != plugins)
                {
                    m_ViewedList.Clear();
                }
                m_ViewedList = plugins;

                grdList.DataSource = m_ViewedList;
            }
            catch (Exception E)
            {
                ClientStatic.Log(E);
            }
            finally
            {
                grdList.EndDataUpdate();

                if (m_LastPM != null)
                {
                    int fIndex = grdList.LocateByValue(0, colId, m_LastPM.Id);
                    grdList.FocusedRowHandle = fIndex < 0 ? 0 : fIndex;
                }
            }
        }


        /// <summary>
        /// Обработчик события, вызывающегося при рисовании ячеек
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргументы события</param>
        private void grdList_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            // Negative row handles and cells without a column are left to the grid's own drawing.
            if (e.RowHandle < 0)
                return;

            if (e.Column == null)
                return;

            CPluginMenuModuleInfo pmi = grdList.GetRow(e.RowHandle) as CPluginMenuModuleInfo;

            // Disabled items are drawn in gray text in every column, and the custom text below
            // uses this same colour.
            e.Appearance.ForeColor = pmi.Enabled ? Color.Black : ClientColors.c_GrayTextColor;

            Rectangle rc;

            // Ячейка: Состояние
            if (e.Column == colState)
            {
                #region Draw enable button

                // Высчитываем видимую область для картинки
                int checkSize = 14;
                int startLeft = 4;

                // A 14-pixel box, 4 pixels from the cell's left edge and centred vertically. For
                // example, a cell 20 high at Top 40 gives a box top of 43.
                rc = new Rectangle(e.Bounds.Left + startLeft, e.Bounds.Top + (e.Bounds.Height - checkSize)/2, checkSize, checkSize);

                Pen borderPen = e.Cache.GetPen(ClientColors.c_MainColor[(int)m_ColorGroup], 1);
                // Выводим получившийся прямоугольник, который будет охватывать область рисования для картинки
                e.Graphics.DrawRectangle(borderPen, rc);

                // These edges are the hit range used by grdList_Click. They are overwritten on
                // each paint of a state cell and are compared with grid client x-coordinates.
                m_cbEnableStartX = rc.Left;
                m_cbEnableStopX = rc.Right;

                // Если включено, рисуем крестик, иначе рисуем просто квадратик
                if (pmi.Enabled)
                {
                    Pen drawingPen = e.Cache.GetPen(ClientColors.c_MainColor[(int)m_ColorGroup], 2);
                    // The cross is drawn 3 pixels inside the box with anti-aliasing, and the
                    // previous smoothing mode is restored afterwards so later drawing on the
                    // shared Graphics is not affected.
                    rc.Inflate(-3, -3);

                    SmoothingMode sm = e.Graphics.SmoothingMode;
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    e.Graphics.DrawLine(drawingPen, rc.Left, rc.Top, rc.Right, rc.Bottom);
                    e.Graphics.DrawLine(drawingPen, rc.Right, rc.Top, rc.Left, rc.Bottom);
                    e.Graphics.SmoothingMode = sm;
                }

                #endregion

                #region Text draw

                // Выводим текст
                rc = e.Bounds;
                // indent = (14+4)/2 = 9. Inflate(-11,0) then Offset(13,0) moves the text's left
                // edge 24 pixels right of the cell, past the box that ends at 18. For example,
                // bounds X=0, Width=100 give X=24, Width=78.
                int indent = (checkSize + startLeft)/2;
                int textBetween = 4;
                rc.Inflate(-indent - textBetween/2, 0);
                rc.Offset(indent + textBetween, 0);

                String enabledText = Lang.Get(m_LangPref + "sets.viewmode.enabled", "Доступен");
                String disabledText = Lang.Get(m_LangPref + "sets.viewmode.disabled", "Скрыт");

                String status = pmi.Enabled ? enabledText : disabledText;

                Brush textBrush = e.Cache.GetSolidBrush(e.Appearance.ForeColor);
                e.Graphics.DrawString(status, e.Appearance.Font, textBrush, rc, ClientStatic.SF_NearCenter_dots);

                #endregion

                // Handled tells the grid this cell is already painted; the return stops the
                // order-column branch from running.
                e.Handled = true;
                return;
            }
            
            // Ячейка: Порядок
            if (e.Column == colOrder)
            {
                #region Text draw

                // Выводим текст
                rc = e.Bounds;
                // The order number is drawn with 2 pixels of horizontal padding, to the left of
                // the arrow strip.
                rc.Inflate(-2, 0);

                Brush textBrush = e.Cache.GetSolidBrush(e.Appearance.ForeColor);
                String order = pmi.OrderIndex.ToString();
                e.Graphics.DrawString(order, e.Appearance.Font, textBrush, rc, ClientStatic.SF_NearCenter);

                #endregion

                #region Sort button draw
                if (m_CanSort)
                {
                    // Высчитываем видимую область для картинки
                    rc = e.Bounds;
                    // The arrows take a 20-pixel strip at the right edge of the cell, inside a
                    // 1-pixel inset.
                    rc.Inflate(-1, -1);

                    rc.X = rc.Right - 20;
                    rc.Width = 20;

                    // The arrows are gray for disabled items, but they can still be clicked.
                    Color btColor = pmi.Enabled ? ClientColors.c_MainColor[(int)m_ColorGroup] : ClientColors.c_GrayTextColor;

                    // Рисуем стрелочку вверх
                    int btWidth = 1;
                    Image btPicture = CGraphic.GetTriangePicture(true, btColor);
                    // The lock is held only while the image size is read.
                    lock (btPicture)
                    {
                        btWidth = btPicture.Width;
                        int btHeight = btPicture.Height;
                    }

                    // Up arrow range starts 1 pixel left of the strip and is as wide as its image.
                    // These values feed the up test in grdList_Click.
                    m_btUpStartX = rc.X - 1;
                    m_btUpStopX = m_btUpStartX+btWidth;

                    CGraphic.DrawResourceImage(e.Graphics, btPicture, new Point(m_btUpStartX, rc.Y + 1));

                    // Рисуем стрелочку вниз
                    btPicture = CGraphic.GetTriangePicture(false, btColor);
                    lock (btPicture)
                    {
                        btWidth = btPicture.Width;
                        int btHeight = btPicture.Height;
                    }

                    // The down arrow starts 6 pixels into the strip and overlaps the up arrow's
                    // range if the image is wider than 7 pixels. The click handler tests the up
                    // range first.
                    m_btDownStartX = rc.X + 6;
                    m_btDownStopX = m_btDownStartX + btPicture.Width;

                    CGraphic.DrawResourceImage(e.Graphics, btPicture, new Point(m_btDownStartX, rc.Y));
                }
                #endregion

                // Marks the order cell as painted here. Other columns fall through and are drawn
                // by the grid.
                e.Handled = true;
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the designer components container, which may be null.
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
        /// Required method for Designer support.
        /// </summary>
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
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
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
            this.lblHeader.Size = new System.Drawing.Size(268, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "#Список модулей, отображаемых в главном меню:";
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
            this.grdList.Size = new System.Drawing.Size(608, 381);
            this.grdList.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdList.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdList.TabIndex = 7;
            this.grdList.Text = "oGrid1";
            this.grdList.TopPixel = 0;
            this.grdList.TopRowIndex = 0;
            // 
            // MenuListControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.grdList);
            this.Controls.Add(this.lblHeader);
            this.Name = "MenuListControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private galriTra.Controls.lanvariaButtonBar ButtonBar; // кнопочная линейка
        /// <summary>
        /// Text is set from localisation in SetLanguage, replacing the designer placeholder.
        /// </summary>
        private galriTra.Controls.lanvariaLabel lblHeader; // заголовок таблицы
        #endregion

        /// <summary>
        /// The grid is bound to m_ViewedList, and its rows are read back as CPluginMenuModuleInfo
        /// everywhere in this control.
        /// </summary>
        private galriTra.Controls.lanvariaGridUI grdList;
        /// <summary>
        /// Hidden key column; it is never added to grdList.Columns.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn colId;
        /// <summary>
        /// State column, drawn as a check box with status text; clicks in its box range toggle
        /// Enabled.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn colState;
        /// <summary>
        /// Order column, shown with up/down arrows; the grid is sorted on it at start-up.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn colOrder;
        private galriTra.Controls.OGrid2.CDataColumn colName;
        private galriTra.Controls.OGrid2.CDataColumn colType;
        private galriTra.Controls.OGrid2.CDataColumn colModuleInfo;

        /// <summary>
        /// Remains null unless the designer adds components; Dispose checks for this.
        /// </summary>
        private System.ComponentModel.Container components = null;
    }
}
