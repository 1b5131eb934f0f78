/*
 * Shows a server-side tree of log directories and files for a chosen date as a checkable tree, and
 * collects the checked part of it into an archive saved in a folder the user picks. The tree is
 * fetched by internal_UpdateTree on first load or showing, on a date change, or by the refresh
 * button, and each LogTreeItem and its on-screen node point to each other through Tag and Tag2.
 * Checking a node checks its ancestors and all its descendants. The archive button prunes the tree
 * to checked nodes on the UI thread, then a background thread requests the pack from the server
 * and writes it to disk. While that thread runs, m_LogObtainThread is non-null and a second
 * request is refused.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;


namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    public class LogObtainerCtrl : UserControl, ISettingItem
    {
        /// <summary>
        /// Used in btnGet_Click to raise the parent settings window before and after the modal
        /// query dialog.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern UInt32 BringWindowToTop(IntPtr hwnd);


        galriTra.Controls.lanvariaTreeSimple TreeLog;
        galriTra.Controls.lanvariaButton btnObtain;
        galriTra.Controls.lanvariaButton btnGet;
        //
        // Required designer variable.
        //
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Initialization of the panel.
        /// </summary>
        /// <param name="cg">Color group</param>
        public LogObtainerCtrl(galriTra.Controls.EColorGroup cg)
        {
            // Must run first, since every control field used below is created here; SetLanguage
            // then replaces the designer's '#' placeholder texts.
            InitializeComponent();
            SetLanguage();

            m_ColorGroup = cg;

            btnGet.UseColorGroup = true;
            btnObtain.UseColorGroup = true;
            btnGet.ColorGroup = cg;
            btnObtain.ColorGroup = cg;
            TreeLog.ColorGroup = cg;
            // The integer value of the colour group is used as an index into
            // ClientColors.c_MainColor, so it must be a valid index there.
            cbDate.MainColor = ClientColors.c_MainColor[(int)cg];
            cbTime.MainColor = ClientColors.c_MainColor[(int)cg];

            // Starts on today's date instead of the designer's fixed date. m_IsLoaded is still
            // false here, so a date-change event raised now cannot trigger a server fetch.
            cbDate.DateStart = DateTime.Now;
            cbDate.SetText();

            // Overrides the designer's false; TreeLog_NodeChecked, attached next, does its own
            // parent and child propagation.
            TreeLog.AutoCheckParent = true;
            TreeLog.NodeChecked += new DoOnNodeCheckedTreeSimple(TreeLog_NodeChecked);
        }

        /// <summary>
        /// Clear the resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Designer
        private void InitializeComponent()
        {
            this.TreeLog = new galriTra.Controls.lanvariaTreeSimple();
            this.btnObtain = new galriTra.Controls.lanvariaButton();
            this.btnGet = new galriTra.Controls.lanvariaButton();
            this.cbTime = new galriTra.Controls.lanvariaTimeComboBox();
            this.cbDate = new galriTra.Controls.lanvariaCalendarComboBox();
            this.lblDate = new galriTra.Controls.lanvariaLabel();
            this.lblTime = new galriTra.Controls.lanvariaLabel();
            this.lblHint = new galriTra.Controls.lanvariaLabel();
            this.lblWarn = new galriTra.Controls.lanvariaLabel();
            ((System.ComponentModel.ISupportInitialize)(this.cbTime.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbDate.Properties)).BeginInit();
            this.SuspendLayout();
            //
            // TreeLog
            //
            this.TreeLog.AutoCheckParent = false;
            this.TreeLog.BackColor = System.Drawing.Color.White;
            this.TreeLog.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TreeLog.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.TreeLog.DrawCheckBoxes = true;
            this.TreeLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.TreeLog.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(220)))));
            this.TreeLog.ItemHeight = 20;
            this.TreeLog.Location = new System.Drawing.Point(9, 0);
            this.TreeLog.MainColor = System.Drawing.Color.Empty;
            this.TreeLog.MultiSelect = false;
            this.TreeLog.Name = "TreeLog";
            this.TreeLog.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TreeLog.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
            this.TreeLog.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
            this.TreeLog.Size = new System.Drawing.Size(391, 328);
            this.TreeLog.TabIndex = 0;
            this.TreeLog.UniqueStepSize = 24;
            this.TreeLog.UseUniqueStepSize = false;
            //
            // btnObtain
            //
            this.btnObtain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
            this.btnObtain.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnObtain.BackColor3 = System.Drawing.Color.White;
            this.btnObtain.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnObtain.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnObtain.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnObtain.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnObtain.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnObtain.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnObtain.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnObtain.Image = null;
            this.btnObtain.Location = new System.Drawing.Point(408, 40);
            this.btnObtain.Name = "btnObtain";
            this.btnObtain.ShowFocusRect = true;
            this.btnObtain.Size = new System.Drawing.Size(120, 24);
            this.btnObtain.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnObtain.TabIndex = 1;
            this.btnObtain.Text = "#Опросить";
            this.btnObtain.UseColorGroup = false;
            this.btnObtain.Click += new System.EventHandler(this.btnObtain_Click);
            //
            // btnGet
            //
            this.btnGet.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
            this.btnGet.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnGet.BackColor3 = System.Drawing.Color.White;
            this.btnGet.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnGet.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnGet.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnGet.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnGet.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnGet.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnGet.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnGet.Image = null;
            this.btnGet.Location = new System.Drawing.Point(408, 272);
            this.btnGet.Name = "btnGet";
            this.btnGet.ShowFocusRect = true;
            this.btnGet.Size = new System.Drawing.Size(120, 24);
            this.btnGet.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnGet.TabIndex = 1;
            this.btnGet.Text = "#Собрать архив";
            this.btnGet.UseColorGroup = false;
            this.btnGet.Click += new System.EventHandler(this.btnGet_Click);
            //
            // cbTime
            //
            this.cbTime.AllowEdit = false;
            this.cbTime.AutoUpdateEditValue = false;
            this.cbTime.CalendarType = galriTra.Controls.ECalendarType.ShowTime;
            this.cbTime.EditValue = "8:00 - 20:00";
            this.cbTime.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.cbTime.Location = new System.Drawing.Point(408, 248);
            this.cbTime.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbTime.Name = "cbTime";
            //
            // cbTime.Properties
            //
            this.cbTime.Properties.AllowFocused = false;
            this.cbTime.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbTime.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbTime.Properties.Appearance.Options.UseBorderColor = true;
            this.cbTime.Properties.Appearance.Options.UseFont = true;
            this.cbTime.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbTime.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbTime.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbTime.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbTime.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbTime.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbTime.Properties.AutoHeight = false;
            this.cbTime.Properties.DropDownRows = 20;
            this.cbTime.Properties.ShowPopupShadow = false;
            this.cbTime.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbTime.Size = new System.Drawing.Size(120, 19);
            this.cbTime.TabIndex = 2;
            this.cbTime.TimeStart = new System.DateTime(2007, 4, 29, 8, 0, 0, 0);
            this.cbTime.TimeStop = new System.DateTime(2007, 4, 29, 20, 0, 0, 0);
            this.cbTime.UseLeftDots = false;
            //
            // cbDate
            //
            this.cbDate.AllowEdit = false;
            this.cbDate.AutoUpdateEditValue = false;
            this.cbDate.CalendarType = galriTra.Controls.ECalendarType.ShowDate;
            this.cbDate.DateStart = new System.DateTime(2007, 4, 29, 0, 0, 0, 0);
            this.cbDate.DateStop = new System.DateTime(2007, 4, 29, 23, 59, 59, 964);
            this.cbDate.EditValue = "29.04.2007";
            this.cbDate.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.cbDate.Location = new System.Drawing.Point(408, 16);
            this.cbDate.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbDate.Name = "cbDate";
            //
            // cbDate.Properties
            //
            this.cbDate.Properties.AllowFocused = false;
            this.cbDate.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbDate.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbDate.Properties.Appearance.Options.UseBorderColor = true;
            this.cbDate.Properties.Appearance.Options.UseFont = true;
            this.cbDate.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbDate.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbDate.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbDate.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbDate.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbDate.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbDate.Properties.AutoHeight = false;
            this.cbDate.Properties.DropDownRows = 20;
            this.cbDate.Properties.Mask.EditMask = "99.99.0000";
            this.cbDate.Properties.Mask.MaskType = galriTra.Controls.EMaskType.DateTime;
            this.cbDate.Properties.Mask.PlaceHolder = '\0';
            this.cbDate.Properties.ShowPopupShadow = false;
            this.cbDate.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbDate.Size = new System.Drawing.Size(120, 19);
            this.cbDate.TabIndex = 3;
            this.cbDate.UseLeftDots = false;
            this.cbDate.EditValueChanged += new System.EventHandler(this.cbDate_EditValueChanged);
            //
            // lblDate
            //
            this.lblDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblDate.Location = new System.Drawing.Point(408, 0);
            this.lblDate.Name = "lblDate";
            this.lblDate.Size = new System.Drawing.Size(88, 16);
            this.lblDate.TabIndex = 4;
            this.lblDate.Text = "#Дата:";
            //
            // lblTime
            //
            this.lblTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTime.Location = new System.Drawing.Point(408, 232);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(88, 16);
            this.lblTime.TabIndex = 4;
            this.lblTime.Text = "#Время:";
            //
            // lblHint
            //
            this.lblHint.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblHint.ForeColor = System.Drawing.Color.Gray;
            this.lblHint.Location = new System.Drawing.Point(408, 88);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(176, 48);
            this.lblHint.TabIndex = 5;
            this.lblHint.Text = "#Выделите необходимые файлы (представлены серым цветом)";
            //
            // lblWarn
            //
            this.lblWarn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblWarn.Location = new System.Drawing.Point(408, 136);
            this.lblWarn.Name = "lblWarn";
            this.lblWarn.Size = new System.Drawing.Size(176, 96);
            this.lblWarn.TabIndex = 6;
            this.lblWarn.Text = "#Внимание!";
            //
            // LogObtainerCtrl
            //
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblWarn);
            this.Controls.Add(this.lblHint);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.cbDate);
            this.Controls.Add(this.cbTime);
            this.Controls.Add(this.btnObtain);
            this.Controls.Add(this.TreeLog);
            this.Controls.Add(this.btnGet);
            this.Controls.Add(this.lblTime);
            this.Name = "LogObtainerCtrl";
            this.Size = new System.Drawing.Size(592, 328);
            this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
            this.Load += new System.EventHandler(this.this_Load);
            ((System.ComponentModel.ISupportInitialize)(this.cbTime.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbDate.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        galriTra.Controls.lanvariaTimeComboBox cbTime;
        galriTra.Controls.lanvariaCalendarComboBox cbDate;
        galriTra.Controls.lanvariaLabel lblDate;
        galriTra.Controls.lanvariaLabel lblTime;

        galriTra.Controls.lanvariaLabel lblHint;
        galriTra.Controls.lanvariaLabel lblWarn;

        protected galriTra.Controls.EColorGroup m_ColorGroup;
        private bool m_IsFilled = false;
        private bool m_IsLoaded = false;
        private LogTreeItem MainItem;
        private Thread m_LogObtainThread;
        private LogTreeItem m_QueryTree;
        private string m_QueryText = "";
        private string m_DestinationPath = "";

        /// <summary>
        /// Prefix for every localisation key in this panel, e.g. the refresh button text is looked
        /// up under the prefix followed by "obtain".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.settings.log.";

        /// <summary>
        /// Each text is looked up by Lang.Get under the key prefix, with the built-in text passed
        /// as the default.
        /// </summary>
        private void SetLanguage()
        {
            this.btnObtain.Text = Lang.Get(m_LangPref + "obtain", "Опросить");
            this.btnGet.Text = Lang.Get(m_LangPref + "get", "Собрать архив");
            this.lblDate.Text = Lang.Get(m_LangPref + "date", "Дата:");
            this.lblTime.Text = Lang.Get(m_LangPref + "time", "Время:");
            this.lblHint.Text = Lang.Get(m_LangPref + "hint", "Выделите необходимые файлы\n(представлены серым цветом)");
            this.lblWarn.Text = Lang.Get(m_LangPref + "warning", "Внимание!\nВыделение каталога влечет выделение всех вложенных каталогов и файлов, что может привести к большому объему архива");
        }
        #region ISettingItem Members

        public event MethodInvoker OnModified;

        /// <summary>
        /// Of the interface's colour setters, only ColorBack and ColorElementBorder have any
        /// effect: the first sets the panel background, the second the tree border.
        /// </summary>
        public Color ColorLabelText
        {
            set { }
        }

        public Color ColorElementDisabledBack
        {
            set { }
        }

        /// <summary>
        /// The panel exposes no setting value of its own: MainControl and Value return null,
        /// Checked returns false, and the Value and Checked setters ignore their input.
        /// </summary>
        public Control MainControl
        {
            get { return null; }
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

        public Color ColorBack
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

        public Color ColorElementBorder
        {
            set
            {
                TreeLog.BorderColor = value;
            }
        }

        public Color ColorElementText
        {
            set { }
        }

        public Color ColorElementBack
        {
            set { }
        }

        #endregion

        /// <summary>
        /// Load.
        /// </summary>
        private void this_Load(object sender, EventArgs e)
        {
            // Set before filling so that later date changes are allowed to refresh the tree.
            m_IsLoaded = true;
            
            // Skips the fetch if VisibleChanged has already filled the tree, whichever of the two
            // events comes first.
            if (!m_IsFilled)
            {
                internal_UpdateTree();
            }
        }

        /// <summary>
        /// Visibility change.
        /// </summary>
        private void this_VisibleChanged(object sender, EventArgs e)
        {
            // Fetches only the first time the panel becomes visible; later showings keep the
            // existing tree and its checks.
            if (!m_IsFilled && this.Visible)
            {
                internal_UpdateTree();
            }
        }

        /// <summary>
        /// Date changed.
        /// </summary>
        private void cbDate_EditValueChanged(object sender, EventArgs e)
        {
            // Ignores date changes before Load and while hidden, so no server call happens in
            // those states.
            if (m_IsLoaded && this.Visible)
            {
                internal_UpdateTree();
            }
        }


        /// <summary>
        /// Nodes whose level is below this value start expanded; with 1, only the root's direct
        /// children (level 0) open, deeper nodes start collapsed.
        /// </summary>
        private int maxopenedlevel = 1;
        /// <summary>
        /// Build branch in the tree.
        /// </summary>
        private void TreeFillHelper_AddNode(TreeSimpleItemInfo TreeItem, int level)
        {
            // The node's Tag must hold a LogTreeItem; the fill code stores one in every node it
            // creates.
            LogTreeItem treeitem = TreeItem.Tag as LogTreeItem;
            for (int i = 0; i < treeitem.Items.Count; i++)
            {
                LogTreeItem childtreeitem = treeitem.Items[i];
                TreeSimpleItemInfo NewTreeItem = new TreeSimpleItemInfo();
                // An item with an empty Name shows its Description as the main text and gets no
                // subtext.
                NewTreeItem.Text = childtreeitem.Name != String.Empty ? childtreeitem.Name : childtreeitem.Description;
                NewTreeItem.SubText = childtreeitem.Name != String.Empty ? childtreeitem.Description : "";
                NewTreeItem.Parent = TreeItem;
                NewTreeItem.ParentTree = this.TreeLog;
                NewTreeItem.Visible = true;
                NewTreeItem.Opened = level < maxopenedlevel;
                NewTreeItem.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                NewTreeItem.Selected = false;
                // Files are drawn gray and directories black, matching the hint that tells the
                // user to pick the gray entries.
                NewTreeItem.ForeColor = childtreeitem.IsFile ? Color.Gray : Color.Black;
                NewTreeItem.Tag = childtreeitem;
                // Back-link from data item to screen node; HelpCopy reads the node's Checked state
                // through it.
                childtreeitem.Tag2 = NewTreeItem;
                TreeItem.Children.Add(NewTreeItem);
                // Recurses once per tree level, so the call depth equals the depth of the server's
                // tree.
                this.TreeFillHelper_AddNode(NewTreeItem, level + 1);
            }
        }

        /// <summary>
        /// Refresh the tree.
        /// </summary>
        private void btnObtain_Click(object sender, EventArgs e)
        {
            // Re-fetches the tree for the current date, dropping all current checks.
            internal_UpdateTree();
        }

        /// <summary>
        /// Update tree.
        /// </summary>
        private void internal_UpdateTree()
        {
            // The returned token is needed to restore the cursor, which happens in finally whether
            // or not the fetch fails.
            Guid gCursor = ClientStatic.CursorSet(Cursors.WaitCursor);
            // Set before the fetch, so a failed fetch also counts as filled and Load or
            // VisibleChanged will not retry it.
            m_IsFilled = true;

            try

            {
                TreeLog.Items.Clear();
                // Empties the view before the fetch runs on this UI thread; if the fetch throws,
                // the tree stays empty.
                TreeLog.Redraw();

                MainItem = ClientStatic.CP.Log_GetTree(cbDate.DateStart);
                TreeSimpleItemInfo NewTreeItem = new TreeSimpleItemInfo();
                NewTreeItem.Text = MainItem.Name != String.Empty ? MainItem.Name : MainItem.Description;
                NewTreeItem.SubText = MainItem.Name != String.Empty ? MainItem.Description : "";
                NewTreeItem.Parent = null;
                NewTreeItem.ParentTree = this.TreeLog;
                NewTreeItem.Visible = true;
                // The root always starts expanded and black; its children begin at level 0 for the
                // maxopenedlevel test.
                NewTreeItem.Opened = true;
                NewTreeItem.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                NewTreeItem.Selected = false;
                NewTreeItem.ForeColor = Color.Black;
                NewTreeItem.Tag = MainItem;
                MainItem.Tag2 = NewTreeItem;
                TreeLog.Items.Add(NewTreeItem);
                this.TreeFillHelper_AddNode(NewTreeItem, 0);
                TreeLog.Redraw();
                // Every refresh resets the time range to the hour ending now, e.g. at 14:30 it
                // becomes 13:30–14:30, replacing any earlier choice.
                this.cbTime.TimeStart = DateTime.Now.AddHours(-1);
                this.cbTime.TimeStop = DateTime.Now;
                this.cbTime.SetText();
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and a localised error is shown; no exception
                // leaves this method.
                ClientStatic.Log(ex);
                string strMsgText = "Сбой при получении дерева";
                strMsgText = Lang.Get(m_LangPref + "errortree", strMsgText);
                ClientStatic.Notify.ShowError(strMsgText);
            }
            finally
            {
                ClientStatic.CursorClear(gCursor);
            }
        }


        /// <summary>
        /// Copy records of the hierarchical source tree.
        /// </summary>
        /// <param name="item">Source tree</param>
        /// <param name="onlyselected">Should we copy all records or only checked?</param>
        /// <returns>Copy of the tree</returns>
        private LogTreeItem HelpCopy(LogTreeItem item, bool onlyselected)
        {
            // Builds a new item field by field; the children are rebuilt below, not shared with
            // the source.
            LogTreeItem Cur = new LogTreeItem();
            Cur.Date = item.Date;
            Cur.Description = item.Description;
            Cur.IsClient = item.IsClient;
            Cur.IsFile = item.IsFile;
            Cur.LogDir = item.LogDir;
            Cur.Name = item.Name;
            Cur.Path = item.Path;
            Cur.Tag = item.Tag;
            Cur.Tag2 = item.Tag2;
            // When pruning, an unchecked node drops its whole subtree. Tag2 must be the screen
            // node set during filling. If the root is unchecked, the result is null.
            if (onlyselected)
            {
                TreeSimpleItemInfo nfo = Cur.Tag2 as TreeSimpleItemInfo;
                if (!nfo.Checked)
                {
                    return null;
                }
            }


            // The copy keeps no reference to the on-screen node.
            Cur.Tag2 = null;

            // Children are copied recursively and any that come back null are left out. Example:
            // root and dir A checked, A's files a1 checked and a2 unchecked, dir B unchecked; the
            // copy is root → A → a1.
            for (int i = 0; i < item.Items.Count; i++)
            {
                LogTreeItem next = HelpCopy(item.Items[i], onlyselected);
                if (next != null)
                {
                    Cur.Items.Add(next);
                }
            }
            return Cur;
        }

        /// <summary>
        /// Copy all records of the source tree.
        /// </summary>
        /// <param name="onlyselected">Should we copy all records or only checked?</param>
        /// <returns>Copy of the tree</returns>
        private LogTreeItem CopyMainItem(bool onlyselected)
        {
            // MainItem must already hold a fetched tree; btnGet_Click checks this before it gets
            // here.
            return HelpCopy(MainItem, onlyselected);
        }

        /// <summary>
        /// Prepare all elements of the tree for transfer to the server.
        /// </summary>
        /// <returns></returns>
        private LogTreeItem PrepareTreeObject()
        {
            return CopyMainItem(true);
        }


        /// <summary>
        /// Get log archive.
        /// </summary>
        private void btnGet_Click(object sender, EventArgs e)
        {
            string msg = "";

            // MainItem is null until a tree has been fetched.
            if (MainItem == null)
            {
                msg = "Выберите необходимые файлы";
                msg = Lang.Get(m_LangPref + "selectfiles", msg);
                ClientStatic.Notify.ShowWarning(msg);
                return;
            }

            // Non-null only while a collection thread is running; the thread sets it back to null
            // when it ends.
            if (m_LogObtainThread != null)
            {
                msg = "Сборка логов уже запущена";
                msg = Lang.Get(m_LangPref + "waitforfinish", msg);
                ClientStatic.Notify.ShowWarning(msg);
                return;
            }

            LogQueryForm frm = new LogQueryForm(m_ColorGroup);
            // Pre-fills the dialog with the previous query text, which the thread clears after
            // each run.
            frm.QueryText = m_QueryText;

            // The parent window is focused and raised both before the modal dialog opens and after
            // it closes.
            ParentForm.Focus();
            BringWindowToTop(ParentForm.Handle);
            frm.ShowDialog(this.ParentForm);
            ParentForm.Focus();
            BringWindowToTop(ParentForm.Handle);

            // Nothing is started unless frm.IsSelected is true after the dialog closes.
            if (frm.IsSelected)
            {
                m_QueryText = frm.QueryText;
                this.m_DestinationPath = frm.DestinationPath;

                // The folder is created here so that a path problem is reported before any thread
                // starts.
                if (!Directory.Exists(m_DestinationPath))
                {
                    try
                    {
                        Directory.CreateDirectory(m_DestinationPath);
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log("LogObtainer. Cannot create directory '" + m_DestinationPath + "'", ex);
                        msg = "Невозможно получить доступ к указанному каталогу";
                        msg = Lang.Get(m_LangPref + "errorfolder", msg);
                        ClientStatic.Notify.ShowError(msg);
                        return;
                    }
                }

                // A background thread does not keep the process alive on exit, and the lowest
                // priority keeps it from competing with the UI.
                m_LogObtainThread = new Thread(LogObtainThreadMainFunc);
                m_LogObtainThread.IsBackground = true;
                m_LogObtainThread.Priority = ThreadPriority.Lowest;
                m_LogObtainThread.Name = "LogObtainThread";
                // Prepared before Start because it reads the Checked state of the screen nodes;
                // the thread uses this copy, m_QueryText and m_DestinationPath.
                m_QueryTree = PrepareTreeObject();
                m_LogObtainThread.Start();

                msg = "Процедура сбора запущена";
                msg = Lang.Get(m_LangPref + "started", msg);
                ClientStatic.Notify.ShowMild(msg);
            }
        }

        /// <summary>
        /// Thread that obtains the log archive from the server.
        /// </summary>
        private void LogObtainThreadMainFunc()
        {
            // Becomes true only after the file has been written, and selects the success message
            // in finally.
            bool bSuccess = false;
            try
            {
                CFileData FileData = null;
                try
                {
                    FileData = ClientStatic.CP.Log_GetPack(this.cbDate.DateStart, this.cbTime.TimeStart, this.cbTime.TimeStop, m_QueryTree, m_QueryText);
                }
                catch (Exception Ere)
                {
                    if (FileData != null)
                    {
                        ClientStatic.Log(Ere);
                        string msg = "Сбой при переносе архива";
                        msg = Lang.Get(m_LangPref + "errormove", msg);
                        ClientStatic.Notify.ShowWarning(msg);
                    }
                    else
                    {
                        // Passes the failure on to the outer catch, which logs it and shows the
                        // archive-creation error.
                        throw;
                    }
                }

                // If the server returns null without throwing, no file is written and neither a
                // success nor an error message appears.
                if (FileData != null)
                {
                    // Checked again because the folder may have been removed since the click; a
                    // failure here reaches the outer catch.
                    if (!Directory.Exists(m_DestinationPath))
                    {
                        Directory.CreateDirectory(m_DestinationPath);
                    }

                    // The file name comes from the server's FileData.Name and is placed inside the
                    // chosen folder.
                    string sFilePath = Path.Combine(m_DestinationPath, FileData.Name);
                    ClientStatic.PutFileToPath_PartialTemp_ClientFromServer(sFilePath, FileData);
                    bSuccess = true;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
                string msg = "Сбой при формировании архива";
                msg = Lang.Get(m_LangPref + "errorcreate", msg);
                ClientStatic.Notify.ShowError(msg);
            }
            finally
            {
                if (bSuccess)
                {
                    string msg = "Архив создан успешно";
                    msg = Lang.Get(m_LangPref + "success", msg);
                    ClientStatic.Notify.ShowInfo(msg, false);
                }
                // Resetting these allows a new collection to start and means the next query dialog
                // opens with empty text.
                m_LogObtainThread = null;
                m_QueryText = "";
                m_QueryTree = null;
            }
        }

        /// <summary>
        /// Setting the selection for all nodes from the top item, excluding top item itself.
        /// </summary>
        /// <param name="item">Top element</param>
        /// <param name="Value">Selected value</param>
        private void SetChildren(TreeSimpleItemInfo item, bool Value)
        {
            // Sets every descendant to the same value, depth first; the given item itself is not
            // changed.
            for (int i = 0; i < item.Children.Count; i++)
            {
                TreeSimpleItemInfo cur = item.Children[i];
                cur.Checked = Value;
                SetChildren(cur, Value);
            }
        }


        #region Treeview functions

        /// <summary>
        /// Node selection.
        /// </summary>
        private void TreeLog_NodeChecked(TreeSimpleItemInfo item, bool Value)
        {
            // Checking a node checks every ancestor up to the root, so a checked node is never
            // pruned away by an unchecked parent in HelpCopy.
            if (Value)
            {
                TreeSimpleItemInfo cur = item;
                while (cur.Parent != null)
                {
                    cur.Parent.Checked = true;
                    cur = cur.Parent;
                }
            }
            else
            {
                // Unchecking walks upward, and each parent stays checked only if any of its
                // children is still checked. Example: directory A with a1 and a2 both checked;
                // unchecking a1 leaves A checked, and then unchecking a2 unchecks A and
                // re-evaluates A's parent.
                TreeSimpleItemInfo cur = item;
                while (cur.Parent != null)
                {
                    Boolean value = false;
                    for (int i = 0; i < cur.Parent.Children.Count; i++)
                    {
                        if (cur.Parent.Children[i].Checked)
                        {
                            value = true;
                            break;
                        }
                    }
                    cur.Parent.Checked = value;
                    cur = cur.Parent;
                }
            }

            // The node's whole subtree then takes the same value, so checking a directory selects
            // every nested directory and file, as the warning label says.
            SetChildren(item, Value);
        }
        #endregion
    }
}
