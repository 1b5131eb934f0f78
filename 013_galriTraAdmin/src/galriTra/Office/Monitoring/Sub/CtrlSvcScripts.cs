/*
 * Shows the service scripts currently running, as returned by
 * ClientStatic.CP.SvcScript_Monitoring_GetAll, in a grid that reloads once per second while the
 * control is shown. ClientShow loads the list at once and starts MonitorTimer, and ClientHide
 * stops it. Each tick rebinds the grid and tries to keep the focused row. Right-clicking a focused
 * script opens a menu to abort it or copy a text summary, and the Delete key also aborts; both
 * paths act on the focused row. The owner-type column is painted as an icon chosen per
 * ESVCScriptOwner value instead of text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace.SVC;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.Office.Monitoring.Sub
{
    public class CtrlSvcScripts : UserControl, IClientControl, IClientKeyDown
    {
        #region Form code

        private Timer MonitorTimer;
        private System.ComponentModel.IContainer components;
        private ContextMenu Popup;
        private MenuItem miAbort;
        private MenuItem miSummary;
        private lanvariaGridUI Grid;

        // ReSharper disable once NotAccessedField.Local
        private EColorGroup m_ColorGroup;
        private CDataColumn colScriptName;
        private CDataColumn colTime;
        private CDataColumn colOwnerType;
        private CDataColumn colOwnerName;
        private CDataColumn colId;
        

        /// <summary>
        /// Order matters: InitializeComponent creates Grid and the menu items,
        /// InitializeGridControl builds the columns on that Grid, and SetLanguage writes captions
        /// onto those columns and items. Swapping them would touch null fields.
        /// </summary>
        public CtrlSvcScripts()
        {
            this.InitializeComponent();
            this.InitializeGridControl();
            this.SetLanguage();

            m_ColorGroup = EColorGroup.Templates;
            Grid.ColorGroup = m_ColorGroup;
        }

        private void InitializeGridControl()
        {
            // The second argument names the row property to show; these match the
            // CSVCScriptRunningInfo members read in GetSummary. Captions start empty and are
            // filled by SetLanguage. colId is hidden and is not placed in Grid.Columns below.
            colId = new CDataColumn("", "LogicId");
            colId.Visible = false;

            colScriptName = new CDataColumn("", "ScriptName");
            colScriptName.Width = 100;
            colScriptName.HighLighted = true;

            colTime = new CDataColumn("", "RunningTimeFormatted");
            colTime.Width = 40;

            colOwnerType = new CDataColumn("", "OwnerType");
            colOwnerType.Width = 120;

            colOwnerName = new CDataColumn("", "OwnerNameCustom");
            colOwnerName.Width = 120;

            // Array order is the display order. colOwnerType carries the enum value that
            // Grid_CustomDrawCell paints as an icon.
            Grid.Columns = new[] { colScriptName, colTime, colOwnerType, colOwnerName };
            Grid.SortColumn(colTime, false);
            Grid.DrawLines = true;
            Grid.SplitterColor = Color.Gainsboro;

            this.Grid.CustomDrawCell += this.Grid_CustomDrawCell;
            this.Grid.MouseUp += this.Grid_MouseUp;
            this.Grid.KeyDown += this.Grid_KeyDown;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: once started, the timer ticks every 1000 ms. The menu texts with a
        /// leading # are overwritten by SetLanguage, and the empty column array is replaced in
        /// InitializeGridControl.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MonitorTimer = new System.Windows.Forms.Timer(this.components);
            this.Popup = new System.Windows.Forms.ContextMenu();
            this.miAbort = new System.Windows.Forms.MenuItem();
            this.miSummary = new System.Windows.Forms.MenuItem();
            this.Grid = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // MonitorTimer
            // 
            this.MonitorTimer.Interval = 1000;
            this.MonitorTimer.Tick += new System.EventHandler(this.MonitorTimer_Tick);
            // 
            // Popup
            // 
            this.Popup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAbort,
            this.miSummary});
            // 
            // miAbort
            // 
            this.miAbort.Index = 0;
            this.miAbort.Text = "#Прервать выполнение";
            this.miAbort.Click += new System.EventHandler(this.miAbort_Click);
            // 
            // miSummary
            // 
            this.miSummary.Index = 1;
            this.miSummary.Text = "#Скопировать информацию в буфер";
            this.miSummary.Click += new System.EventHandler(this.miSummary_Click);
            // 
            // Grid
            // 
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.Grid.DataSource = null;
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(16, 16);
            this.Grid.Name = "Grid";
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.Grid.Size = new System.Drawing.Size(608, 416);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.TabIndex = 19;
            this.Grid.Text = "oGrid1";
            // 
            // CtrlSvcScripts
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.Grid);
            this.Name = "CtrlSvcScripts";
            this.Size = new System.Drawing.Size(640, 440);
            this.ResumeLayout(false);

        }

        #endregion

        private void SetLanguage()
        {
            colScriptName.Caption = Lang.Get("cli.modules.admin.monitoring.table.scriptname",
                "Название сценария");
            colTime.Caption = Lang.Get("cli.modules.admin.monitoring.table.scripttime",
                "Время");
            colOwnerType.Caption = Lang.Get("cli.modules.admin.monitoring.table.scripttype",
                "Тип");
            colOwnerName.Caption = Lang.Get("cli.modules.admin.monitoring.table.scriptowner",
                "Владелец");

            miAbort.Text = Lang.Get("cli.modules.admin.monitoring.commands.abortscript", 
                "Прервать выполнение");
            miSummary.Text = Lang.Get("cli.modules.admin.monitoring.commands.copysummary",
                "Скопировать информацию в буфер");
        }

        #region IClientControl members

        /// <summary>
        /// Loads immediately so the grid is filled before the first tick arrives a second later.
        /// </summary>
        public void ClientShow()
        {
            this.RefreshData();
            this.MonitorTimer.Start();
        }

        /// <summary>
        /// Stopping the timer ends the periodic reload while the control is hidden. The lock only
        /// excludes other code that locks the same timer object.
        /// </summary>
        public void ClientHide()
        {
            lock (this.MonitorTimer)
            {
                this.MonitorTimer.Stop();
            }
        }

        #endregion

        #region Own methods

        /// <summary>
        /// Keys forwarded from the main form are ignored; Delete is handled through Grid.KeyDown
        /// instead.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Setting DataSource to null before the new list forces a full rebind, even when the same
        /// collection comes back. EndUpdate sits in finally so a failing bind does not leave the
        /// grid suspended. Focus is restored by position, not by script: if row 5 was focused and
        /// the new list has 3 rows, the saved position is not applied. If rows were reordered,
        /// focus lands on whichever script now occupies row 5.
        /// </summary>
        private void RefreshData()
        {
            var all = ClientStatic.CP.SvcScript_Monitoring_GetAll();

            var focusedRow = this.Grid.FocusedRowHandle;

            this.Grid.BeginUpdate();

            try
            {
                this.Grid.DataSource = null;
                this.Grid.DataSource = all;
            }
            finally
            {
                this.Grid.EndUpdate();
            }

            if (focusedRow >= 0 && focusedRow < this.Grid.RowCount)
                this.Grid.FocusedRowHandle = focusedRow;
        }

        private void MonitorTimer_Tick(object sender, EventArgs e)
        {
            this.RefreshData();
        }

        private void miAbort_Click(object sender, EventArgs e)
        {
            this.AbortSelectedScript();
        }

        private void miSummary_Click(object sender, EventArgs e)
        {
            this.CopySummaryToClipboard();
        }

        /// <summary>
        /// Only the owner-type column is custom drawn; other columns keep Handled false and draw as
        /// usual. The enum value picks an image name after the ICON_svcscriptmonitoring_ prefix.
        /// Several owners share one image, and any value without its own case gets script.
        /// </summary>
        private void Grid_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            try
            {
                if (e.Column == colOwnerType)
                {
                    var value = (ESVCScriptOwner)e.CellValue;

                    var url = "ICON_svcscriptmonitoring_";

                    switch (value)
                    {
                        case ESVCScriptOwner.Content:
                        case ESVCScriptOwner.ImageControl:
                            url += "content";
                            break;
                        case ESVCScriptOwner.ReadOnlyTTask:
                        case ESVCScriptOwner.WriteTTask:
                            url += "texttask";
                            break;
                        case ESVCScriptOwner.Timer:
                            url += "timer";
                            break;
                        case ESVCScriptOwner.ControlEvent:
                            url += "controlevent";
                            break;
                        case ESVCScriptOwner.ContentScript:
                            url += "script";
                            break;
                        case ESVCScriptOwner.DialerV1:
                            url += "dial3blue";
                            break;
                        case ESVCScriptOwner.DialerV2:
                        case ESVCScriptOwner.DialerProductV1:
                            url += "dial3khaki";
                            break;
                        case ESVCScriptOwner.DialerV3Process:
                        case ESVCScriptOwner.DialerV3Predictive:
                            url += "dial4khaki";
                            break;
                        case ESVCScriptOwner.DialerV3Trigger:
                            url += "dial4khaki";
                            break;
                        case ESVCScriptOwner.DialerManualV3Call:
                            url += "dial4khaki";
                            break;
                        case ESVCScriptOwner.QueueV1:
                            url += "script";
                            break;
                        case ESVCScriptOwner.ProductionControl:
                            url += "modify";
                            break;
                        case ESVCScriptOwner.KLC:
                        case ESVCScriptOwner.ClientServiceApp:
                            url += "client";
                            break;
                        case ESVCScriptOwner.TTaskVar:
                            url += "texttask";
                            break;
                        case ESVCScriptOwner.TTaskField:
                            url += "texttask";
                            break;
                        case ESVCScriptOwner.CompilerTest:
                            url += "script";
                            break;
                        default:
                            url += "script";
                            break;
                    }


                    var img = XmlResource.GetImageByName(url);

                    // Centres a 12-pixel square in the cell: for bounds X = 100, Y = 40, width 120
                    // and height 20, the image is drawn at (154, 44).
                    int m = 12;
                    CGraphic.DrawResourceImage(e.Graphics, img,
                        new Rectangle(e.Bounds.X + (e.Bounds.Width - m) / 2,
                            e.Bounds.Y + (e.Bounds.Height - m) / 2, m, m));

                    // Marks the cell as drawn so the grid skips its own drawing of it.
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                // A failure, such as a cell value that does not unbox to ESVCScriptOwner, is only
                // logged. Handled stays false, so the grid draws the cell itself.
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// The menu acts on the focused row, which is not necessarily the row under the pointer. It
        /// opens only when that row holds a CSVCScriptRunningInfo.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            int handle = this.Grid.FocusedRowHandle;
            if (handle < 0)
                return;

            var row = this.Grid.GetRow(handle) as CSVCScriptRunningInfo;
            if (row == null)
                return;

            this.Popup.Show(this.Grid, new Point(e.X, e.Y));
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                this.AbortSelectedScript();
        }

        /// <summary>
        /// Needs a valid focused row holding a CSVCScriptRunningInfo. The abort is sent only if the
        /// user has the AbortScriptOnBlock right or BlockAdmin_Check returns true; otherwise the
        /// method returns silently. There is no confirmation, and the grid reflects the result only
        /// on a later reload.
        /// </summary>
        private void AbortSelectedScript()
        {
            int handle = Grid.FocusedRowHandle;

            if (Grid.IsValidRowHandle(handle))
            {
                var row = Grid.GetRow(handle) as CSVCScriptRunningInfo;

                if(row == null)
                    return;

                if (!ClientStatic.User.RightIsSet("AbortScriptOnBlock") &&
                    !ClientStatic.BlockAdmin_Check())
                    return;

			    ClientStatic.CP.SvcScript_Monitoring_Abort(row.LogicId);
            }
        }

        /// <summary>
        /// Builds CRLF-separated lines: the bracketed session index, script name, current
        /// component, owner name and running time. The last line is the owner type as its number
        /// followed by its name in parentheses, such as 7(Timer) for an owner whose underlying
        /// value is 7. Returns an empty string when no valid script row is focused.
        /// </summary>
        private string GetSummary()
        {
            int handle = Grid.FocusedRowHandle;

            if (Grid.IsValidRowHandle(handle))
            {
                var row = Grid.GetRow(handle) as CSVCScriptRunningInfo;

                if (row != null)
                    return string.Format("[{0}]\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}({6})",
                        row.ScriptSessionIdx,
                        row.ScriptName, row.ScriptCurrentComponentName, row.OwnerName,
                        row.RunningTimeFormatted, (int) row.OwnerType, row.OwnerType.ToString());
            }

            return "";
        }

        private void CopySummaryToClipboard()
        {
            var txt = this.GetSummary();
            // Clipboard.SetText throws on an empty string, so nothing is copied when no script row
            // is focused.
            if (string.IsNullOrEmpty(txt))
                return;
            Clipboard.SetText(txt);
        }

        #endregion
    }
}
