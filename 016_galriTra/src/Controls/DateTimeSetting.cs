/*
 * Shows one labelled date or time setting: a caption, an optional enabling checkbox, a date or
 * time drop-down, and an optional second caption after it. The view type passed to the constructor
 * decides whether the single or period date combo or the single or period time combo is shown, and
 * which fields of the value array are read and written. The constructor measures the caption to
 * lay out the row, then applies the initial value through SetText. Value changes from either combo
 * land in m_DT1/m_DT2 through Combo_ValueChanged, and they and checkbox changes raise OnModified.
 */
#region Using, NameSpaces

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

#endregion

namespace galriTra.Controls
{
	#region CDateTimeSetting

	/// <summary>
	/// Поле ввода даты/времени
	/// </summary>
	public class DateTimeSetting : System.Windows.Forms.UserControl, ISettingItem
    {

	    #region Members

		// Private

		private lanvariaLabel Label;
		private lanvariaLabel Label2;
		private lanvariaCheckBox CheckBox;
		private lanvariaCalendarComboBox DCombo;
		private lanvariaTimeComboBox TCombo;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
        /// установленное состояние флага CheckBox
        /// </summary>
		private bool m_Checked = false;
        /// <summary>
        /// использовать CheckBox?
        /// </summary>
		private bool m_UseCheck = false;

        /// <summary>
        /// Цвет фона справки 
        /// </summary>
		private Color m_ColorBack = Color.White;
		
        /// <summary>
        /// Цвет фона недоступного элемента
        /// </summary>
        private Color m_ColorElementDisabledBack = Color.White;

        /// <summary>
        /// Установленная первая дата.
        /// </summary>
        private DateTime m_DT1;

        /// <summary>
        /// Установленная вторая дата.
        /// </summary>
        private DateTime m_DT2 = DateTime.MinValue;

        /// <summary>
        /// Тип элемента  (дата/дата-дата/время/время-время)
        /// </summary>
        private ECalendarViewType m_vt;

        /// <summary>
        /// Обработчик события изменения состояния элемента
        /// </summary>
        public event System.Windows.Forms.MethodInvoker OnModified;

        #endregion

        #region SettingElement

        /// <summary>
		/// Текущее значение
		/// </summary>
		public object Value
		{
			// Returns a new two-element array built from m_DT1 and m_DT2 on every read.
			get
			{
                return new DateTime[] {m_DT1, m_DT2};
            }
            set
            {
                // Accepts a DateTime array or anything else; anything that is not a DateTime array
                // clears both combos.
                SetText(value);
            }
		}

        /// <summary>
		/// Состояние CheckBox
		/// </summary>
		public bool Checked
		{
			get
			{
				return m_Checked;
			}
			set
			{
                // When the control was built without a checkbox the value is dropped and m_Checked
                // stays false.
                if (m_UseCheck)
				{	// Если CheckBox присутствует
                    m_Checked = value;
                    CheckBox.Checked = value;
                    // Calling the handler directly enables or disables both combos to match the
                    // new state and raises OnModified.
                    CheckBox_CheckedChanged(CheckBox, null);
				}
			}
		}
		/// <summary>
		/// Цвет текста
		/// </summary>
		public System.Drawing.Color ColorLabelText
		{
			set
			{
				Label.ForeColor = value;
				Label2.ForeColor = value;
			}
		}

