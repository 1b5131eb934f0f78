/*
 * Shows the call-center counters in a grid and lets the user add, delete, reset and rename them,
 * keeping the view current by polling the server. The constructor builds the grid columns and
 * applies localized captions. ClientShow loads the list through ClientStatic.CP and starts a
 * timer, and ClientHide stops it. Add, delete and reset each call the server and then reload the
 * list with RefreshData, which puts the focus back on the same counter by name. Each timer tick
 * fetches the list again and rebinds only when the count, the set of ids or a Value differs;
 * edited text cells are sent back at once.
 */
#region Using...
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra;
using galriTra.Controls;
#endregion

namespace galriTra.CallCenter.Reports
{
    /// <summary>
    /// The host drives the control through the two interfaces: ClientShow and ClientHide start and
    /// stop polling, and KeyDownFromMainForm receives key presses.
    /// </summary>
    public class CCCounterList : UserControl, IClientKeyDown, IClientControl
	{
		/// <summary>
		/// One editor instance is shared by the Name and Description columns, which are the only
		/// columns given an editor here.
		/// </summary>
		galriTra.Controls.ORepositoryItemTextBox txtEdit;
		/// <summary>
		/// The Id column is kept out of the visible column array. DoAdd and DoDelete still use it
		/// to read or find rows by counter Id.
		/// </summary>
		galriTra.Controls.OGrid2.CDataColumn gridColumnId;
		galriTra.Controls.OGrid2.CDataColumn gridColumnName;
		galriTra.Controls.OGrid2.CDataColumn gridColumnDescr;
		galriTra.Controls.OGrid2.CDataColumn gridColumnInitValue;
		galriTra.Controls.OGrid2.CDataColumn gridColumnCurrentValue;
        /// <summary>
        /// Cached last list from the server. It stays null until the first successful load, and the
        /// timer does no comparison while it is null.
        /// </summary>
        private lanvaria.Objects.CounterCollection m_Counters;

		/// <summary>
		/// Prefix for the language keys built in SetLanguage, DoAdd and DoReset.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.reports.";

		/// <summary>
		/// The creation column has no stored text. grdCounters_CustomUnboundColumnData formats each
		/// row's DateCreation into it.
		/// </summary>
		private galriTra.Controls.OGrid2.CDataColumn gridColumnCreationDateTime;

		#region Constructor
		public CCCounterList()
		{
			InitializeComponent();
			// Must run after InitializeComponent, because it assigns columns to grdCounters.
			// SetLanguage must come after it, because it sets captions on the column objects
			// created here.
			InitializeGridControl();

			SetLanguage();

			grdCounters.ColorGroup = BaseReportControl.ColorGroup;
			gridColumnName.HighLighted = true;
			btnReset.UseColorGroup = true;
			btnReset.ColorGroup = BaseReportControl.ColorGroup;
			btnAdd.UseColorGroup = true;
			btnAdd.ColorGroup = BaseReportControl.ColorGroup;
			btnDelete.UseColorGroup = true;
			btnDelete.ColorGroup = BaseReportControl.ColorGroup;			
		}

