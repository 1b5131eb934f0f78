/*
 * Keeps the editing settings of a text or password box and pushes them to that box as they change.
 * The flag setters, and the colour and font setters of all three appearance sets, call one shared
 * handler, OnChange. That handler copies the normal appearance's border colour and the ReadOnly
 * flag onto the bound control when it is an OTextBox or OPassBox. Between BeginInit and EndInit
 * the push is held back, and EndInit then runs it once so the control gets every value set in
 * between.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using lanvaria.UI;

namespace galriTra.Controls
{
    public class CProperties : ISupportInitialize
    {
        /// <summary>
        /// With no control given, ctrl stays null, so OnChange matches neither control type and
        /// each change is only stored.
        /// </summary>
        public CProperties() 
        {
            // The handler must exist before the appearances are built, because each CAppearance
            // stores the delegate it is given; built later, they would hold null and never report
            // changes.
            this.Change = new System.EventHandler(this.OnChange);
            this.m_Appearance = new CProperties.CAppearance(this.Change);
            this.m_AppearanceDisabled = new CProperties.CAppearance(this.Change);
            this.m_AppearanceFocused = new CProperties.CAppearance(this.Change);
        }

        /// <summary>
        /// Any control may be passed, but only an OTextBox or OPassBox receives the pushed values.
        /// </summary>
        public CProperties(System.Windows.Forms.Control control)
        {
            this.Change = new System.EventHandler(this.OnChange);
            this.m_Appearance = new CProperties.CAppearance(this.Change);
            this.m_AppearanceDisabled = new CProperties.CAppearance(this.Change);
            this.m_AppearanceFocused = new CProperties.CAppearance(this.Change);
            this.ctrl = control;
        }

        #region protected
        /// <summary>
        /// This handler is shared by this object and its three appearance sets, and it is raised
        /// with a null sender and null arguments.
        /// </summary>
        private EventHandler Change;

        private bool m_AllowFocused = false;
        private bool m_AutoHeight = false;
        private bool m_ReadOnly = false;
        #endregion

        #region public

        /// <summary>
        /// Setting this is reported as a change and pushes the other values again, but OnChange
        /// copies nothing from it; AutoHeight behaves the same way.
        /// </summary>
        public bool AllowFocused 
        {
            get
            {
                return m_AllowFocused;
            }
            set
            {
                m_AllowFocused = value;
                if (Change !=null) Change(null, null);
            }
        }

        public bool AutoHeight
        {
            get
            {
                return m_AutoHeight;
            }
            set
            {
                m_AutoHeight = value;
                if (Change !=null) Change(null, null);
            }
        }

        public bool ReadOnly
        {
            get
            {
                return m_ReadOnly;
            }
            // Unless BeginInit is active, the new flag reaches the bound control at once through
            // OnChange.
            set
            {
                m_ReadOnly = value;
                if (Change !=null) Change(null, null);
            }
        }

        #endregion

        #region CAppearance
        /// <summary>
        /// Holds one set of border, back and fore colours and a font. Setting any of these calls
        /// the handler passed to the constructor, and all three sets of one CProperties share that
        /// handler.
        /// </summary>
        public class CAppearance
        {
            public CAppearance(EventHandler change)
            {
                Change = change;
            }
            #region fields
            private EventHandler Change;

            /// <summary>
            /// All three colours start as black and the font starts as null.
            /// </summary>
            private Color m_BorderColor = Color.Black;
            private Color m_BackColor = Color.Black;
            private Color m_ForeColor = Color.Black;
            private Font m_Font = null;

            private COptions m_Options = new COptions();

            /// <summary>
            /// Holds flags for which appearance values should be used. Setting a flag, or replacing
            /// Options, raises no change, and OnChange reads none of them.
            /// </summary>
            public class COptions 
            {
                public bool m_UseBackColor = false;
                public bool m_UseForeColor = false;
                public bool m_UseBorderColor = false;
                public bool m_UseFont = false;

                public bool UseBackColor
                {
                    get
                    {
                        return m_UseBackColor;
                    }
                    set
                    {
                        m_UseBackColor = value;
                    }
                }

                public bool UseForeColor
                {
                    get
                    {
                        return m_UseForeColor;
                    }
                    set
                    {
                        m_UseForeColor = value;
                    }
                }

                public bool UseBorderColor
                {
                    get
                    {
                        return m_UseBorderColor;
                    }
                    set
                    {
                        m_UseBorderColor = value;
                    }
                }

                public bool UseFont
                {
                    get
                    {
                        return m_UseFont;
                    }
                    set
                    {
                        m_UseFont = value;
                    }
                }
            }

            #endregion
            #region public

                public Color BorderColor
                {
                    get
                    {
                        return m_BorderColor;
                    }
                    set
                    {
                        m_BorderColor = value;
                        if (Change != null) Change(null, null);
                    }
                }

                public Color BackColor
                {
                    get
                    {
                        return m_BackColor;
                    }
                    set
                    {
                        m_BackColor = value;
                        if (Change != null) Change(null, null);
                    }
                }

                public Color ForeColor
                {
                    get
                    {
                        return m_ForeColor;
                    }
                    set
                    {
                        m_ForeColor = value;
                        if (Change != null) Change(null, null);
                    }
                }

                public Font Font
                {
                    get
                    {
                        return m_Font;
                    }
                    set
                    {
                        m_Font = value;
                        if (Change != null) Change(null, null);
                    }
                }

                public COptions Options
                {
                    get
                    {
                        return m_Options;
                    }
                    set
                    {
                        m_Options = value;
                    }
                }

            #endregion
        }


        #region fields

        private Control ctrl = null;

        private CAppearance m_Appearance = null;
        /// <summary>
        /// Changes to the disabled and focused sets also run OnChange, which applies only the
        /// normal set's border colour, so their own values reach no control.
        /// </summary>
        private CAppearance m_AppearanceDisabled = null;
        private CAppearance m_AppearanceFocused = null;

        #endregion
        #region public
        public CAppearance Appearance 
        {
            get
            {
                return m_Appearance;
            }
        }

        public CAppearance AppearanceDisabled
        {
            get
            {
                return m_AppearanceDisabled;
            }
        }

        public CAppearance AppearanceFocused
        {
            get
            {
                return m_AppearanceFocused;
            }
        }
        #endregion
        #endregion

        #region Private
        /// <summary>
        /// Runs after every change and pushes the current state, not just the value that changed.
        /// For example, setting AutoHeight on a bound OTextBox re-applies its border colour and
        /// ReadOnly flag.
        /// </summary>
        private void OnChange(object sender, EventArgs e)
        {

            // This test covers the whole if/else chain below, so during initialisation neither
            // control type is touched.
            if (!m_begininit)
                if (ctrl is OTextBox)
                {
                    // The type test above guarantees this cast succeeds. Only BorderColor and
                    // ReadOnly are copied; back colour, fore colour and font are not.
                    OTextBox OCTRL = (OTextBox)ctrl as OTextBox;


                    OCTRL.BorderColor = this.Appearance.BorderColor;
                    OCTRL.ReadOnly = ReadOnly;
                }
                else if (ctrl is OPassBox)
                {
                    OPassBox OCTRL = (OPassBox)ctrl as OPassBox;

                    OCTRL.BorderColor = this.Appearance.BorderColor;
                    OCTRL.ReadOnly = ReadOnly;
                }
        } 

        /// <summary>
        /// This is a plain flag, not a counter. After two BeginInit calls, the first EndInit
        /// already ends the hold.
        /// </summary>
        private bool m_begininit = false;
        #endregion
        #region Implementation of ISupportInitialize

        public void BeginInit()
        {
            m_begininit = true;
        }

        public void EndInit()
        {
            m_begininit = false;
            // The push runs even when nothing changed, so values set during initialisation reach
            // the control together.
            if (Change !=null) Change(null, null);
        }

        #endregion
    }
}
