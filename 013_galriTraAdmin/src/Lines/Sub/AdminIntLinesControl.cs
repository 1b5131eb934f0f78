/*
 * Shows internal lines in an editable grid and sends each edited row back through ClientStatic.CP.
 * In full mode, RefreshLines reloads the list from the server whenever the control loads, is shown
 * or is given a new IntLines collection, and SetLine writes each changed row back. In reduced
 * mode, the grid shows whatever collection the caller assigns and neither reads from nor writes to
 * CP. Across every reload, the focused line is kept selected by matching its SystemNumStr. The
 * Full flag also drives layout: the label and server column are hidden and the grid moves up. A
 * custom draw handler paints the type column as an icon chosen from the line type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using lanvaria.Objects;

namespace galriTra.Admin.Lines.Sub
{
    /// <summary>
    /// Сводная таблица настроек внутренних линий конфигурация которых хранится на АТС
    /// </summary>
    public class AdminIntLinesControl : UserControl, IClientControl
    {
        /// <summary>
        /// Prefix for the localization keys that SetLanguage passes to Lang.Get.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.lines.";
        private System.ComponentModel.Container components;
        private lanvariaLabel lblList;
        private lanvariaGridUI gridItems;
        private CDataColumn colId;
        private CDataColumn colServer;
        private CDataColumn colImg;
        private CDataColumn colStream;
        private CDataColumn colEnabled;
        private CDataColumn colCity;
        private CDataColumn colName;
        private CDataColumn colCode;
        /// <summary>
        /// A single check editor is shared by the Enabled and CityStraight columns, and txtEdit is
        /// shared by Caption and LineCode in the same way.
        /// </summary>
        private ORepositoryItemCheckEdit chkEdit;
        private ORepositoryItemTextBox txtEdit;

        #region Properties
        /// <summary>
        /// True means lines are loaded and saved through ClientStatic.CP and the label is shown;
        /// false means the collection comes only from the IntLines setter.
        /// </summary>
        private bool m_Full = true;
        /// <summary>
        /// The setter only moves the grid and toggles the label; it neither reloads data nor hides
        /// the server column. The height keeps an 8px bottom margin, e.g. a control height of 368
        /// in full mode gives 368-32-8 = 328.
        /// </summary>
        public bool Full
        {
            get { return m_Full; }
            set
            {
                m_Full = value;
                if (m_Full == false)
                {
                    gridItems.Top = 16;
                    lblList.Visible = false;
                    lblList.SendToBack();
                    gridItems.Height = Height - gridItems.Top - 8;
                }
                else
                {
                    gridItems.Top = 32;
                    lblList.Visible = true;
                    lblList.SendToBack();
                    gridItems.Height = Height - gridItems.Top - 8;
                }
            }
        }
        private IntLineItemCollection m_IntLines = new IntLineItemCollection();
        /// <summary>
        /// Assigning a collection runs RefreshLines at once. In full mode with a connection, that
        /// call replaces the assigned value with the server list, so the value stays displayed only
        /// when Full is false or CP is null.
        /// </summary>
        public IntLineItemCollection IntLines
        {
            get { return m_IntLines; }
            set { m_IntLines = value; RefreshLines(); }
        }
        #endregion
        #region Init
        /// <summary>
        /// Columns must exist before SetLanguage writes their captions, and ColorGroup is applied
        /// to the editors only after InitializeGridControl has created them.
        /// </summary>
        public AdminIntLinesControl()
        {
            InitializeComponent();
            InitializeGridControl(); 
            SetLanguage();
            gridItems.ColorGroup = EColorGroup.Admin;
            chkEdit.ColorGroup = EColorGroup.Admin;
            txtEdit.ColorGroup = EColorGroup.Admin;
        }
        /// <summary>
        /// Builds the two shared editors and eight columns, each bound by FieldName to a CIntLine
        /// property, hooks the grid events, installs the columns in display order and sorts by the
        /// id column.
        /// </summary>
        private void InitializeGridControl()
        {
            //CheckBox
            this.chkEdit = new ORepositoryItemCheckEdit();
            this.chkEdit.Name = "chkEdit";
            //Текстбокс
            this.txtEdit = new ORepositoryItemTextBox();
            this.txtEdit.Name = "txtEdit";

            //Сервер
            this.colServer = new CDataColumn();
            this.colServer.Caption = "#Сервер";
            this.colServer.FieldName = "ServerName";
            this.colServer.TextEditorStyle = CDataColumn.ETextEditorStyle.Default;
            this.colServer.Alignment = StringAlignment.Near;
            this.colServer.VisibleIndex = 0;
            this.colServer.HighLighted = true;
            this.colServer.Width = 62;
            //Тип
            this.colImg = new CDataColumn();
            this.colImg.Caption = "";
            // This column binds to LineTypeSorted only for ordering; its cell is painted from
            // LineType in gridItems_CustomDrawCell, so it has no caption and a fixed width.
            this.colImg.FieldName = "LineTypeSorted";
            this.colImg.FixedWidth = true;
            this.colImg.VisibleIndex = 1;
            this.colImg.HighLighted = true;
            this.colImg.Width = 35;
            //Номер потока
            this.colStream = new CDataColumn();
            this.colStream.Caption = "#Поток";
            this.colStream.FieldName = "ParentStream";
            this.colStream.Name = "colStream";
            this.colStream.VisibleIndex = 2;
            this.colStream.HighLighted = true;
            this.colStream.Width = 68;
            //ID линии
            this.colId = new CDataColumn();
            this.colId.Caption = "#ID линии";
            this.colId.FieldName = "SystemNumStr";
            this.colId.Name = "LineIDgridColumn";
            this.colId.Alignment = StringAlignment.Center;
            this.colId.VisibleIndex = 3;
            this.colId.HighLighted = true;
            this.colId.Width = 58;
            //Название линии
            this.colName = new CDataColumn();
            this.colName.Caption = "#Название";
            this.colName.FieldName = "Caption";
            this.colName.Name = "colName";
            this.colName.ColumnEdit = this.txtEdit;
            this.colName.VisibleIndex = 4;
            this.colName.Width = 80;
            //Включение линии
            this.colEnabled = new CDataColumn();
            this.colEnabled.Caption = "#Вкл";
            this.colEnabled.FieldName = "Enabled";
            this.colEnabled.Name = "colEnabled";
            this.colEnabled.ColumnEdit = this.chkEdit;
            this.colEnabled.Alignment = StringAlignment.Center;
            this.colEnabled.VisibleIndex = 5;
            this.colEnabled.Width = 54;
            //Город по умолчанию
            this.colCity = new CDataColumn();
            this.colCity.Caption = "#Город";
            this.colCity.FieldName = "CityStraight";
            this.colCity.Name = "colCity";
            this.colCity.ColumnEdit = this.chkEdit;
            this.colCity.Alignment = StringAlignment.Center;
            this.colCity.VisibleIndex = 6;
            this.colCity.Width = 54;
            //Код линии
            this.colCode = new CDataColumn();
            this.colCode.Caption = "#Код";
            this.colCode.FieldName = "LineCode";
            this.colCode.Name = "colCode";
            this.colCode.ColumnEdit = this.txtEdit;
            this.colCode.VisibleIndex = 7;
            this.colCode.Width = 70;

            // Painting replaces the type cell, losing focus closes an open editor, and a committed
            // row edit is forwarded to SetLine.
            this.gridItems.CustomDrawCell += new CustomDrawHandler(gridItems_CustomDrawCell);
            this.gridItems.LostFocus += new EventHandler(gridItems_LostFocus);
            this.gridItems.RowUpdated += new RowObjectEventHandler(gridItems_RowUpdated);
            this.gridItems.Columns = new CDataColumn[] 
                {
                    this.colServer,
                    this.colImg,
                    this.colStream,
                    this.colId,
                    this.colName,
                    this.colEnabled,
                    this.colCity,
                    this.colCode
                };
            // The id column is also the one RefreshLines searches to restore focus after
            // rebinding.
            this.gridItems.SortColumn(this.colId, true);
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        /// <param name="disposing">true, если управляемый ресурс должен быть удален; иначе, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.lblList = new galriTra.Controls.lanvariaLabel();
            this.gridItems = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lblList
            // 
            this.lblList.AutoSize = true;
            this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblList.Location = new System.Drawing.Point(16, 16);
            this.lblList.Name = "lblList";
            this.lblList.Size = new System.Drawing.Size(147, 13);
            this.lblList.TabIndex = 1;
            this.lblList.Text = "#Список внутренних линий:";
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
            this.gridItems.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridItems.BorderWidth = 1;
            this.gridItems.ColorGroup = galriTra.Controls.EColorGroup.NotSet;
            this.gridItems.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridItems.DataSource = null;
            this.gridItems.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridItems.DisabledForeColor = System.Drawing.Color.Gray;
            this.gridItems.DrawLines = false;
            this.gridItems.FocusedColumn = null;
            this.gridItems.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.gridItems.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridItems.HeaderHeight = 22;
            this.gridItems.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.gridItems.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridItems.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridItems.LoadColumnWidthFromRegistry = true;
            this.gridItems.Location = new System.Drawing.Point(16, 32);
            this.gridItems.MultiSelect = false;
            this.gridItems.Name = "gridItems";
            this.gridItems.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.gridItems.Size = new System.Drawing.Size(600, 328);
            this.gridItems.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridItems.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridItems.TabIndex = 21;
            this.gridItems.TopPixel = 0;
            this.gridItems.TopRowIndex = 0;
            // 
            // AdminIntLinesControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridItems);
            this.Controls.Add(this.lblList);
            this.Name = "AdminIntLinesControl";
            this.Size = new System.Drawing.Size(632, 368);
            this.Load += new System.EventHandler(this.AdminIntLinesControl_Load);
            this.SizeChanged += new System.EventHandler(this.AdminIntLinesControl_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        #endregion
        #region Own Subroutines
        /// <summary>
        /// Replaces the column and label captions with localized text, passing the Russian text as
        /// the default argument.
        /// </summary>
        private void SetLanguage()
        {
            lblList.Text = Lang.Get(m_LangPref + "labels.intlinelist", "Список внутренних линий:");
            colServer.Caption = Lang.Get(m_LangPref + "table.server", "Сервер");
            colStream.Caption = Lang.Get(m_LangPref + "table.stream", "Поток");
            colId.Caption = Lang.Get(m_LangPref + "table.idline", "ID линии");
            colName.Caption = Lang.Get(m_LangPref + "table.intlinename", "Название");
            colEnabled.Caption = Lang.Get(m_LangPref + "table.intlineenabled", "Включена");
            colCity.Caption = Lang.Get(m_LangPref + "table.citydirect", "Город");
            colCode.Caption = Lang.Get(m_LangPref + "table.linecode", "Код");
        }
        private void RefreshLines()
        {
            try
            {
                // A fetch happens only in full mode with a live connection; otherwise the current
                // m_IntLines is rebound unchanged.
                if ((m_Full == true) && (ClientStatic.CP != null))
                    m_IntLines = ClientStatic.CP.Admin_LinesInt_GetAll();

                //Если линия выделена пытаемся ее найти, иначе запоминаем индекс выделения
                CIntLine line = null;
                // The focused CIntLine is captured before rebinding because the new data can
                // reorder rows; the raw handle is kept as a fallback position.
                int handle = gridItems.FocusedRowHandle;
                if (gridItems.IsValidRowHandle(handle))
                    line = gridItems.GetRow(handle) as CIntLine;

                gridItems.DataSource = m_IntLines;

                //Предыдущая ячейка выделена, пытаемся ее найти
                if (line != null)
                {
                    // Searches from row 0 for the same SystemNumStr. For example, a line focused
                    // at handle 3 that moves to handle 5 after reload gets focus at 5. If it is
                    // gone, handle 3 is reused when it is still valid.
                    int lookHandle = gridItems.LocateByValue(0, colId, line.SystemNumStr);
                    if (gridItems.IsValidRowHandle(lookHandle))
                        handle = lookHandle;
                }
                //Нашли запомненный индекс выделяем
                if (gridItems.IsValidRowHandle(handle))
                    gridItems.SetFocusedRowHandleAndScroll(handle);
                
            }
            catch (Exception ex)
            {
                // Any failure, whether fetching or rebinding, is only logged and the grid keeps
                // its previous state.
                ClientStatic.Log(ex);
            }
        }

        public void ClientShow()
        {
            RefreshLines();
        }

        public void ClientHide()
        {
        
        }
        #endregion
        /// <summary>
        /// Returns silently when BlockAdmin_Check fails. In reduced mode the permission check still
        /// runs, but nothing is sent.
        /// </summary>
        private void SetLine(CIntLine line)
        {
            //Если нет разрешения, возврат
            if (ClientStatic.BlockAdmin_Check() == false)
                return;
            try
            {
                if (m_Full == true)
                    ClientStatic.CP.Admin_LineInt_Set(line);
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// Событие загрузки контрола
        /// </summary>
        private void AdminIntLinesControl_Load(object sender, EventArgs e)
        {
            // The server column is hidden only here, so changing Full after Load does not show or
            // hide it.
            if (m_Full == false)
                this.colServer.Visible = false;

            RefreshLines();
        }

        /// <summary>
        /// Рисует кастомными иконками тип SIP / PCM / PSTN/ GSM линии
        /// </summary>
        private void gridItems_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            // Rows with invalid handles are left to the grid's default drawing.
            if (gridItems.IsValidRowHandle(e.RowHandle) == false)
                return;

            if (e.Column == this.colImg)
            {
                CIntLine line = gridItems.GetRow(e.RowHandle) as CIntLine;
                string imgName = "";
                // Several types share an icon: E1in and E1out both use e1, InternetTel uses sipin
                // and GSMout uses sipout. An unlisted value leaves the name empty, giving just the
                // prefix.
                switch (line.LineType)
                {
                    case ELineType.FXO:
                        imgName = "fxo";
                        break;
                    case ELineType.GSM:
                        imgName = "gsm";
                        break;
                    case ELineType.FXS:
                        imgName = "fxs";
                        break;
                    case ELineType.USB:
                        imgName = "usb";
                        break;
                    case ELineType.SipIn:
                        imgName = "sipin";
                        break;
                    case ELineType.E1in:
                        imgName = "e1";
                        break;
                    case ELineType.E1out:
                        imgName = "e1";
                        break;
                    case ELineType.SipOut:
                        imgName = "sipout";
                        break;
                    case ELineType.Com:
                        imgName = "com";
                        break;
                    case ELineType.Dynamic:         // Динамическая
                        imgName = "dyn";
                        break;
                    case ELineType.InternetTel:     // Интернет-телефония
                        imgName = "sipin";
                        break;
                    case ELineType.Virtual:         // Виртуальная
                        imgName = "virtual";
                        break;
                    case ELineType.GSMout:          // Исходящая GSM линия
                        imgName = "sipout";
                        break;
                    case ELineType.DefaultType:     //Не установлен тип линии
                        imgName = "na";
                        break;
                }
                // Resource name, e.g. FXO becomes "ICON_monitoring2_fxo".
                imgName = "ICON_monitoring2_" + imgName;
                Image img = XmlResource.GetImageByName(imgName);
                int imgWidth = 0, imgHeight = 0;
                // The size is read under a lock on the image object, which serializes it with any
                // other code locking the same resource image.
                lock (img)
                {
                    imgHeight = img.Height;
                    imgWidth = img.Width;
                }
                // Centers the icon in the cell, e.g. a 35x20 cell and a 16x16 icon give offsets
                // (35-16)/2 = 9 and (20-16)/2 = 2.
                Rectangle imgRect = new Rectangle((e.Bounds.Left) + ((e.Bounds.Width - imgWidth) / 2),
                                                    (e.Bounds.Top) + ((e.Bounds.Height - imgHeight) / 2),
                                                    imgWidth, imgHeight);
                CGraphic.DrawResourceImage(e.Graphics, img, imgRect);
                // Marks the cell as drawn by this handler.
                e.Handled = true;
            }
        }

        private void gridItems_LostFocus(object sender, EventArgs e)
        {
            // Closes any open cell editor when the grid loses focus.
            gridItems.CloseEditor();
        }

        /// <summary>
        /// Обработчик события редактирования строки грида,
        /// внутренней линии в том числе.Отправляем запрос на обновление 
        /// внутренней линии на сервере.
        /// </summary>
        private void gridItems_RowUpdated(object sender, RowObjectEventArgs e)
        {
            // Only rows with a non-negative handle are sent to the server.
            if (e.RowHandle >= 0)
            {
                try
                {
                    if (e.Row is CIntLine)
                        SetLine(e.Row as CIntLine);
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
        }


        #region IClientControl Members

        public void ChangeFocus()
        {
            // A handle of -1 clears the focus, so the next RefreshLines has neither a remembered
            // line nor a usable handle.
            gridItems.FocusedRowHandle = -1;
        }

        #endregion

        /// <summary>
        /// Keeps a 16px side margin, matching the Full setter's geometry; e.g. 632x368 in full mode
        /// gives a 600x328 grid at (16,32).
        /// </summary>
        private void AdminIntLinesControl_SizeChanged(object sender, EventArgs e)
        {
            if (m_Full == true)
                gridItems.Bounds = new Rectangle(16, 32, ClientRectangle.Width - 32, ClientRectangle.Height - 40);
            else
                gridItems.Bounds = new Rectangle(16, 16, ClientRectangle.Width - 32, ClientRectangle.Height - 16 - 8);
        }



       
    }
}
