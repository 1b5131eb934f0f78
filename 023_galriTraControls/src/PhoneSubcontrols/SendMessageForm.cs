/*
 * Provides a reusable popup dialog that collects either an SMS (number, text, optional
 * transliteration) or an e-mail (addresses, subject, body, attached files) and reports the result
 * through OnButtonClicked. A caller calls Prepare with the document type, which clears earlier
 * input and switches panels and form size, may then set Address, and shows the form with Show or
 * StartAppear. On OK the editors are copied into the m_ fields that the read-only properties
 * expose. Closing is turned into hiding, so one instance is reused. A timer state machine fades
 * the form in and out by stepping Opacity, and the attachments live in one ArrayList that is also
 * the grid's data source.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;
using lanvaria.UI;
using static galriTra.Controls.OGrid2;

namespace galriTra.Controls.PhoneSubcontrols
{

    public class SendMessageForm : PropertyForm
    {
        /// <summary>
        /// P/Invoke declarations for User32 window functions; Show uses ShowWindow to display the
        /// form without activating it.
        /// </summary>
        class User32
        {
            [DllImport("User32.dll")]
            public static extern IntPtr GetDC(IntPtr hWnd);

            [DllImport("User32.dll")]
            public static extern int GetWindowLong(IntPtr hWnd, int dwStyle);

            [DllImport("User32.dll")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("User32.dll")]
            public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

            [DllImport("User32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        }

        /// <summary>
        /// Win32 style, message and show-command constants for use with the User32 calls.
        /// </summary>
        class WinUser
        {
            public const int WS_EX_LAYERED = 0x00080000;
            public const int WS_EX_TRANSPARENT = 0x00000020;
            public const int WS_EX_TOPMOST = 0x00000008;
            public const int SW_SHOWNA = 8;
            public const int ULW_COLORKEY = 0x00000001;
            public const int ULW_ALPHA = 0x00000002;
            public const int ULW_OPAQUE = 0x00000004;
            public const int GWL_EXSTYLE = (-20);
            public const int GWL_STYLE = (-16);
            public const int WM_ACTIVATEAPP = 0x001C;
            public const int WM_CAPTURECHANGED = 0x0215;
            public const int WM_NCCALCSIZE = 0x83;
            public const int WM_MOUSEACTIVATE = 33;
            public const int MA_NOACTIVATE = 3;
            public const int WVR_ALIGNTOP = 0x0010;
            public const int WVR_ALIGNLEFT = 0x0020;
            public const int WVR_ALIGNBOTTOM = 0x0040;
            public const int WVR_ALIGNRIGHT = 0x0080;
        }

        /// <summary>
        /// One attached file row: the full path identifies it, the name is shown in the grid, and
        /// the byte size feeds the size column.
        /// </summary>
        class CAttach : IComparable
        {
            public int FileSize = 0;
            public string FileName = "";
            public string FilePath = "";

            public CAttach()
            {
            }

            /// <summary>
            /// FileName is the last path segment; FileSize stays 0 when the file does not exist at
            /// construction time, and the size is cast to int.
            /// </summary>
            public CAttach(string path)
            {
                FilePath = path;
                FileName = Path.GetFileName(path);
                if (File.Exists(path))
                    FileSize = (int)FileOperator.GetFileSize(path);
            }

            /// <summary>
            /// Two attachments are equal when their paths match ignoring case, and an attachment
            /// also equals a plain string holding its path in any case.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (obj is CAttach)
                    return FilePath.ToLower().Equals((obj as CAttach).FilePath.ToLower());
                else if (obj is string)
                    return FilePath.ToLower().Equals(obj.ToString().ToLower());
                else
                    return false;
            }

            public override string ToString()
            {
                return FileName;
            }

            /// <summary>
            /// Orders by lowercased file name; null sorts before this item and any object that is
            /// not a CAttach sorts after it.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj == null) return 1;
                if (obj is CAttach)
                    return FileName.ToLower().CompareTo((obj as CAttach).FileName.ToLower());
                else
                    return -1;
            }
        }

        #region [ Event declaration ]

        /// <summary>
        /// Raised with null event args after both OK and Cancel; handlers read DialogResult,
        /// IsSelected and the properties to learn the outcome.
        /// </summary>
        public event EventHandler OnButtonClicked;

        #endregion

        #region [ Initial Part ]

        /// <summary>
        /// Color group that the constructor applies to the tab, buttons, editors and grid.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Yellow;
        /// <summary>
        /// Prefix prepended to the language keys passed to Lang.Get.
        /// </summary>
        private string m_LangPref = "cli.modules.phone.";
        private string m_HeaderSms = "#Отправка SMS-сообщения";
        private string m_HeaderEmail = "#Отправка E-mail";
        private Size m_DefaultFormSize = PropertyDefaultSize;
        private int m_EnlargedFormWidth = 450;
        private int m_MaxFormHeight = 300;
        private bool m_IsResized = false;
        /// <summary>
        /// Current mode; it decides which editor the Address setter writes and which editors
        /// BtnOk_Click reads.
        /// </summary>
        private ESendDocType m_DocType = ESendDocType.Sms;
        private Guid m_IdSession = Guid.Empty;
        /// <summary>
        /// m_Address, m_Subject and m_Body hold the committed values: Prepare clears them and
        /// BtnOk_Click fills them from the editors.
        /// </summary>
        private string m_Body = "";
        private string m_Address = "";
        private string m_Subject = "";
        /// <summary>
        /// CAttach items in the order added; the same list is bound as the grid's DataSource, so a
        /// data source row index removes the matching file.
        /// </summary>
        private ArrayList m_Attaches = new ArrayList();
        /// <summary>
        /// Fallback control that TimerFunc uses to marshal ticks onto the UI thread while this form
        /// has no handle yet.
        /// </summary>
        private Control m_ParentControl;

        #endregion

        #region [ Fields ]
        
        private System.ComponentModel.Container components = null;
        private Panel pnlSms;
        private Panel pnlEmail;
        private lanvariaLabel lblNum;
        private lanvariaLabel lblText;
        private lanvariaLabel lblStat;
        private lanvariaTextEdit2 txtNumSms;
        private OMultilineEditor txtTextSms;
        private lanvariaCheckBox cbTrans;
        private lanvariaLabel lblAddress;
        private lanvariaLabel lblSubject;
        private lanvariaLabel lblBody;
        private lanvariaLabel lblHintEmail;
        private lanvariaTextEdit2 txtAddress;
        private lanvariaTextEdit2 txtSubject;
        private OMultilineEditor txtBody;
        private lanvariaButton btnAttach;
        private lanvariaGridUI gridTable;
        /// <summary>
        /// colPath is hidden but serves as the lookup key in SetSelected; colRemove shows drawn
        /// link text rather than data.
        /// </summary>
        private CDataColumn colPath;
        private CDataColumn colName;
        private CDataColumn colSize;
        private CDataColumn colRemove;

        #endregion

        #region [ Animation ]

        private MethodInvokerSimple m_TimerInvoker;
        private EventHandler m_TimerInvokerWnd;
        /// <summary>
        /// Opacity limits in percent: appearing stops at 100 and jiggling swings between 85 and
        /// 100.
        /// </summary>
        private const int maxopacity = 100;
        private const int jiggleopacity = 85;
        /// <summary>
        /// Animation phase read by OpacityTimer_Tick: 1 appears, 2 holds or jiggles at full
        /// opacity, 3 fades out, and any other value stops the timer.
        /// </summary>
        private int timerpart = 0;
        /// <summary>
        /// Opacity change per tick in percent: 5 while appearing or fading, 2 while jiggling.
        /// </summary>
        private int step = 5;
        /// <summary>
        /// Phase durations given to StartAppear; each is divided into timer intervals for the
        /// appear, jiggle and fade phases.
        /// </summary>
        private double timeA = 0;
        private double timeB = 0;
        private double timeC = 0;
        /// <summary>
        /// jiggle selects whether phase 2 keeps oscillating; jigglepart is 0 while dimming and 1
        /// while brightening.
        /// </summary>
        private bool jiggle = false;
        private int jigglepart = 0;

        #endregion

        #region [ Transliteration ]

        /// <summary>
        /// Transliteration rules as two-element string arrays {FROM, TO}, both uppercased, applied
        /// in load order by MakeTranslit.
        /// </summary>
        private ArrayList m_TranslitRules = new ArrayList();

        #endregion

        #region [ TreeForm creator ]

        /// <summary>
        /// The designer controls must exist before the grid columns and texts are set, so
        /// InitializeComponent runs first. When the parent is a Form it becomes Owner, which keeps
        /// this popup above it.
        /// </summary>
        public SendMessageForm(Control parent) : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            InitializeGridControl();

            SetLanguage();
            LoadTranslit();
            UpdateSizes();

            m_TimerInvoker = new MethodInvokerSimple(TimerFunc);
            m_TimerInvokerWnd = new EventHandler(OpacityTimer_Tick);

            m_ParentControl = parent;
            if (parent is Form)
                this.Owner = parent as Form;

            // Overrides the designer colors so the themed controls all use m_ColorGroup.
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            BtnOk.UseColorGroup = true;
            BtnOk.ColorGroup = m_ColorGroup;
            BtnCancel.UseColorGroup = true;
            BtnCancel.ColorGroup = m_ColorGroup;

            txtNumSms.UseColorGroup = true;
            txtNumSms.ColorGroup = m_ColorGroup;
            txtTextSms.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            txtAddress.UseColorGroup = true;
            txtAddress.ColorGroup = m_ColorGroup;
            txtSubject.UseColorGroup = true;
            txtSubject.ColorGroup = m_ColorGroup;
            txtBody.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            btnAttach.UseColorGroup = true;
            btnAttach.ColorGroup = m_ColorGroup;
            lblHintEmail.ForeColor = ClientColors.c_LightTextColor;

            lblStat.ForeColor = ClientColors.c_LightTextColor;

            gridTable.ColorGroup = m_ColorGroup;
            gridTable.SelectColor = Color.White;
            gridTable.HoverColor = Color.White;
        }

        /// <summary>
        /// Defines the attachment grid: FieldName binds colPath, colName and colSize to CAttach
        /// members, while colRemove names a field CAttach lacks and is painted by
        /// gridTable_CustomDrawCell. HeaderHeight 0 hides the header row.
        /// </summary>
        private void InitializeGridControl()
        {
            colPath = new CDataColumn();
            colPath.Caption =  "#Путь";
            colPath.FieldName = "FilePath";
            colPath.Name = "colPath";
            colPath.Visible = false;

            colName = new CDataColumn();
            colName.Caption = "#Имя";
            colName.FieldName = "FileName";
            colName.Name = "colName";
            colName.AllowSort = false;
            colName.Visible = true;
            colName.Width = 274;

            colSize = new CDataColumn();
            colSize.Caption = "#Размер, КБ";
            colSize.FieldName = "FileSize";
            colSize.Name = "colSize";
            colSize.AllowSort = false;
            colSize.Visible = true;
            colSize.Width = 65;

            colRemove = new CDataColumn();
            colRemove.Caption = "#Удалить";
            colRemove.FieldName = "remove";
            colRemove.Name = "colRemove";
            colRemove.AllowSort = false;
            colRemove.Visible = true;
            colRemove.Width = 65;

            gridTable.AllowSort = false;
            gridTable.Columns = new CDataColumn[] { colPath, colName, colSize, colRemove };
            gridTable.ResetSort();
            gridTable.BorderWidth = 0;
            gridTable.BorderColor = Color.White;
            gridTable.HeaderHeight = 0;
            // The handlers are wired here because they compare against the column objects created
            // in this method.
            gridTable.FocusedRowChanged +=new FocusedRowChangedEventHandler(gridTable_SelectedIndexChanged);
            gridTable.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(gridTable_CustomColumnDisplayText);
            gridTable.DoubleClick += new EventHandler(gridTable_DoubleClick);
            gridTable.Click += new EventHandler(gridTable_Click);
            gridTable.CustomDrawCell += new CustomDrawHandler(gridTable_CustomDrawCell);
        }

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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStat = new lanvariaLabel();
            this.pnlSms = new Panel();
            this.cbTrans = new lanvariaCheckBox();
            this.txtNumSms = new lanvariaTextEdit2();
            this.txtTextSms = new OMultilineEditor();
            this.lblNum = new lanvariaLabel();
            this.lblText= new lanvariaLabel();
            this.pnlEmail = new Panel();
            this.gridTable = new lanvariaGridUI();
            this.btnAttach = new lanvariaButton();
            this.lblAddress = new lanvariaLabel();
            this.lblBody = new lanvariaLabel();
            this.lblSubject= new lanvariaLabel();
            this.txtAddress = new lanvariaTextEdit2();
            this.txtBody = new OMultilineEditor();
            this.txtSubject = new lanvariaTextEdit2();
            this.lblHintEmail = new lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.pnlSms.SuspendLayout();
            this.pnlEmail.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(678, 50);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(448, 456);
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(560, 456);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(40, 440);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(588, 1);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.pnlEmail);
            this.MainPanel.Controls.Add(this.pnlSms);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(678, 382);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Controls.Add(this.lblStat);
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(678, 494);
            this.FormPanelMain.Controls.SetChildIndex(this.lblStat,0);
            this.FormPanelMain.Controls.SetChildIndex(this.Tab, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.BtnOk, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.BtnCancel, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.BVL, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.MainPanel, 0);
            // 
            // lblStat
            // 
            this.lblStat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStat.AutoSize = true;
            this.lblStat.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblStat.Location = new System.Drawing.Point(16, 464);
            this.lblStat.Name = "lblStat";
            this.lblStat.Size = new System.Drawing.Size(107, 16);
            this.lblStat.TabIndex = 0;
            this.lblStat.Text = "#Длина сообщения";
            // 
            // pnlSms
            // 
            this.pnlSms.Controls.Add(this.cbTrans);
            this.pnlSms.Controls.Add(this.txtNumSms);
            this.pnlSms.Controls.Add(this.txtTextSms);
            this.pnlSms.Controls.Add(this.lblNum);
            this.pnlSms.Controls.Add(this.lblText);
            this.pnlSms.Location = new System.Drawing.Point(0, 0);
            this.pnlSms.Name = "pnlSms";
            this.pnlSms.Size = new System.Drawing.Size(600, 184);
            this.pnlSms.TabIndex = 3;
            // 
            // cbTrans
            // 
            this.cbTrans.ArrowsColor = Color.FromArgb(23, 108, 167);
            this.cbTrans.BlockCheckBoxes = false;
            this.cbTrans.CheckByRow = false;
            this.cbTrans.ColorGroup = EColorGroup.Yellow;
            this.cbTrans.DisabledBackColor = Color.FromArgb(248, 249, 250);
            this.cbTrans.DisabledColor = Color.FromArgb(248, 249, 250);
            this.cbTrans.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbTrans.Gray = false;
            this.cbTrans.GrayColor = Color.FromArgb(234, 238, 242);
            this.cbTrans.GrayText = "";
            this.cbTrans.LeftMargin = 3;
            this.cbTrans.Location = new System.Drawing.Point(125, 155);
            this.cbTrans.MarkColor = Color.FromArgb(120, 133, 144);
            this.cbTrans.Name = "cbTrans";
            this.cbTrans.NotCheckedColor = Color.FromArgb(170, 170, 170);
            this.cbTrans.RectColor = Color.FromArgb(120, 133, 144);
            this.cbTrans.RectSize = 15;
            this.cbTrans.SelColor = Color.FromArgb(185, 197, 207);
            this.cbTrans.Selected = false;
            this.cbTrans.ShowUpDown = false;
            this.cbTrans.Size = new System.Drawing.Size(312, 24);
            this.cbTrans.TabIndex = 7;
            this.cbTrans.Text = "#Транслитировать";
            this.cbTrans.TopMargin = 3;
            this.cbTrans.WordWrap = false;
            this.cbTrans.CheckedChanged += new EventHandler(cbTrans_CheckedChanged);
            // 
            // txtNumSms
            // 
            this.txtNumSms.AutoSize = false;
            this.txtNumSms.ColorGroup = EColorGroup.Green;
            this.txtNumSms.EditValue = "";
            this.txtNumSms.ForeColor = Color.Black;
            this.txtNumSms.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtNumSms.Location = new System.Drawing.Point(128, 21);
            this.txtNumSms.MainColor = Color.Empty;
            this.txtNumSms.Name = "txtNumSms";
            this.txtNumSms.SelectionLength = 0;
            this.txtNumSms.SelectionStart = 0;
            this.txtNumSms.Size = new System.Drawing.Size(168, 20);
            this.txtNumSms.TabIndex = 6;
            this.txtNumSms.UseColorGroup = false;
            // 
            // txtTextSms
            // 
            this.txtTextSms.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTextSms.DisabledBackColor = Color.White;
            this.txtTextSms.DisabledBorderColor = Color.Black;
            this.txtTextSms.Keywords = null;
            this.txtTextSms.LineHeight = 16;
            this.txtTextSms.Location = new System.Drawing.Point(128, 53);
            this.txtTextSms.MultilineText = "";
            this.txtTextSms.Name = "txtTextSms";
            this.txtTextSms.SelectionLength = 0;
            this.txtTextSms.SelectionStart = 0;
            this.txtTextSms.Size = new System.Drawing.Size(448, 96);
            this.txtTextSms.TabIndex = 5;
            this.txtTextSms.EditValueChanged+=new EventHandler(txtTextSms_EditValueChanged);
            // 
            // lblNum
            // 
            this.lblNum.AutoSize = true;
            this.lblNum.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblNum.Location = new System.Drawing.Point(16, 24);
            this.lblNum.Name = "lblNum";
            this.lblNum.Size = new System.Drawing.Size(101, 16);
            this.lblNum.TabIndex = 3;
            this.lblNum.Text = "#Номер абонента:";
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblText.Location = new System.Drawing.Point(16, 56);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(105, 16);
            this.lblText.TabIndex = 4;
            this.lblText.Text = "#Текст сообщения:";
            // 
            // pnlEmail
            // 
            this.pnlEmail.Controls.Add(this.gridTable);
            this.pnlEmail.Controls.Add(this.btnAttach);
            this.pnlEmail.Controls.Add(this.lblAddress);
            this.pnlEmail.Controls.Add(this.lblBody);
            this.pnlEmail.Controls.Add(this.lblSubject);
            this.pnlEmail.Controls.Add(this.txtAddress);
            this.pnlEmail.Controls.Add(this.txtBody);
            this.pnlEmail.Controls.Add(this.txtSubject);
            this.pnlEmail.Controls.Add(this.lblHintEmail);
            this.pnlEmail.Location = new System.Drawing.Point(0, 0);
            this.pnlEmail.Name = "pnlEmail";
            this.pnlEmail.Size = new System.Drawing.Size(678, 376);
            this.pnlEmail.TabIndex = 4;
            // 
            // gridTable
            // 
            this.gridTable.AllowSort = true;
            this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridTable.BackColor = Color.White;
            this.gridTable.BorderColor = Color.FromArgb(152, 192, 109);
            this.gridTable.BorderWidth = 1;
            this.gridTable.ColorGroup = EColorGroup.Green;
            this.gridTable.Columns = new OGrid2.CDataColumn[0];
            this.gridTable.DataSource = null;
            this.gridTable.HeaderColor = Color.FromArgb(15, 152, 192, 109);
            this.gridTable.HeaderHeight = 22;
            this.gridTable.HighLightColor = Color.FromArgb(248, 251, 245);
            this.gridTable.HoverColor = Color.FromArgb(40, 152, 192, 109);
            this.gridTable.LoadColumnWidthFromRegistry = true;
            this.gridTable.Location = new System.Drawing.Point(152, 324);
            this.gridTable.MultiSelect = false;
            this.gridTable.Name = "gridTable";
            this.gridTable.SelectColor = Color.FromArgb(229, 239, 218);
            this.gridTable.Size = new System.Drawing.Size(502, 50);
            this.gridTable.SplitterColor = Color.FromArgb(0, 0, 0, 0);
            this.gridTable.TabIndex = 23;
            this.gridTable.TopPixel = 0;
            this.gridTable.TopRowIndex = 0;
            // 
            // btnAttach
            // 
            this.btnAttach.BackColor2 = Color.FromArgb(250, 240, 220);
            this.btnAttach.BackColor3 = Color.FromArgb(230, 220, 200);
            this.btnAttach.BackColorPressedBorder = Color.Empty;
            this.btnAttach.BackColorPressedBottom = Color.Empty;
            this.btnAttach.BackColorPressedTop = Color.Empty;
            this.btnAttach.BorderColor = Color.FromArgb(152, 192, 109);
            this.btnAttach.ColorGroup = EColorGroup.Green;
            this.btnAttach.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAttach.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.btnAttach.Image = null;
            this.btnAttach.Location = new System.Drawing.Point(152, 296);
            this.btnAttach.Name = "btnAttach";
            this.btnAttach.ShowFocusRect = true;
            this.btnAttach.Size = new System.Drawing.Size(128, 23);
            this.btnAttach.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnAttach.TabIndex = 13;
            this.btnAttach.Text = "#Прикрепить файлы";
            this.btnAttach.UseColorGroup = false;
            this.btnAttach.Click+=new EventHandler(btnAttach_Click);
            // 
            // lblAddress
            // 
            this.lblAddress.AutoSize = true;
            this.lblAddress.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblAddress.Location = new System.Drawing.Point(24, 24);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(110, 16);
            this.lblAddress.TabIndex = 3;
            this.lblAddress.Text = "#Адрес получателя:";
            // 
            // lblBody
            // 
            this.lblBody.AutoSize = true;
            this.lblBody.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblBody.Location = new System.Drawing.Point(24, 104);
            this.lblBody.Name = "lblBody";
            this.lblBody.Size = new System.Drawing.Size(105, 16);
            this.lblBody.TabIndex = 4;
            this.lblBody.Text = "#Текст сообщения:";
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblSubject.Location = new System.Drawing.Point(24, 72);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(41, 16);
            this.lblSubject.TabIndex = 3;
            this.lblSubject.Text = "#Тема:";
            // 
            // txtAddress
            // 
            this.txtAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAddress.AutoSize = false;
            this.txtAddress.ColorGroup = EColorGroup.Green;
            this.txtAddress.EditValue = "";
            this.txtAddress.ForeColor = Color.Black;
            this.txtAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtAddress.Location = new System.Drawing.Point(152, 21);
            this.txtAddress.MainColor = Color.Empty;
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.SelectionLength = 0;
            this.txtAddress.SelectionStart = 0;
            this.txtAddress.Size = new System.Drawing.Size(502, 20);
            this.txtAddress.TabIndex = 10;
            this.txtAddress.UseColorGroup = false;
            // 
            // txtBody
            // 
            this.txtBody.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBody.DisabledBackColor = Color.White;
            this.txtBody.DisabledBorderColor = Color.Black;
            this.txtBody.Keywords = null;
            this.txtBody.LineHeight = 16;
            this.txtBody.Location = new System.Drawing.Point(152, 101);
            this.txtBody.MultilineText = "";
            this.txtBody.Name = "txtBody";
            this.txtBody.SelectionLength = 0;
            this.txtBody.SelectionStart = 0;
            this.txtBody.Size = new System.Drawing.Size(502, 187);
            this.txtBody.TabIndex = 12;
            // 
            // txtSubject
            // 
            this.txtSubject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSubject.AutoSize = false;
            this.txtSubject.ColorGroup = EColorGroup.Green;
            this.txtSubject.EditValue = "";
            this.txtSubject.ForeColor = Color.Black;
            this.txtSubject.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtSubject.Location = new System.Drawing.Point(152, 69);
            this.txtSubject.MainColor = Color.Empty;
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.SelectionLength = 0;
            this.txtSubject.SelectionStart = 0;
            this.txtSubject.Size = new System.Drawing.Size(502, 20);
            this.txtSubject.TabIndex = 11;
            this.txtSubject.UseColorGroup = false;
            // 
            // lblHintEmail
            // 
            this.lblHintEmail.AutoSize = true;
            this.lblHintEmail.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblHintEmail.Location = new System.Drawing.Point(152, 43);
            this.lblHintEmail.Name = "lblHintEmail";
            this.lblHintEmail.Size = new System.Drawing.Size(222, 16);
            this.lblHintEmail.TabIndex = 3;
            this.lblHintEmail.Text = "#можно несколько через точку с запятой";
            // 
            // SendMessageForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(678, 494);
            this.Name = "SendMessageForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            this.pnlSms.ResumeLayout(false);
            this.pnlEmail.ResumeLayout(false);
        }
        #endregion

        #endregion

        #region [ Text to Labels ]

        /// <summary>
        /// Replaces the designer texts with strings from Lang.Get. lblStat receives a format string
        /// with {0} for the length and {1} for the message count, which UpdateSmsStat later fills.
        /// </summary>
        private void SetLanguage()
        {m_HeaderSms = Lang.Get(m_LangPref + "messaging.headersms", "Отправка SMS-сообщения");
        m_HeaderEmail = Lang.Get(m_LangPref + "messaging.headeremail", "Отправка E-mail");

            lblNum.Text = Lang.Get(m_LangPref + "messaging.numlabel", "Номер абонента:");
            lblText.Text = Lang.Get(m_LangPref + "messaging.textlabel", "Текст сообщения:");
            lblStat.Text = Lang.Get(m_LangPref + "messaging.statlabel", "Длина сообщения {0} символов, {1} смс.");
            cbTrans.Text = Lang.Get(m_LangPref + "messaging.translit", "Транслитировать");

            lblAddress.Text = Lang.Get(m_LangPref + "messaging.addrlabel", "Адрес получателя:");
            lblSubject.Text = Lang.Get(m_LangPref + "messaging.subjlabel", "Тема:");
            lblBody.Text = Lang.Get(m_LangPref + "messaging.bodylabel", "Текст сообщения:");
            lblHintEmail.Text = Lang.Get(m_LangPref + "messaging.hintaddr", "можно несколько через точку с запятой");
            btnAttach.Text = Lang.Get(m_LangPref + "messaging.attachbtn", "Прикрепить файлы");

            BtnOk.Text = Lang.Get("cli.buttons.ok","ОК");
            BtnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
        }

        #endregion

        /// <summary>
        /// Shows the window with SW_SHOWNA, so it appears without taking activation from the window
        /// the user is working in; it does not go through Form.Show.
        /// </summary>
        public virtual void Show()
        {
            User32.ShowWindow(Handle, WinUser.SW_SHOWNA);
        }

        /// <summary>
        /// Closing is always canceled and the form is hidden instead, so the instance survives and
        /// can be prepared again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            StopShowing();
        }

        /// <summary>
        /// Answers WM_MOUSEACTIVATE with MA_NOACTIVATE so clicking the popup does not activate it;
        /// all other messages go to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_MOUSEACTIVATE = 0x0021;
            const int MA_NOACTIVATE = 0x0003;
            switch (m.Msg)
            {
                case WM_MOUSEACTIVATE:
                    m.Result = new IntPtr(MA_NOACTIVATE);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #region [ Properties ]

        public Guid IdSession
        {
            get
            {
                return m_IdSession;
            }
            set
            {
                m_IdSession = value;
            }
        }

        public ESendDocType DocType
        {
            get
            {
                return m_DocType;
            }
        }

        public string Body
        {
            get
            {
                return m_Body;
            }
        }

        /// <summary>
        /// The setter also writes the editor that matches the current DocType, so call it after
        /// Prepare, which clears both the field and the editors.
        /// </summary>
        public string Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;

                switch (m_DocType)
                {
                    case ESendDocType.Sms:
                        txtNumSms.Text = m_Address;
                        break;
                    case ESendDocType.Email:
                        txtAddress.Text = m_Address;
                        break;
                }
            }
        }

        public string Subject
        {
            get
            {
                return m_Subject;
            }
        }

        /// <summary>
        /// Returns the attached paths in list order as a new array; an empty list gives an empty
        /// array.
        /// </summary>
        public string[] Attach
        {
            get
            {
                string[] attaches = new string[m_Attaches.Count];
                for (int i = 0; i < m_Attaches.Count; i++)
                {
                    CAttach attach = m_Attaches[i] as CAttach;
                    attaches[i] = attach.FilePath;
                }
                return attaches;
            }
        }

        #endregion

        #region [ Preparing ]

        /// <summary>
        /// Resets the committed values, editors and attachments, then sizes the form and shows only
        /// the panel for doctype: 520 by 320 for SMS with the length label, 600 by 448 for e-mail
        /// with the grid hidden until UpdateAttaches runs. Exceptions are logged, not rethrown.
        /// </summary>
        public void Prepare(ESendDocType doctype)
        {
            try
            {
                m_Address = "";
                m_Subject = "";
                m_Body = "";
                m_Attaches.Clear();

                txtNumSms.Text = "";
                txtTextSms.MultilineText = "";

                txtAddress.Text = "";
                txtSubject.Text = "";
                txtBody.MultilineText = "";

                gridTable.Visible = false;

                m_DocType = doctype;

                switch (doctype)
                {
                    case ESendDocType.Sms:

                        this.Size = new System.Drawing.Size(520, 320);
                        m_IsResized = false;

                        // The panel is stretched to MainPanel after the form size changes, so it
                        // fills the resized area.
                        pnlSms.Bounds = new Rectangle(0, 0, MainPanel.Width, MainPanel.Height);

                        // Aligns the SMS length label with the OK button row.
                        lblStat.Top = BtnOk.Top + 5;

                        txtNumSms.Text = m_Address;

                        Tab.Caption = m_HeaderSms;

                        pnlSms.Visible = true;
                        lblStat.Visible = true;
                        pnlEmail.Visible = false;

                        break;

                    case ESendDocType.Email:

                        this.Size = new System.Drawing.Size(600, 448);
                        m_IsResized = false;

                        pnlEmail.Bounds = new Rectangle(0, 0, MainPanel.Width, MainPanel.Height);

                        txtAddress.Text = m_Address;

                        Tab.Caption = m_HeaderEmail;

                        pnlEmail.Visible = true;
                        pnlSms.Visible = false;
                        lblStat.Visible = false;

                        break;
                }

                // IsSelected stays false until OK is pressed.
                IsSelected = false;
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
            }
        }

        #endregion

        #region [ Buttons ]

        /// <summary>
        /// Commits the editors for the current mode into the fields read by the properties. SMS
        /// text is transliterated only here and only when the box is checked, and the subject stays
        /// empty for SMS. The event fires after the values are stored, so handlers see them.
        /// </summary>
        protected override void BtnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            IsSelected = true;
            switch (m_DocType)
            {
                case ESendDocType.Sms:
                    m_Address = txtNumSms.Text;
                    m_Body = txtTextSms.MultilineText;
                    if (cbTrans.Checked)
                        m_Body = MakeTranslit(m_Body);
                    break;

                case ESendDocType.Email:
                    m_Address = txtAddress.Text;
                    m_Subject = txtSubject.Text;
                    m_Body = txtBody.MultilineText;
                    break;
            }
            
            ThrowFocusToParent();
            if (OnButtonClicked != null) OnButtonClicked(this, null);
        }

        /// <summary>
        /// Leaves the committed values as Prepare set them and reports cancellation through
        /// DialogResult and IsSelected.
        /// </summary>
        protected override void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            IsSelected = false;
            ThrowFocusToParent();
            if (OnButtonClicked != null) OnButtonClicked(this, null);
        }

        #endregion

        #region [ Animation ]

        /// <summary>
        /// Starts the fade-in from the current Opacity. The tick interval is timeA / 100 * step in
        /// integer arithmetic, so timeA 500 gives 500 / 100 * 5 = 25, and the 20 ticks of 5 percent
        /// take about 500.
        /// </summary>
        public void StartAppear(double timea, double timeb, double timec)
        {
            try
            {
                timerpart = 0;
                timeA = timea;
                timeB = timeb;
                timeC = timec;
                step = 5;
                timerpart = 1;
                int interval = (int)timeA / maxopacity * step;
                GlobalTimer.StartTimer(this, interval, m_TimerInvoker, false);
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
            }
        }

        /// <summary>
        /// Switches to fading only when the form is not already fading. The interval is timeC / 100
        /// * 5 in integer arithmetic, and the fade starts from the current opacity.
        /// </summary>
        public void StartClosing()
        {
            try
            {
                if (timerpart < 3)
                {
                    GlobalTimer.StopTimer(this);
                    timerpart = 3;
                    step = 5;
                    int interval = (int)timeC / maxopacity * step;
                    GlobalTimer.StartTimer(this, interval, m_TimerInvoker, false);
                }
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
            }
        }

        /// <summary>
        /// Stops the animation and hides the form; both OnClosing and the end of the fade arrive
        /// here.
        /// </summary>
        public void StopShowing()
        {
            try
            {
                GlobalTimer.StopTimer(this);
                Hide();
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
            }
        }

        /// <summary>
        /// Called by GlobalTimer; forwards the tick to OpacityTimer_Tick through BeginInvoke so
        /// Opacity changes on the UI thread. It uses the parent's handle when this form's handle is
        /// not created yet, and drops the tick when neither handle exists.
        /// </summary>
        void TimerFunc()
        {
            Control control = this;
            if (!control.IsHandleCreated)
                control = m_ParentControl;
            if (control.IsHandleCreated)
                control.BeginInvoke(m_TimerInvokerWnd, new object[2]);
        }

        /// <summary>
        /// Moves Opacity by one step per tick according to timerpart. Reaching full opacity in
        /// phase 1 switches to phase 2 with step 2: without jiggle the timer stops and the form is
        /// brought to front, and with jiggle the timer restarts with a new interval. Phase 3 hides
        /// the form once Opacity drops below 0.01.
        /// </summary>
        void OpacityTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                switch (timerpart)
                {
                    case 1://increasing
                        Opacity += 0.01 * step;
                        if (Opacity * 100 >= maxopacity)
                        {
                            timerpart = 2;
                            jigglepart = 0;
                            step = 2;
                            if (jiggle)
                            {
                                // Example: timeB 300 gives 300 / 15 * 2 = 40 per tick, and one
                                // swing of 15 percent in steps of 2 takes about 8 ticks.
                                int interval = (int)timeB / (maxopacity - jiggleopacity) * step;
                                GlobalTimer.StopTimer(this);
                                GlobalTimer.StartTimer(this, interval, m_TimerInvoker, false);
                            }
                            else
                            {
                                GlobalTimer.StopTimer(this);
                                this.BringToFront();
                            }
                        }
                        break;
                    case 2://jiggling
                        switch (jigglepart)
                        {
                            case 0://down
                                Opacity -= 0.01 * step;
                                if (Opacity * 100 <= jiggleopacity)
                                {
                                    jigglepart = 1;
                                }
                                break;
                            case 1://up
                                Opacity += 0.01 * step;
                                if (Opacity * 100 >= maxopacity)
                                {
                                    jigglepart = 0;
                                }
                                break;
                        }
                        break;
                    case 3://fading
                        Opacity -= 0.01 * step;
                        if (Opacity < 0.01)
                            StopShowing();
                        break;
                    default:
                        GlobalTimer.StopTimer(this);
                        break;
                }
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
                ClientStatic.Log("RingPopupForm. Stop timer");
                // Through TimerFunc the argument array holds two nulls, so sender is null and the
                // global timer is stopped; a non-null sender is treated as a WinForms Timer.
                if (sender != null)
                    (sender as System.Windows.Forms.Timer).Stop();
                else
                    GlobalTimer.StopTimer(this);
            }
        }

        #endregion

        #region [ SMS logic ]

        /// <summary>
        /// Rewraps the editor, then recounts; the count uses the transliterated text when the box
        /// is checked.
        /// </summary>
        private void txtTextSms_EditValueChanged(object sender, EventArgs e)
        {
            txtTextSms.WrapPlease();
            string smstext = txtTextSms.MultilineText;
            UpdateSmsStat(smstext);
        }

        /// <summary>
        /// Toggling transliteration changes the characters and so the per-message limit, so the
        /// count is refreshed.
        /// </summary>
        void cbTrans_CheckedChanged(object sender, EventArgs e)
        {
            string smstext = txtTextSms.MultilineText;
            UpdateSmsStat(smstext);
        }

        /// <summary>
        /// Appends each selected file as a new CAttach in dialog order, then re-binds the grid and
        /// resizes the form; the resize also runs when the dialog is canceled.
        /// </summary>
        void btnAttach_Click(object sender, EventArgs e)
        {
            var f = new System.Windows.Forms.OpenFileDialog();
            string title = "Выберите файлы";
            title = Lang.Get("selectfiles", title);
            f.Title = title;
            f.Multiselect = true;
            f.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string filteralltext = "Все файлы";
            filteralltext = Lang.Get("allfiles", "Все файлы");
            f.Filter = string.Format("{0}|*.*", filteralltext);
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                for (int i = 0; i < f.FileNames.Length; i++)
                {
                    var s = f.FileNames[i];
                    m_Attaches.Add(new CAttach(s));
                }
            }
            UpdateAttaches();
        }

        #endregion

        #region [ Transliteration ]

        /// <summary>
        /// Builds m_TranslitRules from a localized string of FROM&gt;TO pairs separated by ';', ','
        /// or '.'. A piece without '&gt;', or with '&gt;' first, is skipped. Both sides are
        /// uppercased, so Ж&gt;ZH becomes {Ж, ZH}. An error is logged and keeps the rules added so
        /// far.
        /// </summary>
        private void LoadTranslit()
        {
            try
            {
                string translrules = "А>A;Б>B;В>V;Г>G;Д>D;Е>E;Ё>E;Ж>ZH;З>Z;И>I;Й>Y;К>K;Л>L;М>M;Н>N;О>O;П>P;Р>R;С>S;Т>T;У>U;Ф>F;Х>KH;Ц>TS;Ч>CH;Ш>SH;Щ>SCH;Ъ>'';Ы>Y;Ь>';Э>E;Ю>YU;Я>YA;";
                translrules = Lang.Get("srv.system.translitrule", translrules);
                // An empty localized string adds no rules, and MakeTranslit then returns its input
                // unchanged.
                if (translrules == String.Empty)
                    return;
                string[] splittedr = Regex.Split(translrules, @"[;,\.]");
                foreach (string rule in splittedr)
                {
                    int pos = rule.IndexOf(">");
                    if (pos > 0)
                    {
                        string from = rule.Substring(0, pos).ToUpper();
                        string to = rule.Remove(0, pos + 1).ToUpper();
                        m_TranslitRules.Add(new string[] { from, to });
                    }
                }
            }
            catch (Exception x)
            {
                ClientStatic.Log(x.ToString());
            }
        }

        /// <summary>
        /// Applies each rule in load order: lowercase source letters become the lowercase target,
        /// then uppercase ones become the uppercase target. For a single letter mapped to several,
        /// an uppercase letter followed by a lowercase one gets a title-cased target, so Жук
        /// becomes Zhuk while ЖУК becomes ZHUK.
        /// </summary>
        public string MakeTranslit(string word)
        {
            string translit = word;
            for (int i = 0; i < m_TranslitRules.Count; i++)
            {
                string[] r = m_TranslitRules[i] as string[];
                string from = r[0];
                string to = r[1];
                translit = translit.Replace(from.ToLower(), to.ToLower());
                // The title-case pass runs only when the target is longer than a one-letter source
                // and an uppercase source letter is still present.
                if (to.Length > 1 && from.Length == 1 && translit.IndexOf(from) >= 0)
                {
                    string tol = to.Substring(0, 1).ToUpper() + to.Remove(0, 1).ToLower();
                    int pos = translit.IndexOf(from);
                    while (pos >= 0)
                    {
                        //Фиксация
                        if (translit.Length <= pos + 1)
                        {
                            pos++;
                        }
                        else
                        {
                            //проверка на регистр
                            string l = translit.Substring(pos + 1, 1);
                            // A following character without case (digit, space) or an uppercase
                            // one leaves the letter for the all-caps replacement below; so does a
                            // letter at the end of the string.
                            if (l.ToLower() == l.ToUpper())
                                pos++; //регистра нет!
                            else if (l.ToUpper() == l)
                                pos++; //есть и это верхний регистр
                            else
                            {
                                // Inserts the title-cased target before the letter and removes the
                                // letter, then skips past the inserted text so it is not matched
                                // again.
                                translit = translit.Insert(pos, tol).Remove(pos + tol.Length, from.Length);
                                pos += tol.Length;
                            }
                        }
                        //следующий
                        pos = translit.IndexOf(from, pos);
                    }
                }
                translit = translit.Replace(from.ToUpper(), to.ToUpper());
            }
            return translit;
        }

        #endregion

        #region [ Form resize logic ]

        /// <summary>
        /// Counts the text as it will be sent. Messages hold 160 characters when every character is
        /// at most 127 and 70 otherwise. The count is max(1, (length - 1) / limit + 1), so 160
        /// ASCII characters give 1, 161 give 2, 71 Cyrillic characters give 2, and empty text shows
        /// length 0 and 1 message.
        /// </summary>
        private void UpdateSmsStat(string text)
        {
            if (cbTrans.Checked)
                text = MakeTranslit(text);

            bool unicode = true;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 127) //не латиница
                {
                    unicode = false;
                    break;
                }
            }

            int symcount = Math.Max(1, (text.Length - 1) / (unicode ? 160 : 70) + 1);

            string smsmsg = "Длина сообщения {0} символов, {1} смс.";
            smsmsg = Lang.Get("messaging.statlabel", smsmsg);
            lblStat.Text = string.Format(smsmsg, text.Length, symcount);
        }

        /// <summary>
        /// Grows the form by one grid row per attachment, up to 8 rows, then binds the list and
        /// sizes the grid to those rows plus 4 pixels, hiding it when empty. With 3 files and a
        /// 20-pixel row plus a 1-pixel separator, the form becomes 600 by 511 and the grid 67 high.
        /// </summary>
        public void UpdateAttaches()
        {
            int h = gridTable.RowHeight + gridTable.RowSeparatorHeight;
            int el = Math.Min(m_Attaches.Count, 8);
            this.Size = new System.Drawing.Size(600, 448 + el * h);
            m_IsResized = false;
            // pnlEmail is refit to MainPanel after the form size changes.
            pnlEmail.Bounds = new Rectangle(0, 0, MainPanel.Width, MainPanel.Height);
            UpdateAttachList();
            gridTable.Height = el * h + 4;
            gridTable.Visible = (el > 0);
        }

        #endregion

        #region [ grid ]

        /// <summary>
        /// Attachment most recently focused, clicked or double-clicked in the grid.
        /// </summary>
        private CAttach m_SelectedAttach;

        /// <summary>
        /// Focuses the row whose hidden path column equals the attachment's path, or an empty path
        /// for null; nothing changes when no row matches and the handle is negative.
        /// </summary>
        private void SetSelected(CAttach attach)
        {
            int handle = 0;
            if (attach != null)
                handle = gridTable.LocateByValue(0, colPath, attach.FilePath);
            else
                handle = gridTable.LocateByValue(0, colPath, "");
            if (handle >= 0)
            {
                gridTable.FocusedRowHandle = handle;
            }
        }

        /// <summary>
        /// Re-binds the shared list, scrolls to the top when it has rows and clears focus;
        /// EndUpdate sits in finally so the grid leaves update mode even if binding throws.
        /// </summary>
        private void UpdateAttachList()
        {
            gridTable.BeginUpdate();
            try
            {
                gridTable.DataSource = m_Attaches;
                if (m_Attaches.Count > 0)
                    gridTable.TopRowIndex = 0;
                gridTable.FocusedRowHandle = -1;
            }
            finally
            {
                gridTable.EndUpdate();
            }
        }

        /// <summary>
        /// Keeps m_SelectedAttach in step with the focused row; an invalid handle, such as -1 after
        /// re-binding, leaves the previous value.
        /// </summary>
        void gridTable_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
        {
            int handle = gridTable.FocusedRowHandle;
            if (gridTable.IsValidRowHandle(handle))
            {
                m_SelectedAttach = gridTable.GetRow(handle) as CAttach;
            }
        }

        private void gridTable_DoubleClick(object sender, EventArgs e)
        {
            Point p = gridTable.PointToClient(MousePosition);
            GridHitInfo hi = gridTable.CalcHitInfo(p);

            if (hi.InRow && gridTable.IsValidRowHandle(hi.RowHandle))
            {
                m_SelectedAttach = gridTable.GetRow(hi.RowHandle) as CAttach;
            }

        }

        /// <summary>
        /// A click in the remove column deletes the item at the row's data source index, which
        /// matches m_Attaches because that list is the data source, then resizes and re-binds
        /// through UpdateAttaches.
        /// </summary>
        void gridTable_Click(object sender, EventArgs e)
        {
            Point p = gridTable.PointToClient(MousePosition);
            GridHitInfo hi = gridTable.CalcHitInfo(p);
            if (hi.InRow && gridTable.IsValidRowHandle(hi.RowHandle))
            {
                m_SelectedAttach = gridTable.GetRow(hi.RowHandle) as CAttach;
                if (hi.Column == colRemove)
                {
                    int index = gridTable.GetDataSourceRowIndex(hi.RowHandle);
                    if (index >= 0 && index < m_Attaches.Count)
                    {
                        m_Attaches.RemoveAt(index);
                        UpdateAttaches();
                    }
                }
            }
        }

        /// <summary>
        /// Formats the size column by thresholds: above 102400 bytes as megabytes, above 1024 as
        /// kilobytes, otherwise as bytes. For example, 204800 shows 0.20, 2048 shows 2.00 and 512
        /// shows 512, each with its localized unit.
        /// </summary>
        void gridTable_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            CAttach r = gridTable.GetRow(e.RowHandle) as CAttach;
            if (r == null)
                return;

            if (e.Column == colSize)
            {
                string sizetext = "";
                if (r.FileSize > 102400)
                {
                    string megsizetext = "{0:0.00} MБ";
                    megsizetext = Lang.Get(m_LangPref + "messaging.sizembytes", megsizetext);
                    sizetext = string.Format(megsizetext, (((decimal)r.FileSize) / 1048576));
                }
                else if (r.FileSize > 1024)
                {
                    string ksizetext = "{0:0.00} KБ";
                    ksizetext = Lang.Get(m_LangPref + "messaging.sizekbytes", ksizetext);
                    sizetext = string.Format(ksizetext, (((decimal)r.FileSize) / 1024));
                }
                else
                {
                    string bsizetext = "{0} Б";
                    bsizetext = Lang.Get(m_LangPref + "messaging.sizebytes", bsizetext);
                    sizetext = string.Format(bsizetext, r.FileSize);
                }
                e.DisplayText = sizetext;
            }
            else if (e.Column == colName)
            {
                e.DisplayText = r.FileName;
            }
        }

        /// <summary>
        /// Paints the remove column as blue underlined localized text and marks the cell handled so
        /// the grid draws nothing else there; the font is disposed after drawing. Rows that are not
        /// CAttach keep default drawing.
        /// </summary>
        private void gridTable_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            try
            {
                if (e.Column == null)
                    return;

                CAttach row = gridTable.GetRow(e.RowHandle) as CAttach;
                if (row == null)
                    return;

                if (e.Column == colRemove)
                {
                    Color fclr = e.Appearance.ForeColor;
                    fclr = Color.Blue;
                    string remtext = Lang.Get(m_LangPref + "messaging.cmddelete", "удалить");
                    Font rf = CGraphic.GetFont(8.25f, FontStyle.Underline);
                    e.Graphics.DrawString(remtext, rf, e.Cache.GetSolidBrush(fclr), (RectangleF)e.Bounds, ClientStatic.SF_NearCenter_dots);
                    rf.Dispose();
                    e.Handled = true;
                }
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
            }
        }

        #endregion

    }
}
