/*
 * Shows statistics per day and per hour in a vertical grid, and lets the user drill into one cell.
 * ApplyFilter stores a StatFilter and fetches a DataSet through
 * ClientStatic.CP.OfficeStat_GetScale. The fetch runs either on the caller's thread via
 * RefreshData, or on a background thread coordinated through a thread slot, lock, start event and
 * notification id kept in ClientStatic. RefreshData binds the first table to the grid. PrepareRows
 * then hides the hour fields outside the filter's time window, and DoResize divides the grid's
 * size among the visible fields and records. Selecting a non-zero cell builds a copy of the filter
 * narrowed to that day and time slot and raises TimeScaleDblClick.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;

using lanvaria.Objects;
using galriTra;

using System.Windows.Forms;
using galriTra.Controls;
using CDataColumn = galriTra.Controls.OVerticalGrid.CDataColumn;
using CustomDrawHandler = galriTra.Controls.OVerticalGrid.CustomDrawHandler;
using HitInfo = galriTra.Controls.OVerticalGrid.HitInfo;
using HitInfoTypeEnum = galriTra.Controls.OVerticalGrid.HitInfoTypeEnum;

namespace galriTra.Office.Stat.StatFrames
{
    public partial class StatTimeScaleControl : System.Windows.Forms.UserControl, IStatControl
    {
        #region ==================== Event ====================
        /// <summary>
        /// Raised from gridScale_CellSelected with a copy of the current filter narrowed to the
        /// selected day and time slot. It is not raised for null cells or for cells holding zero.
        /// </summary>
        public event FilterDetailEventHandler TimeScaleDblClick;
        #endregion

        #region ==================== Variables ====================
        System.Windows.Forms.Panel panelControl1;
        private System.Data.DataSet dsTimeScale;
        private System.ComponentModel.Container components;

        private StringFormat sf = new StringFormat();
        private Color maxColor = Color.Tomato;
        private Color mainColor = Color.DodgerBlue;

        /// <summary>
        /// Filter from the latest ApplyFilter call. PrepareRows and gridScale_CellSelected read its
        /// time window, so ApplyFilter must have run before either of them.
        /// </summary>
        private StatFilter m_Filter = null;
        /// <summary>
        /// min_value and max_value are passed by ref to every OfficeStat_GetScale call, which may
        /// overwrite them. In async mode the background thread writes them.
        /// </summary>
        private int min_value = 0;
        private int max_value = 1;

        private galriTra.Controls.OVerticalGrid gridScale;

        private galriTra.Controls.lanvariaLabel lblTable;

        /// <summary>
        /// Record index to focus after a refresh. It is set to the selected record in
        /// gridScale_CellSelected and clamped in RefreshData when fewer records come back.
        /// </summary>
        private int m_LastRecordIndex;
        private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.
            Controls.EColorGroup.Blue;

        private galriTra.Controls.OVerticalGrid.CDataColumn colDate;
        private galriTra.Controls.OVerticalGrid.CDataColumn colBottom;
        private galriTra.Controls.OVerticalGrid.CDataColumn col0;
        private galriTra.Controls.OVerticalGrid.CDataColumn col1;
        private galriTra.Controls.OVerticalGrid.CDataColumn col2;
        private galriTra.Controls.OVerticalGrid.CDataColumn col3;
        private galriTra.Controls.OVerticalGrid.CDataColumn col4;
        private galriTra.Controls.OVerticalGrid.CDataColumn col5;
        private galriTra.Controls.OVerticalGrid.CDataColumn col6;
        private galriTra.Controls.OVerticalGrid.CDataColumn col7;
        private galriTra.Controls.OVerticalGrid.CDataColumn col8;
        private galriTra.Controls.OVerticalGrid.CDataColumn col9;
        private galriTra.Controls.OVerticalGrid.CDataColumn col10;
        private galriTra.Controls.OVerticalGrid.CDataColumn col11;
        private galriTra.Controls.OVerticalGrid.CDataColumn col12;
        private galriTra.Controls.OVerticalGrid.CDataColumn col13;
        private galriTra.Controls.OVerticalGrid.CDataColumn col14;
        private galriTra.Controls.OVerticalGrid.CDataColumn col15;
        private galriTra.Controls.OVerticalGrid.CDataColumn col16;
        private galriTra.Controls.OVerticalGrid.CDataColumn col17;
        private galriTra.Controls.OVerticalGrid.CDataColumn col18;
        private galriTra.Controls.OVerticalGrid.CDataColumn col19;
        private galriTra.Controls.OVerticalGrid.CDataColumn col20;
        private galriTra.Controls.OVerticalGrid.CDataColumn col21;
        private galriTra.Controls.OVerticalGrid.CDataColumn col22;
        private galriTra.Controls.OVerticalGrid.CDataColumn col23;
        private galriTra.Controls.OVerticalGrid.CDataColumn colTop;

        /// <summary>
        /// When true, ApplyFilter fetches on a background thread. m_QueryOwnerId is stored as the
        /// owner of that query, so a repeat request from the same owner only gets a warning instead
        /// of an abort prompt.
        /// </summary>
        private bool m_ApplyAsync;
        private Guid m_QueryOwnerId;

        /// <summary>
        /// Set at the start of every RefreshData call, even one whose fetch then fails. From then
        /// on ApplyFilterIfEmpty does nothing.
        /// </summary>
        private bool m_ShownData = false;
        #endregion

        #region ==================== Methods ====================
        /// <summary>
        /// Builds 27 grid fields in a fixed order: date, the before-start field, one field per hour
        /// from 0 to 23, then the after-stop field. gridScale_CellSelected maps a column index back
        /// to a time by this order (1 is before start, 2 to 25 are the hours, 26 is after stop), so
        /// reordering or adding fields changes that mapping. Each FieldName must match a column
        /// name in the table returned by OfficeStat_GetScale.
        /// </summary>
        private void InitializeGridControl()
        {
            this.colDate = new CDataColumn();
            this.colBottom = new CDataColumn();
            this.col0 = new CDataColumn();
            this.col1 = new CDataColumn();
            this.col2 = new CDataColumn();
            this.col3 = new CDataColumn();
            this.col4 = new CDataColumn();
            this.col5 = new CDataColumn();
            this.col6 = new CDataColumn();
            this.col7 = new CDataColumn();
            this.col8 = new CDataColumn();
            this.col9 = new CDataColumn();
            this.col10 = new CDataColumn();
            this.col11 = new CDataColumn();
            this.col12 = new CDataColumn();
            this.col13 = new CDataColumn();
            this.col14 = new CDataColumn();
            this.col15 = new CDataColumn();
            this.col16 = new CDataColumn();
            this.col17 = new CDataColumn();
            this.col18 = new CDataColumn();
            this.col19 = new CDataColumn();
            this.col20 = new CDataColumn();
            this.col21 = new CDataColumn();
            this.col22 = new CDataColumn();
            this.col23 = new CDataColumn();
            this.colTop = new CDataColumn();

            this.colDate.HeaderFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Strikeout);
            this.colDate.RowHeight = 35;
            this.colDate.Name = "colDate";
            this.colDate.FieldName = "cdate";

            this.colBottom.RowHeight = 35;
            this.colBottom.Name = "colBottom";
            // This caption and the one on colTop are only placeholders. PrepareRows replaces them
            // with localized text formatted with the filter's start and stop times.
            this.colBottom.Caption = "#до 00:00";
            this.colBottom.FieldName = "cbottom";

            this.col0.RowHeight = 35;
            this.col0.Name = "col0";
            this.col0.Caption = "00:00-01:00";
            this.col0.FieldName = "c0";

            this.col1.RowHeight = 35;
            this.col1.Name = "col1";
            this.col1.Caption = "01:00-02:00";
            this.col1.FieldName = "c1";

            this.col2.RowHeight = 35;
            this.col2.Name = "col2";
            this.col2.Caption = "02:00-03:00";
            this.col2.FieldName = "c2";

            this.col3.RowHeight = 35;
            this.col3.Name = "col3";
            this.col3.Caption = "03:00-04:00";
            this.col3.FieldName = "c3";

            this.col4.RowHeight = 35;
            this.col4.Name = "col4";
            this.col4.Caption = "04:00-05:00";
            this.col4.FieldName = "c4";

            this.col5.RowHeight = 35;
            this.col5.Name = "col5";
            this.col5.Caption = "05:00-06:00";
            this.col5.FieldName = "c5";

            this.col6.RowHeight = 35;
            this.col6.Name = "col6";
            this.col6.Caption = "06:00-07:00";
            this.col6.FieldName = "c6";

            this.col7.RowHeight = 35;
            this.col7.Name = "col7";
            this.col7.Caption = "07:00-08:00";
            this.col7.FieldName = "c7";

            this.col8.RowHeight = 35;
            this.col8.Name = "col8";
            this.col8.Caption = "08:00-09:00";
            this.col8.FieldName = "c8";

            this.col9.RowHeight = 35;
            this.col9.Name = "col9";
            this.col9.Caption = "09:00-10:00";
            this.col9.FieldName = "c9";

            this.col10.RowHeight = 35;
            this.col10.Name = "col10";
            this.col10.Caption = "10:00-11:00";
            this.col10.FieldName = "c10";

            this.col11.RowHeight = 35;
            this.col11.Name = "col11";
            this.col11.Caption = "11:00-12:00";
            this.col11.FieldName = "c11";

            this.col12.RowHeight = 35;
            this.col12.Name = "col12";
            this.col12.Caption = "12:00-13:00";
            this.col12.FieldName = "c12";

            this.col13.RowHeight = 35;
            this.col13.Name = "col13";
            this.col13.Caption = "13:00-14:00";
            this.col13.FieldName = "c13";

            this.col14.RowHeight = 35;
            this.col14.Name = "col14";
            this.col14.Caption = "14:00-15:00";
            this.col14.FieldName = "c14";

            this.col15.RowHeight = 35;
            this.col15.Name = "col15";
            this.col15.Caption = "15:00-16:00";
            this.col15.FieldName = "c15";

            this.col16.RowHeight = 35;
            this.col16.Name = "col16";
            this.col16.Caption = "16:00-17:00";
            this.col16.FieldName = "c16";

            this.col17.RowHeight = 35;
            this.col17.Name = "col17";
            this.col17.Caption = "17:00-18:00";
            this.col17.FieldName = "c17";

            this.col18.RowHeight = 35;
            this.col18.Name = "col18";
            this.col18.Caption = "18:00-19:00";
            this.col18.FieldName = "c18";

            this.col19.RowHeight = 35;
            this.col19.Name = "col19";
            this.col19.Caption = "19:00-20:00";
            this.col19.FieldName = "c19";

            this.col20.RowHeight = 35;
            this.col20.Name = "col20";
            this.col20.Caption = "20:00-21:00";
            this.col20.FieldName = "c20";

            this.col21.RowHeight = 35;
            this.col21.Name = "col21";
            this.col21.Caption = "21:00-22:00";
            this.col21.FieldName = "c21";

            this.col22.RowHeight = 35;
            this.col22.Name = "col22";
            this.col22.Caption = "22:00-23:00";
            this.col22.FieldName = "c22";

            this.col23.RowHeight = 35;
            this.col23.Name = "col23";
            this.col23.Caption = "23:00-00:00";
            this.col23.FieldName = "c23";

            this.colTop.RowHeight = 35;
            this.colTop.Name = "colTop";
            this.colTop.Caption = "#после 00:00";
            this.colTop.FieldName = "ctop";

            this.gridScale.HeaderRowHeight = 22;
            this.gridScale.Columns = new CDataColumn[]
			    {
			    this.colDate,
			    this.colBottom,
                this.col0,
                this.col1,
                this.col2,
                this.col3,
                this.col4,
                this.col5,
                this.col6,
                this.col7,
                this.col8,
                this.col9,
                this.col10,
                this.col11,
                this.col12,
                this.col13,
                this.col14,
                this.col15,
                this.col16,
                this.col17,
                this.col18,
                this.col19,
                this.col20,
                this.col21,
                this.col22,
                this.col23,
			    this.colTop};
            this.gridScale.HeaderColumn = this.colDate;

            // Every resize recomputes field heights and record widths through DoResize; cell
            // selection drives the drill-down.
            this.gridScale.Resize += new EventHandler(this.gridScale_Resize);
            this.gridScale.CustomDrawCell += new CustomDrawHandler(this.gridScale_CustomDrawCell);
            this.gridScale.CellSelected += new EventHandler(gridScale_CellSelected);
        }

        /// <summary>
        /// Disposes the designer component container when there is one, then lets the base control
        /// dispose itself and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the label sits at the top, and the grid's panel starts 16 pixels below
        /// it, anchored on all four sides. The panel therefore grows with the control, while the
        /// grid fills the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTable = new galriTra.Controls.lanvariaLabel();
            this.dsTimeScale = new System.Data.DataSet();
            this.panelControl1 = new System.Windows.Forms.Panel();
            this.gridScale = new galriTra.Controls.OVerticalGrid();
            ((System.ComponentModel.ISupportInitialize)(this.dsTimeScale)).BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTable
            // 
            this.lblTable.AutoSize = true;
            this.lblTable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.lblTable.Location = new System.Drawing.Point(0, 0);
            this.lblTable.Name = "lblTable";
            this.lblTable.Size = new System.Drawing.Size(185, 16);
            this.lblTable.TabIndex = 2;
            this.lblTable.Text = "#Таблица интенсивности звонков:";
            // 
            // dsTimeScale
            // 
            this.dsTimeScale.DataSetName = "NewDataSet";
            this.dsTimeScale.Locale = new System.Globalization.CultureInfo("ru-RU");
            // 
            // panelControl1
            // 
            this.panelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelControl1.Controls.Add(this.gridScale);
            this.panelControl1.Location = new System.Drawing.Point(0, 16);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(576, 336);
            this.panelControl1.TabIndex = 3;
            this.panelControl1.Text = "panelControl1";
            // 
            // gridScale
            // 
            this.gridScale.BackColor = System.Drawing.Color.White;
            this.gridScale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridScale.Location = new System.Drawing.Point(0, 0);
            this.gridScale.Name = "gridScale";
            this.gridScale.ColumnWidth = 80;
            this.gridScale.Size = new System.Drawing.Size(576, 336);
            this.gridScale.TabIndex = 5;
            // 
            // StatTimeScaleControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.lblTable);
            this.Name = "StatTimeScaleControl";
            this.Size = new System.Drawing.Size(576, 352);
            ((System.ComponentModel.ISupportInitialize)(this.dsTimeScale)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Replaces designer text with localized strings. The two captions keep a {0} placeholder
        /// that PrepareRows fills with the filter times.
        /// </summary>
        void SetLanguage()
        {
            lblTable.Text = Lang.Get("cli.modules.office.stat.labels.timescale"
                , "Таблица интенсивности звонков:");

            colBottom.Caption = Lang.Get("cli.modules.office.stat.till"
                , "до {0}");

            colTop.Caption = Lang.Get("cli.modules.office.stat.after"
                , "после {0}");
        }


        /// <summary>
        /// Fetches only if no data has been shown yet, so calls after the first refresh keep the
        /// current table.
        /// </summary>
        public void ApplyFilterIfEmpty(StatFilter filter)
        {
            if (!m_ShownData)
                ApplyFilter(filter);
        }

        /// <summary>
        /// In async mode the whole check-and-start sequence runs under
        /// ClientStatic.StatDbAsync_LockObject, so two callers cannot both find the thread slot
        /// empty and each start a query. If a query is running and this owner id started it, the
        /// user only gets a warning. Otherwise the user is asked whether to abort it, and only on
        /// Yes is it aborted and replaced. Without async mode the data are fetched synchronously on
        /// the caller's thread.
        /// </summary>
        public void ApplyFilter(StatFilter filter)
        {
            if (m_ApplyAsync)
            {
                string text = "";

                lock (ClientStatic.StatDbAsync_LockObject)
                {
                    if (ClientStatic.StatDbAsync_Thread != null)
                    {
                        string msg = "";
                        if (ClientStatic.StatDbAsync_QueryOwner == m_QueryOwnerId)
                        {
                            text = "Расчет уже запущен. Дождитесь завершения или остановите операцию.";
                            msg = Lang.Get("cli.modules.office.stat.notify.queryalreadyrunning", text);

                            // удаляем старое сообщение, если есть
                            ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                            // Keeping the returned id lets the next status message (started,
                            // finished or aborted) hide this one.
                            ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowWarning(msg);

                            return;
                        }
                        else
                        {
                            text = "Расчет уже запущен в фоновом режиме. Прервать?";
                            text = Lang.Get("cli.modules.office.stat.notify.queryabortrequest", text);
                            DialogResult dr = lanvariaMB.ShowQuestion(text);
                            if (dr != DialogResult.Yes)
                            {
                                ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                                ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowWarning(msg);

                                return;
                            }

                            // Reached only after the user confirmed the abort; the running query
                            // is stopped before a new one is started.
                            ClientStatic.StatDbAsync_AbortThread();
                        }
                    }

                    // building parameters
                    m_Filter = filter;


                    // The filter is stored before the thread starts because RefreshThreadFunc
                    // reads m_Filter. The grid is disabled so that selections are ignored until
                    // UndoDisableControl runs.
                    MakeDisableControl();
                    // The event is reset before the thread exists, and RefreshThreadFunc sets it
                    // as its first step, so anything waiting on it learns that the new thread has
                    // actually begun.
                    ClientStatic.StatDbAsync_ThreadStartEvent.Reset();

                    ClientStatic.StatDbAsync_Thread = new Thread(new ThreadStart(RefreshThreadFunc));
                    // As a background thread it does not keep the process alive if the application
                    // exits mid-query.
                    ClientStatic.StatDbAsync_Thread.IsBackground = true;
                    ClientStatic.StatDbAsync_Thread.Start();

                    // The owner is recorded while the lock is still held, so other callers see the
                    // new thread and its owner together.
                    ClientStatic.StatDbAsync_QueryOwner = m_QueryOwnerId;

                    text = "Производится выборка данных";
                    text = Lang.Get("cli.modules.office.stat.notify.querystarted", text);

                    // удаляем старое сообщение, если есть
                    ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                    ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(text);

                    return;
                }
            }

            m_Filter = filter;
            RefreshData(null);
            // The index is reset only after the refresh, so this refresh still refocuses the
            // previous record and the next one starts from the first.
            m_LastRecordIndex = 0;
        }

        /// <summary>
        /// Returns true only in async mode and only when StatDbAsync_AbortThread reports success.
        /// The grid is then re-enabled through BeginInvoke, which queues the call onto the
        /// control's UI thread.
        /// </summary>
        public bool CancelRefresh()
        {
            if (m_ApplyAsync && ClientStatic.StatDbAsync_AbortThread())
            {
                BeginInvoke(new MethodInvoker(this.UndoDisableControl));

                string msg = "Выборка данных прервана";
                msg = Lang.Get("cli.modules.office.stat.notify.queryaborted", msg);

                // удаляем старое сообщение, если есть
                ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(msg);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Body of the background thread started by ApplyFilter. It signals the start event, runs
        /// the query with the stored filter, and passes the DataSet to RefreshData through
        /// BeginInvoke, because grid and bound-data changes must happen on the UI thread.
        /// </summary>
        public void RefreshThreadFunc()
        {
            try
            {
                try
                {
                    ClientStatic.StatDbAsync_ThreadStartEvent.Set();

                    DataSet newds = ClientStatic.CP.OfficeStat_GetScale(m_Filter, ref min_value, ref max_value);

                    this.BeginInvoke(new RefreshDataInvokerDS(this.RefreshData), new object[] { newds });

                    string msg = "Выборка данных завершена";
                    msg = Lang.Get("cli.modules.office.stat.notify.queryfinished", msg);

                    // удаляем старое сообщение, если есть
                    ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                    ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(msg);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // An abort from CancelRefresh or ApplyFilter lands in the empty
                    // ThreadAbortException handler and is not logged. Any other failure is logged,
                    // and no new data reach the grid.
                    ClientStatic.Log(ex);
                }
                finally
                {
                    // Whatever the outcome, the shared thread slot is cleared and the grid is
                    // re-enabled on the UI thread.
                    ClientStatic.StatDbAsync_Thread = null;
                    BeginInvoke(new MethodInvoker(this.UndoDisableControl));
                }
            }
            catch (Exception ex)
            {
                // Logs exceptions thrown from the finally block itself, such as BeginInvoke
                // failing when the control has no window handle.
                ClientStatic.Log(ex);
            }

        }

        /// <summary>
        /// The grid is refreshed after toggling Enabled so that it redraws. gridScale_CellSelected
        /// also returns early while the grid is disabled.
        /// </summary>
        private void MakeDisableControl()
        {
            gridScale.Enabled = false;
            gridScale.RefreshGrid();
        }

        private void UndoDisableControl()
        {
            gridScale.Enabled = true;
            gridScale.RefreshGrid();
        }

        /// <summary>
        /// With a null argument the data are fetched here on the calling thread; otherwise the
        /// DataSet built by the background thread is used. The old DataSet is cleared before it is
        /// replaced, so if the new one has no table the grid stays bound to an emptied table.
        /// Errors are logged, not thrown, because this can run as a BeginInvoke callback.
        /// </summary>
        private void RefreshData(DataSet newds)
        {
            try
            {
                m_ShownData = true;
                gridScale.Enabled = true;
                dsTimeScale.Clear();


                if (newds == null)
                    dsTimeScale = ClientStatic.CP.OfficeStat_GetScale(m_Filter, ref min_value, ref max_value);
                else
                    dsTimeScale = newds;


                // BeginUpdate and EndUpdate bracket the rebinding and PrepareRows so the grid
                // repaints once. EndUpdate sits in finally so that a failure cannot leave the grid
                // frozen.
                gridScale.BeginUpdate();
                try
                {
                    if (dsTimeScale != null && dsTimeScale.Tables.Count > 0)
                    {
                        DataTable dt = dsTimeScale.Tables[0];

                        gridScale.DataSource = dt;
                        PrepareRows();
                    }
                }
                finally
                {
                    // якщо оновлення було видалими рядками,
                    // то проконтролюємо присутність фокусу
                    if (m_LastRecordIndex > gridScale.RecordCount)
                        m_LastRecordIndex = gridScale.RecordCount - 1;

                    // Example: if focus was on record 10 and the new table has 5 records, the
                    // index becomes 4 before focus is applied.
                    gridScale.FocusedRowIndex = m_LastRecordIndex;

                    gridScale.EndUpdate();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("StatTimeScale.RefreshData", ex);
            }
        }

        /// <summary>
        /// Needs m_Filter to be set. The before-start field is shown only when the start time is
        /// not midnight. The after-stop field is shown only when the stop time is before 23:59.
        /// Hour fields run from the start hour up to, but not including, the stop hour. Example:
        /// start 08:30 and stop 18:00 show the before-08:30 field, hours 8 to 17 and the
        /// after-18:00 field. With stop 23:59 the after field is hidden, and the special case below
        /// keeps hour 23 visible, which the range test alone would hide.
        /// </summary>
        private void PrepareRows()
        {
         	string caption = "";
		
            // (1) нижняя строка с часом отсчета статистики
            // Если час не указан, то скрываем эту строку
            caption = Lang.Get("cli.modules.office.stat.till"
                , "до {0}");
            colBottom.Caption = string.Format(caption, m_Filter.StartTime.ToShortTimeString());
            colBottom.Visible = m_Filter.StartTime.Hour != 0 || m_Filter.StartTime.Minute != 0;

            // (2) последняя строка
            caption = Lang.Get("cli.modules.office.stat.after"
                , "после {0}");
            colTop.Caption = string.Format(caption, m_Filter.StopTime.ToShortTimeString());
            // по положению в списке время 23:59.
            colTop.Visible = m_Filter.StopTime.Hour < 23 || m_Filter.StopTime.Minute < 59;

            // (3) поступленія
            for (int i = 0; i < 24; i++)
            {
                // Fields are found by Name, so renaming col0 to col23 in InitializeGridControl
                // would make the null check skip them silently.
                CDataColumn column = gridScale.GetColumn("col" + i.ToString());
                if (column == null)
                    continue;

                column.Visible = (i >= m_Filter.StartTime.Hour && i < m_Filter.StopTime.Hour);

                if (i == 23)
                    if (m_Filter.StopTime.Hour == i)
                        if (m_Filter.StopTime.Minute >= 59)
                            column.Visible = true;

            }

            // Visibility has changed, so heights are redistributed over the new set of visible
            // fields.
            DoResize();
        }

        /// <summary>
        /// Sizes records horizontally and visible fields vertically. Only visible fields count
        /// toward the height split. Returns at once if the grid has no fields yet.
        /// </summary>
        private void DoResize()
        {
            if (gridScale.Columns == null)
                return;

            int visibleColumnsCount = 0;
            foreach (CDataColumn column in gridScale.Columns)
            {
                if (column.Visible)
                    visibleColumnsCount++;
            }

            int visibleCounter = 0;

            gridScale.BeginUpdate();

            gridScale.ColumnWidth = 80;
            int headerWidth = gridScale.Width - gridScale.HeaderColumnWidth - 2;
            bool bNeedAllWidth = false;

            // Records default to 80 pixels wide. When they all fit with room to spare, they are
            // widened to share the free width: 494 free pixels and 3 records give 164 each. In
            // that case no height is held back at the top; otherwise 13 pixels are kept aside.
            if (gridScale.RecordCount * 80 < headerWidth && gridScale.RecordCount > 0)
            {
                gridScale.ColumnWidth = (headerWidth / gridScale.RecordCount);
                bNeedAllWidth = true;
            }

            int startTop = bNeedAllWidth ? 0 : 13;

            try
            {
                // якщо показано не всі колонки, то для видимих колонок нехай висота збільшиться
                // якщо показано всі колонки, то для абсолютних з даними - нехай висота збільшиться
                foreach (CDataColumn column in gridScale.Columns)
                {
                    if (column.Visible)
                    {
                        // Each visible field gets the remaining height divided by the number of
                        // fields still to place, so rounding leftovers move to later fields. With
                        // a client height of 336, a 22-pixel header, 13 pixels reserved and 10
                        // visible fields, the first field gets 299/10 = 29 and the next gets 270/9
                        // = 30. The divisor stays positive because it counts only unplaced fields.
                        column.RowHeight =
                            (gridScale.ClientSize.Height - startTop - 2 - gridScale.HeaderRowHeight) /
                            (visibleColumnsCount - visibleCounter);

                        visibleCounter++;
                        startTop += column.RowHeight;
                    }
                }
            }
            finally
            {
                gridScale.EndUpdate();
            }
        }

        /// <summary>
        /// Acts only while the grid is enabled and the mouse is over a data cell at the moment of
        /// selection, so nothing is raised while a background query runs.
        /// </summary>
        private void gridScale_CellSelected(object sender, EventArgs e)
        {
            if (!gridScale.Enabled)
                return;

            HitInfo info = gridScale.CalcHitInfo(
                gridScale.PointToClient(Control.MousePosition));

            if (info.HitInfoType != HitInfoTypeEnum.Cell)
                return;

            int rowIndex = gridScale.FocusedRowIndex;
            int colIndex = gridScale.FocusedColumnIndex;

            if (!gridScale.IsValidRowIndex(rowIndex))
                return;

            if (!gridScale.IsValidColumnIndex(colIndex))
                return;

            object cellValue = gridScale.GetCellValue(rowIndex, colIndex);

            if (cellValue != null)
            {
                // The drill-down filter is a copy of m_Filter. Its time window is first widened to
                // the whole day, then narrowed below to the selected slot.
                StatFilter filter = m_Filter.Copy();
                filter.StartTime = new DateTime(1, 1, 1, 0, 0, 0);
                filter.StopTime = new DateTime(1, 1, 1, 23, 59, 59);

                // если значение == 0 - то выходим, не реагируя на двойной клик
                if (colIndex != 0 && cellValue != null && (int)cellValue == 0)
                    return;

                // на нижней строке
                if (colIndex == 1)
                {
                    // Before-start field: from midnight up to the filter's original start time.
                    filter.StopTime = m_Filter.StartTime;
                }
                else if (colIndex < 26)
                {
                    // Hour fields are at indexes 2 to 25, so the hour is colIndex - 2. For
                    // example, index 10 gives 08:00 to 08:59:59.9, since 59.99833 minutes is 59
                    // minutes 59.9 seconds.
                    filter.StartTime = new DateTime(1, 1, 1, colIndex - 2, 0, 0);
                    filter.StopTime = filter.StartTime.AddMinutes(59.998333333333335);
                }
                else
                {
                    // After-stop field at index 26: from the original stop time to 23:59:59.
                    filter.StartTime = m_Filter.StopTime;
                }



                // The record's cdate value must be a string in yyyy-MM-dd form; otherwise the cast
                // or ParseExact throws, and nothing here catches it.
                filter.StartDate = DateTime.ParseExact(
                    (string)dsTimeScale.Tables[0].Rows[rowIndex]["cdate"],
                    "yyyy-MM-dd", null);

                filter.StopDate = filter.StartDate.AddHours(23.59999);

                // Remembered so the next RefreshData refocuses this record.
                m_LastRecordIndex = rowIndex;

                // The delegate is copied to a local before the null check, so a handler removed
                // between the check and the call cannot cause a null invocation.
                FilterDetailEventHandler handler = TimeScaleDblClick;
                if (handler != null)
                {
                    handler.Invoke(filter);
                }
            }
        }

        private void gridScale_Resize(object sender, EventArgs e)
        {
            // Keeps field heights and record widths matched to the grid's new size.
            DoResize();
        }

        #endregion

        #region ==================== Events ====================
        /// <summary>
        /// InitializeComponent creates gridScale, so it must run before InitializeGridControl,
        /// which sets the grid's fields and attaches its handlers.
        /// </summary>
        public StatTimeScaleControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            InitializeGridControl();
		}

        #endregion
    }

}
