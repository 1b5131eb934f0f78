using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace galriTra.Controls
{
    /// <summary>
    /// Текстовое поле ввода со значением по умолчанию. 
    /// Представлен наследником класса lanvariaTextEdit2
    /// </summary>
    public class lanvariaTextEditDefaultValue2 : lanvariaTextEdit2
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public lanvariaTextEditDefaultValue2()
            : base()
        { 
        }

        /// <summary>
        /// Передается значение по умолчанию
        /// </summary>
        public string DefaultValue
        {
            get { return m_DefaultValue; }
            set { m_DefaultValue = value; }
        }
        /// <summary>
        /// Both DefaultValue and EmptyValue start as "", so by default an empty field is treated as
        /// showing the placeholder.
        /// </summary>
        private string m_DefaultValue = "";


        /// <summary>
        /// Передается пустое значение
        /// </summary>
        public string EmptyValue
        {
            get { return m_EmptyValue; }
            set { m_EmptyValue = value; }
        }
        private string m_EmptyValue = "";

        /// <summary>
        /// Используемый цвет для отображения строки со значением по умолчанию
        /// </summary>
        public Color DefaultValueForeColor
        {
            get { return m_DefaultValueForeColor; }
            set { m_DefaultValueForeColor = value; }
        }
        private Color m_DefaultValueForeColor = Color.LightGray;

        /// <summary>
        /// Обычный цвет текста
        /// </summary>
        public Color NormalForeColor
        {
            get { return m_NormalForeColor; }
            set { m_NormalForeColor = value; }
        }
        private Color m_NormalForeColor = Color.Black;

        /// <summary>
        /// Возвращать ли пустое значение вместо значения по умолчанию
        /// </summary>
        public bool ReturnEmptyIfDefault
        {
            get { return m_ReturnEmptyIfDefault; }
            set { m_ReturnEmptyIfDefault = value; }
        }
        private bool m_ReturnEmptyIfDefault = false;

        /// <summary>
        /// The property setters do not refresh the display, so call this after changing
        /// DefaultValue, EmptyValue or the colours. Text equal to either value is replaced by
        /// DefaultValue in DefaultValueForeColor.
        /// </summary>
        protected void UpdateAfterPropertyChange()
        {
            if (base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
            {
                base.Text = m_DefaultValue;
                ForeColor = m_DefaultValueForeColor;
            }
            else
            {
                ForeColor = m_NormalForeColor;
            }
        }

        /// <summary>
        /// Метод, вызывающий при изменения текста
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnTextChanged(EventArgs e)
        {
            // The base runs first, so EditValueChanged fires before the colour is chosen. Only the
            // colour changes here; the text is never replaced.
            base.OnTextChanged(e);

            if (base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
            {
                ForeColor = m_DefaultValueForeColor;
            }
            else
            {
                ForeColor = m_NormalForeColor;
            }
        }

        /// <summary>
        /// Метод, вызывающий при получение фокуса вводу
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // OnGotFocus and OnEnter both clear the placeholder. Whichever runs second finds
            // EmptyValue already in place and only resets the colour. Example: with DefaultValue
            // "Phone" and EmptyValue "", entering turns "Phone" into "", and leaving turns "" back
            // into "Phone".
            if (base.Text.Equals(m_DefaultValue))
            {
                base.Text = m_EmptyValue;
            }
            ForeColor = m_NormalForeColor;
        }

        /// <summary>
        /// Метод, вызывающийся при входе в поле ввода
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            if (base.Text.Equals(m_DefaultValue))
            {
                base.Text = m_EmptyValue;
            }
            ForeColor = m_NormalForeColor;
        }

        /// <summary>
        /// Метод, вызывающийся при выходе с поля ввода
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            // Leaving with EmptyValue or DefaultValue in the field restores the placeholder; any
            // other text keeps the normal colour.
            if (base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
            {
                base.Text = m_DefaultValue;
                ForeColor = m_DefaultValueForeColor;
            }
            else
            {
                ForeColor = m_NormalForeColor;
            }
        }

        /// <summary>
        /// Метод, вызывающийся при потере фокуса ввода
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            if (base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
            {
                base.Text = m_DefaultValue;
                ForeColor = m_DefaultValueForeColor;
            }
            else
            {
                ForeColor = m_NormalForeColor;
            }
        }


        /// <summary>
        /// Текст, содержащийсяв поле ввода
        /// </summary>
        public override string Text
        {
            get
            {
                // Typed text identical to DefaultValue is also reported as EmptyValue, because the
                // two cannot be told apart.
                string txt = base.Text;
                if (m_ReturnEmptyIfDefault && txt.Equals(m_DefaultValue))
                    return m_EmptyValue;
                else
                    return txt;
            }
            set
            {
                // The colour for other text is set by OnTextChanged, which this assignment
                // triggers.
                base.Text = value;
                if (base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
                {
                    base.Text = m_DefaultValue;
                    ForeColor = m_DefaultValueForeColor;
                }
            }
        }
    }
}
