using System;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.UI;


namespace galriTra.Controls
{
#if OCONTROLS_OLD_TEXTEDIT2 // an older copy of 016's lanvariaTextEdit2, which is the one built
    /// <summary>
    /// A text box with a fixed 19-pixel height. It owns a settings object bound to itself, so later
    /// changes to those settings are pushed back to this box.
    /// </summary>
    public class lanvariaTextEdit2 : OTextBox
    {
        public lanvariaTextEdit2() 
        {
            // AutoSize is turned off first so the fixed height is not overridden.
            this.AutoSize = false;
            this.Height = 19;

            this.Properties = new CProperties(this);
        }

        #region Fields

        private bool m_UseColorGroup = false;

        private EColorGroup m_ColorGroup = default(EColorGroup);

        private object m_EditValue = null;

        private Color m_MainColor = Color.Black;

        #endregion

        #region public

        public CProperties Properties = null;

        public bool UseColorGroup 
        {
            get
            {
                return m_UseColorGroup;
            }
            set
            {
                m_UseColorGroup = value;
                if (value)
                {
                    // The group value is cast to an index into the colour table. A value outside
                    // the table throws here, and also in the ColorGroup setter while UseColorGroup
                    // is on.
                    BorderColor = ClientColors.c_MainColor[(int)ColorGroup];
                }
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
                // The colour is applied only while UseColorGroup is on. Turning UseColorGroup on
                // later applies the group that was stored.
                if (UseColorGroup)
                {
                    BorderColor = ClientColors.c_MainColor[(int)ColorGroup];
                }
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
                // The value is kept as given, and the text shows its ToString result (null
                // clears the text).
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
        /// Every text change is raised as EditValueChanged with the same arguments. The base
        /// handler is not called, so TextChanged subscribers are not notified.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (editValueChanged != null) editValueChanged(this, e);
        }
        #endregion
    }
#endif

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