		/// <summary>
		/// Основной цвет (border, arrows)
		/// </summary>
		public System.Drawing.Color ColorElementBorder
		{
			set
			{
				// От календаря
				DCombo.MainColor = value;
                TCombo.MainColor = value;
                
				// От контрола
				CheckBox.SelColor = value;
				CheckBox.MarkColor = value;
				CheckBox.RectColor = value;
				// The grey shade is the border colour at alpha 50 out of 255, so it shows as a
				// faint tint of that colour.
				CheckBox.GrayColor = Color.FromArgb(50, value.R, value.G, value.B);
			}
		}
		/// <summary>
		/// Цвет текста элемента
		/// </summary>
		public System.Drawing.Color ColorElementText
		{
			set
			{
				DCombo.Properties.Appearance.ForeColor = value;
                DCombo.Properties.AppearanceFocused.ForeColor = value;
                DCombo.Properties.AppearanceDropDown.ForeColor = value;
                DCombo.Properties.AppearanceDisabled.ForeColor = value;
				TCombo.Properties.Appearance.ForeColor = value;
                TCombo.Properties.AppearanceFocused.ForeColor = value;
                TCombo.Properties.AppearanceDropDown.ForeColor = value;
                TCombo.Properties.AppearanceDisabled.ForeColor = value;
  				CheckBox.ForeColor = value;
			}
		}
		/// <summary>
		/// Цвет фона
		/// </summary>
		public System.Drawing.Color ColorBack
		{
			set
			{
				m_ColorBack = value;
				
				this.BackColor = value;
                
                CheckBox.BackColor = value;
			}
		}

		/// <summary>
		/// Цвет фона для заблокированных элементов
		/// </summary>
        public System.Drawing.Color ColorElementDisabledBack
		{
			set
			{
				// Kept so that ColorElementBack can restore it after a reset to defaults.
				m_ColorElementDisabledBack = value;
                
				DCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
                DCombo.Properties.AppearanceDisabled.BackColor = value;
                TCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
                TCombo.Properties.AppearanceDisabled.BackColor = value;
                CheckBox.DisabledColor = value;
			}
		}

		/// <summary>
		/// Цвет фона элемента
		/// </summary>
		public System.Drawing.Color ColorElementBack
		{
			set
			{
				if (value != Color.Empty)
				{
					// По переданному света
					this.DCombo.BackColor = value;
                    // The UseBackColor flags are set before each BackColor so the appearance
                    // colour takes effect.
                    DCombo.Properties.Appearance.Options.UseBackColor = true;
                    DCombo.Properties.Appearance.BackColor = value;

                    this.TCombo.BackColor = value;
					TCombo.Properties.Appearance.Options.UseBackColor = true;
                    TCombo.Properties.Appearance.BackColor = value;

                    // The disabled appearance gets the same colour, so a disabled combo keeps the
                    // element background instead of the disabled colour.
                    DCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
                    DCombo.Properties.AppearanceDisabled.BackColor = value;
                    TCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
                    TCombo.Properties.AppearanceDisabled.BackColor = value;
                    
                    CheckBox.BackColor = value;
				}
				else
				{	// Устанавливаем цвета по умолчанию - white
					// Re-entering this setter with White takes the branch above, which also
					// overwrites the disabled and checkbox backgrounds. The next two lines then
					// put back the stored ColorBack and ColorElementDisabledBack, so they must
					// stay after this one.
					ColorElementBack = Color.White;
                    ColorBack = m_ColorBack;
                    ColorElementDisabledBack = m_ColorElementDisabledBack;
				}
			}
		}

        /// <summary>
        /// Вординая на элемент ввода/вывода ( дата/время - или CheckBox )
        /// </summary>
        public Control MainControl
        {
            get
            {
                // Both date types map to the date combo and both time types to the time combo; any
                // other value gives null.
                switch (m_vt)
                {
                    case ECalendarViewType.Date:
                    case ECalendarViewType.Dates:
                        return DCombo;
                    case ECalendarViewType.Time:
                    case ECalendarViewType.Times:
                        return TCombo;
                }
                return null;
            }
        }

		#endregion

		#region Constructors

		/// <summary>
		/// caption1 is the main label and caption2 the trailing label; caption3 is not read here.
		/// offset is the left edge of the input (-1 places it after the label) and width is its
		/// width (-1 stretches it to the right edge). locateunderlabel puts the input on a second
		/// row below the caption.
		/// </summary>
		public DateTimeSetting(string caption1, string caption2, string caption3, bool usecheck, bool ischecked, object val, bool locateunderlabel, int offset, int width, ECalendarViewType vt)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Стили
			this.SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);

			m_vt = vt;

