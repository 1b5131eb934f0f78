/*
 * Numeric spin box built on OTextBox that keeps an integer as its text and steps it by Increment
 * within MinValue..MaxValue. A button area at the right edge draws an up arrow on its left half
 * and a down arrow on its right half. Pressing a half steps once, then a 100 ms timer repeats the
 * step after a short delay until release, leaving or focus loss. Arrow keys and the mouse wheel go
 * through the same ChangeValue path, which parses Text, steps with overflow saturation and clamps
 * through GetNextValue and MinMax. The Text setter rejects anything but an optional minus followed
 * by digits, and leaving the control rewrites Text to the clamped value.
 */
namespace lanvaria.UI {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;
    using System.Text.RegularExpressions;

    public class OSpinEdit : OTextBox
    {
        /// <summary>
        /// Half-width and height of the arrow path; the triangle spans 2h+1 = 8 px across and about
        /// 4 px down.
        /// </summary>
        private const float m_TriangleHeight = 3.5f;
        /// <summary>
        /// Built lazily once and shared by every instance, so it is not disposed per control.
        /// </summary>
        private static GraphicsPath m_DownTriangle;

        /// <summary>
        /// Counts timer ticks since a press; repeating starts only once it reaches 4.
        /// </summary>
        private int levelcounter = 0;
        /// <summary>
        /// Signed step applied on each repeat tick, set by StartChange.
        /// </summary>
        private int changevalue = 1;
        private Timer m_timer;

        /// <summary>
        /// Windows mouse-wheel message id, handled in WndProc instead of the base.
        /// </summary>
        int WM_MOUSEWHEEL = 0x20A;
        /// <summary>
        /// Bounds are kept as objects and converted with Convert.ToInt32 at use; null means
        /// unbounded on that side. The defaults give the range 0..1.
        /// </summary>
        object m_MaxValue = 1;
        object m_MinValue = 0;
        object m_Increment = 1;
        bool m_IsFloatValue = false;

        /// <summary>
        /// Инициализация объекта класса OSpinEdit.
        /// </summary>
        public OSpinEdit()
        {
            // The right-hand button area is 20 px wide; rect and the arrow drawing both depend on
            // this width.
            ControlButton m_bs = new ControlButton();
            m_bs.Width = 20;
            ButtonRight = m_bs;
            // Starts at "0" because the Text setter accepts only integer text.
            Text = "0";
        }

        /// <summary>
        /// Button area at the right edge, inside the border on the top, bottom and right, at full
        /// inner height.
        /// </summary>
        private Rectangle rect {
            get {
                return new Rectangle( Width - BorderWidth - ButtonRight.Width,
                                     BorderWidth, ButtonRight.Width, Height - 2 * BorderWidth );
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint( e );
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Matrix -1,0,0,-1 rotates the path 180 degrees: its x range -0.5..7.5 maps to
            // rect.Left+3..+11 and y to 10.5..6.5, giving an upward arrow in the left half.
            using (Matrix m = new Matrix(-1, 0, 0, -1, rect.Left + 10.5f, 10f)) {
                e.Graphics.Transform = m;
                using (SolidBrush b = new SolidBrush( BorderColor )) e.Graphics.FillPath( b, DownTriangle );
            }
            // Plain translation draws the same path pointing down at rect.Left+9.5..17.5, y
            // 6.5..10.5, in the right half.
            using (Matrix m = new Matrix( 1, 0, 0, 1, rect.Left + 10, 7f )) {
                e.Graphics.Transform = m;
                using (SolidBrush b = new SolidBrush( BorderColor )) e.Graphics.FillPath( b, DownTriangle );
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown( e );
            Rectangle r = rect;
            // Clicks outside the button area are left to the base text box.
            if (!r.Contains( e.X, e.Y )) return;
            // The left half steps up by Increment and the right half steps down, matching the
            // arrows drawn in OnPaint.
            if (e.X < rect.Left + rect.Width / 2) { StartChange( Convert.ToInt32( m_Increment ) ); }
            else { StartChange( -Convert.ToInt32( m_Increment ) ); }

        }
        /// <summary>
        /// Base handling is not called, so no double-click processing from the base class runs.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e) {
        }

        /// <summary>
        /// Releasing the mouse ends auto-repeat.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            StopChange();
            base.OnMouseUp( e );
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove( e );
        }

        private static GraphicsPath DownTriangle {
            get {
                if (m_DownTriangle == null) {
                    float h = m_TriangleHeight;
                    m_DownTriangle = new GraphicsPath();
                    m_DownTriangle.AddLine( -0.5f, -0.5f, h, h );
                    m_DownTriangle.AddLine( h, h, 2 * h + 0.5f, -0.5f );
                    m_DownTriangle.CloseFigure();
                }
                return m_DownTriangle;
            }
        }

