/*
 * Lets the user choose whether a value, and separately a checkbox's state, is saved into a script
 * variable, either an existing one picked from a list or a new one typed in. The constructor
 * builds the controls, applies localized captions, then pushes the given color group into the
 * inner editors. ScriptH must be set before PrepareShowing, which resets both sections and refills
 * both lists from the script's variables. Paired radio handlers keep each pair exclusive, and the
 * two master checkboxes enable or disable their section.
 */
namespace galriTra.Controls.FormObjectInspector.PropForms
{
    using lanvaria.Service.ScriptLogicSpace;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    
    public class PropFormVariable : UserControl
    {
        public lanvariaRadioBox m_rbSaveValue_Existing;
        public lanvariaRadioBox m_rbSaveValue_New;
        public lanvariaCheckBox m_cbSaveToVar;
        public lanvariaRadioBox m_rbSaveCheckValue_Existing;
        public lanvariaCheckBox m_cbSaveCheckToVar;
        public lanvariaRadioBox m_rbSaveCheckValue_New;
        public lanvariaComboBox2 m_cbVarExisting;
        public lanvariaComboBox2 m_cbCheckVarExisting;
        public lanvariaCheckBox m_cbIfCheckSelected;
        public lanvariaTextEdit2 m_tbNewVar;
        public lanvariaTextEdit2 m_tbCheckNewVar;
        private Panel PanelCheck;
        /// <summary>
        /// Key prefix that SetLanguage joins with a suffix, e.g. prefix + "rnewvar" for the "new
        /// variable" caption.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.savevariable.";
        private EColorGroup m_eColorGroup;
        private CScriptHandle m_Script;

        /// <summary>
        /// InitializeComponent sets each editor to cgOffice with UseColorGroup false; the lines
        /// after it overwrite that with the passed group.
        /// </summary>
        public PropFormVariable(EColorGroup eColorGroup)
        {
            this.m_eColorGroup = eColorGroup;
            this.InitializeComponent();
            // Must run after InitializeComponent because it replaces the designer's placeholder
            // captions on controls created there.
            this.SetLanguage();
            this.m_tbNewVar.UseColorGroup = true;
            this.m_tbNewVar.ColorGroup = this.m_eColorGroup;
            this.m_tbCheckNewVar.UseColorGroup = true;
            this.m_tbCheckNewVar.ColorGroup = this.m_eColorGroup;
            this.m_cbVarExisting.UseColorGroup = true;
            this.m_cbVarExisting.ColorGroup = this.m_eColorGroup;
            this.m_cbCheckVarExisting.UseColorGroup = true;
            this.m_cbCheckVarExisting.ColorGroup = this.m_eColorGroup;
            this.m_rbSaveCheckValue_Existing.UseColorGroup = true;
            this.m_rbSaveCheckValue_Existing.ColorGroup = this.m_eColorGroup;
            this.m_rbSaveCheckValue_New.UseColorGroup = true;
            this.m_rbSaveCheckValue_New.ColorGroup = this.m_eColorGroup;
            this.m_rbSaveValue_Existing.UseColorGroup = true;
            this.m_rbSaveValue_Existing.ColorGroup = this.m_eColorGroup;
            this.m_rbSaveValue_New.UseColorGroup = true;
            this.m_rbSaveValue_New.ColorGroup = this.m_eColorGroup;
            // The three checkboxes only get ColorGroup; their UseColorGroup is left as
            // InitializeComponent or the control's default sets it.
            this.m_cbSaveToVar.ColorGroup = this.m_eColorGroup;
            this.m_cbSaveCheckToVar.ColorGroup = this.m_eColorGroup;
            this.m_cbIfCheckSelected.ColorGroup = this.m_eColorGroup;
        }

