/*
 * A WinForms user control that edits one control event: its name, its type (a predefined kind or
 * an SQL query), the type-specific parameters shown in a nested CEParamPanel, and the actions to
 * take when it fires (supervisor notice, notice to chosen users, service script). Setting
 * CtrlEvent re-arms m_FirstTime, so the next ClientShow refills the user tree and script list and
 * then calls RefreshData to copy the event into the controls. Picking a type loads parameters into
 * pnlParams, and PropsCommon_SizeChanged re-stacks the lower controls below it. The Save button
 * runs ApplyChanges, which creates the event if none was given and writes the controls back into
 * it, then raises SaveClick; Cancel raises CancelClick.
 */
namespace galriTra.CallCenter.Events.Controls
{
    using galriTra;
    using galriTra.Controls;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Implements IClientControl through ClientShow/ClientHide and IClientKeyDown through
    /// KeyDownFromMainForm, which is how the host shows it and forwards keys.
    /// </summary>
    public class PropsCommon : UserControl, IClientControl, IClientKeyDown
    {
        private lanvariaButtonBar ButtonBar;
        private lanvariaComboBox2 cbxSvcScript;
        private lanvariaComboBox2 cbxType;
        private lanvariaCheckBox chkServiceScript;
        private lanvariaCheckBox chkSupervisorNotify;
        private lanvariaCheckBox chkUserNotify;
        private Container components;
        private lanvariaBevel bevel1;
        private lanvariaBevel bevel2;
        private lanvariaLabel lblCaption11;
        private lanvariaLabel lblCaption13;
        private lanvariaLabel lblHeader1;
        private lanvariaLabel lblHeader3;
        private lanvariaLabel lblParams;
        /// <summary>
        /// Backing delegate for CancelClick, combined and split by the explicit accessors below.
        /// </summary>
        private EventHandler m_Cancel;
        /// <summary>
        /// The event being edited; null means a new event, created in ApplyChanges from the chosen
        /// type.
        /// </summary>
        private lanvaria.Service.ControlEvents.CCEBase m_CtrlEvent;
        /// <summary>
        /// When true, the next ClientShow reloads the user and script lists and refreshes the
        /// controls; the CtrlEvent setter and each completed button press set it back to true.
        /// </summary>
        private bool m_FirstTime = true;
        /// <summary>
        /// Prefix joined with a suffix to form every language key this control looks up for its own
        /// texts.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.cevents.";
        private EventHandler m_Save;
        /// <summary>
        /// Created on the first type selection and reused afterwards; it stays null if no type was
        /// ever chosen, and ApplyChanges checks for that.
        /// </summary>
        private CEParamPanel pnl;
        private Panel pnlActions;
        private Panel pnlParams;
        private lanvariaTextEdit2 txtCaption;
        private lanvariaTreeSimple treeUsers;

        /// <summary>
        /// Raised with a null sender and null arguments when the Cancel button (tag 2) is pressed.
        /// </summary>
        public event EventHandler CancelClick
        {
            add
            {
                this.m_Cancel += value;
            }
            remove
            {
                this.m_Cancel -= value;
            }
        }

