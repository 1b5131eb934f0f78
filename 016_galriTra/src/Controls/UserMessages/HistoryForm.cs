/*
 * Shows a window that searches stored user messages by period, user and text and prints the
 * results into a read-only rich edit. The constructor builds the controls, localizes their texts
 * and applies colours. The Find button reads the filter controls and asks ClientStatic.CP for the
 * history. The user list is refreshed lazily through ReloadUsers when SelectedUser is set. Closing
 * only hides the window unless the session is ending. Size and position are restored once on first
 * load and saved back through ClientStatic.Registry_Set whenever the user moves or resizes it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;
using lanvaria.UI;

namespace galriTra.Controls.UserMessages
{
    public class HistoryForm : lanvariaResizableFormByFrame
    {
        private lanvariaSmallTabPanel Tab;
        private System.Windows.Forms.Panel PanelBottom;
        private lanvariaBevel bevel;
        private lanvariaButton BtnCloseWnd;
        private System.Windows.Forms.Panel PanelMain;
        private lanvariaRichEdit MessageHistory;
        private lanvariaLabel lblHistory;
        private System.Windows.Forms.Panel FilterPanel;
        private lanvariaButton btnFind;
        private lanvariaCalendarComboBox cbxPeriod;
        private lanvariaLabel lblPeriod;
        private lanvariaLabel lanvariaLabel1;
        private lanvariaLabel lblUser;
        private lanvariaTextEdit2 txMesasge;
        private lanvariaComboBox2 cbxUser;
        private lanvariaLabel lblMessage;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// True while HistoryForm_Load applies stored bounds, so the SizeChanged and
        /// LocationChanged handlers don't write back the half-applied values.
        /// </summary>
        private bool m_SettingSize;
        /// <summary>
        /// Prefix for Lang.Get keys, e.g. "header" becomes
        /// "cli.controls.usermessages.history.header".
        /// </summary>
        private string m_LangPref = "cli.controls.usermessages.history.";
        /// <summary>
        /// Lets the stored bounds be applied on the first Load only; later loads keep the current
        /// window bounds.
        /// </summary>
        private bool m_FirstShow = true;
        /// <summary>
        /// MinValue makes the first ReloadUsers call see far more than 10 minutes elapsed, so the
        /// list is always filled the first time.
        /// </summary>
        private DateTime m_UsersLoaded = DateTime.MinValue;
        /// <summary>
        /// SetLanguage replaces the "#"-prefixed designer placeholder texts. The 11-pixel font must
        /// be set before SetColors, because SetColors copies Font into the history editor.
        /// </summary>
        public HistoryForm()
        {
            InitializeComponent();
            Font = Font;
            SetLanguage();
            BorderWidth = 3;
            Font = CGraphic.GetFontInPixel(11);
            SetColors();
        }
        /// <summary>
        /// Palette entry 4 of ClientColors is used for the tab, filter panel and input controls.
        /// The editor is made read-only so it is filled only by AddColoredMessageToHistory.
        /// </summary>
        private void SetColors()
        {
            Tab.BackColor = galriTra.ClientColors.c_MainColor[4];
            bevel.LineColor = System.Drawing.Color.Gray;
            BtnCloseWnd.UseColorGroup = true;
            BtnCloseWnd.ColorGroup = EColorGroup.cgCommon;
            btnFind.UseColorGroup = true;
            btnFind.ColorGroup = EColorGroup.cgCommon;
            FilterPanel.BackColor = galriTra.ClientColors.c_FilterPanel[4];
            cbxPeriod.MainColor = galriTra.ClientColors.c_MainColor[4];
            cbxUser.MainColor = galriTra.ClientColors.c_MainColor[4];
            txMesasge.MainColor = galriTra.ClientColors.c_MainColor[4];
            MessageHistory.UseColorGroup = true;
            MessageHistory.ColorGroup = EColorGroup.cgCommon;

            MessageHistory.Editor.Font = Font;
            MessageHistory.Editor.WordWrap = true;
            MessageHistory.Editor.ScrollBars = RichTextBoxScrollBars.Vertical;
            MessageHistory.Editor.HideSelection = false;
            MessageHistory.Editor.ReadOnly = true;
        }
        #region Dispose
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
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HistoryForm));
            this.Tab = new lanvariaSmallTabPanel();
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.bevel = new lanvariaBevel();
            this.BtnCloseWnd = new lanvariaButton();
            this.PanelMain = new System.Windows.Forms.Panel();
            this.MessageHistory = new lanvariaRichEdit();
            this.lblHistory = new lanvariaLabel();
            this.FilterPanel = new System.Windows.Forms.Panel();
            this.btnFind = new lanvariaButton();
            this.txMesasge = new lanvariaTextEdit2();
            this.cbxUser = new lanvariaComboBox2();
            this.cbxPeriod = new lanvariaCalendarComboBox();
            this.lblPeriod = new lanvariaLabel();
            this.lanvariaLabel1 = new lanvariaLabel();
            this.lblUser = new lanvariaLabel();
            this.lblMessage = new lanvariaLabel();
            this.FormPanelMain.SuspendLayout();
            this.PanelBottom.SuspendLayout();
            this.PanelMain.SuspendLayout();
            this.FilterPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Controls.Add(this.PanelMain);
            this.FormPanelMain.Controls.Add(this.PanelBottom);
            this.FormPanelMain.Controls.Add(this.Tab);
            this.FormPanelMain.Size = new System.Drawing.Size(554, 386);
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.AutoMakeTopDock = true;
            this.Tab.BackColor = System.Drawing.Color.DarkBlue;
            this.Tab.Caption = "#История сообщений";
            this.Tab.CenterText = false;
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.DrawLogo = false;
            this.Tab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Tab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Tab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.MaxButton = false;
            this.Tab.MinButton = true;
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(554, 50);
            this.Tab.TabIndex = 0;
            // 
            // PanelBottom
            // 
            this.PanelBottom.Controls.Add(this.bevel);
            this.PanelBottom.Controls.Add(this.BtnCloseWnd);
            this.PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelBottom.Location = new System.Drawing.Point(0, 322);
            this.PanelBottom.Name = "PanelBottom";
            this.PanelBottom.Size = new System.Drawing.Size(554, 64);
            this.PanelBottom.TabIndex = 2;
            // 
            // bevel
            // 
            this.bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevel.BevelType = EBevelType.LineBottom;
            this.bevel.ForeColor = System.Drawing.Color.Gray;
            this.bevel.LineColor = System.Drawing.Color.Gray;
            this.bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.bevel.LineMargin = 0;
            this.bevel.Location = new System.Drawing.Point(0, 0);
            this.bevel.Name = "bevel";
            this.bevel.Size = new System.Drawing.Size(553, 8);
            this.bevel.TabIndex = 1;
            this.bevel.Text = "btnBevel";
            // 
            // BtnCloseWnd
            // 
            this.BtnCloseWnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnCloseWnd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.BtnCloseWnd.BackColor2 = System.Drawing.Color.White;
            this.BtnCloseWnd.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.BtnCloseWnd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnCloseWnd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnCloseWnd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnCloseWnd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.BtnCloseWnd.ColorGroup = EColorGroup.cgCommon;
            this.BtnCloseWnd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnCloseWnd.Image = null;
            this.BtnCloseWnd.Location = new System.Drawing.Point(440, 24);
            this.BtnCloseWnd.Name = "BtnCloseWnd";
            this.BtnCloseWnd.ShowFocusRect = true;
            this.BtnCloseWnd.Size = new System.Drawing.Size(96, 24);
            this.BtnCloseWnd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnCloseWnd.TabIndex = 3;
            this.BtnCloseWnd.Text = "#Закрыть";
            this.BtnCloseWnd.UseColorGroup = true;
            this.BtnCloseWnd.Click += new System.EventHandler(this.BtnCloseWnd_Click);
            // 
            // PanelMain
            // 
            this.PanelMain.Controls.Add(this.MessageHistory);
            this.PanelMain.Controls.Add(this.lblHistory);
            this.PanelMain.Controls.Add(this.FilterPanel);
            this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelMain.Location = new System.Drawing.Point(0, 50);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(554, 272);
            this.PanelMain.TabIndex = 3;
            // 
            // MessageHistory
            // 
            this.MessageHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MessageHistory.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.MessageHistory.ColorGroup = EColorGroup.cgCommon;
            this.MessageHistory.Location = new System.Drawing.Point(16, 148);
            this.MessageHistory.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.MessageHistory.Name = "MessageHistory";
            this.MessageHistory.Size = new System.Drawing.Size(520, 120);
            this.MessageHistory.TabIndex = 8;
            this.MessageHistory.UseColorGroup = true;
            // 
            // lblHistory
            // 
            this.lblHistory.Location = new System.Drawing.Point(16, 128);
            this.lblHistory.Name = "lblHistory";
            this.lblHistory.Size = new System.Drawing.Size(168, 16);
            this.lblHistory.TabIndex = 7;
            this.lblHistory.Text = "#История сообщений:";
            // 
            // FilterPanel
            // 
            this.FilterPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FilterPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.FilterPanel.Controls.Add(this.btnFind);
            this.FilterPanel.Controls.Add(this.txMesasge);
            this.FilterPanel.Controls.Add(this.cbxUser);
            this.FilterPanel.Controls.Add(this.cbxPeriod);
            this.FilterPanel.Controls.Add(this.lblPeriod);
            this.FilterPanel.Controls.Add(this.lanvariaLabel1);
            this.FilterPanel.Controls.Add(this.lblUser);
            this.FilterPanel.Controls.Add(this.lblMessage);
            this.FilterPanel.Location = new System.Drawing.Point(16, 16);
            this.FilterPanel.Name = "FilterPanel";
            this.FilterPanel.Size = new System.Drawing.Size(520, 104);
            this.FilterPanel.TabIndex = 6;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFind.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.btnFind.BackColor2 = System.Drawing.Color.White;
            this.btnFind.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.btnFind.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnFind.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnFind.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnFind.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.btnFind.ColorGroup = EColorGroup.cgCommon;
            this.btnFind.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnFind.Image = null;
            this.btnFind.Location = new System.Drawing.Point(424, 72);
            this.btnFind.Name = "btnFind";
            this.btnFind.ShowFocusRect = true;
            this.btnFind.Size = new System.Drawing.Size(88, 24);
            this.btnFind.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnFind.TabIndex = 10;
            this.btnFind.Text = "#Найти";
            this.btnFind.UseColorGroup = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // txMesasge
            // 
            this.txMesasge.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txMesasge.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.txMesasge.ColorGroup = EColorGroup.cgCommon;
            this.txMesasge.DisabledBackColor = System.Drawing.Color.Empty;
            this.txMesasge.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txMesasge.DisabledForeColor = System.Drawing.Color.Empty;
            this.txMesasge.EditValue = "";
            this.txMesasge.ForeColor = System.Drawing.Color.Black;
            this.txMesasge.Location = new System.Drawing.Point(112, 77);
            this.txMesasge.MainColor = System.Drawing.Color.Empty;
            this.txMesasge.Name = "txMesasge";
            this.txMesasge.SelectionLength = 0;
            this.txMesasge.SelectionStart = 0;
            this.txMesasge.Size = new System.Drawing.Size(296, 19);
            this.txMesasge.TabIndex = 9;
            this.txMesasge.UseColorGroup = true;
            // 
            // cbxUser
            // 
            this.cbxUser.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.cbxUser.ButtonRight = controlButton1;
            this.cbxUser.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxUser.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxUser.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxUser.EditValue = "";
            this.cbxUser.ForeColor = System.Drawing.Color.Black;
            this.cbxUser.HighLightColor = System.Drawing.Color.Empty;
            this.cbxUser.Location = new System.Drawing.Point(112, 53);
            this.cbxUser.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxUser.Name = "cbxUser";
            this.cbxUser.ReadOnly = true;
            this.cbxUser.SelectedIndex = -1;
            this.cbxUser.SelectedItem = null;
            this.cbxUser.SelectedText = "";
            this.cbxUser.SelectionLength = 0;
            this.cbxUser.SelectionStart = 0;
            this.cbxUser.Size = new System.Drawing.Size(192, 19);
            this.cbxUser.TabIndex = 8;
            this.cbxUser.UseLeftDots = false;
            this.cbxUser.ViewOnly = true;
            this.cbxUser.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxUser_QueryPopUp);
            // 
            // cbxPeriod
            // 
            this.cbxPeriod.AllowEdit = false;
            this.cbxPeriod.AutoUpdateEditValue = false;
            this.cbxPeriod.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 16;
            this.cbxPeriod.ButtonRight = controlButton2;
            this.cbxPeriod.CalendarType = ECalendarType.ctPeriod;
            this.cbxPeriod.DateStart = new System.DateTime(2013, 2, 15, 0, 0, 0, 0);
            this.cbxPeriod.DateStop = new System.DateTime(2013, 2, 15, 23, 59, 59, 964);
            this.cbxPeriod.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxPeriod.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxPeriod.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxPeriod.EditValue = null;
            this.cbxPeriod.ForeColor = System.Drawing.Color.Black;
            this.cbxPeriod.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.cbxPeriod.Location = new System.Drawing.Point(112, 29);
            this.cbxPeriod.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxPeriod.Mask = "00.00.0000 - 00.00.0000";
            this.cbxPeriod.Name = "cbxPeriod";
            this.cbxPeriod.ReadOnly = true;
            this.cbxPeriod.SelectedIndex = -1;
            this.cbxPeriod.SelectedItem = null;
            this.cbxPeriod.SelectedText = "";
            this.cbxPeriod.SelectionLength = 0;
            this.cbxPeriod.SelectionStart = 0;
            this.cbxPeriod.Size = new System.Drawing.Size(192, 19);
            this.cbxPeriod.TabIndex = 7;
            this.cbxPeriod.UseLeftDots = false;
            this.cbxPeriod.ViewOnly = true;
            // 
            // lblPeriod
            // 
            this.lblPeriod.ForeColor = System.Drawing.Color.Gray;
            this.lblPeriod.Location = new System.Drawing.Point(8, 32);
            this.lblPeriod.Name = "lblPeriod";
            this.lblPeriod.Size = new System.Drawing.Size(96, 16);
            this.lblPeriod.TabIndex = 6;
            this.lblPeriod.Text = "#Период:";
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lanvariaLabel1.Location = new System.Drawing.Point(8, 4);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(96, 16);
            this.lanvariaLabel1.TabIndex = 5;
            this.lanvariaLabel1.Text = "#Фильтр:";
            // 
            // lblUser
            // 
            this.lblUser.ForeColor = System.Drawing.Color.Gray;
            this.lblUser.Location = new System.Drawing.Point(8, 56);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(96, 16);
            this.lblUser.TabIndex = 6;
            this.lblUser.Text = "#Пользователь:";
            // 
            // lblMessage
            // 
            this.lblMessage.ForeColor = System.Drawing.Color.Gray;
            this.lblMessage.Location = new System.Drawing.Point(8, 80);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(96, 16);
            this.lblMessage.TabIndex = 6;
            this.lblMessage.Text = "#Сообщение:";
            // 
            // HistoryForm
            // 
            this.ClientSize = new System.Drawing.Size(560, 392);
            this.Name = "HistoryForm";
            this.Text = "#История сообщений";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.HistoryForm_Closing);
            this.Load += new System.EventHandler(this.HistoryForm_Load);
            this.LocationChanged += new System.EventHandler(this.HistoryForm_LocationChanged);
            this.SizeChanged += new System.EventHandler(this.HistoryForm_SizeChanged);
            this.FormPanelMain.ResumeLayout(false);
            this.PanelBottom.ResumeLayout(false);
            this.PanelMain.ResumeLayout(false);
            this.FilterPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Each Lang.Get call passes a key built from m_LangPref and a Russian default text.
        /// </summary>
        private void SetLanguage()
        {
            Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "header", "История сообщений");
            Text = lanvaria.Objects.Lang.Get(m_LangPref + "header", "История сообщений");
            lblHistory.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblhistory", "История сообщений:");
            lanvariaLabel1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblfilter", "Фильтр:");
            lblPeriod.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblperiod", "Период:");
            lblUser.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lbluser", "Пользователь:");
            lblMessage.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblmessage", "Сообщение:");

            btnFind.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnfind", "Найти");
            BtnCloseWnd.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnclose", "Закрыть");

            // DateStart is midnight today, while DateStop is the current time plus one day minus
            // 10 ms. Opened at 14:30, the period runs from 00:00 today to 14:29:59.990 tomorrow.
            cbxPeriod.DateStart = DateTime.Now.Date;
            cbxPeriod.DateStop = DateTime.Now.AddDays(1).AddMilliseconds(-10);
        }
        /// <summary>
        /// Hides rather than closes, then walks up the Owner chain and activates the first visible
        /// owner, so focus returns to a window that is actually shown.
        /// </summary>
        private void BtnCloseWnd_Click(object sender, System.EventArgs e)
        {
            this.Hide();
            Form frm;
            for (frm = Owner; frm != null; frm = frm.Owner)
            {
                if (frm.Visible)
                {
                    frm.Activate();
                    break;
                }
            }
        }

        /// <summary>
        /// A user must be chosen; otherwise a warning is shown and no search runs. The period and
        /// the message text go to Messaging_GetHistory unchanged, including an empty text.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            DateTime from = cbxPeriod.DateStart;
            DateTime to = cbxPeriod.DateStop;
            CGuidString guid = cbxUser.SelectedItem as CGuidString;
            string text = txMesasge.Text;
            if (guid == null)
            {
                string msg = "Не выбран пользователь";
                msg = Lang.Get(m_LangPref + "txtusernotselected", msg);
                ClientStatic.Notify.ShowWarning(msg);
                return;
            }
            ArrayList list = ClientStatic.CP.Messaging_GetHistory(guid.Id, from, to, text);
            // Clears the editor before appending, so each search replaces the previous results.
            MessageHistory.ClearInit();
            for (int ind = 0; ind < list.Count; ind++)
            {
                CUserMessage msg = list[ind] as CUserMessage;
                // A message counts as the current user's own when its UserAId equals
                // ClientStatic.User.ID; this flag decides the sender colour.
                msg.IsMyMessage = msg.UserAId == ClientStatic.User.ID;
                AddColoredMessageToHistory(msg);
            }
            if (list.Count > 0)
            {
                string msg = "Найдено сообщений: {0}";
                msg = Lang.Get(m_LangPref + "txtmsgfound", msg);
                // The localized template receives the count, e.g. 3 results gives "Найдено
                // сообщений: 3".
                msg = string.Format(msg, list.Count.ToString());
                ClientStatic.Notify.ShowInfo(msg);
            }
            else
            {
                string msg = "Сообщений не найдено";
                msg = Lang.Get(m_LangPref + "txtmsgnotfound", msg);
                ClientStatic.Notify.ShowInfo(msg);
            }
        }
        /// <summary>
        /// Writes three pieces per message: the sender name, coloured with the tab colour for own
        /// messages and red (200,30,30) for others; the date in silver; and the text in black. Each
        /// message ends with two paragraph breaks, leaving one blank line between messages.
        /// </summary>
        private void AddColoredMessageToHistory(CUserMessage msg)
        {
            System.Drawing.Color col = msg.IsMyMessage ? Tab.BackColor : System.Drawing.Color.FromArgb(200, 30, 30);
            MessageHistory.AddText((msg.UserAName + " "), col, true);
            // Messages sent today show only "(HH:mm:ss)"; older ones show "(dd.MM.yy HH:mm:ss)".
            string msgDate = "(" + ((msg.SentDate.Date.CompareTo(DateTime.Now.Date) == 0) ? msg.SentDate.ToString("HH:mm:ss") : msg.SentDate.ToString("dd.MM.yy HH:mm:ss")) + ")";
            col = System.Drawing.Color.Silver;
            // "\\par" is the literal RTF control word \par. Only the message text passes through
            // EscapeRtf; the name and date are appended as they are.
            MessageHistory.AddText(msgDate + "\\par", col);
            col = System.Drawing.Color.Black;
            MessageHistory.AddText((EscapeRtf(msg.Text) + "\\par\\par"), col);
        }
        /// <summary>
        /// Backslashes are doubled before the braces are escaped, so the backslashes added for
        /// braces are not doubled again: "a{b}\c" becomes "a\{b\}\\c". Null and empty input are
        /// returned unchanged.
        /// </summary>
        private static string EscapeRtf(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            return s.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }
        /// <summary>
        /// Cancels the close and hides the window so the same instance can be shown again; only
        /// when ClientStatic.SessionEnding is set does the close go ahead.
        /// </summary>
        private void HistoryForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ClientStatic.SessionEnding)
            {
                return;
            }
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Saves only in the Normal state while the window is visible and not being restored, so
        /// maximized or minimized sizes are never stored.
        /// </summary>
        private void HistoryForm_SizeChanged(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Normal && Visible && !m_SettingSize)
            {
                ClientStatic.Registry_Set("MessageHistoryWndW", Width);
                ClientStatic.Registry_Set("MessageHistoryWndH", Height);
            }
        }

        private void HistoryForm_LocationChanged(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Normal && Visible && !m_SettingSize)
            {
                ClientStatic.Registry_Set("MessageHistoryWndL", Left);
                ClientStatic.Registry_Set("MessageHistoryWndT", Top);
            }
        }

        /// <summary>
        /// Defaults are 600x400, centred in the main form's working area. With r.Width 1920 and
        /// Width 600, Left defaults to 660. Only the top-left corner is clamped into the screen
        /// bounds: a Left at or past the right edge snaps back to the left edge.
        /// </summary>
        private void HistoryForm_Load(object sender, System.EventArgs e)
        {
            if (m_FirstShow)
            {
                m_FirstShow = false;
                m_SettingSize = true;
                System.Drawing.Rectangle r = CGraphic.GetScreenWorkingAreaOfMainform();
                Width = ClientStatic.Registry_GetInt("MessageHistoryWndW", 600);
                Height = ClientStatic.Registry_GetInt("MessageHistoryWndH", 400);
                Left = ClientStatic.Registry_GetInt("MessageHistoryWndL", (r.Width - Width) / 2);
                Top = ClientStatic.Registry_GetInt("MessageHistoryWndT", (r.Height - Height) / 2);
                Rectangle screen = CGraphic.GetScreenBounds();
                if (Left >= screen.Right) Left = screen.Left;
                if (Top >= screen.Bottom) Top = screen.Top;
                if (Top < screen.Top) Top = screen.Top;
                if (Left < screen.Left) Left = screen.Left;
                m_SettingSize = false;
            }
        }
        /// <summary>
        /// Rebuilds the list at most once every 10 minutes. The fixed system-sender entry always
        /// comes first, followed by the sorted users. If Info_GetAllUsersGS returns null, only the
        /// system entry remains, and the timestamp is still updated.
        /// </summary>
        private void ReloadUsers()
        {
            if ((DateTime.Now - m_UsersLoaded).TotalMinutes > 10)
            {
                cbxUser.Properties.Items.Clear();
                Guid sys_id = new Guid("0000ebfe-febd-4442-8aeb-aef9227bdaa2");
                string sys_name = Lang.Get("srv.system.notify.sendername", "Система");
                cbxUser.Properties.Items.Add(new CGuidString(sys_id, sys_name));
                GuidStringItemCollection _users = ClientStatic.CP.Info_GetAllUsersGS();
                if (_users != null)
                {
                    _users.Sort();
                    cbxUser.Properties.Items.AddRange(_users.ToArray());
                }
                m_UsersLoaded = DateTime.Now;
            }
        }
        private void cbxUser_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
        // можем выставить начальное значение которое будет выбрано в комболисте 
        public Guid SelectedUser
        {
            // Returns Guid.Empty when nothing is selected or the selected item is not a
            // CGuidString.
            get
            {
                CGuidString guid = cbxUser.SelectedItem as CGuidString;
                if(guid != null)
                    return guid.Id;
                return Guid.Empty;
            }
            // The probe CGuidString carries only the id with an empty name, so the lookup relies
            // on CGuidString equality matching on the id. An index of -1 leaves the combo with no
            // selection, the same state the designer sets.
            set
            {
                ReloadUsers();
                CGuidString guid = new CGuidString(value, "");
                int index = cbxUser.Properties.Items.IndexOf(guid);
                cbxUser.SelectedIndex = index;
            }
        }
    }
}
