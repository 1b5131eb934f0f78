/*
 * Implements a floating tool palette for a script editor, where a grid of picture-box buttons,
 * each carrying a numeric Tag, lets the user pick an object type or trigger a rebuild. Clicking a
 * button whose tag is not "100" parses the tag into an EObjectH, stores it as the selected type,
 * marks the button active and shows its localized hint in the caption. Tag "100" instead calls
 * Rebuild on the parent editor, passing the line-type combo's index. Each button paints itself
 * from shared state (ActiveBtn, HoveredBtn), which the click and mouse handlers update before
 * calling Refresh. Key presses are forwarded to the owner form, closing is cancelled unless the
 * session is ending, and double-clicking the header collapses or restores the panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Interfaces;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Data;
using lanvaria.Service.ScriptLogicSpace;

using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors
{
    public class ObjectPanelFormSVC : lanvariaForm
    {
        #region VControls
        private System.Windows.Forms.PictureBox ba23;
        private System.Windows.Forms.PictureBox ba24;
        private System.Windows.Forms.PictureBox ba14;
        private System.Windows.Forms.PictureBox ba21;
        private System.Windows.Forms.PictureBox ba22;
        private System.Windows.Forms.PictureBox ba13;
        private System.Windows.Forms.PictureBox ba11;
        private System.Windows.Forms.PictureBox ba12;
        private PictureBox SelectBtn;
        private System.Windows.Forms.PictureBox bb12;
        private System.Windows.Forms.PictureBox bb13;
        private System.Windows.Forms.PictureBox bb14;
        private System.Windows.Forms.PictureBox bc13;
        private System.Windows.Forms.PictureBox bc14;
        private System.Windows.Forms.PictureBox bc11;
        private System.Windows.Forms.PictureBox bc12;
        private System.Windows.Forms.PictureBox bb11;
        private System.Windows.Forms.PictureBox bc24;
        private System.Windows.Forms.PictureBox bc21;
        private System.Windows.Forms.PictureBox bc23;
        /// <summary>
        /// Object type chosen by the last non-rebuild click; it starts as 0 because the Load
        /// handler clicks SelectBtn, whose Tag is "0".
        /// </summary>
        private EObjectH m_SelectedType;
        /// <summary>
        /// Mirrors LineTypeCombo's index; the change handler clamps it to 0 or above, so it stays
        /// within the three items SetLanguage adds.
        /// </summary>
        private int m_LineType = 0;
        private lanvariaBevel lanvariaBevel1;
        private System.Windows.Forms.PictureBox bd11;
        private PictureBoxMovingForm HeaderBox;
        private ToolTip Hint;
        private lanvariaComboBox2 LineTypeCombo;
        private PictureBox BuildB;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox bd12;
        private System.Windows.Forms.PictureBox bd13;
        private System.Windows.Forms.PictureBox bd14;
        private System.Windows.Forms.PictureBox bc22;
        private lanvariaBevel lanvariaBevel2;
        private lanvariaLabel lblCaption;
        private System.Windows.Forms.PictureBox bb15;
        private System.Windows.Forms.PictureBox bd21;
        private System.Windows.Forms.PictureBox bc15;
        private System.Windows.Forms.PictureBox ba25;
        private System.Windows.Forms.PictureBox ba15;
        private System.Windows.Forms.PictureBox bc25;
        private lanvariaBevel lanvariaBevel3;
        private lanvariaBevel lanvariaBevel4;
        private lanvariaBevel lanvariaBevel5;
        private System.Windows.Forms.PictureBox bd22;
        private System.Windows.Forms.PictureBox bd23;
        private System.Windows.Forms.PictureBox bd15;
        private System.Windows.Forms.PictureBox bd24;
        private System.Windows.Forms.PictureBox bd25;
        private System.Windows.Forms.Panel panelback;
        private System.Windows.Forms.PictureBox pbComment;
        private PictureBox bc32;
        private PictureBox bc35;
        private System.Windows.Forms.PictureBox bc34;
        private System.Windows.Forms.PictureBox bc31;
        private System.Windows.Forms.PictureBox bc33;
        #endregion

        /// <summary>
        /// Bitmap drawn by the form's Paint handler; it is created on first paint and kept
        /// afterwards.
        /// </summary>
        Bitmap bmp = null;
        /// <summary>
        /// Button under the mouse, which ObjectBtn_Paint outlines; it is null once the pointer has
        /// left that button.
        /// </summary>
        PictureBox HoveredBtn = null;
        /// <summary>
        /// Selected tool button, painted with a tinted fill and border; the rebuild button never
        /// becomes active.
        /// </summary>
        PictureBox ActiveBtn = null;

        /// <summary>
        /// Editor that receives Rebuild calls and gets focus back when the mouse leaves the
        /// palette.
        /// </summary>
        ScriptEditorHolderControl m_ParentEditor = null;

        /// <summary>
        /// Prefix for localization keys; Lang.Get takes a key plus a fallback text.
        /// </summary>
        string m_LangPref = "cli.modules.admin.scripts.forms.instruments.";

        public EObjectH SelectedType
        {
            get { return m_SelectedType; }
        }

        public int LineType
        {
            get
            {
                return m_LineType;
            }
            set
            {
                m_LineType = value;
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because SetLanguage and the colour setup touch
        /// controls it creates.
        /// </summary>
        public ObjectPanelFormSVC(ScriptEditorHolderControl parenteditor)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            SetLanguage();

            this.HeaderBox.BackColor = ClientColors.c_HeaderBack;
            this.LineTypeCombo.Properties.Appearance.BorderColor = ClientColors.c_ButtonBorderColor[3];
            LineTypeCombo.Properties.AppearanceDisabled.BackColor = ClientColors.c_ButtonBackTopColor[3];
            LineTypeCombo.Properties.AppearanceDropDown.BorderColor = ClientColors.c_ButtonBorderColor[3];

            m_ParentEditor = parenteditor;

            // With ShowAlways off, tooltips appear only while this form is active; they wait one
            // second before showing and vanish after five.
            Hint.ShowAlways = false;
            Hint.InitialDelay = 1000;
            Hint.ReshowDelay = 1000;
            Hint.AutoPopDelay = 5000;

            Hint.Active = true;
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
            this.components = new System.ComponentModel.Container();
            this.ba23 = new System.Windows.Forms.PictureBox();
            this.ba24 = new System.Windows.Forms.PictureBox();
            this.ba14 = new System.Windows.Forms.PictureBox();
            this.ba21 = new System.Windows.Forms.PictureBox();
            this.ba22 = new System.Windows.Forms.PictureBox();
            this.ba13 = new System.Windows.Forms.PictureBox();
            this.ba11 = new System.Windows.Forms.PictureBox();
            this.ba12 = new System.Windows.Forms.PictureBox();
            this.bb12 = new System.Windows.Forms.PictureBox();
            this.SelectBtn = new System.Windows.Forms.PictureBox();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.HeaderBox = new galriTra.Controls.PictureBoxMovingForm();
            this.Hint = new System.Windows.Forms.ToolTip(this.components);
            this.bb13 = new System.Windows.Forms.PictureBox();
            this.bb14 = new System.Windows.Forms.PictureBox();
            this.bc13 = new System.Windows.Forms.PictureBox();
            this.bc14 = new System.Windows.Forms.PictureBox();
            this.bc11 = new System.Windows.Forms.PictureBox();
            this.bc12 = new System.Windows.Forms.PictureBox();
            this.bb11 = new System.Windows.Forms.PictureBox();
            this.bc24 = new System.Windows.Forms.PictureBox();
            this.bc21 = new System.Windows.Forms.PictureBox();
            this.bc23 = new System.Windows.Forms.PictureBox();
            this.BuildB = new System.Windows.Forms.PictureBox();
            this.bd11 = new System.Windows.Forms.PictureBox();
            this.LineTypeCombo = new galriTra.Controls.lanvariaComboBox2();
            this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
            this.bd12 = new System.Windows.Forms.PictureBox();
            this.bd13 = new System.Windows.Forms.PictureBox();
            this.bd14 = new System.Windows.Forms.PictureBox();
            this.bc22 = new System.Windows.Forms.PictureBox();
            this.lblCaption = new galriTra.Controls.lanvariaLabel();
            this.bb15 = new System.Windows.Forms.PictureBox();
            this.bd21 = new System.Windows.Forms.PictureBox();
            this.bc15 = new System.Windows.Forms.PictureBox();
            this.ba25 = new System.Windows.Forms.PictureBox();
            this.ba15 = new System.Windows.Forms.PictureBox();
            this.bc25 = new System.Windows.Forms.PictureBox();
            this.lanvariaBevel3 = new galriTra.Controls.lanvariaBevel();
            this.lanvariaBevel4 = new galriTra.Controls.lanvariaBevel();
            this.lanvariaBevel5 = new galriTra.Controls.lanvariaBevel();
            this.bd22 = new System.Windows.Forms.PictureBox();
            this.bd23 = new System.Windows.Forms.PictureBox();
            this.bd15 = new System.Windows.Forms.PictureBox();
            this.bd24 = new System.Windows.Forms.PictureBox();
            this.bd25 = new System.Windows.Forms.PictureBox();
            this.bc32 = new System.Windows.Forms.PictureBox();
            this.bc35 = new System.Windows.Forms.PictureBox();
            this.bc34 = new System.Windows.Forms.PictureBox();
            this.bc31 = new System.Windows.Forms.PictureBox();
            this.bc33 = new System.Windows.Forms.PictureBox();
            this.panelback = new System.Windows.Forms.Panel();
            this.pbComment = new System.Windows.Forms.PictureBox();
            this.panelback.SuspendLayout();
            this.SuspendLayout();
            // 
            // ba23
            // 
            this.ba23.BackColor = System.Drawing.Color.Transparent;
            this.ba23.Location = new System.Drawing.Point(70, 80);
            this.ba23.Name = "ba23";
            this.ba23.Size = new System.Drawing.Size(30, 30);
            this.ba23.TabIndex = 0;
            this.ba23.TabStop = false;
            this.ba23.Tag = "105";
            this.ba23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba24
            // 
            this.ba24.BackColor = System.Drawing.Color.Transparent;
            this.ba24.Location = new System.Drawing.Point(100, 80);
            this.ba24.Name = "ba24";
            this.ba24.Size = new System.Drawing.Size(30, 30);
            this.ba24.TabIndex = 0;
            this.ba24.TabStop = false;
            this.ba24.Tag = "111";
            this.ba24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba14
            // 
            this.ba14.BackColor = System.Drawing.Color.Transparent;
            this.ba14.Location = new System.Drawing.Point(100, 50);
            this.ba14.Name = "ba14";
            this.ba14.Size = new System.Drawing.Size(30, 30);
            this.ba14.TabIndex = 0;
            this.ba14.TabStop = false;
            this.ba14.Tag = "201";
            this.ba14.Visible = false;
            this.ba14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba21
            // 
            this.ba21.BackColor = System.Drawing.Color.Transparent;
            this.ba21.Location = new System.Drawing.Point(10, 80);
            this.ba21.Name = "ba21";
            this.ba21.Size = new System.Drawing.Size(30, 30);
            this.ba21.TabIndex = 0;
            this.ba21.TabStop = false;
            this.ba21.Tag = "106";
            this.ba21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba22
            // 
            this.ba22.BackColor = System.Drawing.Color.Transparent;
            this.ba22.Location = new System.Drawing.Point(40, 80);
            this.ba22.Name = "ba22";
            this.ba22.Size = new System.Drawing.Size(30, 30);
            this.ba22.TabIndex = 0;
            this.ba22.TabStop = false;
            this.ba22.Tag = "104";
            this.ba22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba13
            // 
            this.ba13.BackColor = System.Drawing.Color.Transparent;
            this.ba13.Location = new System.Drawing.Point(70, 50);
            this.ba13.Name = "ba13";
            this.ba13.Size = new System.Drawing.Size(30, 30);
            this.ba13.TabIndex = 0;
            this.ba13.TabStop = false;
            this.ba13.Tag = "103";
            this.ba13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba11
            // 
            this.ba11.BackColor = System.Drawing.Color.Transparent;
            this.ba11.Location = new System.Drawing.Point(10, 50);
            this.ba11.Name = "ba11";
            this.ba11.Size = new System.Drawing.Size(30, 30);
            this.ba11.TabIndex = 0;
            this.ba11.TabStop = false;
            this.ba11.Tag = "101";
            this.ba11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba12
            // 
            this.ba12.BackColor = System.Drawing.Color.Transparent;
            this.ba12.Location = new System.Drawing.Point(40, 50);
            this.ba12.Name = "ba12";
            this.ba12.Size = new System.Drawing.Size(30, 30);
            this.ba12.TabIndex = 0;
            this.ba12.TabStop = false;
            this.ba12.Tag = "102";
            this.ba12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bb12
            // 
            this.bb12.BackColor = System.Drawing.Color.Transparent;
            this.bb12.Location = new System.Drawing.Point(40, 120);
            this.bb12.Name = "bb12";
            this.bb12.Size = new System.Drawing.Size(30, 30);
            this.bb12.TabIndex = 0;
            this.bb12.TabStop = false;
            this.bb12.Tag = "130";
            this.bb12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // SelectBtn
            // 
            this.SelectBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectBtn.BackColor = System.Drawing.Color.Transparent;
            this.SelectBtn.Location = new System.Drawing.Point(10, 4);
            this.SelectBtn.Name = "SelectBtn";
            this.SelectBtn.Size = new System.Drawing.Size(120, 30);
            this.SelectBtn.TabIndex = 0;
            this.SelectBtn.TabStop = false;
            this.SelectBtn.Tag = "0";
            this.Hint.SetToolTip(this.SelectBtn, "#Выделение");
            this.SelectBtn.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.SelectBtn.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.SelectBtn.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.SelectBtn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Bottom;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(10, 40);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(150, 4);
            this.lanvariaBevel1.TabIndex = 1;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // HeaderBox
            // 
            this.HeaderBox.CanDragForm = true;
            this.HeaderBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.HeaderBox.Location = new System.Drawing.Point(0, 0);
            this.HeaderBox.Name = "HeaderBox";
            this.HeaderBox.Size = new System.Drawing.Size(168, 24);
            this.HeaderBox.TabIndex = 2;
            this.HeaderBox.TabStop = false;
            this.HeaderBox.Paint += new System.Windows.Forms.PaintEventHandler(this.HeaderBox_Paint);
            this.HeaderBox.DoubleClick += new System.EventHandler(this.HeaderBox_DoubleClick);
            // 
            // bb13
            // 
            this.bb13.BackColor = System.Drawing.Color.Transparent;
            this.bb13.Location = new System.Drawing.Point(70, 120);
            this.bb13.Name = "bb13";
            this.bb13.Size = new System.Drawing.Size(30, 30);
            this.bb13.TabIndex = 0;
            this.bb13.TabStop = false;
            this.bb13.Tag = "118";
            this.bb13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bb14
            // 
            this.bb14.BackColor = System.Drawing.Color.Transparent;
            this.bb14.Location = new System.Drawing.Point(100, 120);
            this.bb14.Name = "bb14";
            this.bb14.Size = new System.Drawing.Size(30, 30);
            this.bb14.TabIndex = 0;
            this.bb14.TabStop = false;
            this.bb14.Tag = "304";
            this.bb14.Visible = false;
            this.bb14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc13
            // 
            this.bc13.BackColor = System.Drawing.Color.Transparent;
            this.bc13.Location = new System.Drawing.Point(70, 160);
            this.bc13.Name = "bc13";
            this.bc13.Size = new System.Drawing.Size(30, 30);
            this.bc13.TabIndex = 0;
            this.bc13.TabStop = false;
            this.bc13.Tag = "112";
            this.bc13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc14
            // 
            this.bc14.BackColor = System.Drawing.Color.Transparent;
            this.bc14.Location = new System.Drawing.Point(100, 160);
            this.bc14.Name = "bc14";
            this.bc14.Size = new System.Drawing.Size(30, 30);
            this.bc14.TabIndex = 0;
            this.bc14.TabStop = false;
            this.bc14.Tag = "120";
            this.bc14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc11
            // 
            this.bc11.BackColor = System.Drawing.Color.Transparent;
            this.bc11.Location = new System.Drawing.Point(10, 160);
            this.bc11.Name = "bc11";
            this.bc11.Size = new System.Drawing.Size(30, 30);
            this.bc11.TabIndex = 0;
            this.bc11.TabStop = false;
            this.bc11.Tag = "109";
            this.bc11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc12
            // 
            this.bc12.BackColor = System.Drawing.Color.Transparent;
            this.bc12.Location = new System.Drawing.Point(40, 160);
            this.bc12.Name = "bc12";
            this.bc12.Size = new System.Drawing.Size(30, 30);
            this.bc12.TabIndex = 0;
            this.bc12.TabStop = false;
            this.bc12.Tag = "116";
            this.bc12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bb11
            // 
            this.bb11.BackColor = System.Drawing.Color.Transparent;
            this.bb11.Location = new System.Drawing.Point(10, 120);
            this.bb11.Name = "bb11";
            this.bb11.Size = new System.Drawing.Size(30, 30);
            this.bb11.TabIndex = 0;
            this.bb11.TabStop = false;
            this.bb11.Tag = "126";
            this.bb11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc24
            // 
            this.bc24.BackColor = System.Drawing.Color.Transparent;
            this.bc24.Location = new System.Drawing.Point(100, 190);
            this.bc24.Name = "bc24";
            this.bc24.Size = new System.Drawing.Size(30, 30);
            this.bc24.TabIndex = 0;
            this.bc24.TabStop = false;
            this.bc24.Tag = "115";
            this.bc24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc21
            // 
            this.bc21.BackColor = System.Drawing.Color.Transparent;
            this.bc21.Location = new System.Drawing.Point(10, 190);
            this.bc21.Name = "bc21";
            this.bc21.Size = new System.Drawing.Size(30, 30);
            this.bc21.TabIndex = 0;
            this.bc21.TabStop = false;
            this.bc21.Tag = "117";
            this.bc21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc23
            // 
            this.bc23.BackColor = System.Drawing.Color.Transparent;
            this.bc23.Location = new System.Drawing.Point(70, 190);
            this.bc23.Name = "bc23";
            this.bc23.Size = new System.Drawing.Size(30, 30);
            this.bc23.TabIndex = 0;
            this.bc23.TabStop = false;
            this.bc23.Tag = "113";
            this.bc23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // BuildB
            // 
            this.BuildB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BuildB.BackColor = System.Drawing.Color.Transparent;
            this.BuildB.Location = new System.Drawing.Point(130, 360);
            this.BuildB.Name = "BuildB";
            this.BuildB.Size = new System.Drawing.Size(30, 30);
            this.BuildB.TabIndex = 0;
            this.BuildB.TabStop = false;
            this.BuildB.Tag = "100";
            this.BuildB.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.BuildB.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.BuildB.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.BuildB.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd11
            // 
            this.bd11.BackColor = System.Drawing.Color.Transparent;
            this.bd11.Location = new System.Drawing.Point(10, 260);
            this.bd11.Name = "bd11";
            this.bd11.Size = new System.Drawing.Size(30, 30);
            this.bd11.TabIndex = 0;
            this.bd11.TabStop = false;
            this.bd11.Tag = "401";
            this.bd11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // LineTypeCombo
            // 
            this.LineTypeCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LineTypeCombo.AutoSize = false;
            this.LineTypeCombo.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.EditValue = "#Авто";
            this.LineTypeCombo.ForeColor = System.Drawing.Color.Black;
            this.LineTypeCombo.HighLightColor = System.Drawing.Color.Empty;
            this.LineTypeCombo.Location = new System.Drawing.Point(10, 365);
            this.LineTypeCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.Name = "LineTypeCombo";
            this.LineTypeCombo.ReadOnly = true;
            this.LineTypeCombo.SelectedIndex = 0;
            this.LineTypeCombo.SelectedItem = "#Авто";
            this.LineTypeCombo.SelectedText = "";
            this.LineTypeCombo.SelectionLength = 0;
            this.LineTypeCombo.SelectionStart = 0;
            this.LineTypeCombo.Size = new System.Drawing.Size(110, 19);
            this.LineTypeCombo.TabIndex = 3;
            this.LineTypeCombo.Text = "#Авто";
            this.LineTypeCombo.UseLeftDots = false;
            this.LineTypeCombo.ViewOnly = true;
            this.LineTypeCombo.SelectedIndexChanged += new System.EventHandler(this.LineTypeCombo_SelectedIndexChanged);
            // 
            // lanvariaBevel2
            // 
            this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.Bottom;
            this.lanvariaBevel2.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel2.LineMargin = 0;
            this.lanvariaBevel2.Location = new System.Drawing.Point(10, 350);
            this.lanvariaBevel2.Name = "lanvariaBevel2";
            this.lanvariaBevel2.Size = new System.Drawing.Size(150, 4);
            this.lanvariaBevel2.TabIndex = 4;
            this.lanvariaBevel2.Text = "lanvariaBevel1";
            // 
            // bd12
            // 
            this.bd12.BackColor = System.Drawing.Color.Transparent;
            this.bd12.Location = new System.Drawing.Point(40, 260);
            this.bd12.Name = "bd12";
            this.bd12.Size = new System.Drawing.Size(30, 30);
            this.bd12.TabIndex = 5;
            this.bd12.TabStop = false;
            this.bd12.Tag = "405";
            this.bd12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd13
            // 
            this.bd13.BackColor = System.Drawing.Color.Transparent;
            this.bd13.Location = new System.Drawing.Point(70, 260);
            this.bd13.Name = "bd13";
            this.bd13.Size = new System.Drawing.Size(30, 30);
            this.bd13.TabIndex = 5;
            this.bd13.TabStop = false;
            this.bd13.Tag = "404";
            this.bd13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd14
            // 
            this.bd14.BackColor = System.Drawing.Color.Transparent;
            this.bd14.Location = new System.Drawing.Point(100, 260);
            this.bd14.Name = "bd14";
            this.bd14.Size = new System.Drawing.Size(30, 30);
            this.bd14.TabIndex = 5;
            this.bd14.TabStop = false;
            this.bd14.Tag = "403";
            this.bd14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc22
            // 
            this.bc22.BackColor = System.Drawing.Color.Transparent;
            this.bc22.Location = new System.Drawing.Point(40, 190);
            this.bc22.Name = "bc22";
            this.bc22.Size = new System.Drawing.Size(30, 30);
            this.bc22.TabIndex = 5;
            this.bc22.TabStop = false;
            this.bc22.Tag = "107";
            this.bc22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // lblCaption
            // 
            this.lblCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCaption.ForeColor = System.Drawing.Color.Gray;
            this.lblCaption.Location = new System.Drawing.Point(10, 323);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(150, 24);
            this.lblCaption.TabIndex = 6;
            this.lblCaption.Text = "#Выделение";
            this.lblCaption.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // bb15
            // 
            this.bb15.BackColor = System.Drawing.Color.Transparent;
            this.bb15.Location = new System.Drawing.Point(130, 120);
            this.bb15.Name = "bb15";
            this.bb15.Size = new System.Drawing.Size(30, 30);
            this.bb15.TabIndex = 0;
            this.bb15.TabStop = false;
            this.bb15.Tag = "208";
            this.bb15.Visible = false;
            this.bb15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd21
            // 
            this.bd21.BackColor = System.Drawing.Color.Transparent;
            this.bd21.Location = new System.Drawing.Point(10, 290);
            this.bd21.Name = "bd21";
            this.bd21.Size = new System.Drawing.Size(30, 30);
            this.bd21.TabIndex = 5;
            this.bd21.TabStop = false;
            this.bd21.Tag = "121";
            this.bd21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc15
            // 
            this.bc15.BackColor = System.Drawing.Color.Transparent;
            this.bc15.Location = new System.Drawing.Point(130, 160);
            this.bc15.Name = "bc15";
            this.bc15.Size = new System.Drawing.Size(30, 30);
            this.bc15.TabIndex = 0;
            this.bc15.TabStop = false;
            this.bc15.Tag = "125";
            this.bc15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba25
            // 
            this.ba25.BackColor = System.Drawing.Color.Transparent;
            this.ba25.Location = new System.Drawing.Point(130, 80);
            this.ba25.Name = "ba25";
            this.ba25.Size = new System.Drawing.Size(30, 30);
            this.ba25.TabIndex = 0;
            this.ba25.TabStop = false;
            this.ba25.Tag = "120";
            this.ba25.Visible = false;
            this.ba25.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba25.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ba15
            // 
            this.ba15.BackColor = System.Drawing.Color.Transparent;
            this.ba15.Location = new System.Drawing.Point(130, 50);
            this.ba15.Name = "ba15";
            this.ba15.Size = new System.Drawing.Size(30, 30);
            this.ba15.TabIndex = 0;
            this.ba15.TabStop = false;
            this.ba15.Tag = "103";
            this.ba15.Visible = false;
            this.ba15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc25
            // 
            this.bc25.BackColor = System.Drawing.Color.Transparent;
            this.bc25.Location = new System.Drawing.Point(130, 190);
            this.bc25.Name = "bc25";
            this.bc25.Size = new System.Drawing.Size(30, 30);
            this.bc25.TabIndex = 0;
            this.bc25.TabStop = false;
            this.bc25.Tag = "108";
            this.bc25.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc25.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // lanvariaBevel3
            // 
            this.lanvariaBevel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel3.BevelType = galriTra.Controls.EBevelType.Bottom;
            this.lanvariaBevel3.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel3.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel3.LineMargin = 0;
            this.lanvariaBevel3.Location = new System.Drawing.Point(10, 150);
            this.lanvariaBevel3.Name = "lanvariaBevel3";
            this.lanvariaBevel3.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel3.TabIndex = 1;
            this.lanvariaBevel3.Text = "lanvariaBevel1";
            // 
            // lanvariaBevel4
            // 
            this.lanvariaBevel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel4.BevelType = galriTra.Controls.EBevelType.Bottom;
            this.lanvariaBevel4.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel4.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel4.LineMargin = 0;
            this.lanvariaBevel4.Location = new System.Drawing.Point(10, 110);
            this.lanvariaBevel4.Name = "lanvariaBevel4";
            this.lanvariaBevel4.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel4.TabIndex = 1;
            this.lanvariaBevel4.Text = "lanvariaBevel1";
            // 
            // lanvariaBevel5
            // 
            this.lanvariaBevel5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel5.BevelType = galriTra.Controls.EBevelType.Bottom;
            this.lanvariaBevel5.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel5.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel5.LineMargin = 0;
            this.lanvariaBevel5.Location = new System.Drawing.Point(10, 250);
            this.lanvariaBevel5.Name = "lanvariaBevel5";
            this.lanvariaBevel5.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel5.TabIndex = 1;
            this.lanvariaBevel5.Text = "lanvariaBevel1";
            // 
            // bd22
            // 
            this.bd22.BackColor = System.Drawing.Color.Transparent;
            this.bd22.Location = new System.Drawing.Point(40, 290);
            this.bd22.Name = "bd22";
            this.bd22.Size = new System.Drawing.Size(30, 30);
            this.bd22.TabIndex = 5;
            this.bd22.TabStop = false;
            this.bd22.Tag = "122";
            this.bd22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd23
            // 
            this.bd23.BackColor = System.Drawing.Color.Transparent;
            this.bd23.Location = new System.Drawing.Point(70, 290);
            this.bd23.Name = "bd23";
            this.bd23.Size = new System.Drawing.Size(30, 30);
            this.bd23.TabIndex = 7;
            this.bd23.TabStop = false;
            this.bd23.Tag = "123";
            this.bd23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd15
            // 
            this.bd15.BackColor = System.Drawing.Color.Transparent;
            this.bd15.Location = new System.Drawing.Point(130, 260);
            this.bd15.Name = "bd15";
            this.bd15.Size = new System.Drawing.Size(30, 30);
            this.bd15.TabIndex = 5;
            this.bd15.TabStop = false;
            this.bd15.Tag = "0";
            this.bd15.Visible = false;
            this.bd15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd24
            // 
            this.bd24.BackColor = System.Drawing.Color.Transparent;
            this.bd24.Location = new System.Drawing.Point(100, 290);
            this.bd24.Name = "bd24";
            this.bd24.Size = new System.Drawing.Size(30, 30);
            this.bd24.TabIndex = 7;
            this.bd24.TabStop = false;
            this.bd24.Tag = "124";
            this.bd24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd25
            // 
            this.bd25.BackColor = System.Drawing.Color.Transparent;
            this.bd25.Location = new System.Drawing.Point(130, 290);
            this.bd25.Name = "bd25";
            this.bd25.Size = new System.Drawing.Size(30, 30);
            this.bd25.TabIndex = 7;
            this.bd25.TabStop = false;
            this.bd25.Tag = "0";
            this.bd25.Visible = false;
            this.bd25.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd25.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc32
            // 
            this.bc32.BackColor = System.Drawing.Color.Transparent;
            this.bc32.Location = new System.Drawing.Point(40, 220);
            this.bc32.Name = "bc32";
            this.bc32.Size = new System.Drawing.Size(30, 30);
            this.bc32.TabIndex = 5;
            this.bc32.TabStop = false;
            this.bc32.Tag = "110";
            this.bc32.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc32.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc32.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc32.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc35
            // 
            this.bc35.BackColor = System.Drawing.Color.Transparent;
            this.bc35.Location = new System.Drawing.Point(130, 220);
            this.bc35.Name = "bc35";
            this.bc35.Size = new System.Drawing.Size(30, 30);
            this.bc35.TabIndex = 0;
            this.bc35.TabStop = false;
            this.bc35.Tag = "127";
            this.bc35.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc35.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc35.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc35.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc34
            // 
            this.bc34.BackColor = System.Drawing.Color.Transparent;
            this.bc34.Location = new System.Drawing.Point(100, 220);
            this.bc34.Name = "bc34";
            this.bc34.Size = new System.Drawing.Size(30, 30);
            this.bc34.TabIndex = 0;
            this.bc34.TabStop = false;
            this.bc34.Tag = "128";
            this.bc34.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc34.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc34.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc34.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc31
            // 
            this.bc31.BackColor = System.Drawing.Color.Transparent;
            this.bc31.Location = new System.Drawing.Point(10, 220);
            this.bc31.Name = "bc31";
            this.bc31.Size = new System.Drawing.Size(30, 30);
            this.bc31.TabIndex = 0;
            this.bc31.TabStop = false;
            this.bc31.Tag = "114";
            this.bc31.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc31.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc31.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc31.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc33
            // 
            this.bc33.BackColor = System.Drawing.Color.Transparent;
            this.bc33.Location = new System.Drawing.Point(70, 220);
            this.bc33.Name = "bc33";
            this.bc33.Size = new System.Drawing.Size(30, 30);
            this.bc33.TabIndex = 0;
            this.bc33.TabStop = false;
            this.bc33.Tag = "129";
            this.bc33.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc33.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc33.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc33.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // panelback
            // 
            this.panelback.Controls.Add(this.ba12);
            this.panelback.Controls.Add(this.lanvariaBevel4);
            this.panelback.Controls.Add(this.lanvariaBevel5);
            this.panelback.Controls.Add(this.bd22);
            this.panelback.Controls.Add(this.bd23);
            this.panelback.Controls.Add(this.bd24);
            this.panelback.Controls.Add(this.bc32);
            this.panelback.Controls.Add(this.ba23);
            this.panelback.Controls.Add(this.bc33);
            this.panelback.Controls.Add(this.bc31);
            this.panelback.Controls.Add(this.bc34);
            this.panelback.Controls.Add(this.bc35);
            this.panelback.Controls.Add(this.bd25);
            this.panelback.Controls.Add(this.bd15);
            this.panelback.Controls.Add(this.ba13);
            this.panelback.Controls.Add(this.bc13);
            this.panelback.Controls.Add(this.bc14);
            this.panelback.Controls.Add(this.bc11);
            this.panelback.Controls.Add(this.bc12);
            this.panelback.Controls.Add(this.lanvariaBevel1);
            this.panelback.Controls.Add(this.bc24);
            this.panelback.Controls.Add(this.bc21);
            this.panelback.Controls.Add(this.bc23);
            this.panelback.Controls.Add(this.BuildB);
            this.panelback.Controls.Add(this.bd11);
            this.panelback.Controls.Add(this.LineTypeCombo);
            this.panelback.Controls.Add(this.lanvariaBevel2);
            this.panelback.Controls.Add(this.bd12);
            this.panelback.Controls.Add(this.bd13);
            this.panelback.Controls.Add(this.bd14);
            this.panelback.Controls.Add(this.bc22);
            this.panelback.Controls.Add(this.lblCaption);
            this.panelback.Controls.Add(this.bb15);
            this.panelback.Controls.Add(this.bd21);
            this.panelback.Controls.Add(this.bc15);
            this.panelback.Controls.Add(this.ba25);
            this.panelback.Controls.Add(this.ba15);
            this.panelback.Controls.Add(this.bc25);
            this.panelback.Controls.Add(this.lanvariaBevel3);
            this.panelback.Controls.Add(this.ba24);
            this.panelback.Controls.Add(this.ba14);
            this.panelback.Controls.Add(this.ba21);
            this.panelback.Controls.Add(this.ba22);
            this.panelback.Controls.Add(this.ba11);
            this.panelback.Controls.Add(this.bb11);
            this.panelback.Controls.Add(this.bb12);
            this.panelback.Controls.Add(this.SelectBtn);
            this.panelback.Controls.Add(this.bb13);
            this.panelback.Controls.Add(this.bb14);
            this.panelback.Controls.Add(this.pbComment);
            this.panelback.Location = new System.Drawing.Point(0, 30);
            this.panelback.Name = "panelback";
            this.panelback.Size = new System.Drawing.Size(170, 400);
            this.panelback.TabIndex = 8;
            // 
            // pbComment
            // 
            this.pbComment.BackColor = System.Drawing.Color.Transparent;
            this.pbComment.Location = new System.Drawing.Point(130, 4);
            this.pbComment.Name = "pbComment";
            this.pbComment.Size = new System.Drawing.Size(30, 30);
            this.pbComment.TabIndex = 0;
            this.pbComment.TabStop = false;
            this.pbComment.Tag = "10";
            this.pbComment.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.pbComment.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.pbComment.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.pbComment.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // ObjectPanelFormSVC
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(168, 428);
            this.ControlBox = false;
            this.Controls.Add(this.HeaderBox);
            this.Controls.Add(this.panelback);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ObjectPanelFormSVC";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ObjectPanelForm_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ObjectPanelForm_Closing);
            this.Load += new System.EventHandler(this.ObjectPanelForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectPanelForm_Paint);
            this.MouseLeave += new System.EventHandler(this.ObjectPanelForm_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectPanelForm_MouseMove);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ObjectPanelForm_KeyUp);
            this.panelback.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Replaces designer placeholder texts with localized strings. The combo items are cleared
        /// first, so repeated calls don't stack duplicates. Their order (transfers.auto,
        /// transfers.straight, transfers.3x) fixes what index 0, 1 and 2 mean to Rebuild and
        /// m_LineType.
        /// </summary>
        private void SetLanguage()
        {
            this.LineTypeCombo.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "transfers.auto", "Авто");
            LineTypeCombo.Properties.Items.Clear();
            LineTypeCombo.Properties.Items.AddRange(new object[]
                                          {
                                              lanvaria.Objects.Lang.Get(m_LangPref + "transfers.auto", "Авто"),
                                              lanvaria.Objects.Lang.Get(m_LangPref + "transfers.straight", "Прямая"),
                                              lanvaria.Objects.Lang.Get(m_LangPref + "transfers.3x", "3х-звенная")
                                          });
            this.lblCaption.Text = lanvaria.Objects.Lang.Get(m_LangPref + "selection", "Выделение");
            this.Hint.SetToolTip(SelectBtn, lanvaria.Objects.Lang.Get(m_LangPref + "selection", "Выделение"));
        }

        private void ObjectPanelForm_Load(object sender, EventArgs e)
        {
            // Selects the selection tool on load, so a type and caption are set before first use.
            ObjectBtn_Click(SelectBtn, null);
        }

        private void ObjectPanelForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close is cancelled, keeping the form alive, unless ClientStatic.SessionEnding
            // is set.
            if (ClientStatic.SessionEnding) return;
            e.Cancel = true;
        }

        /// <summary>
        /// Draws one palette button: chooses an icon from the Tag, assigns the tooltip lazily,
        /// fills the background, outlines active or hovered buttons and centers the icon.
        /// </summary>
        private void ObjectBtn_Paint(object sender, PaintEventArgs e)
        {
            if (this.DesignMode)
            {
                lanvariaButton b = sender as lanvariaButton;
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, b.Width - 1, b.Height - 1);
                e.Graphics.FillRectangle(Brushes.AliceBlue, 0, 0, b.Width, b.Height);
                return;
            }

            PictureBox CurrentButton = sender as PictureBox;
            string currentHint = Hint.GetToolTip(CurrentButton);
            // True when no tooltip exists yet, so the localized hint is looked up once per button
            // rather than on every repaint.
            bool Hint_was_set = currentHint == "" || currentHint == null;
            string tag = CurrentButton.Tag.ToString();
            Bitmap icon = null;
            // Tag "100" is the rebuild button, with its own resource icon and hint.
            if (tag == "100")
            {
                icon = XmlResource.GetImageByName("REDACTOR_build");
                if (Hint_was_set)
                {
                    string s = lanvaria.Objects.Lang.Get(this.m_LangPref + "rebuild", "Перестроить стрелки");
                    Hint.SetToolTip(CurrentButton, s);
                }
            }
            else if (tag.Length > 0)
            {
                // Other tags are EObjectH values, and int.Parse throws on a non-numeric tag. The
                // hint comes from the key objects.<tag>.hint under a different prefix than
                // m_LangPref, falling back to the type's default hint stripped of leading '#'.
                EObjectH t = (EObjectH) int.Parse(tag);
                if (Hint_was_set)
                {
                    string s1 = lanvaria.Service.ScriptLogicSpace.CObjectH.GetDefaultHint(t).TrimStart('#');
                    string s2 = "cli.modules.admin.scripts.objects." + tag + ".hint";
                    s1 = lanvaria.Objects.Lang.Get(s2, s1);
                    Hint.SetToolTip(CurrentButton, s1);
                }
                icon = ScriptRedactor.GetIconByType(t);
            }
            else
            {
                icon = XmlResource.GetImageByName("");
            }

            Color buttoncolor = Color.Empty;
            // Non-active buttons take the form background, so a deselected button loses its tint
            // when refreshed.
            if (ActiveBtn == sender)
                buttoncolor = Color.FromArgb(245, 244, 224);
            else
                buttoncolor = this.BackColor;

            Brush buttonbrush = new SolidBrush(buttoncolor);
            e.Graphics.FillRectangle(buttonbrush, CurrentButton.ClientRectangle);
            buttonbrush.Dispose();
            // One pixel is taken off each side because DrawRectangle's outline extends one pixel
            // past the given size; a 30x30 button gets a 29x29 rectangle that stays inside.
            Rectangle r = new Rectangle
                              {
                                  X = CurrentButton.ClientRectangle.X,
                                  Y = CurrentButton.ClientRectangle.Y,
                                  Width = CurrentButton.ClientRectangle.Width - 1,
                                  Height = CurrentButton.ClientRectangle.Height - 1
                              };
            // Active and hovered buttons share the same border; only the fill tells them apart.
            if (ActiveBtn == sender)
            {
                e.Graphics.DrawRectangle(Pens.LightSteelBlue, r);
            }
            else if (HoveredBtn == sender)
            {
                e.Graphics.DrawRectangle(Pens.LightSteelBlue, r);
            }

            int h = 0, w = 0;
            lock (icon) {
                h = icon.Height;
                w = icon.Width;
            }
            // Centers the icon; for a 30x30 button and a 16x16 icon, X = (30-16)/2 = 7 and Y = 7.
            // An icon larger than the button gets a negative offset and is clipped at the edges.
            Rectangle rect = new Rectangle
            {
                X = (CurrentButton.ClientRectangle.Width - w) / 2,
                Y = (CurrentButton.ClientRectangle.Height - h) / 2,
                Width = w,
                Height = h
            };
            CGraphic.DrawResourceImage(e.Graphics, icon, rect);
        }

        /// <summary>
        /// Handles both tool selection and the rebuild command, depending on the sender's Tag.
        /// </summary>
        private void ObjectBtn_Click(object sender, EventArgs e)
        {
            PictureBox judge = sender as PictureBox;
            string tag = judge.Tag.ToString();
            if (tag == "100")
            {
                // Passes the combo's index directly rather than m_LineType, and returns before
                // touching ActiveBtn, so the current tool stays selected.
                this.m_ParentEditor.Rebuild(this.LineTypeCombo.SelectedIndex);
                return;
            }
            // The previous button is remembered so it can be repainted without its highlight;
            // Refresh repaints at once through ObjectBtn_Paint.
            PictureBox PreviousActiveBtn = ActiveBtn;
            ActiveBtn = judge;
            // Example: pbComment, with Tag "10", sets m_SelectedType to (EObjectH)10 and the
            // caption to the text under objects.10.hint.
            int objectindex = Int32.Parse(tag);
            m_SelectedType = (EObjectH)objectindex;
            string s1 = lanvaria.Service.ScriptLogicSpace.CObjectH.GetDefaultHint(m_SelectedType).TrimStart('#');
            string s2 = "cli.modules.admin.scripts.objects." + tag + ".hint";
            lblCaption.Text = lanvaria.Objects.Lang.Get(s2, s1);

            if (PreviousActiveBtn != null)
                PreviousActiveBtn.Refresh();
            ActiveBtn.Refresh();
        }

        /// <summary>
        /// Repaints only when the hover moves to another button, then runs the form's mouse-move
        /// logic so hovering buttons still focuses the palette; that handler ignores its arguments,
        /// so nulls are passed.
        /// </summary>
        private void ObjectBtn_MouseMove(object sender, MouseEventArgs e)
        {
            if (HoveredBtn != sender)
            {
                HoveredBtn = sender as PictureBox;
                (sender as PictureBox).Refresh();
            }
            this.ObjectPanelForm_MouseMove(null, null);
        }

        /// <summary>
        /// Clears the hover only if this button still holds it, so a leave event from an old button
        /// can't erase a newer hover.
        /// </summary>
        private void ObjectBtn_MouseLeave(object sender, EventArgs e)
        {
            if (HoveredBtn == sender)
            {
                HoveredBtn = null;
                (sender as PictureBox).Refresh();
            }
        }

        /// <summary>
        /// Draws the bitmap below the header: the target starts at y = HeaderBox.Height, the source
        /// at 0. It is sized once from the client area at first paint; a 168x428 client with a
        /// 24-pixel header gives 168x404, and later resizes don't reallocate it.
        /// </summary>
        private void ObjectPanelForm_Paint(object sender, PaintEventArgs e)
        {
            if (bmp == null)
                bmp = new Bitmap(ClientRectangle.Width, ClientRectangle.Height - HeaderBox.Height);
            Rectangle rect = new Rectangle
            {
                X = 0,
                Y = HeaderBox.Height,
                Width = bmp.Width,
                Height = bmp.Height
            };
            e.Graphics.DrawImage(bmp, rect, rect.X, 0, rect.Width, rect.Height, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Draws the localized title centered in white; the font from CGraphic.GetFont is disposed
        /// after each paint.
        /// </summary>
        private void HeaderBox_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Font f = CGraphic.GetFont(8F);
            string s = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Инструменты (F10)");
            e.Graphics.DrawString(s, f, Brushes.White, HeaderBox.ClientRectangle, ClientStatic.SF_CenterCenter_dots);
            f.Dispose();
        }

        /// <summary>
        /// Returns the same field as SelectedType.
        /// </summary>
        public EObjectH CurrentType
        {
            get { return m_SelectedType; }
        }

        /// <summary>
        /// After an object is placed, the palette falls back to the selection tool.
        /// </summary>
        public void SetObjectCreated()
        {
            SetSelection();
        }

        public void SetSelection()
        {
            ObjectBtn_Click(SelectBtn, null);
        }

        /// <summary>
        /// Keys are forwarded to the owner when it implements IClientKeyDown, so editor shortcuts
        /// keep working while the palette has focus (KeyPreview is on). Only without such an owner
        /// does F10 hide the palette here.
        /// </summary>
        private void ObjectPanelForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F10)
            {
                if (Owner is IClientKeyDown)
                    ((IClientKeyDown)Owner).KeyDownFromMainForm(e);
                else
                {
                    this.Hide();
                    e.Handled = true;
                }
            }
            else
            {
                if (Owner is IClientKeyDown)
                    ((IClientKeyDown)Owner).KeyDownFromMainForm(e);
                else
                    e.Handled = false;
            }
        }

        /// <summary>
        /// Forwards key releases to an owner implementing IgalriTraKeyUp; otherwise the event is
        /// left unhandled.
        /// </summary>
        private void ObjectPanelForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (Owner is IgalriTraKeyUp)
                ((IgalriTraKeyUp)Owner).KeyUpFromMainForm(e);
            else
                e.Handled = false;
        }

        /// <summary>
        /// Guards the focus grab in ObjectPanelForm_MouseMove; MouseLeave resets it to false.
        /// </summary>
        bool AlreadyAbove = false;

        /// <summary>
        /// While AlreadyAbove is false, each move gives the palette focus and repaints it, so key
        /// presses reach the KeyDown handler.
        /// </summary>
        private void ObjectPanelForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (!AlreadyAbove)
            {
                this.Focus();
                this.Refresh();
            }
        }

        /// <summary>
        /// Hands focus back when the pointer leaves: first to the owner form, then to the editor's
        /// parent form and the editor control, so typing goes to the editor.
        /// </summary>
        private void ObjectPanelForm_MouseLeave(object sender, EventArgs e)
        {
            AlreadyAbove = false;
            if (this.Owner != null)
                this.Owner.Focus();
            if (m_ParentEditor != null)
            {
                Form owner = m_ParentEditor.ParentForm;
                owner.Focus();
                m_ParentEditor.Focus();
            }
        }

        /// <summary>
        /// A combo with no selection reports -1; clamping keeps m_LineType at 0 or above.
        /// </summary>
        private void LineTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_LineType = LineTypeCombo.SelectedIndex;
            if (m_LineType < 0)
                m_LineType = 0;
        }

        /// <summary>
        /// Collapse state, plus the height to restore; m_Height stays 0 until the first collapse
        /// records the expanded height.
        /// </summary>
        bool m_ViewedLarge = true;
        int m_Height = 0;

        /// <summary>
        /// Each header double-click toggles between the full and collapsed palette.
        /// </summary>
        private void HeaderBox_DoubleClick(object sender, EventArgs e)
        {
            m_ViewedLarge = !m_ViewedLarge;
            this.UpdateFormSize();
        }

        /// <summary>
        /// Collapsing hides the button panel and sets height to header height plus 2. Example: a
        /// form of height H stores H in m_Height and shrinks to 26 with a 24-pixel header;
        /// expanding restores H. m_Height is recorded only while it is 0, so later collapses keep
        /// that first value.
        /// </summary>
        private void UpdateFormSize()
        {
            if (m_ViewedLarge)
            {
                panelback.Visible = true;
                this.Height = m_Height;
            }
            else
            {
                if (m_Height <= 0)
                    m_Height = this.Height;
                this.Height = HeaderBox.Height + 2;
                panelback.Visible = false;
            }
        }
    }
}
