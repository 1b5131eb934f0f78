/*
 * Numeric spin-edit control built on lanvaria.UI.OSpinEdit that fixes a small pixel font and
 * height. Callers set its content through Value or EditValue, and both write the object's string
 * form into Text. Every text change is reported through EditValueChanged. The border color comes
 * from either the ClientColors palette, chosen by ColorGroup while UseColorGroup is on, or from
 * MainColor, and whichever setter runs last decides it.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace galriTra.Controls
{
    /// <summary>
    /// Контрол для ввода числовых значений в поле с ограничением. 
    /// Представлен наследником класса lanvaria.UI.OSpinEdit. 
    /// </summary>
    public class lanvariaSpinEdit2 : lanvaria.UI.OSpinEdit
    {
        /// <summary>
        ///Основной цвет, он типа Color
        /// </summary>
        private Color m_MainColor = Color.Black;

        /// <summary>
        /// Использование основного цвета интерфейса
        /// </summary>
        private bool m_UseColorGroup;
        
        /// <summary>
        /// Основной цвет интерфейса
        /// </summary>
        private EColorGroup m_ColorGroup;

        /// <summary>
        /// Last object given to EditValue; the getter returns this object as stored, so typing in
        /// the box does not change it.
        /// </summary>
        private object m_EditValue;

        public CProperties Properties;

        public lanvariaSpinEdit2() : base()
        {
            // An 11-pixel font with AutoSize off keeps the control at the fixed 19-pixel height
            // set next.
            this.Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            this.AutoSize = false;
            this.Height = 19;
            Properties = new CProperties(this);
        }
        
        /// <summary>
        /// Шрифт контрола
        /// </summary>
        [DefaultValueAttribute(typeof(Font), "Microsoft Sans Serif, 11px")]
        public override Font Font
        {
            get
            {
            	return base.Font;
            }
            set
            {
            	base.Font = value;
            }
        }


        public event EventHandler EditValueChanged;

        /// <summary>
        /// Forwards each text change, including those caused by the Value and EditValue setters, to
        /// EditValueChanged with the same event arguments.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (EditValueChanged != null)
                EditValueChanged(this, e);
        }
        
        public object Value
        {
        	get { return this.GetValue(); }
        	// Null is shown as an empty string and any other value as its ToString() text, while
        	// reading goes through the base GetValue() instead of Text.
        	set { this.Text = value == null ? "" : value.ToString();  } 
        }
        
        
        
        /// <summary>
        /// Использование основного цвета интерфейса
        /// </summary>
        public bool UseColorGroup
        {
            get { return m_UseColorGroup; }
            set 
            {
                m_UseColorGroup = value;
                // Turning the flag on applies the palette color for the current ColorGroup right
                // away; turning it off leaves the border as it is.
                if (value == true)
                    base.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            }
        }

        /// <summary>
        /// Основной цвет интерфейса
        /// </summary>
        public EColorGroup ColorGroup
        {
            get { return m_ColorGroup; }
            set 
            {
                m_ColorGroup = value;
                if (m_UseColorGroup == true)
                    base.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            }
        }


        public object EditValue
        {
            get
            {
                return m_EditValue;
            }
            set
            {
                m_EditValue = value;
                this.Text = m_EditValue == null ? "" : m_EditValue.ToString();
            } 
        }


        public Color MainColor
        {
            get
            {
                return m_MainColor;
            }
            set
            {
                m_MainColor = value;
                // Color.Empty is stored but not applied, so the border keeps its previous color.
                if (m_MainColor != Color.Empty)
                    this.BorderColor = m_MainColor;
            }
        }
    }
}
