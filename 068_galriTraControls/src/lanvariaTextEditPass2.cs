using System;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.UI;


namespace galriTra.Controls
{
    /// <summary>
    /// The password counterpart of the text box. Here the colour group is applied regardless of
    /// UseColorGroup, and EditValue is not tied to the text.
    /// </summary>
    public class lanvariaTextEditPass2 : OPassBox
    {

        public lanvariaTextEditPass2() 
        {
            this.AutoSize = false;
            this.Height = 19;

            this.Properties = new CProperties(this);
        }

        #region Fields

        private bool m_UseColorGroup = false;

        private EColorGroup m_ColorGroup = default(EColorGroup);

        private string m_EditValue = "";

        private Color m_MainColor = Color.Black;

        #endregion

        #region public

        public CProperties Properties = null;

        public int ButtonWidth
        {
            get
            {
                // This reads and writes the width of the right-hand button directly.
                return this.ButtonRight.Width;
            }
            set
            {
                this.ButtonRight.Width = value;
            }
        }

        public bool UseColorGroup
        {
            get
            {
                return m_UseColorGroup;
            }
            set
            {
                m_UseColorGroup = value;
            }
        }
        public EColorGroup ColorGroup
        {
            get
            {
                return m_ColorGroup;
            }
            set
            {
                m_ColorGroup = value;
                // Any failure while looking up or applying the colour is swallowed, so the group
                // is still stored and the previous border colour stays in place.
                try
                {
                    BorderColor = ClientColors.c_MainColor[(int)ColorGroup];
                }
                catch { }
            }
        }
        public string EditValue
        {
            get
            {
                return m_EditValue;
            }
            set
            {
                // Only the field is stored. The box text is left unchanged and no event is raised.
                m_EditValue = value;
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
            }
        }

        #endregion

        #region Events
        private event EventHandler editValueChanged = null;
        public event EventHandler EditValueChanged
        {
            add { editValueChanged += value; }
            remove { editValueChanged -= value; }
        }

        /// <summary>
        /// As in the text box, TextChanged is raised only as EditValueChanged, and the base handler
        /// is not called.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (editValueChanged != null) editValueChanged(this, e);
        }
        #endregion
    }
}
