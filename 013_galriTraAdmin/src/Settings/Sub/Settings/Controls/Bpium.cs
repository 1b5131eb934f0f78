/*
 * A settings panel that shows the state of a cache kept through ClientStatic.CP and has a button
 * that clears cookies, requests a refresh and reads the status again. Reading the status can be
 * deferred. RefreshData reads it at once when the panel is visible; otherwise it sets a flag, and
 * the next VisibleChanged to visible reads it. UpdateStatus first shows a "caching" message, then
 * UpdateStatus1 queries the status and turns the result code into text and a colour. Most
 * ISettingItem members do nothing; only ColorBack and ColorLabelText change how the panel looks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using lanvaria.Objects;

using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    public class Bpium : UserControl, ISettingItem
    {
        /// <summary>
        /// Prefix for localisation keys, e.g. "cli.modules.admin.settings.bpium." + "lblerr".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.settings.bpium.";

        public event MethodInvoker OnModified;

        private string m_TxtNoCache = "";   // Отсутствует
        private string m_TxtUpdateTime = ""; // Обновлен {0} в {1}
        private string m_TxtAuthErr = "";   // Ошибка авторизации
        private string m_TxtErr = "";       // Ошибка
        private string m_TxtCaching = "";   // Идет обновление кэша

        /// <summary>
        /// Set when RefreshData is called while hidden, and cleared when the panel is next shown.
        /// </summary>
        private bool m_UpdateStatus = false;

        /// <summary>
        /// Normal label colour, replaced through ColorLabelText. It is used for the caching and
        /// success texts; "absent" uses gray and errors use red.
        /// </summary>
        private Color m_LblForeColor = Color.Gray;

        private IContainer components = null;
        private lanvariaButton btnRefreshCache;
        private Label lblRes;

        public Bpium(EColorGroup cg)
        {
            InitializeComponent();
            SetLanguage();

            btnRefreshCache.UseColorGroup = true;
            btnRefreshCache.ColorGroup = cg;

            this.VisibleChanged += Bpium_VisibleChanged;


        }

        /// <summary>
        /// Becoming visible reads the status only if a refresh was requested while hidden, and the
        /// flag is cleared in every case.
        /// </summary>
        private void Bpium_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                if (m_UpdateStatus)
                    UpdateStatus();
                m_UpdateStatus = false;
            }
                
        }

        private void SetLanguage()
        {
            btnRefreshCache.Text = Lang.Get(m_LangPref + "refreshcache", "Обновить кэш структуры каталогов");

            m_TxtNoCache = Lang.Get(m_LangPref + "lblabsent", "Отсутствует");
            m_TxtUpdateTime = Lang.Get(m_LangPref + "lblupdated", "Обновлен {0} в {1}");
            m_TxtAuthErr = Lang.Get(m_LangPref + "lblautherr", "Ошибка авторизации");
            m_TxtErr = Lang.Get(m_LangPref + "lblerr", "Ошибка");
            m_TxtCaching = Lang.Get(m_LangPref + "lblcaching", "Идет обновление кэша...");
        }

        public void RefreshData()
        {
            if (this.Visible)
            {
                m_UpdateStatus = false;
                UpdateStatus();
            }
            else m_UpdateStatus = true;
        }

     
        /// <summary>
        /// The caching text is set first. If the window handle exists, the query is posted with
        /// BeginInvoke and runs on a later pass of the UI message loop; without a handle it runs
        /// immediately.
        /// </summary>
        private void UpdateStatus()
        {
            lblRes.Text = m_TxtCaching;
            lblRes.ForeColor = m_LblForeColor;
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(UpdateStatus1));
            else UpdateStatus1();
        }

        private void UpdateStatus1()
        {
            // The status is expected as an object array with an int code at index 0 and a DateTime
            // at index 1. Any other result, null included, shows the plain error text.
            if (ClientStatic.CP.Bpium_GetStatus() is object[] r)
            {
                int err = (int)r[0];
                DateTime updated = (DateTime)r[1];

                switch (err)
                {
                    // Code -1 means no cache. Code 0 fills the update template with the date as
                    // "dd.MM.yyyy" and the time as "HH:mm".
                    case -1:
                        lblRes.Text = m_TxtNoCache;
                        lblRes.ForeColor = Color.Gray;
                        break;
                    case 0:
                        lblRes.Text = String.Format(m_TxtUpdateTime, updated.ToString("dd.MM.yyyy"), updated.ToString("HH:mm"));
                        lblRes.ForeColor = m_LblForeColor;
                        break;

                    // Codes 401 and 407 share the authorization error text. Any other code is
                    // appended, e.g. 500 gives the error text followed by " (500)".
                    case 401:
                    case 407:
                        lblRes.Text = m_TxtAuthErr;
                        lblRes.ForeColor = Color.Red;
                        break;
                    default:
                        lblRes.Text = m_TxtErr + string.Format(" ({0})", err);
                        lblRes.ForeColor = Color.Red;
                        break;
                }
            }
            else
            {
                lblRes.Text = m_TxtErr;
                lblRes.ForeColor = Color.Red;
            }
        }

        private void btnRefreshCache_Click(object sender, EventArgs e)
        {
            // Cookies are cleared before the refresh is requested, and then the status is read
            // again.
            ClientStatic.CP.Bpium_ClearCookies();
            ClientStatic.CP.Bpium_RefreshCache();

            UpdateStatus();
        }

        public System.Drawing.Color ColorLabelText
        {
            set
            {
                m_LblForeColor = value;
                lblRes.ForeColor = value;
            }
        }

        public System.Drawing.Color ColorElementDisabledBack
        {
            set
            {
            }
        }



        /// <summary>
        /// The panel has no editable field: MainControl and Value are null and Checked is always
        /// false.
        /// </summary>
        public System.Windows.Forms.Control MainControl
        {
            get
            {
                return null;
            }
        }

        public object Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public System.Drawing.Color ColorBack
        {
            set
            {
                this.BackColor = value;
            }
        }

        public bool Checked
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public System.Drawing.Color ColorElementBorder
        {
            set
            {
            }
        }

        public System.Drawing.Color ColorElementText
        {
            set
            {
            }
        }

        public System.Drawing.Color ColorElementBack
        {
            set
            {

            }
        }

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
            this.btnRefreshCache = new galriTra.Controls.lanvariaButton();
            this.lblRes = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnRefreshCache
            // 
            this.btnRefreshCache.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnRefreshCache.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(220)))), ((int)(((byte)(200)))));
            this.btnRefreshCache.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnRefreshCache.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnRefreshCache.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnRefreshCache.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnRefreshCache.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnRefreshCache.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnRefreshCache.Image = null;
            this.btnRefreshCache.Location = new System.Drawing.Point(300, 0);
            this.btnRefreshCache.Name = "btnRefreshCache";
            this.btnRefreshCache.ShowFocusRect = true;
            this.btnRefreshCache.Size = new System.Drawing.Size(250, 24);
            this.btnRefreshCache.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnRefreshCache.TabIndex = 3;
            this.btnRefreshCache.Text = "#Обновить кэш структуры каталогов";
            this.btnRefreshCache.UseColorGroup = false;
            this.btnRefreshCache.Click += new System.EventHandler(this.btnRefreshCache_Click);
            // 
            // lblRes
            // 
            this.lblRes.AutoSize = true;
            this.lblRes.Location = new System.Drawing.Point(299, 27);
            this.lblRes.Name = "lblRes";
            this.lblRes.Size = new System.Drawing.Size(98, 13);
            this.lblRes.TabIndex = 4;
            this.lblRes.Text = "#Кэш отсутствует";
            // 
            // Bpium
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblRes);
            this.Controls.Add(this.btnRefreshCache);
            this.Name = "Bpium";
            this.Size = new System.Drawing.Size(568, 45);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
