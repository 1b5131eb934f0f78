/*
 * A floating tool window for the script editor that shows a grid of picture-box buttons whose Tag
 * strings hold numeric EObjectH codes. Clicking a button stores that code as the selected type,
 * marks the button active and shows its localized hint in the caption. The one exception is Tag
 * "100", which asks the parent editor to rebuild using the line-type combo's index. The paint
 * handler draws each button's icon, fills in missing tooltips on first paint and highlights the
 * active and hovered buttons. Closing is cancelled unless the session is ending, the header
 * double-click collapses or expands the panel, and key events are forwarded to the owner form.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Static;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// окошко, которое отображает кнопки для выбора объектов перед их вставкой на полотно.
    /// </summary>
    public class ObjectPanelFormTalk : galriTra.Controls.lanvariaForm
    {
        /// <summary>
        /// кнопка выделения
        /// </summary>
        private PictureBox SelectBtn;
        /// <summary>
        /// выбранный тип объекта
        /// </summary>
        private EObjectH m_SelectedType;
        /// <summary>
        /// выбранный тип линии
        /// </summary>
        private int m_LineType = 0;
        /// <summary>
        /// выбранный тип объекта
        /// </summary>
        public EObjectH SelectedType
        {
            get
            {
                // Changed only in ObjectBtn_Click, where it is parsed from the active button's
                // Tag.
                return m_SelectedType;
            }
        }
        /// <summary>
        /// выбранный тип линии
        /// </summary>
        public int LineType
        {
            get
            {
                return m_LineType;
            }
            set
            {
                // The setter stores any value without clamping and does not move the combo's
                // selection. The combo handler clamps negatives to 0.
                m_LineType = value;
            }
        }
        private galriTra.Controls.lanvariaBevel lanvariaBevel1;
        private galriTra.Controls.PictureBoxMovingForm HeaderBox;
        private ToolTip Hint;
        private lanvariaComboBox2 LineTypeCombo;
        private PictureBox BuildB;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created once on the first form paint, sized from the client area at that moment. Later
        /// resizes do not recreate it.
        /// </summary>
        private Bitmap bmp = null;
        /// <summary>
        /// текущая из кнопок, над которой небходимо отобразить подсказку
        /// </summary>
        private PictureBox HoveredBtn = null;
        /// <summary>
        /// кнопка которая активна, то есть нажата
        /// </summary>
        private PictureBox ActiveBtn = null;
        private lanvariaBevel lanvariaBevel2;
        private lanvariaLabel lblCaption;
        /// <summary>
        /// Tool buttons in 30-pixel grid cells. Each Tag string is the EObjectH code that
        /// ObjectBtn_Click and ObjectBtn_Paint parse. InitializeComponent hides several of them,
        /// and bd25 has no event handlers attached.
        /// </summary>
        private PictureBox ba23;
        private PictureBox ba24;
        private PictureBox ba14;
        private PictureBox ba21;
        private PictureBox ba22;
        private PictureBox ba13;
        private PictureBox ba11;
        private PictureBox ba12;
        private PictureBox bb12;
        private PictureBox bb24;
        private PictureBox bb21;
        private PictureBox bb13;
        private PictureBox bb14;
        private PictureBox bc13;
        private PictureBox bc14;
        private PictureBox bc11;
        private PictureBox bc12;
        private PictureBox bb22;
        private PictureBox bb23;
        private PictureBox bb11;
        private PictureBox bc24;
        private PictureBox bc21;
        private PictureBox bc23;
        private PictureBox bd11;
        private PictureBox bd12;
        private PictureBox bd13;
        private PictureBox bd14;
        private PictureBox bc22;
        private PictureBox bb15;
        private PictureBox bc15;
        private PictureBox ba25;
        private PictureBox ba15;
        private PictureBox bb25;
        private PictureBox bc25;
        private lanvariaBevel lanvariaBevel3;
        private lanvariaBevel lanvariaBevel4;
        private lanvariaBevel lanvariaBevel5;
        private PictureBox bd21;
        private PictureBox bd22;
        private PictureBox bd23;
        private PictureBox bd15;
        private PictureBox bd24;
        private PictureBox bd25;
        private Panel panelback;
        private PictureBox pbComment;
        private PictureBox bc35;
        private PictureBox bc32;
        private PictureBox bc34;
        private PictureBox bc31;
        private PictureBox bc33;


        /// <summary>
        /// редактор сценария, в котором все происходит
        /// </summary>
        private ScriptEditorHolderControl m_ParentEditor = null;

        /// <summary>
        /// Prefix for localization keys. Lang.Get receives the prefix plus a suffix, together with
        /// a fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.instruments.";


        /// <summary>
        /// SetLanguage must run after InitializeComponent, because it replaces the designer's "#"
        /// placeholder items and texts. The combo colours then override the designer values with
        /// ClientColors entries at index 3.
        /// </summary>
        public ObjectPanelFormTalk(ScriptEditorHolderControl parenteditor)
        {
            InitializeComponent();
            SetLanguage();
            this.HeaderBox.BackColor = ClientColors.c_HeaderBack;

            LineTypeCombo.Properties.Appearance.BorderColor = ClientColors.c_ButtonBorderColor[3];
            LineTypeCombo.Properties.AppearanceDisabled.BackColor = ClientColors.c_ButtonBackTopColor[3];
            LineTypeCombo.Properties.AppearanceDropDown.BorderColor = ClientColors.c_ButtonBorderColor[3];

            // Used by the rebuild button and by MouseLeave to hand focus back to the editor.
            m_ParentEditor = parenteditor;
            Hint.ShowAlways = false;
            // Tooltips appear after 1 second, reappear after 1 second and vanish after 5 seconds.
            Hint.InitialDelay = 1000;
            Hint.ReshowDelay = 1000;
            Hint.AutoPopDelay = 5000;
            Hint.Active = true;
        }

        /// <summary>
        /// The Hint tooltip was created with this.components, so disposing components also releases
        /// it.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #region Код, автоматически созданный конструктором форм Windows
        /// <summary>
        /// Требуемый метод для поддержки конструктора - не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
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
            this.bb24 = new System.Windows.Forms.PictureBox();
            this.bb21 = new System.Windows.Forms.PictureBox();
            this.bb13 = new System.Windows.Forms.PictureBox();
            this.bb14 = new System.Windows.Forms.PictureBox();
            this.bc13 = new System.Windows.Forms.PictureBox();
            this.bc14 = new System.Windows.Forms.PictureBox();
            this.bc11 = new System.Windows.Forms.PictureBox();
            this.bc12 = new System.Windows.Forms.PictureBox();
            this.bb22 = new System.Windows.Forms.PictureBox();
            this.bb23 = new System.Windows.Forms.PictureBox();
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
            this.bb25 = new System.Windows.Forms.PictureBox();
            this.bc25 = new System.Windows.Forms.PictureBox();
            this.lanvariaBevel3 = new galriTra.Controls.lanvariaBevel();
            this.lanvariaBevel4 = new galriTra.Controls.lanvariaBevel();
            this.lanvariaBevel5 = new galriTra.Controls.lanvariaBevel();
            this.bd22 = new System.Windows.Forms.PictureBox();
            this.bd23 = new System.Windows.Forms.PictureBox();
            this.bd15 = new System.Windows.Forms.PictureBox();
            this.bd24 = new System.Windows.Forms.PictureBox();
            this.bd25 = new System.Windows.Forms.PictureBox();
            this.bc35 = new System.Windows.Forms.PictureBox();
            this.bc32 = new System.Windows.Forms.PictureBox();
            this.bc34 = new System.Windows.Forms.PictureBox();
            this.bc31 = new System.Windows.Forms.PictureBox();
            this.bc33 = new System.Windows.Forms.PictureBox();
            this.panelback = new System.Windows.Forms.Panel();
            this.pbComment = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.LineTypeCombo.Properties)).BeginInit();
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
            this.ba23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // ba12
            // 
            this.ba12.BackColor = System.Drawing.Color.Transparent;
            this.ba12.Location = new System.Drawing.Point(40, 50);
            this.ba12.Name = "ba12";
            this.ba12.Size = new System.Drawing.Size(30, 30);
            this.ba12.TabIndex = 0;
            this.ba12.TabStop = false;
            this.ba12.Tag = "307";
            this.ba12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb12
            // 
            this.bb12.BackColor = System.Drawing.Color.Transparent;
            this.bb12.Location = new System.Drawing.Point(40, 120);
            this.bb12.Name = "bb12";
            this.bb12.Size = new System.Drawing.Size(30, 30);
            this.bb12.TabIndex = 0;
            this.bb12.TabStop = false;
            this.bb12.Tag = "302";
            this.bb12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // SelectBtn
            // 
            this.SelectBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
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
            this.SelectBtn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.SelectBtn.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Lowered;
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
            // bb24
            // 
            this.bb24.BackColor = System.Drawing.Color.Transparent;
            this.bb24.Location = new System.Drawing.Point(100, 150);
            this.bb24.Name = "bb24";
            this.bb24.Size = new System.Drawing.Size(30, 30);
            this.bb24.TabIndex = 0;
            this.bb24.TabStop = false;
            this.bb24.Tag = "309";
            this.bb24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb21
            // 
            this.bb21.BackColor = System.Drawing.Color.Transparent;
            this.bb21.Location = new System.Drawing.Point(10, 150);
            this.bb21.Name = "bb21";
            this.bb21.Size = new System.Drawing.Size(30, 30);
            this.bb21.TabIndex = 0;
            this.bb21.TabStop = false;
            this.bb21.Tag = "306";
            this.bb21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb13
            // 
            this.bb13.BackColor = System.Drawing.Color.Transparent;
            this.bb13.Location = new System.Drawing.Point(70, 120);
            this.bb13.Name = "bb13";
            this.bb13.Size = new System.Drawing.Size(30, 30);
            this.bb13.TabIndex = 0;
            this.bb13.TabStop = false;
            this.bb13.Tag = "303";
            this.bb13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.bb14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc13
            // 
            this.bc13.BackColor = System.Drawing.Color.Transparent;
            this.bc13.Location = new System.Drawing.Point(70, 190);
            this.bc13.Name = "bc13";
            this.bc13.Size = new System.Drawing.Size(30, 30);
            this.bc13.TabIndex = 0;
            this.bc13.TabStop = false;
            this.bc13.Tag = "112";
            this.bc13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc14
            // 
            this.bc14.BackColor = System.Drawing.Color.Transparent;
            this.bc14.Location = new System.Drawing.Point(100, 190);
            this.bc14.Name = "bc14";
            this.bc14.Size = new System.Drawing.Size(30, 30);
            this.bc14.TabIndex = 0;
            this.bc14.TabStop = false;
            this.bc14.Tag = "120";
            this.bc14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc11
            // 
            this.bc11.BackColor = System.Drawing.Color.Transparent;
            this.bc11.Location = new System.Drawing.Point(10, 190);
            this.bc11.Name = "bc11";
            this.bc11.Size = new System.Drawing.Size(30, 30);
            this.bc11.TabIndex = 0;
            this.bc11.TabStop = false;
            this.bc11.Tag = "109";
            this.bc11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc12
            // 
            this.bc12.BackColor = System.Drawing.Color.Transparent;
            this.bc12.Location = new System.Drawing.Point(40, 190);
            this.bc12.Name = "bc12";
            this.bc12.Size = new System.Drawing.Size(30, 30);
            this.bc12.TabIndex = 0;
            this.bc12.TabStop = false;
            this.bc12.Tag = "116";
            this.bc12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb22
            // 
            this.bb22.BackColor = System.Drawing.Color.Transparent;
            this.bb22.Location = new System.Drawing.Point(40, 150);
            this.bb22.Name = "bb22";
            this.bb22.Size = new System.Drawing.Size(30, 30);
            this.bb22.TabIndex = 0;
            this.bb22.TabStop = false;
            this.bb22.Tag = "308";
            this.bb22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb23
            // 
            this.bb23.BackColor = System.Drawing.Color.Transparent;
            this.bb23.Location = new System.Drawing.Point(70, 150);
            this.bb23.Name = "bb23";
            this.bb23.Size = new System.Drawing.Size(30, 30);
            this.bb23.TabIndex = 0;
            this.bb23.TabStop = false;
            this.bb23.Tag = "305";
            this.bb23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb11
            // 
            this.bb11.BackColor = System.Drawing.Color.Transparent;
            this.bb11.Location = new System.Drawing.Point(10, 120);
            this.bb11.Name = "bb11";
            this.bb11.Size = new System.Drawing.Size(30, 30);
            this.bb11.TabIndex = 0;
            this.bb11.TabStop = false;
            this.bb11.Tag = "301";
            this.bb11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc24
            // 
            this.bc24.BackColor = System.Drawing.Color.Transparent;
            this.bc24.Location = new System.Drawing.Point(100, 220);
            this.bc24.Name = "bc24";
            this.bc24.Size = new System.Drawing.Size(30, 30);
            this.bc24.TabIndex = 0;
            this.bc24.TabStop = false;
            this.bc24.Tag = "115";
            this.bc24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc21
            // 
            this.bc21.BackColor = System.Drawing.Color.Transparent;
            this.bc21.Location = new System.Drawing.Point(10, 220);
            this.bc21.Name = "bc21";
            this.bc21.Size = new System.Drawing.Size(30, 30);
            this.bc21.TabIndex = 0;
            this.bc21.TabStop = false;
            this.bc21.Tag = "117";
            this.bc21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc23
            // 
            this.bc23.BackColor = System.Drawing.Color.Transparent;
            this.bc23.Location = new System.Drawing.Point(70, 220);
            this.bc23.Name = "bc23";
            this.bc23.Size = new System.Drawing.Size(30, 30);
            this.bc23.TabIndex = 0;
            this.bc23.TabStop = false;
            this.bc23.Tag = "113";
            this.bc23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // BuildB
            // 
            this.BuildB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BuildB.BackColor = System.Drawing.Color.Transparent;
            this.BuildB.Location = new System.Drawing.Point(130, 390);
            this.BuildB.Name = "BuildB";
            this.BuildB.Size = new System.Drawing.Size(30, 30);
            this.BuildB.TabIndex = 0;
            this.BuildB.TabStop = false;
            this.BuildB.Tag = "100";
            this.BuildB.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.BuildB.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.BuildB.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.BuildB.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd11
            // 
            this.bd11.BackColor = System.Drawing.Color.Transparent;
            this.bd11.Location = new System.Drawing.Point(10, 290);
            this.bd11.Name = "bd11";
            this.bd11.Size = new System.Drawing.Size(30, 30);
            this.bd11.TabIndex = 0;
            this.bd11.TabStop = false;
            this.bd11.Tag = "401";
            this.bd11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // LineTypeCombo
            // 
            this.LineTypeCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LineTypeCombo.EditValue = "#Авто";
            this.LineTypeCombo.HighLightColor = System.Drawing.Color.Empty;
            this.LineTypeCombo.Location = new System.Drawing.Point(10, 395);
            this.LineTypeCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.Name = "LineTypeCombo";
            this.LineTypeCombo.Properties.AllowFocused = false;
            this.LineTypeCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LineTypeCombo.Properties.Appearance.Options.UseBorderColor = true;
            this.LineTypeCombo.Properties.Appearance.Options.UseFont = true;
            this.LineTypeCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.LineTypeCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.LineTypeCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.LineTypeCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.LineTypeCombo.Properties.AutoHeight = false;
            this.LineTypeCombo.Properties.DropDownRows = 20;
            this.LineTypeCombo.Properties.Items.AddRange(new object[] {
            "#Авто",
            "#Прямая",
            "#3х-звенная"});
            this.LineTypeCombo.Properties.ShowPopupShadow = false;
            this.LineTypeCombo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.LineTypeCombo.Size = new System.Drawing.Size(110, 19);
            this.LineTypeCombo.TabIndex = 3;
            this.LineTypeCombo.UseLeftDots = false;
            this.LineTypeCombo.SelectedIndexChanged += new System.EventHandler(this.LineTypeCombo_SelectedIndexChanged);
            // 
            // lanvariaBevel2
            // 
            this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.Lowered;
            this.lanvariaBevel2.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel2.LineMargin = 0;
            this.lanvariaBevel2.Location = new System.Drawing.Point(10, 380);
            this.lanvariaBevel2.Name = "lanvariaBevel2";
            this.lanvariaBevel2.Size = new System.Drawing.Size(150, 4);
            this.lanvariaBevel2.TabIndex = 4;
            this.lanvariaBevel2.Text = "lanvariaBevel1";
            // 
            // bd12
            // 
            this.bd12.BackColor = System.Drawing.Color.Transparent;
            this.bd12.Location = new System.Drawing.Point(40, 290);
            this.bd12.Name = "bd12";
            this.bd12.Size = new System.Drawing.Size(30, 30);
            this.bd12.TabIndex = 5;
            this.bd12.TabStop = false;
            this.bd12.Tag = "405";
            this.bd12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd13
            // 
            this.bd13.BackColor = System.Drawing.Color.Transparent;
            this.bd13.Location = new System.Drawing.Point(70, 290);
            this.bd13.Name = "bd13";
            this.bd13.Size = new System.Drawing.Size(30, 30);
            this.bd13.TabIndex = 5;
            this.bd13.TabStop = false;
            this.bd13.Tag = "404";
            this.bd13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd14
            // 
            this.bd14.BackColor = System.Drawing.Color.Transparent;
            this.bd14.Location = new System.Drawing.Point(100, 290);
            this.bd14.Name = "bd14";
            this.bd14.Size = new System.Drawing.Size(30, 30);
            this.bd14.TabIndex = 5;
            this.bd14.TabStop = false;
            this.bd14.Tag = "403";
            this.bd14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc22
            // 
            this.bc22.BackColor = System.Drawing.Color.Transparent;
            this.bc22.Location = new System.Drawing.Point(40, 220);
            this.bc22.Name = "bc22";
            this.bc22.Size = new System.Drawing.Size(30, 30);
            this.bc22.TabIndex = 5;
            this.bc22.TabStop = false;
            this.bc22.Tag = "107";
            this.bc22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // lblCaption
            // 
            this.lblCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCaption.ForeColor = System.Drawing.Color.Gray;
            this.lblCaption.Location = new System.Drawing.Point(10, 353);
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
            this.bb15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd21
            // 
            this.bd21.BackColor = System.Drawing.Color.Transparent;
            this.bd21.Location = new System.Drawing.Point(10, 320);
            this.bd21.Name = "bd21";
            this.bd21.Size = new System.Drawing.Size(30, 30);
            this.bd21.TabIndex = 5;
            this.bd21.TabStop = false;
            this.bd21.Tag = "121";
            this.bd21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc15
            // 
            this.bc15.BackColor = System.Drawing.Color.Transparent;
            this.bc15.Location = new System.Drawing.Point(130, 190);
            this.bc15.Name = "bc15";
            this.bc15.Size = new System.Drawing.Size(30, 30);
            this.bc15.TabIndex = 0;
            this.bc15.TabStop = false;
            this.bc15.Tag = "125";
            this.bc15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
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
            this.ba15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.ba15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bb25
            // 
            this.bb25.BackColor = System.Drawing.Color.Transparent;
            this.bb25.Location = new System.Drawing.Point(130, 150);
            this.bb25.Name = "bb25";
            this.bb25.Size = new System.Drawing.Size(30, 30);
            this.bb25.TabIndex = 0;
            this.bb25.TabStop = false;
            this.bb25.Tag = "207";
            this.bb25.Visible = false;
            this.bb25.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb25.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bb25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc25
            // 
            this.bc25.BackColor = System.Drawing.Color.Transparent;
            this.bc25.Location = new System.Drawing.Point(130, 220);
            this.bc25.Name = "bc25";
            this.bc25.Size = new System.Drawing.Size(30, 30);
            this.bc25.TabIndex = 0;
            this.bc25.TabStop = false;
            this.bc25.Tag = "108";
            this.bc25.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc25.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // lanvariaBevel3
            // 
            this.lanvariaBevel3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.lanvariaBevel3.BevelType = galriTra.Controls.EBevelType.Lowered;
            this.lanvariaBevel3.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel3.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel3.LineMargin = 0;
            this.lanvariaBevel3.Location = new System.Drawing.Point(10, 180);
            this.lanvariaBevel3.Name = "lanvariaBevel3";
            this.lanvariaBevel3.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel3.TabIndex = 1;
            this.lanvariaBevel3.Text = "lanvariaBevel1";
            // 
            // lanvariaBevel4
            // 
            this.lanvariaBevel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.lanvariaBevel4.BevelType = galriTra.Controls.EBevelType.Lowered;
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
            this.lanvariaBevel5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.lanvariaBevel5.BevelType = galriTra.Controls.EBevelType.Lowered;
            this.lanvariaBevel5.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel5.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel5.LineMargin = 0;
            this.lanvariaBevel5.Location = new System.Drawing.Point(10, 280);
            this.lanvariaBevel5.Name = "lanvariaBevel5";
            this.lanvariaBevel5.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel5.TabIndex = 1;
            this.lanvariaBevel5.Text = "lanvariaBevel1";
            // 
            // bd22
            // 
            this.bd22.BackColor = System.Drawing.Color.Transparent;
            this.bd22.Location = new System.Drawing.Point(40, 320);
            this.bd22.Name = "bd22";
            this.bd22.Size = new System.Drawing.Size(30, 30);
            this.bd22.TabIndex = 5;
            this.bd22.TabStop = false;
            this.bd22.Tag = "122";
            this.bd22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd23
            // 
            this.bd23.BackColor = System.Drawing.Color.Transparent;
            this.bd23.Location = new System.Drawing.Point(70, 320);
            this.bd23.Name = "bd23";
            this.bd23.Size = new System.Drawing.Size(30, 30);
            this.bd23.TabIndex = 7;
            this.bd23.TabStop = false;
            this.bd23.Tag = "123";
            this.bd23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd15
            // 
            this.bd15.BackColor = System.Drawing.Color.Transparent;
            this.bd15.Location = new System.Drawing.Point(130, 290);
            this.bd15.Name = "bd15";
            this.bd15.Size = new System.Drawing.Size(30, 30);
            this.bd15.TabIndex = 5;
            this.bd15.TabStop = false;
            this.bd15.Tag = "0";
            this.bd15.Visible = false;
            this.bd15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd24
            // 
            this.bd24.BackColor = System.Drawing.Color.Transparent;
            this.bd24.Location = new System.Drawing.Point(100, 320);
            this.bd24.Name = "bd24";
            this.bd24.Size = new System.Drawing.Size(30, 30);
            this.bd24.TabIndex = 8;
            this.bd24.TabStop = false;
            this.bd24.Tag = "124";
            this.bd24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bd24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bd25
            // 
            this.bd25.BackColor = System.Drawing.Color.Transparent;
            this.bd25.Location = new System.Drawing.Point(130, 320);
            this.bd25.Name = "bd25";
            this.bd25.Size = new System.Drawing.Size(30, 30);
            this.bd25.TabIndex = 8;
            this.bd25.TabStop = false;
            this.bd25.Tag = "0";
            this.bd25.Visible = false;
            // 
            // bc35
            // 
            this.bc35.BackColor = System.Drawing.Color.Transparent;
            this.bc35.Location = new System.Drawing.Point(130, 250);
            this.bc35.Name = "bc35";
            this.bc35.Size = new System.Drawing.Size(30, 30);
            this.bc35.TabIndex = 0;
            this.bc35.TabStop = false;
            this.bc35.Tag = "107";
            this.bc35.Visible = false;
            this.bc35.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc35.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc35.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc35.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc32
            // 
            this.bc32.BackColor = System.Drawing.Color.Transparent;
            this.bc32.Location = new System.Drawing.Point(40, 250);
            this.bc32.Name = "bc32";
            this.bc32.Size = new System.Drawing.Size(30, 30);
            this.bc32.TabIndex = 5;
            this.bc32.TabStop = false;
            this.bc32.Tag = "110";
            this.bc32.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc32.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc32.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc32.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc34
            // 
            this.bc34.BackColor = System.Drawing.Color.Transparent;
            this.bc34.Location = new System.Drawing.Point(100, 250);
            this.bc34.Name = "bc34";
            this.bc34.Size = new System.Drawing.Size(30, 30);
            this.bc34.TabIndex = 0;
            this.bc34.TabStop = false;
            this.bc34.Tag = "128";
            this.bc34.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc34.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc34.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc34.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc31
            // 
            this.bc31.BackColor = System.Drawing.Color.Transparent;
            this.bc31.Location = new System.Drawing.Point(10, 250);
            this.bc31.Name = "bc31";
            this.bc31.Size = new System.Drawing.Size(30, 30);
            this.bc31.TabIndex = 0;
            this.bc31.TabStop = false;
            this.bc31.Tag = "114";
            this.bc31.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc31.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc31.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc31.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // bc33
            // 
            this.bc33.BackColor = System.Drawing.Color.Transparent;
            this.bc33.Location = new System.Drawing.Point(70, 250);
            this.bc33.Name = "bc33";
            this.bc33.Size = new System.Drawing.Size(30, 30);
            this.bc33.TabIndex = 0;
            this.bc33.TabStop = false;
            this.bc33.Tag = "129";
            this.bc33.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc33.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc33.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.bc33.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // panelback
            // 
            this.panelback.Controls.Add(this.ba15);
            this.panelback.Controls.Add(this.ba13);
            this.panelback.Controls.Add(this.ba11);
            this.panelback.Controls.Add(this.ba12);
            this.panelback.Controls.Add(this.bb12);
            this.panelback.Controls.Add(this.SelectBtn);
            this.panelback.Controls.Add(this.lanvariaBevel1);
            this.panelback.Controls.Add(this.bb25);
            this.panelback.Controls.Add(this.bc25);
            this.panelback.Controls.Add(this.lanvariaBevel3);
            this.panelback.Controls.Add(this.bd22);
            this.panelback.Controls.Add(this.lanvariaBevel4);
            this.panelback.Controls.Add(this.bb24);
            this.panelback.Controls.Add(this.bb21);
            this.panelback.Controls.Add(this.bb13);
            this.panelback.Controls.Add(this.bb14);
            this.panelback.Controls.Add(this.bc13);
            this.panelback.Controls.Add(this.bc14);
            this.panelback.Controls.Add(this.bc11);
            this.panelback.Controls.Add(this.bc12);
            this.panelback.Controls.Add(this.bb22);
            this.panelback.Controls.Add(this.bb23);
            this.panelback.Controls.Add(this.bb11);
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
            this.panelback.Controls.Add(this.bd15);
            this.panelback.Controls.Add(this.bd24);
            this.panelback.Controls.Add(this.bd25);
            this.panelback.Controls.Add(this.bc35);
            this.panelback.Controls.Add(this.bc32);
            this.panelback.Controls.Add(this.bc34);
            this.panelback.Controls.Add(this.bc31);
            this.panelback.Controls.Add(this.bc33);
            this.panelback.Controls.Add(this.bd23);
            this.panelback.Controls.Add(this.lanvariaBevel5);
            this.panelback.Controls.Add(this.ba25);
            this.panelback.Controls.Add(this.ba23);
            this.panelback.Controls.Add(this.ba24);
            this.panelback.Controls.Add(this.ba14);
            this.panelback.Controls.Add(this.ba21);
            this.panelback.Controls.Add(this.ba22);
            this.panelback.Controls.Add(this.pbComment);
            this.panelback.Location = new System.Drawing.Point(0, 30);
            this.panelback.Name = "panelback";
            this.panelback.Size = new System.Drawing.Size(170, 430);
            this.panelback.TabIndex = 9;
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
            this.pbComment.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            this.pbComment.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            // 
            // ObjectPanelFormTalk
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(168, 458);
            this.ControlBox = false;
            this.Controls.Add(this.HeaderBox);
            this.Controls.Add(this.panelback);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ObjectPanelFormTalk";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ObjectPanelForm_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ObjectPanelForm_Closing);
            this.Load += new System.EventHandler(this.ObjectPanelForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectPanelForm_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectPanelForm_MouseMove);
            this.MouseLeave += new System.EventHandler(this.ObjectPanelForm_MouseLeave);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ObjectPanelForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.LineTypeCombo.Properties)).EndInit();
            this.panelback.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// установить язык
        /// </summary>
        private void SetLanguage()
        {
            // Items are re-added in a fixed order: 0 auto, 1 straight, 2 three-link. That index
            // becomes LineType and the argument to Rebuild, so the order must not change.
            LineTypeCombo.EditValue = Lang.Get(m_LangPref + "transfers.auto", "Авто");
            LineTypeCombo.Properties.Items.Clear();
            LineTypeCombo.Properties.Items.AddRange(new string[] {
				Lang.Get(m_LangPref + "transfers.auto", "Авто"),
				Lang.Get(m_LangPref + "transfers.straight", "Прямая"),
				Lang.Get(m_LangPref + "transfers.3x", "3х-звенная")});

            // Because SelectBtn now has a non-empty tooltip, the lazy tooltip step in
            // ObjectBtn_Paint leaves it alone.
            string selhint = Lang.Get(m_LangPref + "selection", "Выделение");
            lblCaption.Text = selhint;
            Hint.SetToolTip(SelectBtn, selhint);            
        }

        #endregion
        /// <summary>
        /// при загрузке формы делать выделение активной кнопкой.
        /// </summary>
        private void ObjectPanelForm_Load(object sender, EventArgs e)
        {
            // Activates SelectBtn (Tag "0"), so SelectedType starts as EObjectH 0. The caption
            // text from SetLanguage is replaced by the hint looked up under "objects.0.hint".
            ObjectBtn_Click(SelectBtn, null);
        }
        /// <summary>
        /// при закрытии формы отменить закрытие, если сеанс не завершается.
        /// </summary>
        private void ObjectPanelForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing goes ahead only while the session is ending. Otherwise it is cancelled, so
            // the window survives and can only be hidden, for example with F10.
            if (ClientStatic.SessionEnding)
            {
                return;
            }
            e.Cancel = true;
        }
        /// <summary>
        /// отрисовка картинок на кнопках.
        /// </summary>
        private void ObjectBtn_Paint(object sender, PaintEventArgs e)
        {
            // In the designer, a placeholder frame is drawn instead of icons.
            if (DesignMode)
            {
                galriTra.Controls.lanvariaButton b = sender as galriTra.Controls.lanvariaButton;
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, b.Width - 1, b.Height - 1);
                e.Graphics.FillRectangle(Brushes.AliceBlue, 0, 0, b.Width, b.Height);
                return;
            }
            PictureBox btn = sender as PictureBox;
            bool getHint = false;
            // Tooltips are filled in lazily on the first paint of a button that has none. After
            // that the stored text is reused and no further language lookups happen.
            if (Hint.GetToolTip(btn) == "" || Hint.GetToolTip(btn) == null)
            {
                getHint = true;
            }
            string tag = btn.Tag.ToString();
            Bitmap icon = null;
            // Tag "100" is the rebuild button, with a fixed image and the "rebuild" hint. Any
            // other non-empty tag must parse as an integer, or int.Parse throws.
            if (tag == "100")
            {
                icon = XmlResource.GetImageByName("REDACTOR_build");
                if (getHint)
                {
                    string hint = Lang.Get(m_LangPref + "rebuild", "Перестроить стрелки");
                    Hint.SetToolTip(btn, hint);
                }
            }
            else if (tag.Length > 0)
            {
                EObjectH type = (EObjectH)(int.Parse(tag));
                if (getHint)
                {
                    // Example: ba23 has Tag "105", giving type 105. Its hint key is
                    // "cli.modules.admin.scripts.objects.105.hint", falling back to the default
                    // hint with its leading '#' trimmed.
                    string hint = lanvaria.Service.ScriptLogicSpace.CObjectH.GetDefaultHint(type).TrimStart('#');
                    string phLangPath = "cli.modules.admin.scripts.objects." + tag + ".hint";
                    hint = Lang.Get(phLangPath, hint);

                    Hint.SetToolTip(btn, hint);
                }

                icon = ScriptRedactor.GetIconByType(type);
            }
            else
            {
                icon = XmlResource.GetImageByName("");
            }

            Color bgc = Color.Empty;
            // The active button gets a fixed light fill colour; all others are filled with the
            // form's back colour.
            if (ActiveBtn == sender)
            {
                bgc = Color.FromArgb(245, 244, 224);
            }
            else
            {
                bgc = this.BackColor;
            }
            SolidBrush s = new SolidBrush(bgc);
            e.Graphics.FillRectangle(s, btn.ClientRectangle);
            s.Dispose();

            // The rectangle is one pixel smaller so the frame's right and bottom edges land inside
            // the 30x30 box, at 0..29.
            Rectangle r = new Rectangle(btn.ClientRectangle.X, btn.ClientRectangle.Y, btn.ClientRectangle.Width - 1, btn.ClientRectangle.Height - 1);
            if (ActiveBtn == sender)
            {
                e.Graphics.DrawRectangle(Pens.LightSteelBlue, r);
            }
            else if (HoveredBtn == sender)
            {
                e.Graphics.DrawRectangle(Pens.LightSteelBlue, r);
            }

            int width = 0;
            int height = 0;
            // The size is read under a lock on the bitmap instance. The icon must not be null
            // here, since lock on null throws.
            lock (icon)
            {
                height = icon.Height;
                width = icon.Width;
            }
            // Centres the icon. A 16x16 icon in a 30x30 button is drawn at (7,7). An icon larger
            // than the button gets a negative offset and is clipped.
            Rectangle ir = new Rectangle((btn.ClientRectangle.Width - width) / 2, (btn.ClientRectangle.Height - height) / 2, width, height);
            CGraphic.DrawResourceImage(e.Graphics, icon, ir);
        }
        /// <summary>
        /// нажата кнопка - установить активную кнопку и запомнить
        /// тип объекта.
        /// </summary>
        private void ObjectBtn_Click(object sender, EventArgs e)
        {
            PictureBox btn = sender as PictureBox;
            string tag = btn.Tag.ToString();
            // The rebuild button changes neither ActiveBtn nor SelectedType. It passes the combo's
            // raw SelectedIndex, not the clamped m_LineType.
            if (tag == "100")
            {
                m_ParentEditor.Rebuild(LineTypeCombo.SelectedIndex);
                return;
            }
            // The previous active button is kept so it can be repainted without its highlight.
            // Refresh repaints synchronously.
            PictureBox oldActive = ActiveBtn;
            ActiveBtn = btn;
            // Example: bd11 has Tag "401", so SelectedType becomes EObjectH 401.
            int t = int.Parse(tag);

            m_SelectedType = (EObjectH)t;

            // метку под кнопками.
            string hint = lanvaria.Service.ScriptLogicSpace.CObjectH.GetDefaultHint(m_SelectedType).TrimStart('#');
            string phLangPath = "cli.modules.admin.scripts.objects." + tag + ".hint";
            lblCaption.Text = Lang.Get(phLangPath, hint);

            if (oldActive != null)
            {
                oldActive.Refresh();
            }
            ActiveBtn.Refresh();
        }

        #region подсказки
        /// <summary>
        /// навели на кнопку, сделать его hover и нарисовать подсказку
        /// </summary>
        private void ObjectBtn_MouseMove(object sender, MouseEventArgs e)
        {
            // A button is repainted only when the hovered button actually changes, which avoids
            // redrawing on every mouse move. The form's MouseMove logic is then reused with null
            // arguments.
            if (HoveredBtn != sender)
            {
                HoveredBtn = sender as PictureBox;
                (sender as PictureBox).Refresh();
            }
            ObjectPanelForm_MouseMove(null, null);
        }

        /// <summary>
        /// увели мышь с кнопки, снять с нее hover
        /// </summary>
        private void ObjectBtn_MouseLeave(object sender, EventArgs e)
        {
            // The hover is cleared only if the button being left is the one recorded, so a late
            // leave event from another button does not undo a newer hover.
            if (HoveredBtn == sender)
            {
                HoveredBtn = null;
                (sender as PictureBox).Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Copies the cached bitmap into the area below the header. The source starts at y 0 and
        /// the destination is offset by the header height.
        /// </summary>
        private void ObjectPanelForm_Paint(object sender, PaintEventArgs e)
        {
            if (bmp == null)
            {
                bmp = new Bitmap(base.ClientRectangle.Width, base.ClientRectangle.Height - HeaderBox.Height);
            }
            Rectangle d = new Rectangle(0, HeaderBox.Height, bmp.Width, bmp.Height);
            Rectangle s = new Rectangle(d.X, 0, d.Width, d.Height);
            e.Graphics.DrawImage(bmp, d, s.X, s.Y, s.Width, s.Height, GraphicsUnit.Pixel);
        }

        private void HeaderBox_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = galriTra.Controls.CGraphic.TextRenderingHint;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Font f = CGraphic.GetFont(8);
            // The localized title is drawn centred in white, with the dotted trimming format from
            // ClientStatic.
            string title = Lang.Get(m_LangPref + "header", "Инструменты (F10)");
            e.Graphics.DrawString(title, f, Brushes.White, HeaderBox.ClientRectangle, ClientStatic.SF_CenterCenter_dots);
            f.Dispose();
        }

        /// <summary>
        /// тек. выбранный объект
        /// </summary>
        public EObjectH CurrentType
        {
            get { return m_SelectedType; }
        }
        /// <summary>
        /// слушает ведущий, когда добавлен объект
        /// </summary>
        public void SetObjectCreated()
        {
            // After an object has been placed, the panel switches back to selection mode by
            // simulating a click on SelectBtn.
            SetSelection();
        }
        /// <summary>
        /// активировать выделение
        /// </summary>
        public void SetSelection()
        {
            ObjectBtn_Click(SelectBtn, null);
        }

        /// <summary>
        /// m_ViewedLarge means expanded. m_Height remembers the expanded height, captured at the
        /// first collapse.
        /// </summary>
        bool m_ViewedLarge = true;
        int m_Height = 0;
        /// <summary>
        /// MouseMove focuses and repaints the form whenever this is false, and MouseLeave resets it
        /// to false.
        /// </summary>
        private bool AlreadyAbove = false;

        #region клавиатура
        private void ObjectPanelForm_KeyDown(object sender, KeyEventArgs e)
        {
            // F10 goes to an owner implementing IClientKeyDown. Without such an owner, the panel
            // hides itself and marks the key handled. KeyPreview lets the form see keys before its
            // child controls.
            if (e.KeyCode == Keys.F10)
            {
                if (Owner is IClientKeyDown)
                {
                    ((Owner as IClientKeyDown)).KeyDownFromMainForm(e);
                }
                else
                {
                    Hide();
                    e.Handled = true;
                }
            }
            else

                if (Owner is IClientKeyDown)
                {
                    ((Owner as IClientKeyDown)).KeyDownFromMainForm(e);
                }
                else
                {
                    e.Handled = false;
                }
        }

        private void ObjectPanelForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Key releases are forwarded the same way, to an owner implementing IgalriTraKeyUp.
            if (Owner is IgalriTraKeyUp)
            {
                ((Owner as IgalriTraKeyUp)).KeyUpFromMainForm(e);
            }
            else
            {
                e.Handled = false;
            }

        }
        #endregion


        private void ObjectPanelForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (!AlreadyAbove)
            {
                Focus();
                this.Refresh();
            }
        }

        private void ObjectPanelForm_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the panel hands focus back to the owner, then to the editor's form and the
            // editor itself, so keystrokes reach the canvas again.
            AlreadyAbove = false;
            if (Owner != null)
            {
                Owner.Focus();
            }

            if (m_ParentEditor != null)
            {
                Form f = m_ParentEditor.ParentForm;
                f.Focus();
                m_ParentEditor.Focus();
            }
        }


        private void LineTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; that case is stored as 0, the
            // automatic line type.
            m_LineType = LineTypeCombo.SelectedIndex;
            if (m_LineType < 0)
            {
                m_LineType = 0;
            }
        }

        private void HeaderBox_DoubleClick(object sender, EventArgs e)
        {
            // Each double-click flips between collapsed and expanded.
            m_ViewedLarge = !m_ViewedLarge;
            UpdateFormSize();
        }

        /// <summary>
        /// Обновим размер формы согласно состоянию.
        /// </summary>
        private void UpdateFormSize()
        {
            // Because m_ViewedLarge starts true, the first toggle collapses and records m_Height,
            // so this branch finds a stored height.
            if (m_ViewedLarge)
            {
                panelback.Visible = true;
                Height = m_Height;
            }
            else
            {
                // The height is stored only once, so a second collapse does not overwrite it with
                // a collapsed value.
                if (m_Height <= 0)
                {
                    m_Height = Height;
                }
                // Only the header strip plus 2 pixels stays visible. For example, a 24-pixel
                // header gives a height of 26.
                Height = HeaderBox.Height + 2;
                panelback.Visible = false;
            }
        }
    }
}