        /// <summary>
        /// Applies one step at once, then resets the delay counter so each new press waits the full
        /// delay before repeating.
        /// </summary>
        private void StartChange(int value) {
            changevalue = value;
            levelcounter = 0;
            ChangeValue( changevalue );
            timer.Start();
        }

        private void StopChange() {
            timer.Stop();
        }

        /// <summary>
        /// Leaving the control or losing focus also stops the timer, so a press released elsewhere
        /// does not keep stepping.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) {
            StopChange();
            base.OnMouseLeave( e );
        }

        protected override void OnLostFocus(EventArgs e) {
            StopChange();
            base.OnLostFocus( e );
        }

        /// <summary>
        /// Created on first use with a 100 ms interval and a single Tick subscription.
        /// </summary>
        private Timer timer {
            get {
                if (m_timer == null) {
                    m_timer = new Timer();
                    m_timer.Interval = 100;
                    m_timer.Tick += new EventHandler( this.m_timer_Tick );
                }
                return m_timer;
            }
        }

        private void m_timer_Tick(object sender, System.EventArgs e) {
            // The first four ticks only count, so repeating begins at the fifth tick, about 500 ms
            // after the press, then steps every 100 ms.
            if (levelcounter < 4) levelcounter++;
            else ChangeValue( changevalue );
        }

        /// <summary>
        /// Returns the high 16 bits as a signed value when the sign bit is set: wParam 0xFF880000
        /// is negative, and the arithmetic shift yields -120, a downward wheel notch.
        /// </summary>
        private static int HiWord(int number) {
            if ((number & 0x80000000) == 0x80000000)
                return (number >> 16);

            return (number >> 16) & 0xFFFF;
        }