			switch (vt)
			{
				case ECalendarViewType.Date:
					{	// Дата
                        DCombo.CalendarType = ECalendarType.ctDate;
					} break;
                case ECalendarViewType.Dates:
                    {	// Дата-Дата
                        DCombo.CalendarType = ECalendarType.ctPeriod;
                    } break;
				case ECalendarViewType.Time:
					{	// Время
                        TCombo.CalendarType = ECalendarType.ctDate;
					} break;
				case ECalendarViewType.Times:
					{	// Время-Время
                        TCombo.CalendarType = ECalendarType.ctPeriod;
                    } break;
			}

            DCombo.Visible = false;
            TCombo.Visible = false;

            // Overrides the false set in InitializeComponent for both combos.
            DCombo.AutoUpdateEditValue = true;
            TCombo.AutoUpdateEditValue = true;

            DCombo.OnValueChanged += new EventHandler(this.Combo_ValueChanged);
            TCombo.OnValueChanged += new EventHandler(this.Combo_ValueChanged);

            // Defaults for the date combo: today through the start of tomorrow. SetText at the end
            // replaces them when an array is passed.
            DCombo.DateStart = DateTime.Now.Date;
            DCombo.DateStop = DateTime.Now.AddDays(1).Date;

            DCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			TCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

            // Without a checkbox the handler is never called here, so the combos keep their
            // initial Enabled state and m_Checked stays false.
            m_UseCheck = usecheck;

			// Контрол ввода
			Control mc = MainControl;
            mc.Visible = true;

			// Чекбокс
			if (!usecheck)
			{
				CheckBox.Visible = false;
			}
			else
			{
				CheckBox.Checked = ischecked;
				// Applies the initial state to both combos and m_Checked, and raises OnModified if
				// anyone is already subscribed.
				CheckBox_CheckedChanged(CheckBox, null);
			}

			// Заголовки
			// Подпись
			Label.Text = caption1;
			Label2.Text = caption2;
			
			if (caption2 == string.Empty)
				Label2.Visible = false;

			// Вычислим отступ Label2, исходя из длины Label1
			int width_text = 300;
			// Width limit for measuring the caption: 800 under the label, 300 with no offset, else
			// the space left before the input. For offset 150 that is 114 with a checkbox (room
			// for the box and gap) and 144 without.
			if (locateunderlabel)
			{
				width_text = 800;
			}
			else
				if (offset == -1)
			{
				width_text = 300;
			}
			else
				if (usecheck)
			{
				width_text = offset - 36;
			}
			else
			{
				width_text = offset - 6;
			}

            Graphics g = Graphics.FromHwnd(Label.Handle);
			int nChar, nLine;
            StringFormat strFormat = ClientStatic.SF_NearNear;
            // Measures caption1 inside a box at most 28 pixels tall; nLine tells whether the
            // caption wrapped.
            SizeF measure = g.MeasureString(caption1, Label.Font, new SizeF(width_text, 28), strFormat, out nChar, out nLine);

			g.Dispose();

			// The extra pixel keeps the label from wrapping the measured text again.
			Label.Width = (int)measure.Width + 1;

			if (caption2 != string.Empty)
				Label2.AutoSize = true;

			// Размещение элементов
			if (nLine > 1 && !locateunderlabel)
			{	// Две линии
				// A wrapped caption gets a 26-pixel row with the input lowered 3 pixels to sit in
				// the middle.
				Label.Top = 0;
				Label.Height = 26;

				mc.Top = 3;

				this.Height = 26;
			}
			else if (!locateunderlabel)
			{	// Одна линия
				Label.Top = 3;
				Label.Height = 16;

				mc.Top = 0;

				this.Height = 20;
			}
			else
			{	// Под Label
				Label.Top = 0;
				Label.Height = 16;

				// With the 16-pixel label and a 19-pixel combo, the input starts at 20 and the
				// control is 39 pixels tall.
				mc.Top = Label.Top + Label.Height + 4;

				this.Height = mc.Top + mc.Height;
			}