		#region InitializeGrids
		void InitializeGridControl()
		{
			txtEdit = new galriTra.Controls.ORepositoryItemTextBox();
			
			// Id
			gridColumnId = new galriTra.Controls.OGrid2.CDataColumn("", "Id");

			// Name
			gridColumnName = new galriTra.Controls.OGrid2.CDataColumn("", "Name");
			gridColumnName.ColumnEdit = txtEdit;
			gridColumnName.Width = 10;

            // Descr
			gridColumnDescr = new galriTra.Controls.OGrid2.CDataColumn("", "Description");
			gridColumnDescr.ColumnEdit = txtEdit;
			gridColumnDescr.Width = 20;
			
            // InitValue
			gridColumnInitValue = new galriTra.Controls.OGrid2.CDataColumn("", "ResetValue");
			gridColumnInitValue.Width = 7;
			gridColumnInitValue.Alignment = System.Drawing.StringAlignment.Far;

            // CurrentValue
			gridColumnCurrentValue = new galriTra.Controls.OGrid2.CDataColumn("", "Value");
			gridColumnCurrentValue.Width = 7;
			gridColumnCurrentValue.Alignment = System.Drawing.StringAlignment.Far;

			// CreationDateTime
			gridColumnCreationDateTime = new galriTra.Controls.OGrid2.CDataColumn("", "DateCreation");
			gridColumnCreationDateTime.Width = 9;
			gridColumnCreationDateTime.Alignment = System.Drawing.StringAlignment.Far;
			// Columns are displayed in this order: name, description, reset value, current value,
			// creation time.
			this.grdCounters.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
				gridColumnName,
				gridColumnDescr,
				gridColumnInitValue,
				gridColumnCurrentValue,
				gridColumnCreationDateTime
			};

			this.grdCounters.SortColumn(this.gridColumnName, true);

			grdCounters.RowUpdated += new galriTra.Controls.OGrid2.RowObjectEventHandler(grdCounters_RowUpdated);
			grdCounters.CellValueChanged += new galriTra.Controls.OGrid2.CellValueChangedEventHandler(grdCounters_CellValueChanged);
			// Without this handler the creation column would show no values.
			grdCounters.CustomUnboundColumnData += new galriTra.Controls.OGrid2.CustomColumnDataEventHandler(grdCounters_CustomUnboundColumnData);

		}
		#endregion
        
        #endregion

