/*
 * A floating tool window for the script editor where the user picks an object type to place or
 * asks for a rebuild. Each picture-box button holds a numeric Tag that is cast to EObjectH. Shared
 * handlers use that Tag to draw the button's icon and tooltip, store the choice in m_SelectedType,
 * and highlight the active and hovered buttons. The button tagged "100" changes no selection; it
 * calls the parent editor's Rebuild with the line-type combo's index. The form cancels closing
 * unless the session is ending, returns to the selection button on load and after
 * SetObjectCreated, and passes key events to an owner that implements the key interfaces.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using System.ComponentModel;

namespace galriTra.Management.ScriptRedactors
{
	public class ObjectPanelFormSVC : lanvariaForm
	{
	
        /// <summary>
        /// Tagged "0", so clicking it sets the selected type to EObjectH value 0; Load and
        /// SetSelection click it to reset the panel.
        /// </summary>
        private PictureBox SelectBtn;
        /// <summary>
        /// Written only by ObjectBtn_Click; SelectedType and CurrentType both return this same
        /// field.
        /// </summary>
        private EObjectH m_SelectedType;
        /// <summary>
        /// Mirrors LineTypeCombo.SelectedIndex, clamped to 0 when nothing is selected; Rebuild
        /// reads the combo directly rather than this field.
        /// </summary>
        private int m_LineType = 0;
        
        public EObjectH SelectedType {
            get { return m_SelectedType; }
        }

        public int LineType {
            get { return m_LineType; }
            set { m_LineType = value; }
        }
        /// <summary>
        /// Prefix for this form's own language keys; object hints use a separate
        /// "cli.modules.admin.scripts.objects." prefix.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.instruments.";

        /// <summary>
        /// Allocated on the first form paint with the client size minus the header height, then
        /// reused on every later paint.
        /// </summary>
        private Bitmap bmp;
        /// <summary>
        /// Button under the mouse; set by ObjectBtn_MouseMove and cleared by ObjectBtn_MouseLeave,
        /// so it gets a border while hovered.
        /// </summary>
        private PictureBox HoveredBtn;
        /// <summary>
        /// Button whose type is currently chosen; painted with a tinted fill and border until
        /// another non-rebuild button is clicked.
        /// </summary>
        private PictureBox ActiveBtn;
        private lanvariaBevel lanvariaBevel1;
        private PictureBoxMovingForm HeaderBox;
        private ToolTip Hint;
        private lanvariaComboBox2 LineTypeCombo;
        private PictureBox BuildB;
        private System.ComponentModel.IContainer components;

        private lanvariaBevel lanvariaBevel2;
        private lanvariaLabel lblCaption;
        private PictureBox ba23;
        private PictureBox ba24;
        private PictureBox ba14;
        private PictureBox ba21;
        private PictureBox ba22;
        private PictureBox ba13;
        private PictureBox ba11;
        private PictureBox ba12;
        private PictureBox bb12;
        private PictureBox bb13;
        private PictureBox bb14;
        private PictureBox bc13;
        private PictureBox bc14;
        private PictureBox bc11;
        private PictureBox bc12;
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
        private PictureBox bd21;
        private PictureBox bc15;
        private PictureBox ba25;
        private PictureBox ba15;
        private PictureBox bc25;
        private lanvariaBevel lanvariaBevel3;
        private lanvariaBevel lanvariaBevel4;
        private lanvariaBevel lanvariaBevel5;
        private PictureBox bd22;
        private PictureBox bd23;
        private PictureBox bd15;
        private PictureBox bd24;
        private PictureBox bd25;
        private Panel panelback;
        private PictureBox pbComment;
        private PictureBox bc32;
        private PictureBox bc35;
        private PictureBox bc34;
        private PictureBox bc31;
        private PictureBox bc33;
        private PictureBox be15;
        private PictureBox be11;
        private PictureBox be12;
        private PictureBox be13;
        private PictureBox be14;
        private lanvariaBevel lanvariaBevel6;
        
		#region Designer Created Code
		
        /// <summary>
        /// InitializeComponent must run first because SetLanguage and the color setup write into
        /// the controls it creates.
        /// </summary>
        public ObjectPanelFormSVC(ScriptEditorHolderControl parenteditor)
		{
			//
			//Required for Windows Form Designer support
			//
			InitializeComponent();
            SetLanguage();
           
            // Colors
            HeaderBox.BackColor = ClientColors.c_HeaderBack;

            LineTypeCombo.Properties.Appearance.BorderColor = ClientColors.c_ButtonBorderColor[3];
            LineTypeCombo.Properties.AppearanceDisabled.BackColor = ClientColors.c_ButtonBackTopColor[3];
            LineTypeCombo.Properties.AppearanceDropDown.BorderColor = ClientColors.c_ButtonBorderColor[3];
            // Kept for Rebuild calls and for handing focus back to the editor when the mouse
            // leaves the form.
            m_ParentEditor = parenteditor;
            Hint.ShowAlways = false;
            Hint.InitialDelay = 1000;
            Hint.ReshowDelay = 1000;
            Hint.AutoPopDelay = 5000;
            Hint.Active = true;
            UpdateButtons();
		}

        /// <summary>
        /// Shows bc34 only when a license is loaded and its integration count for the fixed product
        /// id is above zero; a null license or a count of 0 hides it.
        /// </summary>
        private void UpdateButtons()
        {
            var isSckBed = false;
            if (ClientStatic.CurrentLic != null)
            {
                string ThisProduct = "1CDE6E3FD-DF28-4FB1-808E-7D36707C0577";
                int sckBed = ClientStatic.CurrentLic.CurrentParams.GetIntegrationCountById(ThisProduct);
                if (sckBed > 0)
                {
                    isSckBed = true;
                }
            }
            bc34.Visible = isSckBed;

        }
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

        #region Designer Created Code
        
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectPanelFormSVC));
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
            this.be15 = new System.Windows.Forms.PictureBox();
            this.be11 = new System.Windows.Forms.PictureBox();
            this.be12 = new System.Windows.Forms.PictureBox();
            this.be13 = new System.Windows.Forms.PictureBox();
            this.be14 = new System.Windows.Forms.PictureBox();
            this.lanvariaBevel6 = new galriTra.Controls.lanvariaBevel();
            ((System.ComponentModel.ISupportInitialize)(this.ba23)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba24)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba21)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba22)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SelectBtn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc24)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc21)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc23)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BuildB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc22)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd21)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba25)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc25)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd22)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd23)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd24)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd25)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc32)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc35)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc34)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc31)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc33)).BeginInit();
            this.panelback.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbComment)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.be15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.be11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.be12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.be13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.be14)).BeginInit();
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
            this.ba23.Tag = "0";
            this.ba23.Visible = false;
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
            this.ba24.Tag = "0";
            this.ba24.Visible = false;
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
            this.ba14.Tag = "104";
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
            this.ba21.Tag = "107";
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
            this.ba22.Tag = "103";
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
            this.ba13.Tag = "106";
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
            this.bb12.Tag = "132";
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
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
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
            this.bb13.Tag = "133";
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
            this.bb14.Tag = "0";
            this.bb14.Visible = false;
            this.bb14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc13
            // 
            this.bc13.BackColor = System.Drawing.Color.Transparent;
            this.bc13.Location = new System.Drawing.Point(70, 200);
            this.bc13.Name = "bc13";
            this.bc13.Size = new System.Drawing.Size(30, 30);
            this.bc13.TabIndex = 0;
            this.bc13.TabStop = false;
            this.bc13.Tag = "120";
            this.bc13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc14
            // 
            this.bc14.BackColor = System.Drawing.Color.Transparent;
            this.bc14.Location = new System.Drawing.Point(100, 200);
            this.bc14.Name = "bc14";
            this.bc14.Size = new System.Drawing.Size(30, 30);
            this.bc14.TabIndex = 0;
            this.bc14.TabStop = false;
            this.bc14.Tag = "125";
            this.bc14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc11
            // 
            this.bc11.BackColor = System.Drawing.Color.Transparent;
            this.bc11.Location = new System.Drawing.Point(10, 200);
            this.bc11.Name = "bc11";
            this.bc11.Size = new System.Drawing.Size(30, 30);
            this.bc11.TabIndex = 0;
            this.bc11.TabStop = false;
            this.bc11.Tag = "113";
            this.bc11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc12
            // 
            this.bc12.BackColor = System.Drawing.Color.Transparent;
            this.bc12.Location = new System.Drawing.Point(40, 200);
            this.bc12.Name = "bc12";
            this.bc12.Size = new System.Drawing.Size(30, 30);
            this.bc12.TabIndex = 0;
            this.bc12.TabStop = false;
            this.bc12.Tag = "112";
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
            this.bb11.Tag = "134";
            this.bb11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc24
            // 
            this.bc24.BackColor = System.Drawing.Color.Transparent;
            this.bc24.Location = new System.Drawing.Point(100, 230);
            this.bc24.Name = "bc24";
            this.bc24.Size = new System.Drawing.Size(30, 30);
            this.bc24.TabIndex = 0;
            this.bc24.TabStop = false;
            this.bc24.Tag = "129";
            this.bc24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc21
            // 
            this.bc21.BackColor = System.Drawing.Color.Transparent;
            this.bc21.Location = new System.Drawing.Point(10, 230);
            this.bc21.Name = "bc21";
            this.bc21.Size = new System.Drawing.Size(30, 30);
            this.bc21.TabIndex = 0;
            this.bc21.TabStop = false;
            this.bc21.Tag = "118";
            this.bc21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc23
            // 
            this.bc23.BackColor = System.Drawing.Color.Transparent;
            this.bc23.Location = new System.Drawing.Point(70, 230);
            this.bc23.Name = "bc23";
            this.bc23.Size = new System.Drawing.Size(30, 30);
            this.bc23.TabIndex = 0;
            this.bc23.TabStop = false;
            this.bc23.Tag = "131";
            this.bc23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // BuildB
            // 
            this.BuildB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BuildB.BackColor = System.Drawing.Color.Transparent;
            this.BuildB.Location = new System.Drawing.Point(130, 400);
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
            this.bd11.Location = new System.Drawing.Point(10, 300);
            this.bd11.Name = "bd11";
            this.bd11.Size = new System.Drawing.Size(30, 30);
            this.bd11.TabIndex = 0;
            this.bd11.TabStop = false;
            this.bd11.Tag = "111";
            this.bd11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // LineTypeCombo
            // 
            this.LineTypeCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LineTypeCombo.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.LineTypeCombo.ButtonRight = controlButton1;
            this.LineTypeCombo.DisabledBackColor = System.Drawing.Color.Empty;
            this.LineTypeCombo.DisabledBorderColor = System.Drawing.Color.Empty;
            this.LineTypeCombo.DisabledForeColor = System.Drawing.Color.Empty;
            this.LineTypeCombo.EditValue = "#Авто";
            this.LineTypeCombo.ForeColor = System.Drawing.Color.Black;
            this.LineTypeCombo.HighLightColor = System.Drawing.Color.Empty;
            this.LineTypeCombo.Location = new System.Drawing.Point(10, 405);
            this.LineTypeCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.LineTypeCombo.Name = "LineTypeCombo";
            this.LineTypeCombo.ReadOnly = true;
            this.LineTypeCombo.SelectedIndex = -1;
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
            this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.Horizontal;
            this.lanvariaBevel2.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel2.LineMargin = 0;
            this.lanvariaBevel2.Location = new System.Drawing.Point(10, 390);
            this.lanvariaBevel2.Name = "lanvariaBevel2";
            this.lanvariaBevel2.Size = new System.Drawing.Size(150, 4);
            this.lanvariaBevel2.TabIndex = 4;
            this.lanvariaBevel2.Text = "lanvariaBevel1";
            // 
            // bd12
            // 
            this.bd12.BackColor = System.Drawing.Color.Transparent;
            this.bd12.Location = new System.Drawing.Point(40, 300);
            this.bd12.Name = "bd12";
            this.bd12.Size = new System.Drawing.Size(30, 30);
            this.bd12.TabIndex = 5;
            this.bd12.TabStop = false;
            this.bd12.Tag = "121";
            this.bd12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd13
            // 
            this.bd13.BackColor = System.Drawing.Color.Transparent;
            this.bd13.Location = new System.Drawing.Point(70, 300);
            this.bd13.Name = "bd13";
            this.bd13.Size = new System.Drawing.Size(30, 30);
            this.bd13.TabIndex = 5;
            this.bd13.TabStop = false;
            this.bd13.Tag = "122";
            this.bd13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd14
            // 
            this.bd14.BackColor = System.Drawing.Color.Transparent;
            this.bd14.Location = new System.Drawing.Point(100, 300);
            this.bd14.Name = "bd14";
            this.bd14.Size = new System.Drawing.Size(30, 30);
            this.bd14.TabIndex = 5;
            this.bd14.TabStop = false;
            this.bd14.Tag = "123";
            this.bd14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc22
            // 
            this.bc22.BackColor = System.Drawing.Color.Transparent;
            this.bc22.Location = new System.Drawing.Point(40, 230);
            this.bc22.Name = "bc22";
            this.bc22.Size = new System.Drawing.Size(30, 30);
            this.bc22.TabIndex = 5;
            this.bc22.TabStop = false;
            this.bc22.Tag = "117";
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
            this.lblCaption.Location = new System.Drawing.Point(10, 363);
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
            this.bb15.Tag = "0";
            this.bb15.Visible = false;
            this.bb15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bb15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bb15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bb15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd21
            // 
            this.bd21.BackColor = System.Drawing.Color.Transparent;
            this.bd21.Location = new System.Drawing.Point(10, 330);
            this.bd21.Name = "bd21";
            this.bd21.Size = new System.Drawing.Size(30, 30);
            this.bd21.TabIndex = 5;
            this.bd21.TabStop = false;
            this.bd21.Tag = "401";
            this.bd21.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd21.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd21.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd21.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc15
            // 
            this.bc15.BackColor = System.Drawing.Color.Transparent;
            this.bc15.Location = new System.Drawing.Point(130, 200);
            this.bc15.Name = "bc15";
            this.bc15.Size = new System.Drawing.Size(30, 30);
            this.bc15.TabIndex = 0;
            this.bc15.TabStop = false;
            this.bc15.Tag = "109";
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
            this.ba25.Tag = "0";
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
            this.ba15.Tag = "105";
            this.ba15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.ba15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.ba15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.ba15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc25
            // 
            this.bc25.BackColor = System.Drawing.Color.Transparent;
            this.bc25.Location = new System.Drawing.Point(130, 230);
            this.bc25.Name = "bc25";
            this.bc25.Size = new System.Drawing.Size(30, 30);
            this.bc25.TabIndex = 0;
            this.bc25.TabStop = false;
            this.bc25.Tag = "128";
            this.bc25.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc25.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc25.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc25.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // lanvariaBevel3
            // 
            this.lanvariaBevel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel3.BevelType = galriTra.Controls.EBevelType.Horizontal;
            this.lanvariaBevel3.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel3.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel3.LineMargin = 0;
            this.lanvariaBevel3.Location = new System.Drawing.Point(10, 190);
            this.lanvariaBevel3.Name = "lanvariaBevel3";
            this.lanvariaBevel3.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel3.TabIndex = 1;
            this.lanvariaBevel3.Text = "lanvariaBevel1";
            // 
            // lanvariaBevel4
            // 
            this.lanvariaBevel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel4.BevelType = galriTra.Controls.EBevelType.Horizontal;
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
            this.lanvariaBevel5.BevelType = galriTra.Controls.EBevelType.Horizontal;
            this.lanvariaBevel5.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel5.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel5.LineMargin = 0;
            this.lanvariaBevel5.Location = new System.Drawing.Point(10, 290);
            this.lanvariaBevel5.Name = "lanvariaBevel5";
            this.lanvariaBevel5.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel5.TabIndex = 1;
            this.lanvariaBevel5.Text = "lanvariaBevel1";
            // 
            // bd22
            // 
            this.bd22.BackColor = System.Drawing.Color.Transparent;
            this.bd22.Location = new System.Drawing.Point(40, 330);
            this.bd22.Name = "bd22";
            this.bd22.Size = new System.Drawing.Size(30, 30);
            this.bd22.TabIndex = 5;
            this.bd22.TabStop = false;
            this.bd22.Tag = "405";
            this.bd22.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd22.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd22.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd22.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd23
            // 
            this.bd23.BackColor = System.Drawing.Color.Transparent;
            this.bd23.Location = new System.Drawing.Point(70, 330);
            this.bd23.Name = "bd23";
            this.bd23.Size = new System.Drawing.Size(30, 30);
            this.bd23.TabIndex = 7;
            this.bd23.TabStop = false;
            this.bd23.Tag = "403";
            this.bd23.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd23.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd23.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd23.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd15
            // 
            this.bd15.BackColor = System.Drawing.Color.Transparent;
            this.bd15.Location = new System.Drawing.Point(130, 300);
            this.bd15.Name = "bd15";
            this.bd15.Size = new System.Drawing.Size(30, 30);
            this.bd15.TabIndex = 5;
            this.bd15.TabStop = false;
            this.bd15.Tag = "124";
            this.bd15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd24
            // 
            this.bd24.BackColor = System.Drawing.Color.Transparent;
            this.bd24.Location = new System.Drawing.Point(100, 330);
            this.bd24.Name = "bd24";
            this.bd24.Size = new System.Drawing.Size(30, 30);
            this.bd24.TabIndex = 7;
            this.bd24.TabStop = false;
            this.bd24.Tag = "404";
            this.bd24.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bd24.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bd24.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bd24.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bd25
            // 
            this.bd25.BackColor = System.Drawing.Color.Transparent;
            this.bd25.Location = new System.Drawing.Point(130, 330);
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
            this.bc32.Location = new System.Drawing.Point(40, 260);
            this.bc32.Name = "bc32";
            this.bc32.Size = new System.Drawing.Size(30, 30);
            this.bc32.TabIndex = 5;
            this.bc32.TabStop = false;
            this.bc32.Tag = "127";
            this.bc32.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc32.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc32.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc32.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc35
            // 
            this.bc35.BackColor = System.Drawing.Color.Transparent;
            this.bc35.Location = new System.Drawing.Point(130, 260);
            this.bc35.Name = "bc35";
            this.bc35.Size = new System.Drawing.Size(30, 30);
            this.bc35.TabIndex = 0;
            this.bc35.TabStop = false;
            this.bc35.Tag = "0";
            this.bc35.Visible = false;
            this.bc35.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc35.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc35.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc35.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc34
            // 
            this.bc34.BackColor = System.Drawing.Color.Transparent;
            this.bc34.Location = new System.Drawing.Point(100, 260);
            this.bc34.Name = "bc34";
            this.bc34.Size = new System.Drawing.Size(30, 30);
            this.bc34.TabIndex = 0;
            this.bc34.TabStop = false;
            this.bc34.Tag = "501";
            this.bc34.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc34.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc34.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc34.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc31
            // 
            this.bc31.BackColor = System.Drawing.Color.Transparent;
            this.bc31.Location = new System.Drawing.Point(10, 260);
            this.bc31.Name = "bc31";
            this.bc31.Size = new System.Drawing.Size(30, 30);
            this.bc31.TabIndex = 0;
            this.bc31.TabStop = false;
            this.bc31.Tag = "116";
            this.bc31.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc31.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc31.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc31.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // bc33
            // 
            this.bc33.BackColor = System.Drawing.Color.Transparent;
            this.bc33.Location = new System.Drawing.Point(70, 260);
            this.bc33.Name = "bc33";
            this.bc33.Size = new System.Drawing.Size(30, 30);
            this.bc33.TabIndex = 0;
            this.bc33.TabStop = false;
            this.bc33.Tag = "502";
            this.bc33.Visible = true;
            this.bc33.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.bc33.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.bc33.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.bc33.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // panelback
            // 
            this.panelback.Controls.Add(this.ba12);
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
            this.panelback.Controls.Add(this.SelectBtn);
            this.panelback.Controls.Add(this.pbComment);
            this.panelback.Controls.Add(this.be15);
            this.panelback.Controls.Add(this.be11);
            this.panelback.Controls.Add(this.be12);
            this.panelback.Controls.Add(this.be13);
            this.panelback.Controls.Add(this.be14);
            this.panelback.Controls.Add(this.lanvariaBevel6);
            this.panelback.Controls.Add(this.lanvariaBevel4);
            this.panelback.Controls.Add(this.bb15);
            this.panelback.Controls.Add(this.bb11);
            this.panelback.Controls.Add(this.bb12);
            this.panelback.Controls.Add(this.bb13);
            this.panelback.Controls.Add(this.bb14);
            this.panelback.Location = new System.Drawing.Point(0, 30);
            this.panelback.Name = "panelback";
            this.panelback.Size = new System.Drawing.Size(170, 440);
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
            // be15
            // 
            this.be15.BackColor = System.Drawing.Color.Transparent;
            this.be15.Location = new System.Drawing.Point(130, 160);
            this.be15.Name = "be15";
            this.be15.Size = new System.Drawing.Size(30, 30);
            this.be15.TabIndex = 16;
            this.be15.TabStop = false;
            this.be15.Tag = "110";
            this.be15.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.be15.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.be15.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.be15.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // be11
            // 
            this.be11.BackColor = System.Drawing.Color.Transparent;
            this.be11.Location = new System.Drawing.Point(10, 160);
            this.be11.Name = "be11";
            this.be11.Size = new System.Drawing.Size(30, 30);
            this.be11.TabIndex = 15;
            this.be11.TabStop = false;
            this.be11.Tag = "126";
            this.be11.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.be11.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.be11.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.be11.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // be12
            // 
            this.be12.BackColor = System.Drawing.Color.Transparent;
            this.be12.Location = new System.Drawing.Point(40, 160);
            this.be12.Name = "be12";
            this.be12.Size = new System.Drawing.Size(30, 30);
            this.be12.TabIndex = 17;
            this.be12.TabStop = false;
            this.be12.Tag = "130";
            this.be12.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.be12.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.be12.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.be12.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // be13
            // 
            this.be13.BackColor = System.Drawing.Color.Transparent;
            this.be13.Location = new System.Drawing.Point(70, 160);
            this.be13.Name = "be13";
            this.be13.Size = new System.Drawing.Size(30, 30);
            this.be13.TabIndex = 18;
            this.be13.TabStop = false;
            this.be13.Tag = "108";
            this.be13.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.be13.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.be13.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.be13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // be14
            // 
            this.be14.BackColor = System.Drawing.Color.Transparent;
            this.be14.Location = new System.Drawing.Point(100, 160);
            this.be14.Name = "be14";
            this.be14.Size = new System.Drawing.Size(30, 30);
            this.be14.TabIndex = 19;
            this.be14.TabStop = false;
            this.be14.Tag = "114";
            this.be14.Click += new System.EventHandler(this.ObjectBtn_Click);
            this.be14.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectBtn_Paint);
            this.be14.MouseLeave += new System.EventHandler(this.ObjectBtn_MouseLeave);
            this.be14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectBtn_MouseMove);
            // 
            // lanvariaBevel6
            // 
            this.lanvariaBevel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel6.BevelType = galriTra.Controls.EBevelType.Horizontal;
            this.lanvariaBevel6.LineColor = System.Drawing.Color.Silver;
            this.lanvariaBevel6.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel6.LineMargin = 0;
            this.lanvariaBevel6.Location = new System.Drawing.Point(10, 150);
            this.lanvariaBevel6.Name = "lanvariaBevel6";
            this.lanvariaBevel6.Size = new System.Drawing.Size(150, 5);
            this.lanvariaBevel6.TabIndex = 14;
            this.lanvariaBevel6.Text = "lanvariaBevel1";
            // 
            // ObjectPanelFormSVC
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(168, 468);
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
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ObjectPanelForm_Closing);
            this.Load += new System.EventHandler(this.ObjectPanelForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ObjectPanelForm_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ObjectPanelForm_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ObjectPanelForm_KeyUp);
            this.MouseLeave += new System.EventHandler(this.ObjectPanelForm_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ObjectPanelForm_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.ba23)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba24)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba21)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba22)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SelectBtn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc24)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc21)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc23)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BuildB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc22)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bb15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd21)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba25)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ba15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc25)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd22)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd23)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd24)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bd25)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc32)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc35)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc34)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc31)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bc33)).EndInit();
            this.panelback.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbComment)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.be15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.be11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.be12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.be13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.be14)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
        #endregion

        /// <summary>
        /// Replaces the designer's "#" placeholder texts with localized strings, using the Russian
        /// literals as fallbacks. The combo items are added in a fixed order, so index 0, 1 and 2
        /// are the values later passed to Rebuild.
        /// </summary>
        private void SetLanguage()
        {
            this.LineTypeCombo.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "transfers.auto", "Авто");
            this.LineTypeCombo.Properties.Items.Clear();
            this.LineTypeCombo.Properties.Items.AddRange(new object[] {            
                    lanvaria.Objects.Lang.Get(m_LangPref + "transfers.auto", "Авто"),
                    lanvaria.Objects.Lang.Get(m_LangPref + "transfers.straight", "Прямая"),
                    lanvaria.Objects.Lang.Get(m_LangPref + "transfers.3x", "3х-звенная")});

            string values = lanvaria.Objects.Lang.Get(m_LangPref + "selection", "Выделение");
            lblCaption.Text = values;
            this.Hint.SetToolTip(this.SelectBtn, values);
        }
        /// <summary>
        /// Starts the panel with the selection button active and type 0 chosen.
        /// </summary>
        private void ObjectPanelForm_Load(object sender, EventArgs e)
        {
            ObjectBtn_Click(this.SelectBtn, null);
        }
        private void ObjectPanelForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled except during session shutdown, so the same instance stays
            // alive and is only hidden, for example with F10.
            if (ClientStatic.SessionEnding) return;
            e.Cancel = true;
        }
        private void ObjectBtn_Paint(object sender, PaintEventArgs e)
        {
            // In design mode the sender is cast to lanvariaButton; the PictureBoxes are not that
            // type, so the cast yields null.
            if (DesignMode)
            {
                lanvariaButton btn = sender as lanvariaButton;
                e.Graphics.DrawRectangle(System.Drawing.Pens.Gray, 0, 0, btn.Width - 1, btn.Height - 1);
                e.Graphics.FillRectangle(System.Drawing.Brushes.AliceBlue, 0, 0, btn.Width, btn.Height);
                return;
            }

            PictureBox btnP = sender as PictureBox;
            bool isNeedHint = false;
            // Tooltips are filled the first time a button paints, and only when the button has
            // none yet, so the designer-set tooltip on SelectBtn is kept.
            string text = this.Hint.GetToolTip(btnP);
            if(text == "" || text == null)
            {
                isNeedHint = true;
            }

            // A non-numeric Tag would make int.Parse throw here; an empty Tag falls through to the
            // unnamed resource image.
            string ValName = btnP.Tag.ToString();
            Bitmap obj = null;
            if (ValName == "100")
            {
                obj = lanvaria.Objects.XmlResource.GetImageByName("REDACTOR_build");
                if (isNeedHint)
                {
                    text = lanvaria.Objects.Lang.Get(m_LangPref + "rebuild", "Перестроить стрелки");
                    this.Hint.SetToolTip(btnP, text);
                }
            }
            else if (ValName.Length > 0)
            {
                EObjectH type = (EObjectH)int.Parse(ValName);
                if (isNeedHint)
                {
                    string defTxt = CObjectH.GetDefaultHint(type).TrimStart('#');
                    // For example, Tag "104" looks up
                    // "cli.modules.admin.scripts.objects.104.hint", falling back to the type's
                    // default hint without its leading '#'.
                    string langKey = "cli.modules.admin.scripts.objects." + ValName + ".hint";
                    defTxt = lanvaria.Objects.Lang.Get(langKey, defTxt);
                    this.Hint.SetToolTip(btnP, defTxt);
                }
                obj = ScriptRedactor.GetIconByType(type);
            }
            else
            {
                obj = lanvaria.Objects.XmlResource.GetImageByName("");
            }

            Color clr = Color.Empty;
            // Only the active button gets the light fill; every other button is cleared to the
            // form's back color, so stale highlight drawing is wiped.
            if (ActiveBtn == sender)
            {
                clr = Color.FromArgb(245, 244, 224);
            }
            else
            {
                clr = this.BackColor;
            }
            
            Brush b = new SolidBrush(clr);
            e.Graphics.FillRectangle(b, btnP.ClientRectangle);
            b.Dispose();

            Rectangle rect = new Rectangle(btnP.ClientRectangle.X, btnP.ClientRectangle.Y,
				btnP.ClientRectangle.Width - 1, btnP.ClientRectangle.Height - 1);
			
			// Active and hovered buttons share the same border; the fill above is what tells them
			// apart.
			if (ActiveBtn == sender)
			{
                e.Graphics.DrawRectangle(System.Drawing.Pens.LightSteelBlue, rect);
			}
			else if (HoveredBtn == sender)
            {
				e.Graphics.DrawRectangle(System.Drawing.Pens.LightSteelBlue, rect);
			}

            int w = 0, h = 0;
            // The bitmap's size is read under a lock on the bitmap object.
            lock (obj)
            {
                h = obj.Height;
                w = obj.Width;
            }
            // Centers the icon: a 24x24 icon in a 30x30 button is drawn at (3,3). An icon larger
            // than the button gets a negative offset and is clipped.
            Rectangle rectPic = new Rectangle((btnP.ClientRectangle.Width - w) /
                2, (btnP.ClientRectangle.Height - h) / 2, w, h);
            CGraphic.DrawResourceImage(e.Graphics, obj, rectPic);
        }
        private void ObjectBtn_Click(object sender, EventArgs e)
        {
            PictureBox btn = sender as PictureBox;
            string ValName = btn.Tag.ToString();
            // Rebuild returns before ActiveBtn changes, so the current object selection is kept.
            if (ValName == "100")
            {
                this.m_ParentEditor.Rebuild(this.LineTypeCombo.SelectedIndex);
                return;
            }

            // The previous active button is saved so it can be repainted without its highlight
            // after ActiveBtn moves.
            PictureBox lastActive = this.ActiveBtn;
            this.ActiveBtn = btn;
            
            int valInt = int.Parse(ValName);
            m_SelectedType = (EObjectH)valInt;
            string defTxt = CObjectH.GetDefaultHint(m_SelectedType).TrimStart('#');
            string langKey = "cli.modules.admin.scripts.objects." + ValName + ".hint";
            // The caption label gets the same localized hint text that the button's tooltip uses.
            this.lblCaption.Text = lanvaria.Objects.Lang.Get(langKey, defTxt);
            
            if (lastActive != null)
            {
                lastActive.Refresh();
            }
            
            ActiveBtn.Refresh();
        }
        
        private void ObjectBtn_MouseMove(object sender, MouseEventArgs e)
        {
            // Repaints only when the hovered button changes, which avoids redrawing on every mouse
            // move inside the same button.
            if (HoveredBtn != sender)
            {
                HoveredBtn = sender as PictureBox;
                (sender as PictureBox).Refresh();
            }

            // Passes on to the form's own mouse-move logic so hovering a button also gives the
            // form focus.
            ObjectPanelForm_MouseMove(null, null);
        }
        private void ObjectBtn_MouseLeave(object sender, EventArgs e)
        {
            if (HoveredBtn == sender)
            {
                HoveredBtn = null;
                (sender as PictureBox).Refresh();
            }
        }
        private void ObjectPanelForm_Paint(object sender, PaintEventArgs e)
        {
            if (bmp == null)
            {
                bmp = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height - this.HeaderBox.Height);
            }

            Rectangle rect = new Rectangle(0, this.HeaderBox.Height, bmp.Width, bmp.Height);
            // The source rectangle starts at y 0 in the bitmap, while the destination is shifted
            // down below the header.
            e.Graphics.DrawImage(bmp, rect, rect.X, 0, rect.Width, rect.Height, GraphicsUnit.Pixel);
        }


        private void HeaderBox_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Font font = CGraphic.GetFont(8f);

            string info = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Инструменты (F10)");
            e.Graphics.DrawString(info, font, System.Drawing.Brushes.White,
                                  (RectangleF)this.HeaderBox.ClientRectangle,
                                  ClientStatic.SF_CenterCenter_dots);

            font.Dispose();
        }


        public EObjectH CurrentType
        {
            get
            {
                return m_SelectedType;
            }
        }

        /// <summary>
        /// After the editor places an object, the panel returns to plain selection.
        /// </summary>
        public void SetObjectCreated()
        {
            SetSelection();
        }

        public void SetSelection()
        {
            this.ObjectBtn_Click(this.SelectBtn, null);
        }

        private void ObjectPanelForm_KeyDown(object sender, KeyEventArgs e)
        {
            // With an IClientKeyDown owner, F10 is forwarded like any other key. Without one, F10
            // hides this form and marks the key handled.
            if (e.KeyCode == Keys.F10)
            {
                if (this.Owner is IClientKeyDown)
                    (this.Owner as IClientKeyDown).KeyDownFromMainForm(e);
                else
                {
                    this.Hide();

                    e.Handled = true;
                }
                return;
            }
            if (this.Owner is IClientKeyDown)
                (this.Owner as IClientKeyDown).KeyDownFromMainForm(e);
            else
                e.Handled = false;
        }

        private void ObjectPanelForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.Owner is IgalriTraKeyUp)
                (this.Owner as IgalriTraKeyUp).KeyUpFromMainForm(e);
            else
                e.Handled = false;
        }

        private void ObjectPanelForm_MouseMove(object sender, MouseEventArgs e)
        {
            // While AlreadyAbove is false, each mouse move focuses the form and repaints it.
            if (AlreadyAbove == false)
            {
                this.Focus();

                this.Refresh();
            }
        }
        private void ObjectPanelForm_MouseLeave(object sender, EventArgs e)
        {
            // Resets the flag so the next mouse move over the form takes focus again.
            AlreadyAbove = false;

            if (this.Owner != null)
                this.Owner.Focus();

            // Focus is set on the owner, then the editor's form, and last the editor itself, so
            // the editor ends up focused.
            if(m_ParentEditor!=null)
            {
                Form frmtmp = m_ParentEditor.ParentForm;
                frmtmp.Focus();
                m_ParentEditor.Focus();
            }
        }

        private void LineTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_LineType = LineTypeCombo.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected; that case is stored as 0.
            if (m_LineType < 0)
                m_LineType = 0;
        }

        /// <summary>
        /// True while the full button panel is shown; each double-click on the header toggles it.
        /// </summary>
        private bool m_ViewedLarge = true;
        private void HeaderBox_DoubleClick(object sender, EventArgs e)
        {
            m_ViewedLarge = !m_ViewedLarge;
            UpdateFormSize();
        }
        /// <summary>
        /// Collapsing records the full Height in m_Height the first time only, then shrinks the
        /// form to the header height plus 2 and hides the panel. Expanding restores the recorded
        /// height.
        /// </summary>
        private void UpdateFormSize()
        {
            if (m_ViewedLarge == true)
            {
                this.panelback.Visible = true;
                this.Height = m_Height;
            }
            else
            {
                if (m_Height <= 0)
                    m_Height = Height;
                Height = this.HeaderBox.Height + 2;

                this.panelback.Visible = false;
            }
        }
        private bool AlreadyAbove;
        private ScriptEditorHolderControl m_ParentEditor;
        /// <summary>
        /// Stays 0 until the first collapse.
        /// </summary>
        private int m_Height = 0;
    }
}