			// Lowered 3 pixels so the trailing caption lines up with the text inside the combo.
			Label2.Top = mc.Top + 3;

			CheckBox.Top = mc.Top;

			if (locateunderlabel)
			{	// Под Label
				mc.Left = (offset == -1) ? Label.Left : offset;
				
				if (usecheck)
				{
					// The checkbox sits just left of the input with a 6-pixel gap; if that would
					// push it onto the caption, both move right by the overlap.
					CheckBox.Left = mc.Left - CheckBox.Width - 6;

					if (CheckBox.Left < Label.Left)
					{
						// Отодвинем назад
						int d = Label.Left - CheckBox.Left;
						CheckBox.Left += d;
						mc.Left += d;
					}
				}
			}
			else
			{
				// Example: label at 7 with width 80 gives later 91. With offset -1 the input
				// starts at 91, the checkbox would land at 65, so both shift by 26 (checkbox 91,
				// input 117).
				int later = Label.Left + Label.Width + 4;
				if (Label.Text == string.Empty)
					later = Label.Left;

				mc.Left = (offset == -1) ? later : offset;

				if (usecheck)
				{
					CheckBox.Left = mc.Left - CheckBox.Width - 6;

					if (CheckBox.Left < later)
					{
						// Отодвинем назад
						int d = later - CheckBox.Left;
						CheckBox.Left += d;
						mc.Left += d;
					}
				}
			}

			if (width == -1)
			{	// Растянуть до конца ширины
				// Fills the rest of the control, minus a right margin equal to the label's left
				// margin and room for the trailing caption. With width 600, input at 117, label at
				// 7 and no second caption, that gives 476.
				mc.Width = this.Width - mc.Left - Label.Left - ((caption2 != string.Empty) ? 6 + Label2.Width : 0);
				// Right anchoring lets the input grow with the control, while the trailing caption
				// stays pinned to the right edge.
				mc.Anchor = mc.Anchor | (AnchorStyles.Right);

				Label2.Left = mc.Left + mc.Width + 6;
				Label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			}
			else
			{
				mc.Width = width;

				Label2.Left = mc.Left + mc.Width + 6;
				Label2.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			}