		#region Windows Form Designer generated code

		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		/// <summary>
		/// Ticks every 5000 ms once ClientShow starts it; refreshTimer_Tick polls the server on
		/// each tick.
		/// </summary>
		private System.Windows.Forms.Timer refreshTimer;
		private galriTra.Controls.lanvariaButton btnReset;
		private galriTra.Controls.lanvariaButton btnAdd;
		private galriTra.Controls.lanvariaButton btnDelete;
		private galriTra.Controls.lanvariaGridUI grdCounters;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.btnReset = new galriTra.Controls.lanvariaButton();
            this.btnAdd = new galriTra.Controls.lanvariaButton();
            this.btnDelete = new galriTra.Controls.lanvariaButton();
            this.grdCounters = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(108, 13);
            this.lanvariaLabel1.TabIndex = 1;
            this.lanvariaLabel1.Text = "#Список счетчиков:";
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 5000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // btnReset
            // 
            this.btnReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReset.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnReset.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnReset.BackColor3 = System.Drawing.Color.White;
            this.btnReset.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnReset.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnReset.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnReset.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnReset.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnReset.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnReset.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnReset.Image = null;
            this.btnReset.Location = new System.Drawing.Point(514, 96);
            this.btnReset.Name = "btnReset";
            this.btnReset.ShowFocusRect = true;
            this.btnReset.Size = new System.Drawing.Size(110, 24);
            this.btnReset.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnReset.TabIndex = 20;
            this.btnReset.Text = "#Сбросить";
            this.btnReset.UseColorGroup = false;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnAdd.BackColor3 = System.Drawing.Color.White;
            this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnAdd.Image = null;
            this.btnAdd.Location = new System.Drawing.Point(514, 32);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.ShowFocusRect = true;
            this.btnAdd.Size = new System.Drawing.Size(110, 24);
            this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnAdd.TabIndex = 19;
            this.btnAdd.Text = "#Добавить";
            this.btnAdd.UseColorGroup = false;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnDelete.BackColor3 = System.Drawing.Color.White;
            this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnDelete.Image = null;
            this.btnDelete.Location = new System.Drawing.Point(514, 64);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.ShowFocusRect = true;
            this.btnDelete.Size = new System.Drawing.Size(110, 24);
            this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnDelete.TabIndex = 18;
            this.btnDelete.Text = "#Удалить";
            this.btnDelete.UseColorGroup = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // grdCounters
            // 
            this.grdCounters.AllowColumnResize = true;
            this.grdCounters.AllowSort = true;
            this.grdCounters.AllowToolTip = false;
            this.grdCounters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdCounters.BackColor = System.Drawing.Color.White;
            this.grdCounters.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdCounters.BorderWidth = 1;
            this.grdCounters.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.grdCounters.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdCounters.DataSource = null;
            this.grdCounters.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdCounters.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdCounters.DrawLines = false;
            this.grdCounters.FocusedColumn = null;
            this.grdCounters.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdCounters.HeaderHeight = 22;
            this.grdCounters.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.grdCounters.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdCounters.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdCounters.LoadColumnWidthFromRegistry = true;
            this.grdCounters.Location = new System.Drawing.Point(16, 32);
            this.grdCounters.MultiSelect = false;
            this.grdCounters.Name = "grdCounters";
            this.grdCounters.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.grdCounters.Size = new System.Drawing.Size(489, 444);
            this.grdCounters.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdCounters.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdCounters.TabIndex = 21;
            this.grdCounters.Text = "oGrid1";
            this.grdCounters.TopPixel = 0;
            this.grdCounters.TopRowIndex = 0;
            // 
            // CCCounterList
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.grdCounters);
            this.Controls.Add(this.lanvariaLabel1);
            this.Name = "CCCounterList";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion

        #region Languages...
		/// <summary>
        /// Mультиязыковая поддержка
        /// </summary>
		private void SetLanguage()
		{
			// Each Lang.Get call looks up prefix plus suffix, for example
			// "cli.modules.cc.reports.label.counterlist", and falls back to the Russian default.
			// This replaces the "#"-marked designer texts.
			this.lanvariaLabel1.Text = lanvaria.Objects.Lang.Get(m_LangPref+"label.counterlist", "Список счетчиков:");
			gridColumnName.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.countername","Название");
			gridColumnDescr.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.counterdescription","Описание");
			gridColumnInitValue.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.counterstartvalue", "Начальное значение");
			gridColumnCurrentValue.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.countercurrentvalue", "Текущее значение");
			gridColumnCreationDateTime.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.countercreationdate", "Дата\\Время создания");


			this.btnReset.Text = lanvaria.Objects.Lang.Get("cli.buttons.reset", "Сбросить");
			this.btnAdd.Text = lanvaria.Objects.Lang.Get("cli.buttons.add", "Добавить");
			this.btnDelete.Text = lanvaria.Objects.Lang.Get("cli.buttons.delete", "Удалить");
		}
        #endregion

        #region RefreshData...
		/// <summary>
        /// Обновляет данные
        /// </summary>
		private void RefreshData()
        {
            // The parameterless overload always reloads from the server.
            RefreshData(true);
        }
        /// <summary>
        /// Обновляет данные
        /// </summary>
        /// <param name="NeedGetCounters">требуется обновить список счетчиков (грузим с сервера)?</param>
		private void RefreshData( bool NeedGetCounters )
		{
			// Without a connection object nothing happens, and the grid keeps whatever it showed
			// before.
			if(ClientStatic.CP != null)
			{
                CCounter selCounter = null;
                // The focused counter is captured before rebinding, because row handles can point
                // to different counters after the data source changes.
                int iFocusHandle = grdCounters.FocusedRowHandle;
                if (grdCounters.IsValidRowHandle(iFocusHandle))
                {
                    selCounter = grdCounters.GetRow(iFocusHandle) as CCounter;
                }

                // Paired with EndDataUpdate in the finally block, so the grid is released even if
                // loading throws.
                grdCounters.BeginDataUpdate();
				
                try
                {
                    if (NeedGetCounters)
                    {
                        // If this call throws, m_Counters and the grid's data source keep their
                        // previous values; the error is only logged.
                        CounterCollection cpWorkingTime = ClientStatic.CP.CallCenter_Counters_GetAll();
                        m_Counters = cpWorkingTime;
                    }
                    grdCounters.DataSource = m_Counters;
				}
				catch(Exception ex)
				{
					ClientStatic.Log("Counters", ex);
				}
				finally
				{

					grdCounters.EndDataUpdate();

                    if (selCounter != null)
                    {
                        // The previous counter is searched for again by name. If it is not found,
                        // the focus falls back to the old handle, which may now belong to another
                        // counter.
                        int iNewFocusHandle = grdCounters.LocateByValue(0, gridColumnName, selCounter.Name);
                        if (grdCounters.IsValidRowHandle(iNewFocusHandle))
                        {
                            iFocusHandle = iNewFocusHandle;
                        }
                    }

                    if (grdCounters.IsValidRowHandle(iFocusHandle))
                    {
                        grdCounters.SetFocusedRowHandleAndScroll(iFocusHandle);
                    }
				}
			}
		}
        #endregion

        #region Add\Delete...
        #region DoAdd...
        private void DoAdd()
		{
			// The Id is generated on the client so the new row can be found by that Id after the
			// reload.
			CCounter c = new CCounter(Guid.NewGuid());
			c.Name = lanvaria.Objects.Lang.Get(m_LangPref+"counterdefaultname", "<Новый счетчик>");
			c.Description = "";
			c.ResetValue = 0;
			try
			{
				ClientStatic.CP.CallCenter_Counters_Create(c);
			}
			catch (Exception ex)
			{
				ClientStatic.Log("Counters", ex);
				// If creation fails, the method returns without reloading or moving the focus.
				return;
			}

            RefreshData( true );
            int iRow = this.grdCounters.LocateByValue( 0, this.gridColumnId, c.Id );
            this.grdCounters.FocusedRowHandle = iRow;
		}
        #endregion

        #region DoDelete...
        private void DoDelete()
		{
			// The grid has MultiSelect off, so in practice this path handles one selected row.
			if(grdCounters.SelectedRowsCount > 0)
			{
				ArrayList arr = new ArrayList(grdCounters.SelectedRowsCount);
				int[] rows = grdCounters.GetSelectedRows();
				for(int i=0;i<rows.Length;i++)
				{
					// Only the Id values are collected, and these are what the server receives.
					arr.Add( grdCounters.GetRowCellValue( rows[i], this.gridColumnId) );
				}
                try
                {
                    ClientStatic.CP.CallCenter_Counters_Delete(arr);
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("Counters", ex);
                }

				// Reloads even when the delete call failed, so the grid shows what the server
				// still has.
				RefreshData();
			}
		}
        #endregion

        #region DoReset...
        private void DoReset()
        {
            int iFocusHandle = grdCounters.FocusedRowHandle;
            if (grdCounters.IsValidRowHandle(iFocusHandle))
            {
                CCounter selCounter = grdCounters.GetRow(iFocusHandle) as CCounter;
                if (selCounter != null)
                {
                    // "0" is both the default shown in the input box and the variable that
                    // receives the typed text through ref.
                    string sInputResetValue = "0";

                    try
                    {
                        string sInputString_ResetValue = "Начальное значение";
                        sInputString_ResetValue = Lang.Get(m_LangPref + "notify.counterstartvalue", sInputString_ResetValue);

                        DialogResult drInputResetValue = lanvariaMB.ShowInput(sInputString_ResetValue, sInputResetValue, ref sInputResetValue);

                        if (drInputResetValue == DialogResult.OK)
                        {
                            try
                            {
                                // Input that does not parse as int, such as "abc" or a value
                                // beyond int range, becomes 0 instead of cancelling the reset.
                                selCounter.ResetValue = int.Parse(sInputResetValue);
                            }
                            catch
                            {
                                selCounter.ResetValue = 0;
                            }
                            // The cached counter object has already been changed, so if this call
                            // throws, it keeps the new ResetValue until the next reload.
                            ClientStatic.CP.CallCenter_Counters_Reset(selCounter);
                            RefreshData();
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log("Counters", ex);
                    }
                }
            }
        }
        #endregion
        #endregion // Add\Delete


        #region Events

        #region События кнопок
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
            DoAdd();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
            DoDelete();
		}

        private void btnReset_Click(object sender, EventArgs e)
        {
            DoReset();
        }
        #endregion


		#region KeyDownFromMainForm
        /// <summary>
        /// Клавиша нажата
        /// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
		}
		#endregion

		#region refreshTimer_Tick
        /// <summary>
        /// Таймер обновления
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_Counters != null)
                {
                    bool bNeedRefresh = false;

                    // Грузим данные
                    CounterCollection countersNew = ClientStatic.CP.CallCenter_Counters_GetAll();

                    // Only the count, the ids and Value are compared; a name or description
                    // changed elsewhere does not trigger a refresh.
                    if (countersNew.Count != m_Counters.Count)
                    {
                        bNeedRefresh = true;
                    }
                    else
                    {
                        CCounter cc = null;
                        int iCnt = 0;
                        foreach (CCounter ccNew in countersNew)
                        {
                            // Example: the cache holds ids A, B, C and the server returns A, B, D.
                            // The counts are equal, but D is not found, so iCnt ends at 2, not 3,
                            // and a refresh follows.
                            if ((cc = m_Counters.GetById(ccNew.Id)) != null)
                            {
                                if (cc.Value != ccNew.Value)
                                {
                                    bNeedRefresh = true;
                                }
                                iCnt++;
                            }
                        }

                        if (m_Counters.Count != iCnt)
                        {
                            if (!bNeedRefresh)
                            {
                                bNeedRefresh = true;
                            }
                        }
                    }

                    if (bNeedRefresh)
                    {
                        // The fetched list replaces the cache directly, and RefreshData(false)
                        // rebinds it without a second server call.
                        m_Counters = countersNew;
                         
                        RefreshData(false);
                    }
                }
            }
            catch (Exception ex)
            { 
                // Polling errors are logged under their own category and the timer keeps running.
                ClientStatic.Log("CountersReport", ex);
            }
		}
		#endregion

        #region ClientShow
        public void ClientShow()
        {
            // Loading first sets m_Counters, so the first tick has a list to compare against.
            RefreshData();

            refreshTimer.Start();
        }
        #endregion

        #region ClientHide
        public void ClientHide()
        {
            // Stops server polling while the control is hidden; the cached list is kept.
            refreshTimer.Stop();
        }
        #endregion


        #region grdCounters_RowUpdated
        private void grdCounters_RowUpdated(object sender, galriTra.Controls.OGrid2.RowObjectEventArgs e)
        {
            if (e.Row != null)
            {

            }
        }
        #endregion

        #region grdCounters_CellValueChanged
        void grdCounters_CellValueChanged(object sender, galriTra.Controls.OGrid2.CellValueChangedEventArgs e)
        {
            try
            {
                // The whole counter object of the edited row is sent. If the call fails, the grid
                // keeps the edited text until the next reload.
                CCounter c = grdCounters.GetRow(e.RowHandle) as CCounter;
                ClientStatic.CP.CallCenter_Counters_ModifyText(c);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("Counters", ex);
            }
        }
        #endregion

        #region grdCounters_CustomUnboundColumnData
        void grdCounters_CustomUnboundColumnData(object sender, galriTra.Controls.OGrid2.CustomColumnDataEventArgs e)
        {
            // Only reads for the creation column are handled; writes and other columns are
            // ignored.
            if (e.Column == this.gridColumnCreationDateTime && e.IsGetData)
            {
                CCounter c = grdCounters.GetRow( e.RowHandle ) as CCounter;
                // The format string comes from the shared "common.dtformat" key, with
                // day.month.year and 24-hour time as the default.
                e.Value = c.DateCreation.ToString( Lang.Get( "common.dtformat", "dd.MM.yyyy HH:mm:ss") );
            }
        }
		#endregion
		#endregion // Events
	}
}
