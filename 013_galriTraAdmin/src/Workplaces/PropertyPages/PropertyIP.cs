/*
 * Edits one IP phone object from a workplace script on a single page: name, description,
 * connection mode, credentials or device address, department, default and WebCRM users, audio
 * codecs and the phone's internal line with its busy and transliteration options. The caller fills
 * the lookup lists through Groups and Script before handing over the object through Objects.
 * Objects finds the phone's department and users among combo items that those two setters already
 * built, so setting Groups or Script later puts the combos back on their "not assigned" entries.
 * OK (F2) runs SaveChanges, which writes the editors back into the phone and its line and then
 * raises the closing handler with true. Cancel (Esc) raises it with false and writes nothing.
 * m_IsInit is shared between the Script setter and the two user-combo change handlers so that
 * repopulating the combos never asks the reassignment question.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;
using lanvaria.UI;

using galriTra.Controls;
using static galriTra.Controls.CProperties;
using galriTra.Admin.Lines.Sub;

namespace galriTra.Admin.Workplaces.PropertyPages
{
	/// <summary>
	/// Implements IWPPropertyCtrl through Groups, Script, Objects and OnCloseClick, and
	/// IClientKeyDown by passing the main form's key presses on to the button bar.
	/// </summary>
	public class PropertyIP : System.Windows.Forms.UserControl, IWPPropertyCtrl, IClientKeyDown
	{
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaTextEdit2 NameEdit;
		private galriTra.Controls.lanvariaTextEdit2 DescriptionEdit;
		private System.Windows.Forms.Panel SettingsPanel;
		private galriTra.Controls.lanvariaBevel lanvariaBevel2;
		private galriTra.Controls.lanvariaLabel LineSettingsLabel;
		private lanvariaComboBox2 OtdelComboBox;
		private lanvariaComboBox2 DefaultUserCombo;
		private lanvariaComboBox2 WebsockUserCombo;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaLabel LinkLogic;
		private galriTra.Controls.lanvariaLabel LinkLAN;
		private galriTra.Controls.lanvariaButtonEdit2 AddressEdit;
		private galriTra.Controls.lanvariaLabel lblInfo;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaLabel lblDescription;
		private galriTra.Controls.lanvariaLabel lblType2;
		private galriTra.Controls.lanvariaLabel lblOtdel;
		private galriTra.Controls.lanvariaLabel lblDefaultUser;
		private galriTra.Controls.lanvariaLabel lblWebsockUser;
		private galriTra.Controls.lanvariaLabel lblLinks;
		private galriTra.Controls.lanvariaLabel lblLinkLAN;
		private galriTra.Controls.lanvariaLabel lblLinkLogic;
		private galriTra.Controls.lanvariaTextEdit2 AccountEdit;
		private galriTra.Controls.lanvariaLabel lblSipName;
		private galriTra.Controls.lanvariaLabel lblConnect;
		private galriTra.Controls.lanvariaComboBox2 ConnectCombo;
		private System.Windows.Forms.Panel BottomPanel;
		private lanvariaCheckBoxList cblCodecs;
		private galriTra.Controls.lanvariaLabel CodecLabel;
		private Panel PasswordPanel;
		private lanvariaLabel lblSipPass;
		private lanvariaLinkLabel lblLinkGeneratePass;
		private Panel AddressPanel;
		private lanvariaLabel lblAddress;

		private galriTra.Controls.lanvariaTextEditPass2 AccountPassEdit;
		private galriTra.Controls.lanvariaLabel lblBusyMode;
		private galriTra.Controls.lanvariaLabel lblTranslit;
		private galriTra.Controls.lanvariaComboBox2 cbBusyMode;
		private galriTra.Controls.lanvariaComboBox2 cbTranslit;


		/// <summary>
		/// Built in the constructor rather than by the designer. It holds at most one internal
		/// line, and SaveChanges reads only its first item.
		/// </summary>
		private AdminIntLinesControl IntLinesCtrl;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Department list shown in OtdelComboBox. SaveChanges can append a new department to it
		/// when the typed text matches no item.
		/// </summary>
		private GuidStringItemCollection m_Groups;
		/// <summary>
		/// Supplies the user list for both user combos and the ObjectList that is scanned for
		/// conflicting user assignments.
		/// </summary>
		private CWPScript m_Script;
		/// <summary>
		/// Selected objects. The page loads and saves only when Count is exactly 1, and that
		/// element is cast to CObjectWPIpPhone.
		/// </summary>
		private ArrayList m_Objects;
		/// <summary>
		/// Applied to every editor in the constructor, which replaces the Gray group and the
		/// UseColorGroup false values set by the designer.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.Orange;
		/// <summary>
		/// Prefix for every localization key used on this page.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.map.";
		/// <summary>
		/// Backing delegate for OnCloseClick. It is invoked with true after a save and with false
		/// on cancel.
		/// </summary>
		private ClosingHandler ch;
		/// <summary>
		/// Set only while the Script setter repopulates the user combos, so the EditValueChanging
		/// handlers return at once during that time.
		/// </summary>
		private bool m_IsInit;

		public PropertyIP()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Runs after InitializeComponent, so the designer's '#'-prefixed placeholder texts are
			// already present for it to replace.
			SetLanguage();
			string s = "";
			// Линии
			IntLinesCtrl = new AdminIntLinesControl();
			// The line control is parented to SettingsPanel and docked to fill it, so its real
			// size comes from SettingsPanel, which PropertyIP_SizeChanged resizes.
			IntLinesCtrl.Full = false;
			IntLinesCtrl.Height = 1;
			IntLinesCtrl.Anchor = (AnchorStyles.Bottom | AnchorStyles.Top) | AnchorStyles.Left | AnchorStyles.Right;
			IntLinesCtrl.Dock = DockStyle.Fill;
			IntLinesCtrl.Parent = this.SettingsPanel;
			// Кнопки
			s = Lang.Get("cli.buttons.ok", "ОK");
			// The last ButtonProperty arguments, 0 and 1, come back as the Tag in
			// ButtonBar_OnButtonPressed, which uses them to choose between save and cancel.
			this.ButtonBar.RightButtons.Add(new ButtonProperty(s, "F2", Keys.F2, 0));
			s = Lang.Get("cli.buttons.cancel", "Отмена");
			this.ButtonBar.RightButtons.Add(new ButtonProperty(s, "Esc", Keys.Escape, 1));
			// Цвета
			NameEdit.UseColorGroup = true;
			NameEdit.ColorGroup = m_ColorGroup;
			DescriptionEdit.UseColorGroup = true;
			DescriptionEdit.ColorGroup = m_ColorGroup;
			ConnectCombo.UseColorGroup = true;
			ConnectCombo.ColorGroup = m_ColorGroup;
			AccountEdit.UseColorGroup = true;
			AccountEdit.ColorGroup = m_ColorGroup;
			AccountPassEdit.UseColorGroup = true;
			AccountPassEdit.ColorGroup = m_ColorGroup;
			AddressEdit.UseColorGroup = true;
			AddressEdit.ColorGroup = m_ColorGroup;
			OtdelComboBox.UseColorGroup = true;
			OtdelComboBox.ColorGroup = m_ColorGroup;
			DefaultUserCombo.UseColorGroup = true;
			DefaultUserCombo.ColorGroup = m_ColorGroup;
			WebsockUserCombo.UseColorGroup = true;
			WebsockUserCombo.ColorGroup = m_ColorGroup;
			cblCodecs.UseColorGroup = true;
			cblCodecs.ColorGroup = m_ColorGroup;
			cbBusyMode.UseColorGroup = true;
			cbBusyMode.ColorGroup = m_ColorGroup;
			cbTranslit.UseColorGroup = true;
			cbTranslit.ColorGroup = m_ColorGroup;
			ButtonBar.ColorGroup = m_ColorGroup;
			// Способы подключения
			ConnectCombo.Properties.Items.Clear();
			// Item order matters. Index 0 is NoReg and index 1 is Custom, and both Objects and
			// SaveChanges use the index directly (SelectedIndex > 0 means registration).
			s = Lang.Get(m_LangPref + "sets.phregtype.noreg", "Без регистрации");
			ConnectCombo.Properties.Items.Add(new CIntString((int)ESipGateRegType.NoReg, s));
			s = Lang.Get(m_LangPref + "sets.phregtype.reg", "С регистрацией");
			ConnectCombo.Properties.Items.Add(new CIntString((int)ESipGateRegType.Custom, s));
			// Способы отбоя
			cbBusyMode.Properties.Items.Clear();
			// Ids 0 and 1 are the values stored in IntLine.SipBusyMode. Objects selects by looking
			// up a CIntString built from the stored id, and uses 1 when the phone has no line.
			s = Lang.Get(m_LangPref + "sets.busymode.disconnect", "Дисконнект (случай автоотбоя)");
			cbBusyMode.Properties.Items.Add(new CIntString(0, s));
			s = Lang.Get(m_LangPref + "sets.busymode.busy", "Генерация сигнала «отбой»");
			cbBusyMode.Properties.Items.Add(new CIntString(1, s));
			// Транслитерация
			cbTranslit.Properties.Items.Clear();
			s = Lang.Get(m_LangPref + "sets.translit.default", "По умолчанию");
			// Ids -1, 0 and 1 map to IntLine.SipMakeTranslit. Objects uses -1 when the phone has
			// no line.
			cbTranslit.Properties.Items.Add(new CIntString(-1, s)); // -1,0,1
			s = Lang.Get(m_LangPref + "sets.translit.disable", "Выключена");
			cbTranslit.Properties.Items.Add(new CIntString(0, s));
			s = Lang.Get(m_LangPref + "sets.translit.enable", "Включена");
			cbTranslit.Properties.Items.Add(new CIntString(1, s));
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			NameEdit = new galriTra.Controls.lanvariaTextEdit2();
			lblInfo = new galriTra.Controls.lanvariaLabel();
			lblType = new galriTra.Controls.lanvariaLabel();
			lblName = new galriTra.Controls.lanvariaLabel();
			lblDescription = new galriTra.Controls.lanvariaLabel();
			lblType2 = new galriTra.Controls.lanvariaLabel();
			DescriptionEdit = new galriTra.Controls.lanvariaTextEdit2();
			SettingsPanel = new System.Windows.Forms.Panel();
			lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
			LineSettingsLabel = new galriTra.Controls.lanvariaLabel();
			OtdelComboBox = new galriTra.Controls.lanvariaComboBox2();
			lblOtdel = new galriTra.Controls.lanvariaLabel();
			DefaultUserCombo = new galriTra.Controls.lanvariaComboBox2();
			lblDefaultUser = new galriTra.Controls.lanvariaLabel();
			lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			lblLinks = new galriTra.Controls.lanvariaLabel();
			lblLinkLAN = new galriTra.Controls.lanvariaLabel();
			LinkLAN = new galriTra.Controls.lanvariaLabel();
			lblLinkLogic = new galriTra.Controls.lanvariaLabel();
			LinkLogic = new galriTra.Controls.lanvariaLabel();
			AddressEdit = new galriTra.Controls.lanvariaButtonEdit2();
			AccountEdit = new galriTra.Controls.lanvariaTextEdit2();
			lblSipName = new galriTra.Controls.lanvariaLabel();
			lblConnect = new galriTra.Controls.lanvariaLabel();
			ConnectCombo = new galriTra.Controls.lanvariaComboBox2();
			BottomPanel = new System.Windows.Forms.Panel();
			cblCodecs = new galriTra.Controls.lanvariaCheckBoxList();
			CodecLabel = new galriTra.Controls.lanvariaLabel();
			PasswordPanel = new System.Windows.Forms.Panel();
			lblSipPass = new galriTra.Controls.lanvariaLabel();
			AccountPassEdit = new galriTra.Controls.lanvariaTextEditPass2();
			lblLinkGeneratePass = new galriTra.Controls.lanvariaLinkLabel();
			AddressPanel = new System.Windows.Forms.Panel();
			lblAddress = new galriTra.Controls.lanvariaLabel();
			lblBusyMode = new galriTra.Controls.lanvariaLabel();
			lblTranslit = new galriTra.Controls.lanvariaLabel();
			cbBusyMode = new galriTra.Controls.lanvariaComboBox2();
			cbTranslit = new galriTra.Controls.lanvariaComboBox2();
			lblWebsockUser = new galriTra.Controls.lanvariaLabel();
			WebsockUserCombo = new galriTra.Controls.lanvariaComboBox2();
			((System.ComponentModel.ISupportInitialize)(this.OtdelComboBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DefaultUserCombo.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.AddressEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ConnectCombo.Properties)).BeginInit();
			BottomPanel.SuspendLayout();
			PasswordPanel.SuspendLayout();
			AddressPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbBusyMode.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbTranslit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.WebsockUserCombo.Properties)).BeginInit();
			this.SuspendLayout();
			//
			// ButtonBar
			//
			ButtonBar.BackColor = System.Drawing.Color.White;
			ButtonBar.ButtonHeight = 24;
			ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			ButtonBar.Location = new System.Drawing.Point(0, 581);
			ButtonBar.MaxWidth = 110;
			ButtonBar.Name = "ButtonBar";
			ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			ButtonBar.Size = new System.Drawing.Size(752, 59);
			ButtonBar.TabIndex = 0;
			ButtonBar.Load += new System.EventHandler(ButtonBar_Load);
			ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			//
			// NameEdit
			//
			NameEdit.AutoSize = false;
			NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			NameEdit.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			NameEdit.EditValue = "";
			NameEdit.Location = new System.Drawing.Point(224, 64);
			NameEdit.MainColor = System.Drawing.Color.Empty;
			NameEdit.Name = "NameEdit";
			NameEdit.SelectionLength = 0;
			NameEdit.SelectionStart = 0;
			NameEdit.Size = new System.Drawing.Size(256, 19);
			NameEdit.TabIndex = 22;
			NameEdit.UseColorGroup = false;
			//
			// lblInfo
			//
			lblInfo.AutoSize = true;
			lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			lblInfo.Location = new System.Drawing.Point(16, 16);
			lblInfo.Name = "lblInfo";
			lblInfo.Size = new System.Drawing.Size(150, 16);
			lblInfo.TabIndex = 10;
			lblInfo.Text = "#Информация об элементе";
			//
			// lblType
			//
			lblType.AutoSize = true;
			lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblType.ForeColor = System.Drawing.Color.Gray;
			lblType.Location = new System.Drawing.Point(28, 39);
			lblType.Name = "lblType";
			lblType.Size = new System.Drawing.Size(87, 16);
			lblType.TabIndex = 11;
			lblType.Text = "#Тип элемента:";
			//
			// lblName
			//
			lblName.AutoSize = true;
			lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblName.ForeColor = System.Drawing.Color.Gray;
			lblName.Location = new System.Drawing.Point(28, 67);
			lblName.Name = "lblName";
			lblName.Size = new System.Drawing.Size(65, 16);
			lblName.TabIndex = 21;
			lblName.Text = "#Название:";
			//
			// lblDescription
			//
			lblDescription.AutoSize = true;
			lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblDescription.ForeColor = System.Drawing.Color.Gray;
			lblDescription.Location = new System.Drawing.Point(28, 95);
			lblDescription.Name = "lblDescription";
			lblDescription.Size = new System.Drawing.Size(66, 16);
			lblDescription.TabIndex = 31;
			lblDescription.Text = "#Описание:";
			//
			// lblType2
			//
			lblType2.AutoSize = true;
			lblType2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblType2.ForeColor = System.Drawing.Color.Gray;
			lblType2.Location = new System.Drawing.Point(224, 39);
			lblType2.Name = "lblType2";
			lblType2.Size = new System.Drawing.Size(70, 16);
			lblType2.TabIndex = 12;
			lblType2.Text = "#IP телефон";
			//
			// DescriptionEdit
			//
			DescriptionEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			DescriptionEdit.AutoSize = false;
			DescriptionEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			DescriptionEdit.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			DescriptionEdit.EditValue = "";
			DescriptionEdit.Location = new System.Drawing.Point(224, 92);
			DescriptionEdit.MainColor = System.Drawing.Color.Empty;
			DescriptionEdit.Name = "DescriptionEdit";
			DescriptionEdit.SelectionLength = 0;
			DescriptionEdit.SelectionStart = 0;
			DescriptionEdit.Size = new System.Drawing.Size(512, 19);
			DescriptionEdit.TabIndex = 32;
			DescriptionEdit.UseColorGroup = false;
			//
			// SettingsPanel
			//
			SettingsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right));
			SettingsPanel.Location = new System.Drawing.Point(0, 316);
			SettingsPanel.Name = "SettingsPanel";
			SettingsPanel.Size = new System.Drawing.Size(752, 24);
			SettingsPanel.TabIndex = 300;
			SettingsPanel.SizeChanged += new System.EventHandler(this.SettingsPanel_SizeChanged);
			//
			// lanvariaBevel2
			//
			lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.LineBottom;
			lanvariaBevel2.LineColor = System.Drawing.Color.Black;
			lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			lanvariaBevel2.LineMargin = 0;
			lanvariaBevel2.Location = new System.Drawing.Point(16, 297);
			lanvariaBevel2.Name = "lanvariaBevel2";
			lanvariaBevel2.Size = new System.Drawing.Size(720, 8);
			lanvariaBevel2.TabIndex = 160;
			lanvariaBevel2.Text = "lanvariaBevel1";
			//
			// LineSettingsLabel
			//
			LineSettingsLabel.AutoSize = true;
			LineSettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			LineSettingsLabel.Location = new System.Drawing.Point(16, 314);
			LineSettingsLabel.Name = "LineSettingsLabel";
			LineSettingsLabel.Size = new System.Drawing.Size(102, 16);
			LineSettingsLabel.TabIndex = 310;
			LineSettingsLabel.Text = "#Настройки линии";
			//
			// OtdelComboBox
			//
			OtdelComboBox.EditValue = "";
			OtdelComboBox.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			OtdelComboBox.Location = new System.Drawing.Point(224, 120);
			OtdelComboBox.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			OtdelComboBox.Name = "OtdelComboBox";
			OtdelComboBox.Properties.AllowFocused = false;
			OtdelComboBox.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			OtdelComboBox.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			OtdelComboBox.Properties.Appearance.Options.UseBorderColor = true;
			OtdelComboBox.Properties.Appearance.Options.UseFont = true;
			OtdelComboBox.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			OtdelComboBox.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			OtdelComboBox.Properties.AppearanceDisabled.Options.UseBackColor = true;
			OtdelComboBox.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			OtdelComboBox.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			OtdelComboBox.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			OtdelComboBox.Properties.AutoHeight = false;
			OtdelComboBox.Properties.DropDownRows = 20;
			OtdelComboBox.Properties.ShowPopupShadow = false;
			OtdelComboBox.Size = new System.Drawing.Size(256, 19);
			OtdelComboBox.TabIndex = 42;
			OtdelComboBox.UseLeftDots = false;
			//
			// lblOtdel
			//
			lblOtdel.AutoSize = true;
			lblOtdel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblOtdel.ForeColor = System.Drawing.Color.Gray;
			lblOtdel.Location = new System.Drawing.Point(28, 123);
			lblOtdel.Name = "lblOtdel";
			lblOtdel.Size = new System.Drawing.Size(47, 16);
			lblOtdel.TabIndex = 41;
			lblOtdel.Text = "#Отдел:";
			//
			// DefaultUserCombo
			//
			DefaultUserCombo.EditValue = "";
			DefaultUserCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			DefaultUserCombo.Location = new System.Drawing.Point(224, 148);
			DefaultUserCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			DefaultUserCombo.Name = "DefaultUserCombo";
			DefaultUserCombo.Properties.AllowFocused = false;
			DefaultUserCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			DefaultUserCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			DefaultUserCombo.Properties.Appearance.Options.UseBorderColor = true;
			DefaultUserCombo.Properties.Appearance.Options.UseFont = true;
			DefaultUserCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			DefaultUserCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			DefaultUserCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
			DefaultUserCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			DefaultUserCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			DefaultUserCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			DefaultUserCombo.Properties.AutoHeight = false;
			DefaultUserCombo.Properties.DropDownRows = 20;
			DefaultUserCombo.Properties.ShowPopupShadow = false;
			DefaultUserCombo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			DefaultUserCombo.Properties.EditValueChanging += new galriTra.Controls.ChangingEventHandler(this.DefaultUserCombo_Properties_EditValueChanging);
			DefaultUserCombo.Size = new System.Drawing.Size(256, 19);
			DefaultUserCombo.TabIndex = 52;
			DefaultUserCombo.UseLeftDots = false;
			//
			// lblDefaultUser
			//
			lblDefaultUser.AutoSize = true;
			lblDefaultUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblDefaultUser.ForeColor = System.Drawing.Color.Gray;
			lblDefaultUser.Location = new System.Drawing.Point(28, 151);
			lblDefaultUser.Name = "lblDefaultUser";
			lblDefaultUser.Size = new System.Drawing.Size(167, 16);
			lblDefaultUser.TabIndex = 51;
			lblDefaultUser.Text = "#Пользователь по умолчанию:";
			//
			// lanvariaBevel1
			//
			lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
			lanvariaBevel1.LineColor = System.Drawing.Color.Black;
			lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			lanvariaBevel1.LineMargin = 0;
			lanvariaBevel1.Location = new System.Drawing.Point(16, 205);
			lanvariaBevel1.Name = "lanvariaBevel1";
			lanvariaBevel1.Size = new System.Drawing.Size(720, 8);
			lanvariaBevel1.TabIndex = 150;
			lanvariaBevel1.Text = "lanvariaBevel1";
			//
			// lblLinks
			//
			lblLinks.AutoSize = true;
			lblLinks.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			lblLinks.Location = new System.Drawing.Point(16, 221);
			lblLinks.Name = "lblLinks";
			lblLinks.Size = new System.Drawing.Size(43, 16);
			lblLinks.TabIndex = 120;
			lblLinks.Text = "#Связи";
			//
			// lblLinkLAN
			//
			lblLinkLAN.AutoSize = true;
			lblLinkLAN.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblLinkLAN.ForeColor = System.Drawing.Color.Gray;
			lblLinkLAN.Location = new System.Drawing.Point(28, 244);
			lblLinkLAN.Name = "lblLinkLAN";
			lblLinkLAN.Size = new System.Drawing.Size(71, 16);
			lblLinkLAN.TabIndex = 121;
			lblLinkLAN.Text = "#Связь LAN:";
			//
			// LinkLAN
			//
			LinkLAN.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			LinkLAN.ForeColor = System.Drawing.Color.Gray;
			LinkLAN.Location = new System.Drawing.Point(228, 244);
			LinkLAN.Name = "LinkLAN";
			LinkLAN.Size = new System.Drawing.Size(408, 24);
			LinkLAN.TabIndex = 122;
			//
			// lblLinkLogic
			//
			lblLinkLogic.AutoSize = true;
			lblLinkLogic.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblLinkLogic.ForeColor = System.Drawing.Color.Gray;
			lblLinkLogic.Location = new System.Drawing.Point(28, 272);
			lblLinkLogic.Name = "lblLinkLogic";
			lblLinkLogic.Size = new System.Drawing.Size(107, 16);
			lblLinkLogic.TabIndex = 131;
			lblLinkLogic.Text = "#Логическая связь:";
			//
			// LinkLogic
			//
			LinkLogic.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			LinkLogic.ForeColor = System.Drawing.Color.Gray;
			LinkLogic.Location = new System.Drawing.Point(228, 272);
			LinkLogic.Name = "LinkLogic";
			LinkLogic.Size = new System.Drawing.Size(408, 24);
			LinkLogic.TabIndex = 132;
			//
			// AddressEdit
			//
			AddressEdit.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			AddressEdit.EditValue = "";
			AddressEdit.Location = new System.Drawing.Point(224, 4);
			AddressEdit.Name = "AddressEdit";
			AddressEdit.Properties.AllowFocused = false;
			AddressEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			AddressEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			AddressEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			AddressEdit.Properties.Appearance.Options.UseBackColor = true;
			AddressEdit.Properties.Appearance.Options.UseBorderColor = true;
			AddressEdit.Properties.Appearance.Options.UseFont = true;
			AddressEdit.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
			AddressEdit.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			AddressEdit.Properties.AppearanceDisabled.Options.UseBackColor = true;
			AddressEdit.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			AddressEdit.Properties.AppearanceFocused.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			AddressEdit.Properties.AppearanceFocused.Options.UseBorderColor = true;
			AddressEdit.Properties.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			AddressEdit.Properties.UseColorGroup = true;
			AddressEdit.Size = new System.Drawing.Size(256, 19);
			AddressEdit.TabIndex = 82;
			AddressEdit.UseColorGroup = true;
			//
			// AccountEdit
			//
			AccountEdit.AutoSize = false;
			AccountEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			AccountEdit.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			AccountEdit.EditValue = "";
			AccountEdit.Location = new System.Drawing.Point(224, 4);
			AccountEdit.MainColor = System.Drawing.Color.Empty;
			AccountEdit.Name = "AccountEdit";
			AccountEdit.SelectionLength = 0;
			AccountEdit.SelectionStart = 0;
			AccountEdit.Size = new System.Drawing.Size(256, 19);
			AccountEdit.TabIndex = 72;
			AccountEdit.UseColorGroup = false;
			//
			// lblSipName
			//
			lblSipName.AutoSize = true;
			lblSipName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblSipName.ForeColor = System.Drawing.Color.Gray;
			lblSipName.Location = new System.Drawing.Point(28, 7);
			lblSipName.Name = "lblSipName";
			lblSipName.Size = new System.Drawing.Size(177, 16);
			lblSipName.TabIndex = 71;
			lblSipName.Text = "#Имя пользователя (UserName):";
			//
			// lblConnect
			//
			lblConnect.AutoSize = true;
			lblConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblConnect.ForeColor = System.Drawing.Color.Gray;
			lblConnect.Location = new System.Drawing.Point(28, 218);
			lblConnect.Name = "lblConnect";
			lblConnect.Size = new System.Drawing.Size(127, 16);
			lblConnect.TabIndex = 61;
			lblConnect.Text = "#Способ подключения:";
			//
			// ConnectCombo
			//
			ConnectCombo.EditValue = "";
			ConnectCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			ConnectCombo.Location = new System.Drawing.Point(224, 215);
			ConnectCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			ConnectCombo.Name = "ConnectCombo";
			ConnectCombo.Properties.AllowFocused = false;
			ConnectCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			ConnectCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			ConnectCombo.Properties.Appearance.Options.UseBorderColor = true;
			ConnectCombo.Properties.Appearance.Options.UseFont = true;
			ConnectCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			ConnectCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			ConnectCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
			ConnectCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			ConnectCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			ConnectCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			ConnectCombo.Properties.AutoHeight = false;
			ConnectCombo.Properties.DropDownRows = 20;
			ConnectCombo.Properties.ShowPopupShadow = false;
			ConnectCombo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			ConnectCombo.Size = new System.Drawing.Size(256, 19);
			ConnectCombo.TabIndex = 62;
			ConnectCombo.UseLeftDots = false;
			ConnectCombo.SelectedIndexChanged += new System.EventHandler(this.ConnectCombo_SelectedIndexChanged);
			//
			// BottomPanel
			//
			BottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right));
			BottomPanel.Controls.Add(this.cblCodecs);
			BottomPanel.Controls.Add(this.CodecLabel);
			BottomPanel.Controls.Add(this.LineSettingsLabel);
			BottomPanel.Controls.Add(this.SettingsPanel);
			BottomPanel.Controls.Add(this.lanvariaBevel1);
			BottomPanel.Controls.Add(this.lblLinks);
			BottomPanel.Controls.Add(this.lblLinkLAN);
			BottomPanel.Controls.Add(this.LinkLAN);
			BottomPanel.Controls.Add(this.lblLinkLogic);
			BottomPanel.Controls.Add(this.LinkLogic);
			BottomPanel.Controls.Add(this.lanvariaBevel2);
			BottomPanel.Controls.Add(this.AccountEdit);
			BottomPanel.Controls.Add(this.lblSipName);
			BottomPanel.Controls.Add(PasswordPanel);
			BottomPanel.Controls.Add(AddressPanel);
			BottomPanel.Controls.Add(this.lblBusyMode);
			BottomPanel.Controls.Add(this.cbBusyMode);
			BottomPanel.Controls.Add(this.lblTranslit);
			BottomPanel.Controls.Add(this.cbTranslit);
			BottomPanel.Location = new System.Drawing.Point(0, 240);
			BottomPanel.Name = "BottomPanel";
			BottomPanel.Size = new System.Drawing.Size(752, 340);
			BottomPanel.TabIndex = 70;
			//
			// cblCodecs
			//
			cblCodecs.BlockCheckBoxes = false;
			cblCodecs.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cblCodecs.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			cblCodecs.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
			cblCodecs.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
			cblCodecs.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
			cblCodecs.DisabledBackColor = System.Drawing.Color.White;
			cblCodecs.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			cblCodecs.FirstVisible = 0;
			cblCodecs.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			cblCodecs.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			cblCodecs.Location = new System.Drawing.Point(224, 60);
			cblCodecs.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cblCodecs.Name = "cblCodecs";
			cblCodecs.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cblCodecs.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			cblCodecs.ShowUpDown = true;
			cblCodecs.Size = new System.Drawing.Size(256, 88);
			cblCodecs.TabIndex = 102;
			cblCodecs.UseColorGroup = false;
			//
			// CodecLabel
			//
			CodecLabel.AutoSize = true;
			CodecLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			CodecLabel.ForeColor = System.Drawing.Color.Gray;
			CodecLabel.Location = new System.Drawing.Point(28, 63);
			CodecLabel.Name = "CodecLabel";
			CodecLabel.Size = new System.Drawing.Size(87, 16);
			CodecLabel.TabIndex = 101;
			CodecLabel.Text = "#Аудио-кодеки:";
			//
			// PasswordPanel
			//
			PasswordPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			PasswordPanel.Controls.Add(lblSipPass);
			PasswordPanel.Controls.Add(AccountPassEdit);
			PasswordPanel.Controls.Add(lblLinkGeneratePass);
			PasswordPanel.Location = new System.Drawing.Point(0, 28);
			PasswordPanel.Name = "PasswordPanel";
			PasswordPanel.Size = new System.Drawing.Size(752, 28);
			PasswordPanel.TabIndex = 90;
			//
			// lblSipPass
			//
			lblSipPass.AutoSize = true;
			lblSipPass.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblSipPass.ForeColor = System.Drawing.Color.Gray;
			lblSipPass.Location = new System.Drawing.Point(28, 7);
			lblSipPass.Name = "lblSipPass";
			lblSipPass.Size = new System.Drawing.Size(53, 16);
			lblSipPass.TabIndex = 91;
			lblSipPass.Text = "#Пароль:";
			//
			// AccountPassEdit
			//
			AccountPassEdit.AutoSize = false;
			AccountPassEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			AccountPassEdit.ButtonWidth = 20;
			AccountPassEdit.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			AccountPassEdit.EditValue = "";
			AccountPassEdit.Location = new System.Drawing.Point(224, 4);
			AccountPassEdit.MainColor = System.Drawing.Color.Empty;
			AccountPassEdit.Name = "AccountPassEdit";
			AccountPassEdit.SelectionLength = 0;
			AccountPassEdit.SelectionStart = 0;
			AccountPassEdit.Size = new System.Drawing.Size(256, 19);
			AccountPassEdit.TabIndex = 92;
			AccountPassEdit.UseColorGroup = false;
			//
			// lblLinkGeneratePass
			//
			lblLinkGeneratePass.AutoSize = true;
			lblLinkGeneratePass.Cursor = System.Windows.Forms.Cursors.Hand;
			lblLinkGeneratePass.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblLinkGeneratePass.Location = new System.Drawing.Point(488, 7);
			lblLinkGeneratePass.Name = "lblLinkGeneratePass";
			lblLinkGeneratePass.Size = new System.Drawing.Size(88, 16);
			lblLinkGeneratePass.TabIndex = 91;
			lblLinkGeneratePass.TabStop = true;
			lblLinkGeneratePass.Text = "#cгенерировать";
			lblLinkGeneratePass.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLinkGeneratePass_LinkClicked);
			//
			// AddressPanel
			//
			AddressPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			AddressPanel.Controls.Add(lblAddress);
			AddressPanel.Controls.Add(AddressEdit);
			AddressPanel.Location = new System.Drawing.Point(0, 28);
			AddressPanel.Name = "AddressPanel";
			AddressPanel.Size = new System.Drawing.Size(752, 28);
			AddressPanel.TabIndex = 80;
			//
			// lblAddress
			//
			lblAddress.AutoSize = true;
			lblAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblAddress.ForeColor = System.Drawing.Color.Gray;
			lblAddress.Location = new System.Drawing.Point(28, 7);
			lblAddress.Name = "lblAddress";
			lblAddress.Size = new System.Drawing.Size(120, 16);
			lblAddress.TabIndex = 81;
			lblAddress.Text = "#IP адрес устройства:";
			//
			// lblBusyMode
			//
			lblBusyMode.AutoSize = true;
			lblBusyMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblBusyMode.ForeColor = System.Drawing.Color.Gray;
			lblBusyMode.Location = new System.Drawing.Point(28, 161);
			lblBusyMode.Name = "lblBusyMode";
			lblBusyMode.Size = new System.Drawing.Size(86, 16);
			lblBusyMode.TabIndex = 111;
			lblBusyMode.Text = "#Способ отбоя:";
			//
			// cbBusyMode
			//
			cbBusyMode.EditValue = "";
			cbBusyMode.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			cbBusyMode.Location = new System.Drawing.Point(224, 157);
			cbBusyMode.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbBusyMode.Name = "cbBusyMode";
			cbBusyMode.Properties.AllowFocused = false;
			cbBusyMode.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbBusyMode.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			cbBusyMode.Properties.Appearance.Options.UseBorderColor = true;
			cbBusyMode.Properties.Appearance.Options.UseFont = true;
			cbBusyMode.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			cbBusyMode.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbBusyMode.Properties.AppearanceDisabled.Options.UseBackColor = true;
			cbBusyMode.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			cbBusyMode.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbBusyMode.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			cbBusyMode.Properties.AutoHeight = false;
			cbBusyMode.Properties.DropDownRows = 20;
			cbBusyMode.Properties.ShowPopupShadow = false;
			cbBusyMode.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			cbBusyMode.Size = new System.Drawing.Size(256, 19);
			cbBusyMode.TabIndex = 112;
			cbBusyMode.UseLeftDots = false;
			//
			// lblTranslit
			//
			lblTranslit.AutoSize = true;
			lblTranslit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblTranslit.ForeColor = System.Drawing.Color.Gray;
			lblTranslit.Location = new System.Drawing.Point(28, 189);
			lblTranslit.Name = "lblTranslit";
			lblTranslit.Size = new System.Drawing.Size(86, 16);
			lblTranslit.TabIndex = 111;
			lblTranslit.Text = "#Транслитерация:";
			//
			// cbTranslit
			//
			cbTranslit.EditValue = "";
			cbTranslit.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			cbTranslit.Location = new System.Drawing.Point(224, 185);
			cbTranslit.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbTranslit.Name = "cbTranslit";
			cbTranslit.Properties.AllowFocused = false;
			cbTranslit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbTranslit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			cbTranslit.Properties.Appearance.Options.UseBorderColor = true;
			cbTranslit.Properties.Appearance.Options.UseFont = true;
			cbTranslit.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			cbTranslit.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbTranslit.Properties.AppearanceDisabled.Options.UseBackColor = true;
			cbTranslit.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			cbTranslit.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			cbTranslit.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			cbTranslit.Properties.AutoHeight = false;
			cbTranslit.Properties.DropDownRows = 20;
			cbTranslit.Properties.ShowPopupShadow = false;
			cbTranslit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			cbTranslit.Size = new System.Drawing.Size(256, 19);
			cbTranslit.TabIndex = 112;
			cbTranslit.UseLeftDots = false;
			//
			// lblWebsockUser
			//
			lblWebsockUser.AutoSize = true;
			lblWebsockUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblWebsockUser.ForeColor = System.Drawing.Color.Gray;
			lblWebsockUser.Location = new System.Drawing.Point(28, 179);
			lblWebsockUser.Name = "lblWebsockUser";
			lblWebsockUser.Size = new System.Drawing.Size(141, 16);
			lblWebsockUser.TabIndex = 53;
			lblWebsockUser.Text = "#Пользователь WebCRM:";
			//
			// WebsockUserCombo
			//
			WebsockUserCombo.EditValue = "";
			WebsockUserCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			WebsockUserCombo.Location = new System.Drawing.Point(224, 176);
			WebsockUserCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			WebsockUserCombo.Name = "WebsockUserCombo";
			WebsockUserCombo.Properties.AllowFocused = false;
			WebsockUserCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			WebsockUserCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			WebsockUserCombo.Properties.Appearance.Options.UseBorderColor = true;
			WebsockUserCombo.Properties.Appearance.Options.UseFont = true;
			WebsockUserCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			WebsockUserCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			WebsockUserCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
			WebsockUserCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			WebsockUserCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			WebsockUserCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			WebsockUserCombo.Properties.AutoHeight = false;
			WebsockUserCombo.Properties.DropDownRows = 20;
			WebsockUserCombo.Properties.ShowPopupShadow = false;
			WebsockUserCombo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			WebsockUserCombo.Properties.EditValueChanging += new galriTra.Controls.ChangingEventHandler(this.WebsockUserCombo_Properties_EditValueChanging);
			WebsockUserCombo.Size = new System.Drawing.Size(256, 19);
			WebsockUserCombo.TabIndex = 54;
			WebsockUserCombo.UseLeftDots = false;
			//
			// PropertyIP
			//
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(BottomPanel);
			this.Controls.Add(this.DescriptionEdit);
			this.Controls.Add(this.NameEdit);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblType2);
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.lblConnect);
			this.Controls.Add(this.ConnectCombo);
			this.Controls.Add(this.lblDefaultUser);
			this.Controls.Add(this.OtdelComboBox);
			this.Controls.Add(this.DefaultUserCombo);
			this.Controls.Add(this.lblOtdel);
			this.Controls.Add(this.lblWebsockUser);
			this.Controls.Add(this.WebsockUserCombo);
			this.Name = "PropertyIP";
			this.Size = new System.Drawing.Size(752, 640);
			this.Load += new System.EventHandler(this.PropertyIP_Load);
			this.SizeChanged += new System.EventHandler(this.PropertyIP_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.OtdelComboBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DefaultUserCombo.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.AddressEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ConnectCombo.Properties)).EndInit();
			BottomPanel.ResumeLayout(false);
			PasswordPanel.ResumeLayout(false);
			AddressPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbTranslit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbBusyMode.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.WebsockUserCombo.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Локализация

		/// <summary>
		/// Replaces each designer placeholder with a localized string. The second argument of
		/// Lang.Get is the default text for that key.
		/// </summary>
		private void SetLanguage()
		{
			lblInfo.Text = Lang.Get(m_LangPref + "labels.elementinfo", "Информация об элементе");
			lblType.Text = Lang.Get(m_LangPref + "labels.elementtype", "Тип элемента:");
			lblName.Text = Lang.Get(m_LangPref + "labels.name", "Название:");
			lblDescription.Text = Lang.Get(m_LangPref + "labels.description", "Описание:");
			LineSettingsLabel.Text = Lang.Get(m_LangPref + "labels.linesettings", "Настройки линии");
			lblOtdel.Text = Lang.Get(m_LangPref + "labels.department", "Отдел:");
			lblDefaultUser.Text = Lang.Get(m_LangPref + "labels.defaultuser", "Пользователь по умолчанию:");
			lblWebsockUser.Text = Lang.Get(m_LangPref + "labels.websockuser", "Пользователь WebCRM:");
			lblLinks.Text = Lang.Get(m_LangPref + "labels.links", "Связи");
			lblLinkLAN.Text = Lang.Get(m_LangPref + "labels.linkedlan", "Связь LAN:");
			lblLinkLogic.Text = Lang.Get(m_LangPref + "labels.linkedlogic", "Логическая связь:");
			lblSipName.Text = Lang.Get(m_LangPref + "labels.username", "Имя пользователя (UserName):");
			lblConnect.Text = Lang.Get(m_LangPref + "labels.connecttype", "Способ подключения:");
			CodecLabel.Text = Lang.Get(m_LangPref + "labels.codecs", "Аудио-кодеки:");
			lblSipPass.Text = Lang.Get(m_LangPref + "labels.password", "Пароль:");
			lblLinkGeneratePass.Text = Lang.Get(m_LangPref + "labels.genpassword", "сгенерировать");
			lblBusyMode.Text = Lang.Get(m_LangPref + "labels.busymode", "Способ отбоя:");
			lblTranslit.Text = Lang.Get(m_LangPref + "labels.translit", "Транслитерация:");
			lblType2.Text = Lang.Get(m_LangPref + "sets.wpc.ip", "IP телефон");
			lblAddress.Text = Lang.Get(m_LangPref + "labels.ipaddress", "IP адрес устройства:");
		}

		#endregion

		private void PropertyIP_Load(object sender, System.EventArgs e)
		{
		}

		private void ButtonBar_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Tag 0 (OK) saves and closes only when exactly one object is loaded; with any other
		/// count, pressing OK does nothing and the page stays open. Tag 1 (Cancel) closes without
		/// saving.
		/// </summary>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			if ((int)Tag == 0)
			{
				if (m_Objects.Count == 1)
				{
					SaveChanges();
					if (ch != null)
					{
						ch(true);
					}
				}
			}
			else if ((int)Tag == 1)
			{
				if (ch != null)
				{
					ch(false);
				}
			}
		}

		#region Реализация интерфейса IWPPropertyCtrl

		public GuidStringItemCollection Groups
		{
			get
			{
				return m_Groups;
			}
			set
			{
				m_Groups = value;
				// Rebuilds the department list: a Guid.Empty "not assigned" entry, then each
				// group. The list is then sorted and the empty entry is selected. The incoming
				// value must not be null, because its Count is read.
				OtdelComboBox.Properties.Items.Clear();
				string s = Lang.Get(m_LangPref + "depnotsetitem", "< Не назначен >");
				CGuidString empty = new CGuidString(Guid.Empty, s);
				OtdelComboBox.Properties.Items.Add(empty);
				for(int i = 0; i < m_Groups.Count; i++)
				{
					OtdelComboBox.Properties.Items.Add(m_Groups[i]);
				}
				OtdelComboBox.Properties.Sorted = true;
				OtdelComboBox.SelectedItem = empty;
			}
		}

		public galriTra.Admin.Workplaces.CWPScript Script
		{
			get
			{
				return m_Script;
			}
			set
			{
				// Raising the flag first keeps the SelectedItem changes below from running the
				// reassignment prompts.
				m_IsInit = true;
				m_Script = value;
				// The same empty entry object is added to both user combos.
				string s = Lang.Get(m_LangPref + "usrnotsetitem", "< Не назначен >");
				CGuidString empty = new CGuidString(Guid.Empty, s);
				DefaultUserCombo.Properties.Items.Clear();
				DefaultUserCombo.Properties.Items.Add(empty);
				for(int i = 0; i < m_Script.Users.Count; i++)
				{
					DefaultUserCombo.Properties.Items.Add(m_Script.Users[i]);
				}
				DefaultUserCombo.Properties.Sorted = true;
				DefaultUserCombo.SelectedItem = empty;

				WebsockUserCombo.Properties.Items.Clear();
				WebsockUserCombo.Properties.Items.Add(empty);
				for (int i = 0; i < m_Script.Users.Count; i++)
				{
					WebsockUserCombo.Properties.Items.Add(m_Script.Users[i]);
				}
				WebsockUserCombo.Properties.Sorted = true;
				WebsockUserCombo.SelectedItem = empty;
				m_IsInit = false;
			}
		}

		public System.Collections.ArrayList Objects
		{
			get
			{
				return m_Objects;
			}
			set
			{
				m_Objects = value;
				// When there is not exactly one object, the editors keep whatever they showed
				// before.
				if (m_Objects.Count != 1)
				{
					return;
				}
                    CObjectWPIpPhone objIP = (CObjectWPIpPhone)m_Objects[0];
                    // Имя и описание
                    NameEdit.Text = objIP.Name;
                    DescriptionEdit.Text = objIP.Info;
                    // IP телефон
                    ConnectCombo.Enabled = true;
                    // Setting SelectedIndex raises ConnectCombo_SelectedIndexChanged, which shows
                    // either the address panel or the password panel.
                    ConnectCombo.SelectedIndex = (objIP.UseRegistration ? 1 : 0);
                    AccountEdit.Text = objIP.AccountName;
                    AccountPassEdit.Text = objIP.AccountPass;
                    AddressEdit.Text = objIP.Address;
                    // Связи
                    LinkLAN.Text = objIP.ParentLAN == null ? Lang.Get(m_LangPref + "labels.nolink", "(не связан)") : objIP.ParentLAN.Name;
                    LinkLogic.Text = objIP.ParentLogic == null ? Lang.Get(m_LangPref + "labels.nolink", "(не связан)") : objIP.ParentLogic.Name;
                    // Если линк в CGW, то выбираем регистрацию и запрещаем менять способ подключения
                    if (objIP.ParentLAN is CObjectWPSipGate)
                    {
                        // When the LAN parent is a CObjectWPSipGate, registration is forced and
                        // the choice is locked, which overrides the value set from UseRegistration
                        // above.
                        ConnectCombo.SelectedIndex = 1;
                        ConnectCombo.Enabled = false;
                    }
                    // линия
                    IntLineItemCollection lines = IntLinesCtrl.IntLines;
                    // The control receives a copy of the phone's line made with CopyTo.
                    // SaveChanges later assigns that copy as o.IntLine, so edits reach the phone
                    // only on save.
                    if (lines == null)
                    {
                        lines = new IntLineItemCollection();
                    }
                    lines.Clear();
                    if (objIP.IntLine != null)
                    {
                        CIntLine l = new CIntLine();
                        objIP.IntLine.CopyTo(l);
                        lines.Add(l);
                    }
                    IntLinesCtrl.IntLines = lines;
                    // Отдел
                    if (objIP.Department != null)
                    {
                        // Matches by Id. With no match, the combo stays on the "not assigned"
                        // entry that the Groups setter selected.
                        for (int i = 0; i < OtdelComboBox.Properties.Items.Count; i++)
                        {
                            CGuidString dep = OtdelComboBox.Properties.Items[i] as CGuidString;
                            if (dep.Id == objIP.Department.Id)
                            {
                                OtdelComboBox.SelectedItem = dep;
                                break;
                            }
                        }
                    }
                    // Пользователь по умолчанию
                    if (objIP.DefaultUser != null)
                    {
                        // Same Id matching as for the department. The m_IsInit flag is false here,
                        // so this selection goes through
                        // DefaultUserCombo_Properties_EditValueChanging; that handler skips
                        // objects in m_Objects, and the phone itself is in m_Objects.
                        for (int i = 0; i < DefaultUserCombo.Properties.Items.Count; i++)
                        {
                            CGuidString usr = DefaultUserCombo.Properties.Items[i] as CGuidString;
                            if (usr.Id == objIP.DefaultUser.Id)
                            {
                                DefaultUserCombo.SelectedItem = usr;
                                break;
                            }
                        }
                    }
                    // Пользователь WebCRM
                    if (objIP.WebsockUser != null)
                    {
                        for (int i = 0; i < WebsockUserCombo.Properties.Items.Count; i++)
                        {
                            CGuidString usr = WebsockUserCombo.Properties.Items[i] as CGuidString;
                            if (usr.Id == objIP.WebsockUser.Id)
                            {
                                WebsockUserCombo.SelectedItem = usr;
                                break;
                            }
                        }
                    }
                    // Кодеки
                    CIntString[] codecs = ClientStatic.Admin_WP_GetIPCodecs();
                    // The list is built in two passes: first the phone's codecs, checked, in their
                    // saved order (ids not offered by Admin_WP_GetIPCodecs are dropped), then the
                    // remaining available codecs, unchecked, in the global order. Example:
                    // available 1, 2, 3 and CodecList [3, 1] give 3 checked, 1 checked, 2
                    // unchecked.
                    Hashtable htCodecs = new Hashtable();
                    for (int i = 0; i < codecs.Length; i++)
                    {
                        htCodecs[codecs[i].Id] = codecs[i];
                    }
                    cblCodecs.Items.Clear();
                    for (int i = 0; i < objIP.CodecList.Count; i++)
                    {
                        int id = (int)objIP.CodecList[i];
                        if (htCodecs.Contains(id))
                        {
                            CIntString cs = htCodecs[id] as CIntString;
                            ItemInfo info = new ItemInfo();
                            info.Object = id;
                            info.Checked = true;
                            info.Text = cs.Name;
                            cblCodecs.Items.Add(info);
                        }
                    }
                    for (int i = 0; i < codecs.Length; i++)
                    {
                        CIntString cs = codecs[i];
                        if (!objIP.CodecList.Contains(cs.Id))
                        {
                            ItemInfo info = new ItemInfo();
                            info.Object = cs.Id;
                            info.Checked = false;
                            info.Text = cs.Name;
                            cblCodecs.Items.Add(info);
                        }
                    }
                    cblCodecs.Redraw();

                    // На отбой
                    if (objIP.IntLine != null)
                    {
                        // The stored value is matched by building a CIntString probe with an empty
                        // name. If IndexOf finds no entry it returns -1, and that is what
                        // SelectedIndex receives.
                        CIntString ismini = new CIntString(objIP.IntLine.SipBusyMode, "");
                        cbBusyMode.SelectedIndex = cbBusyMode.Properties.Items.IndexOf(ismini);
                        // Транслит
                        CIntString ismitr = new CIntString(objIP.IntLine.SipMakeTranslit, "");
                        cbTranslit.SelectedIndex = cbTranslit.Properties.Items.IndexOf(ismitr);
                    }
                    else
                    {
                        // На отбой
                        CIntString ismini = new CIntString(1, "");
                        cbBusyMode.SelectedIndex = cbBusyMode.Properties.Items.IndexOf(ismini);
                        // Транслит
                        CIntString ismitr = new CIntString(-1, "");
                        cbTranslit.SelectedIndex = cbTranslit.Properties.Items.IndexOf(ismitr);
                    }
				}
		}


		public event galriTra.Admin.Workplaces.ClosingHandler OnCloseClick
		{
			add
			{
				// Custom accessors keep the handlers in ch, which the button handler calls.
				ch += value;
			}
			remove
			{
				ch -= value;
			}
		}

		#endregion

		public void SaveChanges()
		{
			// Nothing is written when the script or its object list is missing; only a log line is
			// produced.
			if (m_Script == null || m_Script.ObjectList == null)
			{
				ClientStatic.Log("SaveChanges Exception on PropertyIP. " + (m_Script == null ? "Script is null" : "Script.ObjectList is null"));
				return;
			}
			if (m_Objects.Count != 1)
			{
				return;
			}
			CObjectWPIpPhone o = m_Objects[0] as CObjectWPIpPhone;
			IntLinesCtrl.ChangeFocus();
			// Имя и описание
			o.Name = NameEdit.Text;
			o.Info = DescriptionEdit.Text;
			// IP телефон
			o.UseRegistration = (ConnectCombo.SelectedIndex > 0);
			o.AccountName = AccountEdit.Text;
			if (o.UseRegistration)
			{
				o.Address = "";
				o.AccountPass = AccountPassEdit.Text;
			}
			else
			{
				o.Address = AddressEdit.Text;
				o.AccountPass = "";
			}
			// Отдел
			CGuidString otdel = OtdelComboBox.SelectedItem as CGuidString;
			// When no list item is selected, empty text gives a Guid.Empty department that is not
			// added to m_Groups. Any other text creates a department with a fresh Guid and appends
			// it to m_Groups.
			if (otdel == null)
			{
				if (OtdelComboBox.Text == string.Empty)
				{
					otdel = new CGuidString(Guid.Empty, "");
				}
				else
				{
					otdel = new CGuidString(Guid.NewGuid(), OtdelComboBox.Text);
					m_Groups.Add(otdel);
				}
			}
			o.Department = otdel;
			// Пользователь по умолчанию
			CGuidString usr = DefaultUserCombo.SelectedItem as CGuidString;
			// Keeps each default user on at most one object. Any script object holding the same
			// user Id, this phone included, is cleared before the phone receives the user. The
			// earlier prompt only asked about this; the clearing happens here.
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
				if (obj is IWPDefaultUser)
				{ // если пытаются назначить третьему участнику, сносим у того и назначаем новому
					IWPDefaultUser du = obj as IWPDefaultUser;
					if (du.DefaultUser != null && du.DefaultUser.Id == usr.Id)
					{
						du.DefaultUser = null;
					}
				}
			}
			o.DefaultUser = usr;
			// Пользователь WebCRM
			CGuidString usrWC = WebsockUserCombo.SelectedItem as CGuidString;
			// Same single-owner rule for the WebCRM user, checked across IWPWebsockUser objects.
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
				if (obj is IWPWebsockUser)
				{ // если пытаются назначить третьему участнику, сносим у того и назначаем новому
					IWPWebsockUser wu = obj as IWPWebsockUser;
					if (wu.WebsockUser != null && wu.WebsockUser.Id == usrWC.Id)
					{
						wu.WebsockUser = null;
					}
				}
			}
			o.WebsockUser = usrWC;
			// Линия
			if (o.IntLine != null)
			{
				// The old line's caption is cleared first because the line from the control may
				// replace it. When the control holds no line, the old line stays and gets the
				// caption back two steps later.
				o.IntLine.Caption = "";
			}
			if (IntLinesCtrl.IntLines.Count > 0)
			{
				o.IntLine = IntLinesCtrl.IntLines[0];
			}
			if (o.IntLine != null)
			{
				o.IntLine.Caption = o.Name;
			}
            // кодеки
            o.CodecList.Clear();
            // CodecList is rebuilt from the checked items in the order they are displayed, so that
            // display order becomes the saved priority.
            for (int i = 0; i < cblCodecs.Items.Count; i++)
            {
                ItemInfo info = cblCodecs.Items[i];
                if (info.Checked)
                {
                    o.CodecList.Add((int)info.Object);
                }
            }
            // Busy mode and transliteration change only when their combos have a selection.
            // Example: with registration and account "101", SipUser and SipLogin become "101" and
            // Address becomes "". Without registration, SipLogin and SipPass are "" and Address
            // comes from AddressEdit.
            if (o.IntLine != null)
            {
                CIntString ctr = cbBusyMode.SelectedItem as CIntString;
                if (ctr != null)
                {
                    o.IntLine.SipBusyMode = ctr.Id;
                }
                CIntString ctt = cbTranslit.SelectedItem as CIntString;
                if (ctt != null)
                {
                    o.IntLine.SipMakeTranslit = ctt.Id;
                }
                o.IntLine.Address = o.Address;
                o.IntLine.SipUser = o.AccountName;
                o.IntLine.SipLogin = o.UseRegistration ? o.AccountName : "";
                o.IntLine.SipPass = o.AccountPass;
            }
        }

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			// Lets the F2 and Esc shortcuts work while focus is on the main form.
			ButtonBar.KeyDownFromMainForm(e);
		}

		#endregion

		private void SettingsPanel_SizeChanged(object sender, System.EventArgs e)
		{
			this.IntLinesCtrl.Parent = SettingsPanel;
		}

        /// <summary>
        /// Nothing is asked during Script initialization, for a non-CGuidString value, or for the
        /// Guid.Empty "not assigned" entry. Otherwise it searches the other script objects (those
        /// not in m_Objects) for the same default user and asks the user; answering No cancels the
        /// change. The other object is cleared later, in SaveChanges.
        /// </summary>
        private void DefaultUserCombo_Properties_EditValueChanging(object sender, galriTra.Controls.ChangingEventArgs e)
        {
            if (m_IsInit)
            {
                return;
            }
            CGuidString newCGS = e.NewValue as CGuidString;
            if (newCGS == null)
            {
                return;
            }
            Guid usrId = newCGS.Id;
            if (usrId == Guid.Empty)
            {
                return;
            }
            CObjectWP objPhone = null;
            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
                if (obj is IWPDefaultUser)
                {
                    if (m_Objects.Contains(obj))
                    {
                        continue;
                    }
                    IWPDefaultUser iu = obj as IWPDefaultUser;
                    if (iu.DefaultUser != null && iu.DefaultUser.Id == usrId)
                    {
                        objPhone = iu as CObjectWP;
                        break;
                    }
                }
            }
            if (objPhone != null)
            {
                string s = "Пользователь {0} уже назначен по умолчанию на телефон '{1}'.\n\nПереназначить?";
                s = Lang.Get(m_LangPref + "notify.relinkuserphone", s);
                s = string.Format(s, newCGS.ToString(), objPhone.Name);
                if (lanvariaMB.ShowQuestion(s) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Same check as for the default user, applied to WebCRM user links on IWPWebsockUser
        /// objects.
        /// </summary>
        private void WebsockUserCombo_Properties_EditValueChanging(object sender, galriTra.Controls.ChangingEventArgs e)
        {
            if (m_IsInit)
            {
                return;
            }
            CGuidString newCGS = e.NewValue as CGuidString;
            if (newCGS == null)
            {
                return;
            }
            Guid usrId = newCGS.Id;
            if (usrId == Guid.Empty)
            {
                return;
            }
            CObjectWP objPhone = null;
            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
                if (obj is IWPWebsockUser)
                {
                    if (m_Objects.Contains(obj))
                    {
                        continue;
                    }
                    IWPWebsockUser iu = obj as IWPWebsockUser;
                    if (iu.WebsockUser != null && iu.WebsockUser.Id == usrId)
                    {
                        objPhone = iu as CObjectWP;
                        break;
                    }
                }
            }
            if (objPhone != null)
            {
                string s = "Пользователь {0} уже связан с телефоном '{1}' для работы из WebCRM.\n\nПереназначить?";
                s = Lang.Get(m_LangPref + "notify.relinkuserphonewebsock", s);
                s = string.Format(s, newCGS.ToString(), objPhone.Name);
                if (lanvariaMB.ShowQuestion(s) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Both panels sit at the same position in BottomPanel, so exactly one of them is shown:
        /// the address panel for NoReg, the password panel for Custom. Any other id leaves the
        /// visibility unchanged.
        /// </summary>
        private void ConnectCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            CIntString ismi = ConnectCombo.SelectedItem as CIntString;
            if (ismi != null)
            {
                ESipGateRegType t = (ESipGateRegType)ismi.Id;
                switch (t)
                {
                    case ESipGateRegType.NoReg:
                        PasswordPanel.Visible = false;
                        AddressPanel.Visible = true;
                        break;
                    case ESipGateRegType.Custom:
                        PasswordPanel.Visible = true;
                        AddressPanel.Visible = false;
                        break;
                }
            }
        }

        private void lblLinkGeneratePass_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Reveals the generated password so the user can read it.
            AccountPassEdit.Text = Utils.GenerageStrongPassword();
            AccountPassEdit.PassVisible = true;
        }

        private void PropertyIP_SizeChanged(object sender, EventArgs e)
        {
            // BottomPanel stretches down to the top of the button bar, and SettingsPanel fills it
            // from y 316, matching its designer position. Example: with the designer sizes,
            // ButtonBar.Top is 581 and BottomPanel.Top is 240, giving a height of 341 and a
            // SettingsPanel height of 25.
            BottomPanel.Height = ButtonBar.Top - BottomPanel.Top;
            int tt = 316;
            SettingsPanel.Bounds = new Rectangle(0, tt, Width, BottomPanel.Height - tt);
        }
    }
}
