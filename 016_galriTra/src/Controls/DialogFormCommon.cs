/*
 * Implements a shared dialog window that shows a caller's information rows beside a content panel
 * and collects the operator's reaction as a CShowCardAnswerParams. PrepareShow loads a command's
 * id, texts and button flags; the Next, Prev and Stop paths (buttons, the header cross,
 * Ctrl+Enter, a close with no result, or the Public* methods) fill m_Answer and a DialogResult.
 * HideSelf or CloseSelf then ends the form, first sending the answer to the server when
 * SendAnswerToServerSelf is set. Subclasses add content through the virtual hooks
 * InitializeComponentCustom, GetResultInfo, DisposeCustom and CloseInnerObject. When SaveBounds is
 * set, size, position and info-panel width are written to the registry as they change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;
using galriTra;

namespace galriTra.Controls
{
    public class DialogFormCommon : lanvariaResizableFormByFrame, IFormPreview
    {
        /// <summary>
        /// Index into the ClientColors button colour arrays. The constructor uses it to replace the
        /// colours set in InitializeComponent on all four buttons.
        /// </summary>
        private const int m_set_nColorGroupNum = 3;

        private FormInfo formInfo;

        private Splitter splitter1;
        private Panel PanelButtons;

        private lanvariaButton btStop;
        private lanvariaButton btNext;
        private lanvariaButton btPrev;
        private lanvariaSmallTabPanel Tab;

        public SwitchControl Switch;
        private lanvariaButton btShow;
        private lanvariaBevel lanvariaBevel1;
        private Panel panelBevel;
        protected Panel PanelControl;

        private Container components;

        protected CShowCardAnswerParams m_Answer;

        protected DialogResult m_RetDialogResult;
        protected bool m_HideInsteadClose;
        protected bool m_SendAnswerToServerSelf;
        protected bool m_Disposing;
        protected bool m_SaveBounds;

        /// <summary>
        /// Volatile, so each read sees the latest write. PrepareShow sets these flags for the
        /// current command; PublicStop and PublicPrev check b_Stop and b_Prev before they act.
        /// </summary>
        private volatile bool b_Next;
        private volatile bool b_Stop;
        private volatile bool b_Prev;

        /// <summary>
        /// Set from the command in PrepareShow. It decides whether PrevAction also collects the
        /// subclass's input values.
        /// </summary>
        private volatile bool b_SaveIfBack;

        private bool m_bShowVisible;

        private string m_LangPref = "cli.dialog.forms.";

        private int WM_MOUSEWHEEL = 522;

        /// <summary>
        /// Guid.Empty until PrepareShow stores the command's id. It is stamped on every answer and
        /// used in the close and hide log lines.
        /// </summary>
        private Guid m_IdShow = Guid.Empty;

        public DialogFormCommon()
            : base()
        {
            // Any exception in setup is logged with its stack trace and then swallowed, so the
            // form can still be created half-initialised.
            try
            {
                // This runs before the designer controls are created, so an override must not
                // touch btNext, formInfo or the other designer fields yet.
                InitializeComponentCustom();

                InitializeComponent();

                this.AutoMaximizable = true;

                this.BorderWidth = 3;

                SetLanguage();

                // Prev stays hidden until PrepareShow gets a command with back_mode greater than
                // 0.
                this.btPrev.Visible = false;

                btStop.BorderColor = ClientColors.c_ButtonBorderColor[m_set_nColorGroupNum];
                btStop.BackColor = ClientColors.c_ButtonBackColor[m_set_nColorGroupNum];
                btStop.BackColor2 = ClientColors.c_ButtonBackTopColor[m_set_nColorGroupNum];
                btStop.BackColor3 = ClientColors.c_ButtonBackTopDownColor[m_set_nColorGroupNum];

                btNext.BorderColor = ClientColors.c_ButtonBorderColor[m_set_nColorGroupNum];
                btNext.BackColor = ClientColors.c_ButtonBackColor[m_set_nColorGroupNum];
                btNext.BackColor2 = ClientColors.c_ButtonBackTopColor[m_set_nColorGroupNum];
                btNext.BackColor3 = ClientColors.c_ButtonBackTopDownColor[m_set_nColorGroupNum];

                btPrev.BorderColor = ClientColors.c_ButtonBorderColor[m_set_nColorGroupNum];
                btPrev.BackColor = ClientColors.c_ButtonBackColor[m_set_nColorGroupNum];
                btPrev.BackColor2 = ClientColors.c_ButtonBackTopColor[m_set_nColorGroupNum];
                btPrev.BackColor3 = ClientColors.c_ButtonBackTopDownColor[m_set_nColorGroupNum];

                btShow.BorderColor = ClientColors.c_ButtonBorderColor[m_set_nColorGroupNum];
                btShow.BackColor = ClientColors.c_ButtonBackColor[m_set_nColorGroupNum];
                btShow.BackColor2 = ClientColors.c_ButtonBackTopColor[m_set_nColorGroupNum];
                btShow.BackColor3 = ClientColors.c_ButtonBackTopDownColor[m_set_nColorGroupNum];

                // Each form starts with a fresh answer, so an Answer read before PrepareShow still
                // returns an object with IdShow set to Guid.Empty.
                m_Answer = new CShowCardAnswerParams();
                Left = 0;
                Top = 0;
                ShouldMaximize();

                this.Icon = CGraphic.GetAppIcon();
            }
            catch (Exception e)
            {
                ClientStatic.Log("Constructor of DialogForm. " + e.StackTrace);
            }
        }

        /// <summary>
        /// Fills the info panel with four sample header/value rows, each an object[] pair looked up
        /// through Lang.Get with a built-in default, and an empty comment. This lets the panel be
        /// previewed without a real command.
        /// </summary>
        protected virtual void DemoConstruction()
        {
            string header;string val;
            ArrayList valuers=new ArrayList();
            header=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contacth1", "Организация");
            val=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contactv1", "ООО Образец");
            valuers.Add(new object[] { header,  val});
            header=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contacth2", "Контактное лицо");
            val=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contactv2", "Иванов Иван Иванович");
            valuers.Add(new object[] { header,  val});
            header=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contacth3", "Последнее обращение");
            val=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contactv3", "25.12.2006");
            valuers.Add(new object[] { header,  val});
            header=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contacth4", "Сумма транзакций");
            val=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.contactv4", "2504");
            valuers.Add(new object[] { header,  val});
            SetInfoField(valuers,"");
        }

        protected override void Dispose(bool disposing)
        {
            // DisposeCustom is called outside this check, so subclasses get it both when disposing
            // is true and when it is false.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            DisposeCustom();
            base.Dispose(disposing);
        }

        protected virtual void DisposeCustom()
        {
        }

        protected virtual void InitializeComponentCustom()
        {
        }

        private void InitializeComponent()
        {
            this.formInfo = new galriTra.Controls.FormInfo();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.Tab = new galriTra.Controls.lanvariaSmallTabPanel();
            this.PanelButtons = new System.Windows.Forms.Panel();
            this.Switch = new galriTra.Controls.SwitchControl();
            this.btShow = new galriTra.Controls.lanvariaButton();
            this.btStop = new galriTra.Controls.lanvariaButton();
            this.btNext = new galriTra.Controls.lanvariaButton();
            this.btPrev = new galriTra.Controls.lanvariaButton();
            this.panelBevel = new System.Windows.Forms.Panel();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.PanelControl = new System.Windows.Forms.Panel();
            this.FormPanelMain.SuspendLayout();
            this.PanelButtons.SuspendLayout();
            this.panelBevel.SuspendLayout();
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Controls.Add(this.PanelControl);
            this.FormPanelMain.Controls.Add(this.panelBevel);
            this.FormPanelMain.Controls.Add(this.PanelButtons);
            this.FormPanelMain.Controls.Add(this.Tab);
            this.FormPanelMain.Controls.Add(this.splitter1);
            this.FormPanelMain.Controls.Add(this.formInfo);
            this.FormPanelMain.Name = "FormPanelMain";
            // 
            // formInfo
            // 
            this.formInfo.AutoScroll = true;
            this.formInfo.BackColor = System.Drawing.Color.White;
            this.formInfo.CanDragForm = true;
            this.formInfo.Comment = "";
            this.formInfo.Dock = System.Windows.Forms.DockStyle.Left;
            this.formInfo.Location = new System.Drawing.Point(0, 0);
            this.formInfo.Name = "formInfo";
            this.formInfo.Size = new System.Drawing.Size(216, 618);
            this.formInfo.TabIndex = 316;
            this.formInfo.SizeChanged += new System.EventHandler(this.formInfo_SizeChanged);
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(184)))), ((int)(((byte)(208)))));
            this.splitter1.Location = new System.Drawing.Point(216, 0);
            this.splitter1.MinExtra = 500;
            this.splitter1.MinSize = 200;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(2, 618);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            this.splitter1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitter1_Paint);
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(162)))), ((int)(((byte)(190)))), ((int)(((byte)(217)))));
            this.Tab.Caption = "#Заголовок";
            this.Tab.CenterText = true;
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.Tab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Tab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Tab.Location = new System.Drawing.Point(218, 0);
            this.Tab.MaxButton = true;
            this.Tab.MinButton = true;
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(600, 50);
            this.Tab.TabIndex = 2;
            this.Tab.OnCrossClicked += new System.EventHandler(this.Tab_OnCrossClicked);
            this.Tab.DoubleClick += new System.EventHandler(this.Tab_DoubleClick);
            // 
            // PanelButtons
            // 
            this.PanelButtons.Controls.Add(this.Switch);
            this.PanelButtons.Controls.Add(this.btShow);
            this.PanelButtons.Controls.Add(this.btStop);
            this.PanelButtons.Controls.Add(this.btNext);
            this.PanelButtons.Controls.Add(this.btPrev);
            this.PanelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelButtons.Location = new System.Drawing.Point(218, 562);
            this.PanelButtons.Name = "PanelButtons";
            this.PanelButtons.Size = new System.Drawing.Size(600, 56);
            this.PanelButtons.TabIndex = 300;
            this.PanelButtons.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelButtons_Paint);
            // 
            // Switch
            // 
            this.Switch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Switch.ColorGroup = EColorGroup.cgAdmin;
            this.Switch.Location = new System.Drawing.Point(203, 15);
            this.Switch.Name = "Switch";
            this.Switch.Size = new System.Drawing.Size(100, 24);
            this.Switch.TabIndex = 310;
            this.Switch.TaskId = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.Switch.UseColorGroup = true;
            // 
            // btShow
            // 
            this.btShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btShow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btShow.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btShow.ColorGroup = EColorGroup.cgOffice;
            this.btShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btShow.Image = null;
            this.btShow.Location = new System.Drawing.Point(24, 15);
            this.btShow.Name = "btShow";
            this.btShow.Size = new System.Drawing.Size(144, 24);
            this.btShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btShow.TabIndex = 315;
            this.btShow.TabStop = false;
            this.btShow.Text = "#Показать информацию";
            this.btShow.UseColorGroup = false;
            this.btShow.Visible = false;
            this.btShow.Click += new System.EventHandler(this.btShow_Click);
            // 
            // btStop
            // 
            this.btStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btStop.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btStop.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btStop.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btStop.ColorGroup = EColorGroup.cgOffice;
            this.btStop.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btStop.Image = null;
            this.btStop.Location = new System.Drawing.Point(503, 15);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(80, 24);
            this.btStop.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btStop.TabIndex = 314;
            this.btStop.Text = "#Стоп";
            this.btStop.UseColorGroup = false;
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // btNext
            // 
            this.btNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btNext.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btNext.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btNext.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btNext.ColorGroup = EColorGroup.cgOffice;
            this.btNext.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btNext.Image = null;
            this.btNext.Location = new System.Drawing.Point(415, 15);
            this.btNext.Name = "btNext";
            this.btNext.Size = new System.Drawing.Size(80, 24);
            this.btNext.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btNext.TabIndex = 313;
            this.btNext.Text = "#Далее";
            this.btNext.UseColorGroup = false;
            this.btNext.Click += new System.EventHandler(this.btNext_Click);
            // 
            // btPrev
            // 
            this.btPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btPrev.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btPrev.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btPrev.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btPrev.ColorGroup = EColorGroup.cgOffice;
            this.btPrev.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btPrev.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btPrev.Image = null;
            this.btPrev.Location = new System.Drawing.Point(327, 15);
            this.btPrev.Name = "btPrev";
            this.btPrev.Size = new System.Drawing.Size(80, 24);
            this.btPrev.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btPrev.TabIndex = 312;
            this.btPrev.Text = "#Назад";
            this.btPrev.UseColorGroup = false;
            this.btPrev.Click += new System.EventHandler(this.btPrev_Click);
            // 
            // panelBevel
            // 
            this.panelBevel.BackColor = System.Drawing.Color.White;
            this.panelBevel.Controls.Add(this.lanvariaBevel1);
            this.panelBevel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBevel.Location = new System.Drawing.Point(218, 560);
            this.panelBevel.Name = "panelBevel";
            this.panelBevel.Size = new System.Drawing.Size(600, 2);
            this.panelBevel.TabIndex = 4;
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = EBevelType.LineBottom;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(0, 0);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(602, 1);
            this.lanvariaBevel1.TabIndex = 0;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // PanelControl
            // 
            this.PanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelControl.Location = new System.Drawing.Point(218, 50);
            this.PanelControl.Name = "PanelControl";
            this.PanelControl.Size = new System.Drawing.Size(600, 510);
            this.PanelControl.TabIndex = 5;
            // 
            // DialogFormCommon
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(824, 624);
            this.ControlBox = false;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "DialogFormCommon";
            this.Text = "#Диалоговая форма";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPreview_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormPreview_Closing);
            this.SizeChanged += new System.EventHandler(this.FormPreview_SizeChanged);
            this.LocationChanged += new System.EventHandler(this.FormPreview_LocationChanged);
            this.FormPanelMain.ResumeLayout(false);
            this.PanelButtons.ResumeLayout(false);
            this.panelBevel.ResumeLayout(false);

        }

        /// <summary>
        /// Replaces the "#"-prefixed designer texts with localized strings. Each key is built from
        /// m_LangPref, for example "cli.dialog.forms." + "btnnext".
        /// </summary>
        private void SetLanguage()
        {
            Tab.Caption = Lang.Get(m_LangPref + "header", "Заголовок");
            Text = Lang.Get(m_LangPref + "formname", "Диалоговая форма");

            btShow.Text = Lang.Get(m_LangPref + "btnshowinfo", "Показать информацию");
            btStop.Text = Lang.Get(m_LangPref + "btnstop", "Стоп");
            btNext.Text = Lang.Get(m_LangPref + "btnnext", "Далее");
            btPrev.Text = Lang.Get(m_LangPref + "btnback", "Назад");
        }

        /// <summary>
        /// Places Switch 136 pixels left of Next and level with it. For example, with btNext.Left
        /// at 415, Switch.Left becomes 279.
        /// </summary>
        protected void UpdateSize()
        {
            Switch.Left = btNext.Left - 136;
            Switch.Top = btNext.Top;
        }

        protected override void SizeMaximized()
        {
            base.SizeMaximized();
            // The info panel stops dragging the window while it is maximized. SizeNormalized turns
            // dragging back on.
            formInfo.CanDragForm = false;
        }

        protected override void SizeMinimized()
        {
            base.SizeMinimized();
        }

        protected override void SizeNormalized()
        {
            base.SizeNormalized();
            formInfo.CanDragForm = true;
        }

        protected override void WndProc(ref Message m)
        {
            // 522 is the Win32 WM_MOUSEWHEEL message number.
            if (m.Msg == WM_MOUSEWHEEL)
            {
                // The wheel delta is the high word of WParam. On 64-bit, the value is cut to int
                // before the arithmetic shift, so a negative high word stays negative. For
                // example, a high word of 120 gives iDelta 120.
                int iDelta = System.IntPtr.Size == 8 ? (int)m.WParam.ToInt64() >> 16 : m.WParam.ToInt32() >> 16;
                //вытаскиваем дельта
                Point mouse_coord = new Point((int)m.LParam.ToInt64());
                //получаем координатну. В LParam младшие 16 бит координата X, а старшие 16 бит - координата Y.
                MouseEventArgs wheelArgs = new MouseEventArgs(MouseButtons.None, 0, mouse_coord.X, mouse_coord.Y, iDelta); // мы должны триггерить MouseEventArgs, так как формы у нас задизайнены с одним обработчиком
                // The subclass hook sees the wheel before default handling. The message still
                // reaches base.WndProc afterwards.
                MouseWheelDetected(this, wheelArgs);
            }
            base.WndProc(ref m);
        }

        public CShowCardAnswerParams Answer
        {
            get
            {
                // The getter creates the answer again if it was cleared. It also stamps the
                // current show id on every read, so callers always get the id of the latest
                // PrepareShow.
                if (m_Answer == null) 
                {
                    m_Answer = new CShowCardAnswerParams();
                }
                
                m_Answer.IdShow = m_IdShow;
                return m_Answer;
            }
        }

        public DialogResult RetDialogResult
        {
            get { return m_RetDialogResult; }
            set { m_RetDialogResult = value; }
        }

        public bool HideInsteadClose
        {
            get
            {
                return m_HideInsteadClose;
            }
            set
            {
                m_HideInsteadClose = value;
            }
        }

        public bool SendAnswerToServerSelf
        {
            get
            {
                return m_SendAnswerToServerSelf;
            }
            set
            {
                m_SendAnswerToServerSelf = value;
            }
        }

        public bool Disposing
        {
            get
            {
                return m_Disposing;
            }
            set
            {
                m_Disposing = value;
            }
        }

        public string Comment
        {
            get
            {
                return formInfo.Comment;
            }
        }

        public bool ShowSwitch
        {
            get
            {
                return Switch.Visible;
            }
            set
            {
                Switch.Visible = value;
            }
        }

        public bool SwitchEnabled
        {
            get
            {
                return Switch.Enabled;
            }
            set
            {
                Switch.Enabled = value;
            }
        }

        public Guid TaskId
        {
            get
            {
                return Switch.TaskId;
            }
            set
            {
                Switch.TaskId = value;
            }
        }

        public bool NextButtonEnabled
        {
            set
            {
                btNext.Enabled = value;
            }
            get
            {
                return btNext.Enabled;
            }
        }

        public bool SaveBounds
        {
            get
            {
                return m_SaveBounds;
            }
            set
            {
                m_SaveBounds = value;
            }
        }

        public int InfoWidth
        {
            set
            {
                formInfo.Width = value;
            }
        }

        public void SetPhoneControl(Control ctrl)
        {
            formInfo.SetPhoneControl(ctrl);
        }

        /// <summary>
        /// Applies one show command: it stores the id, sets which buttons are available, fills the
        /// info panel and sets the header caption from TextDirection. Exceptions are logged, and
        /// the form keeps whatever parts were already applied.
        /// </summary>
        public virtual void PrepareShow(CShowCardCommandParams CommandParams)
        {
            try
            {
                m_IdShow = CommandParams.IdShow;
                m_Answer.IdShow = m_IdShow;

                ArrayList values = CommandParams.TextClientArray;
                string direction = CommandParams.TextDirection;
                string comment = CommandParams.Comment;
                byte[] ext_params = CommandParams.ExtParam;
                bool allow_stop = CommandParams.AllowStop;
                bool show_switch = CommandParams.ShowSwitch;
                int back_mode = CommandParams.BackMode;
                b_SaveIfBack = CommandParams.SaveIfBack;

                Switch.Visible = show_switch;

                // Each chained assignment sets both the control and the matching flag, so the
                // Public* commands agree with the visible buttons. Next is always re-enabled here.
                b_Next = btNext.Enabled = true;
                b_Stop = btStop.Enabled = allow_stop;
                // Back is offered only for back_mode > 0. For example, back_mode 0 hides Prev and
                // makes PublicPrev return false.
                b_Prev = btPrev.Visible = (back_mode > 0);

                ClientStatic.Log("DlgForm is preparing to show");

                SetInfoField(values, comment);
                Tab.Caption = direction;
            }
            catch (Exception e)
            {
                ClientStatic.Log(e);
            }
        }

        /// <summary>
        /// Default returns null. Subclasses return their collected values.
        /// </summary>
        public virtual object GetUserValues()
        {
            return null;
        }

        private void btShow_Click(object sender, EventArgs e)
        {
            formInfo.Show();
            btShow.Visible = false;
            splitter1.Show();
            m_bShowVisible = false;
            PanelButtons.Invalidate();
        }

        private void PanelButtons_Paint(object sender, PaintEventArgs e)
        {
            string m = CGraphic.GetStatusCopyrightText();

            Graphics grPanel = Graphics.FromHwnd(PanelButtons.Handle);
            grPanel.TextRenderingHint = CGraphic.TextRenderingHint;

            System.Drawing.StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Far;

            System.Drawing.Font font = CGraphic.GetFont(6.5f);
            SizeF sizeMess = grPanel.MeasureString(m, font, 300, stringFormat);

            if ((!m_bShowVisible && sizeMess.Width + 6 + 10 < btPrev.Left) || (m_bShowVisible && sizeMess.Width + 6 + 168 + 40 + 10 < btPrev.Left))
            {
                RectangleF rectLabel;
                if (!m_bShowVisible)
                {
                    rectLabel = new RectangleF(6, btPrev.Bottom - (sizeMess.Height + 1), sizeMess.Width, sizeMess.Height + 1);
                }
                else
                {
                    rectLabel = new RectangleF(214, btPrev.Bottom - (sizeMess.Height + 1), sizeMess.Width, sizeMess.Height + 1);
                }

                // The rectangle is filled with the panel colour before drawing, so text from an
                // earlier paint at the same spot is covered.
                Brush labelBrush = new System.Drawing.SolidBrush(PanelButtons.BackColor);
                grPanel.FillRectangle(labelBrush, rectLabel);
                grPanel.DrawString(m, font, Brushes.DimGray, rectLabel, stringFormat);
                labelBrush.Dispose();
            }
            stringFormat.Dispose();
            font.Dispose();
            grPanel.Dispose();
        }

        private void splitter1_Paint(object sender, PaintEventArgs e)
        {
            // The top band, as tall as the Tab header, is painted in the header colour so the
            // splitter blends with the header strip. Below it, the splitter's own colour is used.
            Brush headerBrush = new System.Drawing.SolidBrush(ClientColors.c_HeaderBack);
            RectangleF rect = new RectangleF(0, 0, e.ClipRectangle.Width, this.Tab.Height);
            e.Graphics.FillRectangle(headerBrush, rect);
            headerBrush.Dispose();

            rect = (RectangleF)(new Rectangle(0, this.Tab.Height, e.ClipRectangle.Width, e.ClipRectangle.Height - this.Tab.Height));
            Brush splitterBrush = new System.Drawing.SolidBrush(this.splitter1.BackColor);
            e.Graphics.FillRectangle(splitterBrush, rect);
            splitterBrush.Dispose();
        }

        private void lanvariaBevel1_Paint(object sender, PaintEventArgs e)
        {
            Rectangle r1 = new Rectangle(0, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);
            e.Graphics.FillRectangle(Brushes.White, r1);
        }

        private void FormPreview_Closing(object sender, CancelEventArgs e)
        {
            // During session end, the close goes ahead with no answer and no logging.
            if (ClientStatic.SessionEnding)
            {
                return;
            }
            ClientStatic.Log("DlgForm is closing");

            if (m_Disposing)
            {
                return;
            }
            // Cancelling turns this close into a hide. The code below still runs, so a close with
            // no result is still answered as Next.
            if (m_HideInsteadClose)
            {
                e.Cancel = true;
            }
            if (m_SendAnswerToServerSelf)
            {
                SetPhoneControl(null);
            }

            // NextAction, PrevAction and StopAction set DialogResult before they hide or close. So
            // only a close with no result yet, such as one started from outside, is answered as
            // Next.
            if (DialogResult == DialogResult.None)
            {
                btNext_Click(sender, null);
            }
        }

        private void Tab_DoubleClick(object sender, EventArgs e)
        {
            Maximize();
        }

        private void FormPreview_SizeChanged(object sender, EventArgs e)
        {
            if (!m_SaveBounds)
            {
                return;
            }

            if (!this.Visible)
            {
                return;
            }

            // The size is saved only when the form overlaps the virtual screen and is larger than
            // 400x300. This keeps odd sizes, such as off-screen or collapsed ones, out of the
            // saved values.
            if (SystemInformation.VirtualScreen.IntersectsWith(this.Bounds) && this.Width > 400 && this.Height > 300)
            {
                ClientStatic.Registry_Set("DialogForm_width", this.Width);
                ClientStatic.Registry_Set("DialogForm_height", this.Height);
            }
        }

        private void FormPreview_LocationChanged(object sender, EventArgs e)
        {
            if (!m_SaveBounds)
            {
                return;
            }

            // Minimized positions are not saved.
            if (!this.Visible || this.WindowState == FormWindowState.Minimized)
            {
                return;
            }

            if (SystemInformation.VirtualScreen.IntersectsWith(this.Bounds))
            {
                ClientStatic.Registry_Set("DialogForm_left", this.Left);
                ClientStatic.Registry_Set("DialogForm_top", this.Top);
            }
        }

        private void formInfo_SizeChanged(object sender, EventArgs e)
        {
            if (!m_SaveBounds)
            {
                return;
            }

            if (!this.Visible)
            {
                return;
            }

            // A zero width is skipped, so a collapsed info panel does not replace the stored
            // width.
            if (formInfo.Width > 0)
            {
                ClientStatic.Registry_Set("DialogForm_infowidth", formInfo.Width);
            }
        }

        private void FormPreview_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter acts as Next when Next is enabled. The form sees the key first because
            // KeyPreview is set in InitializeComponent.
            if (e.KeyCode == Keys.Return && e.Control && btNext.Enabled)
            {
                btNext_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Empty here. Subclasses override it to handle the wheel messages forwarded by WndProc.
        /// </summary>
        protected override void MouseWheelDetected(object sender, MouseEventArgs e)
        {
        }

        protected virtual object GetResultInfo()
        {
            return null;
        }

        /// <summary>
        /// Called by CloseSelf and HideSelf, after the answer is sent, only when the form sends its
        /// own answer.
        /// </summary>
        public virtual void CloseInnerObject()
        {
        }        

        /// <summary>
        /// Stores the subclass's result in ExtInfo. GetResultInfo returns null by default.
        /// </summary>
        protected virtual void GetInputValues()
        {
            m_Answer.ExtInfo = GetResultInfo();
        }

        /// <summary>
        /// Builds a Next answer: the info-panel comment and the subclass's input. OK goes into both
        /// DialogResult and RetDialogResult, then the form hides or closes according to
        /// HideInsteadClose. Errors are logged and the form stays open.
        /// </summary>
        protected virtual void NextAction()
        {
            try
            {
                m_Answer.Reaction = EOperatorReaction.Next;
                m_Answer.CardType = ECardAnswerType.Ext; //Чтоб определять потом, ответ от нас или нет
                m_Answer.Comment = formInfo.Comment;
                m_Answer.ExtraType = 0;
                GetInputValues();
                DialogResult = DialogResult.OK;
                m_RetDialogResult = DialogResult.OK;
                if (m_HideInsteadClose)
                {
                    HideSelf();
                }
                else
                {
                    CloseSelf();
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        private void btNext_Click(object sender, EventArgs e)
        {
            ClientStatic.Log("DlgForm. NEXT BTN CLICK");
            NextAction();
        }

        /// <summary>
        /// Builds a Prev answer with result Retry. ExtInfo is cleared first, so input is kept only
        /// when the command asked for SaveIfBack.
        /// </summary>
        protected virtual void PrevAction()
        {
            try
            {
                m_Answer.Reaction = EOperatorReaction.Prev;
                m_Answer.CardType = ECardAnswerType.Ext; //Чтоб определять потом, ответ от нас или нет
                m_Answer.Comment = formInfo.Comment;
                m_Answer.ExtraType = 0;
                m_Answer.ExtInfo = null;
                if (b_SaveIfBack)
                {
                    GetInputValues();
                }
                DialogResult = DialogResult.Retry;
                m_RetDialogResult = DialogResult.Retry;

                if (m_HideInsteadClose)
                {
                    HideSelf();
                }
                else
                {
                    CloseSelf();
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        private void btPrev_Click(object sender, EventArgs e)
        {
            ClientStatic.Log("DlgForm. PREV BTN CLICK");
            PrevAction();
        }

        /// <summary>
        /// Builds a Stop answer with result Abort. The comment and ExtInfo are cleared, so nothing
        /// entered on the form is sent back.
        /// </summary>
        protected virtual void StopAction()
        {
            try
            {
                m_Answer.Reaction = EOperatorReaction.Stop;
                m_Answer.CardType = ECardAnswerType.Ext; //Чтоб определять потом, ответ от нас или нет
                m_Answer.Comment = string.Empty;
                m_Answer.ExtraType = 0;
                m_Answer.ExtInfo = null;
                DialogResult = DialogResult.Abort;
                m_RetDialogResult = DialogResult.Abort;

                if (m_HideInsteadClose)
                {
                    HideSelf();
                }
                else
                {
                    CloseSelf();
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        private void btStop_Click(object sender, EventArgs e)
        {
            ClientStatic.Log("DlgForm. STOP BTN CLICK");
            StopAction();
        }

        /// <summary>
        /// The header cross always gives an answer: Next when it is enabled, otherwise Stop.
        /// </summary>
        private void Tab_OnCrossClicked(object sender, EventArgs e)
        {
            ClientStatic.Log("DlgForm. CROSS CLICK");
            if (btNext.Enabled)
            {
                NextAction();
            }
            else
            {
                StopAction();
            }
        }

        /// <summary>
        /// Command entry points for use from outside the form. Each one returns true only when its
        /// action ran, and false when the matching control or flag did not allow it.
        /// </summary>
        public bool PublicNext()
        {
            if (btNext.Enabled)
            {
                ClientStatic.Log("DlgForm. FORWARD BTN COMMAND");
                NextAction();
                return true;
            }

            ClientStatic.Log("DlgForm. FORWARD BTN COMMAND SKIPPED");
            return false;
        }

        public bool PublicStop()
        {
            if (b_Stop)
            {
                ClientStatic.Log("DlgForm. STOP BTN COMMAND");
                StopAction();
                return true;
            }

            ClientStatic.Log("DlgForm. STOP BTN COMMAND SKIPPED");
            return false;
        }

        public bool PublicPrev()
        {
            if (b_Prev)
            {
                ClientStatic.Log("DlgForm. BACKWARD BTN COMMAND");
                PrevAction();
                return true;
            }

            ClientStatic.Log("DlgForm. BACKWARD BTN COMMAND SKIPPED");
            return false;
        }

        /// <summary>
        /// Passes the rows and the comment straight to the info panel. Each row is an object[] pair
        /// of header and value, as DemoConstruction shows.
        /// </summary>
        protected void SetInfoField(ArrayList values, string comment)
        {
            formInfo.AbonentInfo = values;
            formInfo.Comment = comment;
        }

        /// <summary>
        /// When the form sends its own answer, it sends m_Answer through ClientStatic.CP and
        /// releases the inner object before closing. Otherwise the caller must read Answer after
        /// the form closes.
        /// </summary>
        protected void CloseSelf()
        {
            if (m_SendAnswerToServerSelf)
            {
                ClientStatic.Log("Operator set answer (common result 1)");
                ClientStatic.CP.Card_Client_SetOperatorAnswer(m_Answer);
                ClientStatic.LogCommon("odf", "Closing plugin form h=" + Handle.ToString() + ", id=" + m_IdShow.ToString());

                CloseInnerObject();
            }
            Close();
        }

        /// <summary>
        /// Same as CloseSelf, but it hides the form, so the same instance can be prepared and shown
        /// again.
        /// </summary>
        protected void HideSelf()
        {
            if (m_SendAnswerToServerSelf)
            {
                ClientStatic.Log("Operator set answer (common result 2)");
                ClientStatic.CP.Card_Client_SetOperatorAnswer(m_Answer);
                ClientStatic.LogCommon("odf", "Hiding plugin form h=" + Handle.ToString() + ", id=" + m_IdShow.ToString());

                CloseInnerObject();
            }
            Hide();
        }

        public void Maximize()
        {
            this.ShouldMaximize();
        }
        public bool ButtonShowVisible
        {
            set
            {
                m_bShowVisible = value;
                btShow.Visible = value;
                splitter1.Hide();
                PanelButtons.Invalidate();
            }
        }
    }
}
