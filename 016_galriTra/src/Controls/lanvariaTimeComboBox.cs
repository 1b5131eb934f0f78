/*
 * Provides a time or time-range picker combo box whose drop-down is a borderless, topmost popup
 * form hosting a circular calendar-time control. Each lanvariaTimeComboBox owns its own calendar
 * control but shares one CalendarTimeForm per thread, cached in a static table. Opening the
 * drop-down parents the control into that form and positions it under the combo, and closing
 * detaches it again. A selection stores the start and stop times, rewrites the text and raises
 * OnValueChanged, while typed text is parsed on Enter or focus loss when editing is allowed. The
 * popup's Deactivate closes it only after the mouse has left the combo, so a click back on the
 * combo is handled by the combo's own toggle.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions; 
using System.Threading;

namespace galriTra.Controls
{
    /// <summary>
    /// Borderless, topmost popup with no taskbar entry that docks a calendar-time control and
    /// passes its selections on through its own events; StartPosition is Manual, so ShowAt alone
    /// decides where it appears.
    /// </summary>
    public class CalendarTimeForm : lanvariaForm
    {
        private lanvariaCalendarTimeCtrl lanvariaCalendarTimeCtrl1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set while the mouse is outside the owning combo box. Both Deactivate handlers hide the
        /// popup only when this is true, so a click on the combo itself does not close the popup
        /// before the combo's toggle runs.
        /// </summary>
        private volatile bool m_ComboBoxMouseLeave;
        public bool ComboBoxLeave { get { return m_ComboBoxMouseLeave; } set { m_ComboBoxMouseLeave = value; } }
        public lanvariaCalendarTimeCtrl lanvariaCalendarTime { get {return lanvariaCalendarTimeCtrl1;} }
        public CalendarTimeForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lanvariaCalendarTimeCtrl1 = new lanvariaCalendarTimeCtrl();
			this.SuspendLayout();
			// 
			// lanvariaCalendarTimeCtrl1
			// 
			this.lanvariaCalendarTimeCtrl1.BackColor = System.Drawing.Color.White;
			this.lanvariaCalendarTimeCtrl1.ColorBorder = System.Drawing.Color.Black;
			this.lanvariaCalendarTimeCtrl1.ColorDefault = System.Drawing.Color.FromArgb(((System.Byte)(115)), ((System.Byte)(155)), ((System.Byte)(77)));
			this.lanvariaCalendarTimeCtrl1.ColorSelectedSector = System.Drawing.Color.FromArgb(((System.Byte)(227)), ((System.Byte)(233)), ((System.Byte)(219)));
			this.lanvariaCalendarTimeCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lanvariaCalendarTimeCtrl1.HoverSectorsTransparency = 30;
			this.lanvariaCalendarTimeCtrl1.StartDegree = 0;
			this.lanvariaCalendarTimeCtrl1.Location = new System.Drawing.Point(0, 0);
			this.lanvariaCalendarTimeCtrl1.Name = "lanvariaCalendarTimeCtrl1";
			this.lanvariaCalendarTimeCtrl1.Size = new System.Drawing.Size(272, 285);
			this.lanvariaCalendarTimeCtrl1.SizinghourIdentityAngleChange = 120F;
			this.lanvariaCalendarTimeCtrl1.SizinghourMaxTimes = 1;
			this.lanvariaCalendarTimeCtrl1.StatusBarHeight = 24;
			this.lanvariaCalendarTimeCtrl1.TabIndex = 0;
			this.lanvariaCalendarTimeCtrl1.Type = ECalendarType.ctPeriod;
			this.lanvariaCalendarTimeCtrl1.OnSelectedFirstDate += new galriTra.Controls.SelectedFirstDate_handler(this.lanvariaCalendarTimeCtrl1_OnSelectedFirstDate);
			this.lanvariaCalendarTimeCtrl1.OnCloseCrossClicked += new galriTra.Controls.CloseCrossClicked_handler(this.lanvariaCalendarTimeCtrl1_OnCloseCrossClicked);
			this.lanvariaCalendarTimeCtrl1.OnSelectedPeriod += new galriTra.Controls.SelectedPeriod_handler(this.lanvariaCalendarTimeCtrl1_OnSelectedPeriod);
			// 
			// CalendarTimeForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(272, 285);
			this.Controls.Add(this.lanvariaCalendarTimeCtrl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "CalendarTimeForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "CalendarTimeForm";
			this.TopMost = true;
			this.Activated += new System.EventHandler(this.CalendarTimeForm_Activated);
			this.Deactivate += new System.EventHandler(this.CalendarTimeForm_Deactivate);
			this.ResumeLayout(false);
		}
		#endregion

        private void lanvariaCalendarTimeCtrl1_OnCloseCrossClicked(object sender)
        {
            Hide();
        }

        /// <summary>
        /// Stores both ends before hiding and raising the event, so OnPeriodSelected handlers can
        /// read StartTime and StopTime.
        /// </summary>
        private void lanvariaCalendarTimeCtrl1_OnSelectedPeriod(object sender, DateTime datestart, DateTime datestop)
        {
            m_StartDate = datestart;
            m_StopDate = datestop;
            Hide();
            if (OnPeriodSelected != null) OnPeriodSelected(sender, EventArgs.Empty);
        }

        /// <summary>
        /// A first date closes the popup only when something listens to OnDateSelected; otherwise
        /// the popup stays open so the control can go on to pick the second end of a period.
        /// </summary>
        private void lanvariaCalendarTimeCtrl1_OnSelectedFirstDate(object sender, DateTime date)
        {
            m_StartDate = date;
            if (OnDateSelected != null)
            {
                Hide();
                OnDateSelected(sender, EventArgs.Empty);
            }
        }
        public event EventHandler OnPeriodSelected;
        public event EventHandler OnDateSelected;
        /// <summary>
        /// Both ends default to midnight of the day the form is created.
        /// </summary>
        private DateTime m_StartDate = DateTime.Today;
        public DateTime StartTime { get { return m_StartDate; } }
        private DateTime m_StopDate = DateTime.Today;
        public DateTime StopTime { get { return m_StopDate; } }

        private void CalendarTimeForm_Deactivate(object sender, System.EventArgs e)
        {
            if (m_ComboBoxMouseLeave)
            {
                // Hands activation back to the owner before the popup disappears.
                if (Owner != null) Owner.Activate();
                Hide();
            }
        }

        private void CalendarTimeForm_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// y holds the horizontal position and x the vertical one. The popup's right edge is
        /// aligned to right and its top to top, then clamped to the working area of the screen at
        /// that point. If it would run past the bottom, it is placed above the control instead.
        /// Example: top 700, Height 285, height 19 and working-area bottom 768 give 700 - 285 - 19
        /// = 396, so the popup ends at 681, the control's top edge.
        /// </summary>
        public void ShowAt(int right, int top, int height)
        {
            int y = right - Width, x = top;
            Rectangle r = Screen.GetWorkingArea(new Point(right, top));
            if (y < r.Left) y = r.Left;
            else if (y + Width > r.Right) y = r.Right - Width;

            if (x < r.Top) x = r.Top;
            else if (x + Height > r.Bottom) x = top - Height - height;

            Left = y;
            Top = x;
            Show();
        }

        /// <summary>
        /// Anchors at the bottom-right corner of the control's client area in screen coordinates,
        /// so the popup hangs below the control, right-aligned, and flips above it when there is no
        /// room; TopMost is cleared while showing and set again afterwards.
        /// </summary>
        public void ShowAt(Control control)
        {
            Point p;
            Rectangle r = control.ClientRectangle;
            p = new Point(r.Width, control.ClientRectangle.Height);
            p = control.PointToScreen(p);
            TopMost = false;
            ShowAt(p.X, p.Y, control.Height);
            TopMost = true;
        }
    }

    /// <summary>
    /// Combo preconfigured to pick a single date rather than a period.
    /// </summary>
    public class DateEditRepository : lanvariaCalendarComboBox
    {
        public DateEditRepository()
        {
            CalendarType = ECalendarType.ctDate;
        }
    }

    public class lanvariaTimeComboBox : lanvariaComboBox2
    {
        /// <summary>
        /// Owned by this combo; it is parented into the shared popup only while the drop-down is
        /// open and set back to no parent on close.
        /// </summary>
        private lanvariaCalendarTimeCtrl  timeCalendar;
        /// <summary>
        /// Default to 08:00 and 20:00 of the day the combo is created.
        /// </summary>
        private DateTime m_TimeStart;
        private DateTime m_TimeStop;

        #region Выпадение списка по нажатию

        /// <summary>
        /// Kept in fields so CanExpand can remove exactly the delegates it added.
        /// </summary>
        MouseEventHandler ComboExpandHandler;
        ButtonPressedEventHandler OnButtonPressed;

        public event System.EventHandler OnValueChanged;

        /// <summary>
        /// Shared by all instances; once a family is set, the Font setter substitutes it and scales
        /// the size.
        /// </summary>
        static FontFamily m_family = null;
        static float m_sizecoef = 1f;
        public static void SetLongFont(FontFamily family, float sizecoef)
        {
            // Zero or negative coefficients fall back to 1, so fonts are never scaled to a
            // non-positive size.
            m_sizecoef = sizecoef > 0 ? sizecoef : 1f;
            m_family = family;
        }

        #endregion


        /// <summary>
        /// Every read goes through the per-thread cache and can create a new form, so even the
        /// mouse enter and leave handlers may create one.
        /// </summary>
        private static CalendarTimeForm PopupForm { get { return GetCalendarTimeForm(); } }



        /// <summary>
        /// When false, the TimeStart and TimeStop setters leave EditValue untouched.
        /// </summary>
        bool m_bAutoUpdateEditValue = false;

        public lanvariaTimeComboBox()
        {
            Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);

            Properties.TextEditStyle = TextEditStyles.Standard;

            ComboExpandHandler = new MouseEventHandler(Properties_MouseDown);
            OnButtonPressed = new ButtonPressedEventHandler(Properties_ButtonClick);

            // This initial subscription matches CanExpand's default of true.
            Properties.MouseDown += ComboExpandHandler;
            Properties.ButtonClick += OnButtonPressed;



            m_TimeStart = DateTime.Today.AddHours(8);
            m_TimeStop = DateTime.Today.AddHours(20);

            timeCalendar = new lanvariaCalendarTimeCtrl();
            timeCalendar.Type = ECalendarType.ctPeriod;
            timeCalendar.Dock = DockStyle.Fill;
            timeCalendar.OnCloseCrossClicked +=new CloseCrossClicked_handler(timeCalendar_OnCloseCrossClicked);
            timeCalendar.OnSelectedFirstDate += new SelectedFirstDate_handler(timeCalendar_OnSelectedFirstDate);
            timeCalendar.OnSelectedPeriod += new SelectedPeriod_handler(timeCalendar_OnSelectedPeriod);

            Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            if (DesignMode) Height = 19;

            m_UseScroll = false;
            // SetColors can only push MainColor into timeCalendar from this point, once the
            // control exists.
            SetColors();
        }

        [DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            // Example: after SetLongFont(family, 1.2f), assigning an 11px font stores a 13.2px
            // font in that family, keeping its style and unit.
            set
            {
                if (m_family != null && value != null)
                    base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
                else base.Font = value;
            }
        }

        public ECalendarType CalendarType
        {
            get { return timeCalendar.Type; }
            set
            {
                if (timeCalendar.Type != value)
                {
                    timeCalendar.Type = value;
                }
            }
        }

        public DateTime TimeStart { get { return m_TimeStart; } set { m_TimeStart = value; UpdateEditValue(); } }
        public DateTime TimeStop { get { return m_TimeStop; } set { m_TimeStop = value; UpdateEditValue(); } }

        public new Color MainColor
        {
            get
            {
                return base.MainColor;
            }
            set
            {
                base.MainColor = value;
                SetColors();
            }
        }

        public bool AutoUpdateEditValue { get { return m_bAutoUpdateEditValue; } set { m_bAutoUpdateEditValue=value; } }

        /// <summary>
        /// Example in period mode: start 08:00 and stop 20:00 give "08:00 - 20:00" in the current
        /// culture's short time format, while MinValue or MaxValue at either end clears the value.
        /// Calendar types other than period and date leave EditValue unchanged.
        /// </summary>
        void UpdateEditValue()
        {
            if (m_bAutoUpdateEditValue)
            {
                if (CalendarType == ECalendarType.ctPeriod)
                {
                    if (m_TimeStart != DateTime.MinValue && m_TimeStart != DateTime.MaxValue
                        && m_TimeStop != DateTime.MinValue && m_TimeStop != DateTime.MaxValue)
                        EditValue = m_TimeStart.ToShortTimeString() + " - " + m_TimeStop.ToShortTimeString();
                    else EditValue = "";
                }
                else if (CalendarType == ECalendarType.ctDate)
                {
                    if (m_TimeStart != DateTime.MinValue && m_TimeStart != DateTime.MaxValue)
                        EditValue = m_TimeStart.ToShortTimeString();
                    else EditValue = "";
                }
            }
        }


        private bool m_bCanExpand = true;
        [DefaultValue(true)]
        public bool CanExpand
        {
            get { return m_bCanExpand; }
            set
            {
                // Acting only on a real change keeps each handler subscribed at most once;
                // exceptions while changing subscriptions are swallowed.
                if (m_bCanExpand != value)
                {
                    m_bCanExpand = value;
                    try
                    {
                        if (value)
                        {
                            Properties.MouseDown += ComboExpandHandler;
                            Properties.ButtonClick += OnButtonPressed;
                        }
                        else
                        {
                            Properties.MouseDown -= ComboExpandHandler;
                            Properties.ButtonClick -= OnButtonPressed;
                        }
                    }
                    catch { }
                }
            }
        }
        [DefaultValue(true)]
        public bool AllowEdit
        {
            // Editing counts as allowed whenever the text editor is not disabled.
            get { return Properties.TextEditStyle != TextEditStyles.DisableTextEditor; }
            set
            {
                if (value)
                {
                    Properties.TextEditStyle = TextEditStyles.Standard;
                }
                else
                {
                    Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                }
            }
        }

        public void InitValues()
        {
            timeCalendar.InitValues();
        }

        /// <summary>
        /// Toggles the popup on a left click inside the client area inset by one pixel, but only
        /// when text editing is off; with editing on, the button handler does this instead.
        /// </summary>
        private void Properties_MouseDown(object sender, MouseEventArgs e)
        {
            if (AllowEdit) return;
            if (e.Button == MouseButtons.Left)
            {
                Rectangle rect = ClientRectangle;
                rect.Inflate(-1, -1);
                if (rect.Contains(e.X, e.Y))
                {
                    if (PopupForm.Visible)
                    {
                        PopupForm.Hide();
                        timeCalendar.Hide();
                        // Detaching frees the shared popup to host another combo's calendar
                        // control.
                        timeCalendar.Parent = null;
                    }
                    else
                    {
                        timeCalendar.Parent = PopupForm;
                        timeCalendar.Show();
                        PopupForm.ShowAt(this);
                        PopupForm.BringToFront();
                    }
                }
            }
        }

        private void timeCalendar_OnCloseCrossClicked(object sender)
        {
            PopupForm.Hide();
        }

        private void timeCalendar_OnSelectedFirstDate(object sender, DateTime date)
        {
            // In period mode the first date is ignored, so the popup stays open for the second
            // end.
            if (timeCalendar.Type == ECalendarType.ctDate)
            {
                PopupForm.Hide();
                timeCalendar.Hide();
                timeCalendar.Parent = null;
                m_TimeStart = date;
                // A single date sets both ends to the same value.
                m_TimeStop = m_TimeStart;
                SetText();
                if (OnValueChanged != null) OnValueChanged(this, new EventArgs());
            }
        }

        private void timeCalendar_OnSelectedPeriod(object sender, DateTime datestart, DateTime datestop)
        {
            if (timeCalendar.Type == ECalendarType.ctPeriod)
            {
                PopupForm.Hide();
                timeCalendar.Hide();
                timeCalendar.Parent = null;
                m_TimeStart = datestart;
                m_TimeStop = datestop;
                SetText();
                if (OnValueChanged != null) OnValueChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Acts on the current thread's form; besides hiding it, it empties the form's controls,
        /// dropping whichever calendar control was hosted.
        /// </summary>
        private static void PopupForm_Deactivate(object sender, System.EventArgs e)
        {
            if(PopupForm.ComboBoxLeave)
            {
                 if(PopupForm.Owner!=null)PopupForm.Owner.Activate();
                 PopupForm.Hide();
                 PopupForm.Controls.Clear();
            }
        }

        /// <summary>
        /// Unlike UpdateEditValue, this writes Text directly and does not check for MinValue or
        /// MaxValue.
        /// </summary>
        public void SetText()
        {
            if(timeCalendar.Type == ECalendarType.ctPeriod)
                Text = m_TimeStart.ToShortTimeString() + " - " + m_TimeStop.ToShortTimeString();
            else
                Text = m_TimeStart.ToShortTimeString();
        }

        /// <summary>
        /// The null check covers calls made before the constructor has created timeCalendar.
        /// </summary>
        protected override void SetColors()
        {
            base.SetColors();
            if(timeCalendar!=null)
            {
                timeCalendar.ColorDefault    = MainColor;
                timeCalendar.ColorSelectedSector = Color.White;
            }
            
        }

        /// <summary>
        /// Shows the stored times once the control has loaded.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            SetText();
        }

        /// <summary>
        /// Parses typed text split on the dash: one token for a single time, two for "start -
        /// stop". Any other count, or a parse failure, leaves the
        /// stored times as they were, and SetText then rewrites the text from those times.
        /// </summary>
        protected void TrySetManualPeriod()
        {
            string txt = Text;
            DateTime oldStart = m_TimeStart;
            DateTime oldStop = m_TimeStop;
            // Each match is a run of characters without a dash. Example: "20:00 - 08:00" yields
            // "20:00 " and " 08:00", which are trimmed before parsing. Extra dashes give more
            // pieces, and the text is then ignored.
            Regex regSpace = new Regex(@"([^-]+)");
            MatchCollection matches = regSpace.Matches(txt);
            // One piece is accepted only in date mode and two only in period mode; any mismatch
            // changes nothing.
            if(matches.Count == 1 && CalendarType == ECalendarType.ctDate)
            {
                string start = matches[0].Groups[1].ToString().Trim();
                try
                {
                    // A time-only string parses to that time on the current date.
                    DateTime dtStart = DateTime.Parse(start);
                    m_TimeStart =dtStart;
                    timeCalendar.TimeStart =dtStart;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
            else if (matches.Count == 2 && CalendarType == ECalendarType.ctPeriod) 
            {
                string start = matches[0].Groups[1].ToString().Trim();
                string stop  = matches[1].Groups[1].ToString().Trim();
                try
                {
                    DateTime dtStart = DateTime.Parse(start);
                    DateTime dtStop  = DateTime.Parse(stop);

                    // Reversed or equal ends are swapped, so "20:00 - 08:00" stores 08:00 as the
                    // start and 20:00 as the stop.
                    if (dtStop > dtStart)
                    {
                        m_TimeStart = dtStart;
                        m_TimeStop = dtStop;
                    }
                    else
                    {
                        m_TimeStart = dtStop;
                        m_TimeStop = dtStart;
                    }
                    timeCalendar.TimeStart = m_TimeStart;
                    timeCalendar.TimeStop = m_TimeStop;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
            SetText();
            // SetText always normalises the text, but OnValueChanged fires only when either end
            // actually changed.
            if ((m_TimeStart != oldStart || m_TimeStop != oldStop) && OnValueChanged != null) OnValueChanged(this, new EventArgs());
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Enter commits the typed text.
            if (AllowEdit && e.KeyChar==(char)13)
            {
                TrySetManualPeriod();
            }
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (AllowEdit)
            {
                TrySetManualPeriod();
            }
        }

        /// <summary>
        /// Keeps one popup per thread, since a WinForms form belongs to the thread that created it.
        /// A missing or disposed entry is replaced by a new form with its designer-created calendar
        /// control removed, so it hosts only combo-owned controls, and its Deactivate event is
        /// wired to PopupForm_Deactivate.
        /// </summary>
        private static CalendarTimeForm GetCalendarTimeForm()
        {
            Thread thr = Thread.CurrentThread;
            CalendarTimeForm f = null;
            if (htForms.Contains(thr))
            {
                f = htForms[thr] as CalendarTimeForm;
            }
            if (f == null || f.IsDisposed)
            {
                f = new CalendarTimeForm();
                f.Controls.Clear();
                f.Deactivate += new EventHandler(PopupForm_Deactivate);
                htForms[thr] = f;
            }
            return f;
        }
        static Hashtable htForms = new Hashtable();

        /// <summary>
        /// Disposes every cached popup and empties the table; later reads of PopupForm create fresh
        /// forms.
        /// </summary>
        public static void ClearFormHash()
        {
            foreach (DictionaryEntry de in htForms)
            {
                if (de.Value is CalendarTimeForm)
                {
                    (de.Value as CalendarTimeForm).Dispose();
                }
            }
            htForms.Clear();
        }

        /// <summary>
        /// Toggles the popup from the button only when editing is allowed.
        /// </summary>
        private void Properties_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            if (!AllowEdit) return;
            Rectangle rect = ClientRectangle;
            rect.Inflate(-1, -1);

            if (PopupForm.Visible)
            {
                PopupForm.Hide();
                timeCalendar.Hide();
                timeCalendar.Parent = null;
            }
            else
            {
                // Reset here so a leave recorded earlier does not make the first deactivation
                // close the new popup.
                PopupForm.ComboBoxLeave = false;
                timeCalendar.Parent = PopupForm;
                timeCalendar.Show();
                PopupForm.ShowAt(this);
                PopupForm.BringToFront();
            }
        }

        /// <summary>
        /// Records that the mouse has left, so the next deactivation of the popup closes it.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (PopupForm.Visible)
                PopupForm.ComboBoxLeave = true;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Clears the flag so a click back on the combo leaves closing to the combo's own
            // toggle.
            if (PopupForm.Visible)
                PopupForm.ComboBoxLeave = false;
            base.OnMouseEnter(e);    
        }
    }
}
