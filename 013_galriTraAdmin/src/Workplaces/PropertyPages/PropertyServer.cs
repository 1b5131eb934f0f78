/*
 * A property page for a single server object lets the user edit its name, description, network
 * address and state-server flag, plus its external and internal lines in two line lists separated
 * by a splitter. Assigning Objects fills the fields and loads copies of the server's lines, then
 * appends copies of the lines of every SIP gate attached to the server, tracking those copies by
 * line ID. OK writes everything back, sends gate-line edits to the gate's own lines instead of the
 * server, and detaches analog phones whose internal line no longer exists. F5 asks the server for
 * its lines and reloads both lists. Script must be set before Objects, and ObjectLineHash before
 * saving, because those paths use them.
 */
namespace galriTra.Admin.Workplaces.PropertyPages
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using lanvaria.Objects;
	using galriTra.Admin.Lines.Sub;
	using galriTra.Controls;

    using lanvaria.UI;

	public class PropertyServer : UserControl, IWPPropertyCtrl, IClientKeyDown
	{
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaTextEdit2 NameEdit;
		private galriTra.Controls.lanvariaLabel InfoLabel;
		private galriTra.Controls.lanvariaLabel TypeLabel;
		private galriTra.Controls.lanvariaLabel NameLabel;
		private galriTra.Controls.lanvariaLabel DescriptionLabel;
		private galriTra.Controls.lanvariaLabel TypeLabel2;
		private galriTra.Controls.lanvariaTextEdit2 DescriptionEdit;
	    private galriTra.Controls.lanvariaLabel AddressLabel;
	    private galriTra.Controls.lanvariaButtonEdit2 AddressEdit;
	    private galriTra.Controls.lanvariaCheckBox PBXSSEdit;
        private Panel PanelLines;
        private Panel PanelExtLines;
        private Splitter LineSplitter;
        private Panel PanelIntLines;

		/// <summary>
		/// Both line controls are created in code rather than by the designer, and are only sized
		/// and placed in their panels by PanelLines_SizeChanged.
		/// </summary>
		private galriTra.Admin.Lines.Sub.AdminIntLinesControl IntLinesCtrl;
		private galriTra.Admin.Lines.Sub.AdminExtLinesControl ExtLinesCtrl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds the items being edited. Only the case of exactly one item, cast to
		/// CObjectWPServer, is acted on by the setter and by SaveChanges.
		/// </summary>
		private ArrayList m_Objects;

        private galriTra.Controls.lanvariaBevel bevel;
        private lanvariaLabel lblIntLines;
        private lanvariaLabel lblExtLines;

	    /// <summary>
	    /// Holds the dotted separator image drawn by LineSplitter_Paint. It is rebuilt on every
	    /// PanelLines resize and stays null until the first one.
	    /// </summary>
	    private Bitmap bmp;

	    private CWPScript m_Script;
        /// <summary>
        /// Maps an object Id to its RelationLineItemCollection. SaveChanges uses it to find the FXS
        /// relation lines of a detached phone.
        /// </summary>
        private Hashtable m_ObjectLineHash;

	    /// <summary>
	    /// Holds the combined close handlers. It is called with true after a save and with false on
	    /// cancel.
	    /// </summary>
	    private ClosingHandler ck;

	    private EColorGroup m_ColorGroup=EColorGroup.blue;

	    /// <summary>
	    /// Maps a line ID to object[] { ID, original gate line, edited copy, channel stream, gate
	    /// }. AddGateLinesToCollection rebuilds it, and SaveChanges uses entries 1 and 2 to write
	    /// edits back.
	    /// </summary>
	    private Hashtable m_VirtualGateLines=new Hashtable();



		public PropertyServer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// m_LangPref is static, so its initializer has already run when this reads it.
			SetLanguage();

			string text="";

			IntLinesCtrl=new AdminIntLinesControl();
			IntLinesCtrl.Full=false;
            // A height of 1 is only a placeholder; the real size comes from
            // PanelLines_SizeChanged.
            IntLinesCtrl.Height = 1;
			IntLinesCtrl.Anchor=AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

			ExtLinesCtrl=new AdminExtLinesControl();
			ExtLinesCtrl.Full=false;
			ExtLinesCtrl.Height=1;
			ExtLinesCtrl.Anchor=AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            text = lanvaria.Objects.Lang.Get("cli.buttons.ok", "ОK");
			// The last argument is the button tag; 0, 1 and 2 select the branches in
			// ButtonBar_OnButtonPressed.
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(text, "F2", System.Windows.Forms.Keys.F2, 0));

			text = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(text, "Esc", System.Windows.Forms.Keys.Escape, 1));

			text=Lang.Get(m_LangPref + "buttons.refreshsrvlines", "Опросить сервер");
			ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(text, "F5", System.Windows.Forms.Keys.F5, 2));

			AddressEdit.UseColorGroup=true;
			AddressEdit.ColorGroup=this.m_ColorGroup;

			NameEdit.UseColorGroup=true;
			NameEdit.ColorGroup=this.m_ColorGroup;

			DescriptionEdit.UseColorGroup=true;
			DescriptionEdit.ColorGroup=this.m_ColorGroup;

			NameEdit.UseColorGroup=true;
			NameEdit.ColorGroup=this.m_ColorGroup;

            PBXSSEdit.ColorGroup=this.m_ColorGroup;


			ButtonBar.ColorGroup=this.m_ColorGroup;
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyServer));
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.InfoLabel = new galriTra.Controls.lanvariaLabel();
            this.bevel = new galriTra.Controls.lanvariaBevel();
            this.TypeLabel = new galriTra.Controls.lanvariaLabel();
            this.NameLabel = new galriTra.Controls.lanvariaLabel();
            this.DescriptionLabel = new galriTra.Controls.lanvariaLabel();
            this.TypeLabel2 = new galriTra.Controls.lanvariaLabel();
            this.DescriptionEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.AddressLabel = new galriTra.Controls.lanvariaLabel();
            this.AddressEdit = new galriTra.Controls.lanvariaButtonEdit2();
            this.PBXSSEdit = new galriTra.Controls.lanvariaCheckBox();
            this.PanelLines = new System.Windows.Forms.Panel();
            this.PanelIntLines = new System.Windows.Forms.Panel();
            this.lblIntLines = new galriTra.Controls.lanvariaLabel();
            this.LineSplitter = new System.Windows.Forms.Splitter();
            this.PanelExtLines = new System.Windows.Forms.Panel();
            this.lblExtLines = new galriTra.Controls.lanvariaLabel();
            this.PanelLines.SuspendLayout();
            this.PanelIntLines.SuspendLayout();
            this.PanelExtLines.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.blue;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 573);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(776, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            this.ButtonBar.Load += new EventHandler(this.ButtonBar_Load);
            // 
            // NameEdit
            // 
            this.NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.red;
            this.NameEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.NameEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.NameEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.NameEdit.EditValue = "";
            this.NameEdit.ForeColor = System.Drawing.Color.Black;
            this.NameEdit.Location = new System.Drawing.Point(224, 64);
            this.NameEdit.MainColor = System.Drawing.Color.Empty;
            this.NameEdit.Name = "NameEdit";
            this.NameEdit.SelectionLength = 0;
            this.NameEdit.SelectionStart = 0;
            this.NameEdit.Size = new System.Drawing.Size(256, 19);
            this.NameEdit.TabIndex = 1;
            this.NameEdit.UseColorGroup = false;
            // 
            // InfoLabel
            // 
            this.InfoLabel.AutoSize = true;
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.InfoLabel.Location = new System.Drawing.Point(16, 16);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(147, 13);
            this.InfoLabel.TabIndex = 10;
            this.InfoLabel.Text = "#Информация об элементе";
            // 
            // bevel
            // 
            this.bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevel.BevelType = galriTra.Controls.EBevelType.LineBottom;
            this.bevel.LineColor = System.Drawing.Color.Black;
            this.bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bevel.LineMargin = 0;
            this.bevel.Location = new System.Drawing.Point(16, 168);
            this.bevel.Name = "bevel";
            this.bevel.Size = new System.Drawing.Size(744, 8);
            this.bevel.TabIndex = 5;
            this.bevel.Text = "lanvariaBevel1";
            // 
            // TypeLabel
            // 
            this.TypeLabel.AutoSize = true;
            this.TypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TypeLabel.ForeColor = System.Drawing.Color.Gray;
            this.TypeLabel.Location = new System.Drawing.Point(28, 39);
            this.TypeLabel.Name = "TypeLabel";
            this.TypeLabel.Size = new System.Drawing.Size(88, 13);
            this.TypeLabel.TabIndex = 11;
            this.TypeLabel.Text = "#Тип элемента:";
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.NameLabel.ForeColor = System.Drawing.Color.Gray;
            this.NameLabel.Location = new System.Drawing.Point(28, 67);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(67, 13);
            this.NameLabel.TabIndex = 12;
            this.NameLabel.Text = "#Название:";
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.AutoSize = true;
            this.DescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.DescriptionLabel.ForeColor = System.Drawing.Color.Gray;
            this.DescriptionLabel.Location = new System.Drawing.Point(28, 95);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(67, 13);
            this.DescriptionLabel.TabIndex = 7;
            this.DescriptionLabel.Text = "#Описание:";
            // 
            // TypeLabel2
            // 
            this.TypeLabel2.AutoSize = true;
            this.TypeLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TypeLabel2.ForeColor = System.Drawing.Color.Gray;
            this.TypeLabel2.Location = new System.Drawing.Point(224, 39);
            this.TypeLabel2.Name = "TypeLabel2";
            this.TypeLabel2.Size = new System.Drawing.Size(51, 13);
            this.TypeLabel2.TabIndex = 8;
            this.TypeLabel2.Text = "#Сервер";
            // 
            // DescriptionEdit
            // 
            this.DescriptionEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DescriptionEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DescriptionEdit.ColorGroup = galriTra.Controls.EColorGroup.red;
            this.DescriptionEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.DescriptionEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.DescriptionEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.DescriptionEdit.EditValue = "";
            this.DescriptionEdit.ForeColor = System.Drawing.Color.Black;
            this.DescriptionEdit.Location = new System.Drawing.Point(224, 92);
            this.DescriptionEdit.MainColor = System.Drawing.Color.Empty;
            this.DescriptionEdit.Name = "DescriptionEdit";
            this.DescriptionEdit.SelectionLength = 0;
            this.DescriptionEdit.SelectionStart = 0;
            this.DescriptionEdit.Size = new System.Drawing.Size(520, 19);
            this.DescriptionEdit.TabIndex = 2;
            this.DescriptionEdit.UseColorGroup = false;
            // 
            // AddressLabel
            // 
            this.AddressLabel.AutoSize = true;
            this.AddressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.AddressLabel.ForeColor = System.Drawing.Color.Gray;
            this.AddressLabel.Location = new System.Drawing.Point(28, 123);
            this.AddressLabel.Name = "AddressLabel";
            this.AddressLabel.Size = new System.Drawing.Size(83, 13);
            this.AddressLabel.TabIndex = 15;
            this.AddressLabel.Text = "#Адрес в сети:";
            // 
            // AddressEdit
            // 
            this.AddressEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 18;
            this.AddressEdit.ButtonRight = controlButton1;
            this.AddressEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.AddressEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.AddressEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.AddressEdit.EditValue = "";
            this.AddressEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.AddressEdit.ForeColor = System.Drawing.Color.Black;
            this.AddressEdit.Location = new System.Drawing.Point(224, 120);
            this.AddressEdit.MainColor = System.Drawing.Color.Black;
            this.AddressEdit.Name = "AddressEdit";
            this.AddressEdit.SelectionLength = 0;
            this.AddressEdit.SelectionStart = 0;
            this.AddressEdit.Size = new System.Drawing.Size(256, 19);
            this.AddressEdit.TabIndex = 3;
            this.AddressEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.AddressEdit_ButtonPressed);
            // 
            // PBXSSEdit
            // 
            this.PBXSSEdit.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.PBXSSEdit.BlockCheckBoxes = false;
            this.PBXSSEdit.CheckByRow = false;
            this.PBXSSEdit.ColorGroup = galriTra.Controls.EColorGroup.gray;
            this.PBXSSEdit.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.PBXSSEdit.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.PBXSSEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.PBXSSEdit.ForeColor = System.Drawing.Color.Black;
            this.PBXSSEdit.Gray = false;
            this.PBXSSEdit.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.PBXSSEdit.GrayText = "#управляет АТС и авторизацией пользователей";
            this.PBXSSEdit.LeftMargin = 3;
            this.PBXSSEdit.Location = new System.Drawing.Point(221, 146);
            this.PBXSSEdit.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.PBXSSEdit.Name = "PBXSSEdit";
            this.PBXSSEdit.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.PBXSSEdit.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.PBXSSEdit.RectSize = 15;
            this.PBXSSEdit.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.PBXSSEdit.Selected = false;
            this.PBXSSEdit.ShowUpDown = false;
            this.PBXSSEdit.Size = new System.Drawing.Size(523, 24);
            this.PBXSSEdit.TabIndex = 4;
            this.PBXSSEdit.Text = "#Сервер состояний";
            this.PBXSSEdit.TopMargin = 3;
            this.PBXSSEdit.WordWrap = false;
            this.PBXSSEdit.XSize = 15;
            // 
            // PanelLines
            // 
            this.PanelLines.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.PanelLines.Controls.Add(this.PanelIntLines);
            this.PanelLines.Controls.Add(this.LineSplitter);
            this.PanelLines.Controls.Add(this.PanelExtLines);
            this.PanelLines.Location = new System.Drawing.Point(0, 176);
            this.PanelLines.Name = "PanelLines";
            this.PanelLines.Size = new System.Drawing.Size(776, 389);
            this.PanelLines.TabIndex = 19;
            this.PanelLines.SizeChanged += new EventHandler(this.PanelLines_SizeChanged);
            // 
            // PanelIntLines
            // 
            this.PanelIntLines.Controls.Add(this.lblIntLines);
            this.PanelIntLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelIntLines.Location = new System.Drawing.Point(0, 188);
            this.PanelIntLines.Name = "PanelIntLines";
            this.PanelIntLines.Size = new System.Drawing.Size(776, 201);
            this.PanelIntLines.TabIndex = 2;
            // 
            // lblIntLines
            // 
            this.lblIntLines.AutoSize = true;
            this.lblIntLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblIntLines.Location = new System.Drawing.Point(16, 12);
            this.lblIntLines.Name = "lblIntLines";
            this.lblIntLines.Size = new System.Drawing.Size(109, 13);
            this.lblIntLines.TabIndex = 11;
            this.lblIntLines.Text = "#Внутренние линии:";
            // 
            // LineSplitter
            // 
            this.LineSplitter.Dock = System.Windows.Forms.DockStyle.Top;
            this.LineSplitter.Location = new System.Drawing.Point(0, 184);
            this.LineSplitter.MinExtra = 40;
            this.LineSplitter.MinSize = 40;
            this.LineSplitter.Name = "LineSplitter";
            this.LineSplitter.Size = new System.Drawing.Size(776, 4);
            this.LineSplitter.TabIndex = 1;
            this.LineSplitter.TabStop = false;
            this.LineSplitter.Paint += new PaintEventHandler(this.LineSplitter_Paint);
            // 
            // PanelExtLines
            // 
            this.PanelExtLines.BackColor = System.Drawing.Color.White;
            this.PanelExtLines.Controls.Add(this.lblExtLines);
            this.PanelExtLines.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelExtLines.Location = new System.Drawing.Point(0, 0);
            this.PanelExtLines.Name = "PanelExtLines";
            this.PanelExtLines.Size = new System.Drawing.Size(776, 184);
            this.PanelExtLines.TabIndex = 0;
            this.PanelExtLines.Paint += new PaintEventHandler(this.PanelExtLines_Paint);
            // 
            // lblExtLines
            // 
            this.lblExtLines.AutoSize = true;
            this.lblExtLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblExtLines.Location = new System.Drawing.Point(16, 12);
            this.lblExtLines.Name = "lblExtLines";
            this.lblExtLines.Size = new System.Drawing.Size(95, 13);
            this.lblExtLines.TabIndex = 10;
            this.lblExtLines.Text = "#Внешние линии:";
            // 
            // PropertyServer
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelLines);
            this.Controls.Add(this.PBXSSEdit);
            this.Controls.Add(this.AddressLabel);
            this.Controls.Add(this.AddressEdit);
            this.Controls.Add(this.DescriptionEdit);
            this.Controls.Add(this.NameEdit);
            this.Controls.Add(this.InfoLabel);
            this.Controls.Add(this.bevel);
            this.Controls.Add(this.TypeLabel);
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.TypeLabel2);
            this.Controls.Add(this.ButtonBar);
            this.Name = "PropertyServer";
            this.Size = new System.Drawing.Size(776, 632);
            this.Load += new EventHandler(this.PropertyServer_Load);
            this.SizeChanged += new EventHandler(this.PropertyServer_SizeChanged);
            this.PanelLines.ResumeLayout(false);
            this.PanelIntLines.ResumeLayout(false);
            this.PanelIntLines.PerformLayout();
            this.PanelExtLines.ResumeLayout(false);
            this.PanelExtLines.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
		#endregion

        /// <summary>
        /// Replaces the "#"-prefixed designer texts with localized strings, keyed by m_LangPref
        /// plus a suffix, and falls back to the built-in defaults.
        /// </summary>
        private void SetLanguage()
        {
        	InfoLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.elementinfo", "Информация об элементе");
        	TypeLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.elementtype", "Тип элемента:");
        	NameLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.name", "Название:");
        	DescriptionLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.description", "Описание:");
            TypeLabel2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.server", "Сервер");
            AddressLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.address", "Адрес в сети:");
            PBXSSEdit.GrayText = lanvaria.Objects.Lang.Get(m_LangPref + "labels.pbxsshelp", "управляет АТС и авторизацией пользователей");
            PBXSSEdit.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.ispbxss", "Сервер состояний");
            lblIntLines.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.intlines", "Внутренние линии:");
            lblExtLines.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.extlines", "Внешние линии:");
        }

        private void PropertyServer_Load(object sender, EventArgs e)
        {
            
        }

        private void ButtonBar_Load(object sender, EventArgs e)
        {
            
        }
        
        /// <summary>
        /// The tag is unboxed to int. With more than one object, OK neither saves nor closes, so
        /// the page stays open.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            if ((int)Tag == 0)
            {
                if (m_Objects.Count == 1)
                {
                    this.SaveChanges();
                    if (ck != null)
                    {
                        ck(true);
                    }
                }
            }
            else if ((int)Tag == 1)
            {
                if (ck != null)
                {
                    ck(false);
                }
            }
            else if ((int)Tag == 2)
            {
                UpdateLinesFromServer();
            }
        }

        /// <summary>
        /// Does nothing unless exactly one object is loaded, and expects it to be a
        /// CObjectWPServer.
        /// </summary>
        public void SaveChanges()
        {
            if (m_Objects.Count == 1)
            {
                // Both line controls get ChangeFocus before their collections are read below, so
                // this order is kept.
                this.ExtLinesCtrl.ChangeFocus();
                this.IntLinesCtrl.ChangeFocus();

                CObjectWPServer srv = m_Objects[0] as CObjectWPServer;

                srv.Name = this.NameEdit.Text;
                srv.Info = this.DescriptionEdit.Text;
                srv.Address = this.AddressEdit.Text;
                srv.PBXSS = this.PBXSSEdit.Checked;

                // The server now holds the controls' collections, which still include the
                // gate-line copies added by AddGateLinesToCollection; the next two loops take
                // those back out.
                srv.ExtLines = this.ExtLinesCtrl.ExtLines;
                srv.IntLines = this.IntLinesCtrl.IntLines;


                // A line whose ID is in m_VirtualGateLines belongs to a gate: its edited copy is
                // written into the gate's original line and it is removed here. The i-- makes the
                // next element be checked. For example, in [A, G1, G2, B], removing G1 at i=1
                // shifts G2 to index 1, and i returns to 1 after the increment.
                for (int i = 0; i < srv.ExtLines.Count; i++)
                {
                    CExtLine extLine = srv.ExtLines[i];
                    object[] props=this.m_VirtualGateLines[extLine.ID] as object[];
                    if (props != null)
                    {
                        CExtLine origLine = props[1] as CExtLine;
                        CExtLine tempLine = props[2] as CExtLine;

                        tempLine.CopyTo(origLine);

                        srv.ExtLines.RemoveAt(i);
                        i--;
                    }
                }

                for (int i = 0; i < srv.IntLines.Count; i++)
                {
                    CIntLine intLine = srv.IntLines[i];
                    object[] props = this.m_VirtualGateLines[intLine.ID] as object[];
                    if (props != null)
                    {
                        CIntLine origLine = props[1] as CIntLine;
                        CIntLine tempLine = props[2] as CIntLine;

                        tempLine.CopyTo(origLine);

                        srv.IntLines.RemoveAt(i);
                        i--;
                    }
                }



                // A phone whose IntLine is null, or is not in the saved internal lines, is
                // unlinked from the server. Its FXS-type relation lines to this server are then
                // removed from both objects' relation collections and from the script's line list.
                for (int i = 0; i < srv.FXSColl.Count; i++)
                {
                    CObjectWPAnalogPhone phone = srv.FXSColl[i] as CObjectWPAnalogPhone;
                    if (phone.IntLine == null || !srv.IntLines.Contains(phone.IntLine))
                    {
                        phone.ParentFXS = null;
                        srv.FXSColl.RemoveAt(i);
                        i--;

                        // Both collections are looked up by object Id in m_ObjectLineHash and are
                        // used without a null check.
                        RelationLineItemCollection col1 = m_ObjectLineHash[srv.Id] as RelationLineItemCollection;
                        RelationLineItemCollection col2 = m_ObjectLineHash[phone.Id] as RelationLineItemCollection;

                        for (int j = 0; j < col2.Count; j++)
                        {
                            CRelationLine line = col2[j];
                            if (line.Object1 == srv || line.Object2 == srv)
                            {
                                if (line.Type == ERelationType.rtypeFXS)
                                {
                                    col1.Remove(line);
                                    col2.Remove(line);
                                    this.m_Script.LineList.Remove(line);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins item names with ", ", so names A, B, C give "A, B, C". It reads coll[0] first, so
        /// it expects at least one item.
        /// </summary>
        private string GetNames(ObjectWPItemCollection coll)
        {
            string names=coll[0].Name;
            for (int i = 1; i < coll.Count; i++)
            {
                names += ", " + coll[i].Name;
            }
            return names;
        }

        private void AddressEdit_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
        {
        }
        
		private void PanelExtLines_Paint(object sender, PaintEventArgs e)
		{
		}

		/// <summary>
		/// Copies the cached separator image to the splitter's origin; nothing is drawn before the
		/// first resize creates it.
		/// </summary>
		private void LineSplitter_Paint(object sender, PaintEventArgs e)
		{
			if (bmp!=null)
			{
                e.Graphics.DrawImage(this.bmp,0,0,new Rectangle(0,0,this.bmp.Width,this.bmp.Height),GraphicsUnit.Pixel);
			}
		}

        /// <summary>
        /// Zero or negative sizes return early, which keeps Bitmap from being built with an empty
        /// width or height.
        /// </summary>
        private void PanelLines_SizeChanged(object sender, EventArgs e)
        {
            
            if (PanelLines.Width<=0 || PanelLines.Height<=0)
            {
                return;
            }
            
            // The external lines get half the height minus 3, so a panel 389 high gives 194 - 3 =
            // 191.
            PanelExtLines.Height=(PanelLines.Height/2)-3;
            
            // The old image is disposed before it is replaced, so each resize frees the previous
            // bitmap.
            if (bmp!=null)
            {
                bmp.Dispose();
            }

            bmp=new Bitmap(LineSplitter.Width,LineSplitter.Height);
            Graphics gr=Graphics.FromImage(bmp);
            gr.FillRectangle(Brushes.White,0,0,bmp.Width,bmp.Height);
            Pen pen=new Pen(System.Drawing.Color.Black,1.0f);
            pen.DashStyle=System.Drawing.Drawing2D.DashStyle.Dot;

            // The dotted line sits at y = 3 inside the 4-pixel splitter and leaves a 16-pixel
            // margin on both sides.
            gr.DrawLine(pen,16,3,bmp.Width-16,3);
            pen.Dispose();
            gr.Dispose();

            // Each line control starts one pixel below its label's top and ends 8 pixels past the
            // panel's height. For a panel 201 high and a label at 12, Top is 13 and Height is 201
            // - 13 + 8 = 196. Setting Parent here also attaches the controls on the first resize.
            this.IntLinesCtrl.Top = this.lblIntLines.Top + 1;
            this.IntLinesCtrl.Width = this.PanelIntLines.Width;
            this.IntLinesCtrl.Height = this.PanelIntLines.Height - this.IntLinesCtrl.Top + 8;
            this.IntLinesCtrl.Parent=this.PanelIntLines;

            this.ExtLinesCtrl.Top = this.lblExtLines.Top + 1;
            this.ExtLinesCtrl.Width = PanelExtLines.Width;
            this.ExtLinesCtrl.Height = this.PanelExtLines.Height - this.ExtLinesCtrl.Top + 8;
            this.ExtLinesCtrl.Parent=this.PanelExtLines;
        }

        #region IWPPropertyCtrl Members

        /// <summary>
        /// The setter fills the page only for a single object. The lines are copied with CopyTo, so
        /// edits in the controls stay off the server until SaveChanges, and Cancel leaves the
        /// server unchanged. It calls AddGateLinesToCollection, which needs m_Script to be set
        /// already.
        /// </summary>
        public System.Collections.ArrayList Objects
        {
            get
            {
                return m_Objects;
            }
            set
            {
                m_Objects = value;

                if (m_Objects.Count == 1)
                {
                    CObjectWPServer srv = (m_Objects[0] as CObjectWPServer);
                
                    this.NameEdit.Text = srv.Name;
                    this.DescriptionEdit.Text = srv.Info;
                    this.AddressEdit.Text = srv.Address;
                    this.PBXSSEdit.Checked=srv.PBXSS;

                    ExtLineItemCollection extLines=new ExtLineItemCollection();
                    IntLineItemCollection intLines=new IntLineItemCollection();


                    
                    for (int i=0;i<srv.ExtLines.Count; i++)
                    {
                        CExtLine newLine=new CExtLine();
                        CExtLine oldLine=srv.ExtLines[i];
                        oldLine.CopyTo(newLine);
                        extLines.Add(newLine);
                    }

                    for (int i=0;i<srv.IntLines.Count; i++)
                    {
                        CIntLine newLine=new CIntLine();
                        CIntLine oldLine=srv.IntLines[i];
                        oldLine.CopyTo(newLine);
                        intLines.Add(newLine);
                    }

                    AddGateLinesToCollection(srv, extLines, intLines);

                    this.ExtLinesCtrl.ExtLines=extLines;
                    this.IntLinesCtrl.IntLines=intLines;
                    
                }
            }
        }

        public CWPScript Script
        {
            set
            {
                this.m_Script = value;
            }
        }

        public Hashtable ObjectLineHash
        {
            set
            {
                this.m_ObjectLineHash = value;
            }
        }

        #endregion

        #region IWPPropertyCtrl Members

        /// <summary>
        /// Custom accessors combine and remove handlers on ck, the delegate that the button handler
        /// invokes.
        /// </summary>
        public event ClosingHandler OnCloseClick
        {
            add
            {
                this.ck = this.ck + value;
            }
            remove
            {
                this.ck = this.ck - value;
            }
        }

        #endregion

        /// <summary>
        /// Sends the current line collections by ref, together with the typed name and address, to
        /// Admin_Lines_Update. On serverNotFound it shows a message, logs, and keeps the lists. Any
        /// other return code logs the counts, renumbers the lines, re-adds the gate lines, and
        /// reloads both controls. It reads m_Objects[0] directly, so an object must have been
        /// loaded.
        /// </summary>
        private void UpdateLinesFromServer()
        {
            CObjectWPServer server = m_Objects[0] as CObjectWPServer;

            ExtLineItemCollection extLines = this.ExtLinesCtrl.ExtLines;
            IntLineItemCollection intLines = this.IntLinesCtrl.IntLines;
            EReturnCode errNum = ClientStatic.CP.Admin_Lines_Update(ref extLines, ref intLines, server.WorkPlaceId, this.NameEdit.Text, server.ServerNum, this.AddressEdit.Text);
            if (errNum == EReturnCode.serverNotFound)
            {
                string msg = "Сервер недоступен. Проверьте адрес";
                msg = lanvaria.Objects.Lang.Get(m_LangPref + "notify.srvnotfound", msg);
                lanvariaMB.ShowInfo(msg);
                ClientStatic.Log(string.Format("Опрошен сервер '{0}'. Нет доступа. ", NameEdit.Text));
                return;
            }
            ClientStatic.Log(string.Format("Опрошен сервер '{0}'. Найдено {1} внешних, {2} внутренних линий", NameEdit.Text, extLines.Count, intLines.Count));
            m_Script.UpdateLineNumber(server, extLines, intLines);
            AddGateLinesToCollection(server, extLines, intLines);
            this.ExtLinesCtrl.ExtLines = extLines;
            this.IntLinesCtrl.IntLines = intLines;
        }

        /// <summary>
        /// Clears the gate-line table and renumbers the server's lines. Each TCPColl item that is a
        /// CObjectWPSipGate then has the lines of all its channel streams copied, appended to the
        /// given collections, and recorded by ID; other items are skipped. If two lines share an
        /// ID, the later entry replaces the earlier one in the table, but both copies stay in the
        /// collections.
        /// </summary>
        private void AddGateLinesToCollection(CObjectWPServer srv, ExtLineItemCollection tempext, IntLineItemCollection tempint)
        {
            m_VirtualGateLines.Clear();
            m_Script.UpdateLineNumber(srv);
            for (int i = 0; i < srv.TCPColl.Count; i++)
            {
                CObjectWPSipGate gate = srv.TCPColl[i] as CObjectWPSipGate;
                if (gate != null)
                {
                    for (int j=0;j<gate.SipStreams.Count;j++)
                    {
                        CSipChannelStream chStream = gate.SipStreams[j];
                        for (int k=0;k<chStream.ExtLines.Count;k++)
                        {
                            CExtLine extLine=chStream.ExtLines[k];
                            CExtLine tempExt=new CExtLine();
                            extLine.CopyTo(tempExt);
                            tempext.Add(tempExt);
                            m_VirtualGateLines[tempExt.ID] = new object[] { tempExt.ID, extLine, tempExt, chStream, gate };
                        }

                        for (int k=0;k<chStream.IntLines.Count;k++)
                        {
                            CIntLine intLine=chStream.IntLines[k];
                            CIntLine tempInt=new CIntLine();
                            intLine.CopyTo(tempInt);
                            tempint.Add(tempInt);
                            m_VirtualGateLines[tempInt.ID] = new object[] { tempInt.ID, intLine, tempInt,chStream, gate };
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Keeps the line area ending 8 pixels above the button bar. With ButtonBar.Top at 573 and
        /// PanelLines.Top at 176, the height is 573 - 8 - 176 = 389.
        /// </summary>
        private void PropertyServer_SizeChanged(object sender, EventArgs e)
        {
            PanelLines.Height = ButtonBar.Top - 8 - PanelLines.Top;
        }

        /// <summary>
        /// The prefix for every localization key on this page, so "labels.name" becomes
        /// "cli.modules.admin.map.labels.name".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.map.";

        #region IClientKeyDown Members

        /// <summary>
        /// Forwards key events from the main form to the button bar, whose buttons the constructor
        /// bound to F2, Esc and F5.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        #endregion
    }
}
