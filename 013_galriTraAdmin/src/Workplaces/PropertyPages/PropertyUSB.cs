/*
 * Edits one USB phone or headset workplace element: its name, description, department and its
 * single internal line. The host sets Groups first, which fills the department combo, and then
 * Objects, which loads the element and picks its department by matching Id against the combo
 * items. If Objects is set first, the combo has no items to match. OK (F2) saves through
 * SaveChanges and raises OnCloseClick with true; Cancel (Esc) raises it with false. The
 * internal-line editor is built in code and lives inside SettingsPanel, which is stretched between
 * a fixed top and the button bar.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Admin.Workplaces.PropertyPages
{
	public class PropertyUSB : System.Windows.Forms.UserControl, IWPPropertyCtrl, IClientKeyDown
	{
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaTextEdit2 NameEdit;
		private galriTra.Controls.lanvariaLabel InfoLabel;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaLabel TypeLabel;
		private galriTra.Controls.lanvariaLabel NameLabel;
		private galriTra.Controls.lanvariaLabel DescriptionLabel;
		private galriTra.Controls.lanvariaLabel TypeLabel2;
		private galriTra.Controls.lanvariaLabel LinksLabel;
		private galriTra.Controls.lanvariaTextEdit2 DescriptionEdit;
		private galriTra.Controls.lanvariaLabel LinkUSBLabel;
		private galriTra.Controls.lanvariaLabel LinkUSB;
		private System.Windows.Forms.Panel SettingsPanel;
		private galriTra.Controls.lanvariaBevel lanvariaBevel2;
		private galriTra.Controls.lanvariaLabel LineSettingsLabel;
		private galriTra.Controls.lanvariaComboBox2 OtdelComboBox;
		private galriTra.Admin.Lines.Sub.AdminIntLinesControl IntLinesCtrl;
		private galriTra.Controls.lanvariaLabel lblDepartment;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Applied in the constructor to both edits, the combo and the button bar, replacing the
		/// System group and UseColorGroup = false set in InitializeComponent.
		/// </summary>
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Modules;


		public PropertyUSB()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must follow InitializeComponent, because it writes to labels that are created there.
			SetLanguage();


			string sItem = "";

			// The line editor is not created in InitializeComponent and has no parent here;
			// SettingsPanel_SizeChanged attaches it, and Dock Fill then sizes it to the panel.
			IntLinesCtrl = new galriTra.Admin.Lines.Sub.AdminIntLinesControl();
			IntLinesCtrl.Full = false;
			IntLinesCtrl.Height = 1;
			IntLinesCtrl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			IntLinesCtrl.Dock = System.Windows.Forms.DockStyle.Fill;

			NameEdit.UseColorGroup = true;
			NameEdit.ColorGroup = m_ColorGroup;
			DescriptionEdit.UseColorGroup = true;
			DescriptionEdit.ColorGroup = m_ColorGroup;
			OtdelComboBox.UseColorGroup = true;
			OtdelComboBox.ColorGroup = m_ColorGroup;
			ButtonBar.ColorGroup = m_ColorGroup;
			
			sItem = lanvaria.Objects.Lang.Get("cli.buttons.ok", "ОK");
			// The last arguments, 0 and 1, are the tags that ButtonBar_OnButtonPressed switches
			// on.
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(sItem, "F2", Keys.F2, 0));
			sItem = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(sItem, "Esc", Keys.Escape, 1));
		}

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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.InfoLabel = new galriTra.Controls.lanvariaLabel();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.TypeLabel = new galriTra.Controls.lanvariaLabel();
			this.NameLabel = new galriTra.Controls.lanvariaLabel();
			this.DescriptionLabel = new galriTra.Controls.lanvariaLabel();
			this.TypeLabel2 = new galriTra.Controls.lanvariaLabel();
			this.LinksLabel = new galriTra.Controls.lanvariaLabel();
			this.DescriptionEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.LinkUSBLabel = new galriTra.Controls.lanvariaLabel();
			this.LinkUSB = new galriTra.Controls.lanvariaLabel();
			this.SettingsPanel = new System.Windows.Forms.Panel();
			this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
			this.LineSettingsLabel = new galriTra.Controls.lanvariaLabel();
			this.OtdelComboBox = new galriTra.Controls.lanvariaComboBox2();
			this.lblDepartment = new galriTra.Controls.lanvariaLabel();
			((System.ComponentModel.ISupportInitialize)(this.NameEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DescriptionEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.OtdelComboBox.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Modules;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 445);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(704, 59);
			this.ButtonBar.TabIndex = 0;
			this.ButtonBar.Load += new System.EventHandler(this.ButtonBar_Load);
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// NameEdit
			// 
			this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.System;
			this.NameEdit.EditValue = "";
			this.NameEdit.Location = new System.Drawing.Point(224, 64);
			this.NameEdit.MainColor = System.Drawing.Color.Empty;
			this.NameEdit.Name = "NameEdit";
			this.NameEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.NameEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.NameEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.NameEdit.Properties.Appearance.Options.UseBackColor = true;
			this.NameEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.NameEdit.Properties.Appearance.Options.UseFont = true;
			this.NameEdit.Properties.AutoHeight = false;
			this.NameEdit.Size = new System.Drawing.Size(256, 19);
			this.NameEdit.TabIndex = 1;
			this.NameEdit.UseColorGroup = false;
			// 
			// InfoLabel
			// 
			this.InfoLabel.AutoSize = true;
			this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.InfoLabel.Location = new System.Drawing.Point(16, 16);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(150, 16);
			this.InfoLabel.TabIndex = 10;
			this.InfoLabel.Text = "#Информация об элементе";
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.LineLeft;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 144);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(664, 8);
			this.lanvariaBevel1.TabIndex = 5;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// TypeLabel
			// 
			this.TypeLabel.AutoSize = true;
			this.TypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.TypeLabel.ForeColor = System.Drawing.Color.Gray;
			this.TypeLabel.Location = new System.Drawing.Point(28, 39);
			this.TypeLabel.Name = "TypeLabel";
			this.TypeLabel.Size = new System.Drawing.Size(87, 16);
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
			this.NameLabel.Size = new System.Drawing.Size(65, 16);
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
			this.DescriptionLabel.Size = new System.Drawing.Size(66, 16);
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
			this.TypeLabel2.Size = new System.Drawing.Size(212, 16);
			this.TypeLabel2.TabIndex = 8;
			this.TypeLabel2.Text = "#USB телефон или usb / jack гарнитура";
			// 
			// LinksLabel
			// 
			this.LinksLabel.AutoSize = true;
			this.LinksLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.LinksLabel.Location = new System.Drawing.Point(16, 164);
			this.LinksLabel.Name = "LinksLabel";
			this.LinksLabel.Size = new System.Drawing.Size(43, 16);
			this.LinksLabel.TabIndex = 9;
			this.LinksLabel.Text = "#Связи";
			// 
			// DescriptionEdit
			// 
			this.DescriptionEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.DescriptionEdit.ColorGroup = galriTra.Controls.EColorGroup.System;
			this.DescriptionEdit.EditValue = "";
			this.DescriptionEdit.Location = new System.Drawing.Point(224, 92);
			this.DescriptionEdit.MainColor = System.Drawing.Color.Empty;
			this.DescriptionEdit.Name = "DescriptionEdit";
			this.DescriptionEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.DescriptionEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.DescriptionEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.DescriptionEdit.Properties.Appearance.Options.UseBackColor = true;
			this.DescriptionEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.DescriptionEdit.Properties.Appearance.Options.UseFont = true;
			this.DescriptionEdit.Properties.AutoHeight = false;
			this.DescriptionEdit.Size = new System.Drawing.Size(448, 19);
			this.DescriptionEdit.TabIndex = 3;
			this.DescriptionEdit.UseColorGroup = false;
			// 
			// LinkUSBLabel
			// 
			this.LinkUSBLabel.AutoSize = true;
			this.LinkUSBLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LinkUSBLabel.ForeColor = System.Drawing.Color.Gray;
			this.LinkUSBLabel.Location = new System.Drawing.Point(28, 187);
			this.LinkUSBLabel.Name = "LinkUSBLabel";
			this.LinkUSBLabel.Size = new System.Drawing.Size(150, 16);
			this.LinkUSBLabel.TabIndex = 12;
			this.LinkUSBLabel.Text = "#Подключен к компьютеру:";
			// 
			// LinkUSB
			// 
			this.LinkUSB.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LinkUSB.ForeColor = System.Drawing.Color.Gray;
			this.LinkUSB.Location = new System.Drawing.Point(224, 187);
			this.LinkUSB.Name = "LinkUSB";
			this.LinkUSB.Size = new System.Drawing.Size(408, 24);
			this.LinkUSB.TabIndex = 8;
			// 
			// SettingsPanel
			// 
			this.SettingsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.SettingsPanel.Location = new System.Drawing.Point(0, 228);
			this.SettingsPanel.Name = "SettingsPanel";
			this.SettingsPanel.Size = new System.Drawing.Size(704, 217);
			this.SettingsPanel.TabIndex = 19;
			this.SettingsPanel.SizeChanged += new System.EventHandler(this.SettingsPanel_SizeChanged);
			// 
			// lanvariaBevel2
			// 
			this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.LineLeft;
			this.lanvariaBevel2.LineColor = System.Drawing.Color.Black;
			this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel2.LineMargin = 0;
			this.lanvariaBevel2.Location = new System.Drawing.Point(16, 208);
			this.lanvariaBevel2.Name = "lanvariaBevel2";
			this.lanvariaBevel2.Size = new System.Drawing.Size(672, 8);
			this.lanvariaBevel2.TabIndex = 17;
			this.lanvariaBevel2.Text = "lanvariaBevel1";
			// 
			// LineSettingsLabel
			// 
			this.LineSettingsLabel.AutoSize = true;
			this.LineSettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.LineSettingsLabel.Location = new System.Drawing.Point(16, 226);
			this.LineSettingsLabel.Name = "LineSettingsLabel";
			this.LineSettingsLabel.Size = new System.Drawing.Size(102, 16);
			this.LineSettingsLabel.TabIndex = 18;
			this.LineSettingsLabel.Text = "#Настройки линии";
			// 
			// OtdelComboBox
			// 
			this.OtdelComboBox.EditValue = "";
			this.OtdelComboBox.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(187)), ((System.Byte)(194)), ((System.Byte)(200)));
			this.OtdelComboBox.Location = new System.Drawing.Point(224, 120);
			this.OtdelComboBox.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.OtdelComboBox.Name = "OtdelComboBox";
			this.OtdelComboBox.Properties.AllowFocused = false;
			this.OtdelComboBox.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.OtdelComboBox.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.OtdelComboBox.Properties.Appearance.Options.UseBorderColor = true;
			this.OtdelComboBox.Properties.Appearance.Options.UseFont = true;
			this.OtdelComboBox.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.OtdelComboBox.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.OtdelComboBox.Properties.AutoHeight = false;
			this.OtdelComboBox.Properties.DropDownRows = 20;
			this.OtdelComboBox.Properties.ShowPopupShadow = false;
			this.OtdelComboBox.Size = new System.Drawing.Size(256, 19);
			this.OtdelComboBox.TabIndex = 15;
			this.OtdelComboBox.UseLeftDots = false;
			// 
			// lblDepartment
			// 
			this.lblDepartment.AutoSize = true;
			this.lblDepartment.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDepartment.ForeColor = System.Drawing.Color.Gray;
			this.lblDepartment.Location = new System.Drawing.Point(28, 123);
			this.lblDepartment.Name = "lblDepartment";
			this.lblDepartment.Size = new System.Drawing.Size(47, 16);
			this.lblDepartment.TabIndex = 21;
			this.lblDepartment.Text = "#Отдел:";
			// 
			// PropertyUSB
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.LineSettingsLabel);
			this.Controls.Add(this.OtdelComboBox);
			this.Controls.Add(this.lblDepartment);
			this.Controls.Add(this.SettingsPanel);
			this.Controls.Add(this.lanvariaBevel2);
			this.Controls.Add(this.DescriptionEdit);
			this.Controls.Add(this.NameEdit);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.TypeLabel);
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.DescriptionLabel);
			this.Controls.Add(this.TypeLabel2);
			this.Controls.Add(this.LinksLabel);
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.LinkUSBLabel);
			this.Controls.Add(this.LinkUSB);
			this.Name = "PropertyUSB";
			this.Size = new System.Drawing.Size(704, 504);
			this.Load += new System.EventHandler(this.PropertyUSB_Load);
			this.SizeChanged += new System.EventHandler(this.PropertyUSB_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.NameEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DescriptionEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.OtdelComboBox.Properties)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		#region Язык
		private static string m_LangPref = "cli.modules.admin.map.";
		/// <summary>
		/// Replaces the '#'-prefixed placeholder texts from InitializeComponent with strings looked
		/// up by key under m_LangPref.
		/// </summary>
		private void SetLanguage()
		{
			InfoLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.elementinfo", "Информация об элементе");
			TypeLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.elementtype", "Тип элемента:");
			NameLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.name", "Название:");
			DescriptionLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.description", "Описание:");
			LinksLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.links", "Связи");
			LinkUSBLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.connectedcomputer", "Подключен к компьютеру:");
			LineSettingsLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.linesettings", "Настройки линии");
			lblDepartment.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.department", "Отдел:");
			TypeLabel2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.usb", "USB телефон или usb / jack гарнитура");
		}
		#endregion
		private void PropertyUSB_Load(object sender, System.EventArgs e)
		{
			
		}

		private void ButtonBar_Load(object sender, System.EventArgs e)
		{
			
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch((int)Tag)
			{
					// "Ok"
				case 0:
					{
						// With zero or several objects, OK neither saves nor raises OnCloseClick.
						if (m_Objects.Count == 1) 
						{
							SaveChanges();
							if (cl != null) 
								cl(true);
						}																				
						break;
					}
					// "Cancel"
				case 1:
					{
						if (cl != null) 
							cl(false);
						break;
					}
			}
		}

		/// <summary>
		/// If nothing is selected and the text is empty, the department becomes Guid.Empty. Typed
		/// text with no selection becomes a new group with a fresh Guid, added to m_Groups, which
		/// is the collection the host passed to Groups. The old line's caption is cleared, the
		/// editor's first line replaces it if one exists, and the resulting line is captioned with
		/// the element name. With an empty editor, the old line is kept and gets the name again.
		/// </summary>
		public void SaveChanges()
		{
			if (m_Objects.Count == 1) 
			{
				CObjectWPUSBPhone obj = m_Objects[0] as CObjectWPUSBPhone;
				IntLinesCtrl.ChangeFocus();
				obj.Name = NameEdit.Text;
				obj.Info = DescriptionEdit.Text;
				lanvaria.Objects.CGuidString grp = OtdelComboBox.SelectedItem as lanvaria.Objects.CGuidString;
				if (grp == null)
				{
					if (OtdelComboBox.Text == string.Empty)
						grp = new lanvaria.Objects.CGuidString(Guid.Empty, "");
					else
					{
						// создаем новый отдел
						grp = new lanvaria.Objects.CGuidString(Guid.NewGuid(), OtdelComboBox.Text);
						this.m_Groups.Add(grp);
					}
				}
				obj.Department = grp;
				if (obj.IntLine != null)
				obj.IntLine.Caption = "";
				if (IntLinesCtrl.IntLines.Count > 0)
				{
					obj.IntLine = IntLinesCtrl.IntLines[0];
				}
				if (obj.IntLine != null)
				obj.IntLine.Caption = obj.Name;
			}
		}

		public lanvaria.Objects.GuidStringItemCollection Groups
		{
			get { return m_Groups; }
			// Rebuilds the combo with a Guid.Empty placeholder plus every group. Because of
			// Sorted, the placeholder's position depends on its text. The placeholder is left
			// selected.
			set
			{
				m_Groups = value;

				OtdelComboBox.Properties.Items.Clear();
				string st = lanvaria.Objects.Lang.Get(m_LangPref + "depnotsetitem", "< Не назначен >");
				lanvaria.Objects.CGuidString item = new lanvaria.Objects.CGuidString(Guid.Empty, st);
				OtdelComboBox.Properties.Items.Add(item);
				for (int i = 0; i < m_Groups.Count; i++) 
				{
					OtdelComboBox.Properties.Items.Add(m_Groups[i]);
				}
				OtdelComboBox.Properties.Sorted = true;
				OtdelComboBox.SelectedItem = item;
			}
		}

		public System.Collections.ArrayList Objects
		{
			get { return m_Objects; }
			set
			{
				m_Objects = value;
				// For any count other than one, the editors keep whatever they showed before.
				if (m_Objects.Count == 1) 
				{
					CObjectWPUSBPhone obj = (CObjectWPUSBPhone)m_Objects[0];
					NameEdit.Text = obj.Name;
					DescriptionEdit.Text = obj.Info;
					LinkUSB.Text = (obj.ParentLogic == null) ? lanvaria.Objects.Lang.Get(m_LangPref + "labels.nolink", "(не связан)") : obj.ParentLogic.Name;
					// The editor gets a new CIntLine filled by CopyTo rather than obj.IntLine
					// itself; the object's line is replaced only when SaveChanges assigns
					// IntLines[0].
					lanvaria.Objects.IntLineItemCollection l_Lines = IntLinesCtrl.IntLines;
					if(l_Lines == null)
					{
						l_Lines = new lanvaria.Objects.IntLineItemCollection();
					}
					l_Lines.Clear();
					if (obj.IntLine != null) 
					{
						lanvaria.Objects.CIntLine l = new lanvaria.Objects.CIntLine();
						obj.IntLine.CopyTo(l);
						l_Lines.Add(l);
						
					}
					IntLinesCtrl.IntLines = l_Lines;
					// If no Id matches, the placeholder chosen by the Groups setter stays
					// selected. A department with Guid.Empty matches the placeholder.
					if (obj.Department != null)
					{
						for (int i = 0; i < OtdelComboBox.Properties.Items.Count; i++) 
						{
							lanvaria.Objects.CGuidString it = OtdelComboBox.Properties.Items[i] as lanvaria.Objects.CGuidString;
							if (it.Id == obj.Department.Id) 
							{
								OtdelComboBox.SelectedItem = it;
								break;
							}
						}
					}
				}
			}
		}

		#region IWPPropertyCtrl Members
		private lanvaria.Objects.GuidStringItemCollection m_Groups;
		private System.Collections.ArrayList m_Objects;

		/// <summary>
		/// Invoked with true after a save and with false on cancel.
		/// </summary>
		private ClosingHandler cl = null;
		public event ClosingHandler OnCloseClick
		{
			add{cl += value;}
			remove{cl -= value;}
		}
		#endregion

		#region IClientKeyDown Members

		/// <summary>
		/// Forwards key presses from the main form, so the F2 and Esc shortcuts work while focus is
		/// elsewhere.
		/// </summary>
		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}
		#endregion

		private void SettingsPanel_SizeChanged(object sender, System.EventArgs e)
		{
			IntLinesCtrl.Parent = SettingsPanel;		
		}

		private void PropertyUSB_SizeChanged(object sender, System.EventArgs e)
		{
			// Equals SettingsPanel's top in InitializeComponent. With the control at 504 high and
			// the 59-high ButtonBar docked at the bottom, ButtonBar.Top is 445, so the panel is
			// 217 high.
			int CommonTop = 228;

			SettingsPanel.Bounds = new Rectangle(0, CommonTop, Width, ButtonBar.Top - CommonTop);
		}
	}
}