        /// <summary>
        /// Low 16 bits, unsigned.
        /// </summary>
        private static int LoWord(int number) {
            return number & 0xFFFF;
        }

        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_MOUSEWHEEL) {
                int wparam;
                int lparam;

                // On 64-bit the WParam and LParam may not fit ToInt32, which throws on overflow, so
                // they are narrowed from the long instead.
                if (IntPtr.Size == 8)
                    wparam = (int)m.WParam.ToInt64();
                else
                    wparam = m.WParam.ToInt32();

                lparam = (int)m.LParam.ToInt64();

                // Wheel args carry no button and zero clicks, x and y from the low and high words
                // of lParam, and the signed wheel delta from the high word of wParam.
                MouseEventArgs e = new MouseEventArgs(
                        MouseButtons.None, 0, LoWord( lparam ), HiWord( lparam ), HiWord( wparam )
                        );

                // The message is not passed to base.WndProc, so the wheel is handled only through
                // this OnMouseWheel call.
                this.OnMouseWheel( e );
            } else {
                base.WndProc( ref m );
            }
        }

        #region "Public properties"
        /// <summary>
        /// Максимально возможное числовое значение спинера больше минимального.
        /// </summary>
        public object MaxValue {
            get { return m_MaxValue; }
            set {
                m_MaxValue = value;
            }
        }

        /// <summary>
        /// Минимально возможное числовое значение спинера меньше максимального.
        /// </summary>
        public object MinValue {
            get { return m_MinValue; }
            set {
                m_MinValue = value;
            }
        }

        /// <summary>
        /// Увеличение или уменьшение числового значения по стрелочкам.
        /// </summary>
        public object Increment {
            get { return m_Increment; }
            // Stored as a non-negative int, so direction comes from the caller's sign; setting -5
            // stores 5.
            set { m_Increment= Math.Abs( Convert.ToInt32( value ) ); }
        }

        public bool IsFloatValue {
            get { return m_IsFloatValue; }
            set { m_IsFloatValue = value; }
        }

        #endregion

        /// <summary>
        /// Clamps only values whose runtime type is Int32 or Int64 into MinValue..MaxValue; other
        /// types come back unchanged. With range 0..1, value 5 gives 1 and value -3 gives 0.
        /// </summary>
        private object MinMax(object val) {
            switch (val.GetType().ToString()) {
                case "System.Int32":
                case "System.Int64":
                    int min = (m_MinValue == null) ? int.MinValue : Convert.ToInt32( m_MinValue );
                    int max = (m_MaxValue == null) ? int.MaxValue : Convert.ToInt32( m_MaxValue );

                    int ival = (int)val;
                    return Math.Max( min, Math.Min( max, ival ) );
            }
            return val;
        }

        private object GetNextValue(object val, int step) {
            switch (val.GetType().ToString()) {
                case "System.Int32":
                case "System.Int64":
                    int l = Convert.ToInt32( val );
                    // The addition wraps in an unchecked context, so wrap-around is detected by
                    // the direction of the change and saturated: int.MaxValue + 1 becomes
                    // int.MaxValue.
                    int r = l + step;

                    if (step > 0 && r < l)
                        r = int.MaxValue;
                    else if (step < 0 && r > l)
                        r = int.MinValue;

                    return MinMax( r );
            }
            return val;
        }

        private void ChangeValue(int step) {
            object v = null;
            string s = Text;

            // Only an optional minus followed by digits is parsed, so int.Parse can fail only on
            // overflow, which saturates to the limit matching the sign.
            if (Regex.IsMatch( s.Trim(), @"^-?[0-9]+$" )) {
                try {
                    v = int.Parse( s.Trim() );
                } catch {
                    if (s.Trim().StartsWith( "-" ))
                        v = int.MinValue;
                    else
                        v = int.MaxValue;
                }
            } else {
                // Non-integer text such as "" or "-" starts from -step so that adding step gives
                // 0, which is then clamped; with the default 0..1 range this yields 0.
                v = -step;
            }

            string r = GetNextValue( v, step ).ToString();
            // Text is written only when the result differs, so stepping at a bound neither selects
            // nor repaints; otherwise the whole value is selected.
            if (Text != r) {
                Text = r;
                SelectionStart = 0;
                SelectionLength = Text.Length;
                Refresh();
            }
        }

        /// <summary>
        /// Reads Text with the same parsing as ChangeValue and clamps it by stepping 0, so "7" with
        /// range 0..1 returns 1; non-integer text returns MinValue, which may be null.
        /// </summary>
        public object GetValue() {
            object v = null;
            string s = Text;

            if (Regex.IsMatch( s.Trim(), @"^-?[0-9]+$" )) {
                try {
                    v = int.Parse( s.Trim() );
                } catch {
                    if (s.Trim().StartsWith( "-" ))
                        v = int.MinValue;
                    else
                        v = int.MaxValue;
                }
            }

            if (v == null)
                v = m_MinValue;
            else
                v = GetNextValue( v, 0 );

            return v;
        }
        public string GetFormatText() {
            string res = "";
            return res;
        }

        /// <summary>
        /// Пользоватеьская установка значения в контроле.
        /// </summary>
        public override string Text {
            get {
                return base.Text;
            }
            set {
                string v = value == null ? "" : value;

                if (Regex.IsMatch( v.Trim(), @"^-?[0-9]+$" ))
                    base.Text = v;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            // Only the sign of the delta is used, so one message moves one Increment whatever its
            // size: delta 240 steps +Increment and -120 steps -Increment.
            int r = Math.Sign( e.Delta ) * Convert.ToInt32( m_Increment );
            ChangeValue( r );
            base.OnMouseWheel( e );
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            // Only digits and '-' reach the base handler. A digit is refused only when the caret
            // sits at 0 with nothing selected in front of a leading '-'. A minus needs the caret,
            // or a selection, starting at position 0, and is refused when nothing is selected and
            // the text already starts with '-'.
            if ((e.KeyChar >= '0' && e.KeyChar <= '9' && (SelectionStart > 0 || SelectionLength > 0 || Text.Length == 0 || Text[0] != '-')) ||
                    ((SelectionStart == 0 || SelectionLength == -SelectionStart) && e.KeyChar == '-' && (SelectionLength != 0 || Text.Length < 1 || Text[0] != '-'))) {
                base.OnKeyPress( e );
            }
        }
        protected override void OnLeave(EventArgs e) {
            // Rewrites the text to the clamped value when focus leaves; this is skipped when
            // GetValue yields null, that is non-integer text with a null MinValue.
            object v = GetValue();
            if (v != null && v.ToString() != Text)
                Text = v.ToString();

            base.OnLeave( e );

        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            Keys kf = keyData;
            // Up and Down step by Increment and return true so the keys are not processed further;
            // every other key goes to the base.
            switch (kf) {
                case Keys.Down:
                    ChangeValue( -Convert.ToInt32( m_Increment ) );
                    return true;
                case Keys.Up:
                    ChangeValue( Convert.ToInt32( m_Increment ) );
                    return true;
                default:
                    return base.ProcessCmdKey( ref msg, keyData );
            }
        }
    }

    /// <summary>
    /// Handler signatures for edit-value changed and changing notifications, declared at namespace
    /// level next to OSpinEdit.
    /// </summary>
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

}
