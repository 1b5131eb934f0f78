using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.Office.Monitoring.Sub
{
	/// <summary>
	/// Grid of connected client workstations, polled once a second while shown. Each menu command
	/// acts on the selected rows, or on the focused row when nothing is selected.
	/// </summary>
	public class CtrlUsers : UserControl, IClientControl, IClientKeyDown
	{
		#region Controls

		private galriTra.Controls.lanvariaGridUI Grid;

        private System.Windows.Forms.Timer MonitorTimer;
        private System.Windows.Forms.ContextMenu Popup;
		private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.MenuItem miRestart;
		private System.Windows.Forms.MenuItem miSend;
		private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem miScreen;
		private System.Windows.Forms.MenuItem miGhost;


        private System.ComponentModel.IContainer components;


		#endregion
        #region Private Properties

        private EColorGroup m_ColorGroup;

        #endregion

        #region Columns

        /// <summary>
        /// colUserState shows only an icon (see Grid_CustomDrawCell) and gets no caption in
        /// SetLanguage.
        /// </summary>
        private CDataColumn colUserState, colUserName, colHostName, colLineNum, colTime;
        private CDataColumn colUserId;
        /// <summary>
        /// colId is not among the displayed columns. RefreshData uses it only as the lookup key to
        /// restore focus and selection by IdWorkplace.
        /// </summary>
        private CDataColumn colId;

        #endregion
        #region Constructor

        public CtrlUsers()
		{
			InitializeComponent();
            InitializeGridControl();
            // SetLanguage must follow InitializeGridControl, because it sets captions on the
            // column objects created there.
            SetLanguage();

            // With multi-select on, the menu handlers take their multi-row branch whenever
            // SelectedRowsCount is non-zero.
            Grid.MultiSelect = true;
            
            // Replaces the Group1 set in InitializeComponent.
            m_ColorGroup = EColorGroup.Group4;
            Grid.ColorGroup = m_ColorGroup;
        }

        private void InitializeGridControl()
        {
            colUserState = new CDataColumn("", "UserState");
            colUserState.Width = 2;
            colUserName = new CDataColumn("", "UserName");
            colUserName.Width = 30;
            colUserName.HighLighted = true;
            colHostName = new CDataColumn("", "HostName");
            colHostName.Width = 10;
            colLineNum = new CDataColumn("", "IntLineNum");
            colLineNum.Width = 10;
            colTime = new CDataColumn("", "ConnectedTime");
            colTime.Width = 5;
            colUserId = new CDataColumn("", "UserId");
            colId = new CDataColumn("", "IdWorkplace");

            Grid.Columns = new CDataColumn[]
                {
                    colUserState,
                    colUserName,
                    colHostName,
                    colLineNum,
                    colTime,
                };
            Grid.SortColumn(colUserName, true);
            Grid.DrawLines = true;

            this.Grid.SplitterColor = System.Drawing.Color.Gainsboro;
            // Draws the state icon in place of the raw EUserState value.
            Grid.CustomDrawCell += new CustomDrawHandler(Grid_CustomDrawCell);
            // Opens the context menu. Rights are checked when it pops up and again on click.
            Grid.MouseUp += new MouseEventHandler(Grid_MouseUp);
        }

		#endregion
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.components = new System.ComponentModel.Container();
            this.MonitorTimer = new System.Windows.Forms.Timer(this.components);
            this.Popup = new System.Windows.Forms.ContextMenu();
            this.miSend = new System.Windows.Forms.MenuItem();
            this.miScreen = new System.Windows.Forms.MenuItem();
            this.miGhost = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.miRestart = new System.Windows.Forms.MenuItem();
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
            this.miSend,
            this.miScreen,
            this.miGhost,
            this.menuItem2,
            this.miClose,
            this.miRestart});
            this.Popup.Popup += new System.EventHandler(this.Popup_Popup);
            // 
            // miSend
            // 
            this.miSend.Index = 0;
            this.miSend.Text = "#Отправить сообщение";
            this.miSend.Click += new System.EventHandler(this.miSend_Click);
            // 
            // miScreen
            // 
            this.miScreen.Index = 1;
            this.miScreen.Text = "#Посмотреть экран";
            this.miScreen.Click += new System.EventHandler(this.miScreen_Click);
            // 
            // miGhost
            // 
            this.miGhost.Index = 2;
            this.miGhost.Text = "#Подключиться к разговору";
            this.miGhost.Click += new System.EventHandler(this.miGhost_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // miClose
            // 
            this.miClose.Index = 4;
            this.miClose.Text = "#Закрыть приложение";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // miRestart
            // 
            this.miRestart.Index = 5;
            this.miRestart.Text = "#Перезапустить приложение";
            this.miRestart.Click += new System.EventHandler(this.miRestart_Click);
            // 
            // Grid
            // 
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = galriTra.Controls.EColorGroup.Group1;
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
            this.Grid.TabIndex = 18;
            this.Grid.Text = "oGrid1";
            // 
            // CtrlUsers
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.Grid);
            this.Name = "CtrlUsers";
            this.Size = new System.Drawing.Size(640, 440);
            this.ResumeLayout(false);

		}

        private void SetLanguage()
        {
            colUserName.Caption = Lang.Get("cli.modules.admin.monitoring.table.user", "Пользователь");
            colHostName.Caption = Lang.Get("cli.modules.admin.monitoring.table.computer", "Компьютер");
            colLineNum.Caption = Lang.Get("cli.modules.admin.monitoring.table.line", "Линия");
            colTime.Caption = Lang.Get("cli.modules.admin.monitoring.table.activetime", "Время");

            // Replaces the placeholder "#" texts set in InitializeComponent.
            miSend.Text = Lang.Get("cli.modules.admin.monitoring.commands.sendmessage", "Отправить сообщение");
            miClose.Text = Lang.Get("cli.modules.admin.monitoring.commands.close", "Закрыть приложение");
            miRestart.Text = Lang.Get("cli.modules.admin.monitoring.commands.restart", "Перезапустить приложение");
            miScreen.Text = Lang.Get("cli.modules.admin.monitoring.commands.screenshot", "Посмотреть экран");
            miGhost.Text = Lang.Get("cli.modules.admin.monitoring.commands.connecttoghost", "Подключиться к разговору");

        }

		#endregion

		#region Interfaces

        /// <summary>
        /// Refreshes at once so the grid is filled before the first 1000 ms tick.
        /// </summary>
        public void ClientShow()
        {
            this.RefreshData();
            this.MonitorTimer.Start();
        }
        /// <summary>
        /// Stops polling while the page is hidden. ClientShow starts it again.
        /// </summary>
        public void ClientHide()
        {
            lock (MonitorTimer)
            {
                this.MonitorTimer.Stop();
            }
        }
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

		#endregion

        #region Implementation

        /// <summary>
        /// Rebinds the grid to a freshly fetched list. Row handles are not stable across rebinding,
        /// so the focused and selected rows are remembered by IdWorkplace and found again
        /// afterwards. Any exception is logged and swallowed, which leaves the old rows shown, and
        /// the timer retries on its next tick.
        /// </summary>
        private void RefreshData()
        {
            try
            {
                ArrayList ar = ClientStatic.CP.Monitoring_Connections_GetAll();


                // The focused handle can be negative when no row has focus, hence the range check
                // before GetRow.
                int iFocused = Grid.FocusedRowHandle;
                Guid id = Guid.Empty;
                if (iFocused >= 0 && iFocused < Grid.RowCount)
                {
                    CUserConnection u = Grid.GetRow(iFocused) as CUserConnection;
                    id = u.IdWorkplace;
                }

                int[] selRows = Grid.GetSelectedRows();
                Guid[] selRowsIds = null;
                if (selRows != null)
                {
                    selRowsIds = new Guid[selRows.Length];
                    for (int i = 0; i < selRows.Length; i++)
                    {
                        CUserConnection c = Grid.GetRow(selRows[i]) as CUserConnection;
                        selRowsIds[i] = c.IdWorkplace;
                    }
                }

                Grid.BeginUpdate();
                try
                {
                    Grid.BeginUpdate();

                    Grid.DataSource = ar;
                    Grid.EndUpdate();
                }
                finally
                {
                    Grid.EndUpdate();
                }

                if (selRowsIds != null && selRowsIds.Length > 0)
                {
                    for (int i = 0; i < selRowsIds.Length; i++)
                    {
                        // A workstation that disconnected since the last poll is not found
                        // (negative result) and is simply not reselected.
                        int iSel = Grid.LocateByValue(0, colId, selRowsIds[i]);
                        if (iSel >= 0)
                        {
                            Grid.SelectRow(iSel);
                        }
                    }
                }

                if (id != Guid.Empty)
                {
                    // Puts focus back on the same workstation if it is still listed.
                    int iFoc = Grid.LocateByValue(0, colId, id);
                    if (iFoc >= 0)
                    {
                        Grid.FocusedRowHandle = iFoc;
                    }
                    if (selRowsIds != null)
                    {
                        for (int i = 0; i < selRowsIds.Length; i++)
                        {
                            if (id == selRowsIds[i])
                            {
                                break;
                            }
                        }
                    }
                }

                int rowCount = Grid.RowCount;
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        private void MonitorTimer_Tick(object sender, System.EventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// Right button only. The menu appears at the cursor, in grid coordinates, and only when
        /// the focused row holds a connection.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            int handle = Grid.FocusedRowHandle;
            if (handle < 0)
            {
                return;
            }

            CUserConnection userconn = Grid.GetRow(handle) as lanvaria.Objects.CUserConnection;
            if (userconn == null)
            {
                return;
            }

            Popup.Show(Grid, new Point(e.X, e.Y));
        }


        /// <summary>
        /// A single workstation goes through Monitoring_Connection_Close and several through one
        /// Monitoring_Connections_Close call. Both paths key on IdWorkplace.
        /// </summary>
        private void miClose_Click(object sender, System.EventArgs e)
        {
            if (Grid.SelectedRowsCount == 0)
            {
                int handle = Grid.FocusedRowHandle;
                if (handle >= 0)
                {
                    CUserConnection userconn = Grid.GetRow(handle) as lanvaria.Objects.CUserConnection;
                    if (userconn != null)
                    {
                        // Allowed when the user holds CloseUserOnBlock. Only when that right is
                        // missing is ClientStatic.BlockAdmin_Check() consulted, and its result
                        // decides.
                        if (!ClientStatic.User.RightIsSet("CloseUserOnBlock") && !ClientStatic.BlockAdmin_Check())
                        {
                            return;
                        }

                        ClientStatic.CP.Monitoring_Connection_Close(userconn.IdWorkplace);
                    }
                }
            }
            else
            {
                // IDs are gathered before the rights check. Selected rows that are not
                // CUserConnection are skipped, so the list can be empty.
                ArrayList ar = new ArrayList();
                int[] sel = Grid.GetSelectedRows();
                for (int i = 0; i < sel.Length; i++)
                {
                    CUserConnection userconn = Grid.GetRow(sel[i]) as lanvaria.Objects.CUserConnection;
                    if (userconn != null)
                    {
                        ar.Add(userconn.IdWorkplace);
                    }
                }

                if (!ClientStatic.User.RightIsSet("CloseUserOnBlock") && !ClientStatic.BlockAdmin_Check())
                {
                    return;
                }

                ClientStatic.CP.Monitoring_Connections_Close(ar);
            }
        }
        /// <summary>
        /// Same row rules as miClose_Click, and it is gated by the same CloseUserOnBlock right.
        /// </summary>
        private void miRestart_Click(object sender, System.EventArgs e)
        {
            if (Grid.SelectedRowsCount == 0)
            {
                int handle = Grid.FocusedRowHandle;
                if (handle >= 0)
                {
                    CUserConnection userconn = Grid.GetRow(handle) as lanvaria.Objects.CUserConnection;
                    if (userconn != null)
                    {
                        if (!ClientStatic.User.RightIsSet("CloseUserOnBlock") && !ClientStatic.BlockAdmin_Check())
                        {
                            return;
                        }
                        ClientStatic.CP.Monitoring_Connection_Restart(userconn.IdWorkplace);
                    }
                }
            }
            else
            {
                if (!ClientStatic.User.RightIsSet("CloseUserOnBlock") && !ClientStatic.BlockAdmin_Check())
                {
                    return;
                }

                ArrayList ar = new ArrayList();
                int[] sel = Grid.GetSelectedRows();
                for (int i = 0; i < sel.Length; i++)
                {
                    CUserConnection userconn = Grid.GetRow(sel[i]) as lanvaria.Objects.CUserConnection;
                    if (userconn != null)
                    {
                        ar.Add(userconn.IdWorkplace);
                    }
                }
                ClientStatic.CP.Monitoring_Connections_Restart(ar);
            }
        }

        #region MenuClick

        /// <summary>
        /// Recipients are users, keyed by UserId rather than workstation. A user at two selected
        /// workstations is added once.
        /// </summary>
        private void miSend_Click(object sender, EventArgs e)
        {
            ArrayList users = new ArrayList();
            if (Grid.SelectedRowsCount == 0)
            {
                int handle = Grid.FocusedRowHandle;
                if (handle >= 0)
                {
                    CUserConnection userconn = Grid.GetRow(handle) as lanvaria.Objects.CUserConnection;
                    if (userconn != null)
                    {
                        users.Add(userconn.UserId);
                    }
                }
            }
            else
            {
                int[] sel = Grid.GetSelectedRows();
                for (int i = 0; i < sel.Length; i++)
                {
                    CUserConnection userconn = Grid.GetRow(sel[i]) as lanvaria.Objects.CUserConnection;
                    if (userconn != null && !users.Contains(userconn.UserId))
                    {
                        users.Add(userconn.UserId);
                    }
                }
            }
            // Drops the current user so nobody messages themselves. Duplicates were already
            // excluded, so one Remove is enough.
            users.Remove(ClientStatic.User.ID);

            // 1 recipient opens a direct window and 2 or more open a multi-recipient window. 0
            // recipients, for example when only your own row is selected, does nothing.
            if (users.Count == 1)
            {
                galriTra.Controls.UserMessageForm.Messaging_ShowWindow((Guid)users[0]);
            }
            else if (users.Count > 1)
            {
                galriTra.Controls.UserMessageForm.Messaging_ShowMulti(users);
            }
        }

        /// <summary>
        /// Only one screen is requested. With several users selected, the first in GetSelectedRows
        /// order is used.
        /// </summary>
        private void miScreen_Click(object sender, EventArgs e)
        {
            try
            {
                ArrayList users = new ArrayList();
                if (Grid.SelectedRowsCount == 0)
                {
                    int handle = Grid.FocusedRowHandle;
                    if (Grid.IsValidRowHandle(handle))
                    {
                        CUserConnection userconn = Grid.GetRow(handle) as lanvaria.Objects.CUserConnection;
                        if (userconn != null)
                        {
                            users.Add(userconn.UserId);
                        }
                    }
                }
                else
                {
                    int[] sel = Grid.GetSelectedRows();
                    for (int i = 0; i < sel.Length; i++)
                    {
                        CUserConnection userconn = Grid.GetRow(sel[i]) as lanvaria.Objects.CUserConnection;
                        if (userconn != null && !users.Contains(userconn.UserId))
                        {
                            users.Add(userconn.UserId);
                        }
                    }
                }

                if (users.Count > 0)
                {
                    Guid id = (Guid)users[0];
                    ClientStatic.spyViewer.Request(id);
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        /// <summary>
        /// Joins the call of the first collected user only. A refusal comes back as an error code
        /// and is shown as a warning, not thrown.
        /// </summary>
        private void miGhost_Click(object sender, EventArgs e)
        {
            try
            {
                ArrayList users = new ArrayList();
                if (Grid.SelectedRowsCount == 0)
                {
                    int handle = Grid.FocusedRowHandle;
                    if (Grid.IsValidRowHandle(handle))
                    {
                        CUserConnection userconn = Grid.GetRow(handle) as lanvaria.Objects.CUserConnection;
                        if (userconn != null)
                        {
                            users.Add(userconn.UserId);
                        }
                    }
                }
                else
                {
                    int[] sel = Grid.GetSelectedRows();
                    for (int i = 0; i < sel.Length; i++)
                    {
                        CUserConnection userconn = Grid.GetRow(sel[i]) as lanvaria.Objects.CUserConnection;
                        if (userconn != null && !users.Contains(userconn.UserId))
                        {
                            users.Add(userconn.UserId);
                        }
                    }
                }

                if (users.Count == 0)
                {
                    return;
                }
                Guid id = (Guid)users[0];
                int error = 0;
                if (!ClientStatic.CP.Conf_AttachToGhost(id, ref error))
                {
                    ClientStatic.Notify.ShowWarning(ErrorPack.GetMessage(error));
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        #endregion
        /// <summary>
        /// Visibility is recomputed on every popup, so a change of rights shows at the next
        /// right-click. Send, close and restart are always visible. Close and restart check rights
        /// on click instead.
        /// </summary>
        private void Popup_Popup(object sender, EventArgs e)
        {
            miScreen.Visible = ClientStatic.User.RightIsSet("CanWatchScreenShot");
            bool visible = ClientStatic.User.RightIsSet("VoiceMonitor");
            miGhost.Visible = visible;
        }

        /// <summary>
        /// Handles only the state column. If the image lookup fails or returns null (lock on null
        /// throws), the exception is logged and Handled stays false, so the grid draws the cell
        /// itself.
        /// </summary>
        private void Grid_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            try
            {
                if (e.Column == colUserState)
                {
                    EUserState userstate = (EUserState)e.CellValue;
                    string ico = "ICON_personal_small_";
                    // Ready and Working share the red icon. A state not listed here leaves the
                    // bare prefix as the image name.
                    switch (userstate)
                    {
                        case EUserState.Offline:
                            ico += "cross";
                            break;
                        case EUserState.Ready:
                        case EUserState.Working:
                            ico += "red";
                            break;
                        case EUserState.Away:
                            ico += "yellow";
                            break;
                        case EUserState.DND:
                            ico += "gray";
                            break;
                        case EUserState.Accept:
                            ico += "green";
                            break;
                        case EUserState.OnHold:
                            ico += "greencross";
                            break;
                    }
                    if (e.RowHandle == Grid.FocusedRowHandle)
                    {
                        Rectangle r = e.Bounds;
                        r.Inflate(2, 2);
                    }
                    Bitmap bmp = XmlResource.GetImageByName(ico);
                    int w = 0; int h = 0;
                    lock (bmp)
                    {
                        h = bmp.Height; w = bmp.Width;
                    }
                    // Centres the icon with integer division plus a 1 px shift. For example, a 20
                    // px wide cell and a 16 px icon give an x offset of (20-16)/2+1 = 3.
                    e.Graphics.DrawImage(bmp, e.Bounds.X + (e.Bounds.Width - w) / 2 + 1, e.Bounds.Y + (e.Bounds.Height - h) / 2 + 1, w, h);
                    e.Handled = true;
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        #endregion
    }
}