        /// <summary>
        /// Raised with this control as sender, only after ApplyChanges has succeeded.
        /// </summary>
        public event EventHandler SaveClick
        {
            add
            {
                this.m_Save += value;
            }
            remove
            {
                this.m_Save -= value;
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because SetLanguage and the button and colour setup
        /// below write to the controls it creates.
        /// </summary>
        public PropsCommon()
        {
            this.InitializeComponent();
            this.SetLanguage();
            string caption = "";
            // Without the save right no tag-1 button exists, so the bar offers only Cancel and
            // saving can happen only through DoSave.
            if (ClientStatic.User.RightIsSet("CCEvents_Save"))
            {
                caption = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
                // Tag 1 is the value that ButtonBar_OnButtonPressed treats as Save; tag 2 below is
                // Cancel.
                this.ButtonBar.RightButtons.Add(new ButtonProperty(caption, "F2", Keys.F2, 1));
            }
            caption = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            this.ButtonBar.RightButtons.Add(new ButtonProperty(caption, "Esc", Keys.Escape, 2));
            // The shared colour group is copied to each editor so they all match the rest of the
            // module.
            EColorGroup colorGroup = BaseEventControl.ColorGroup;
            this.ButtonBar.ColorGroup = colorGroup;
            this.txtCaption.UseColorGroup = true;
            this.txtCaption.ColorGroup = colorGroup;
            this.cbxSvcScript.UseColorGroup = true;
            this.cbxSvcScript.ColorGroup = colorGroup;
            this.cbxType.UseColorGroup = true;
            this.cbxType.ColorGroup = colorGroup;
            this.treeUsers.ColorGroup = colorGroup;
            this.chkSupervisorNotify.ColorGroup = colorGroup;
            this.chkUserNotify.ColorGroup = colorGroup;
            this.chkServiceScript.ColorGroup = colorGroup;
            lanvaria.Service.ControlEvents.ECEPredefined[] values = (lanvaria.Service.ControlEvents.ECEPredefined[])Enum.GetValues(typeof(lanvaria.Service.ControlEvents.ECEPredefined));
            if (values != null)
            {
                // BeginUpdate with EndUpdate in finally keeps the list from redrawing per item and
                // always ends the update even if an add throws.
                this.cbxType.Properties.BeginUpdate();
                try
                {
                    this.cbxType.Properties.Items.Clear();
                    for (int i = 0; i < values.Length; i++)
                    {
                        // OperatorTaskStateExceed is left out of the choices, although CE2String
                        // still has a name for it.
                        if (!values[i].Equals(lanvaria.Service.ControlEvents.ECEPredefined.OperatorTaskStateExceed))
                        {
                            this.cbxType.Properties.Items.Add(new CCtrlEventType(values[i]));
                        }
                    }
                    // The SQL query entry is added last, through the parameterless constructor.
                    this.cbxType.Properties.Items.Add(new CCtrlEventType());
                }
                finally
                {
                    this.cbxType.Properties.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Nothing to do on hide; the state stays as it is until the next show or button press.
        /// </summary>
        public void ClientHide()
        {
        }

        /// <summary>
        /// The loading is guarded by m_FirstTime, so repeated shows of the same event keep the
        /// user's unsaved edits.
        /// </summary>
        public void ClientShow()
        {
            if (this.m_FirstTime)
            {
                this.m_FirstTime = false;
                this.treeUsers.Items.Clear();
                this.treeUsers.Redraw();
                // Each tree item keeps the user's Id in Tag; RefreshData matches saved Guids
                // against it and ApplyChanges casts it back to Guid.
                foreach (lanvaria.Objects.CGuidString str in ClientStatic.CP.Info_GetAllUsersGS())
                {
                    TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                    item.Text = str.Name;
                    item.Tag = str.Id;
                    this.treeUsers.Items.Add(item);
                }
                this.treeUsers.Items.SortByName();
                this.treeUsers.Redraw();
                if (ClientStatic.CP != null)
                {
                    this.cbxSvcScript.Properties.Items.BeginUpdate();
                    try
                    {
                        this.cbxSvcScript.Properties.Items.Clear();
                        this.cbxSvcScript.Properties.Items.AddRange(ClientStatic.CP.GetServerSvcNames().ToArray());
                        // No script is preselected here; RefreshData writes the saved script name
                        // into the text when the event has one.
                        this.cbxSvcScript.SelectedIndex = -1;
                    }
                    finally
                    {
                        this.cbxSvcScript.Properties.Items.EndUpdate();
                    }
                }
                // Runs after the tree is filled, so the saved notified users can be found and
                // checked.
                this.RefreshData();
            }
        }

        /// <summary>
        /// Standard designer dispose: releases the components container when disposing, then the
        /// base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Designer layout. The texts starting with "#" are placeholders that SetLanguage
        /// overwrites, and the vertical positions of bevel2 and pnlActions set here are recomputed
        /// by PropsCommon_SizeChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblHeader1 = new lanvariaLabel();
            this.lblCaption11 = new lanvariaLabel();
            this.lblCaption13 = new lanvariaLabel();
            this.bevel1 = new lanvariaBevel();
            this.bevel2 = new lanvariaBevel();
            this.txtCaption = new lanvariaTextEdit2();
            this.ButtonBar = new lanvariaButtonBar();
            this.cbxType = new lanvariaComboBox2();
            this.pnlParams = new Panel();
            this.pnlActions = new Panel();
            this.chkSupervisorNotify = new lanvariaCheckBox();
            this.treeUsers = new lanvariaTreeSimple();
            this.lblHeader3 = new lanvariaLabel();
            this.cbxSvcScript = new lanvariaComboBox2();
            this.chkUserNotify = new lanvariaCheckBox();
            this.chkServiceScript = new lanvariaCheckBox();
            this.lblParams = new lanvariaLabel();
            this.cbxType.Properties.BeginInit();
            this.pnlActions.SuspendLayout();
            this.cbxSvcScript.Properties.BeginInit();
            base.SuspendLayout();
            this.lblHeader1.AutoSize = true;
            this.lblHeader1.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblHeader1.ForeColor = Color.Black;
            this.lblHeader1.Location = new Point(0x10, 0x10);
            this.lblHeader1.Name = "lblHeader1";
            this.lblHeader1.Size = new Size(0xdd, 0x10);
            this.lblHeader1.TabIndex = 0;
            this.lblHeader1.Text = "#Характеристики контрольного события:";
            this.lblCaption11.AutoSize = true;
            this.lblCaption11.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblCaption11.ForeColor = Color.Gray;
            this.lblCaption11.Location = new Point(0x1c, 0x2b);
            this.lblCaption11.Name = "lblCaption11";
            this.lblCaption11.Size = new Size(0x70, 0x10);
            this.lblCaption11.TabIndex = 1;
            this.lblCaption11.Text = "#Название события:";
            this.lblCaption13.AutoSize = true;
            this.lblCaption13.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblCaption13.ForeColor = Color.Gray;
            this.lblCaption13.Location = new Point(0x1c, 0x47);
            this.lblCaption13.Name = "lblCaption13";
            this.lblCaption13.Size = new Size(130, 0x10);
            this.lblCaption13.TabIndex = 1;
            this.lblCaption13.Text = "#Контрольное событие:";
            this.bevel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.bevel1.BevelType = EBevelType.HorizontalLine;
            this.bevel1.LineColor = Color.Black;
            this.bevel1.LineDashStyle = DashStyle.Dot;
            this.bevel1.LineMargin = 0;
            this.bevel1.Location = new Point(0x10, 0x68);
            this.bevel1.Name = "bevel1";
            this.bevel1.Size = new Size(608, 4);
            this.bevel1.TabIndex = 2;
            this.bevel1.Text = "lanvariaBevel1";
            this.bevel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.bevel2.BevelType = EBevelType.HorizontalLine;
            this.bevel2.LineColor = Color.Black;
            this.bevel2.LineDashStyle = DashStyle.Dot;
            this.bevel2.LineMargin = 0;
            this.bevel2.Location = new Point(0x10, 0xe8);
            this.bevel2.Name = "bevel2";
            this.bevel2.Size = new Size(608, 4);
            this.bevel2.TabIndex = 2;
            this.bevel2.Text = "lanvariaBevel1";
            this.txtCaption.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtCaption.AutoSize = false;
            this.txtCaption.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.txtCaption.ColorGroup = EColorGroup.Black;
            this.txtCaption.EditValue = "";
            this.txtCaption.Location = new Point(0xf8, 40);
            this.txtCaption.MainColor = Color.Empty;
            this.txtCaption.Name = "txtCaption";
            this.txtCaption.SelectionLength = 0;
            this.txtCaption.SelectionStart = 0;
            this.txtCaption.Size = new Size(0x178, 0x13);
            this.txtCaption.TabIndex = 3;
            this.txtCaption.UseColorGroup = false;
            this.ButtonBar.BackColor = Color.White;
            this.ButtonBar.ButtonHeight = 0x18;
            this.ButtonBar.ColorGroup = EColorGroup.Black;
            this.ButtonBar.Dock = DockStyle.Bottom;
            this.ButtonBar.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.ButtonBar.Location = new Point(0, 0x1cd);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.ButtonBar.Size = new Size(640, 0x3b);
            this.ButtonBar.TabIndex = 8;
            this.ButtonBar.OnButtonPressed += new ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            this.cbxType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxType.EditValue = "";
            this.cbxType.HighLightColor = Color.FromArgb(0xcc, 0xdf, 0xb7);
            this.cbxType.Location = new Point(0xf8, 0x44);
            this.cbxType.MainColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxType.Name = "cbxType";
            this.cbxType.Properties.AllowFocused = false;
            this.cbxType.Properties.Appearance.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxType.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxType.Properties.Appearance.Options.UseFont = true;
            this.cbxType.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxType.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxType.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxType.Properties.AutoHeight = false;
            this.cbxType.Properties.DropDownRows = 20;
            this.cbxType.Properties.ShowPopupShadow = false;
            this.cbxType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbxType.Size = new Size(0x178, 0x13);
            this.cbxType.TabIndex = 10;
            this.cbxType.UseLeftDots = false;
            this.cbxType.SelectedIndexChanged += new EventHandler(this.cbxType_SelectedIndexChanged);
            this.pnlParams.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlParams.Location = new Point(0, 0x90);
            this.pnlParams.Name = "pnlParams";
            this.pnlParams.Size = new Size(640, 0x58);
            this.pnlParams.TabIndex = 12;
            //
            //pnlActions
            //
            this.pnlActions.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            this.pnlActions.Controls.Add(this.chkSupervisorNotify);
            this.pnlActions.Controls.Add(this.treeUsers);
            this.pnlActions.Controls.Add(this.lblHeader3);
            this.pnlActions.Controls.Add(this.cbxSvcScript);
            this.pnlActions.Controls.Add(this.chkUserNotify);
            this.pnlActions.Controls.Add(this.chkServiceScript);
            this.pnlActions.Location = new Point(0, 0xf8);
            this.pnlActions.Name = "pnlActions";
            this.pnlActions.Size = new Size(640, 0xd0);
            this.pnlActions.TabIndex = 13;
            this.chkSupervisorNotify.ArrowsColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkSupervisorNotify.BlockCheckBoxes = false;
            this.chkSupervisorNotify.CheckByRow = false;
            this.chkSupervisorNotify.DisabledBackColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.chkSupervisorNotify.DisabledColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.chkSupervisorNotify.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.chkSupervisorNotify.ForeColor = Color.Gray;
            this.chkSupervisorNotify.Gray = false;
            this.chkSupervisorNotify.GrayColor = Color.FromArgb(0xea, 0xee, 0xf2);
            this.chkSupervisorNotify.GrayText = "";
            this.chkSupervisorNotify.LeftMargin = 3;
            this.chkSupervisorNotify.Location = new Point(28, 0x21);
            this.chkSupervisorNotify.MarkColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkSupervisorNotify.Name = "chkSupervisorNotify";
            this.chkSupervisorNotify.NotCheckedColor = Color.FromArgb(200, 200, 200);
            this.chkSupervisorNotify.RectColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkSupervisorNotify.RectSize = 13;
            this.chkSupervisorNotify.SelColor = Color.FromArgb(0xb9, 0xc5, 0xcf);
            this.chkSupervisorNotify.Selected = false;
            this.chkSupervisorNotify.ShowUpDown = false;
            this.chkSupervisorNotify.Size = new Size(0x158, 0x18);
            this.chkSupervisorNotify.TabIndex = 0x11;
            this.chkSupervisorNotify.Text = "#Уведомление супервизорам соответствующей задачи";
            this.chkSupervisorNotify.TopMargin = 3;
            this.chkSupervisorNotify.WordWrap = false;
            this.treeUsers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.treeUsers.AutoCheckParent = false;
            this.treeUsers.BackColor = Color.White;
            this.treeUsers.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.treeUsers.ColorGroup = EColorGroup.Black;
            this.treeUsers.DrawCheckBoxes = true;
            this.treeUsers.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.treeUsers.GrayColor = Color.FromArgb(220, 230, 220);
            this.treeUsers.ItemHeight = 20;
            this.treeUsers.Location = new Point(0xf8, 90);
            this.treeUsers.MainColor = Color.Empty;
            this.treeUsers.MultiSelect = false;
            this.treeUsers.Name = "treeUsers";
            this.treeUsers.ScrollArrowsColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.treeUsers.ScrollColor = Color.FromArgb(230, 0xed, 0xd9);
            this.treeUsers.SelColor = Color.FromArgb(0xf5, 0xf7, 0xec);
            this.treeUsers.Size = new Size(0x178, 110);
            this.treeUsers.TabIndex = 14;
            this.treeUsers.UniqueStepSize = 0x18;
            this.treeUsers.UseUniqueStepSize = false;
            this.lblHeader3.AutoSize = true;
            this.lblHeader3.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblHeader3.ForeColor = Color.Black;
            this.lblHeader3.Location = new Point(0x10, 6);
            this.lblHeader3.Name = "lblHeader3";
            this.lblHeader3.Size = new Size(0xd4, 0x10);
            this.lblHeader3.TabIndex = 12;
            this.lblHeader3.Text = "#Действие при срабатывании события:";
            this.cbxSvcScript.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxSvcScript.EditValue = "";
            this.cbxSvcScript.HighLightColor = Color.FromArgb(0xcc, 0xdf, 0xb7);
            this.cbxSvcScript.Location = new Point(0xf8, 0x3a);
            this.cbxSvcScript.MainColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxSvcScript.Name = "cbxSvcScript";
            this.cbxSvcScript.Properties.AllowFocused = false;
            this.cbxSvcScript.Properties.Appearance.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxSvcScript.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxSvcScript.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxSvcScript.Properties.Appearance.Options.UseFont = true;
            this.cbxSvcScript.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxSvcScript.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxSvcScript.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxSvcScript.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxSvcScript.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0x98, 0xc0, 0x6d);
            this.cbxSvcScript.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxSvcScript.Properties.AutoHeight = false;
            this.cbxSvcScript.Properties.DropDownRows = 20;
            this.cbxSvcScript.Properties.ShowPopupShadow = false;
            this.cbxSvcScript.Size = new Size(0x178, 0x13);
            this.cbxSvcScript.TabIndex = 13;
            this.cbxSvcScript.UseLeftDots = false;
            this.chkUserNotify.ArrowsColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkUserNotify.BlockCheckBoxes = false;
            this.chkUserNotify.CheckByRow = false;
            this.chkUserNotify.DisabledBackColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.chkUserNotify.DisabledColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.chkUserNotify.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.chkUserNotify.ForeColor = Color.Gray;
            this.chkUserNotify.Gray = false;
            this.chkUserNotify.GrayColor = Color.FromArgb(0xea, 0xee, 0xf2);
            this.chkUserNotify.GrayText = "";
            this.chkUserNotify.LeftMargin = 3;
            this.chkUserNotify.Location = new Point(0x1c, 0x59);
            this.chkUserNotify.MarkColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkUserNotify.Name = "chkUserNotify";
            this.chkUserNotify.NotCheckedColor = Color.FromArgb(200, 200, 200);
            this.chkUserNotify.RectColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkUserNotify.RectSize = 13;
            this.chkUserNotify.SelColor = Color.FromArgb(0xb9, 0xc5, 0xcf);
            this.chkUserNotify.Selected = false;
            this.chkUserNotify.ShowUpDown = false;
            this.chkUserNotify.Size = new Size(0xc0, 0x18);
            this.chkUserNotify.TabIndex = 0x10;
            this.chkUserNotify.Text = "#Уведомление пользователям:";
            this.chkUserNotify.TopMargin = 3;
            this.chkUserNotify.WordWrap = false;
            this.chkUserNotify.CheckedChanged += new EventHandler(this.chkUserNotify_CheckedChanged);
            this.chkServiceScript.ArrowsColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkServiceScript.BlockCheckBoxes = false;
            this.chkServiceScript.CheckByRow = false;
            this.chkServiceScript.DisabledBackColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.chkServiceScript.DisabledColor = Color.FromArgb(0xf8, 0xf9, 250);
            this.chkServiceScript.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.chkServiceScript.ForeColor = Color.Gray;
            this.chkServiceScript.Gray = false;
            this.chkServiceScript.GrayColor = Color.FromArgb(0xea, 0xee, 0xf2);
            this.chkServiceScript.GrayText = "";
            this.chkServiceScript.LeftMargin = 3;
            this.chkServiceScript.Location = new Point(0x1c, 0x3d);
            this.chkServiceScript.MarkColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkServiceScript.Name = "chkServiceScript";
            this.chkServiceScript.NotCheckedColor = Color.FromArgb(200, 200, 200);
            this.chkServiceScript.RectColor = Color.FromArgb(120, 0x85, 0x90);
            this.chkServiceScript.RectSize = 13;
            this.chkServiceScript.SelColor = Color.FromArgb(0xb9, 0xc5, 0xcf);
            this.chkServiceScript.Selected = false;
            this.chkServiceScript.ShowUpDown = false;
            this.chkServiceScript.Size = new Size(0x9c, 0x18);
            this.chkServiceScript.TabIndex = 15;
            this.chkServiceScript.Text = "#Служебный сценарий:";
            this.chkServiceScript.TopMargin = 3;
            this.chkServiceScript.WordWrap = false;
            this.chkServiceScript.CheckedChanged += new EventHandler(this.chkServiceScript_CheckedChanged);
            this.lblParams.AutoSize = true;
            this.lblParams.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblParams.ForeColor = Color.Black;
            this.lblParams.Location = new Point(0x10, 120);
            this.lblParams.Name = "lblParams";
            this.lblParams.Size = new Size(0xc5, 0x10);
            this.lblParams.TabIndex = 14;
            this.lblParams.Text = "#Параметры контрольного события:";
            this.BackColor = Color.White;
            base.Controls.Add(this.lblParams);
            base.Controls.Add(this.pnlActions);
            base.Controls.Add(this.pnlParams);
            base.Controls.Add(this.cbxType);
            base.Controls.Add(this.ButtonBar);
            base.Controls.Add(this.txtCaption);
            base.Controls.Add(this.bevel1);
            base.Controls.Add(this.lblCaption11);
            base.Controls.Add(this.lblHeader1);
            base.Controls.Add(this.lblCaption13);
            base.Controls.Add(this.bevel2);
            base.Name = "PropsCommon";
            base.Size = new Size(640, 520);
            base.SizeChanged += new EventHandler(this.PropsCommon_SizeChanged);
            this.cbxType.Properties.EndInit();
            this.pnlActions.ResumeLayout(false);
            this.cbxSvcScript.Properties.EndInit();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Returns false when nothing is selected and true only when the selected entry is the SQL
        /// query kind.
        /// </summary>
        public bool IsSQLControlEvent()
        {
            if (this.cbxType.SelectedIndex < 0)
            {
                return false;
            }
            CCtrlEventType type = this.cbxType.Properties.Items[this.cbxType.SelectedIndex] as CCtrlEventType;
            return (type.ControlEventType == lanvaria.Service.ControlEvents.EControlEventType.SQLScript);
        }

        /// <summary>
        /// Passes keys from the main form to the button bar, so F2 and Esc work while focus is
        /// elsewhere.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            this.ButtonBar.KeyDownFromMainForm(e);
        }

        /// <summary>
        /// Writes the controls into the event without raising SaveClick or re-arming m_FirstTime;
        /// the success result of ApplyChanges is dropped.
        /// </summary>
        public void DoSave()
        {
            ApplyChanges();
        }

        /// <summary>
        /// Each text is looked up under m_LangPref plus a suffix, falling back to the given default
        /// text.
        /// </summary>
        private void SetLanguage()
        {
            this.lblHeader1.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.propinfo", "Характеристики контрольного события:");
            this.lblCaption11.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.eventname", "Название события:");
            this.lblCaption13.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.eventtype", "Контрольное событие:");
            this.chkSupervisorNotify.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.supervisornotify", "Уведомление супервизорам соответствующей задачи");
            this.lblHeader3.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.action", "Действие при срабатывании события:");
            this.chkUserNotify.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.usernotify", "Уведомление пользователям:");
            this.chkServiceScript.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.svcscript", "Служебный сценарий:");
            this.lblParams.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.eventparams", "Параметры контрольного события:");
        }

        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Tag is the integer passed to ButtonProperty in the constructor: 1 for Save, 2 for
            // Cancel.
            switch (((int)Tag))
            {
                case 1:
                    // If no type was chosen for a new event, the warning is shown and the method
                    // returns before m_FirstTime is reset, keeping the form as it is.
                    if (!this.ApplyChanges())
                    {
                        return;
                    }
                    if (this.m_Save != null)
                    {
                        this.m_Save(this, null);
                    }
                    break;

                case 2:
                    if (this.m_Cancel != null)
                    {
                        this.m_Cancel(null, null);
                    }
                    break;
            }
            // After Save or Cancel the next ClientShow reloads everything, so a reused control
            // does not show stale edits.
            this.m_FirstTime = true;
        }

        /// <summary>
        /// Stacks bevel2 8 px under the params panel, the actions panel 16 px under bevel2, and
        /// stretches it down to the button bar. Example at the designer size: pnlParams at 144 with
        /// height 16 ends at 160, so bevel2 goes to 168 and pnlActions to 184; with the 59 px bar
        /// docked at the bottom of 520, its top is 461 and pnlActions gets 277 px.
        /// </summary>
        private void PropsCommon_SizeChanged(object sender, EventArgs e)
        {
            // Skipped while the control has no height, when the subtraction below would give a
            // meaningless size.
            if (base.Height > 0)
            {
                base.SuspendLayout();
                try
                {
                    this.bevel2.Top = this.pnlParams.Bottom + 8;
                    this.pnlActions.Top = this.bevel2.Top + 0x10;
                    this.pnlActions.Height = this.ButtonBar.Top - this.pnlActions.Top;
                }
                finally
                {
                    base.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Loads the parameter panel for the chosen type. When editing, the existing event supplies
        /// the values; for a new event a temporary event of the chosen kind is built only to load
        /// default parameters and is not kept.
        /// </summary>
        private void cbxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbxType.SelectedIndex < 0)
            {
                return;
            }

            lanvaria.Service.ControlEvents.CCEBase cEBase = this.m_CtrlEvent;
            if (cEBase == null)
            {
                CCtrlEventType type = this.cbxType.Properties.Items[this.cbxType.SelectedIndex] as CCtrlEventType;

                if (type.ControlEventType == lanvaria.Service.ControlEvents.EControlEventType.Predefined)
                {
                    cEBase = lanvaria.Service.ControlEvents.CCEBase.CreateCEObject(lanvaria.Service.ControlEvents.EControlEventType.Predefined, (int)type.Predefined);
                }
                else
                {
                    if (type.ControlEventType != lanvaria.Service.ControlEvents.EControlEventType.SQLScript)
                    {
                        // A type that is neither predefined nor SQL leaves the parameter panel
                        // unchanged.
                        return;
                    }
                    cEBase = new lanvaria.Service.ControlEvents.CCESQL();
                }
            }
            if (this.pnl == null)
            {
                this.pnl = new CEParamPanel();
            }
            // LoadParams returns the height the parameters need, and pnlParams takes that height
            // before the lower controls are re-stacked.
            this.pnlParams.Height = this.pnl.LoadParams(cEBase);
            this.pnl.Dock = DockStyle.Fill;
            this.pnl.Parent = this.pnlParams;
            // Called directly, because changing pnlParams height does not raise this control's
            // SizeChanged.
            this.PropsCommon_SizeChanged(null, null);
        }

        /// <summary>
        /// The user list is usable only while user notification is checked.
        /// </summary>
        private void chkUserNotify_CheckedChanged(object sender, EventArgs e)
        {
            this.treeUsers.Enabled = this.chkUserNotify.Checked;
        }

        /// <summary>
        /// The script choice is usable only while the service script is checked.
        /// </summary>
        private void chkServiceScript_CheckedChanged(object sender, EventArgs e)
        {
            this.cbxSvcScript.Enabled = this.chkServiceScript.Checked;
        }

        /// <summary>
        /// First resets every control to the state for a new event, then, if an event is set,
        /// copies its name, type, action flags, script and notified users into them.
        /// </summary>
        private void RefreshData()
        {
            this.txtCaption.Text = "";
            this.cbxType.SelectedIndex = -1;
            this.chkSupervisorNotify.Checked = false;
            this.chkUserNotify.Checked = false;
            this.treeUsers.Enabled = false;
            this.chkServiceScript.Checked = false;
            this.cbxSvcScript.Enabled = false;
            this.cbxType.Enabled = true;
            // Parameter area collapses to 16 px until a type loads its panel.
            this.pnlParams.Height = 0x10;
            if (this.m_CtrlEvent == null)
            {
                // For a new event the old parameter panel is detached; pnl is still kept and
                // attached again on the next type selection.
                this.pnlParams.Controls.Clear();
                this.PropsCommon_SizeChanged(null, null);
            }
            else
            {
                this.txtCaption.Text = this.m_CtrlEvent.Name;
                if (this.m_CtrlEvent.SrcType == lanvaria.Service.ControlEvents.EControlEventType.Predefined)
                {
                    // A fresh CCtrlEventType is built here and can match the list entry through
                    // the Equals override, which compares the kind and predefined value.
                    this.cbxType.SelectedItem = new CCtrlEventType((lanvaria.Service.ControlEvents.ECEPredefined)this.m_CtrlEvent.Type2);
                }
                else if (this.m_CtrlEvent.SrcType == lanvaria.Service.ControlEvents.EControlEventType.SQLScript)
                {
                    this.cbxType.SelectedItem = new CCtrlEventType();
                }
                // The type of an existing event cannot be changed, only its name, parameters and
                // actions.
                this.cbxType.Enabled = false;
                // Each action is a bit in ActionType; a non-zero result of the mask means that
                // action is on.
                this.chkSupervisorNotify.Checked = (this.m_CtrlEvent.ActionType & lanvaria.Service.ControlEvents.EControlEventActionType.SupervisorNotify) > 
                    lanvaria.Service.ControlEvents.EControlEventActionType.None;
                this.chkServiceScript.Checked = (this.m_CtrlEvent.ActionType & lanvaria.Service.ControlEvents.EControlEventActionType.Service) > 
                    lanvaria.Service.ControlEvents.EControlEventActionType.None;
                if (this.chkServiceScript.Checked)
                {
                    this.cbxSvcScript.Text = this.m_CtrlEvent.ActionServiceScript;
                }
                this.chkUserNotify.Checked = (this.m_CtrlEvent.ActionType & lanvaria.Service.ControlEvents.EControlEventActionType.UserNotify) > 
                    lanvaria.Service.ControlEvents.EControlEventActionType.None;
                if (this.chkUserNotify.Checked)
                {
                    // For each saved Guid the first tree item with an equal Tag is checked; Guids
                    // of users not in the tree are skipped.
                    foreach (Guid guid in this.m_CtrlEvent.NotifiedObjects)
                    {
                        foreach (TreeSimpleItemInfo info in this.treeUsers.Items)
                        {
                            if (info.Tag.Equals(guid))
                            {
                                info.Checked = true;
                                break;
                            }
                        }
                    }
                    this.treeUsers.Redraw();
                }
            }
        }

        /// <summary>
        /// Returns false only when there is no event and no type is selected; otherwise it updates
        /// m_CtrlEvent in place and returns true.
        /// </summary>
        private bool ApplyChanges()
        {
            if (this.m_CtrlEvent == null)
            {
                int selectedIndex = this.cbxType.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    CCtrlEventType type = this.cbxType.Properties.Items[selectedIndex] as CCtrlEventType;
                    if (type.ControlEventType == lanvaria.Service.ControlEvents.EControlEventType.Predefined)
                    {
                        this.m_CtrlEvent = lanvaria.Service.ControlEvents.CCEBase.CreateCEObject(lanvaria.Service.ControlEvents.EControlEventType.Predefined, (int)type.Predefined);
                        // A new event gets a fresh Guid here, so it is distinct from any stored
                        // one.
                        this.m_CtrlEvent.Id = Guid.NewGuid();
                    }
                    else if (type.ControlEventType == lanvaria.Service.ControlEvents.EControlEventType.SQLScript)
                    {
                        this.m_CtrlEvent = new lanvaria.Service.ControlEvents.CCESQL();
                        this.m_CtrlEvent.Id = Guid.NewGuid();
                    }
                }
                else
                {
                    string msg = "Не выбран тип контрольного события";
                    msg = lanvaria.Objects.Lang.Get(this.m_LangPref + "notify.typenotselected", msg);
                    ClientStatic.Notify.ShowWarning(msg);
                    return false;
                }
            }
            this.m_CtrlEvent.Name = this.txtCaption.Text;
            // ActionType is rebuilt from the checkboxes on every save. Example: supervisor and
            // user notice checked, script unchecked gives SupervisorNotify | UserNotify.
            this.m_CtrlEvent.ActionType = lanvaria.Service.ControlEvents.EControlEventActionType.None;
            if (this.chkSupervisorNotify.Checked)
            {
                this.m_CtrlEvent.ActionType |= lanvaria.Service.ControlEvents.EControlEventActionType.SupervisorNotify;
            }
            // Cleared first so an unchecked script leaves no stale name behind.
            this.m_CtrlEvent.ActionServiceScript = "";
            if (this.chkServiceScript.Checked)
            {
                this.m_CtrlEvent.ActionType |= lanvaria.Service.ControlEvents.EControlEventActionType.Service;
                this.m_CtrlEvent.ActionServiceScript = this.cbxSvcScript.Text;
            }
            // The list is rebuilt from the tree, so unchecking a user removes them; it stays empty
            // when user notice is off.
            this.m_CtrlEvent.NotifiedObjects.Clear();
            if (this.chkUserNotify.Checked)
            {
                this.m_CtrlEvent.ActionType |= lanvaria.Service.ControlEvents.EControlEventActionType.UserNotify;
                foreach (TreeSimpleItemInfo info in this.treeUsers.Items)
                {
                    if (info.Checked)
                    {
                        this.m_CtrlEvent.NotifiedObjects.Add((Guid)((System.Guid)info.Tag));
                    }
                }
            }
            if (this.pnl != null)
            {
                // The panel writes its type-specific parameter values into the event; without a
                // panel the event keeps its current parameters.
                this.pnl.SaveParams(this.m_CtrlEvent);
            }
            return true;
        }

        /// <summary>
        /// The getter returns the same object ApplyChanges updates in place; the setter re-arms
        /// m_FirstTime so the next ClientShow shows the new value.
        /// </summary>
        public lanvaria.Service.ControlEvents.CCEBase CtrlEvent
        {
            get
            {
                return this.m_CtrlEvent;
            }
            set
            {
                this.m_CtrlEvent = value;
                this.m_FirstTime = true;
            }
        }

        /// <summary>
        /// An item in the type list: either a predefined event kind or the SQL query kind, with its
        /// display name worked out once in the constructor.
        /// </summary>
        internal class CCtrlEventType
        {
            private lanvaria.Service.ControlEvents.ECEPredefined m_CtrlEventType;
            private lanvaria.Service.ControlEvents.EControlEventType m_CEType;
            /// <summary>
            /// The text the combo box shows, returned by ToString.
            /// </summary>
            private string m_Name = "";

            public CCtrlEventType(lanvaria.Service.ControlEvents.ECEPredefined ctrlEvent)
            {
                this.m_CEType = lanvaria.Service.ControlEvents.EControlEventType.Predefined;
                this.m_CtrlEventType = ctrlEvent;
                this.m_Name = this.CE2String(this.m_CtrlEventType);
            }

            /// <summary>
            /// The SQL query item; m_CtrlEventType keeps its default value, so all SQL items
            /// compare equal.
            /// </summary>
            public CCtrlEventType()
            {
                this.m_CEType = lanvaria.Service.ControlEvents.EControlEventType.SQLScript;
                this.m_Name = lanvaria.Objects.Lang.Get("cli.modules.cc.cevents.ceprops.ccesql.typename", "SQL-запрос");
            }

            /// <summary>
            /// Maps each predefined kind to a localized name under its own key; a value with no
            /// case gives an empty name.
            /// </summary>
            private string CE2String(lanvaria.Service.ControlEvents.ECEPredefined cePredefined)
            {
                string text = "cli.modules.cc.cevents.ceprops.";
                lanvaria.Service.ControlEvents.ECEPredefined predefined = cePredefined;
                switch (predefined)
                {
                    case lanvaria.Service.ControlEvents.ECEPredefined.MaxTMLTimeExceed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_MaxTMLTimeExceed.typename", "Превышение времени обработки звонка в задаче");

                    case lanvaria.Service.ControlEvents.ECEPredefined.CallMissed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_CallMissed.typename", "Пропуск оператором входящего вызова");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorTaskStateExceed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorTaskStateExceed.typename", "OperatorTaskStateExceed");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorPredialingStateExceed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorTaskStateExceed.typename_pred", "Превышение допустимого времени предвызывной обработки");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorCallbackStateExceed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorTaskStateExceed.typename_back", "Превышение допустимого времени обратного вызова");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorPostcallingStateExceed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorTaskStateExceed.typename_post", "Превышение допустимого времени поствызывной обработки");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorLunchExceed:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorLunchExceed.typename", "Превышение допустимого времени в статусе перерыва");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorExit:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorExit.typename", "Выход оператора из call-центра или системы в рабочее время");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorCallNotTask:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorCallNotTask.typename", "Звонок от/к оператору вне задачи");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorFirstHangoff:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorFirstHangoff.typename", "Оператор первым положил трубку");

                    case lanvaria.Service.ControlEvents.ECEPredefined.OperatorSkipCall:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_OperatorSkipCall.typename", "Оператор выбрал пропуск вызова по запросу исходящей задачи");

                    case lanvaria.Service.ControlEvents.ECEPredefined.TaskActiveOperatorsLess:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_TaskActiveOperatorsLess.typename", "Число активных операторов задачи менее установленного");

                    case lanvaria.Service.ControlEvents.ECEPredefined.TaskActiveOperatorsLessPerc:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_TaskActiveOperatorsLessPerc.typename", "Число активных операторов задачи менее определенного расписанием (в процентах)");

                    case lanvaria.Service.ControlEvents.ECEPredefined.TaskQueueCountMore:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_TaskQueueCountMore.typename", "Число абонентов в очереди задачи более установленного");

                    case lanvaria.Service.ControlEvents.ECEPredefined.TaskQueueTimeSecMore:
                        return lanvaria.Objects.Lang.Get(text + "CCEPredefined_TaskQueueTimeSecMore.typename", "Максимальное время ожидания абонента в очереди задачи более установленного");
                }
                return "";
            }

            /// <summary>
            /// Two items are equal when both the kind and the predefined value match, so a newly
            /// built item can stand for one already in the list.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is CCtrlEventType)
                {
                    CCtrlEventType type = obj as CCtrlEventType;
                    return (this.m_CEType.Equals(type.m_CEType) && this.m_CtrlEventType.Equals(type.m_CtrlEventType));
                }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Used by the combo box as the item's display text.
            /// </summary>
            public override string ToString()
            {
                return this.m_Name;
            }

            public lanvaria.Service.ControlEvents.EControlEventType ControlEventType
            {
                get
                {
                    return this.m_CEType;
                }
            }

            /// <summary>
            /// Holds a real value only for items built from a predefined kind; callers check
            /// ControlEventType first.
            /// </summary>
            public lanvaria.Service.ControlEvents.ECEPredefined Predefined
            {
                get
                {
                    return this.m_CtrlEventType;
                }
            }
        }
    }
}
