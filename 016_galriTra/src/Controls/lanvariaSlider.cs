/*
 * A horizontal value slider drawn entirely in its own Paint handler: the top edge carries the Min
 * and Max labels, a thin bar runs across the control, and a filled rectangle grows from the left
 * edge up to the point for Current, with the number written beside or inside it. Property setters
 * store a value and call Refresh, so every change repaints at once. Left-button presses and drags
 * map the mouse X position back to a value, assign it through Current (which clamps it), and raise
 * ValueChanged. Focus changes only trigger a repaint, which draws or removes a thin focus strip at
 * the slider edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;


namespace galriTra.Controls
{
    /// <summary>
    /// Полоса с указанием конкретного положения на шкале
    /// </summary>
    public class lanvariaSlider : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised only from the mouse handlers, with the already clamped Current; assigning Current
        /// from code does not raise it.
        /// </summary>
        [Category("Events"), ]
        public event Lanvaria.Common.Utils.MethodInvokerInt ValueChanged;

        private System.Drawing.Color _BackColor = System.Drawing.Color.White;
        private System.Drawing.Color _ColorText = System.Drawing.Color.FromArgb(195, 202, 208);
        private System.Drawing.Color _ColorSlider = System.Drawing.Color.FromArgb(163, 171, 180);
        private System.Drawing.Color _ColorBar = System.Drawing.Color.FromArgb(236,238,243);
        private int _Max = 100;
        private int _Min = 0;
        private int _Current = 50;
        private bool _Enable = true;
        private bool _Soft = true;

        /// <summary>
        /// These stay null until set or until Max/Min give them a default; a null label simply
        /// draws nothing.
        /// </summary>
        private string _MaxLabelText = null;
        private string _MinLabelText = null;
        private string _CurrentLabelText = null;

        private System.ComponentModel.Container components = null;

        public lanvariaSlider()
        {
            // Double buffering plus AllPaintingInWmPaint keeps the full repaint done on every
            // Refresh from flickering, and ResizeRedraw makes the proportional fill follow size
            // changes.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer,
                true);

            InitializeComponent();
            this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);

            // The focus handlers repaint so the focus strip drawn in the Paint handler appears and
            // disappears with focus.
            this.LostFocus += new EventHandler(lanvariaSlider_LostFocus);
            this.GotFocus += new EventHandler(lanvariaSlider_GotFocus);
            this.Enter += new EventHandler(lanvariaSlider_Enter);
            this.Leave += new EventHandler(lanvariaSlider_Leave);
        }

        #region Дизайнер компонентов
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

        private void InitializeComponent()
        {
            this.Name = "lanvariaSlider";
            this.Size = new System.Drawing.Size(504, 40);
            Load += new EventHandler(lanvariaSlider_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.lanvariaSlider_Paint);
        }
        #endregion

        /// <summary>
        /// Цвет заднего фона контрола
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get { return this._BackColor; }
            // The base BackColor is also set so the area the Paint handler does not cover matches
            // the colour used for the text drawn inside the fill.
            set { this._BackColor = value; base.BackColor = value; this.Refresh(); }
        }

        /// <summary>
        /// Цвет текста цифр
        /// </summary>
        public System.Drawing.Color ColorText
        {
            get { return this._ColorText; }
            set { this._ColorText = value; this.Refresh(); }
        }

        /// <summary>
        /// Цвет ползунка
        /// </summary>
        public System.Drawing.Color ColorSlider
        {
            get { return this._ColorSlider; }
            set { this._ColorSlider = value; this.Refresh(); }
        }

        /// <summary>
        /// Цвет полосы
        /// </summary>
        public System.Drawing.Color ColorBar
        {
            get { return this._ColorBar; }
            set { this._ColorBar = value; this.Refresh(); }
        }

        /// <summary>
        /// Максимальное значение ползунка
        /// </summary>
        public int Max
        {
            get { return this._Max; }
            set 
            { 
                // Current is not re-clamped here, so lowering Max below Current leaves Current
                // outside the range until it is next assigned.
                this._Max = value;
                this.Refresh();
                // The label defaults to the number only while it is still null, so after the first
                // assignment later changes to Max keep the old label unless MaxLabelText is set.
                if (this._MaxLabelText == null)
                    this._MaxLabelText = this._Max.ToString();
            }
        }

        /// <summary>
        /// Минимальное значение ползунка
        /// </summary>
        public int Min
        {
            get { return this._Min;  }
            set 
            { 
                this._Min = value;
                this.Refresh();
                // Same rule as for Max: the label is filled in once, only while it is null.
                if (this._MinLabelText == null)
                    this._MinLabelText = this._Min.ToString();
            }
        }

        /// <summary>
        /// Текущее значение ползунка
        /// </summary>
        public int Current
        {
            get { return this._Current; }
            set
            {
                // Clamping uses the current Max and Min, so set the range before Current, or a
                // value outside the old range is cut down.
                if (value > this._Max)
                    value = this._Max;
                if (value < this._Min)
                    value = this._Min;

                this._Current = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Включить/выключить слайдер
        /// </summary>
        public bool Enable
        {
            get { return this._Enable; }
            set { this._Enable = value; this.Refresh(); }
        }

        /// <summary>
        /// When true, the Paint handler snaps the fill to the exact edges at Min and Max and keeps
        /// it within the control width.
        /// </summary>
        public bool Soft
        {
            get { return this._Soft; }
            set { this._Soft = value; this.Refresh(); }
        }

        /// <summary>
        /// Текст максимального значения ползунка
        /// </summary>
        public string MaxLabelText
        {
            get { return this._MaxLabelText; }
            set { this._MaxLabelText = value; this.Refresh(); }
        }

        /// <summary>
        /// Текст минимального значения ползунка
        /// </summary>
        public string MinLabelText
        {
            get { return this._MinLabelText; }
            set { this._MinLabelText = value; this.Refresh(); }
        }

        /// <summary>
        /// Текст текущего значения ползунка
        /// </summary>
        public string CurrentLabelText
        {
            get { return this._CurrentLabelText; }
            set { this._CurrentLabelText = value; this.Refresh(); }
        }

        #region Отрисовка
        /// <summary>
        /// Отрисовка элемента управления
        /// </summary>
        private void lanvariaSlider_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // An empty or inverted range draws nothing, which also avoids dividing by zero in the
            // position formula below.
            if (this._Max <= this._Min)
            {
                return;
            }

            // The top 13 pixels are left for the Min and Max labels; the bar and the fill start
            // below them.
            int ypadding = 13;
            int bar_height = 5;
            int slider_pos = 0;

            System.Drawing.Brush brush_background_slider = new SolidBrush(_BackColor);
            System.Drawing.Brush brush_current_text_slider = new SolidBrush(System.Drawing.Color.Black);
            System.Drawing.Brush brush_background_bar = new SolidBrush(_ColorBar);
            System.Drawing.Brush brush_background_cs = new SolidBrush(_ColorSlider);
            System.Drawing.Brush brush_foreground = new SolidBrush(_ColorText);
            System.Drawing.Brush brush_background = new SolidBrush(_BackColor);

            System.Drawing.Brush brush_cs = new SolidBrush(_ColorSlider);

            System.Drawing.StringFormat stringFormat_center = new StringFormat();
            System.Drawing.StringFormat stringFormat_left = new StringFormat();
            System.Drawing.StringFormat stringFormat_right = new StringFormat();

            Rectangle rect = this.ClientRectangle;

            //
            // Считаем положение ползунка 
            //

            slider_pos = (this._Current - this._Min) * rect.Width / (this._Max - this._Min);

            if (this._Soft)
            {
                // For example Min 0, Max 100, Current 50 and width 504 give 50 * 504 / 100 = 252;
                // integer division truncates, so Soft forces the ends to exactly 0 and the full
                // width.
                if (slider_pos > rect.Width | this._Current == this._Max)
                    slider_pos = rect.Width;
                if (slider_pos < 0 | this._Current == this._Min)
                    slider_pos = 0;
            }

            // The fill runs from the bar top down to the bottom of the control, so it is taller
            // than the 5-pixel bar background.
            System.Drawing.Rectangle currentRect = new Rectangle(0, ypadding, slider_pos, rect.Height - (ypadding));
            System.Drawing.Font m_Font = CGraphic.GetFont(8);
            e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;

            // Far alignment puts the Max label against the right edge while the Min label sits at
            // the left.
            stringFormat_center.Alignment = StringAlignment.Far;
            stringFormat_left.Alignment = StringAlignment.Near;
            stringFormat_right.Alignment = StringAlignment.Far;
            stringFormat_right.LineAlignment = StringAlignment.Center;

            e.Graphics.DrawString(this._MinLabelText, m_Font, brush_foreground, rect, stringFormat_left);
            e.Graphics.DrawString(this._MaxLabelText, m_Font, brush_foreground, rect, stringFormat_center);

            //
            // Фон полосы слайдера
            //

            e.Graphics.FillRectangle(brush_background_bar, 0, ypadding, rect.Width, bar_height);

            //
            // Заполняем ползунок для указания текущего значения
            //

            if (this._Enable == false)
                brush_cs = brush_background_bar;

            // When disabled the fill is painted in the bar colour, so no filled part stands out.
            e.Graphics.FillRectangle(brush_cs, currentRect);

            //
            // Высчитываем положение текста в ползунке, добиваемся минимального выхода текста за границы закрашенности полосы
            //

            string current_text = this._Current.ToString();
            string max_text = this._Max.ToString();
            // The suffix is added to both strings so the width test below measures the same form
            // of text that is drawn.
            if (this._CurrentLabelText != null)
            {
                current_text = current_text + " " + this._CurrentLabelText;
                max_text = max_text + " " + this._CurrentLabelText;
            }

            // A slightly darker slider colour for the 2-pixel focus strip at the edge of the fill.
            var brs = new SolidBrush(ControlPaint.Dark(_ColorSlider, 0.1f));

            // The Max text serves as the measure: once the fill is wider than it, the current text
            // is drawn inside the fill, right-aligned ending 2 pixels before the edge, in the
            // background colour; otherwise it is drawn just right of the edge.
            if (slider_pos > e.Graphics.MeasureString(max_text, m_Font).Width)
            {
                // The vertical centre is midway between the bar top and the control bottom; with
                // the default height of 40 that is (40 + 13) / 2 + 1 = 27.
                e.Graphics.DrawString(current_text, m_Font, brush_background_slider, slider_pos - 2, (this.Height + ypadding) / 2 + 1, stringFormat_right);
                if (this.Focused)
                    e.Graphics.FillRectangle(brs, slider_pos - 2, ypadding, 2, rect.Height - ypadding);
            }
            else
            {
                // The shared format is switched to left alignment so the text starts at the fill
                // edge instead of ending there.
                stringFormat_right.Alignment = StringAlignment.Near;
                if (this._Enable)
                    e.Graphics.DrawString(current_text, m_Font, brush_current_text_slider, slider_pos + 2, (this.Height + ypadding) / 2 + 1, stringFormat_right);
                else
                    e.Graphics.DrawString(current_text, m_Font, brush_background_cs, slider_pos + 2, (this.Height + ypadding) / 2 + 1, stringFormat_right);
                if (this.Focused)
                    e.Graphics.FillRectangle(brs, slider_pos, ypadding, 2, rect.Height - ypadding);
            }
            brs.Dispose();
            // Очищаем ресурсы
            brush_background_slider.Dispose();
            brush_current_text_slider.Dispose();
            brush_background.Dispose();
            brush_background_bar.Dispose();
            brush_background_cs.Dispose();
            brush_foreground.Dispose();
        }
        #endregion

        /// <summary>
        /// Обработка события передвижения мыши
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0)
            {
                if (this._Enable && this._Max > this._Min)
                {
                    // The multiplication is done in int, then divided as float and rounded; with
                    // width 504 and range 0..100, X 251 gives 251 * 100 / 503 ≈ 49.9, rounded to
                    // 50, and X 503 gives 100. Positions past either edge are cut back to Min or
                    // Max by the Current setter.
                    int newval = (int)System.Math.Round(e.X * (this._Max - this._Min) / (float)(this.Width - 1)) + this._Min;
                    // Comparing first raises ValueChanged only when the mapped value differs from
                    // the stored one.
                    if (newval != this.Current)
                    {
                        this.Current = newval;
                        if (this.ValueChanged != null)
                            this.ValueChanged(this.Current);
                    }
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Обработка события нажатия кнопки мыши
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Unlike the move handler, this requires the left button alone.
            if (e.Button == MouseButtons.Left)
            {
                if (this._Enable && this._Max > this._Min)
                {
                    int newval = (int)System.Math.Round(e.X * (this._Max - this._Min) / (float)(this.Width - 1)) + this._Min;
                    if (newval != this.Current)
                    {
                        this.Current = newval;
                        if (this.ValueChanged != null)
                            this.ValueChanged(this.Current);
                    }
                }
            }
            base.OnMouseDown(e);
        }

		/// <summary>
		/// On Got Focus
		/// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
        }

		/// <summary>
		/// On Lost Focus
		/// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
        }

        private void lanvariaSlider_Load(object sender, EventArgs e)
        {
        }
        private void lanvariaSlider_LostFocus(object sender, EventArgs e)
        {
            // Repaints so the focus strip is removed once the control has lost focus.
            this.Refresh();
        }
        private void lanvariaSlider_GotFocus(object sender, EventArgs e)
        {
            // Repaints so the focus strip shows at the slider edge.
            this.Refresh();
        }
        private void lanvariaSlider_Enter(object sender, EventArgs e)
        {
        }
        private void lanvariaSlider_Leave(object sender, EventArgs e)
        {
        }
    }
}
