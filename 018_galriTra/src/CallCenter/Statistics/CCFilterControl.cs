/*
 * Builds a two-column Windows Forms editor from the items of a CCubeReportFilter and writes the
 * edited values back into those items. Assigning ReportFilter runs BuildFilter, which creates or
 * reuses one editor per item according to its FilterType, labels it, and places the first half of
 * the rows in the left panel and the rest in the right. The Show button, or ApplyFilter, runs
 * btnShow_Click, which walks the items in the same order, reads each editor into FilterElement and
 * then raises ShowButtonClick. Both passes depend on m_FilterControls holding one editor per item
 * except Stop items, because a Start/Stop pair shares one editor through a stack.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlTypes;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Statistics
{
    /// <summary>
    /// The constructor loads the lookup lists for operators, tasks, projects, operator states and
    /// task results once. Tagged combos reload their list just before they drop down. Editors
    /// removed by a rebuild go into a cache and are reused by type.
    /// </summary>
    public class CCFilterControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Prefix joined with a key suffix to form the localization keys passed to Lang.Get, for
        /// example m_LangPref + "tasknotselected1".
        /// </summary>
        private string m_LangPref = "cli.modules.cc.stat.";

        /// <summary>
        /// Disposed together with the control when it is not null.
        /// </summary>
        private System.ComponentModel.Container components;

        #region панели и визуал
        /// <summary>
        /// pnlL1 and pnlL2 are 2-pixel separator strips anchored to the right edge of pnlLeft and
        /// pnlRight. BuildFilter keeps them because it removes only non-Panel children, and it sets
        /// their height to the control height minus 10.
        /// </summary>
        private System.Windows.Forms.Panel pnlL2;
        private System.Windows.Forms.Panel pnlL1;
        /// <summary>
        /// pnlLeft holds the first half of the filter rows and pnlRight the rest. OnResize gives
        /// both panels the same width.
        /// </summary>
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel pnlRight;
        /// <summary>
        /// Clicking this button reads every editor back into its filter item and then raises
        /// ShowButtonClick.
        /// </summary>
        private galriTra.Controls.lanvariaButton btnShow;
        /// <summary>
        /// The filter being edited. BuildFilter reads its items, and btnShow_Click writes
        /// FilterElement values back into the same item objects.
        /// </summary>
        private CCubeReportFilter m_ReportFilter;
        /// <summary>
        /// Editors in display order, one per item except DateTimeStop and TimeStop, which reuse
        /// their Start's editor. btnShow_Click walks this list by index alongside the items, so the
        /// two must stay in step.
        /// </summary>
        ArrayList m_FilterControls = new ArrayList();
        /// <summary>
        /// Editors detached from the panels by a rebuild. GetControl takes the first one of exactly
        /// the requested type before creating a new one. Labels are never cached; they are
        /// disposed.
        /// </summary>
        ArrayList m_ControlCache = new ArrayList();
        /// <summary>
        /// Index into the ClientColors arrays. SetColors uses it, and so does BuildFilter for newly
        /// configured editors. It stays Yellow until ColorGroup is set.
        /// </summary>
        galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Yellow;
        #endregion

        /// <summary>
        /// Lookup collections of CDateTimeGuidStringIntFloat fetched from ClientStatic.CP. tasks,
        /// operators and projects are keyed by GuidParam; operatorStates and taskResults are
        /// matched by IntParam. All stay null when LoadFilterData returns early.
        /// </summary>
        ArrayList tasks;
        ArrayList operators;
        ArrayList projects;
        ArrayList operatorStates;
        ArrayList taskResults;
        /// <summary>
        /// X position of the editor column. BuildFilter sets it to the padded label width plus 16,
        /// and ControlLeftMargin exposes it.
        /// </summary>
        int m_LeftMargin;
        /// <summary>
        /// A single delegate instance for Combo_QueryPopUp. GetControl attaches it to every combo
        /// it newly creates; cached combos already carry it, so each combo is subscribed exactly
        /// once.
        /// </summary>
        CancelEventHandler queryPopup;

        /// <summary>
        /// Order matters: the panels and button must exist before SetLanguage and SetColors touch
        /// them, and the lookup lists must be loaded before a ReportFilter assignment calls
        /// BuildFilter. ResizeRedraw makes the control repaint on every resize.
        /// </summary>
        public CCFilterControl()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);

            InitializeComponent();
            SetLanguage();
            SetColors();
            LoadFilterData();
            queryPopup = new CancelEventHandler(Combo_QueryPopUp);
        }

        /// <summary>
        /// Disposes components only when called with disposing true, then lets the base class
        /// dispose the child controls.
        /// </summary>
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

        /// <summary>
        /// Designer layout at a 640x72 size: two left-docked 256-pixel panels with pnlLeft
        /// leftmost, each holding an orange 2-pixel separator anchored to its right edge, and the
        /// Show button anchored bottom-right. SetColors and SetLanguage replace the colors and text
        /// set here, and OnResize replaces the panel widths.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pnlL1 = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlL2 = new System.Windows.Forms.Panel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlLeft.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.pnlL1});
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(256, 72);
            this.pnlLeft.TabIndex = 0;
            // 
            // pnlL1
            // 
            this.pnlL1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlL1.BackColor = System.Drawing.Color.Orange;
            this.pnlL1.Location = new System.Drawing.Point(254, 4);
            this.pnlL1.Name = "pnlL1";
            this.pnlL1.Size = new System.Drawing.Size(2, 62);
            this.pnlL1.TabIndex = 0;
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.pnlL2});
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(256, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(256, 72);
            this.pnlRight.TabIndex = 1;
            // 
            // pnlL2
            // 
            this.pnlL2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlL2.BackColor = System.Drawing.Color.Orange;
            this.pnlL2.Location = new System.Drawing.Point(254, 4);
            this.pnlL2.Name = "pnlL2";
            this.pnlL2.Size = new System.Drawing.Size(2, 62);
            this.pnlL2.TabIndex = 0;
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(521, 42);
            this.btnShow.Name = "btnShow";
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // CCFilterControl
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.btnShow,
            this.pnlRight,
            this.pnlLeft});
            this.Name = "CCFilterControl";
            this.Size = new System.Drawing.Size(640, 72);
            this.pnlLeft.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Replaces the designer placeholder text with the localized "cli.buttons.show" string,
        /// falling back to the Russian default.
        /// </summary>
        private void SetLanguage()
        {
            btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
        }

        /// <summary>
        /// Устанавливает фильтр
        /// </summary>
        public CCubeReportFilter ReportFilter
        {
            // Rebuilds only when the reference changes or the value is null. Assigning null
            // therefore always clears the editors and sets Height to 0. Reassigning the same
            // instance after changing its items does nothing, so assign null first to force a
            // rebuild.
            set
            {
                if (m_ReportFilter != value || value == null)
                {
                    m_ReportFilter = value;
                    BuildFilter();
                }
            }
            // Returns the instance whose FilterElement values btnShow_Click updates in place.
            get
            {
                return m_ReportFilter;
            }
        }

        /// <summary>
        /// Raised at the end of btnShow_Click, after every item's FilterElement has been written,
        /// with the click's sender and arguments.
        /// </summary>
        public event EventHandler ShowButtonClick;

        /// <summary>
        /// Возвращает или устанавливает цветовую группу контрола
        /// </summary>
        public EColorGroup ColorGroup
        {
            // Recolors the panels, separators and button at once. Editors that are already built
            // keep their old colors until the next BuildFilter.
            set
            {
                m_ColorGroup = value;
                SetColors();
            }
            get
            {
                return m_ColorGroup;
            }
        }

        /// <summary>
        /// Отступ левой части контрола от левого края контрола
        /// </summary>
        public int ControlLeftMargin
        {
            // Editor column X from the last BuildFilter run that had items, and 0 before any such
            // run. Example: a widest caption of 70 pixels in a 256-wide pnlLeft gives a padded
            // label width of 80 and a margin of 96.
            get
            {
                return m_LeftMargin;
            }
        }

        /// <summary>
        /// Создает контролы для элементов фильтра
        /// </summary>
        private void BuildFilter()
        {
            // Any exception is logged and swallowed. The panels can then be left partly built,
            // with Height unchanged from before.
            try
            {
                // очищаем панели от контролов
                for (int i = pnlLeft.Controls.Count - 1; i >= 0; i--)
                {
                    // Walking backwards keeps the indexes valid while removing. Non-Panel children
                    // are removed, so the separator panels stay. Labels are disposed because every
                    // row gets a new one; editors go to m_ControlCache with their event handlers
                    // still attached.
                    Control c = pnlLeft.Controls[i];
                    if (!(c is Panel))
                    {
                        pnlLeft.Controls.RemoveAt(i);
                        if (!(c is lanvariaLabel))
                        {
                            this.m_ControlCache.Add(c);
                        }
                        else
                        {
                            c.Dispose();
                        }
                    }
                }

                // The right panel is cleared the same way, so the cache collects editors from both
                // columns.
                for (int i = pnlRight.Controls.Count - 1; i >= 0; i--)
                {
                    Control c = pnlRight.Controls[i];
                    if (!(c is Panel))
                    {
                        pnlRight.Controls.RemoveAt(i);
                        if (!(c is lanvariaLabel))
                        {
                            this.m_ControlCache.Add(c);
                        }
                        else
                        {
                            c.Dispose();
                        }
                    }
                }
                
                // проверяем пусто ли у нас m_ReportFilter
                if (m_ReportFilter != null)
                {
                    // The left separator is visible only with two or more items, which is when a
                    // right column can exist.
                    pnlL1.Visible = m_ReportFilter.Items.Count > 1;
                    // проверяем есть ли там вообще хоть один элемент
                    if (m_ReportFilter.Items.Count > 0)
                    {
                        // Captions are measured with the control's Font to size the label column.
                        // L starts at 40, so the column is never narrower than that.
                        Graphics g = Graphics.FromHwnd(Handle);
                        SizeF sz;
                        int L = 40;
                        // Checkbox counters are skipped because their caption is drawn as the
                        // checkbox text, not in the label column.
                        foreach (CCubeReportFilterItem fi in m_ReportFilter.Items)
                        {
                            // счетчики галочек не учитываем, для них заголовок выводится рядом с галочкой
                            if (fi.FilterType != EFilterType.CheckBoxCounter && fi.FilterType != EFilterType.BoolCounter)
                            {
                                sz = g.MeasureString(fi.Caption, Font);
                                if ((int)sz.Width > L)
                                    L = (int)sz.Width;
                            }
                        }

                        // Caps the label width at half of pnlLeft, then adds 10 pixels of padding.
                        // Example with pnlLeft 256 wide: a 150-pixel caption is capped to 128,
                        // giving L = 138; a 70-pixel caption gives L = 80.
                        if (L > pnlLeft.Width / 2)
                            L = pnlLeft.Width / 2;
                        L += 10;

                        g.Dispose();

                        m_FilterControls.Clear();

                        // w is the editor X (label column plus 16), w2 is the room left in the
                        // panel after w and an 8-pixel margin, and h is the current row top. With
                        // pnlLeft 256 and L 80: w = 96, w2 = 152, and editors are 144 wide. The
                        // right column reuses these numbers because OnResize makes both panels the
                        // same width.
                        int w = L + 16, w2 = pnlLeft.Width - 8 - w, h = 10;
                        m_LeftMargin = w;
                        // o holds the editor for the current item. p is the panel rows are placed
                        // in, and it switches once to pnlRight.
                        Control o = null, p = pnlLeft;
                        bool right = false;
                        // сюда складываем открытии CalendarComboBox для того, чтобы потом их использовать
                        // для построения второй части фильтра двойки "Интервал дат (начало) - (конец)" и "Временной интервал (начало) - (конец)"
                        Stack calendarList = new Stack();
                        // Counts only the rows that get their own editor, so each DateTimeStop or
                        // TimeStop is subtracted. Example: DateTimeStart, DateTimeStop, Operator,
                        // Task, Project gives 4.
                        int filterItemCount = m_ReportFilter.Items.Count;
                        for (int i = 0; i < m_ReportFilter.Items.Count; i++)
                        {
                            var item = m_ReportFilter.Items[i];
                            if (item.FilterType == EFilterType.DateTimeStop || item.FilterType == EFilterType.TimeStop)
                            {
                                filterItemCount--;
                            }
                        }
                        // id is the row number among counted rows. Stop items undo their
                        // increment, which keeps id aligned with the m_FilterControls index.
                        int id = -1;
                        // проверяем есть ли там элементы
                        for (int i = 0; i < m_ReportFilter.Items.Count; i++)
                        {
                            id++;
                            // Switches to the right panel when the row number reaches ceil(n/2),
                            // so the left column takes the extra row when n is odd. Example: n = 4
                            // puts rows 0–1 left and 2–3 right; n = 5 puts rows 0–2 left. h
                            // restarts at 10 so the right column starts at the top.
                            if (id >= filterItemCount / 2 + filterItemCount % 2 && !right)
                            {
                                p = pnlRight;
                                h = 10;
                                right = true;
                            }

                            CCubeReportFilterItem fi = m_ReportFilter.Items[i];
                            // Each case sets o to a configured editor and loads fi.FilterElement
                            // into it only when the element has the expected runtime type.
                            // Otherwise the editor keeps whatever its Get method left.
                            switch (fi.FilterType)
                            {
                                // DateStart gets a calendar with ECalendarType.DateTime and only
                                // DateStart set. Calendars come out of the cache without a reset,
                                // so a reused one keeps its previous date when the element is not
                                // a DateTime.
                                case EFilterType.DateStart:
                                    o = GetCalendarComboBox();
                                    ((lanvariaCalendarComboBox)o).CalendarType = ECalendarType.DateTime;
                                    ((lanvariaCalendarComboBox)o).MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    if (fi.FilterElement is DateTime)
                                    {
                                        ((lanvariaCalendarComboBox)o).DateStart = (DateTime)fi.FilterElement;
                                    }
                                    ((lanvariaCalendarComboBox)o).SetText();
                                    break;
                                // DateTimeStart uses ECalendarType.Date. The control is pushed so
                                // that a later DateTimeStop can write its end date into this same
                                // editor.
                                case EFilterType.DateTimeStart:
                                    o = GetCalendarComboBox();
                                    ((lanvariaCalendarComboBox)o).CalendarType = ECalendarType.Date;
                                    ((lanvariaCalendarComboBox)o).MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    if (fi.FilterElement is DateTime)
                                    {
                                        DateTime dt = (DateTime)fi.FilterElement;
                                        ((lanvariaCalendarComboBox)o).DateStart = dt;
                                    }
                                    ((lanvariaCalendarComboBox)o).SetText();

                                    // кладем его для того чтобы потом его использовать получения второго контрола Окончания
                                    calendarList.Push(o);
                                    break;
                                // A Stop pops the most recently pushed Start editor, so each Stop
                                // must come after its Start, and pairs nest last-in first-out. The
                                // pop happens only when the element is a DateTime. continue skips
                                // the label, the row advance and the m_FilterControls entry.
                                case EFilterType.DateTimeStop:
                                    if (fi.FilterElement is DateTime)
                                    {
                                        DateTime dtEnd = (DateTime)fi.FilterElement;
                                        o = (lanvariaCalendarComboBox)calendarList.Pop();
                                        ((lanvariaCalendarComboBox)o).DateStop = dtEnd;
                                        ((lanvariaCalendarComboBox)o).SetText();
                                    }
                                    // потому что эта итерация нам не считать нужно
                                    id--;
                                    continue;
                                // Time is a single time-of-day picker. TimeStart and TimeStop form
                                // the same Start/Stop pairing as the date cases and share the same
                                // stack.
                                case EFilterType.Time:
                                    o = GetTimeComboBox();
                                    ((lanvariaTimeComboBox)o).CalendarType = ECalendarType.DateTime;
                                    ((lanvariaTimeComboBox)o).MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    if (fi.FilterElement is DateTime)
                                    {
                                        ((lanvariaTimeComboBox)o).TimeStart = (DateTime)fi.FilterElement;
                                    }
                                    ((lanvariaTimeComboBox)o).SetText();
                                    break;
                                case EFilterType.TimeStart:
                                    o = GetTimeComboBox();
                                    ((lanvariaTimeComboBox)o).CalendarType = ECalendarType.Date;
                                    ((lanvariaTimeComboBox)o).MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    if (fi.FilterElement is DateTime)
                                    {
                                        DateTime dt = (DateTime)fi.FilterElement;
                                        ((lanvariaTimeComboBox)o).TimeStart = dt;
                                    }
                                    ((lanvariaTimeComboBox)o).SetText();

                                    // кладем его для того чтобы потом его использовать получения второго контрола Окончания
                                    calendarList.Push(o);
                                    break;
                                // Works like DateTimeStop, but for lanvariaTimeComboBox, and sets
                                // TimeStop on the popped editor.
                                case EFilterType.TimeStop:
                                    if (fi.FilterElement is DateTime)
                                    {
                                        DateTime dtEnd = (DateTime)fi.FilterElement;
                                        o = (lanvariaTimeComboBox)calendarList.Pop();
                                        ((lanvariaTimeComboBox)o).TimeStop = dtEnd;
                                        ((lanvariaTimeComboBox)o).SetText();
                                    }
                                    // потому что эта итерация нам не считать нужно
                                    id--;
                                    continue;
                                // IntNumber, StringText and DoubleNumber share a text editor with
                                // a fixed height of 19 and a border in the group's main color.
                                case EFilterType.IntNumber:
                                case EFilterType.StringText:
                                case EFilterType.DoubleNumber:
                                    o = GetTextEdit();
                                    lanvariaTextEdit2 textControl = (lanvariaTextEdit2)o;
                                    textControl.Properties.AutoHeight = false;
                                    textControl.Height = 19;
                                    textControl.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    // для StringText нам "0" не нужно. В остальных случаях "0" выставляем, потому что обязательно в поле ввода должно быть что-то.
                                    if (fi.FilterType != EFilterType.StringText)
                                    {
                                        // Numeric types start with "0" so the field is never
                                        // blank. An int, double or string element then replaces it
                                        // through ToString, which formats doubles in the current
                                        // culture.
                                        textControl.Text = "0";
                                    }
                                    if (fi.FilterElement is string || fi.FilterElement is int || fi.FilterElement is double)
                                    {
                                        textControl.Text = fi.FilterElement.ToString();
                                    }
                                    break;
                                // CheckBoxCounter is a two-state checkbox holding a bool; its
                                // caption becomes the checkbox text further down.
                                case EFilterType.CheckBoxCounter:
                                    o = GetCheckBox();
                                    ((lanvariaCheckBox)o).RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    ((lanvariaCheckBox)o).MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    ((lanvariaCheckBox)o).CheckByRow = true;
                                    if (fi.FilterElement is bool)
                                    {
                                        ((lanvariaCheckBox)o).Checked = (bool)fi.FilterElement;
                                    }
                                    break;
                                // BoolCounter is three-state. An int element is cast to
                                // CheckState, so 0 is unchecked, 1 checked and 2 indeterminate.
                                case EFilterType.BoolCounter:
                                    o = GetCheckBox();
                                    ((lanvariaCheckBox)o).RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    ((lanvariaCheckBox)o).MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    ((lanvariaCheckBox)o).CheckByRow = true;
                                    ((lanvariaCheckBox)o).ThreeState = true;
                                    if (fi.FilterElement is int)
                                    {
                                        ((lanvariaCheckBox)o).CheckState = (CheckState)(int)fi.FilterElement;
                                    }
                                    break;
                                // The Tag marks this combo so Combo_QueryPopUp reloads the
                                // operator list before it drops down.
                                case EFilterType.Operator:
                                    o = GetComboBox();
                                    o.Tag = EFilterType.Operator;
                                    lanvariaComboBox2 lb = (lanvariaComboBox2)o;
                                    lb.Height = 19;
                                    lb.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                                    lb.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    Guid g1 = Guid.Empty;
                                    if (fi.FilterElement is Guid)
                                    {
                                        g1 = (Guid)fi.FilterElement;
                                    }
                                    // The list holds a placeholder with Guid.Empty and a localized
                                    // "not selected" caption, followed by every operator. The
                                    // operator whose GuidParam equals the element is selected, or
                                    // the placeholder when none matches.
                                    lb.Properties.Items.BeginUpdate();
                                    lb.Properties.Items.Clear();

                                    CDateTimeGuidStringIntFloat empty = new CDateTimeGuidStringIntFloat();
                                    empty.GuidParam = Guid.Empty;
                                    empty.StringParam = Lang.Get(m_LangPref + "operatornotselected1", "<не выбран>");

                                    lb.Properties.Items.Add(empty);

                                    int ind = 0;
                                    object sel1 = empty;
                                    foreach (CDateTimeGuidStringIntFloat obj in operators)
                                    {
                                        int ii = lb.Properties.Items.Add(obj);
                                        if (obj.GuidParam == g1)
                                        {
                                            ind = ii;
                                            sel1 = obj;
                                        }
                                    }
                                    // The selection is made with the item object rather than the
                                    // index returned by Add, so sorting does not affect which item
                                    // is selected.
                                    lb.Properties.Sorted = true;
                                    lb.SelectedItem = sel1;
                                    lb.Properties.Items.EndUpdate();
                                    break;
                                // Multi-select: an item is checked when its GUID is in the element
                                // array, and a non-Guid[] element leaves all items unchecked.
                                // Items are sorted by name.
                                case EFilterType.OperatorSet:
                                    o = GetComboCheckSet();
                                    o.Tag = EFilterType.OperatorSet;
                                    ((lanvariaComboCheckSet)o).ColorGroup = m_ColorGroup;
                                    ArrayList alist = new ArrayList();
                                    if (fi.FilterElement is Guid[])
                                    {
                                        Guid[] arr = (Guid[])fi.FilterElement;
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            alist.Add(arr[j]);
                                        }
                                    }
                                    ((lanvariaComboCheckSet)o).Items.Clear();
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    foreach (CDateTimeGuidStringIntFloat obj in operators)
                                    {
                                        TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                        item.Text = obj.StringParam;
                                        item.Tag = obj.GuidParam;
                                        item.Checked = alist.Contains(obj.GuidParam);
                                        ((lanvariaComboCheckSet)o).Items.Add(item);
                                    }
                                    ((lanvariaComboCheckSet)o).SortByName();
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    ((lanvariaComboCheckSet)o).UpdateText();
                                    break;
                                // Same as Operator, but with the task list and a task-specific
                                // placeholder; this case also hooks TaskCombo_QueryPopUp.
                                case EFilterType.Task:
                                    o = GetComboBox();
                                    o.Tag = EFilterType.Task;
                                    lanvariaComboBox2 lb2 = (lanvariaComboBox2)o;
                                    lb2.Height = 19;
                                    lb2.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                                    lb2.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    Guid g2 = Guid.Empty;
                                    if (fi.FilterElement is Guid)
                                    {
                                        g2 = (Guid)fi.FilterElement;
                                    }
                                    lb2.Properties.Items.BeginUpdate();
                                    lb2.Properties.Items.Clear();

                                    CDateTimeGuidStringIntFloat empty2 = new CDateTimeGuidStringIntFloat();
                                    empty2.GuidParam = Guid.Empty;
                                    empty2.StringParam = Lang.Get(m_LangPref + "tasknotselected1", "<не выбрана>");

                                    lb2.Properties.Items.Add(empty2);
                                    lb2.QueryPopUp += new CancelEventHandler(this.TaskCombo_QueryPopUp);

                                    int ind2 = 0;
                                    object sel2 = empty2;
                                    foreach (CDateTimeGuidStringIntFloat obj in tasks)
                                    {
                                        int ii = lb2.Properties.Items.Add(obj);
                                        if (g2 == obj.GuidParam)
                                        {
                                            ind2 = ii;
                                            sel2 = obj;
                                        }
                                    }
                                    lb2.Properties.Sorted = true;
                                    lb2.SelectedItem = sel2;
                                    lb2.Properties.Items.EndUpdate();
                                    break;
                                // Same as OperatorSet, but with tasks; TaskSetCombo_QueryPopUp is
                                // hooked after filling.
                                case EFilterType.TaskSet:
                                    o = GetComboCheckSet();
                                    o.Tag = EFilterType.TaskSet;
                                    ((lanvariaComboCheckSet)o).ColorGroup = m_ColorGroup;
                                    ArrayList alist3 = new ArrayList();
                                    if (fi.FilterElement is Guid[])
                                    {
                                        Guid[] arr = (Guid[])fi.FilterElement;
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            alist3.Add(arr[j]);
                                        }
                                    }
                                    ((lanvariaComboCheckSet)o).Items.Clear();
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    foreach (CDateTimeGuidStringIntFloat obj in tasks)
                                    {
                                        TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                        item.Text = obj.StringParam;
                                        item.Tag = obj.GuidParam;
                                        item.Checked = alist3.Contains(obj.GuidParam);
                                        ((lanvariaComboCheckSet)o).Items.Add(item);
                                    }
                                    ((lanvariaComboCheckSet)o).SortByName();
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    ((lanvariaComboCheckSet)o).UpdateText();
                                    ((lanvariaComboCheckSet)o).QueryPopUp += new CancelEventHandler(this.TaskSetCombo_QueryPopUp);
                                    break;
                                // Same as Operator, but with the project list and a project
                                // placeholder.
                                case EFilterType.Project:
                                    o = GetComboBox();
                                    o.Tag = EFilterType.Project;
                                    lanvariaComboBox2 lb3 = (lanvariaComboBox2)o;
                                    lb3.Height = 19;
                                    lb3.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                                    lb3.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    Guid g3 = Guid.Empty;
                                    if (fi.FilterElement is Guid)
                                    {
                                        g3 = (Guid)fi.FilterElement;
                                    }
                                    lb3.Properties.Items.BeginUpdate();
                                    lb3.Properties.Items.Clear();

                                    CDateTimeGuidStringIntFloat empty3 = new CDateTimeGuidStringIntFloat();
                                    empty3.GuidParam = Guid.Empty;
                                    empty3.StringParam = Lang.Get(m_LangPref + "projectnotselected1", "<не выбран>");

                                    lb3.Properties.Items.Add(empty3);
                                    int ind3 = 0;
                                    object sel3 = empty3;
                                    foreach (CDateTimeGuidStringIntFloat obj in projects)
                                    {
                                        int ii = lb3.Properties.Items.Add(obj);
                                        if (g3 == obj.GuidParam)
                                        {
                                            ind3 = ii;
                                            sel3 = obj;
                                        }
                                    }
                                    lb3.Properties.Sorted = true;
                                    lb3.SelectedItem = sel3;
                                    lb3.Properties.Items.EndUpdate();
                                    break;
                                // Same as OperatorSet, but with projects.
                                case EFilterType.ProjectSet:
                                    o = GetComboCheckSet();
                                    o.Tag = EFilterType.ProjectSet;
                                    ((lanvariaComboCheckSet)o).ColorGroup = m_ColorGroup;
                                    ArrayList alist2 = new ArrayList();
                                    if (fi.FilterElement is Guid[])
                                    {
                                        Guid[] arr = (Guid[])fi.FilterElement;
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            alist2.Add(arr[j]);
                                        }
                                    }
                                    ((lanvariaComboCheckSet)o).Items.Clear();
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    foreach (CDateTimeGuidStringIntFloat obj in projects)
                                    {
                                        TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                        item.Text = obj.StringParam;
                                        item.Tag = obj.GuidParam;
                                        item.Checked = alist2.Contains(obj.GuidParam);
                                        ((lanvariaComboCheckSet)o).Items.Add(item);
                                    }
                                    ((lanvariaComboCheckSet)o).SortByName();
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    ((lanvariaComboCheckSet)o).UpdateText();
                                    break;
                                // No placeholder and no Tag, so this list is never reloaded on
                                // popup. The item whose IntParam equals the element (0 when
                                // absent) is selected. With no match the index is -1; with
                                // duplicates the last match wins.
                                case EFilterType.OperatorState:
                                    o = GetComboBox();
                                    lanvariaComboBox2 lb4 = (lanvariaComboBox2)o;
                                    lb4.Height = 19;
                                    lb4.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                                    lb4.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    int param = 0;
                                    if (fi.FilterElement is int)
                                    {
                                        param = (int)fi.FilterElement;
                                    }
                                    int ind4 = -1;
                                    lb4.Properties.Items.BeginUpdate();
                                    foreach (CDateTimeGuidStringIntFloat obj in operatorStates)
                                    {
                                        int ii = lb4.Properties.Items.Add(obj);
                                        if (obj.IntParam == param)
                                        {
                                            ind4 = ii;
                                        }
                                    }
                                    lb4.SelectedIndex = ind4;
                                    lb4.Properties.Items.EndUpdate();
                                    break;
                                // An item is checked when its IntParam is in the int[] element.
                                // Tags hold ints rather than GUIDs, and the list is not sorted.
                                case EFilterType.OperatorStateSet:
                                    o = GetComboCheckSet();
                                    ((lanvariaComboCheckSet)o).ColorGroup = m_ColorGroup;
                                    ArrayList alist4 = new ArrayList();
                                    if (fi.FilterElement is int[])
                                    {
                                        int[] arr = (int[])fi.FilterElement;
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            alist4.Add(arr[j]);
                                        }
                                    }
                                    foreach (CDateTimeGuidStringIntFloat obj in operatorStates)
                                    {
                                        TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                        item.Text = obj.StringParam;
                                        item.Tag = obj.IntParam;
                                        item.Checked = alist4.Contains(obj.IntParam);
                                        ((lanvariaComboCheckSet)o).Items.Add(item);
                                    }
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    ((lanvariaComboCheckSet)o).UpdateText();
                                    break;
                                // Same as OperatorState, but with the task result list.
                                case EFilterType.TaskResult:
                                    o = GetComboBox();
                                    lanvariaComboBox2 lb5 = (lanvariaComboBox2)o;
                                    lb5.Height = 19;
                                    lb5.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                                    lb5.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    int param2 = 0;
                                    if (fi.FilterElement is int)
                                    {
                                        param2 = (int)fi.FilterElement;
                                    }
                                    int ind5 = -1;
                                    lb5.Properties.Items.BeginUpdate();
                                    foreach (CDateTimeGuidStringIntFloat obj in taskResults)
                                    {
                                        int ii = lb5.Properties.Items.Add(obj);
                                        if (obj.IntParam == param2)
                                        {
                                            ind5 = ii;
                                        }
                                    }
                                    lb5.SelectedIndex = ind5;
                                    lb5.Properties.Items.EndUpdate();
                                    break;
                                // Same as OperatorStateSet, but with task results.
                                case EFilterType.TaskResultSet:
                                    o = GetComboCheckSet();
                                    ((lanvariaComboCheckSet)o).ColorGroup = m_ColorGroup;
                                    ArrayList alist5 = new ArrayList();
                                    if (fi.FilterElement is int[])
                                    {
                                        int[] arr = (int[])fi.FilterElement;
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            alist5.Add(arr[j]);
                                        }
                                    }
                                    foreach (CDateTimeGuidStringIntFloat obj in taskResults)
                                    {
                                        TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                        item.Text = obj.StringParam;
                                        item.Tag = obj.IntParam;
                                        item.Checked = alist5.Contains(obj.IntParam);
                                        ((lanvariaComboCheckSet)o).Items.Add(item);
                                    }
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    ((lanvariaComboCheckSet)o).UpdateText();
                                    break;
                                // Options come from CallCenter_ReportSQL_GetUserFilterData for the
                                // item's SqlQueryObtain. Each row is an object[] with the value in
                                // column 0 and the caption in column 1.
                                case EFilterType.UserFilterSql:
                                    o = GetComboBox();
                                    lanvariaComboBox2 lb6 = (lanvariaComboBox2)o;
                                    lb6.Height = 19;
                                    lb6.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                                    lb6.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
                                    // The element may be the [Type, value] pair written by
                                    // btnShow_Click, in which case it is unwrapped to the value; a
                                    // plain value is used as it is.
                                    object userItemValue = fi.FilterElement;
                                    Object[] pair = userItemValue as Object[];
                                    if (pair != null && pair.Length == 2 && (pair[0] == null || pair[0] is Type))
                                        userItemValue = pair[1];
                                    int userItemIndex = -1;
                                    var sqlDataQueryObtain = ClientStatic.CP.CallCenter_ReportSQL_GetUserFilterData(fi.SqlQueryObtain);
                                    ArrayList userItemList = new ArrayList();
                                    for (int k = 0; k < sqlDataQueryObtain.Count; k++)
                                    {
                                        // Rows with fewer than two columns, or with a null or
                                        // DBNull value or caption, are dropped.
                                        var items = sqlDataQueryObtain[k] as object[];
                                        if (items.Length >= 2)
                                        {
                                            if (!(items[0] == null || items[0] is System.DBNull))
                                            {
                                                if (!(items[1] == null || items[1] is System.DBNull))
                                                {
                                                    var value = items[0];
                                                    var caption = items[1].ToString();
                                                    userItemList.Add(new lanvaria.Objects.CObjectString(value, caption));
                                                }
                                            }
                                        }
                                    }
                                    lb6.Properties.Items.BeginUpdate();
                                    // Sorting is off, so options keep the order the query returned
                                    // them in.
                                    lb6.Properties.Sorted = false;
                                    for (int j = 0; j < userItemList.Count; j++)
                                    {
                                        lanvaria.Objects.CObjectString item = userItemList[j] as lanvaria.Objects.CObjectString;
                                        int ii = lb6.Properties.Items.Add(item);
                                        // Matching uses Equals, so boxed numbers must be of the
                                        // same type: a boxed int 5 does not equal a boxed long 5.
                                        if (item.ObjIndex.Equals(userItemValue))
                                        {
                                            userItemIndex = ii;
                                        }
                                    }
                                    // An index of -1 leaves nothing selected when no option
                                    // matches.
                                    lb6.SelectedIndex = userItemIndex;
                                    lb6.Properties.Items.EndUpdate();
                                    break;
                                // The element is either a [Type, object[]] pair from
                                // btnShow_Click, unwrapped to its inner array (empty when that
                                // array is null), or a plain array of values.
                                case EFilterType.UserFilterSqlSet:
                                    o = GetComboCheckSet();
                                    ((lanvariaComboCheckSet)o).ColorGroup = m_ColorGroup;
                                    ArrayList arrayList = new ArrayList();
                                    if (fi.FilterElement is Object[])
                                    {
                                        Object[] arr = (Object[])fi.FilterElement;
                                        if (arr.Length == 2 && (arr[0] == null || arr[0] is Type) && (arr[1] == null || arr[1] is Object[]))
                                            arr = (arr[1] as Object[]) ?? new Object[0];
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            arrayList.Add(arr[j]);
                                        }
                                    }
                                    // Reuses sqlDataQueryObtain and userItemList declared in the
                                    // UserFilterSql section. Locals in a switch section are scoped
                                    // to the whole switch block, and both are reassigned here
                                    // before use.
                                    sqlDataQueryObtain = ClientStatic.CP.CallCenter_ReportSQL_GetUserFilterData(fi.SqlQueryObtain);
                                    userItemList = new ArrayList();
                                    for (int k = 0; k < sqlDataQueryObtain.Count; k++)
                                    {
                                        Object[] items = sqlDataQueryObtain[k] as Object[];
                                        if (items.Length >= 2)
                                        {
                                            if (!(items[0] == null || items[0] is System.DBNull))
                                            {
                                                if (!(items[1] == null || items[1] is System.DBNull))
                                                {
                                                    var value = items[0];
                                                    var caption = items[1].ToString();
                                                    userItemList.Add(new lanvaria.Objects.CObjectString(value, caption));
                                                }
                                            }
                                        }
                                    }
                                    for (int j = 0; j < userItemList.Count; j++)
                                    {
                                        lanvaria.Objects.CObjectString item = userItemList[j] as lanvaria.Objects.CObjectString;
                                        TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
                                        treeItem.Text = item.Caption;
                                        treeItem.Tag = item.ObjIndex;
                                        // Contains uses Equals, so a checked value is recognised
                                        // only when its type matches the type the query returns.
                                        treeItem.Checked = arrayList.Contains(item.ObjIndex);
                                        ((lanvariaComboCheckSet)o).Items.Add(treeItem);
                                    }
                                    ((lanvariaComboCheckSet)o).Redraw();
                                    ((lanvariaComboCheckSet)o).UpdateText();
                                    break;
                            }

                            // Labelled rows: the label sits at x 8 with width L, and the editor
                            // sits at x w, 3 pixels higher to line up with the label text. The
                            // editor is stretched to w2 - 8 and anchored right so it widens with
                            // the panel. Empty captions get no colon.
                            if (fi.FilterType != EFilterType.CheckBoxCounter && fi.FilterType != EFilterType.BoolCounter)
                            {
                                lanvariaLabel label = new lanvariaLabel();
                                label.Location = new Point(8, h);
                                label.Size = new Size(L, 16);
                                label.NoWrap = true;
                                label.Text = fi.Caption == string.Empty ? string.Empty : fi.Caption + ":";
                                label.Parent = p;
                                o.Anchor = o.Anchor | AnchorStyles.Right;
                                o.Location = new Point(w, h - 3);
                                o.Width = w2 - 8;
                                o.Parent = p;
                            }
                            else
                            {
                                // Checkbox rows have no label. The checkbox starts at x 6 and
                                // spans w2 + L, which covers the label column as well.
                                o.Text = fi.Caption;
                                o.Anchor = o.Anchor | AnchorStyles.Right;
                                o.Location = new Point(6, h - 3);
                                o.Width = w2 + L;
                                o.Parent = p;
                            }

                            // Added in row order so that btnShow_Click pairs it with the same
                            // item.
                            m_FilterControls.Add(o);

                            // задаем тут нужные параметры для комбобоксов
                            if (o is lanvariaComboBox2)
                                ((lanvariaComboBox2)o).Properties.DropDownRows = 20;
                            else
                            if (o is lanvariaComboCheckSet)
                                ((lanvariaComboCheckSet)o).PopupWindowHeight = 300;
                            // Rows are 24 pixels apart, starting at 10 in each column.
                            h += 24;
                        }

                        // id is the last row number, so id + 1 is the row count without Stop
                        // items. Height is 24 per row of the left (taller) column plus 10: 4 rows
                        // give 24 * 2 + 10 = 58, and 5 rows give 24 * 3 + 10 = 82.
                        int actualFilterItemCount = id + 1;
                        Height = 24 * (actualFilterItemCount / 2 + actualFilterItemCount % 2) + 10;
                        pnlL1.Height = Height - 10;
                        pnlL2.Height = Height - 10;
                    }
                    else
                    {
                        // A filter with no items collapses the control to zero height, and
                        // OnResize then skips its layout work.
                        Height = 0;
                    }
                }
                else
                {
                    // A null filter collapses the control the same way.
                    Height = 0;
                }
            }
            catch (Exception fe)
            {
                // The exception is only logged; nothing is rethrown to the caller.
                ClientStatic.Log(fe);
            }
        }

        /// <summary>
        /// Загружает данные для выпадающих списков
        /// </summary>
        private void LoadFilterData()
        {
            // In design mode or without a client connection nothing is fetched, and the lookup
            // fields stay null.
            if (this.DesignMode || ClientStatic.CP == null)
                return;

            // Each call fetches one category. The lists serve every rebuild until a popup in
            // Combo_QueryPopUp reloads one of them.
            tasks = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Tasks);
            operators = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operators);
            projects = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Projects);
            operatorStates = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.OperatorStates);
            taskResults = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.TaskResults);
        }

        /// <summary>
        /// Устанавливает значения, выбранные в контроле фильтра
        /// </summary>
        private void btnShow_Click(object sender, System.EventArgs e)
        {
            // index walks m_FilterControls alongside the items. This relies on ReportFilter being
            // set and on m_FilterControls coming from a BuildFilter of the same items.
            int index = 0; // индекс элемента фильтра
            int BoolIndex = 0; // индекс элемента фильтра
            Control c = null; // варианты фильтра

            // Start editors are pushed here and popped by their Stop items, mirroring the stack in
            // BuildFilter.
            Stack st = new Stack(); // сюда складываем открытии CalendarComboBox для того, чтобы потом их использовать
            // для построения второй части фильтра двойки "Интервал дат (начало) - (конец)" и "Временной интервал (начало) - (конец)"

            foreach (CCubeReportFilterItem fi in m_ReportFilter.Items)
            {
                BoolIndex++;
                // The guard stops reads past the end of the list. A trailing Stop item, which has
                // no editor of its own, leaves c unchanged.
                if (m_FilterControls.Count > index)
                {
                    c = m_FilterControls[index] as Control;
                    index++;
                }
                switch (fi.FilterType)
                {
                    case EFilterType.IntNumber:
                        {
                            double nm = 0;
                            if (!c.Text.Trim().Equals(string.Empty))
                            {
                                // NumberStyles.Integer allows a sign and surrounding spaces, but
                                // no decimal point or group separators. "12" gives 12, while "1.5"
                                // fails and yields 0 because TryParse sets 0 on failure. Blank
                                // text also gives 0.
                                double.TryParse(c.Text, System.Globalization.NumberStyles.Integer, null, out nm);
                            }
                            fi.FilterElement = (int)nm;
                        }
                        break;
                    case EFilterType.StringText:
                        // Stored exactly as typed: untrimmed and possibly empty.
                        fi.FilterElement = c.Text;
                        break;
                    case EFilterType.DoubleNumber:
                        {
                            double nm = 0;
                            if (!c.Text.Trim().Equals(string.Empty))
                            {
                                // NumberStyles.Any with the current culture accepts decimals,
                                // thousands separators and currency symbols; a failed parse yields
                                // 0.
                                double.TryParse(c.Text, System.Globalization.NumberStyles.Any, null, out nm);
                            }
                            fi.FilterElement = nm;
                        }
                        break;
                    case EFilterType.Operator:
                    case EFilterType.Task:
                    case EFilterType.Project:
                        // The placeholder item yields Guid.Empty, which stands for no choice.
                        fi.FilterElement = ((c as lanvariaComboBox2).SelectedItem as CDateTimeGuidStringIntFloat).GuidParam;
                        break;
                    case EFilterType.CheckBoxCounter:
                        fi.FilterElement = (c as lanvariaCheckBox).Checked;
                        break;
                    case EFilterType.BoolCounter:
                        // Stored as the CheckState number 0, 1 or 2, the same form BuildFilter
                        // reads back.
                        fi.FilterElement = (int)(c as lanvariaCheckBox).CheckState;
                        break;
                    case EFilterType.DateStart:
                        fi.FilterElement = (c as lanvariaCalendarComboBox).DateStart;
                        break;
                    case EFilterType.Time:
                        // The time is reduced to hours and minutes on 1900-01-01 and passed
                        // through SqlDateTime, whose range it satisfies. For example, 14:37:52
                        // becomes 1900-01-01 14:37:00.
                        var timeOfDay = (c as lanvariaTimeComboBox).TimeStart;
                        timeOfDay = new DateTime(1900, 1, 1, timeOfDay.Hour, timeOfDay.Minute, 0);
                        SqlDateTime sqlTimeOfDay = new SqlDateTime(timeOfDay);
                        fi.FilterElement = sqlTimeOfDay.Value;
                        break;
                    case EFilterType.DateTimeStart:
                        // The start date is stored, and the editor is pushed for the following
                        // DateTimeStop.
                        fi.FilterElement = (c as lanvariaCalendarComboBox).DateStart;
                        // кладем его для того чтобы потом его использовать получения второго контрола Окончания
                        st.Push(c as lanvariaCalendarComboBox);
                        break;
                    case EFilterType.DateTimeStop:
                        try
                        {
                            // The Stop item took the next item's editor from index, and index--
                            // hands it back. The end date comes from the popped Start editor. An
                            // empty stack throws, and the catch shows a localized error.
                            c = st.Pop() as lanvariaCalendarComboBox;
                            fi.FilterElement = (c as lanvariaCalendarComboBox).DateStop;
                            index--;
                        }
                        catch
                        {
                            var message = "Не найдено поле фильтра «Интервал дат (конец)»";
                            message = Lang.Get(m_LangPref + "notify.dateendnotfound", message);
                            ClientStatic.Notify.ShowError(message);
                        }
                        break;
                    case EFilterType.TimeStart:
                        // Same normalization as Time; the editor is pushed for its TimeStop.
                        var cur = (c as lanvariaTimeComboBox).TimeStart;
                        cur = new DateTime(1900, 1, 1, cur.Hour, cur.Minute, 0);
                        SqlDateTime sqlTime = new SqlDateTime(cur);
                        fi.FilterElement = sqlTime.Value;
                        // кладем его для того чтобы потом его использовать получения второго контрола Окончания
                        st.Push(c as lanvariaTimeComboBox);
                        break;
                    case EFilterType.TimeStop:
                        try
                        {
                            // Same pairing as DateTimeStop. It reads TimeStop from the popped
                            // editor and normalizes it the same way as the start time.
                            c = st.Pop() as lanvariaTimeComboBox;
                            var curTime = (c as lanvariaTimeComboBox).TimeStop;
                            curTime = new DateTime(1900, 1, 1, curTime.Hour, curTime.Minute, 0);
                            SqlDateTime sqlTimeStop = new SqlDateTime(curTime);
                            fi.FilterElement = sqlTimeStop.Value;
                            index--;
                        }
                        catch
                        {
                            var message = "Не найдено поле фильтра «Временной интервал (конец)»";
                            message = Lang.Get(m_LangPref + "notify.timeendnotfound", message);
                            ClientStatic.Notify.ShowError(message);
                        }
                        break;
                    case EFilterType.OperatorSet:
                    case EFilterType.TaskSet:
                    case EFilterType.ProjectSet:
                        // Collects the tags of checked items, which are GUIDs for these three set
                        // types. The result is null rather than an empty array when nothing is
                        // checked.
                        ArrayList alist = new ArrayList();
                        foreach (TreeSimpleItemInfo item in ((c as lanvariaComboCheckSet).Items))
                        {
                            if (item.Checked)
                                alist.Add(item.Tag);
                        }
                        Guid[] results = null;
                        if (alist.Count > 0)
                        {
                            results = new Guid[alist.Count];
                            for (int i = 0; i < alist.Count; i++)
                            {
                                results[i] = (Guid)alist[i];
                            }
                        }

                        fi.FilterElement = results;
                        break;
                    case EFilterType.OperatorState:
                    case EFilterType.TaskResult:
                        // Stores -1 when nothing is selected, the same state BuildFilter leaves
                        // when it finds no match.
                        if ((c as lanvariaComboBox2).SelectedItem is CDateTimeGuidStringIntFloat)
                        {
                            fi.FilterElement = ((c as lanvariaComboBox2).SelectedItem as CDateTimeGuidStringIntFloat).IntParam;
                        }
                        else
                        {
                            fi.FilterElement = -1;
                        }
                        break;
                    case EFilterType.OperatorStateSet:
                    case EFilterType.TaskResultSet:
                        ArrayList alist2 = new ArrayList();
                        foreach (TreeSimpleItemInfo item in ((c as lanvariaComboCheckSet).Items))
                        {
                            if (item.Checked)
                                alist2.Add(item.Tag);
                        }
                        // Int tags from OperatorStateSet or TaskResultSet; the result is null when
                        // nothing is checked.
                        int[] results2 = null;
                        if (alist2.Count > 0)
                        {
                            results2 = new int[alist2.Count];
                            for (int i = 0; i < alist2.Count; i++)
                            {
                                results2[i] = (int)alist2[i];
                            }
                        }

                        fi.FilterElement = results2;
                        break;
                    case EFilterType.UserFilterSql:
                        // Stores [value type, value], so the consumer knows the value's type.
                        if (((c as lanvariaComboBox2).SelectedItem is lanvaria.Objects.CObjectString))
                        {
                            var resultValue3 = ((c as lanvariaComboBox2).SelectedItem as lanvaria.Objects.CObjectString).ObjIndex;
                            fi.FilterElement = new Object[] { resultValue3.GetType(), resultValue3 }; 
                        }
                        else
                        {
                            // With no selection, the type comes from the first option's value, or
                            // is null when there are no options, and the value is DBNull.Value.
                            Type typeItemQueryObtain3 = null;
                            if (((c as lanvariaComboBox2).Properties.Items).Count > 0 && 
                                ((c as lanvariaComboBox2).Properties.Items)[0] is lanvaria.Objects.CObjectString && 
                                ((((c as lanvariaComboBox2).Properties.Items)[0] as lanvaria.Objects.CObjectString).ObjIndex != null))
                                typeItemQueryObtain3 = ((((c as lanvariaComboBox2).Properties.Items)[0] as lanvaria.Objects.CObjectString).ObjIndex).GetType();

                            fi.FilterElement = new Object[] { typeItemQueryObtain3, DBNull.Value };
                        }
                        break;
                    case EFilterType.UserFilterSqlSet:
                        // The type comes from the first item with a non-null tag, checked or not,
                        // so it is known even when nothing is checked. The result is [type,
                        // object[] of checked values], or [type, null] when none is checked.
                        ArrayList userFiltersArr = new ArrayList();
                        Type typeItemQueryObtain = null;
                        foreach (TreeSimpleItemInfo item in ((c as lanvariaComboCheckSet).Items))
                        {
                            if (typeItemQueryObtain == null && item.Tag != null)
                                typeItemQueryObtain = item.Tag.GetType();

                            if (item.Checked)
                                userFiltersArr.Add(item.Tag);
                        }
                        Object[] userResults = null;
                        if (userFiltersArr.Count > 0)
                        {
                            userResults = new Object[userFiltersArr.Count];
                            for (int i=0; i < userFiltersArr.Count; i++)
                            {
                                userResults[i] = userFiltersArr[i];
                            }
                        }

                        fi.FilterElement = new Object[] { typeItemQueryObtain, userResults };
                        break;
                }
            }
            
            // Raised only after every item has been written. The sender is btnShow when the call
            // comes from ApplyFilter.
            if (ShowButtonClick != null)
                ShowButtonClick(sender, e);
        }

        /// <summary>
        /// Keeps the button 96 wide and 10 pixels from the right edge, and splits the remaining
        /// width between the two left-docked panels. Editors anchored right stretch with their
        /// panel; BuildFilter is not run again.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Skipped at zero size, which includes the zero Height set by BuildFilter.
            if (Width > 0 && Height > 0)
            {
                this.SuspendLayout();
                int sz = 10;
                btnShow.Width = 96;
                btnShow.Left = Width - btnShow.Width - sz;
                // Example at width 640: the button sits at x 534, and each panel gets (640 - 96 -
                // 20 + 2) / 2 = 263, so pnlRight ends at 526, just left of the button.
                int pnsz = (Width - btnShow.Width - sz * 2 + 2) / 2;
                try
                {
                    pnlLeft.Width = pnsz;
                    pnlRight.Width = pnsz;
                }
                finally
                {
                    this.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Устанавливает цвета в соответствии с ColorGroup
        /// </summary>
        private void SetColors()
        {
            // Writes base.BackColor because this class's own BackColor setter ignores values.
            // Every color comes from the ClientColors arrays at the color-group index.
            int ii = (int)m_ColorGroup;
            base.BackColor = pnlLeft.BackColor = pnlRight.BackColor = ClientColors.c_FilterPanel[ii];
            pnlL1.BackColor=pnlL2.BackColor=ClientColors.c_MainColor[ii];
            btnShow.BorderColor = ClientColors.c_MainColor[ii];
            btnShow.BackColor = ClientColors.c_ButtonBackColor[ii];
            btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[ii];
            btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[ii];
        }

        /// <summary>
        /// Runs the same read-back and event as a click, with btnShow as the sender.
        /// </summary>
        public void ApplyFilter()
        {
            btnShow_Click(btnShow, EventArgs.Empty);
        }

        /// <summary>
        /// Reuse is by exact type because GetType().Equals is used, so a subclass instance never
        /// satisfies a request for its base type. A found control is removed from the cache so it
        /// cannot be handed out twice. Only newly created combos are subscribed to queryPopup.
        /// </summary>
        private object GetControl(Type t)
        {
            object res = null;
            for (int i = 0; i < m_ControlCache.Count; i++)
            {
                if (m_ControlCache[i].GetType().Equals(t))
                {
                    res = m_ControlCache[i];
                    m_ControlCache.RemoveAt(i);
                    break;
                }
            }
            if (res == null)
            {
                res = Activator.CreateInstance(t);
                if (res is lanvariaComboBox2)
                {
                    ((lanvariaComboBox2)res).QueryPopUp += queryPopup;
                }
                else if (res is lanvariaComboCheckSet)
                {
                    ((lanvariaComboCheckSet)res).QueryPopUp += queryPopup;
                }
            }
            return res;
        }

        /// <summary>
        /// The Tag is cleared so a reused combo is not refreshed as its former filter type until
        /// the caller sets a new Tag. Items are emptied and the drop-down row count is reset.
        /// </summary>
        private lanvariaComboBox2 GetComboBox()
        {
            lanvariaComboBox2 res = GetControl(typeof(lanvariaComboBox2)) as lanvariaComboBox2;
            res.Tag = null;
            res.Properties.Items.BeginUpdate();
            res.Properties.Items.Clear();
            res.Properties.Items.EndUpdate();
            res.Properties.DropDownRows = 20;
            return res;
        }

        /// <summary>
        /// Returns an unchecked two-state box; the BoolCounter case turns ThreeState back on.
        /// </summary>
        private lanvariaCheckBox GetCheckBox()
        {
            lanvariaCheckBox res = GetControl(typeof(lanvariaCheckBox)) as lanvariaCheckBox;
            res.Checked = false;
            res.ThreeState = false;
            return res;
        }

        /// <summary>
        /// Returned without a reset. BuildFilter sets the type and color, and sets dates only when
        /// the item supplies them.
        /// </summary>
        private lanvariaCalendarComboBox GetCalendarComboBox()
        {
            return GetControl(typeof(lanvariaCalendarComboBox)) as lanvariaCalendarComboBox;
        }

        /// <summary>
        /// Also returned without a reset; BuildFilter sets the type, color and, when supplied, the
        /// time.
        /// </summary>
        private lanvariaTimeComboBox GetTimeComboBox()
        {
            return GetControl(typeof(lanvariaTimeComboBox)) as lanvariaTimeComboBox;
        }

        /// <summary>
        /// Clears the Tag and the tree items so a reused set starts empty.
        /// </summary>
        private lanvariaComboCheckSet GetComboCheckSet()
        {
            lanvariaComboCheckSet res = GetControl(typeof(lanvariaComboCheckSet)) as lanvariaComboCheckSet;
            res.Tag = null;
            res.BoxTree.Items.Clear();
            res.BoxTree.Redraw();
            return res;
        }

        /// <summary>
        /// Empties the text; BuildFilter then writes "0" into numeric fields.
        /// </summary>
        private lanvariaTextEdit2 GetTextEdit()
        {
            lanvariaTextEdit2 res = GetControl(typeof(lanvariaTextEdit2)) as lanvariaTextEdit2;
            res.Text = "";
            return res;
        }

        /// <summary>
        /// Runs before a combo drops down. For combos tagged Operator, Task or Project it reloads
        /// the list from the server into the shared field, rebuilds the placeholder plus items, and
        /// restores the selection by GUID. For tagged check sets it keeps the checked GUIDs,
        /// rebuilds, sorts and redraws. Untagged controls are left alone.
        /// </summary>
        private void Combo_QueryPopUp(object sender, CancelEventArgs e)
        {
            if (sender is lanvariaComboBox2)
            {
                lanvariaComboBox2 comboBox = sender as lanvariaComboBox2;
                if (comboBox.Tag != null && comboBox.Tag is EFilterType)
                {
                    EFilterType filterType = (EFilterType)comboBox.Tag;
                    if (filterType == EFilterType.Operator)
                    {
                        operators = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operators);
                        Guid guid = Guid.Empty;
                        // The selection is saved as a GUID before Clear, because the items are
                        // recreated and their positions may change.
                        int index = comboBox.SelectedIndex;
                        if (index > -1)
                        {
                            guid = ((comboBox.Properties.Items[index]) as CDateTimeGuidStringIntFloat).GuidParam;
                        }
                        comboBox.Properties.Items.BeginUpdate();
                        comboBox.Properties.Items.Clear();
                        comboBox.Properties.Sorted = true;
                        CDateTimeGuidStringIntFloat empty = new CDateTimeGuidStringIntFloat();
                        empty.GuidParam = Guid.Empty;
                        empty.StringParam = Lang.Get(m_LangPref + "operatornotselected1", "<не выбран>");

                        comboBox.Properties.Items.Add(empty);
                        foreach (CDateTimeGuidStringIntFloat obj in operators)
                        {
                            int ii = comboBox.Properties.Items.Add(obj);
                            if (obj.GuidParam == guid)
                            {
                                index = ii;
                            }
                        }

                        comboBox.SelectedIndex = index;
                        comboBox.Properties.Items.EndUpdate();
                    }
                    else if (filterType == EFilterType.Task)
                    {
                        // Same steps as the Operator branch, but with the task list and the task
                        // placeholder.
                        tasks = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Tasks);
                        Guid guid = Guid.Empty;
                        int index = comboBox.SelectedIndex;
                        if (index > -1)
                        {
                            guid = ((comboBox.Properties.Items[index]) as CDateTimeGuidStringIntFloat).GuidParam;
                        }
                        comboBox.Properties.Items.BeginUpdate();
                        comboBox.Properties.Items.Clear();
                        comboBox.Properties.Sorted = true;
                        CDateTimeGuidStringIntFloat empty = new CDateTimeGuidStringIntFloat();
                        empty.GuidParam = Guid.Empty;
                        empty.StringParam = Lang.Get(m_LangPref + "tasknotselected1", "<не выбрана>");

                        comboBox.Properties.Items.Add(empty);
                        foreach (CDateTimeGuidStringIntFloat obj in tasks)
                        {
                            int ii = comboBox.Properties.Items.Add(obj);
                            if (guid == obj.GuidParam)
                            {
                                index = ii;
                            }
                        }

                        comboBox.SelectedIndex = index;
                        comboBox.Properties.Items.EndUpdate();
                    }
                    else if (filterType == EFilterType.Project)
                    {
                        // Same steps as the Operator branch, but with the project list and the
                        // project placeholder.
                        projects = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Projects);
                        Guid guid = Guid.Empty;
                        int index = comboBox.SelectedIndex;
                        if (index > -1)
                        {
                            guid = ((comboBox.Properties.Items[index]) as CDateTimeGuidStringIntFloat).GuidParam;
                        }
                        comboBox.Properties.Items.BeginUpdate();
                        comboBox.Properties.Items.Clear();
                        comboBox.Properties.Sorted = true;
                        CDateTimeGuidStringIntFloat empty = new CDateTimeGuidStringIntFloat();
                        empty.GuidParam = Guid.Empty;
                        empty.StringParam = Lang.Get(m_LangPref + "projectnotselected1", "<не выбран>");

                        comboBox.Properties.Items.Add(empty);
                        foreach (CDateTimeGuidStringIntFloat obj in projects)
                        {
                            int ii = comboBox.Properties.Items.Add(obj);
                            if (guid == obj.GuidParam)
                            {
                                index = ii;
                            }
                        }

                        comboBox.SelectedIndex = index;
                        comboBox.Properties.Items.EndUpdate();
                    }
                }
            }
            else if (sender is lanvariaComboCheckSet)
            {
                lanvariaComboCheckSet comboSet = sender as lanvariaComboCheckSet;
                if (comboSet.Tag != null && comboSet.Tag is EFilterType)
                {
                    EFilterType filterType = (EFilterType)comboSet.Tag;
                    if (filterType == EFilterType.OperatorSet)
                    {
                        // Checked GUIDs are collected before Clear, which discards the items and
                        // their checked state.
                        operators = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operators);
                        ArrayList alist = new ArrayList();
                        foreach (TreeSimpleItemInfo item in comboSet.Items)
                        {
                            if (item.Checked && item.Tag is Guid)
                                alist.Add(item.Tag);
                        }
                        comboSet.Items.Clear();
                        comboSet.Redraw();
                        foreach (CDateTimeGuidStringIntFloat obj in operators)
                        {
                            TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                            item.Text = obj.StringParam;
                            item.Tag = obj.GuidParam;
                            item.Checked = alist.Contains(obj.GuidParam);
                            comboSet.Items.Add(item);
                        }
                        comboSet.SortByName();
                        comboSet.RedrawFull();
                        comboSet.UpdateText();
                    }
                    else if (filterType == EFilterType.TaskSet)
                    {
                        // Same steps as the OperatorSet branch, but with tasks.
                        tasks = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Tasks);
                        ArrayList alist2 = new ArrayList();
                        foreach (TreeSimpleItemInfo item in comboSet.Items)
                        {
                            if (item.Checked && item.Tag is Guid)
                                alist2.Add(item.Tag);
                        }
                        comboSet.Items.Clear();
                        comboSet.Redraw();
                        foreach (CDateTimeGuidStringIntFloat obj in tasks)
                        {
                            TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                            item.Text = obj.StringParam;
                            item.Tag = obj.GuidParam;
                            item.Checked = alist2.Contains(obj.GuidParam);
                            comboSet.Items.Add(item);
                        }
                        comboSet.SortByName();
                        comboSet.RedrawFull();
                        comboSet.UpdateText();
                    }
                    else if (filterType == EFilterType.ProjectSet)
                    {
                        // Same steps as the OperatorSet branch, but with projects.
                        projects = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Projects);
                        ArrayList alist3 = new ArrayList();
                        foreach (TreeSimpleItemInfo item in comboSet.Items)
                        {
                            if (item.Checked && item.Tag is Guid)
                                alist3.Add(item.Tag);
                        }
                        comboSet.Items.Clear();
                        comboSet.Redraw();
                        foreach (CDateTimeGuidStringIntFloat obj in projects)
                        {
                            TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                            item.Text = obj.StringParam;
                            item.Tag = obj.GuidParam;
                            item.Checked = alist3.Contains(obj.GuidParam);
                            comboSet.Items.Add(item);
                        }
                        comboSet.SortByName();
                        comboSet.RedrawFull();
                        comboSet.UpdateText();
                    }
                }
            }
        }

        /// <summary>
        /// The setter discards the value, so assignments from outside have no effect; SetColors
        /// changes the color through base.BackColor.
        /// </summary>
        public override Color BackColor 
        { 
            get
            {
                return base.BackColor;
            }
            set
            {

            }
        }

        /// <summary>
        /// Attached by BuildFilter to task combos and task sets. Their list reloading is done by
        /// Combo_QueryPopUp.
        /// </summary>
        private void TaskCombo_QueryPopUp(object sender, CancelEventArgs e)
        {

        }

        private void TaskSetCombo_QueryPopUp(object sender, CancelEventArgs e)
        {

        }
    }
}
