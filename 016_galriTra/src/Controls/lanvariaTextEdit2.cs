/*
 * Text box built on lanvaria.UI.OTextBox with the same fixed font, height, color-group border and
 * EditValue handling as the spin edit, plus mask-driven validation. While the user edits, each
 * proposed value is checked against Properties.Mask, and the background switches to the correct or
 * incorrect color from ClientColors. GetTextOverMask applies the same check when reading and
 * returns an empty string for text the mask rejects. Every text change is reported through
 * EditValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
    /// <summary>
    /// Текстовое поле ввода. 
    /// Представлен наследником класса lanvaria.UI.OTextBox. 
    /// </summary>
    public class lanvariaTextEdit2 : lanvaria.UI.OTextBox
    {
        /// <summary>
        /// Created in the constructor from this control; the mask checks and background color below
        /// go through it.
        /// </summary>
        public CProperties Properties;

        public lanvariaTextEdit2()
            : base()
        {
            this.Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            this.AutoSize = false;
            this.Height = 19;

            Properties = new CProperties(this);
        }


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

        /// <summary>
        /// Использование основного цвета интерфейса
        /// </summary>
        public bool UseColorGroup
        {
            get { return m_UseColorGroup; }
            set
            {
                m_UseColorGroup = value;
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

        /// <summary>
        /// Set only through EditValue; it is not refreshed from typed text.
        /// </summary>
        protected object m_EditValue;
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
                // Only stores the color; unlike the spin edit, the border is not changed here.
                m_MainColor = value;
            }
        }


        /// <summary>
        /// Returns the raw base text when there is no mask or its type is None; with an active
        /// mask, text that fails CheckValid yields an empty string instead.
        /// </summary>
        public string GetTextOverMask()
        {
            string txt = base.Text;
            if (this.Properties.Mask != null)
            {
                if (this.Properties.Mask.MaskType != EMaskType.None)
                {
                    if (this.Properties.Mask.CheckValid(txt) == false)
                    {
                        return "";
                    }
                }
            }

            return txt;
        }


        /// <summary>
        /// Recolors the background before the base handler runs, so the color reflects the value
        /// being proposed rather than the one being replaced.
        /// </summary>
        protected override void internal_OnEditValueChanging(lanvaria.UI.EditValueChangingEventArgs e)
        {
            try
            {
                if (this.Properties.Mask != null)
                {
                    if (this.Properties.Mask.MaskType != EMaskType.None)
                    {
                        if (this.Properties.Mask.CheckValid(e.NewValue) == true)
                        {
                            this.Properties.Appearance.BackColor = ClientColors.c_CorrectBackground;
                        }
                        else
                        {
                            this.Properties.Appearance.BackColor = ClientColors.c_IncorrectBackground;
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the mask check resets the background to white instead of
                // propagating, and the base handler below still runs.
                this.Properties.Appearance.BackColor = System.Drawing.Color.White;
            }

            base.internal_OnEditValueChanging(e);
        }


        public event EventHandler EditValueChanged;

        /// <summary>
        /// Raises EditValueChanged for each text change, including ones made by the EditValue
        /// setter.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (EditValueChanged != null)
                EditValueChanged(this, e);
        }
    }
}
