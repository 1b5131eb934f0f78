/*
 * Shows the external phone lines in an editable grid and saves edited rows back through
 * ClientStatic.CP. The constructor builds the columns, translates the captions and applies the
 * admin colours. Loading the control, ClientShow and assigning ExtLines all call RefreshLines. In
 * Full mode RefreshLines fetches the whole list from the server, rebinds the grid and keeps focus
 * on the same line ID. Edits pass through ShowingEditor, which can block some cells on COM lines,
 * then RowUpdated, which hands the row to SetLine.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;

using galriTra.Controls;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;
using CustomDrawHandler = galriTra.Controls.OGrid2.CustomDrawHandler;
using CustomDrawEventArgs = galriTra.Controls.OGrid2.CustomDrawEventArgs;
using RowObjectEventHandler = galriTra.Controls.OGrid2.RowObjectEventHandler;
using RowObjectEventArgs = galriTra.Controls.OGrid2.RowObjectEventArgs;

namespace galriTra.Admin.Lines.Sub
{
    public class AdminExtLinesControl : UserControl, IClientControl
    {
        /// <summary>
        /// Prefix for every translation key, so a full key reads like
        /// "cli.modules.admin.lines.table.server".
        /// </summary>
        static string m_LangPref = "cli.modules.admin.lines.";

        private lanvariaLabel lblList;
        private lanvariaGridUI gridItems;
        private CDataColumn colId;
        private CDataColumn colServer;
        private CDataColumn colImg;
        private CDataColumn colStream;
        private CDataColumn colEnabled;
        private CDataColumn colCanSimpleOut;
        private CDataColumn colPBX;
        private CDataColumn colCanTask;
        private CDataColumn colCanAutoDial;
        private CDataColumn colPrefix;
        private CDataColumn colExtNumber;
        private CDataColumn colCode;
        private ORepositoryItemCheckEdit chkEdit;
        private ORepositoryItemTextBox txtEdit;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// True means the control fetches lines from the server itself, shows the server column and
        /// saves edits. False shows the supplied ExtLines collection as it is and never saves.
        /// </summary>
        private bool m_Full = true;
        /// <summary>
        /// Starts as an empty collection. The ExtLines setter replaces it, and RefreshLines
        /// replaces it again in Full mode.
        /// </summary>
        private ExtLineItemCollection m_ExtLines = new ExtLineItemCollection();

        public AdminExtLinesControl()
        {
            // Order matters: InitializeComponent creates gridItems, which InitializeGridControl
            // needs for its events and columns, and SetLanguage needs those columns to exist.
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();
            gridItems.ColorGroup = EColorGroup.Admin;
            chkEdit.ColorGroup = EColorGroup.Admin;
            txtEdit.ColorGroup = EColorGroup.Admin;
        }

        /// <summary>
        /// Changes only the layout; the server column is hidden later, in the Load handler, so set
        /// this before the control loads.
        /// </summary>
        public bool Full
        {
            get { return m_Full; }
            set
            {
                m_Full = value;

                if (!m_Full)
                {
                    // Compact layout: the grid moves up to the label's place and fills the height,
                    // keeping a 13-pixel bottom margin. With Height 368 the grid gets 368 - 16 -
                    // 13 = 339.
                    gridItems.Top = 16;
                    lblList.Visible = false;
                    gridItems.Height = Height - gridItems.Top - 13;
                }
                else
                {
                    // Only the height is recomputed here, from the current Top (32 from the
                    // designer gives 368 - 32 - 13 = 323). Top and label visibility are left as
                    // they are.
                    gridItems.Height = Height - gridItems.Top - 13;
                }
            }
        }

        #region Внешние линии

        public ExtLineItemCollection ExtLines
        {
            get { return m_ExtLines; }
            set
            {
                // In Full mode with a server connection, the RefreshLines call below replaces this
                // collection with the server list. So the value assigned here is displayed only
                // when Full is false or CP is null.
                m_ExtLines = value;         // сохраним ссылку на коллекцию

                RefreshLines();             // обновим список линий
            }
        }

        // настройка грида
        // ---------------------------------------------------------------------
        private void InitializeGridControl()
        {
            // One check-box editor serves all five boolean columns, and one text editor serves the
            // three text columns.
            chkEdit = new ORepositoryItemCheckEdit();
            chkEdit.Name = "chkEdit";

            txtEdit = new ORepositoryItemTextBox();
            txtEdit.Name = "txtEdit";

            colServer = new CDataColumn();
            colServer.Caption = "#Сервер";
            colServer.FieldName = "ServerName";
            colServer.TextEditorStyle = CDataColumn.ETextEditorStyle.Text;
            colServer.Alignment = StringAlignment.Near;
            colServer.VisibleIndex = 0;
            colServer.HighLighted = true;
            colServer.Width = 62;

            // Bound to LineTypeSorted so that sorting this column orders rows by that value. The
            // cell itself is painted with an icon by gridItems_CustomDrawCell.
            colImg = new CDataColumn();
            colImg.Caption = "";
            colImg.FieldName = "LineTypeSorted";
            colImg.FixedWidth = true;
            colImg.VisibleIndex = 1;
            colImg.HighLighted = true;
            colImg.Width = 35;

            colStream = new CDataColumn();
            colStream.Caption = "#Поток";
            colStream.FieldName = "ParentStream";
            colStream.Name = "colStream";
            colStream.VisibleIndex = 2;
            colStream.HighLighted = true;
            colStream.Width = 68;

            // Line ID column; RefreshLines also uses it to find the previously focused row, and it
            // gives the initial sort.
            colId = new CDataColumn();
            colId.Caption = "#ID линии";
            colId.FieldName = "SystemNumStr";
            colId.Name = "LineIDgridColumn";
            colId.Alignment = StringAlignment.Center;
            colId.VisibleIndex = 3;
            colId.HighLighted = true;
            colId.Width = 58;

            colEnabled = new CDataColumn();
            colEnabled.Caption = "#Вкл";
            colEnabled.FieldName = "Enabled";
            colEnabled.Name = "colEnabled";
            colEnabled.ColumnEdit = chkEdit;
            colEnabled.Alignment = StringAlignment.Center;
            colEnabled.VisibleIndex = 4;
            colEnabled.Width = 54;

            colCanSimpleOut = new CDataColumn();
            colCanSimpleOut.Caption = "#Исх";
            colCanSimpleOut.FieldName = "CanSimpleOut";
            colCanSimpleOut.Name = "colCanSimpleOut";
            colCanSimpleOut.ColumnEdit = chkEdit;
            colCanSimpleOut.Alignment = StringAlignment.Center;
            colCanSimpleOut.VisibleIndex = 5;
            colCanSimpleOut.Width = 54;

            colPBX = new CDataColumn();
            colPBX.Caption = "#АТС";
            colPBX.FieldName = "ConnectedPBX";
            colPBX.Name = "colPBX";
            colPBX.ColumnEdit = chkEdit;
            colPBX.Alignment = StringAlignment.Center;
            colPBX.VisibleIndex = 6;
            colPBX.Width = 54;

            colCanAutoDial = new CDataColumn();
            colCanAutoDial.Caption = "#Авто";
            colCanAutoDial.FieldName = "CanAutoDial";
            colCanAutoDial.Name = "colCanAutoDial";
            colCanAutoDial.ColumnEdit = chkEdit;
            colCanAutoDial.Alignment = StringAlignment.Center;
            colCanAutoDial.VisibleIndex = 7;
            colCanAutoDial.Width = 54;

            colCanTask = new CDataColumn();
            colCanTask.Caption = "#Call-центр";
            colCanTask.FieldName = "CanTask";
            colCanTask.Name = "colCanTask";
            colCanTask.ColumnEdit = chkEdit;
            colCanTask.Alignment = StringAlignment.Center;
            colCanTask.VisibleIndex = 8;
            colCanTask.Width = 54;

            colPrefix = new CDataColumn();
            colPrefix.Caption = "#Префикс";
            colPrefix.FieldName = "Prefix";
            colPrefix.Name = "colPrefix";
            colPrefix.ColumnEdit = txtEdit;
            colPrefix.VisibleIndex = 9;
            colPrefix.Width = 62;

            colExtNumber = new CDataColumn();
            colExtNumber.Caption = "#Номер";
            colExtNumber.FieldName = "ExtNumber";
            colExtNumber.Name = "colExtNumber";
            colExtNumber.ColumnEdit = txtEdit;
            colExtNumber.VisibleIndex = 10;
            colExtNumber.Width = 70;

            colCode = new CDataColumn();
            colCode.Caption = "#Код";
            colCode.FieldName = "LineCode";
            colCode.Name = "colCode";
            colCode.ColumnEdit = txtEdit;
            colCode.VisibleIndex = 11;
            colCode.Width = 70;


            // Hooks the icon drawing and the event chain that vets edits and saves them.
            gridItems.CustomDrawCell += new CustomDrawHandler(gridItems_CustomDrawCell);
            gridItems.LostFocus += new EventHandler(gridItems_LostFocus);

            gridItems.ShowingEditor += new CancelEventHandler(gridItems_ShowingEditor);
            gridItems.RowUpdated += new RowObjectEventHandler(gridItems_RowUpdated);

            // The array lists the columns in the same order as their VisibleIndex values, 0 to 11.
            gridItems.Columns = new CDataColumn[] {
                colServer,colImg,colStream,colId,colEnabled,
                colCanSimpleOut,colPBX,colCanAutoDial,
                colCanTask,colPrefix,colExtNumber,colCode};
            gridItems.SortColumn(colId, true);
        }

        #endregion

        /// <summary>
        /// Disposes the designer container when there is one, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer layout: the label and grid get placeholder text and an empty column set, and
        /// Load is wired to AdminExtLinesControl_Load.
        /// </summary>
        private void InitializeComponent()
        {
            lblList = new lanvariaLabel();
            gridItems = new lanvariaGridUI();
            SuspendLayout();
            // 
            // lblList
            // 
            lblList.AutoSize = true;
            lblList.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point);
            lblList.Location = new Point(16, 16);
            lblList.Name = "lblList";
            lblList.Size = new Size(136, 16);
            lblList.TabIndex = 2;
            lblList.Text = "#Список внешних линий:";
            // 
            // gridItems
            // 
            gridItems.AllowSort = true;
            gridItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gridItems.BackColor = Color.White;
            gridItems.BorderColor = Color.FromArgb(152, 192, 109);
            gridItems.BorderWidth = 1;
            gridItems.ColorGroup = EColorGroup.Common;
            gridItems.Columns = new CDataColumn[0];
            gridItems.DataSource = null;
            gridItems.HeaderColor = Color.FromArgb(15, 152, 192, 109);
            gridItems.HeaderHeight = 22;
            gridItems.HighLightColor = Color.FromArgb(248, 251, 245);
            gridItems.HoverColor = Color.FromArgb(40, 152, 192, 109);
            gridItems.LoadColumnWidthFromRegistry = true;
            gridItems.Location = new Point(16, 32);
            gridItems.MultiSelect = false;
            gridItems.Name = "gridItems";
            gridItems.SelectColor = Color.FromArgb(229, 239, 218);
            gridItems.Size = new Size(664, 328);
            gridItems.SplitterColor = Color.FromArgb(0, 0, 0, 0);
            gridItems.TabIndex = 20;
            gridItems.Text = "oGrid1";
            // 
            // AdminExtLinesControl
            // 
            BackColor = Color.White;
            Controls.Add(lblList);
            Controls.Add(gridItems);
            Name = "AdminExtLinesControl";
            Size = new Size(696, 368);
            Load += new EventHandler(AdminExtLinesControl_Load);
            ResumeLayout(false);
        }

        #endregion

        // языковые настройки
        // ---------------------------------------------------------------------
        private void SetLanguage()
        {
            // Lang.Get returns the translation for the key, with the Russian default as fallback.
            // This replaces the "#" placeholder captions set during grid setup; the icon column
            // keeps its empty caption.
            lblList.Text = Lang.Get(m_LangPref + "labels.extlinelist", "Список внешних линий:");

            colServer.Caption = Lang.Get(m_LangPref + "table.server", "Сервер");
            colId.Caption = Lang.Get(m_LangPref + "table.idline", "ID линии");
            colStream.Caption = Lang.Get(m_LangPref + "table.stream", "Поток");
            colEnabled.Caption = Lang.Get(m_LangPref + "table.extlineenabled", "Вкл");
            colCanSimpleOut.Caption = Lang.Get(m_LangPref + "table.outcoming", "Исх");
            colPBX.Caption = Lang.Get(m_LangPref + "table.pbx", "АТС");
            colCanAutoDial.Caption = Lang.Get(m_LangPref + "table.autodial", "Авто");
            colPrefix.Caption = Lang.Get(m_LangPref + "table.prefix", "Префикс");
            colExtNumber.Caption = Lang.Get(m_LangPref + "table.extnumber", "Номер");
            colCode.Caption = Lang.Get(m_LangPref + "table.linecode", "Код");
            colCanTask.Caption = Lang.Get(m_LangPref + "table.cc", "Call-центр");
        }

        
        // вспомогательные методы
        // ---------------------------------------------------------------------

        private void RefreshLines()
        {
            // The whole refresh is guarded; a failure is only logged, and the grid keeps whatever
            // data source it already had.
            try
            {
                // Fetches only in Full mode with a live connection; otherwise the current
                // m_ExtLines is rebound unchanged.
                if (Full && ClientStatic.CP != null)
                    m_ExtLines = ClientStatic.CP.Admin_LinesExt_GetAll();    // запрашиваем список внешних линий

                // для того чтобы не потерялась текущая позиция грида
                // найдем строку, которая была текущей перед обновлением
                CExtLine savedRow = null;
                // The focused row object is captured before rebinding, because after a new data
                // source the same handle may point to a different line.
                int oldRowHandle = gridItems.FocusedRowHandle;
                if (gridItems.IsValidRowHandle(oldRowHandle))
                {
                    savedRow = gridItems.GetRow(oldRowHandle) as CExtLine;
                }

                gridItems.DataSource = m_ExtLines;      // подключаем грид к коллекции

                // по возможности установим положение грида в ту же позицию
                if (savedRow != null)
                {
                    // Looks up the row whose ID column matches the saved line's SystemNumStr in
                    // the new data. For example, if ID "12" was at handle 5 and now sits at handle
                    // 7, focus moves to 7. If the ID is gone, the old handle 5 is reused when it
                    // is still valid.
                    int newHandle = gridItems.LocateByValue(0, colId, savedRow.SystemNumStr);
                    if (gridItems.IsValidRowHandle(newHandle))
                        oldRowHandle = newHandle;
                }
                if (gridItems.IsValidRowHandle(oldRowHandle))
                {
                    // Restores focus and scrolls the row into view; if neither handle is valid,
                    // focus is left as the rebind set it.
                    gridItems.SetFocusedRowHandleAndScroll(oldRowHandle);
                }
            }
            catch (Exception e1)
            {
                ClientStatic.Log(e1);
            }
        }

        #region События

        // грид
        // ---------------------------------------------------------------------
        private void AdminExtLinesControl_Load(object sender, EventArgs e)
        {
            // Runs when the control first loads, so Full must already be set for the server column
            // to be hidden in compact mode.
            if (!Full)
            {
                colServer.Visible = false;
            }

            RefreshLines();
        }
        // ---------------------------------------------------------------------

        private void SetLine(CExtLine line)       // запись в бд
        {
            // When the admin block check fails, the edit is not sent to the server.
            if (!ClientStatic.BlockAdmin_Check())
                return;

            try
            {
                // Only Full mode saves; in compact mode the change stays only in the line object
                // held by the bound collection. Save errors are logged, not shown.
                if (Full)
                    ClientStatic.CP.Admin_LineExt_Set(line);
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        #endregion

        // методы IClientControl
        // ======================================================================

        // вывод окна
        public void ClientShow()
        {
            // Reloads on every show so the grid reflects the current server state.
            RefreshLines();
        }

        // скрытие окна
        public void ClientHide()
        {
        }

        // перевод фокуса с контрола
        public void ChangeFocus()
        {
            // A row handle of -1 removes the grid's row focus when focus moves elsewhere.
            gridItems.FocusedRowHandle = -1;
        }

        // грид со списком линий
        // ---------------------------------------------------------------------

        private void gridItems_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            // Cells without a valid data row are left to the grid's default drawing.
            if (!gridItems.IsValidRowHandle(e.RowHandle))
                return;

            // Only the icon column is painted here; other cells keep e.Handled false and draw
            // normally.
            if (e.Column == colImg)
            {
                CExtLine row = gridItems.GetRow(e.RowHandle) as CExtLine;

                string marker = "";

                // Maps the line type to an icon-name suffix. ISDN and ISDNMini share "e1", and
                // SIPGate reuses "sipout". A type not listed leaves the suffix empty, giving the
                // name "ICON_monitoring2_".
                switch (row.LineType)
                {
                    case ELineType.FXO:
                        marker = "fxo";
                        break;
                    case ELineType.GSM:
                        marker = "gsm";
                        break;
                    case ELineType.FXS:
                        marker = "fxs";
                        break;
                    case ELineType.USB:
                        marker = "usb";
                        break;
                    case ELineType.SIPIn:
                        marker = "sipin";
                        break;
                    case ELineType.ISDN:
                        marker = "e1";
                        break;
                    case ELineType.ISDNMini:
                        marker = "e1";
                        break;
                    case ELineType.SIPOut:
                        marker = "sipout";
                        break;
                    case ELineType.COM:
                        marker = "com";
                        break;
                    case ELineType.Dynamic:
                        marker = "dyn";
                        break;
                    case ELineType.IPGate:
                        marker = "ipgate";
                        break;
                    case ELineType.Virtual:
                        marker = "virtual";
                        break;
                    case ELineType.SIPGate:
                        marker = "sipout";
                        break;
                    case ELineType.NA:
                        marker = "na";
                        break;
                }

                marker = "ICON_monitoring2_" + marker;

                System.Drawing.Image markerImage = XmlResource.GetImageByName(marker);
                // The icon size is read and the icon centred in the cell. In a 35-pixel cell a
                // 16-pixel icon starts (35 - 16) / 2 = 9 pixels from the left.
                int markerWidth = 0, markerHeight = 0;
                lock (markerImage)
                {
                    markerHeight = markerImage.Height;
                    markerWidth = markerImage.Width;
                }
                Rectangle dst = new Rectangle(
                    e.Bounds.Left + (e.Bounds.Width - markerWidth) / 2,
                    e.Bounds.Top + (e.Bounds.Height - markerHeight) / 2,
                    markerWidth, markerHeight);

                CGraphic.DrawResourceImage(e.Graphics, markerImage, dst);

                // Marks the cell as drawn so the grid does not also draw the LineTypeSorted value
                // as text.
                e.Handled = true;
            }
        }

        private void gridItems_LostFocus(object sender, EventArgs e)
        {
            // Closes any open cell editor when the grid loses focus, so no editor stays open while
            // another control has focus.
            gridItems.CloseEditor();
        }


        private void gridItems_ShowingEditor(object sender, CancelEventArgs e)
        {
            // The editor always opens on the focused row. When that row is not a CExtLine, the
            // edit is allowed unchanged.
            int editingRowHandle = gridItems.FocusedRowHandle;
            CExtLine editingRow = gridItems.GetRow(editingRowHandle) as CExtLine;
            if (editingRow == null)
                return;

            // On COM lines, the auto-dial, PBX and outgoing flags cannot be edited, and the user
            // gets a translated warning. Every other column, and every other line type, stays
            // editable.
            if (editingRow.LineType == ELineType.COM)
            {
                if (gridItems.FocusedColumn == colCanAutoDial ||
                    gridItems.FocusedColumn == colPBX ||
                    gridItems.FocusedColumn == colCanSimpleOut)
                {
                    e.Cancel = true;

                    string str = "Свойство недоступно для потоков обработки входящих звонков с COM-клиентов";
                    str = Lang.Get(m_LangPref + "notify.cannotmodifycom", str);

                    ClientStatic.Notify.ShowWarning(str);
                }
            }

        }

        private void gridItems_RowUpdated(object sender, RowObjectEventArgs e)
        {
            // Only non-negative handles are passed on to SetLine. Any exception on the way is
            // logged rather than raised back to the grid.
            if (e.RowHandle >= 0)
                try
                {
                    if (e.Row is CExtLine)
                    {
                        SetLine(e.Row as CExtLine);
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
        }
    }

}