        /// <summary>
        /// The value section sits from y 8 to 0x60 and the check-state section from y 0x90 down.
        /// PanelCheck spans y 0x58 to 0xe8, over the "only if checked" box and the whole check
        /// section. It is added last, so it starts at the back of the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_rbSaveValue_Existing = new lanvariaRadioBox();
            this.m_rbSaveValue_New = new lanvariaRadioBox();
            this.m_cbSaveToVar = new lanvariaCheckBox();
            this.m_cbIfCheckSelected = new lanvariaCheckBox();
            this.m_cbVarExisting = new lanvariaComboBox2();
            this.m_rbSaveCheckValue_Existing = new lanvariaRadioBox();
            this.m_cbSaveCheckToVar = new lanvariaCheckBox();
            this.m_rbSaveCheckValue_New = new lanvariaRadioBox();
            this.m_cbCheckVarExisting = new lanvariaComboBox2();
            this.m_tbNewVar = new lanvariaTextEdit2();
            this.m_tbCheckNewVar = new lanvariaTextEdit2();
            this.PanelCheck = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.m_cbVarExisting.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_cbCheckVarExisting.Properties)).BeginInit();
            this.SuspendLayout();
            this.m_rbSaveValue_Existing.ColorGroup = EColorGroup.cgOffice;
            this.m_rbSaveValue_Existing.CyrcleColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveValue_Existing.Diameter = 14;
            this.m_rbSaveValue_Existing.DisabledColor = Color.LightGray;
            this.m_rbSaveValue_Existing.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_rbSaveValue_Existing.GrayText = "";
            this.m_rbSaveValue_Existing.Location = new Point(0x30, 0x28);
            this.m_rbSaveValue_Existing.MarkColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveValue_Existing.Name = "m_rbSaveValue_Existing";
            this.m_rbSaveValue_Existing.Size = new Size(0xd8, 0x18);
            this.m_rbSaveValue_Existing.TabIndex = 0;
            this.m_rbSaveValue_Existing.Text = "#В существующую переменную:";
            this.m_rbSaveValue_Existing.UseColorGroup = false;
            this.m_rbSaveValue_Existing.CheckedChanged += this.m_rbSaveValue_Existing_CheckedChanged;
            this.m_rbSaveValue_New.ColorGroup = EColorGroup.cgOffice;
            this.m_rbSaveValue_New.CyrcleColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveValue_New.Diameter = 14;
            this.m_rbSaveValue_New.DisabledColor = Color.LightGray;
            this.m_rbSaveValue_New.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_rbSaveValue_New.GrayText = "";
            this.m_rbSaveValue_New.Location = new Point(0x30, 0x40);
            this.m_rbSaveValue_New.MarkColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveValue_New.Name = "m_rbSaveValue_New";
            this.m_rbSaveValue_New.Size = new Size(200, 0x18);
            this.m_rbSaveValue_New.TabIndex = 0;
            this.m_rbSaveValue_New.Text = "#В новую переменную:";
            this.m_rbSaveValue_New.UseColorGroup = false;
            this.m_rbSaveValue_New.CheckedChanged += this.m_rbSaveValue_New_CheckedChanged;
            this.m_cbSaveToVar.ArrowsColor = Color.FromArgb(120, 133, 144);
            this.m_cbSaveToVar.BlockCheckBoxes = false;
            this.m_cbSaveToVar.CheckByRow = false;
            this.m_cbSaveToVar.DisabledBackColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.m_cbSaveToVar.DisabledColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.m_cbSaveToVar.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_cbSaveToVar.Gray = false;
            this.m_cbSaveToVar.GrayColor = Color.FromArgb(0xea, 0xee, 0xf2);
            this.m_cbSaveToVar.GrayText = "";
            this.m_cbSaveToVar.LeftMargin = 3;
            this.m_cbSaveToVar.Location = new Point(13, 8);
            this.m_cbSaveToVar.MarkColor = Color.FromArgb(120, 133, 144);
            this.m_cbSaveToVar.Name = "m_cbSaveToVar";
            this.m_cbSaveToVar.NotCheckedColor = Color.FromArgb(200, 200, 200);
            this.m_cbSaveToVar.RectColor = Color.FromArgb(120, 133, 144);
            this.m_cbSaveToVar.RectSize = 13;
            this.m_cbSaveToVar.SelColor = Color.FromArgb(185, 197, 0xcf);
            this.m_cbSaveToVar.Selected = false;
            this.m_cbSaveToVar.ShowUpDown = false;
            this.m_cbSaveToVar.Size = new Size(0x163, 0x18);
            this.m_cbSaveToVar.TabIndex = 1;
            this.m_cbSaveToVar.Text = "#Сохранить значение в переменную сценария:";
            this.m_cbSaveToVar.TopMargin = 3;
            this.m_cbSaveToVar.WordWrap = false;
            this.m_cbSaveToVar.CheckedChanged += this.m_cbSaveToVar_CheckedChanged;
            this.m_cbIfCheckSelected.ArrowsColor = Color.FromArgb(120, 133, 144);
            this.m_cbIfCheckSelected.BlockCheckBoxes = false;
            this.m_cbIfCheckSelected.CheckByRow = false;
            this.m_cbIfCheckSelected.DisabledBackColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.m_cbIfCheckSelected.DisabledColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.m_cbIfCheckSelected.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_cbIfCheckSelected.Gray = false;
            this.m_cbIfCheckSelected.GrayColor = Color.FromArgb(0xea, 0xee, 0xf2);
            this.m_cbIfCheckSelected.GrayText = "";
            this.m_cbIfCheckSelected.LeftMargin = 3;
            this.m_cbIfCheckSelected.Location = new Point(0x30, 0x60);
            this.m_cbIfCheckSelected.MarkColor = Color.FromArgb(120, 133, 144);
            this.m_cbIfCheckSelected.Name = "m_cbIfCheckSelected";
            this.m_cbIfCheckSelected.NotCheckedColor = Color.FromArgb(200, 200, 200);
            this.m_cbIfCheckSelected.RectColor = Color.FromArgb(120, 133, 144);
            this.m_cbIfCheckSelected.RectSize = 13;
            this.m_cbIfCheckSelected.SelColor = Color.FromArgb(185, 197, 0xcf);
            this.m_cbIfCheckSelected.Selected = false;
            this.m_cbIfCheckSelected.ShowUpDown = false;
            this.m_cbIfCheckSelected.Size = new Size(0x128, 0x18);
            this.m_cbIfCheckSelected.TabIndex = 1;
            this.m_cbIfCheckSelected.Text = "#Только если галочка отмечена";
            this.m_cbIfCheckSelected.TopMargin = 3;
            this.m_cbIfCheckSelected.WordWrap = false;
            this.m_cbVarExisting.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_cbVarExisting.EditValue = "";
            this.m_cbVarExisting.HighLightColor = Color.Empty;
            this.m_cbVarExisting.Location = new Point(280, 40);
            this.m_cbVarExisting.MainColor = Color.FromArgb(152, 192, 109);
            this.m_cbVarExisting.Name = "m_cbVarExisting";
            this.m_cbVarExisting.Properties.AllowFocused = false;
            this.m_cbVarExisting.Properties.Appearance.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_cbVarExisting.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_cbVarExisting.Properties.Appearance.Options.UseBorderColor = true;
            this.m_cbVarExisting.Properties.Appearance.Options.UseFont = true;
            this.m_cbVarExisting.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.m_cbVarExisting.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_cbVarExisting.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.m_cbVarExisting.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.m_cbVarExisting.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_cbVarExisting.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.m_cbVarExisting.Properties.AutoHeight = false;
            this.m_cbVarExisting.Properties.DropDownRows = 20;
            this.m_cbVarExisting.Properties.ShowPopupShadow = false;
            this.m_cbVarExisting.Properties.Sorted = true;
            this.m_cbVarExisting.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.m_cbVarExisting.Size = new Size(0xd8, 0x13);
            this.m_cbVarExisting.TabIndex = 2;
            this.m_cbVarExisting.UseLeftDots = false;
            this.m_rbSaveCheckValue_Existing.ColorGroup = EColorGroup.cgOffice;
            this.m_rbSaveCheckValue_Existing.CyrcleColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveCheckValue_Existing.Diameter = 14;
            this.m_rbSaveCheckValue_Existing.DisabledColor = Color.LightGray;
            this.m_rbSaveCheckValue_Existing.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_rbSaveCheckValue_Existing.GrayText = "";
            this.m_rbSaveCheckValue_Existing.Location = new Point(0x30, 0xa8);
            this.m_rbSaveCheckValue_Existing.MarkColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveCheckValue_Existing.Name = "m_rbSaveCheckValue_Existing";
            this.m_rbSaveCheckValue_Existing.Size = new Size(0xe8, 0x18);
            this.m_rbSaveCheckValue_Existing.TabIndex = 0;
            this.m_rbSaveCheckValue_Existing.Text = "#В существующую переменную:";
            this.m_rbSaveCheckValue_Existing.UseColorGroup = false;
            this.m_rbSaveCheckValue_Existing.CheckedChanged += this.m_rbSaveCheckValue_Existing_CheckedChanged;
            this.m_cbSaveCheckToVar.ArrowsColor = Color.FromArgb(120, 133, 144);
            this.m_cbSaveCheckToVar.BlockCheckBoxes = false;
            this.m_cbSaveCheckToVar.CheckByRow = false;
            this.m_cbSaveCheckToVar.DisabledBackColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.m_cbSaveCheckToVar.DisabledColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.m_cbSaveCheckToVar.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_cbSaveCheckToVar.Gray = false;
            this.m_cbSaveCheckToVar.GrayColor = Color.FromArgb(0xea, 0xee, 0xf2);
            this.m_cbSaveCheckToVar.GrayText = "";
            this.m_cbSaveCheckToVar.LeftMargin = 3;
            this.m_cbSaveCheckToVar.Location = new Point(13, 0x90);
            this.m_cbSaveCheckToVar.MarkColor = Color.FromArgb(120, 133, 144);
            this.m_cbSaveCheckToVar.Name = "m_cbSaveCheckToVar";
            this.m_cbSaveCheckToVar.NotCheckedColor = Color.FromArgb(200, 200, 200);
            this.m_cbSaveCheckToVar.RectColor = Color.FromArgb(120, 133, 144);
            this.m_cbSaveCheckToVar.RectSize = 13;
            this.m_cbSaveCheckToVar.SelColor = Color.FromArgb(185, 197, 0xcf);
            this.m_cbSaveCheckToVar.Selected = false;
            this.m_cbSaveCheckToVar.ShowUpDown = false;
            this.m_cbSaveCheckToVar.Size = new Size(0x1ab, 0x18);
            this.m_cbSaveCheckToVar.TabIndex = 1;
            this.m_cbSaveCheckToVar.Text = "#Сохранить значение галочки в переменную сценария:";
            this.m_cbSaveCheckToVar.TopMargin = 3;
            this.m_cbSaveCheckToVar.WordWrap = false;
            this.m_cbSaveCheckToVar.CheckedChanged += this.m_cbSaveCheckToVar_CheckedChanged;
            this.m_rbSaveCheckValue_New.ColorGroup = EColorGroup.cgOffice;
            this.m_rbSaveCheckValue_New.CyrcleColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveCheckValue_New.Diameter = 14;
            this.m_rbSaveCheckValue_New.DisabledColor = Color.LightGray;
            this.m_rbSaveCheckValue_New.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_rbSaveCheckValue_New.GrayText = "";
            this.m_rbSaveCheckValue_New.Location = new Point(0x30, 0xc0);
            this.m_rbSaveCheckValue_New.MarkColor = Color.FromArgb(186, 74, 67);
            this.m_rbSaveCheckValue_New.Name = "m_rbSaveCheckValue_New";
            this.m_rbSaveCheckValue_New.Size = new Size(200, 0x18);
            this.m_rbSaveCheckValue_New.TabIndex = 0;
            this.m_rbSaveCheckValue_New.Text = "#В новую переменную:";
            this.m_rbSaveCheckValue_New.UseColorGroup = false;
            this.m_rbSaveCheckValue_New.CheckedChanged += this.m_rbSaveCheckValue_New_CheckedChanged;
            this.m_cbCheckVarExisting.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_cbCheckVarExisting.EditValue = "";
            this.m_cbCheckVarExisting.HighLightColor = Color.Empty;
            this.m_cbCheckVarExisting.Location = new Point(280, 0xa8);
            this.m_cbCheckVarExisting.MainColor = Color.FromArgb(152, 192, 109);
            this.m_cbCheckVarExisting.Name = "m_cbCheckVarExisting";
            this.m_cbCheckVarExisting.Properties.AllowFocused = false;
            this.m_cbCheckVarExisting.Properties.Appearance.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_cbCheckVarExisting.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_cbCheckVarExisting.Properties.Appearance.Options.UseBorderColor = true;
            this.m_cbCheckVarExisting.Properties.Appearance.Options.UseFont = true;
            this.m_cbCheckVarExisting.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.m_cbCheckVarExisting.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_cbCheckVarExisting.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.m_cbCheckVarExisting.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.m_cbCheckVarExisting.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_cbCheckVarExisting.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.m_cbCheckVarExisting.Properties.AutoHeight = false;
            this.m_cbCheckVarExisting.Properties.DropDownRows = 20;
            this.m_cbCheckVarExisting.Properties.ShowPopupShadow = false;
            this.m_cbCheckVarExisting.Properties.Sorted = true;
            this.m_cbCheckVarExisting.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.m_cbCheckVarExisting.Size = new Size(0xd8, 0x13);
            this.m_cbCheckVarExisting.TabIndex = 2;
            this.m_cbCheckVarExisting.UseLeftDots = false;
            this.m_tbNewVar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_tbNewVar.AutoSize = false;
            this.m_tbNewVar.BorderColor = Color.FromArgb(0x48, 0x5d, 110);
            this.m_tbNewVar.ColorGroup = EColorGroup.cgOffice;
            this.m_tbNewVar.EditValue = "";
            this.m_tbNewVar.Location = new Point(280, 0x40);
            this.m_tbNewVar.MainColor = Color.Empty;
            this.m_tbNewVar.Name = "m_tbNewVar";
            this.m_tbNewVar.SelectionLength = 0;
            this.m_tbNewVar.SelectionStart = 0;
            this.m_tbNewVar.Size = new Size(0xd8, 0x13);
            this.m_tbNewVar.TabIndex = 3;
            this.m_tbNewVar.UseColorGroup = false;
            this.m_tbCheckNewVar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_tbCheckNewVar.AutoSize = false;
            this.m_tbCheckNewVar.BorderColor = Color.FromArgb(152, 192, 109);
            this.m_tbCheckNewVar.ColorGroup = EColorGroup.cgOffice;
            this.m_tbCheckNewVar.EditValue = "";
            this.m_tbCheckNewVar.Location = new Point(280, 0xc0);
            this.m_tbCheckNewVar.MainColor = Color.Empty;
            this.m_tbCheckNewVar.Name = "m_tbCheckNewVar";
            this.m_tbCheckNewVar.SelectionLength = 0;
            this.m_tbCheckNewVar.SelectionStart = 0;
            this.m_tbCheckNewVar.Size = new Size(0xd8, 0x13);
            this.m_tbCheckNewVar.TabIndex = 3;
            this.m_tbCheckNewVar.UseColorGroup = false;
            this.PanelCheck.Location = new Point(0, 0x58);
            this.PanelCheck.Name = "PanelCheck";
            this.PanelCheck.Size = new Size(0x1f8, 0x90);
            this.PanelCheck.TabIndex = 4;
            this.BackColor = Color.White;
            this.Controls.Add(this.m_rbSaveCheckValue_Existing);
            this.Controls.Add(this.m_cbSaveCheckToVar);
            this.Controls.Add(this.m_rbSaveCheckValue_New);
            this.Controls.Add(this.m_cbCheckVarExisting);
            this.Controls.Add(this.m_tbCheckNewVar);
            this.Controls.Add(this.m_tbNewVar);
            this.Controls.Add(this.m_cbVarExisting);
            this.Controls.Add(this.m_cbSaveToVar);
            this.Controls.Add(this.m_rbSaveValue_Existing);
            this.Controls.Add(this.m_rbSaveValue_New);
            this.Controls.Add(this.m_cbIfCheckSelected);
            this.Controls.Add(this.PanelCheck);
            this.Name = "PropFormVariable";
            this.Size = new Size(0x20a, 0x100);
            ((System.ComponentModel.ISupportInitialize)(this.m_cbVarExisting.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_cbCheckVarExisting.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Lang.Get takes a key and a fallback text; both radio pairs use the same keys, so the two
        /// sections show identical captions.
        /// </summary>
        private void SetLanguage()
        {
            this.m_cbSaveToVar.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "lblsavevalue", "Сохранить значение в переменную сценария:");
            this.m_rbSaveValue_Existing.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "rexistingvar", "В существующую переменную:");
            this.m_rbSaveValue_New.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "rnewvar", "В новую переменную:");
            this.m_cbIfCheckSelected.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "lblifchecked", "Только если галочка отмечена");
            this.m_cbSaveCheckToVar.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "lblsavecheck", "Сохранить значение галочки в переменную сценария:");
            this.m_rbSaveCheckValue_Existing.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "rexistingvar", "В существующую переменную:");
            this.m_rbSaveCheckValue_New.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "rnewvar", "В новую переменную:");
        }

        /// <summary>
        /// Write-only; PrepareShowing reads its Variables to fill both lists.
        /// </summary>
        public CScriptHandle ScriptH
        {
            set
            {
                this.m_Script = value;
            }
        }

        /// <summary>
        /// 1 when the "new" radio is checked, otherwise 2, which includes the case where neither
        /// radio is checked.
        /// </summary>
        public int SaveValueToVarType
        {
            get
            {
                if (this.m_rbSaveValue_New.Checked)
                {
                    return 1;
                }
                return 2;
            }
        }

        /// <summary>
        /// Same 1/2 rule as SaveValueToVarType, applied to the check-state radio pair.
        /// </summary>
        public int SaveCheckValueToVarType
        {
            get
            {
                if (this.m_rbSaveCheckValue_New.Checked)
                {
                    return 1;
                }
                return 2;
            }
        }

        /// <summary>
        /// For a non-composite control the panel is brought in front of the check-related controls
        /// to cover them; for a composite one it goes behind so they show.
        /// </summary>
        public void PrepareShowing(bool bIsCompositControl)
        {
            try
            {
                if (!bIsCompositControl)
                {
                    this.PanelCheck.BringToFront();
                }
                else {
                    this.PanelCheck.SendToBack();
                }
                // The "existing" radios are ticked as the default, which unticks each "new" radio,
                // so both type getters report 2.
                this.m_rbSaveValue_Existing.Checked = true;
                this.m_rbSaveCheckValue_Existing.Checked = true;
                this.m_tbNewVar.Text = string.Empty;
                this.m_tbCheckNewVar.Text = string.Empty;
                // Clearing first keeps repeated calls from stacking duplicate entries.
                this.m_cbVarExisting.Properties.Items.Clear();
                this.m_cbVarExisting.Properties.Items.AddRange(this.m_Script.Variables);
                this.m_cbCheckVarExisting.Properties.Items.Clear();
                this.m_cbCheckVarExisting.Properties.Items.AddRange(this.m_Script.Variables);
            }
            catch (Exception exception)
            {
                // Any exception, including a null reference when ScriptH was never set, is logged
                // here and the remaining reset steps are skipped.
                galriTra.ClientStatic.Log("_FormDesigner", exception);
            }
        }

        /// <summary>
        /// Acts only when the radio becomes checked. Unticking the partner sends it a false state,
        /// which its own handler ignores, so the pair cannot bounce back and forth.
        /// </summary>
        private void m_rbSaveValue_Existing_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as lanvariaRadioBox).Checked)
            {
                m_rbSaveValue_New.Checked = false;
            }
        }

        private void m_rbSaveValue_New_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as lanvariaRadioBox).Checked)
            {
                m_rbSaveValue_Existing.Checked = false;
            }
        }

        private void m_rbSaveCheckValue_Existing_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as lanvariaRadioBox).Checked)
            {
                m_rbSaveCheckValue_New.Checked = false;
            }
        }

        private void m_rbSaveCheckValue_New_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as lanvariaRadioBox).Checked)
            {
                m_rbSaveCheckValue_Existing.Checked = false;
            }
        }

        /// <summary>
        /// Also governs the "only if checked" box, which belongs to the value section. Runs only on
        /// a change, so the enabled state follows the box from its first toggle.
        /// </summary>
        private void m_cbSaveToVar_CheckedChanged(object sender, EventArgs e)
        {
            bool isChecked = m_cbSaveToVar.Checked;
            m_cbVarExisting.Enabled = isChecked;
            m_tbNewVar.Enabled = isChecked;
            m_rbSaveValue_Existing.Enabled = isChecked;
            m_rbSaveValue_New.Enabled = isChecked;
            m_cbIfCheckSelected.Enabled = isChecked;
        }

        /// <summary>
        /// Unlike the value section, this leaves m_cbIfCheckSelected untouched.
        /// </summary>
        private void m_cbSaveCheckToVar_CheckedChanged(object sender, EventArgs e)
        {
            bool isChecked = m_cbSaveCheckToVar.Checked;
            m_cbCheckVarExisting.Enabled = isChecked;
            m_tbCheckNewVar.Enabled = isChecked;
            m_rbSaveCheckValue_Existing.Enabled = isChecked;
            m_rbSaveCheckValue_New.Enabled = isChecked;
        }
    }
}