			// Устанавливаем переданное значение
			SetText(val);
		}

		#endregion
	    
        #region Dispose

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Label = new lanvariaLabel();
            this.Label2 = new lanvariaLabel();
            this.CheckBox = new lanvariaCheckBox();
            this.DCombo = new lanvariaCalendarComboBox();
            this.TCombo = new lanvariaTimeComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.DCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TCombo.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // Label
            // 
            this.Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Label.Location = new System.Drawing.Point(7, 4);
            this.Label.Name = "Label";
            this.Label.Size = new System.Drawing.Size(100, 16);
            this.Label.TabIndex = 0;
            this.Label.Text = "Label";
            // 
            // Label2
            // 
            this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Label2.Location = new System.Drawing.Point(264, 4);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(100, 16);
            this.Label2.TabIndex = 1;
            this.Label2.Text = "Label2";
            // 
            // CheckBox
            // 
            this.CheckBox.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.CheckBox.BlockCheckBoxes = false;
            this.CheckBox.CheckByRow = false;
            this.CheckBox.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.CheckBox.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.CheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.CheckBox.Gray = false;
            this.CheckBox.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.CheckBox.GrayText = "";
            this.CheckBox.LeftMargin = 0;
            this.CheckBox.Location = new System.Drawing.Point(56, 0);
            this.CheckBox.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.CheckBox.Name = "CheckBox";
            this.CheckBox.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.CheckBox.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.CheckBox.RectSize = 15;
            this.CheckBox.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.CheckBox.Selected = false;
            this.CheckBox.ShowUpDown = false;
            this.CheckBox.Size = new System.Drawing.Size(20, 20);
            this.CheckBox.TabIndex = 2;
            this.CheckBox.TopMargin = 2;
            this.CheckBox.WordWrap = false;
            this.CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // DCombo
            // 
            this.DCombo.AllowEdit = true;
            this.DCombo.AutoUpdateEditValue = false;
            this.DCombo.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.DCombo.DateStart = new System.DateTime(2010, 9, 15, 0, 0, 0, 0);
            this.DCombo.DateStop = new System.DateTime(2010, 9, 15, 23, 59, 59, 964);
            this.DCombo.EditValue = "15.09.2010 - 15.09.2010";
            this.DCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.DCombo.Location = new System.Drawing.Point(96, 0);
            this.DCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.DCombo.Name = "DCombo";
            this.DCombo.Properties.AllowFocused = false;
            this.DCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.DCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.DCombo.Properties.Appearance.Options.UseBorderColor = true;
            this.DCombo.Properties.Appearance.Options.UseFont = true;
            this.DCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.DCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.DCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.DCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.DCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.DCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.DCombo.Properties.AutoHeight = false;
            this.DCombo.Properties.DropDownRows = 20;
            this.DCombo.Properties.Mask.EditMask = "99.99.0000 - 99.99.0000";
            this.DCombo.Properties.Mask.MaskType = EMaskType.Simple;
            this.DCombo.Properties.Mask.PlaceHolder = '\0';
            this.DCombo.Properties.ShowPopupShadow = false;
            this.DCombo.Size = new System.Drawing.Size(152, 19);
            this.DCombo.TabIndex = 3;
            this.DCombo.UseLeftDots = false;
            // 
            // TCombo
            // 
            this.TCombo.AutoUpdateEditValue = false;
            this.TCombo.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.TCombo.EditValue = "8:00 - 20:00";
            this.TCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.TCombo.Location = new System.Drawing.Point(96, 0);
            this.TCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TCombo.Name = "TCombo";
            this.TCombo.Properties.AllowFocused = false;
            this.TCombo.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TCombo.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TCombo.Properties.Appearance.Options.UseBorderColor = true;
            this.TCombo.Properties.Appearance.Options.UseFont = true;
            this.TCombo.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.TCombo.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TCombo.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.TCombo.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.TCombo.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TCombo.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.TCombo.Properties.AutoHeight = false;
            this.TCombo.Properties.DropDownRows = 20;
            this.TCombo.Properties.ShowPopupShadow = false;
            this.TCombo.Size = new System.Drawing.Size(152, 19);
            this.TCombo.TabIndex = 3;
            this.TCombo.TimeStart = new System.DateTime(2010, 9, 15, 8, 0, 0, 0);
            this.TCombo.TimeStop = new System.DateTime(2010, 9, 15, 20, 0, 0, 0);
            this.TCombo.UseLeftDots = false;
            // 
            // DateTimeSetting
            // 
            this.Controls.Add(this.DCombo);
            this.Controls.Add(this.TCombo);
            this.Controls.Add(this.CheckBox);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label);
            this.Name = "DateTimeSetting";
            this.Size = new System.Drawing.Size(600, 24);
            ((System.ComponentModel.ISupportInitialize)(this.DCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TCombo.Properties)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion

        #region Оповещения

        /// <summary>
        /// изменилось состояние флага CheckBox
        /// </summary>
        /// <param name="now"></param>
        private void ModifiedCheck(bool now)
        {
            // Only raises OnModified; the new state is not passed to subscribers.
            if (OnModified != null)
                OnModified();
        }

        /// <summary>
        /// изменилось значение
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <param name="dt1"></param>
        /// <param name="dt2"></param>
        private void ModifiedVal(DateTime l1, DateTime l2, DateTime dt1, DateTime dt2)
        {
            if (OnModified != null)
                OnModified();
        } 

        #endregion

        #region Events

        /// <summary>
		/// Изменение состояния флага CheckBox
		/// </summary>
		private void CheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (CheckBox.Checked)
			{
                DCombo.Enabled = true;
                TCombo.Enabled = true;
			}
			else
			{
                DCombo.Enabled = false;
                TCombo.Enabled = false;
			}
            
			// Kept in sync here because the Checked getter reads m_Checked and not the checkbox.
			m_Checked = CheckBox.Checked;

			ModifiedCheck(m_Checked);
		}

        /// <summary>
        /// Установка значений
        /// </summary>
        private void SetText(DateTime dt1,DateTime dt2)
		{
			switch (m_vt)
			{
				case ECalendarViewType.Date:
					{	// Дата
                        DCombo.DateStart = dt1;
                        // Formats as two-digit day and month and a four-digit year separated by
                        // dots; period types join the two parts with " - ".
                        this.DCombo.Text = dt1.ToString("dd.MM.yyyy");
					} break;
				case ECalendarViewType.Dates:
					{	// Дата-Дата
                        DCombo.DateStart = dt1;
                        DCombo.DateStop = dt2;
						this.DCombo.Text = dt1.ToString("dd.MM.yyyy") + " - " + dt2.ToString("dd.MM.yyyy");
					} break;
				case ECalendarViewType.Time:
					{	// Время
                        TCombo.TimeStart = dt1;
						// HH is the 24-hour clock, so 8:05 in the evening shows as 20:05.
						this.TCombo.Text = dt1.ToString("HH:mm");
					} break;
				case ECalendarViewType.Times:
					{	// Время-Время
                        TCombo.TimeStart = dt1;
                        TCombo.TimeStop = dt2;
						this.TCombo.Text = dt1.ToString("HH:mm") + " - " + dt2.ToString("HH:mm");
					} break;
			}
        }

		/// <summary>
		/// Установка значений
		/// </summary>
		private void SetText(object val)
		{
			// Resets to MaxValue/MinValue first so an unused second slot, or a cleared value, has
			// a known pair of extremes.
			m_DT1 = DateTime.MaxValue;
			m_DT2 = DateTime.MinValue;
            
			if (val is DateTime[])
			{   // Значения получены - в зависимости от типа календаря, заряжаем поля
                DateTime[] dts= (DateTime[])val;
				// Single types read only the first element, period types the first two; m_DT2
				// stays MinValue for single types.
				switch (m_vt)
				{
					case ECalendarViewType.Date:
						{	// Дата
                            m_DT1 = dts[0];
						} break;
					case ECalendarViewType.Dates:
						{	// Дата-Дата
                            m_DT1 = dts[0];
                            m_DT2 = dts[1];
						} break;
					case ECalendarViewType.Time:
						{	// Время
                            m_DT1 = dts[0];
						} break;
					case ECalendarViewType.Times:
						{	// Время-Время
                            m_DT1 = dts[0];
                            m_DT2 = dts[1];
						} break;
				}
				SetText(m_DT1,m_DT2);
			}
			else
			{	// Значений нет - очищаем поля
				// The string overload is chosen here, blanking the text of both combos.
				SetText("");
			}
		}

		/// <summary>
		/// Установка пустых значений
		/// </summary>
		private void SetText(string s)
		{
            DCombo.Text = s;
            TCombo.Text = s;
		}

		/// <summary>
		/// Свойства изменились
		/// </summary>
		private void Combo_ValueChanged(object sender, System.EventArgs e)
		{
			// The previous pair is captured before being overwritten and handed to ModifiedVal.
			DateTime oldt1 = m_DT1;
			DateTime oldt2 = m_DT2;

			switch (m_vt)
			{
				case ECalendarViewType.Date:
				case ECalendarViewType.Dates:
					{	// Даты
                        // Even for a single date the stop date is copied, so m_DT2 can differ from
                        // MinValue after the user picks a value.
                        m_DT1 = DCombo.DateStart;
                        m_DT2 = DCombo.DateStop;
					} break;
				case ECalendarViewType.Time:
				case ECalendarViewType.Times:
					{	// Информация введена
                        m_DT1 = TCombo.TimeStart;
                        m_DT2 = TCombo.TimeStop;
					} break;
			}

			// Raises OnModified after both fields hold the new values, so a handler reading Value
			// sees the update.
			ModifiedVal(oldt1, oldt2, m_DT1, m_DT2);
        } 

        #endregion
    }

	#endregion
}
