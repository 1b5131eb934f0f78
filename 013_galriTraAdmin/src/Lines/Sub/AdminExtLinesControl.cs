/*
 * Lists a server's external lines in a twelve-column grid and sends each edited row back to the
 * server. The control has two layouts chosen by Full: full mode shows the heading label, loads the
 * lines from ClientStatic.CP and saves edits, while compact mode hides the label and server column
 * and only shows what was assigned through ExtLines. RefreshLines rebinds the grid and tries to
 * keep the same line focused, and RowUpdated leads to SetLine for saving. The constructor's call
 * order matters: InitializeComponent creates the grid and label, InitializeGridControl builds the
 * columns on that grid, and SetLanguage then overwrites the column captions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using System.ComponentModel;

namespace galriTra.Admin.Lines.Sub
{
    public class AdminExtLinesControl : System.Windows.Forms.UserControl, IClientControl
    {
        private System.ComponentModel.Container components;
        
        private lanvariaLabel	lblList;
        private lanvariaGridUI gridItems;
        private galriTra.Controls.OGrid2.CDataColumn colId;
        private galriTra.Controls.OGrid2.CDataColumn colServer;
        private galriTra.Controls.OGrid2.CDataColumn colImg;
        private galriTra.Controls.OGrid2.CDataColumn colStream;
        private galriTra.Controls.OGrid2.CDataColumn colEnabled;
        private galriTra.Controls.OGrid2.CDataColumn colCanSimpleOut;
        private galriTra.Controls.OGrid2.CDataColumn colPBX;
        private galriTra.Controls.OGrid2.CDataColumn colCanTask;
        private galriTra.Controls.OGrid2.CDataColumn colCanAutoDial;
        private galriTra.Controls.OGrid2.CDataColumn colPrefix;
        private galriTra.Controls.OGrid2.CDataColumn colExtNumber;
        private galriTra.Controls.OGrid2.CDataColumn colCode;
        private galriTra.Controls.ORepositoryItemCheckEdit chkEdit;
        private galriTra.Controls.ORepositoryItemTextBox txtEdit;
        /// <summary>
        /// Defaults to full mode, so a control that never sets Full fetches from and saves to the
        /// server.
        /// </summary>
        private bool m_Full = true;
        /// <summary>
        /// Starts as an empty collection so the grid has a non-null source before the first load.
        /// </summary>
        private lanvaria.Objects.ExtLineItemCollection m_ExtLines = new lanvaria.Objects.ExtLineItemCollection();

        /// <summary>
        /// Setting this only moves and resizes the grid and shows or hides the label. It neither
        /// refreshes data nor hides the server column, which happens only in the Load handler.
        /// </summary>
        public bool Full
        {
	        get { return m_Full; }
	        set
	        {
		        m_Full = value;
                if (!m_Full)
                {
                    // Compact layout: the grid moves up into the label's place. Its height keeps
                    // an 8-pixel bottom margin, so a 368-pixel-high control gives 368 - 16 - 8 =
                    // 344.
                    gridItems.Top = 16;
                    lblList.Visible = false;
                    lblList.SendToBack();
                    gridItems.Height = this.Height - gridItems.Top - 8;
                    return;
                }
                // Full layout leaves room for the label. At the designer height of 368 this gives
                // 368 - 32 - 8 = 328, the designer grid height.
                gridItems.Top = 32;
                lblList.Visible = true;
                lblList.SendToBack();
                gridItems.Height = this.Height - gridItems.Top - 8;
	        }
        }

        /// <summary>
        /// The setter refreshes at once. In full mode with a live connection, RefreshLines replaces
        /// the assigned collection with the server's list, so the assigned value only stays on
        /// screen in compact mode.
        /// </summary>
        public lanvaria.Objects.ExtLineItemCollection ExtLines
        {
	        get { return m_ExtLines; }
	        set
	        {
		        m_ExtLines = value;
		        RefreshLines();
	        }
        }

        /// <summary>
        /// Must run after InitializeComponent, because every column and handler here is attached to
        /// the gridItems it creates. The five flag columns share one checkbox editor and the three
        /// text columns share one text editor.
        /// </summary>
        private void InitializeGridControl()
        {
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

            colImg = new CDataColumn();
            colImg.Caption = "";
            // Only an icon is shown in this column, drawn in gridItems_CustomDrawCell. Its caption
            // stays empty because SetLanguage does not set it.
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
            // Checkbox editing on a flag column ends in RowUpdated, which saves the whole row
            // through SetLine.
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

            // Handlers are attached before the columns are assigned, so they are already in place
            // when the grid first uses its columns.
            gridItems.CustomDrawCell += gridItems_CustomDrawCell;
            gridItems.LostFocus += gridItems_LostFocus;
            gridItems.ShowingEditor += gridItems_ShowingEditor;
            gridItems.RowUpdated += gridItems_RowUpdated;
            gridItems.Columns = new CDataColumn[] {
                colServer, colImg, colStream, colId, colEnabled,
                colCanSimpleOut, colPBX, colCanAutoDial, colCanTask,
                colPrefix, colExtNumber, colCode
            };
            // The initial sort uses the SystemNumStr field. RefreshLines later uses the same
            // column to find the previously focused line.
            gridItems.SortColumn(colId, true);
        }

        /// <summary>
        /// Order matters. SetLanguage needs the columns from InitializeGridControl, and the color
        /// group is set last so it replaces the Default group set in InitializeComponent.
        /// </summary>
        public AdminExtLinesControl()
        {
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();
            gridItems.ColorGroup = EColorGroup.Smolensk;
            chkEdit.ColorGroup = EColorGroup.Smolensk;
            txtEdit.ColorGroup = EColorGroup.Smolensk;
        }

        /// <summary>
        /// Frees the designer component container when one exists, then lets the base class release
        /// its resources.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.lblList = new lanvariaLabel();
            this.gridItems = new lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lblList
            // 
            this.lblList.AutoSize = true;
            this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblList.Location = new System.Drawing.Point(16, 16);
            this.lblList.Name = "lblList";
            this.lblList.Size = new System.Drawing.Size(133, 13);
            this.lblList.TabIndex = 2;
            this.lblList.Text = "#Список внешних линий:";
            // 
            // gridItems
            // 
            this.gridItems.AllowColumnResize = true;
            this.gridItems.AllowSort = true;
            this.gridItems.AllowToolTip = false;
            this.gridItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.gridItems.BackColor = System.Drawing.Color.White;
            this.gridItems.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.gridItems.BorderWidth = 1;
            this.gridItems.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.gridItems.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridItems.DataSource = null;
            this.gridItems.DisabledBackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.gridItems.DisabledForeColor = System.Drawing.Color.Gray;
            this.gridItems.DrawLines = false;
            this.gridItems.FocusedColumn = null;
            this.gridItems.HeaderColor = System.Drawing.Color.FromArgb(15, 152, 192, 109);
            this.gridItems.HeaderHeight = 22;
            this.gridItems.HighLightColor = System.Drawing.Color.FromArgb(248, 251, 245);
            this.gridItems.HoverColor = System.Drawing.Color.FromArgb(40, 152, 192, 109);
            this.gridItems.LineColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.gridItems.LoadColumnWidthFromRegistry = true;
            this.gridItems.Location = new System.Drawing.Point(16, 32);
            this.gridItems.MultiSelect = false;
            this.gridItems.Name = "gridItems";
            this.gridItems.SelectColor = System.Drawing.Color.FromArgb(229, 239, 218);
            this.gridItems.Size = new System.Drawing.Size(664, 328);
            this.gridItems.SplitterColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.gridItems.SplitterDownColor = System.Drawing.Color.FromArgb(51, 0, 0, 0);
            this.gridItems.TabIndex = 20;
            this.gridItems.Text = "oGrid1";
            this.gridItems.TopPixel = 0;
            this.gridItems.TopRowIndex = 0;
            // 
            // AdminExtLinesControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridItems);
            this.Controls.Add(this.lblList);
            this.Name = "AdminExtLinesControl";
            this.Size = new System.Drawing.Size(696, 368);
            this.Load += new System.EventHandler(this.AdminExtLinesControl_Load);
            this.SizeChanged += new System.EventHandler(this.AdminExtLinesControl_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Key prefix for all localized texts here. For example, the server column caption is
        /// looked up under "cli.modules.admin.lines.table.server".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.lines.";

        /// <summary>
        /// Each Lang.Get call is given a built-in text to use as a fallback. Because of this, the
        /// "#" captions set in InitializeGridControl and the designer are replaced here.
        /// </summary>
        private void SetLanguage()
        {
            lblList.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.extlinelist", "Список внешних линий:");

            colServer.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.server", "Сервер");
            colId.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.idline", "ID линии");
            colStream.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.stream", "Поток");
            colEnabled.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.extlineenabled", "Вкл");
            colCanSimpleOut.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.outcoming", "Исх");
            colPBX.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.pbx", "АТС");
            colCanAutoDial.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.autodial", "Авто");
            colPrefix.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.prefix", "Префикс");
            colExtNumber.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.extnumber", "Номер");
            colCode.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.linecode", "Код");
            colCanTask.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.cc", "Call-центр");
        }
        
        /// <summary>
        /// Remembers the focused line object, rebinds the grid, then finds that line again by its
        /// SystemNumStr in the colId column. Any exception is logged and swallowed, so a failed
        /// server call leaves the old data on screen.
        /// </summary>
        private void RefreshLines()
        {
            try
            {
                // The server is asked only in full mode. Otherwise the collection assigned through
                // ExtLines is shown as it is.
                if (m_Full && ClientStatic.CP != null)
                {
                    m_ExtLines = ClientStatic.CP.Admin_LinesExt_GetAll();
                }
                lanvaria.Objects.CExtLine focusRow = null;
                int focusRowIdx = gridItems.FocusedRowHandle;
                if (gridItems.IsValidRowHandle(focusRowIdx))
                {
                    focusRow = gridItems.GetRow(focusRowIdx) as lanvaria.Objects.CExtLine;
                }

                gridItems.DataSource = m_ExtLines;
                if (focusRow != null)
                {
                    // Searches with a start of 0 for the row whose ID matches the old focused
                    // line. This works even if the line's position changed after the reload.
                    int newRowIdx = gridItems.LocateByValue(0, colId, focusRow.SystemNumStr);
                    if (gridItems.IsValidRowHandle(newRowIdx))
                    {
                        focusRowIdx = newRowIdx;
                    }
                }
                // If the line was not found, the old row handle is reused when it is still valid.
                // In that case focus lands on whatever line now sits at that position.
                if (gridItems.IsValidRowHandle(focusRowIdx))
                {
                    gridItems.SetFocusedRowHandleAndScroll(focusRowIdx);
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        /// <summary>
        /// The server column is hidden only here, based on the Full value at load time.
        /// </summary>
        private void AdminExtLinesControl_Load(object sender, System.EventArgs e)
        {
            if (!m_Full)
            {
                colServer.Visible = false;
            }
            RefreshLines();
        }

        /// <summary>
        /// Does nothing unless BlockAdmin_Check passes, and only writes to the server in full mode.
        /// In compact mode edits remain in the line objects in memory. Errors from the server call
        /// are logged, not rethrown.
        /// </summary>
        private void SetLine(lanvaria.Objects.CExtLine line)
        {
            if (!ClientStatic.BlockAdmin_Check())
            {
                return;
            }
            try
            {
                if (m_Full)
                {
                    ClientStatic.CP.Admin_LineExt_Set(line);
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        #region IClientControl members
        /// <summary>
        /// Reloads every time the control is shown, so data edited elsewhere appears when the user
        /// returns.
        /// </summary>
        public void ClientShow() 
        {
            RefreshLines();
        }

        public void ClientHide()
        {
        }

        /// <summary>
        /// A handle of -1 leaves no row focused.
        /// </summary>
        public void ChangeFocus()
        {
            gridItems.FocusedRowHandle = -1;
        }
        #endregion

        #region Grid io method
        /// <summary>
        /// Only the icon column is drawn by hand, and rows with invalid handles are skipped. The
        /// line type is mapped to an image name, so E1 and E1MFC both give "ICON_monitoring2_e1",
        /// and SIPOutbound and SIPOutMFC both give "ICON_monitoring2_sipout".
        /// </summary>
        private void gridItems_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            if (!gridItems.IsValidRowHandle(e.RowHandle))
                return;

            if (e.Column == colImg)
            {
                lanvaria.Objects.CExtLine extLine = gridItems.GetRow(e.RowHandle) as lanvaria.Objects.CExtLine;
                string lineImageCode = "";
                switch (extLine.LineType)
                {
                    case lanvaria.Objects.ELineType.FXO:
                        lineImageCode = "fxo";
                        break;
                    case lanvaria.Objects.ELineType.GsmGateway:
                        lineImageCode = "gsm";
                        break;
                    case lanvaria.Objects.ELineType.FXS:
                        lineImageCode = "fxs";
                        break;
                    case lanvaria.Objects.ELineType.USBGSM:
                        lineImageCode = "usb";
                        break;
                    case lanvaria.Objects.ELineType.SIPInbound:
                        lineImageCode = "sipin";
                        break;
                    case lanvaria.Objects.ELineType.E1:
                    case lanvaria.Objects.ELineType.E1MFC:
                        lineImageCode = "e1";
                        break;
                    case lanvaria.Objects.ELineType.SIPOutbound:
                    case lanvaria.Objects.ELineType.SIPOutMFC:
                        lineImageCode = "sipout";
                        break;
                    case lanvaria.Objects.ELineType.COM:
                        lineImageCode = "com";
                        break;
                    case lanvaria.Objects.ELineType.Dynamic:
                        lineImageCode = "dyn";
                        break;
                    case lanvaria.Objects.ELineType.IPGate:
                        lineImageCode = "ipgate";
                        break;
                    case lanvaria.Objects.ELineType.Virtual:
                        lineImageCode = "virtual";
                        break;
                    case lanvaria.Objects.ELineType.N_A:
                        lineImageCode = "na";
                        break;
                }
                lineImageCode = "ICON_monitoring2_" + lineImageCode;
                Image img = lanvaria.Objects.XmlResource.GetImageByName(lineImageCode);

                int imgWidth = 0;
                int imgHeight = 0;
                // Reads the image size while holding a lock on the image object returned by the
                // resource lookup.
                lock (img)
                {
                    imgHeight = img.Height;
                    imgWidth = img.Width;
                }
                // Centers the image in the cell. A 35-pixel-wide cell with a 16-pixel icon places
                // it at Left + (35 - 16) / 2 = Left + 9.
                Rectangle r = new Rectangle(e.Bounds.Left + (e.Bounds.Width - imgWidth) / 2, e.Bounds.Top + (e.Bounds.Height - imgHeight) / 2,
                    imgWidth, imgHeight);
                CGraphic.DrawResourceImage(e.Graphics, img, r);
                // Marks the cell as drawn, so the grid does not also paint the LineTypeSorted
                // value.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes any open cell editor when focus leaves the grid.
        /// </summary>
        private void gridItems_LostFocus(object sender, EventArgs e)
        {
            gridItems.CloseEditor();
        }

        /// <summary>
        /// Before a cell editor opens, lines of type COM are refused edits to the auto-dial, PBX
        /// and outgoing columns. The editor is cancelled and a localized warning is shown. Other
        /// columns and other line types are editable.
        /// </summary>
        private void gridItems_ShowingEditor(object sender, CancelEventArgs e)
        {
            int focusRowIdx = gridItems.FocusedRowHandle;
            lanvaria.Objects.CExtLine curRow = gridItems.GetRow(focusRowIdx) as lanvaria.Objects.CExtLine;
            if (curRow == null)
                return;
            if (curRow.LineType == lanvaria.Objects.ELineType.COM)
            {
                if (gridItems.FocusedColumn == colCanAutoDial || 
                    gridItems.FocusedColumn == colPBX ||
                    gridItems.FocusedColumn == colCanSimpleOut)
                {
                    e.Cancel = true;

                    string msg = "Свойство недоступно для потоков обработки входящих звонков с COM-клиентов";
                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "notify.cannotmodifycom", msg);
                    ClientStatic.Notify.ShowWarning(msg);
                }
            }
        }

        /// <summary>
        /// Negative row handles are ignored. Each updated CExtLine row is passed to SetLine, which
        /// decides whether it is actually saved.
        /// </summary>
        private void gridItems_RowUpdated(object sender, RowObjectEventArgs e)
        {
            if (e.RowHandle >= 0)
            {
                try
                {
                    if (e.Row is lanvaria.Objects.CExtLine)
                    {
                        SetLine(e.Row as lanvaria.Objects.CExtLine);
                    }
                }
                catch (Exception exc)
                {
                    ClientStatic.Log(exc);
                }
            }
        }
        #endregion

        /// <summary>
        /// Repeats the Full layout rule on every resize with a 16-pixel side margin. In full mode a
        /// 696x368 client area gives a 664x328 grid at (16, 32), matching the designer. Compact
        /// mode starts at y=16 with an 8-pixel bottom margin.
        /// </summary>
        private void AdminExtLinesControl_SizeChanged(object sender, System.EventArgs e)
        {
            if (m_Full)
            {
                gridItems.Bounds = new System.Drawing.Rectangle(16, 32, this.ClientRectangle.Width - 32, this.ClientRectangle.Height - 40);
                return;
            }
            gridItems.Bounds = new System.Drawing.Rectangle(16, 16, this.ClientRectangle.Width - 32, this.ClientRectangle.Height - 16 - 8);
        }
    }
}
