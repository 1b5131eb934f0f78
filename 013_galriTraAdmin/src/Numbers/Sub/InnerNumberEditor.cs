/*
 * A WinForms user control for editing one internal number plan: its number (prefix), a type chosen
 * from five, a description, a show-in-staff-panel flag, and a type-specific sub-editor shown in
 * the lower panel. Assigning NumberPlan loads the plan through RefreshData. The type combo's
 * change handler swaps in a sub-editor, creating each one on first use. ApplyChanges, run by the
 * Save button or by a caller, writes the fields back into the plan, or builds a new plan. In
 * UserOnly mode there is no button bar, and number and rule-name edits go into the plan at once
 * and are reported through UserNumberParamsChanged. ControlType is read while loading, so set it
 * before NumberPlan.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.Numbers.Sub
{
    /// <summary>
    /// Carries the edited plan to subscribers of UserNumberParamsChanged after an immediate
    /// UserOnly edit.
    /// </summary>
    public delegate void InnerNumbersListEventHandler(lanvaria.Objects.CNumberPlan NumberPlan);
    public partial class InnerNumberEditor : UserControl, IClientKeyDown
    {
        /// <summary>
        /// SetLanguage runs after InitializeComponent so its localized texts and five-item type
        /// list replace the designer's placeholders. Save is tagged 1 and Cancel 2, and
        /// ButtonBar_OnButtonPressed switches on those tags.
        /// </summary>
        public InnerNumberEditor()
        {
            InitializeComponent();
            SetLanguage();
            string s = "";
            s = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "F2", Keys.F2, 1));
            s = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "Esc", Keys.Escape, 2));

            // The field initializer has already set m_ColorGroup to BlueColor before this body
            // runs, so every control here gets the same group.
            ButtonBar.ColorGroup = m_ColorGroup;
            txeNumber.UseColorGroup = true;
            txeNumber.ColorGroup = m_ColorGroup;
            txeDescription.UseColorGroup = true;
            txeDescription.ColorGroup = m_ColorGroup;
            cbxNumberType.UseColorGroup = true;
            cbxNumberType.ColorGroup = m_ColorGroup;
            chShow.ColorGroup = m_ColorGroup;
        }

        #region Поля

        private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.BlueColor;
        /// <summary>
        /// Mode set through ControlType; RefreshData, ApplyChanges and both EditValueChanged
        /// handlers branch on it.
        /// </summary>
        EInnerNumbersControlsType m_CType;
        private static string m_LangPref = "cli.modules.admin.numbers.";

        /// <summary>
        /// False while RefreshData fills the fields, so the EditValueChanged handlers ignore those
        /// programmatic changes instead of writing them back into the plan.
        /// </summary>
        private bool m_NeedRefresh;
        /// <summary>
        /// Set by RefreshData when no plan was given; it makes ApplyChanges build a new plan
        /// instead of updating m_NumberPlan.
        /// </summary>
        private bool m_IsNewRule;

        /// <summary>
        /// Replaced by SetLanguage; UpdateDepartment treats a department text equal to this as no
        /// department.
        /// </summary>
        private string m_EmptyDepartmentText = "#Не входит ни в один отдел";//Не входит ни в какой отдел

        #endregion

        #region События

        /// <summary>
        /// Raised with a null sender when the Esc/Cancel button is pressed; nothing is written to
        /// the plan.
        /// </summary>
        public event EventHandler CancelClick;
        /// <summary>
        /// Raised only in UserOnly mode, after an edit of the number or the rule name has been
        /// written into the plan.
        /// </summary>
        public event InnerNumbersListEventHandler UserNumberParamsChanged;
        /// <summary>
        /// Raised with a null sender after ApplyChanges has written the fields, so handlers can
        /// read the result from NumberPlan.
        /// </summary>
        public event EventHandler SaveClick;

        #endregion

        #region Свойства

        /// <summary>
        /// Null starts a new number; a plan is loaded into the fields. RefreshData must run first,
        /// because its type selection creates the IVR and Fast editors that UpdateDepartment then
        /// fills.
        /// </summary>
        public CNumberPlan NumberPlan
        {
            get { return m_NumberPlan; }
            set {
                m_NumberPlan = value;
                RefreshData();
                UpdateDepartment();
            }
        }

        /// <summary>
        /// Also changes layout. RefreshData reads this value, so the UserOnly disabling of the text
        /// fields only applies if it is set before NumberPlan.
        /// </summary>
        public EInnerNumbersControlsType ControlType
        {
            get { return m_CType; }
            set
            {
                m_CType = value;
                // AllNumbers shows the type selector and the Save/Cancel bar. UserOnly (edits applied
                // at once) hides both and shrinks the top panel from 148 to 108 pixels.
                if (m_CType == EInnerNumbersControlsType.AllNumbers)
                {
                    FormatChangePanel.Top = 4;
                    ButtonBar.Visible = true;
                    lblType.Visible = true;
                    cbxNumberType.Visible = true;
                    pntTop.Height = 148;
                    FormatChangePanel.Height = 136;
                }
                else
                {
                    FormatChangePanel.Top = -4;
                    ButtonBar.Visible = false;
                    lblType.Visible = false;
                    cbxNumberType.Visible = false;
                    pntTop.Height = 108;
                    FormatChangePanel.Height = 108;
                }

            }
        }

        /// <summary>
        /// Write-only. Each item is copied into a new CGuidString in this control's own collection,
        /// and null gives an empty list. Existing IVR and Fast editors get the list now, and
        /// editors created later get it in ChangeVisibleControl. UpdateDepartment then reapplies
        /// the plan's department to them.
        /// </summary>
        public lanvaria.Objects.GuidStringItemCollection Departments
        {
            set
            {
                if (m_Departments == null)
                    m_Departments = new lanvaria.Objects.GuidStringItemCollection();
                // The collection object is reused and cleared, so the list is replaced rather than
                // appended.
                m_Departments.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        lanvaria.Objects.CGuidString department = new lanvaria.Objects.CGuidString(value[i].Id, value[i].Name);
                        m_Departments.Add(department);
                    }
                }
                if (m_CtrlFast != null)
                    m_CtrlFast.UpdateDepartments(m_Departments);
                if (m_CtrlIvr != null)
                    m_CtrlIvr.UpdateDepartments(m_Departments);
                UpdateDepartment();
            }
        }

        #endregion

        #region методы

        /// <summary>
        /// Resets every sub-editor, then fills the fields either with new-number defaults or from
        /// the first action of m_NumberPlan.
        /// </summary>
        void RefreshData()
        {
            m_NeedRefresh = false;
            // Resetting to -1 first makes the next assignment a real change even when the same
            // type was shown before, so the change handler runs ChangeVisibleControl again and
            // shows the editor.
            cbxNumberType.SelectedIndex = -1;
            txeDescription.Text = "";

            txeNumber.Enabled = true;
            txeDescription.Enabled = true;

            if (m_NumberPlan == null)
            {
                // ChangeVisibleControl for index 0 enables txeDescription, so the UserOnly
                // disabling below must come after this line.
                cbxNumberType.SelectedIndex = 0;
                m_IsNewRule = true;
                txeNumber.Text = "";
                chShow.Checked = true;
                if (m_CtrlFast != null)
                    m_CtrlFast.ClearFields();
                if (m_CtrlEmergency != null)
                    m_CtrlEmergency.ClearFields();
                if (m_CtrlSpecial != null)
                    m_CtrlSpecial.ClearFields();
                if (m_CtrlIvr != null)
                    m_CtrlIvr.ClearFields();
                // The Standard editor is reset through its records and hunt mode rather than
                // ClearFields.
                if (m_CtrlStandard != null)
                {
                    m_CtrlStandard.RuleRecords = null;
                    m_CtrlStandard.HuntMode = CRule.EMode.Default;
                }
                if (ControlType == EInnerNumbersControlsType.UserOnly)
                {
                    //Номер пользователя
                    txeNumber.Enabled = false;
                    txeDescription.Enabled = false;
                }
            }
            else
            {
                m_IsNewRule = false;
                if (m_CtrlFast != null)
                    m_CtrlFast.ClearFields();
                if (m_CtrlEmergency != null)
                    m_CtrlEmergency.ClearFields();
                if (m_CtrlSpecial != null)
                    m_CtrlSpecial.ClearFields();
                if (m_CtrlIvr != null)
                    m_CtrlIvr.ClearFields();
                if (m_CtrlStandard != null)
                {
                    m_CtrlStandard.RuleRecords = null;
                    m_CtrlStandard.HuntMode = CRule.EMode.Default;
                }
                txeNumber.Text = m_NumberPlan.Prefix;
                chShow.Checked = m_NumberPlan.Visible;
                // Only the first action is read, so a loaded plan is expected to have at least
                // one.
                CNumberAction na = m_NumberPlan.Actions[0];
                switch (na.Type)
                {
                    case EIntNumberType.Standard:
                        // The index is set before the description because ChangeVisibleControl for
                        // index 0 clears txeDescription. The sub-editors used in these cases are
                        // not null-checked; they are created by that handler.
                        cbxNumberType.SelectedIndex = 0;
                        if (na.ReactObject != null)
                        {
                            lanvaria.Objects.CRule r = na.ReactObject as lanvaria.Objects.CRule;
                            m_CtrlStandard.RuleRecords = r.RuleRec;
                            m_CtrlStandard.HuntMode = r.HuntMode;
                            // For Standard numbers the description shown is the rule name, not the
                            // plan description.
                            txeDescription.Text = r.Name;
                        }
                        break;
                    case EIntNumberType.Ivr:
                        cbxNumberType.SelectedIndex = 1;
                        m_CtrlIvr.SelectedScript = na.Address;
                        break;
                    case EIntNumberType.Fast:
                        cbxNumberType.SelectedIndex = 2;
                        m_CtrlFast.SelectedNumber = na.Address;
                        m_CtrlFast.SelectedSpecialType = na.SpecialType;
                        txeDescription.Text = m_NumberPlan.Description;
                        break;
                    case EIntNumberType.Emergency:
                        // Emergency is index 4 and Special index 3, matching the item order built
                        // in SetLanguage.
                        cbxNumberType.SelectedIndex = 4;
                        m_CtrlEmergency.SelectedNumber = na.Address;
                        txeDescription.Text = m_NumberPlan.Description;
                        break;
                    case EIntNumberType.Special:
                        cbxNumberType.SelectedIndex = 3;
                        m_CtrlSpecial.SelectedSpecialType = na.SpecialType;
                        break;
                }
            }

            // Loading is done, so UserOnly edits from here on are written into the plan.
            m_NeedRefresh = true;
        }

        /// <summary>
        /// Only Fast and IVR numbers carry a department. Their first action's ReactID is wrapped
        /// with an empty name and given to both editors, so switching between these two types keeps
        /// it. It does nothing for a null plan, a plan without actions, or any other type.
        /// </summary>
        void UpdateDepartment()
        {
            if (m_NumberPlan != null && m_NumberPlan.Actions.Count > 0)
            {
                CNumberAction na = m_NumberPlan.Actions[0];

                CGuidString guid = new CGuidString(na.ReactID, "");
                switch (na.Type)
                {
                    case EIntNumberType.Fast://быстрый, выбор по отделу
                    case EIntNumberType.Ivr://ivr
                        if (m_CtrlFast != null) m_CtrlFast.SelectedDepartment = guid;
                        if (m_CtrlIvr != null) m_CtrlIvr.SelectedDepartment = guid;
                        break;
                    default:

                        break;
                }
            }
        }

        private void cbxNumberType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangeVisibleControl();
        }

        /// <summary>
        /// Each sub-editor is created on first selection only, so its events are subscribed once
        /// and its state survives type switches. Each type also sets whether the description is
        /// editable: IVR and Special fill it from their selection events. Special and Emergency
        /// hide chShow. An index outside 0 to 4, such as -1, gives no new editor and only hides the
        /// previous one.
        /// </summary>
        private void ChangeVisibleControl()
        {
            Control prev = m_CurrentControl;
            Control newcontrol = null;
            switch (cbxNumberType.SelectedIndex)
            {
                case 0://стандартный
                    if (m_CtrlStandard == null)
                    {
                        m_CtrlStandard = new Editors.CtrlStandard();
                    }
                    newcontrol = m_CtrlStandard;
                    txeDescription.Enabled = true;
                    txeDescription.Text = "";
                    chShow.Visible = true;
                    break;
                case 1://ivr
                    if (m_CtrlIvr == null)
                    {
                        m_CtrlIvr = new Editors.CtrlIvr();
                        m_CtrlIvr.OnScriptSelected += new Lanvaria.Common.Utils.MethodInvokerString(m_CtrlIvr_OnScriptSelected);
                        m_CtrlIvr.OnDepartmentChanged += new MethodInvokerCGuidString(m_CtrlSub_OnDepartmentChanged);
                        m_CtrlIvr.UpdateDepartments(m_Departments);
                    }
                    m_CtrlIvr.UpdateOnShow();
                    // IVR and Fast both restore the shared m_CurrentSelectedDepartment, so a
                    // department picked in one editor shows in the other.
                    m_CtrlIvr.SelectDepartment(m_CurrentSelectedDepartment);
                    newcontrol = m_CtrlIvr;
                    txeDescription.Enabled = false;
                    chShow.Visible = true;
                    break;
                case 2://быстрый
                    if (m_CtrlFast == null)
                    {
                        m_CtrlFast = new Editors.CtrlFast();
                        m_CtrlFast.OnDepartmentChanged += new MethodInvokerCGuidString(m_CtrlSub_OnDepartmentChanged);
                        m_CtrlFast.UpdateDepartments(m_Departments);
                    }
                    m_CtrlFast.SelectDepartment(m_CurrentSelectedDepartment);
                    newcontrol = m_CtrlFast;
                    txeDescription.Enabled = true;
                    chShow.Visible = true;
                    break;
                case 3://служебный
                    if (m_CtrlSpecial == null)
                    {
                        m_CtrlSpecial = new Editors.CtrlSpecial();
                        m_CtrlSpecial.OnActionSelected += new Lanvaria.Common.Utils.MethodInvokerString(m_CtrlSpecial_OnActionSelected);
                    }
                    m_CtrlSpecial.UpdateOnShow();
                    newcontrol = m_CtrlSpecial;
                    txeDescription.Enabled = false;
                    chShow.Visible = false;
                    break;
                case 4://экстренный
                    if (m_CtrlEmergency == null)
                    {
                        m_CtrlEmergency = new Editors.CtrlEmergency();
                    }
                    newcontrol = m_CtrlEmergency;

                    txeDescription.Enabled = true;
                    chShow.Visible = false;
                    break;
            }

            // The new editor is docked into pnlContainer and recorded as current. Reselecting the
            // same editor does not hide it. When there is no new editor, m_CurrentControl still
            // refers to the one just hidden.
            if (newcontrol != null)
            {
                newcontrol.Dock = DockStyle.Fill;
                newcontrol.Parent = pnlContainer;
                newcontrol.Show();
                m_CurrentControl = newcontrol;
            }
            if (newcontrol != prev) if (prev != null) prev.Hide();
        }

        /// <summary>
        /// Shared handler of the IVR and Fast editors. It remembers the choice and mirrors it into
        /// both, so ApplyChanges sees the same department whichever editor is active.
        /// </summary>
        void m_CtrlSub_OnDepartmentChanged(lanvaria.Objects.CGuidString val)
        {
            m_CurrentSelectedDepartment = val;
            if (m_CtrlIvr != null)
                m_CtrlIvr.SelectDepartment(val);
            if (m_CtrlFast != null)
                m_CtrlFast.SelectDepartment(val);
        }

        /// <summary>
        /// Mirrors the chosen service action into the read-only description; an empty choice clears
        /// it.
        /// </summary>
        void m_CtrlSpecial_OnActionSelected(string sparam)
        {
            m_CurrentSelectedAction = sparam;
            if (sparam == "")
            {
                txeDescription.Text = "";
                return;
            }
            txeDescription.Text = string.Format("{0}", sparam);
        }

        /// <summary>
        /// The pressed button is disabled while it is handled and re-enabled in finally. That also
        /// happens when Save returns early because BlockAdmin_Check failed. A null tag is ignored.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            if (Tag != null)
            {
                try
                {
                    ButtonBar.ChangeButtonEnable(Tag, false);
                    switch ((int)Tag)
                    {
                        case 2:
                            if (CancelClick != null) CancelClick(null, EventArgs.Empty);
                            break;
                        case 1:
                            // When the check fails, nothing is written and SaveClick is not
                            // raised.
                            if (!ClientStatic.BlockAdmin_Check()) return;
                            // The plan is written before SaveClick is raised, so its handlers read
                            // the edited values from NumberPlan.
                            ApplyChanges();
                            if (SaveClick != null) SaveClick(null, EventArgs.Empty);
                            break;
                    }
                }
                finally
                {
                    ButtonBar.ChangeButtonEnable(Tag, true);
                }
            }
        }

        /// <summary>
        /// Shows the chosen script as the description, so a script "Menu" becomes "IVR «Menu»". An
        /// empty choice clears it.
        /// </summary>
        void m_CtrlIvr_OnScriptSelected(string sparam)
        {
            m_CurrentSelectedIvr = sparam;
            if (sparam == "")
            {
                txeDescription.Text = "";
                return;
            }
            txeDescription.Text = string.Format("IVR «{0}»", sparam);
        }

        private string m_CurrentSelectedIvr = "";
        private string m_CurrentSelectedAction = "";
        /// <summary>
        /// Last department chosen in either the IVR or the Fast editor; null until the first
        /// OnDepartmentChanged.
        /// </summary>
        private CGuidString m_CurrentSelectedDepartment = null;


        /// <summary>
        /// Sets the action's department. A selected item wins. Otherwise, non-empty text other than
        /// m_EmptyDepartmentText creates a new enabled group with a fresh Guid and uses its ID, so
        /// typing "Sales" with nothing selected saves a group named "Sales". Otherwise ReactID
        /// stays as the caller left it, which is Guid.Empty in ApplyChanges.
        /// </summary>
        void UpdateDepartment(CNumberAction na, CGuidString seldep, string text)
        {
            if (seldep != null)
            {
                na.ReactID = seldep.Id;
                return;
            }
            if (text != m_EmptyDepartmentText && text != string.Empty)
            {
                //вставить новый
                lanvaria.Objects.CGroup group = new lanvaria.Objects.CGroup();
                group.ID = System.Guid.NewGuid();
                group.Enabled = true;
                group.Name = text;
                // The group is saved at once through ClientStatic.CP, separately from the number
                // plan itself.
                ClientStatic.CP.Admin_UserGroup_Group_Save(group);
                na.ReactID = group.ID;
            }
        }

        #endregion

        /// <summary>
        /// Writes the fields into m_NumberPlan according to the selected type index, building a new
        /// plan when m_IsNewRule is set. Callers read the result through NumberPlan. Every path
        /// returns true. In UserOnly mode with no plan, nothing is written.
        /// </summary>
        public bool ApplyChanges()
        {
            if (ControlType == EInnerNumbersControlsType.UserOnly)
                if (m_NumberPlan == null) return true;
            CNumberAction na = null;
            // m_IsNewRule stays set after this branch, so each further call builds another plan
            // with new IDs until NumberPlan is assigned again.
            if (m_IsNewRule)
            {
                m_NumberPlan = new CNumberPlan();
                m_NumberPlan.ID = Guid.NewGuid();
                m_NumberPlan.Prefix = txeNumber.Text;
                m_NumberPlan.Visible = chShow.Checked;

                na = new CNumberAction();
                na.ID = Guid.NewGuid();
                na.AllowShare = true;
                m_NumberPlan.Actions.Add(na);
                // The action is linked both ways: it is in the plan's Actions list and points back
                // to the plan.
                na.NumberPlan = m_NumberPlan;
                switch (cbxNumberType.SelectedIndex)
                {
                    case 0:
                        na.Type = EIntNumberType.Standard;
                        CRule rule = new CRule();
                        rule.ID = Guid.NewGuid();
                        rule.Name = txeDescription.Text;
                        rule.RuleRec = m_CtrlStandard.RuleRecords;
                        rule.HuntMode = m_CtrlStandard.HuntMode;
                        // An empty name is built from the record captions joined with "; ", so
                        // records "Reception" and "101" give "Reception; 101". With no records the
                        // name stays empty.
                        if (rule.Name == "")
                        {
                            string st = "";
                            foreach (CRuleRecord Record in rule.RuleRec)
                            {
                                if (st == string.Empty)
                                    st = Record.Caption;
                                else
                                    st = st + "; " + Record.Caption;
                            }
                            rule.Name = st;
                        }
                        na.ReactID = rule.ID;
                        na.ReactObject = rule;
                        break;
                    case 1://ivr
                        na.Type = EIntNumberType.Ivr;
                        na.SpecialType = -1;
                        na.Address = m_CtrlIvr.SelectedScript;
                        // ReactID is cleared before UpdateDepartment, so it stays Guid.Empty when
                        // no department was chosen or typed.
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        //отдел
                        CGuidString dep = this.m_CtrlIvr.SelectedDepartment;
                        string st2 = this.m_CtrlIvr.SelectedDepartmentText;
                        UpdateDepartment(na, dep, st2);
                        break;
                    case 2:
                        // Only Fast and Emergency keep the description in the plan. Standard keeps
                        // it as the rule name, and the IVR and Special descriptions come from
                        // their selections and are not stored.
                        m_NumberPlan.Description = this.txeDescription.Text;
                        na.Type = EIntNumberType.Fast;
                        na.SpecialType = m_CtrlFast.SelectedSpecialType;
                        na.Address = m_CtrlFast.SelectedNumber;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        CGuidString dep2 = this.m_CtrlFast.SelectedDepartment;
                        string st3 = this.m_CtrlFast.SelectedDepartmentText;
                        UpdateDepartment(na, dep2, st3);
                        break;
                    case 3:
                        na.Type = EIntNumberType.Special;
                        na.SpecialType = -1;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        na.SpecialType = this.m_CtrlSpecial.SelectedSpecialType;
                        break;
                    case 4:
                        m_NumberPlan.Description = this.txeDescription.Text;
                        na.Type = EIntNumberType.Emergency;
                        na.SpecialType = 0;
                        na.Address = m_CtrlEmergency.SelectedNumber;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        break;
                }
                return true;
            }
            else
            {
                m_NumberPlan.Prefix = txeNumber.Text;
                m_NumberPlan.Visible = chShow.Checked;
                na = m_NumberPlan.Actions[0];
                switch (cbxNumberType.SelectedIndex)
                {
                    case 0:
                        na.Type = EIntNumberType.Standard;
                        // An existing CRule is reused so its ID stays the same. A new one is made
                        // only when the action had no rule, for example when it was another type
                        // before.
                        CRule rule = na.ReactObject == null ? null : na.ReactObject as CRule;
                        if (rule == null)
                        {
                            rule = new CRule();
                            rule.ID = Guid.NewGuid();
                            rule.HuntMode = CRule.EMode.Default;
                        }
                        rule.Name = this.txeDescription.Text;
                        rule.RuleRec = m_CtrlStandard.RuleRecords;
                        rule.HuntMode = m_CtrlStandard.HuntMode;
                        if (rule.Name == "")
                        {
                            string st = "";
                            foreach (CRuleRecord Record in rule.RuleRec)
                            {
                                if (st == string.Empty)
                                    st = Record.Caption;
                                else
                                    st = st + "; " + Record.Caption;
                            }
                            rule.Name = st;
                        }
                        na.ReactID = rule.ID;
                        na.ReactObject = rule;
                        break;
                    case 1://ivr
                        na.Type = EIntNumberType.Ivr;
                        na.SpecialType = -1;
                        na.Address = m_CtrlIvr.SelectedScript;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        //отдел
                        CGuidString dep = this.m_CtrlIvr.SelectedDepartment;
                        string st2 = this.m_CtrlIvr.SelectedDepartmentText;
                        UpdateDepartment(na, dep, st2);
                        break;
                    case 2:
                        m_NumberPlan.Description = this.txeDescription.Text;
                        na.Type = EIntNumberType.Fast;
                        na.SpecialType = m_CtrlFast.SelectedSpecialType;
                        na.Address = m_CtrlFast.SelectedNumber;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        CGuidString dep2 = this.m_CtrlFast.SelectedDepartment;
                        string st3 = this.m_CtrlFast.SelectedDepartmentText;
                        UpdateDepartment(na, dep2, st3);
                        break;
                    case 3:
                        na.Type = EIntNumberType.Special;
                        na.SpecialType = -1;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        na.SpecialType = this.m_CtrlSpecial.SelectedSpecialType;
                        break;
                    case 4:
                        m_NumberPlan.Description = this.txeDescription.Text;
                        na.Type = EIntNumberType.Emergency;
                        na.Address = m_CtrlEmergency.SelectedNumber;
                        na.ReactID = Guid.Empty;
                        na.ReactObject = null;
                        break;
                }

            }
            return true;
        }

        /// <summary>
        /// UserOnly mode has no Save button, so a number edit goes into the plan at once and is
        /// reported. m_NeedRefresh skips the changes made while loading.
        /// </summary>
        private void txeNumber_EditValueChanged(object sender, EventArgs e)
        {
            if (m_NumberPlan != null && ControlType == EInnerNumbersControlsType.UserOnly && m_NeedRefresh)
            {
                m_NumberPlan.Prefix = txeNumber.Text;
                if (UserNumberParamsChanged != null)
                    UserNumberParamsChanged(m_NumberPlan);
            }
        }

        /// <summary>
        /// Renames the first action's rule. When that action holds no CRule, the null reference is
        /// caught, so nothing changes and no event is raised.
        /// </summary>
        private void txeDescription_EditValueChanged(object sender, EventArgs e)
        {
            if (m_NumberPlan != null && ControlType == EInnerNumbersControlsType.UserOnly && m_NeedRefresh)
            {
                try
                {
                    (m_NumberPlan.Actions[0].ReactObject as lanvaria.Objects.CRule).Name = txeDescription.Text;
                    if (UserNumberParamsChanged != null)
                        UserNumberParamsChanged(m_NumberPlan);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Each text comes from Lang.Get under m_LangPref, with a fallback. The list replaces the
        /// designer's four items with five, and their order defines indices 0 to 4 used by
        /// RefreshData, ChangeVisibleControl and ApplyChanges, so a reorder must change all of
        /// them.
        /// </summary>
        private void SetLanguage()
        {
            m_EmptyDepartmentText = lanvaria.Objects.Lang.Get(m_LangPref + "nodepartment", "Не входит ни в один отдел");
            lblInnumber.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.intnumber", "Внутренний номер:");
            lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.type", "Тип:");
            lblDescription.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.description", "Описание:");
            chShow.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.showinpersonal", "Отображать на панели «Сотрудники»");
            lblParams.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.numberparams", "Параметры номера");
            this.cbxNumberType.Properties.Items.Clear();
            cbxNumberType.Properties.Items.AddRange(new object[]{
            lanvaria.Objects.Lang.Get(m_LangPref + "sets.numbertype.standard", "Стандартный"),
            lanvaria.Objects.Lang.Get(m_LangPref + "sets.numbertype.ivr", "Запуск IVR"),
            lanvaria.Objects.Lang.Get(m_LangPref + "sets.numbertype.fast", "Быстрый"),
            lanvaria.Objects.Lang.Get(m_LangPref + "sets.numbertype.service", "Служебный"),
            lanvaria.Objects.Lang.Get(m_LangPref + "sets.numbertype.emergency", "Экстренный")});
        }

        /// <summary>
        /// Sub-editor last shown in pnlContainer; ChangeVisibleControl hides it when another type
        /// is selected.
        /// </summary>
        Control m_CurrentControl;
        /// <summary>
        /// These sub-editors are null until their type is first selected in ChangeVisibleControl,
        /// so other methods check them for null unless that selection has just happened.
        /// </summary>
        Editors.CtrlEmergency m_CtrlEmergency;
        Editors.CtrlFast m_CtrlFast;
        Editors.CtrlHunt m_CtrlHunt;
        Editors.CtrlIvr m_CtrlIvr;
        Editors.CtrlSpecial m_CtrlSpecial;
        Editors.CtrlStandard m_CtrlStandard;
        /// <summary>
        /// The plan being edited. It is null for a new number until ApplyChanges builds one.
        /// </summary>
        CNumberPlan m_NumberPlan;
        /// <summary>
        /// This control's own copy, filled by Departments and passed to the IVR and Fast editors
        /// through UpdateDepartments.
        /// </summary>
        lanvaria.Objects.GuidStringItemCollection m_Departments;


        #region IClientKey Members

        /// <summary>
        /// Forwards key presses from the main form to the button bar, which holds the F2 and Esc
        /// shortcuts added in the constructor.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        #endregion
    }
}
