/*
 * Edits one virtual phone workplace object. Setting Objects copies the object's fields into the
 * editors, the department and user combos, an internal-line control and a checklist of output
 * streams. SaveChanges writes them back. The combos are filled by the Groups and Script setters,
 * so those are expected to be set before Objects, because Objects only selects among items already
 * present. The OK button saves and calls the closing handler with true, and Cancel calls it with
 * false. The two EditValueChanging handlers ask before taking a user already bound to another
 * object, and SaveChanges then unbinds that user from every other object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra;

namespace galriTra.Admin.Workplaces.PropertyPages
{
	public class PropertyVirtual : System.Windows.Forms.UserControl, IWPPropertyCtrl, IClientKeyDown
	{
		#region Controls
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaTextEdit2 NameEdit;
		private galriTra.Controls.lanvariaTextEdit2 DescriptionEdit;
		private System.Windows.Forms.Panel SettingsPanel;
		private galriTra.Controls.lanvariaBevel lanvariaBevel2;
		private galriTra.Controls.lanvariaLabel LineSettingsLabel;
		private galriTra.Controls.lanvariaComboBox2 OtdelComboBox;
		private galriTra.Controls.lanvariaComboBox2 DefaultUserCombo;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaLabel LinkLogic;
		private galriTra.Controls.lanvariaLabel lblInfo;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaLabel lblDescription;
		private galriTra.Controls.lanvariaLabel lblType2;
		private galriTra.Controls.lanvariaLabel lblOtdel;
		private galriTra.Controls.lanvariaLabel lblDefaultUser;
		private galriTra.Controls.lanvariaLabel lblLinks;
		private galriTra.Controls.lanvariaLabel lblLinkLogic;
		private galriTra.Controls.lanvariaTextEdit2 AccountEdit;
		private galriTra.Controls.lanvariaLabel lblSipName;
		private System.Windows.Forms.Panel BottomPanel;
		private galriTra.Controls.lanvariaLabel lblLinkVirtual;
		private galriTra.Controls.lanvariaLabel LinkVirtual;
		private galriTra.Controls.lanvariaCheckBoxList cblStream;
		private galriTra.Controls.lanvariaLabel StreamLabel;
		#endregion
		
		/// <summary>
		/// One color group, applied in the constructor to every editor and to the button bar,
		/// overriding the designer's Main / UseColorGroup = false.
		/// </summary>
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.CPhone;
		
		/// <summary>
		/// Created in code rather than in InitializeComponent, and docked into SettingsPanel;
		/// SaveChanges takes only its first line.
		/// </summary>
		private galriTra.Admin.Lines.Sub.AdminIntLinesControl IntLinesCtrl;
		/// <summary>
		/// Prefix of every Lang key on this page.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.map.";
		private System.ComponentModel.Container components;
		private galriTra.Controls.lanvariaLabel lblWebsockUser;
		private galriTra.Controls.lanvariaComboBox2 WebsockUserCombo;
		/// <summary>
		/// Department list shared with the caller; SaveChanges appends any department typed into
		/// the combo that matches no existing item.
		/// </summary>
		private GuidStringItemCollection m_Groups;
		private CWPScript m_Script;
		/// <summary>
		/// Objects being edited; loading and saving only happen when it holds exactly one element.
		/// </summary>
		private System.Collections.ArrayList m_Objects = null;
		/// <summary>
		/// Closing handler chain built by the OnCloseClick accessors and invoked with true on OK
		/// and false on Cancel.
		/// </summary>
		private ClosingHandler cm = null;
		/// <summary>
		/// True only while the Script setter refills the user combos, so the EditValueChanging
		/// handlers skip their prompt for those programmatic selections.
		/// </summary>
		private bool m_IsInit = false;

		public PropertyVirtual()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Runs after InitializeComponent because it overwrites the designer's placeholder
			// label texts.
			SetLanguage();
			string stmp = "";
			IntLinesCtrl = new galriTra.Admin.Lines.Sub.AdminIntLinesControl();
			IntLinesCtrl.Full = false;
			// The height of 1 is only a start value; Dock = Fill then sizes the control to
			// SettingsPanel.
			IntLinesCtrl.Height = 1;
			IntLinesCtrl.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
			IntLinesCtrl.Dock = DockStyle.Fill;
			IntLinesCtrl.Parent = SettingsPanel;

			stmp = Lang.Get("cli.buttons.ok", "ОK");
			// The last argument is the button tag: 0 and 1 are the values
			// ButtonBar_OnButtonPressed tests for OK and Cancel.
			ButtonBar.RightButtons.Add(new ButtonProperty(stmp, "F2", Keys.F2, 0));

			stmp = Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new ButtonProperty(stmp, "Esc", Keys.Escape, 1));

			// Turns on the shared color group for each editor, replacing the designer's Main
			// group.
			NameEdit.UseColorGroup = true;
			NameEdit.ColorGroup = m_ColorGroup;
			DescriptionEdit.UseColorGroup = true;
			DescriptionEdit.ColorGroup = m_ColorGroup;
			AccountEdit.UseColorGroup = true;
			AccountEdit.ColorGroup = m_ColorGroup;
			OtdelComboBox.UseColorGroup = true;
			OtdelComboBox.ColorGroup = m_ColorGroup;
			DefaultUserCombo.UseColorGroup = true;
			DefaultUserCombo.ColorGroup = m_ColorGroup;
			WebsockUserCombo.UseColorGroup = true;
			WebsockUserCombo.ColorGroup = m_ColorGroup;
			cblStream.UseColorGroup = true;
			cblStream.ColorGroup = m_ColorGroup;
			ButtonBar.ColorGroup = m_ColorGroup;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
		    // Disposes the designer container only on an explicit Dispose, not from a finalizer.
		    if (disposing)
		    {
		        if (components != null) 
		        {
		            components.Dispose();
		        }
		    }
		    base.Dispose(disposing);
		}
		
		///<summary>
		///Инициализация
		///</summary>
		private void InitializeComponent()
		{
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.lblInfo = new galriTra.Controls.lanvariaLabel();
            this.lblType = new galriTra.Controls.lanvariaLabel();
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.lblDescription = new galriTra.Controls.lanvariaLabel();
            this.lblType2 = new galriTra.Controls.lanvariaLabel();
            this.DescriptionEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.SettingsPanel = new System.Windows.Forms.Panel();
            this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
            this.LineSettingsLabel = new galriTra.Controls.lanvariaLabel();
            this.OtdelComboBox = new galriTra.Controls.lanvariaComboBox2();
            this.lblOtdel = new galriTra.Controls.lanvariaLabel();
            this.DefaultUserCombo = new galriTra.Controls.lanvariaComboBox2();
            this.lblDefaultUser = new galriTra.Controls.lanvariaLabel();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.lblLinks = new galriTra.Controls.lanvariaLabel();
            this.lblLinkVirtual = new galriTra.Controls.lanvariaLabel();
            this.LinkVirtual = new galriTra.Controls.lanvariaLabel();
            this.lblLinkLogic = new galriTra.Controls.lanvariaLabel();
            this.LinkLogic = new galriTra.Controls.lanvariaLabel();
            this.AccountEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.lblSipName = new galriTra.Controls.lanvariaLabel();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.cblStream = new galriTra.Controls.lanvariaCheckBoxList();
            this.StreamLabel = new galriTra.Controls.lanvariaLabel();
            this.lblWebsockUser = new galriTra.Controls.lanvariaLabel();
            this.WebsockUserCombo = new galriTra.Controls.lanvariaComboBox2();
            ((System.ComponentModel.ISupportInitialize)(this.OtdelComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DefaultUserCombo.Properties)).BeginInit();
            this.BottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.WebsockUserCombo.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.CPhone;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 493);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(712, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.Load += new System.EventHandler(this.ButtonBar_Load);
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // NameEdit
            // 
            this.NameEdit.AutoSize = false;
            this.NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.Main;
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
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblInfo.Location = new System.Drawing.Point(16, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(150, 16);
            this.lblInfo.TabIndex = 10;
            this.lblInfo.Text = "#Информация об элементе";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.ForeColor = System.Drawing.Color.Gray;
            this.lblType.Location = new System.Drawing.Point(28, 39);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(87, 16);
            this.lblType.TabIndex = 11;
            this.lblType.Text = "#Тип элемента:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblName.ForeColor = System.Drawing.Color.Gray;
            this.lblName.Location = new System.Drawing.Point(28, 67);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(65, 16);
            this.lblName.TabIndex = 12;
            this.lblName.Text = "#Название:";
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDescription.ForeColor = System.Drawing.Color.Gray;
            this.lblDescription.Location = new System.Drawing.Point(28, 95);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(66, 16);
            this.lblDescription.TabIndex = 7;
            this.lblDescription.Text = "#Описание:";
            // 
            // lblType2
            // 
            this.lblType2.AutoSize = true;
            this.lblType2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType2.ForeColor = System.Drawing.Color.Gray;
            this.lblType2.Location = new System.Drawing.Point(224, 39);
            this.lblType2.Name = "lblType2";
            this.lblType2.Size = new System.Drawing.Size(130, 16);
            this.lblType2.TabIndex = 8;
            this.lblType2.Text = "#Виртуальный телефон";
            // 
            // DescriptionEdit
            // 
            this.DescriptionEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DescriptionEdit.AutoSize = false;
            this.DescriptionEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DescriptionEdit.ColorGroup = galriTra.Controls.EColorGroup.Main;
            this.DescriptionEdit.EditValue = "";
            this.DescriptionEdit.ForeColor = System.Drawing.Color.Black;
            this.DescriptionEdit.Location = new System.Drawing.Point(224, 92);
            this.DescriptionEdit.MainColor = System.Drawing.Color.Empty;
            this.DescriptionEdit.Name = "DescriptionEdit";
            this.DescriptionEdit.SelectionLength = 0;
            this.DescriptionEdit.SelectionStart = 0;
            this.DescriptionEdit.Size = new System.Drawing.Size(456, 19);
            this.DescriptionEdit.TabIndex = 2;
            this.DescriptionEdit.UseColorGroup = false;
            // 
            // SettingsPanel
            // 
            this.SettingsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.SettingsPanel.Location = new System.Drawing.Point(0, 200);
            this.SettingsPanel.Name = "SettingsPanel";
            this.SettingsPanel.Size = new System.Drawing.Size(712, 52);
            this.SettingsPanel.TabIndex = 8;
            this.SettingsPanel.SizeChanged += new System.EventHandler(this.SettingsPanel_SizeChanged);
            // 
            // lanvariaBevel2
            // 
            this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.LineBottom;
            this.lanvariaBevel2.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel2.LineMargin = 0;
            this.lanvariaBevel2.Location = new System.Drawing.Point(16, 180);
            this.lanvariaBevel2.Name = "lanvariaBevel2";
            this.lanvariaBevel2.Size = new System.Drawing.Size(680, 8);
            this.lanvariaBevel2.TabIndex = 17;
            this.lanvariaBevel2.Text = "lanvariaBevel1";
            // 
            // LineSettingsLabel
            // 
            this.LineSettingsLabel.AutoSize = true;
            this.LineSettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.LineSettingsLabel.Location = new System.Drawing.Point(16, 198);
            this.LineSettingsLabel.Name = "LineSettingsLabel";
            this.LineSettingsLabel.Size = new System.Drawing.Size(102, 16);
            this.LineSettingsLabel.TabIndex = 18;
            this.LineSettingsLabel.Text = "#Настройки линии";
            // 
            // OtdelComboBox
            // 
            this.OtdelComboBox.EditValue = "";
            this.OtdelComboBox.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
            this.OtdelComboBox.Location = new System.Drawing.Point(224, 4);
            this.OtdelComboBox.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.OtdelComboBox.Name = "OtdelComboBox";
            // 
            // 
            // 
            this.OtdelComboBox.Properties.AllowFocused = false;
            this.OtdelComboBox.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.OtdelComboBox.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.OtdelComboBox.Properties.Appearance.Options.UseBorderColor = true;
            this.OtdelComboBox.Properties.Appearance.Options.UseFont = true;
            this.OtdelComboBox.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.OtdelComboBox.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.OtdelComboBox.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.OtdelComboBox.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.OtdelComboBox.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.OtdelComboBox.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.OtdelComboBox.Properties.AutoHeight = false;
            this.OtdelComboBox.Properties.DropDownRows = 20;
            this.OtdelComboBox.Properties.ShowPopupShadow = false;
            this.OtdelComboBox.Size = new System.Drawing.Size(256, 19);
            this.OtdelComboBox.TabIndex = 6;
            this.OtdelComboBox.UseLeftDots = false;
            // 
            // lblOtdel
            // 
            this.lblOtdel.AutoSize = true;
            this.lblOtdel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblOtdel.ForeColor = System.Drawing.Color.Gray;
            this.lblOtdel.Location = new System.Drawing.Point(28, 7);
            this.lblOtdel.Name = "lblOtdel";
            this.lblOtdel.Size = new System.Drawing.Size(47, 16);
            this.lblOtdel.TabIndex = 21;
            this.lblOtdel.Text = "#Отдел:";
            // 
            // DefaultUserCombo
            // 
            this.DefaultUserCombo.EditValue = "";
            this.DefaultUserCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
            this.DefaultUserCombo.Location = new System.Drawing.Point(224, 32);
            this.DefaultUserCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DefaultUserCombo.Name = "DefaultUserCombo";
            // 
            // 
            // 
            this.DefaultUserCombo.Properties.AllowFocused = false;
            this.DefaultUserCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DefaultUserCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.DefaultUserCombo.Properties.Appearance.Options.UseBorderColor = true;
            this.DefaultUserCombo.Properties.Appearance.Options.UseFont = true;
            this.DefaultUserCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.DefaultUserCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DefaultUserCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.DefaultUserCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.DefaultUserCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DefaultUserCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.DefaultUserCombo.Properties.AutoHeight = false;
            this.DefaultUserCombo.Properties.DropDownRows = 20;
            this.DefaultUserCombo.Properties.ShowPopupShadow = false;
            this.DefaultUserCombo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.DefaultUserCombo.Properties.EditValueChanging += new galriTra.Controls.ChangingEventHandler(this.DefaultUserCombo_Properties_EditValueChanging);
            this.DefaultUserCombo.Size = new System.Drawing.Size(256, 19);
            this.DefaultUserCombo.TabIndex = 7;
            this.DefaultUserCombo.UseLeftDots = false;
            // 
            // lblDefaultUser
            // 
            this.lblDefaultUser.AutoSize = true;
            this.lblDefaultUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDefaultUser.ForeColor = System.Drawing.Color.Gray;
            this.lblDefaultUser.Location = new System.Drawing.Point(28, 35);
            this.lblDefaultUser.Name = "lblDefaultUser";
            this.lblDefaultUser.Size = new System.Drawing.Size(167, 16);
            this.lblDefaultUser.TabIndex = 29;
            this.lblDefaultUser.Text = "#Пользователь по умолчанию:";
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(16, 84);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(680, 8);
            this.lanvariaBevel1.TabIndex = 22;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // lblLinks
            // 
            this.lblLinks.AutoSize = true;
            this.lblLinks.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblLinks.Location = new System.Drawing.Point(16, 104);
            this.lblLinks.Name = "lblLinks";
            this.lblLinks.Size = new System.Drawing.Size(43, 16);
            this.lblLinks.TabIndex = 25;
            this.lblLinks.Text = "#Связи";
            // 
            // lblLinkVirtual
            // 
            this.lblLinkVirtual.AutoSize = true;
            this.lblLinkVirtual.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLinkVirtual.ForeColor = System.Drawing.Color.Gray;
            this.lblLinkVirtual.Location = new System.Drawing.Point(28, 127);
            this.lblLinkVirtual.Name = "lblLinkVirtual";
            this.lblLinkVirtual.Size = new System.Drawing.Size(115, 16);
            this.lblLinkVirtual.TabIndex = 27;
            this.lblLinkVirtual.Text = "#Виртуальная связь:";
            // 
            // LinkVirtual
            // 
            this.LinkVirtual.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LinkVirtual.ForeColor = System.Drawing.Color.Gray;
            this.LinkVirtual.Location = new System.Drawing.Point(228, 127);
            this.LinkVirtual.Name = "LinkVirtual";
            this.LinkVirtual.Size = new System.Drawing.Size(408, 24);
            this.LinkVirtual.TabIndex = 23;
            // 
            // lblLinkLogic
            // 
            this.lblLinkLogic.AutoSize = true;
            this.lblLinkLogic.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLinkLogic.ForeColor = System.Drawing.Color.Gray;
            this.lblLinkLogic.Location = new System.Drawing.Point(28, 155);
            this.lblLinkLogic.Name = "lblLinkLogic";
            this.lblLinkLogic.Size = new System.Drawing.Size(107, 16);
            this.lblLinkLogic.TabIndex = 26;
            this.lblLinkLogic.Text = "#Логическая связь:";
            // 
            // LinkLogic
            // 
            this.LinkLogic.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LinkLogic.ForeColor = System.Drawing.Color.Gray;
            this.LinkLogic.Location = new System.Drawing.Point(228, 155);
            this.LinkLogic.Name = "LinkLogic";
            this.LinkLogic.Size = new System.Drawing.Size(408, 24);
            this.LinkLogic.TabIndex = 24;
            // 
            // AccountEdit
            // 
            this.AccountEdit.AutoSize = false;
            this.AccountEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.AccountEdit.ColorGroup = galriTra.Controls.EColorGroup.Main;
            this.AccountEdit.EditValue = "";
            this.AccountEdit.ForeColor = System.Drawing.Color.Black;
            this.AccountEdit.Location = new System.Drawing.Point(224, 120);
            this.AccountEdit.MainColor = System.Drawing.Color.Empty;
            this.AccountEdit.Name = "AccountEdit";
            this.AccountEdit.SelectionLength = 0;
            this.AccountEdit.SelectionStart = 0;
            this.AccountEdit.Size = new System.Drawing.Size(256, 19);
            this.AccountEdit.TabIndex = 4;
            this.AccountEdit.UseColorGroup = false;
            // 
            // lblSipName
            // 
            this.lblSipName.AutoSize = true;
            this.lblSipName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSipName.ForeColor = System.Drawing.Color.Gray;
            this.lblSipName.Location = new System.Drawing.Point(28, 123);
            this.lblSipName.Name = "lblSipName";
            this.lblSipName.Size = new System.Drawing.Size(154, 16);
            this.lblSipName.TabIndex = 7;
            this.lblSipName.Text = "#Номер донабора (Account):";
            // 
            // BottomPanel
            // 
            this.BottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.BottomPanel.Controls.Add(this.lblWebsockUser);
            this.BottomPanel.Controls.Add(this.WebsockUserCombo);
            this.BottomPanel.Controls.Add(this.LineSettingsLabel);
            this.BottomPanel.Controls.Add(this.lblDefaultUser);
            this.BottomPanel.Controls.Add(this.SettingsPanel);
            this.BottomPanel.Controls.Add(this.lanvariaBevel1);
            this.BottomPanel.Controls.Add(this.lblLinks);
            this.BottomPanel.Controls.Add(this.lblLinkVirtual);
            this.BottomPanel.Controls.Add(this.LinkVirtual);
            this.BottomPanel.Controls.Add(this.lblLinkLogic);
            this.BottomPanel.Controls.Add(this.LinkLogic);
            this.BottomPanel.Controls.Add(this.lanvariaBevel2);
            this.BottomPanel.Controls.Add(this.OtdelComboBox);
            this.BottomPanel.Controls.Add(this.lblOtdel);
            this.BottomPanel.Controls.Add(this.DefaultUserCombo);
            this.BottomPanel.Location = new System.Drawing.Point(0, 240);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size(712, 252);
            this.BottomPanel.TabIndex = 31;
            // 
            // cblStream
            // 
            this.cblStream.BlockCheckBoxes = false;
            this.cblStream.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cblStream.ColorGroup = galriTra.Controls.EColorGroup.Main;
            this.cblStream.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.cblStream.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.cblStream.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.cblStream.DisabledBackColor = System.Drawing.Color.White;
            this.cblStream.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.cblStream.FirstVisible = 0;
            this.cblStream.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cblStream.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.cblStream.Location = new System.Drawing.Point(224, 148);
            this.cblStream.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cblStream.Name = "cblStream";
            this.cblStream.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cblStream.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.cblStream.ShowUpDown = true;
            this.cblStream.Size = new System.Drawing.Size(256, 88);
            this.cblStream.TabIndex = 38;
            this.cblStream.UseColorGroup = false;
            // 
            // StreamLabel
            // 
            this.StreamLabel.AutoSize = true;
            this.StreamLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.StreamLabel.ForeColor = System.Drawing.Color.Gray;
            this.StreamLabel.Location = new System.Drawing.Point(28, 151);
            this.StreamLabel.Name = "StreamLabel";
            this.StreamLabel.Size = new System.Drawing.Size(137, 16);
            this.StreamLabel.TabIndex = 39;
            this.StreamLabel.Text = "#Линии и потоки выхода:";
            // 
            // lblWebsockUser
            // 
            this.lblWebsockUser.AutoSize = true;
            this.lblWebsockUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblWebsockUser.ForeColor = System.Drawing.Color.Gray;
            this.lblWebsockUser.Location = new System.Drawing.Point(28, 63);
            this.lblWebsockUser.Name = "lblWebsockUser";
            this.lblWebsockUser.Size = new System.Drawing.Size(141, 16);
            this.lblWebsockUser.TabIndex = 31;
            this.lblWebsockUser.Text = "#Пользователь WebCRM:";
            // 
            // WebsockUserCombo
            // 
            this.WebsockUserCombo.EditValue = "";
            this.WebsockUserCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
            this.WebsockUserCombo.Location = new System.Drawing.Point(224, 60);
            this.WebsockUserCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.WebsockUserCombo.Name = "WebsockUserCombo";
            // 
            // 
            // 
            this.WebsockUserCombo.Properties.AllowFocused = false;
            this.WebsockUserCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.WebsockUserCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.WebsockUserCombo.Properties.Appearance.Options.UseBorderColor = true;
            this.WebsockUserCombo.Properties.Appearance.Options.UseFont = true;
            this.WebsockUserCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.WebsockUserCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.WebsockUserCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.WebsockUserCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.WebsockUserCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.WebsockUserCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.WebsockUserCombo.Properties.AutoHeight = false;
            this.WebsockUserCombo.Properties.DropDownRows = 20;
            this.WebsockUserCombo.Properties.ShowPopupShadow = false;
            this.WebsockUserCombo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.WebsockUserCombo.Properties.EditValueChanging += new galriTra.Controls.ChangingEventHandler(this.WebsockUserCombo_Properties_EditValueChanging);
            this.WebsockUserCombo.Size = new System.Drawing.Size(256, 19);
            this.WebsockUserCombo.TabIndex = 30;
            this.WebsockUserCombo.UseLeftDots = false;
            // 
            // PropertyVirtual
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cblStream);
            this.Controls.Add(this.StreamLabel);
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.DescriptionEdit);
            this.Controls.Add(this.NameEdit);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblType2);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.AccountEdit);
            this.Controls.Add(this.lblSipName);
            this.Name = "PropertyVirtual";
            this.Size = new System.Drawing.Size(712, 552);
            this.Load += new System.EventHandler(this.PropertyIP_Load);
            this.SizeChanged += new System.EventHandler(this.PropertyVirtual_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.OtdelComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DefaultUserCombo.Properties)).EndInit();
            this.BottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.WebsockUserCombo.Properties)).EndInit();
            this.ResumeLayout(false);
        }
		#region Language
		private void SetLanguage()
		{
            // Each label falls back to the given Russian text when its key is not found.
            lblInfo.Text = Lang.Get(m_LangPref + "labels.elementinfo", "Информация об элементе");
            lblType.Text = Lang.Get(m_LangPref + "labels.elementtype", "Тип элемента:");
            lblName.Text = Lang.Get(m_LangPref + "labels.name", "Название:");
            lblDescription.Text = Lang.Get(m_LangPref + "labels.description", "Описание:");
            LineSettingsLabel.Text = Lang.Get(m_LangPref + "labels.linesettings", "Настройки линии");
            lblOtdel.Text = Lang.Get(m_LangPref + "labels.department", "Отдел:");
            lblDefaultUser.Text = Lang.Get(m_LangPref + "labels.defaultuser", "Пользователь по умолчанию:");
            lblWebsockUser.Text = Lang.Get(m_LangPref + "labels.websockuser", "Пользователь WebCRM:");
            lblLinks.Text = Lang.Get(m_LangPref + "labels.links", "Связи");
            lblLinkVirtual.Text = Lang.Get(m_LangPref + "labels.linkedvirtual", "Виртуальная связь:");
            lblLinkLogic.Text = Lang.Get(m_LangPref + "labels.linkedlogic", "Логическая связь:");
			lblSipName.Text = Lang.Get(m_LangPref + "labels.virtualaccount", "Номер донабора (Account):");
			StreamLabel.Text = Lang.Get(m_LangPref + "labels.streamforvirtual", "Линии и потоки выхода:");
			lblType2.Text = Lang.Get(m_LangPref + "sets.wpc.virtual", "#Виртуальный телефон");
		}
		#endregion


		#region Property

        /// <summary>
        /// Обработчик нажатия кнопок OK и Отмена
        /// </summary>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// The tag is unboxed to int. OK with zero or several objects does nothing, so the page
			// stays open.
			if ((int) Tag == 0 ) // OK
			{
				if (m_Objects.Count == 1) 
				{
					SaveChanges();
					if (cm != null) 
					{
						// Reports a confirmed close only after the changes have been written.
						cm(true);
					}
				}
			}
			else if ((int) Tag == 1) // CANCEL
			{
				if (cm != null) 
				{
					cm(false);
				}
			}
		}

		/// <summary>
		/// Copies editor values into the single CObjectWPVirtualPhone. Nothing happens unless
		/// m_Objects holds exactly one object.
		/// </summary>
		public void SaveChanges()
		{
			if (m_Objects.Count == 1) 
			{
				CObjectWPVirtualPhone PHONE = m_Objects[0] as CObjectWPVirtualPhone;

				// Called before any value is read from the editors or from IntLinesCtrl.IntLines.
				IntLinesCtrl.ChangeFocus();

				PHONE.Name = NameEdit.Text;
				PHONE.Info = DescriptionEdit.Text;
				PHONE.AccountNumber = AccountEdit.Text;

				// If no list item is selected, an empty text gives a department with Guid.Empty,
				// meaning none. Typed text such as "Sales" becomes a new department with a fresh
				// Guid and is added to m_Groups.
				lanvaria.Objects.CGuidString OTDEL = OtdelComboBox.SelectedItem as lanvaria.Objects.CGuidString;
				if (OTDEL == null) 
				{
					if (OtdelComboBox.Text == string.Empty)
						OTDEL = new CGuidString(Guid.Empty, "");
					else 
					{
						OTDEL = new CGuidString(Guid.NewGuid(), OtdelComboBox.Text);
						m_Groups.Add(OTDEL);
					}
				}

				PHONE.Department = OTDEL;

				lanvaria.Objects.CGuidString USER = DefaultUserCombo.SelectedItem as lanvaria.Objects.CGuidString;
				// Unbinds the chosen user from every other IWPDefaultUser object with the same Id,
				// so a user is the default on one object only. If this phone is itself in the list
				// it is cleared too, then set on the next assignment. The not-set item has
				// Guid.Empty, so it only clears objects whose user Id is also empty.
				for ( int i=0; i<m_Script.ObjectList.Count; i++)  
				{
					CObjectWP OBJ = m_Script.ObjectList[i] as CObjectWP;
					if (OBJ is IWPDefaultUser) 
					{
						IWPDefaultUser DU = OBJ as IWPDefaultUser;

						if (DU.DefaultUser != null && DU.DefaultUser.Id == USER.Id)
							DU.DefaultUser = null;
					}
				}
				PHONE.DefaultUser = USER;

				lanvaria.Objects.CGuidString WU = WebsockUserCombo.SelectedItem as lanvaria.Objects.CGuidString;
				// Same one-owner rule for the WebCRM user across IWPWebsockUser objects.
				for ( int i=0; i<m_Script.ObjectList.Count; i++)
				{
					CObjectWP OBJ = m_Script.ObjectList[i] as CObjectWP;
					if (OBJ is IWPWebsockUser)  
					{
						IWPWebsockUser WU1 = OBJ as IWPWebsockUser;
				
						if (WU1.WebsockUser != null && WU1.WebsockUser.Id == WU.Id)
							WU1.WebsockUser = null;
					}
				}
				PHONE.WebsockUser = WU;

				// The old line's caption is blanked before the line is replaced. If the control
				// holds no lines, the old line is kept and its caption is restored to the phone
				// name below.
				if (PHONE.IntLine != null) 
				{
					PHONE.IntLine.Caption = "";
				}
				if (IntLinesCtrl.IntLines.Count > 0)
				{
					PHONE.IntLine = IntLinesCtrl.IntLines[0];
				}
				if (PHONE.IntLine != null) 
				{
					PHONE.IntLine.Caption = PHONE.Name;
				}

				// Rebuilt from the checked items only when a parent virtual link exists; without
				// one the phone keeps no stream lines. Each item's Object is the Guid of a SIP
				// stream or an external line.
				PHONE.StreamLines.Clear();
				if (PHONE.ParentVirtual != null) 
				{
					for ( int i=0; i<cblStream.Items.Count; i++)  
					{
						ItemInfo ITEM = cblStream.Items[i];
						if (ITEM.Checked) 
						{
							PHONE.StreamLines.Add((Guid)ITEM.Object);
						}

					}	
				}
			}
		}

		/// <summary>
		/// Rebuilds the department combo: a not-set item with Guid.Empty, then every group, sorted,
		/// with not-set selected until Objects picks the stored department.
		/// </summary>
		public GuidStringItemCollection Groups
		{
			get { return m_Groups; }
			set 
			{ 
				m_Groups = value; 
				OtdelComboBox.Properties.Items.Clear();
				string sNit = Lang.Get(m_LangPref + "depnotsetitem", "< Не назначен >");
				lanvaria.Objects.CGuidString NIT = new CGuidString(Guid.Empty, sNit);

				OtdelComboBox.Properties.Items.Add(NIT);
				for (int i=0; i<m_Groups.Count; i++) 
				{
					OtdelComboBox.Properties.Items.Add(m_Groups[i]);
				}
				OtdelComboBox.Properties.Sorted = true;
				OtdelComboBox.SelectedItem = NIT;
			}
		}

		/// <summary>
		/// Fills both user combos from the script's users, each headed by the same not-set item.
		/// The script's ObjectList is later scanned by SaveChanges and by both EditValueChanging
		/// handlers.
		/// </summary>
		public galriTra.Admin.Workplaces.CWPScript Script
		{
			get { return m_Script; }
			set 
			{
				m_IsInit = true;
				m_Script = value;

				string sNit = Lang.Get(m_LangPref + "usrnotsetitem", "< Не назначен >");
				lanvaria.Objects.CGuidString NIT = new CGuidString(Guid.Empty, sNit);

				DefaultUserCombo.Properties.Items.Clear();
				DefaultUserCombo.Properties.Items.Add(NIT);
				for (int i=0; i<m_Script.Users.Count; i++) 
				{
					DefaultUserCombo.Properties.Items.Add(m_Script.Users[i]);
				}
				DefaultUserCombo.Properties.Sorted = true;
				DefaultUserCombo.SelectedItem = NIT;

				WebsockUserCombo.Properties.Items.Clear();
				WebsockUserCombo.Properties.Items.Add(NIT);
				for (int i=0; i<m_Script.Users.Count; i++) 
				{
					WebsockUserCombo.Properties.Items.Add(m_Script.Users[i]);
				}
				WebsockUserCombo.Properties.Sorted = true;
				WebsockUserCombo.SelectedItem = NIT;
				m_IsInit = false;
			}
		}

		public ArrayList Objects
		{
			get { return m_Objects; }
			set 
			{ 
				// The direct cast throws for anything that is not a CObjectWPVirtualPhone.
				m_Objects = value;
				if (m_Objects.Count == 1) 
				{
					CObjectWPVirtualPhone OBJ = (CObjectWPVirtualPhone) m_Objects[0];
					NameEdit.Text = OBJ.Name;
					DescriptionEdit.Text = OBJ.Info;
					AccountEdit.Text = OBJ.AccountNumber;

					LinkVirtual.Text = (OBJ.ParentVirtual == null) ? Lang.Get(m_LangPref + "labels.nolink", "(не связан)") : OBJ.ParentVirtual.Name;
					LinkLogic.Text = (OBJ.ParentLogic == null) ? Lang.Get(m_LangPref + "labels.nolink", "(не связан)") : OBJ.ParentLogic.Name;

					// The control works on a copy of the phone's internal line; SaveChanges
					// assigns that copy back as PHONE.IntLine.
					IntLineItemCollection ILC = IntLinesCtrl.IntLines;
					if (ILC == null) ILC = new IntLineItemCollection();

					ILC.Clear();
					if (OBJ.IntLine != null) 
					{
						CIntLine IL = new CIntLine();
						OBJ.IntLine.CopyTo(IL);
						ILC.Add(IL);
					}
					IntLinesCtrl.IntLines = ILC;

					// Matches the stored department by Id. If nothing matches, the not-set item
					// chosen by the Groups setter stays selected.
					if (OBJ.Department != null) 
					{
						for(int i=0; i< OtdelComboBox.Properties.Items.Count; i++ ) 
						{
							lanvaria.Objects.CGuidString g = OtdelComboBox.Properties.Items[i] as lanvaria.Objects.CGuidString;
							if (g.Id == OBJ.Department.Id) 
							{
								OtdelComboBox.SelectedItem = g;
								break;
							}
						}
					}

					if (OBJ.DefaultUser != null) 
					{
						for(int i=0; i< DefaultUserCombo.Properties.Items.Count; i++ ) 
						{
							lanvaria.Objects.CGuidString g = DefaultUserCombo.Properties.Items[i] as lanvaria.Objects.CGuidString;
							if (g.Id == OBJ.DefaultUser.Id) 
							{
								DefaultUserCombo.SelectedItem = g;
								break;
							}
						}
					}

					if (OBJ.WebsockUser != null) 
					{
						for(int i=0; i< WebsockUserCombo.Properties.Items.Count; i++ ) 
						{
							lanvaria.Objects.CGuidString g = WebsockUserCombo.Properties.Items[i] as lanvaria.Objects.CGuidString;
							if (g.Id == OBJ.WebsockUser.Id) 
							{
								WebsockUserCombo.SelectedItem = g;
								break;
							}
						}
					}

					// Builds the stream checklist in two passes. First come the phone's stored
					// streams, in stored order and checked; each is removed from the hashtable.
					// Then come the remaining parent streams, in parent order and unchecked. For
					// parent streams A, B, C and stored [C, A], the list is C✓, A✓, B☐. Stored Ids
					// absent from the parent get no item, so the next save drops them.
					cblStream.Items.Clear();
					cblStream.Redraw();
					if (OBJ.ParentVirtual != null) 
					{
						if ((OBJ.ParentVirtual) is CObjectWPSipGate) 
						{
							CObjectWPSipGate SIP = OBJ.ParentVirtual as CObjectWPSipGate;
							System.Collections.Hashtable HTstream = new Hashtable();
							for (int i=0; i< SIP.SipStreams.Count; i++) 
							{
								CSipChannelStream NP = SIP.SipStreams[i];
								HTstream[NP.Id] = NP;
							}

							for (int i=0; i< OBJ.StreamLines.Count; i++ ) 
							{
								Guid gd = (Guid) OBJ.StreamLines[i];
								CSipChannelStream NP = HTstream[gd] as CSipChannelStream;
								if (NP != null) 
								{
									string sExt = Lang.Get(m_LangPref + "sets.streamtype.ext", "Внешний");
									string sInt = Lang.Get(m_LangPref + "sets.streamtype.int", "Внутренний");

									ItemInfo Item = new ItemInfo();
									Item.Object = NP.Id;
									Item.Checked = true;
									Item.Text = NP.Name;
									Item.SubText = (NP.LineType == ESipStreamLineType.External?sExt:sInt) + ", " + TextRuler.GetLangNumber(NP.TrunkCount, false, ENumberText.Lines);
									cblStream.Items.Add(Item);
									HTstream.Remove(gd);
								}
							}


							for (int i=0; i< SIP.SipStreams.Count; i++ ) 
							{
								CSipChannelStream NP = SIP.SipStreams[i];
								if (HTstream.Contains(NP.Id)) 
								{
									string sExt = Lang.Get(m_LangPref + "sets.streamtype.ext", "Внешний");
									string sInt = Lang.Get(m_LangPref + "sets.streamtype.int", "Внутренний");

									ItemInfo Item = new ItemInfo();
									Item.Object = NP.Id;
									Item.Checked = false;
									Item.Text = NP.Name;
									Item.SubText = (NP.LineType == ESipStreamLineType.External?sExt:sInt) + ", " + NP.TrunkCount.ToString() + " " + TextRuler.GetLangNumber(NP.TrunkCount, false, ENumberText.Lines);
									cblStream.Items.Add(Item);
								}
							}

							cblStream.Redraw();
						}
						else if ((OBJ.ParentVirtual) is CObjectWPServer) 
						{
							CObjectWPServer LINE = OBJ.ParentVirtual as CObjectWPServer;
							System.Collections.Hashtable HTstream = new Hashtable();
							for (int i=0; i< LINE.ExtLines.Count; i++) 
							{
								CExtLine NP = LINE.ExtLines[i];
								HTstream[NP.ID] = NP;
							}

							for (int i=0; i< OBJ.StreamLines.Count; i++ ) 
							{
								Guid gd = (Guid) OBJ.StreamLines[i];
								CExtLine NP = HTstream[gd] as CExtLine;
								if (NP != null) 
								{
									ItemInfo Item = new ItemInfo();
									Item.Object = NP.ID;
									Item.Checked = true;
									Item.Text = NP.SystemNumStr;
									string LT = TextFunctions.GetLineTypeNameLower(NP.LineType);
									// An empty external number shows only the line type.
									Item.SubText = NP.ExtNumber == string.Empty ? LT : NP.ExtNumber + ", " + LT;
									cblStream.Items.Add(Item);
									HTstream.Remove(gd);
								}
							}


							for (int i=0; i< LINE.ExtLines.Count; i++ ) 
							{
								CExtLine NP = LINE.ExtLines[i];
								if (HTstream.Contains(NP.ID)) 
								{
									ItemInfo Item = new ItemInfo();
									Item.Object = NP.ID;
									Item.Checked = false;
									Item.Text = NP.SystemNumStr;
									string LT = TextFunctions.GetLineTypeNameLower(NP.LineType);
									Item.SubText = NP.ExtNumber == string.Empty ? LT : NP.ExtNumber + ", " + LT;
									cblStream.Items.Add(Item);
								}
							}
							cblStream.Redraw();
						}
					}
				}								

			}
		} 

		

		/// <summary>
		/// Lock-free subscription: the compare-exchange loop retries whenever cm changed between
		/// the read and the write, so concurrent adds or removes are not lost.
		/// </summary>
		public event galriTra.Admin.Workplaces.ClosingHandler OnCloseClick
		{
			add
			{
				ClosingHandler _new = cm;
				ClosingHandler _temp;
				do
				{
					_temp = _new;
					ClosingHandler _combined = (ClosingHandler)System.Delegate.Combine(_temp, value);
					_new = System.Threading.Interlocked.CompareExchange(ref cm, _combined, _temp);
				}
				while (!object.ReferenceEquals(_new, _temp));
			}
			remove
			{
				ClosingHandler _new = cm;
				ClosingHandler _temp;
				do
				{
					_temp = _new;
					ClosingHandler _removed = (ClosingHandler)System.Delegate.Remove(_temp, value);
					_new = System.Threading.Interlocked.CompareExchange(ref cm, _removed, _temp);
				}
				while (!object.ReferenceEquals(_new, _temp));
			}
		}

		#endregion

		#region BtnBar
		
		private void PropertyIP_Load(object sender, EventArgs e)
		{

		}

		// action this->ButtonBar_Load
		private void ButtonBar_Load(object sender, EventArgs e) 
		{

		}
		#endregion

		#region IClientKeyDown Members

		/// <summary>
		/// Forwards keys from the main form so the F2 and Esc shortcuts reach the button bar.
		/// </summary>
		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		#endregion

		/// <summary>
		/// Reattaches the line control to SettingsPanel on every resize of that panel.
		/// </summary>
		private void SettingsPanel_SizeChanged(object sender, EventArgs e)
		{
			IntLinesCtrl.Parent = SettingsPanel;
		}
		/// <summary>
		/// When a user is picked who is already the default user on an object outside m_Objects,
		/// this asks whether to reassign. Answering No cancels the combo change. Yes only permits
		/// the selection; the other object is unbound later in SaveChanges. Selecting the not-set
		/// item never prompts.
		/// </summary>
		private void DefaultUserCombo_Properties_EditValueChanging(object sender, galriTra.Controls.ChangingEventArgs e)
		{
			if (m_IsInit) 
			{
				return;
			}

			lanvaria.Objects.CGuidString s = e.NewValue as lanvaria.Objects.CGuidString;
			if (s == null) 
			{
				return;
			}

			Guid Id = s.Id;

			if (Id == Guid.Empty) 
			{
				return;
			}

			CObjectWP OBJ = null;

			for (int i=0; i<m_Script.ObjectList.Count; i++) 
			{
				CObjectWP OBJ1 = m_Script.ObjectList[i] as CObjectWP;

				if (OBJ1 is IWPDefaultUser && !m_Objects.Contains(OBJ1)) 
				{
					IWPDefaultUser DU = OBJ1 as IWPDefaultUser;
					if (DU.DefaultUser != null && DU.DefaultUser.Id == Id) 
					{
						OBJ = DU as CObjectWP;
						break;
					}
				}
			}

			if (OBJ != null) 
			{
				string sSms = "Пользователь {0} уже назначен по умолчанию на телефон '{1}'\n\nПереназначить?";

				sSms = Lang.Get(m_LangPref + "notify.relinkuserphone", sSms);
				sSms = string.Format(sSms, s.ToString(), OBJ.Name);
				if (lanvariaMB.ShowQuestion(sSms) == DialogResult.No) 
				{
					e.Cancel = true;
				}
			}
		}
		/// <summary>
		/// Same check for the WebCRM user: it prompts when another object outside m_Objects already
		/// holds the chosen user.
		/// </summary>
		private void WebsockUserCombo_Properties_EditValueChanging(object sender, galriTra.Controls.ChangingEventArgs e)
		{
			if (m_IsInit) 
			{
				return;
			}

			lanvaria.Objects.CGuidString s = e.NewValue as lanvaria.Objects.CGuidString;
			if (s == null) 
			{
				return;
			}

			Guid Id = s.Id;

			if (Id == Guid.Empty) 
			{
				return;
			}

			CObjectWP OBJ = null;

			for (int i=0; i<m_Script.ObjectList.Count; i++) 
			{
				CObjectWP OBJ1 = m_Script.ObjectList[i] as CObjectWP;

				if (OBJ1 is IWPWebsockUser && !m_Objects.Contains(OBJ1)) 
				{
					IWPWebsockUser DU = OBJ1 as IWPWebsockUser;
					if (DU.WebsockUser != null && DU.WebsockUser.Id == Id) 
					{
						OBJ = DU as CObjectWP;
						break;
					}
				}
			}

			if (OBJ != null) 
			{
				string sSms = "Пользователь {0} уже связан с телефоном '{1}' для работы из WebCRM.\n\nПереназначить?";

				sSms = Lang.Get(m_LangPref + "notify.relinkuserphonewebsock", sSms);
				sSms = string.Format(sSms, s.ToString(), OBJ.Name);
				if (lanvariaMB.ShowQuestion(sSms) == DialogResult.No) 
				{
					e.Cancel = true;
				}
			}
		}
		/// <summary>
		/// Stretches BottomPanel down to the button bar and fills it with SettingsPanel from y =
		/// 200. At the design size of 552, the bar's top is 493, so BottomPanel is 253 high and
		/// SettingsPanel is 53 high.
		/// </summary>
		private void PropertyVirtual_SizeChanged(object sender, EventArgs e)
		{
			this.BottomPanel.Height = ButtonBar.Top-this.BottomPanel.Top;
			int t = 200;
			this.SettingsPanel.Bounds = new Rectangle(0, t, this.Width, BottomPanel.Height - t);
		}
	}
}
