/*
 * A date or date-range picker built on lanvariaComboBox2. The text box holds one date or a "start
 * - stop" pair, edited slot by slot through a mask taken from the current culture's short date
 * pattern, and a calendar popup offers mouse selection. Every combo box on a thread shares one
 * CalendarForm cached in the static htForms table, and PopupForm returns it after rebinding the
 * form's events to the instance that asked. The hosted ICalendarControl is one of two controls
 * chosen by a view number read from the registry and saved back to it, and it is rebuilt whenever
 * that view changes. Calendar events, form events and typed text that settle new dates update
 * m_DateStart and m_DateStop, rewrite Text through SetText and raise OnValueChanged, which typed
 * text raises only when a date changed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using galriTra;


namespace galriTra.Controls
{
	/// <summary>
	/// The popup opens through Properties_MouseDown when the text editor is disabled and through
	/// Properties_ButtonClick when it is enabled, so for any AllowEdit value only one of them acts.
	/// </summary>
	public class lanvariaCalendarComboBox : lanvariaComboBox2
	{
        /// <summary>
        /// Backing delegate for OnValueChanged. It is null while nobody subscribes, which is why
        /// every place that raises it checks for null first.
        /// </summary>
        private EventHandler m_OnValueChanged = null;
        public event EventHandler OnValueChanged
        {
            add { m_OnValueChanged = (EventHandler)Delegate.Combine(m_OnValueChanged, value); }
            remove { m_OnValueChanged = (EventHandler)Delegate.Remove(m_OnValueChanged, value); }
        }

        /// <summary>
        /// Digit-slot template for ProcessCmdKey, where '0' marks an editable position and any
        /// other character a fixed separator. An empty or null value hands every key back to the
        /// base control unchanged.
        /// </summary>
        private string m_Mask = "";

        public string Mask
        {
            get { return m_Mask; }
            set
            {
                if (m_Mask != value)
                {
                    m_Mask = value;
                }
            }
        }

        /// <summary>
        /// Hand-rolled digit editing driven by Mask, where every '0' marks a digit slot and every
        /// other character is a separator. Once Mask is set, this method returns true for every
        /// key except Enter and Tab, including Backspace and letters. Other keys that no branch
        /// below handles are therefore swallowed and do nothing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (Mask == "" || Mask == null)
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }

            // Editing works position by position, so Text must line up one-to-one with Mask;
            // SetText pads month and day to two digits for this reason. While the lengths differ,
            // every key is swallowed.
            if (Text.Length != Mask.Length)
            {
                return true;
            }

            // A negative length is turned into the same range counted forward. Start 10 with
            // length -3 becomes start 7 with length 3, so the code below can treat SelectionStart
            // as the left edge.
            if (SelectionLength < 0)
            {
                int selectionLength = -SelectionLength;
                SelectionStart -= selectionLength;
                SelectionLength = selectionLength;
            }

            // D0 to D9 and NumPad0 to NumPad9 are contiguous ranges in the Keys enum, so the
            // offset from D0 or NumPad0 is the digit's value. The null character means no digit
            // key was pressed.
            char charPressed = '\0';
            //Цифра сверху
            if (keyData >= Keys.D0 && keyData <= Keys.D9)
            {
                charPressed = (char)('0' + (keyData - Keys.D0));
            }
            //Цифра справа
            else if (keyData >= Keys.NumPad0 && keyData <= Keys.NumPad9)
            {
                charPressed = (char)('0' + (keyData - Keys.NumPad0));
            }

            if (charPressed != '\0')
            {
                // The digit lands in the first slot at or after the caret, skipping separators.
                // With Mask "00/00/0000 - 00/00/0000" and the caret at 2 (a '/'), the digit goes
                // to position 3 and position 4 becomes the selected slot. Typing into the last
                // slot (22) finds no later slot, so the caret moves to 23 with nothing selected.
                if (SelectionStart < Mask.Length)
                {
                    int maskCharPosition = Mask.IndexOf('0', SelectionStart);

                    if (maskCharPosition != -1)
                    {
                        Text = Text.Substring(0, maskCharPosition) + charPressed + Text.Substring(maskCharPosition + 1);
                        int nextMaskPosition = Mask.IndexOf('0', maskCharPosition + 1);

                        if (nextMaskPosition != -1)
                        {
                            SelectionStart = nextMaskPosition;
                            SelectionLength = 1;
                        }
                        else
                        {
                            SelectionStart = maskCharPosition + 1;
                        }
                    }
                }
            }
            else if (keyData == Keys.End)
            {
                // End and Home select the last or first digit slot rather than the end or start of
                // the text, so the caret does not rest on a separator.
                int lastMaskPosition = Mask.LastIndexOf('0');

                if (lastMaskPosition != -1)
                {
                    SelectionStart = lastMaskPosition;
                    SelectionLength = 1;
                }
            }
            else if (keyData == Keys.Home)
            {
                int firstMaskPosition = Mask.IndexOf('0');
                if (firstMaskPosition != -1)
                {
                    SelectionStart = firstMaskPosition;
                    SelectionLength = 1;
                }
            }
            else if (keyData == Keys.Left)
            {
                // Left searches backward from one before the caret. From slot 3 it finds slot 1,
                // jumping over the separator at 2; at position 0 it stays on slot 0.
                int start = SelectionStart > 0 ? SelectionStart - 1 : 0;
                int firstMaskPosition = Mask.LastIndexOf('0', start);
                if (firstMaskPosition != -1)
                {
                    SelectionStart = firstMaskPosition;
                    SelectionLength = 1;
                }
            }
            else if (keyData == Keys.Right)
            {
                // Right searches forward from one past the caret, clamped to the last index. From
                // slot 1 it skips the separator at 2 and lands on 3.
                int start = SelectionStart < Mask.Length - 1 ? SelectionStart + 1 : Mask.Length - 1;
                int firstMaskPosition = Mask.IndexOf('0', start);
                if (firstMaskPosition != -1)
                {
                    SelectionStart = firstMaskPosition;
                    SelectionLength = 1;
                }
            }
            else if (keyData == Keys.Enter || keyData == Keys.Tab || keyData == (Keys.Tab | Keys.Shift))
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
            return true;
        }

        /// <summary>
        /// The wheel moves the selected slot the way Left and Right do: a positive Delta (scrolling
        /// up) steps to the previous digit slot, and any other Delta steps to the next one. Nothing
        /// moves while the Text and Mask lengths differ.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (Text.Length != Mask.Length)
            {
                return;
            }

            if (e.Delta > 0)
            {
                //Вверх
                int start = SelectionStart > 0 ? SelectionStart - 1 : 0;
                int firstMaskPosition = Mask.LastIndexOf('0', start);

                if (firstMaskPosition != -1)
                {
                    SelectionStart = firstMaskPosition;
                    SelectionLength = 1;
                }
            }
            else
            {
                //Вниз
                int start = SelectionStart < Mask.Length - 1 ? SelectionStart + 1 : Mask.Length - 1;
                int firstMaskPosition = Mask.IndexOf('0', start);

                if (firstMaskPosition != -1)
                {
                    SelectionStart = firstMaskPosition;
                    SelectionLength = 1;
                }
            }
        }

        /// <summary>
        /// Every read goes through GetCalendarForm, which rebinds the shared form's events to this
        /// instance. FindShownForm only looks up the form and is used where no rebinding is wanted.
        /// </summary>
        private CalendarForm PopupForm
        {
            get
            {
                return GetCalendarForm();
            }
        }

		/// <summary>
		/// Editable maps to TextEditStyles.Standard and read-only maps to DisableTextEditor. The
		/// value also decides which of the mouse-down and button-click handlers opens the popup.
		/// </summary>
		public bool AllowEdit
		{
			get
			{
				return !(this.Properties.TextEditStyle == TextEditStyles.DisableTextEditor);
			}
			set
			{
				if(value)
				{
					this.Properties.TextEditStyle = TextEditStyles.Standard;
				}
				else
				{
                    this.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
				}
			}
		}
		/// <summary>
		/// A null m_family makes the Font setter pass fonts through unscaled until SetLongFont is
		/// called.
		/// </summary>
		static lanvariaCalendarComboBox()
		{
			m_family = null;
			m_sizecoef = 1.0F;
			htForms = new Hashtable();
		}
		/// <summary>
		/// Prefix for the two language keys read in SetLanguage, giving for example
		/// "cli.controls.calendar.dateselection".
		/// </summary>
		private string m_LangPref = "cli.controls.calendar.";

		/// <summary>
		/// The hosted calendar. When the view number changes it is replaced rather than
		/// reconfigured, and each replacement needs its four events wired to the handlers below.
		/// </summary>
		ICalendarControl calendar = null;

		private DateTime m_DateStart;
		private DateTime m_DateStop;

		private bool m_bCanExpand = true;

        /// <summary>
        /// These delegates are kept in fields so that CanExpand can detach the same instances the
        /// constructor attached.
        /// </summary>
        private MouseEventHandler ComboExpandHandler=null;
        private ButtonPressedEventHandler OnButtonPressed = null; 

		/// <summary>
		/// Handlers for the shared form's own events. They are created once so GetCalendarForm can
		/// attach the same instances on every access.
		/// </summary>
		private Selected_handler h_OnSelected;
		private Selected_handler h_OnHover;
		private CalendarForm.ViewChangedHandler h_OnViewChanged;


		/// <summary>
		/// The constructor builds the mask before any later SetText call, wires the popup triggers
		/// and picks the calendar control from the saved view.
		/// </summary>
		public lanvariaCalendarComboBox()
		{
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );

            this.SetLanguage();
			h_OnSelected = new Selected_handler(f_OnSelected);
			h_OnHover = new Selected_handler(f_OnHover);
			h_OnViewChanged = new CalendarForm.ViewChangedHandler(f_OnViewChanged);

            this.Properties.TextEditStyle = TextEditStyles.Standard;
            // Worked example: the pattern "M/d/yyyy" becomes "09/09/0000", the edit mask becomes
            // "09/09/0000 - 09/09/0000", and Mask becomes "00/00/0000 - 00/00/0000". That is 23
            // characters, the same length as SetText's "MM/dd/yyyy - MM/dd/yyyy" output.
            string patt = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            patt = patt.Replace("yyyy", "0000").Replace("MM", "09").Replace("dd", "09");
            patt = patt.Replace("M", "09").Replace("d", "09");
            this.Properties.Mask.EditMask = string.Format("{0} - {0}", patt);
            this.Properties.Mask.MaskType = EMaskType.Simple;
            this.Properties.Mask.PlaceHolder = ' ';
            this.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.Mask = System.Text.RegularExpressions.Regex.Replace(this.Properties.Mask.EditMask, "[0-9]", "0");
            
            ComboExpandHandler = new MouseEventHandler(Properties_MouseDown);
            this.Properties.MouseDown += ComboExpandHandler;
            OnButtonPressed = new ButtonPressedEventHandler(Properties_ButtonClick);
            this.Properties.ButtonClick += OnButtonPressed;
            
            #region выбираем календарь
            
            // The initial range is today, from midnight to 23:59:59.964, because 23.99999 hours is
            // 86399.964 seconds.
            m_DateStart = DateTime.Today;
            m_DateStop = m_DateStart.AddHours(23.99999);

            // View 1 selects lanvariaCalendarCtrl and view 2 selects lanvariaCalendarCtrl2, with 2
            // as the default when the registry has no value. Setting CalendarView here also
            // creates this thread's shared form if none exists yet.
            int view = galriTra.ClientStatic.Registry_GetInt("calendarView", 2);

            PopupForm.CalendarView = view;

            switch (view)
            {
                case 1:
                    calendar = new lanvariaCalendarCtrl();
                    break;
                case 2:
                    calendar = new lanvariaCalendarCtrl2();
                    break;
            }

            // The new control starts in period mode, matching the two-date mask built above.
            calendar.Type = ECalendarType.ctPeriod;
            calendar.OnCloseCrossClicked += new CloseCrossClicked_handler(calendar_OnCloseCrossClicked);
            calendar.OnSelectedFirstDate += new SelectedFirstDate_handler(calendar_OnSelectedFirstDate);
            calendar.OnSelectedPeriod += new SelectedPeriod_handler(calendar_OnSelectedPeriod);
            calendar.OnSelected += new Selected_handler(calendar_OnSelected);
            #endregion

			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );

			if(base.DesignMode)
			{
				this.Height = 19;
			}

			// SetColors runs last because it styles the calendar, which only exists from this
			// point on.
			this.m_UseScroll = false;
			this.SetColors();
		}        

		static FontFamily m_family;
		static float m_sizecoef;
		/// <summary>
		/// Sets font substitution shared by all instances and passes it on to
		/// lanvariaCalendarCtrl2. A coefficient of zero or less is stored as 1. Fonts already
		/// assigned keep their family until Font is set again.
		/// </summary>
		public static void SetLongFont(FontFamily family, float sizecoef)
		{
            lanvariaCalendarCtrl2.SetLongFont(family, sizecoef);

            m_sizecoef = sizecoef > 0 ? sizecoef : 1f;
			m_family = family;
        }


		[DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
		public override Font Font 
		{
			get
			{
				return base.Font;
			}
			set
			{
				// With a family set, only the family and size change. 11px with a coefficient of
				// 1.2 becomes 13.2px in m_family, with the style and unit kept.
				if(m_family != null && value != null)
				{
					base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
				}
				else
				{
					base.Font = value;
				}
			}
		}

        private string textPeriod = "#Выбор периода";
        private string textDate = "#Выбор даты";
		/// <summary>
		/// Looks up both popup titles by key, using the given literals as fallbacks.
		/// </summary>
		private void SetLanguage()
		{
            this.textDate = lanvaria.Objects.Lang.Get(this.m_LangPref + "dateselection", "Выбор даты");
            this.textPeriod = lanvaria.Objects.Lang.Get(this.m_LangPref + "dateperiodselection", "Выбор периода");
        }

		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing);
		}

		/// <summary>
		/// Hides the base property so that a colour change also restyles the hosted calendar
		/// through SetColors.
		/// </summary>
		public new Color MainColor
		{
			get
			{
				return base.MainColor;
			}
			set
			{
				base.MainColor = value;
				this.SetColors();
			}
		}

		/// <summary>
		/// Switching between date and period mode also rebuilds the mask, because the two modes
		/// produce text of different lengths. Setting the same value does nothing.
		/// </summary>
		public ECalendarType CalendarType
		{
			get
			{
				return calendar.Type;
			}
			set
			{
                if (calendar.Type != value)
                {
                    calendar.Type = value;
                    SetMask();
                }
			}
		}

        /// <summary>
        /// Uses the same pattern conversion as the constructor. Period mode repeats the pattern
        /// around " - " and date mode uses it alone. Mask is then recomputed from the new edit mask
        /// so that ProcessCmdKey follows it.
        /// </summary>
        public void SetMask()
        {
            string patt = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            patt = patt.Replace("yyyy", "0000").Replace("MM", "09").Replace("dd", "09");
            patt = patt.Replace("M", "09").Replace("d", "09");
            if (calendar.Type == ECalendarType.ctPeriod)
            {
                this.Properties.Mask.EditMask = string.Format("{0} - {0}", patt);
                this.Properties.Mask.MaskType = EMaskType.Simple;
            }
            else
            {
                this.Properties.Mask.EditMask = patt;
                this.Properties.Mask.MaskType = EMaskType.Simple;
            }
            this.Mask = System.Text.RegularExpressions.Regex.Replace(this.Properties.Mask.EditMask, "[0-9]", "0");
        }

		/// <summary>
		/// Stores the start, passes it to the calendar and, if AutoUpdateEditValue is on, rewrites
		/// EditValue. It does not call SetText or raise OnValueChanged.
		/// </summary>
		public DateTime DateStart
		{
			get
			{
				return this.m_DateStart;
			}
			set
			{
				this.m_DateStart = value;
				calendar.DateStart = this.m_DateStart;

				this.UpdateEditValue();
			}
		}

		public DateTime DateStop
		{
			get
			{
				return m_DateStop;
			}
			set
			{
				// The stored stop is moved to 23:59:59.964 of its day, while the calendar receives
				// the value as it was passed in.
				this.m_DateStop = value.Date.AddHours(23.99999);
				calendar.DateStop = value;

				this.UpdateEditValue();
			}
		}

		private bool m_bAutoUpdateEditValue = false;
		public bool AutoUpdateEditValue
		{
			get
			{
				return m_bAutoUpdateEditValue;
			}
			set
			{
				m_bAutoUpdateEditValue = value;
			}
		}

		/// <summary>
		/// Acts only when AutoUpdateEditValue is set. DateTime.MinValue or MaxValue on a required
		/// bound counts as no date and clears EditValue. Otherwise the dates are written with
		/// ToShortDateString, joined by " - " in period mode.
		/// </summary>
		private void UpdateEditValue()
		{
            if (this.m_bAutoUpdateEditValue)
			{
				if(this.CalendarType == ECalendarType.ctPeriod)
				{
					if(this.m_DateStart != DateTime.MinValue && this.m_DateStart != DateTime.MaxValue
						&& this.m_DateStop != DateTime.MinValue && this.m_DateStop != DateTime.MaxValue)
					{
						this.EditValue = 
							this.m_DateStart.ToShortDateString() + " - " + this.m_DateStop.ToShortDateString();
					}
					else
					{
						this.EditValue = "";
					}
				}
				else if(this.CalendarType == ECalendarType.ctDate)
				{
					if(this.m_DateStart != DateTime.MinValue && this.m_DateStart != DateTime.MaxValue)
					{
						this.EditValue = this.m_DateStart.ToShortDateString();
					}
					else
					{
						this.EditValue = "";
					}
				}
			}
		}

		/// <summary>
		/// Mask and text are rebuilt once loading finishes, so both reflect whatever CalendarType
		/// and dates were set before then.
		/// </summary>
		protected override void OnLoaded()
		{
			base.OnLoaded ();
            SetMask();
			SetText();
		}

		/// <summary>
		/// In an editable box, Enter commits the typed text; losing focus below does the same.
		/// </summary>
		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
            base.OnKeyPress(e);
            if (this.AllowEdit && e.KeyChar == '\r')
			{
				this.TrySetManualPeriod();
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
            if (this.AllowEdit)
			{
				this.TrySetManualPeriod();
			}
		}
		
		/// <summary>
		/// Parses Text with DateTime.Parse under the current culture. Date mode needs text without
		/// " - ", and period mode needs " - " after at least one character. A parse failure is
		/// logged and leaves the dates unchanged. Text is always rewritten from the stored dates
		/// afterwards, so unparsable or mismatched input is replaced, and OnValueChanged fires only
		/// when a bound changed.
		/// </summary>
		protected void TrySetManualPeriod()
		{
			string s = this.Text;
			DateTime oldStart = this.m_DateStart;
			DateTime oldStop = this.m_DateStop;

			int idx = s.IndexOf(" - ");

			if(idx < 0 && this.calendar.Type == ECalendarType.ctDate)
			{
				string SinlgeDateStr = s;

				try
				{
					DateTime SinlgeDate = DateTime.Parse(SinlgeDateStr);

					this.m_DateStart = SinlgeDate;
					this.calendar.DateStart = SinlgeDate;
				}
				catch (Exception ex)
				{
					galriTra.ClientStatic.Log(ex);
				}
			}
			else if(idx > 0 && calendar.Type == ECalendarType.ctPeriod)
			{
				try
				{
					string d1 = s.Substring(0, idx);
					string d2 = s.Substring(idx + 3, s.Length - idx - 3);

					DateTime dt1 = DateTime.Parse(d1);
					DateTime dt2 = DateTime.Parse(d2);

					// A later first date and an earlier second date are swapped. Equal dates take
					// the else branch, which gives the same result.
					if(dt2 > dt1)
					{
						this.m_DateStart = dt1;
						// The stop covers its whole day, up to 23:59:59.964.
						this.m_DateStop = dt2.Date.AddHours(23.99999);
					}
					else
					{
						this.m_DateStart = dt2;
						this.m_DateStop = dt1.Date.AddHours(23.99999);
					}

					calendar.DateStart = this.m_DateStart;
					calendar.DateStop = this.m_DateStop;
				}
				catch (Exception ex)
				{
					galriTra.ClientStatic.Log(ex);
				}
			}

			SetText();
			if ((this.m_DateStart != oldStart || this.m_DateStop != oldStop) && m_OnValueChanged != null)
			{
				m_OnValueChanged(this, new EventArgs());
			}
		}

	    [ DefaultValue(true) ]
		public bool CanExpand
		{
			get
			{
				return m_bCanExpand;
			}
			set
			{
                // The inequality check stops the handlers from being attached twice, because the
                // constructor already attached them and m_bCanExpand starts as true.
                if (m_bCanExpand != value)
                {
                    m_bCanExpand = value;
                    try
                    {
                        if (value == true)
                        {
                            this.Properties.MouseDown += ComboExpandHandler;
                            this.Properties.ButtonClick += OnButtonPressed;
                        }
                        else
                        {
                            this.Properties.MouseDown -= ComboExpandHandler;
                            this.Properties.ButtonClick -= OnButtonPressed;
                        }
                    }
                    catch { }
                }
            }
        }

		public void InitValues()
		{
			calendar.InitValues();
		}
		
		/// <summary>
		/// The calendar's close cross only hides the form; the dates stay as they were.
		/// </summary>
		private void calendar_OnCloseCrossClicked(object sender)
		{
			PopupForm.Hide();
		}

		/// <summary>
		/// Acts only in date mode. The control is hidden and unparented so the shared form keeps no
		/// control from this instance. The stop is set to 23:59:54 of that day, because
		/// 23.998333333333335 hours is 86394 seconds.
		/// </summary>
		private void calendar_OnSelectedFirstDate(object sender, DateTime date)
		{
			if(this.calendar.Type == ECalendarType.ctDate)
			{
				PopupForm.Hide();

				calendar.Hide();
				calendar.Parent = null;

				this.m_DateStart = date;
				this.m_DateStop = this.m_DateStart.Date.AddHours(23.998333333333335);

				this.SetText();
				if (m_OnValueChanged != null)
                {
                    m_OnValueChanged(this, new EventArgs());
                }
			}
		}

		/// <summary>
		/// Period counterpart of the handler above. The stop is taken from the date part of
		/// datestop, at 23:59:54.
		/// </summary>
		private void calendar_OnSelectedPeriod(object sender, DateTime datestart, DateTime datestop)
		{
			if(this.calendar.Type == ECalendarType.ctPeriod)
			{
				PopupForm.Hide();

				calendar.Hide();
				calendar.Parent = null;
	
				this.m_DateStart = datestart;
				this.m_DateStop = datestop.Date.AddHours(23.998333333333335);
	
				this.SetText();
				if (m_OnValueChanged != null)
                {
                    m_OnValueChanged(this, new EventArgs());
                }
			}
		}

		/// <summary>
		/// Date mode behaves like calendar_OnSelectedFirstDate. In period mode the stop is moved
		/// back one millisecond, so a stop at midnight of one day becomes 23:59:59.999 of the day
		/// before.
		/// </summary>
		private void calendar_OnSelected(DateTime DateStart, DateTime DateStop)
		{
			switch(this.calendar.Type)
			{
				case ECalendarType.ctDate:
				{
					PopupForm.Hide();

					calendar.Hide();
					calendar.Parent = null;

					this.m_DateStart = DateStart;
					this.m_DateStop = this.m_DateStart.Date.AddHours(23.998333333333335);
	
					this.SetText();
                    if (m_OnValueChanged != null)
                    {
                        m_OnValueChanged(this, new EventArgs());
                    }

					break;
				}
				case ECalendarType.ctPeriod:
				{
					PopupForm.Hide();

					calendar.Hide();
					calendar.Parent = null;
	
					this.m_DateStart = DateStart;
					this.m_DateStop = DateStop.AddMilliseconds(-1);
	
					this.SetText();
					if (m_OnValueChanged != null)
                    {
                        m_OnValueChanged(this, new EventArgs());
                    }

					break;
				}
			}
		}

		/// <summary>
		/// Month and day are forced to two digits so the text keeps the same length as Mask,
		/// turning "M/d/yyyy" into "MM/dd/yyyy". Checking for "MM" first stops an existing "MM"
		/// from becoming "MMMM".
		/// </summary>
		public void SetText()
		{
            string Format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            if (Format.IndexOf("MM") < 0)
            {
                Format=Format.Replace("M", "MM");
            }
            if (Format.IndexOf("dd") < 0)
            {
                Format=Format.Replace("d", "dd");
            }
            if (this.calendar.Type == ECalendarType.ctPeriod)
			{
                this.Text = m_DateStart.ToString(Format) + " - " + m_DateStop.ToString(Format);
			}
			else
			{
                this.Text = m_DateStart.ToString(Format);
			}
		}


        /// <summary>
        /// The calendar is null until the constructor assigns one, and the check skips it until
        /// then. Each newly built calendar receives these colours through a call made right after
        /// it is created.
        /// </summary>
        protected override void SetColors()
        {
		 base.SetColors ();

		 if(this.calendar != null)
		 {
			 this.calendar.ColorDefault = this.MainColor;
			 this.calendar.ColorNowMonthArc = ControlPaint.LightLight(calendar.ColorDefault);
			 this.calendar.ColorSelectedSector = Color.White;
			}
        }

        /// <summary>
        /// With the text editor disabled, a left click anywhere inside the control, except a
        /// one-pixel border, toggles the popup.
        /// </summary>
        private void Properties_MouseDown(object sender, MouseEventArgs e)
		{
			if(this.AllowEdit == false)
			{
				if(e.Button == MouseButtons.Left)
				{
					Rectangle r = this.ClientRectangle;
					r.Inflate(-1, -1);
					if(r.Contains(e.X, e.Y))
					{
						if(this.PopupForm.Visible)
						{
							PopupForm.Hide();

							calendar.Hide();
							calendar.Parent = null;
						}
						else
						{
                            // The view number is stored on the shared form, so another combo box
                            // on this thread may have changed it. When the hosted control no
                            // longer matches that view, it is rebuilt with the old type and its
                            // events are rewired. The old control is disposed only if it is still
                            // on the form.
                            int view = this.PopupForm.CalendarView;

                            if ((view == 1 && !(calendar is lanvariaCalendarCtrl)) || (view == 2 && !(calendar is lanvariaCalendarCtrl2)))
                            {
                                if (PopupForm.Controls.Contains(calendar as Control))
                                {
                                    PopupForm.Controls.Remove(calendar as Control);
                                    (calendar as Control).Dispose();
                                }
                                ECalendarType type = calendar.Type;

                                switch (view)
                                {
                                    case 1:
                                        calendar = new lanvariaCalendarCtrl();
                                        break;
                                    case 2:
                                        calendar = new lanvariaCalendarCtrl2();
                                        break;
                                }

                                SetColors();

                                calendar.Type = type;
                                calendar.OnCloseCrossClicked += new CloseCrossClicked_handler(calendar_OnCloseCrossClicked);
                                calendar.OnSelectedFirstDate += new SelectedFirstDate_handler(calendar_OnSelectedFirstDate);
                                calendar.OnSelectedPeriod += new SelectedPeriod_handler(calendar_OnSelectedPeriod);
                                calendar.OnSelected += new Selected_handler(calendar_OnSelected);
                            }
                            #region Урезаем ненужные элементы

                            this.PopupForm.LabelsVisible = this.CalendarType == ECalendarType.ctPeriod;

                            // Period mode reserves a 100-pixel strip on the left for the form's
                            // labels. For a 200x150 calendar in view 2, the form becomes 312x172
                            // and the calendar sits at (101, 11); in view 1 the form would be
                            // 302x162.
                            int deltaWidth = this.CalendarType == ECalendarType.ctPeriod ? 100 : 0;

                            if (view == 2)
                            {
                                this.PopupForm.Size = new Size(calendar.Bounds.Width + 2 + deltaWidth + 10, calendar.Bounds.Height + 2 + 20);
                            }
                            else
                            {
                                this.PopupForm.Size = new Size(calendar.Bounds.Width + 2 + deltaWidth, calendar.Bounds.Height + 2 + 10);
                            }


                            this.calendar.Bounds = new Rectangle(new Point(1 + deltaWidth, 11), this.calendar.Bounds.Size);

                            #endregion

							// The calendar is given the current start date before it is parented
							// and shown, and then takes focus inside the form.
							calendar.SetSelectedDate(this.DateStart);

							calendar.Parent = this.PopupForm;
							calendar.Repaint();
							calendar.Show();
							PopupForm.ActiveControl = calendar as Control;
							calendar.Focus();

							this.PopupForm.BackColor = lanvariaCalendarCtrl2.ColorMix(this.MainColor, Color.White, 0.3f);

                            this.PopupForm.Title = (CalendarType == ECalendarType.ctDate ? textDate : textPeriod);
                            this.PopupForm.ShowAt(this);
                            PopupForm.BringToFront();
						}
					}
				}
			}
		}

		/// <summary>
		/// Hides the popup on deactivation only when ComboBoxLeave is set, which OnMouseLeave does.
		/// While the pointer is over the combo box the flag is false, so the form stays up and the
		/// click handlers toggle it. Calendar controls are removed from the form without being
		/// disposed.
		/// </summary>
		private void PopupForm_Deactivate(object sender, EventArgs e)
		{
            if (PopupForm.ComboBoxLeave)
			{
				// Activation is returned to the owner window before the form hides.
				if(PopupForm.Owner != null)
					PopupForm.Owner.Activate();

				PopupForm.Hide();
                for (int i = PopupForm.Controls.Count - 1; i >= 0; i--)
				{
					if(PopupForm.Controls[i] is ICalendarControl)
					{
						PopupForm.Controls.Remove(PopupForm.Controls[i]);
					}
				}
			}
		}

        /// <summary>
        /// Looks up the current thread's form in htForms and creates one if it is missing or
        /// disposed. A new form has its calendar controls removed and gets PopupForm_Deactivate
        /// once, bound to the instance that created it. A reused form has ClearHandlers called
        /// instead. In both cases this instance's three form handlers are attached last.
        /// </summary>
        private CalendarForm GetCalendarForm()
		{
			Thread thread = Thread.CurrentThread;

			CalendarForm f = null;

			if(htForms.Contains(thread))
			{
				f = htForms[thread] as CalendarForm;
			}

			if(f == null || f.IsDisposed == true)
			{
				f = new CalendarForm();
				for (int i = f.Controls.Count - 1; i >= 0; i--)
                {
                    if (f.Controls[i] is ICalendarControl)
                    {
                        f.Controls.Remove(f.Controls[i]);
                    }
                }
				
				f.Deactivate += new EventHandler(PopupForm_Deactivate);

				htForms[thread] = f;
			}
			else
			{
				f.ClearHandlers();
			}

			f.OnSelected += this.h_OnSelected;
			f.OnHover += this.h_OnHover;
			f.OnViewChanged += this.h_OnViewChanged;

			return f;
		}

		/// <summary>
		/// Maps each Thread to its CalendarForm. The forms are kept per thread because a WinForms
		/// control belongs to the thread that created it.
		/// </summary>
		static Hashtable htForms;
		/// <summary>
		/// Disposes the cached forms of all threads and empties the table, so the next PopupForm
		/// read builds a new form.
		/// </summary>
		public static void ClearFormHash()
		{
			foreach(DictionaryEntry entry in htForms)
			{
				if(entry.Value is CalendarForm)
				{
					(entry.Value as CalendarForm).Dispose();
				}
			}

			htForms.Clear();
		}
		
		/// <summary>
		/// With the text editor enabled, the dropdown button toggles the popup; otherwise it does
		/// nothing. ComboBoxLeave is cleared before showing, so Deactivate does not hide the form
		/// while the pointer is still over the combo box. The rest of the steps match
		/// Properties_MouseDown.
		/// </summary>
		private void Properties_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
            if (this.AllowEdit == false)
                return;
				Rectangle r = this.ClientRectangle;
				r.Inflate(-1, -1);
					if(this.PopupForm.Visible)
					{
						PopupForm.Hide();

						calendar.Hide();
						calendar.Parent = null;
					}
					else
					{
                    this.PopupForm.ComboBoxLeave = false;
                    int view = this.PopupForm.CalendarView;

                    if ((view == 1 && !(calendar is lanvariaCalendarCtrl)) || (view == 2 && !(calendar is lanvariaCalendarCtrl2)))
                    {
                        if (PopupForm.Controls.Contains(calendar as Control))
                        {
                            PopupForm.Controls.Remove(calendar as Control);
                            (calendar as Control).Dispose();
                        }
                        ECalendarType type = calendar.Type;

                        switch (view)
                        {
                            case 1:
                                calendar = new lanvariaCalendarCtrl();
                                break;
                            case 2:
                                calendar = new lanvariaCalendarCtrl2();
                                break;
                        }

                        SetColors();

                        calendar.Type = type;
                        calendar.OnCloseCrossClicked += new CloseCrossClicked_handler(calendar_OnCloseCrossClicked);
                        calendar.OnSelectedFirstDate += new SelectedFirstDate_handler(calendar_OnSelectedFirstDate);
                        calendar.OnSelectedPeriod += new SelectedPeriod_handler(calendar_OnSelectedPeriod);
                        calendar.OnSelected += new Selected_handler(calendar_OnSelected);
                    }
                    #region Урезаем ненужные элементы

                    this.PopupForm.LabelsVisible = this.CalendarType == ECalendarType.ctPeriod;

                    int deltaWidth = this.CalendarType == ECalendarType.ctPeriod ? 100 : 0;
                    
                    if (view == 2)
                    {
                        this.PopupForm.Size = new Size(calendar.Bounds.Width + 2 + deltaWidth + 10, calendar.Bounds.Height + 2 + 20);
                    }
                    else
                    {
                       this.PopupForm.Size = new Size(calendar.Bounds.Width + 2 + deltaWidth, calendar.Bounds.Height + 2 + 10);
                    }
                        

                    this.calendar.Bounds = new Rectangle(new Point(1 + deltaWidth, 11), this.calendar.Bounds.Size);
                        
                    #endregion

						calendar.SetSelectedDate(this.DateStart);

						calendar.Parent = this.PopupForm;
						calendar.Repaint();
						calendar.Show();
						PopupForm.ActiveControl = calendar as Control;
						calendar.Focus();

						this.PopupForm.BackColor = lanvariaCalendarCtrl2.ColorMix(this.MainColor, Color.White, 0.3f);

                    this.PopupForm.Title = (CalendarType == ECalendarType.ctDate ? textDate : textPeriod);
                    this.PopupForm.ShowAt(this);
                    PopupForm.BringToFront();
					}
		}

        /// <summary>
        /// Marks the visible form so that a later Deactivate hides it; entering the control again
        /// clears the mark.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            CalendarForm shown = FindShownForm();
            if (shown != null)
            {
                shown.ComboBoxLeave = true;
            }

            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            CalendarForm shown = FindShownForm();
            if (shown != null)
            {
                shown.ComboBoxLeave = false;
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Reads htForms directly, so unlike PopupForm it neither creates a form nor rebinds
        /// events. A missing key returns null from the Hashtable.
        /// </summary>
        private CalendarForm FindShownForm()
        {
            CalendarForm f = htForms[Thread.CurrentThread] as CalendarForm;
            if (f != null && !f.IsDisposed && f.Visible)
            {
                return f;
            }
            return null;
        }

		/// <summary>
		/// Handles a selection raised by the form itself. The stop is moved back one millisecond,
		/// as in the period case of calendar_OnSelected.
		/// </summary>
		private void f_OnSelected(DateTime DateStart, DateTime DateStop)
		{
			PopupForm.Hide();

			calendar.Hide();
			calendar.Parent = null;

			this.m_DateStart = DateStart;
			this.m_DateStop = DateStop.AddMilliseconds(-1);

			SetText();
			if (m_OnValueChanged != null)
            {
                m_OnValueChanged(this, new EventArgs());
            }
		}

		/// <summary>
		/// Passes a hovered range from the form on to the calendar.
		/// </summary>
		private void f_OnHover(DateTime DateStart, DateTime DateStop)
		{
			this.calendar.Hover(DateStart, DateStop);
		}

		/// <summary>
		/// Does nothing when the requested view already matches the hosted control. Otherwise the
		/// new control is built, laid out, shown and focused before the old one is removed and
		/// disposed. The view is then saved to the registry so that later instances start with it.
		/// </summary>
		private void f_OnViewChanged(int view)
		{
			if ((view == 1 && calendar is lanvariaCalendarCtrl) || (view == 2 && calendar is lanvariaCalendarCtrl2))
			{
				return;
			}

			ICalendarControl wasCalendar = calendar;
			
			this.PopupForm.CalendarView = view;
			ECalendarType type = calendar.Type;

			switch (view)
			{
				case 1:
					calendar = new lanvariaCalendarCtrl();
					break;
				case 2:
					calendar = new lanvariaCalendarCtrl2();
					break;
			}

			SetColors();

			calendar.Type = type;
			calendar.OnCloseCrossClicked += new CloseCrossClicked_handler(calendar_OnCloseCrossClicked);
			calendar.OnSelectedFirstDate += new SelectedFirstDate_handler(calendar_OnSelectedFirstDate);
			calendar.OnSelectedPeriod += new SelectedPeriod_handler(calendar_OnSelectedPeriod);
			calendar.OnSelected += new Selected_handler(calendar_OnSelected);
	
			int deltaWidth = this.CalendarType == ECalendarType.ctPeriod ? 100 : 0;
			if(view == 2)
			{
				this.PopupForm.Size = new Size(calendar.Bounds.Width+2 + deltaWidth + 10, calendar.Bounds.Height+2+20);
			}
			else
			{
				this.PopupForm.Size = new Size(calendar.Bounds.Width+2 + deltaWidth, calendar.Bounds.Height+2+10);
			}


			this.calendar.Bounds = new Rectangle(new Point(1 + deltaWidth,11), this.calendar.Bounds.Size);
			calendar.Parent = this.PopupForm;
			calendar.Repaint();
			calendar.Show();
			PopupForm.ActiveControl = calendar as Control;
			calendar.Focus();
			this.PopupForm.ShowAt(this);
			PopupForm.BringToFront();

			if (this.PopupForm.Controls.Contains(wasCalendar as Control))
			{
				this.PopupForm.Controls.Remove(wasCalendar as Control);
				(wasCalendar as Control).Dispose();
            }

            galriTra.ClientStatic.Registry_Set("calendarView", view);
		}
	}
}
