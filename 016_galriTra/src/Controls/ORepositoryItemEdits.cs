/*
 * Adapts four editor controls (a popup container, a date combo, a button edit and a check box) to
 * IRepositoryItem, so the host can drive each one through a common Value property, a ValueChanged
 * event and explicit interface members that forward Bounds, Visible, Parent, Focus, KeyDown and
 * Name to the base control. The date and button editors share an edit cycle: a snapshot of
 * EditValue is taken when visibility changes or focus arrives, Enter commits it and raises
 * ValueChanged, Escape restores it, and losing focus commits only when the value differs from the
 * snapshot. The container edit raises ValueChanged on every EditValueChanged instead.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;



using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils.Drawing;


using lanvaria.Objects;


namespace galriTra.Controls
{
    /// <summary>
    /// Popup container editor with a one-pixel border that is view-only and whose popup can be
    /// resized by the user.
    /// </summary>
    public class ORepositoryItemContainerEdit : PopupContainerEdit2, IRepositoryItem
    {

        public event EventHandler ValueChanged;

        public ORepositoryItemContainerEdit()
        {
            this.BorderWidth = 1;

            ViewOnly = true;

            this.Properties.PopupSizeable = true;
            this.Font = new Font("Microsoft Sans Serif", 11, GraphicsUnit.Pixel);

            // Because Value writes EditValue, this subscription makes programmatic assignments
            // through Value raise ValueChanged as well as user edits.
            this.EditValueChanged += ORepositoryItemContainerEdit_EditValueChanged;
        }


        void ORepositoryItemContainerEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }





        /// <summary>
        /// Hides the inherited PopupControl and forwards to Properties.PopupControl, so the popup
        /// content is read and set on the repository properties.
        /// </summary>
        public new System.Windows.Forms.Control PopupControl
        { get { return this.Properties.PopupControl; } set { this.Properties.PopupControl = value; } }


        /// <summary>
        /// Only the width is stored; the height always reads back as 300, e.g. setting Size(200,
        /// 500) then reading gives (200, 300).
        /// </summary>
        public System.Drawing.Size PopupSize { get { return new Size(this.Properties.PopupFormWidth, 300); } set { this.Properties.PopupFormWidth = value.Width; } }

        public object Value
        {
            get { return EditValue; }

            set
            {
                EditValue = value;
            }
        }

        public EColorGroup ColorGroup
        {
            get
            {
                return this.m_ColorGroup;
            }

            set
            {
                this.m_ColorGroup = value;
            }
        }

        /// <summary>
        /// Write-only through the interface; the host positions the editor by assigning the
        /// control's own Bounds.
        /// </summary>
        System.Drawing.Rectangle IRepositoryItem.Bounds
        {
            set
            {
                base.Bounds = value;
            }
        }

        bool IRepositoryItem.Visible { get { return base.Visible; } set { base.Visible = value; } }

        System.Windows.Forms.Control IRepositoryItem.Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                base.Parent = value;

            }
        }

        bool IRepositoryItem.Focus()
        {
            return base.Focus();
        }

        event KeyEventHandler IRepositoryItem.KeyDown
        {
            add { base.KeyDown += value; }
            remove { base.KeyDown -= value; }
        }


        string IRepositoryItem.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

    }


    /// <summary>
    /// Date editor with no border, a date-only calendar and colour-group styling, committing and
    /// cancelling through the saved-value cycle.
    /// </summary>
    public class ORepositoryItemDateEdit : lanvariaCalendarComboBox, IRepositoryItem
    {


        public event EventHandler ValueChanged;

        public ORepositoryItemDateEdit()
        {
            this.BorderWidth = 0;
            this.CalendarType = ECalendarType.ctDate;
            UseColorGroup = true;
        }

        /// <summary>
        /// Reads DateStart rather than EditValue, so the host sees the calendar date, not the raw
        /// text.
        /// </summary>
        public object Value
        {
            get { return DateStart; }

            set
            {
                try
                {
                    // A null or non-DateTime value makes the cast throw; the empty catch swallows
                    // it and the date and text stay as they were.
                    DateStart = (DateTime)value;
                    SetText();
                }
                catch { }
            }
        }


        /// <summary>
        /// Baseline for Escape and for the focus-loss comparison; it is an empty string until a
        /// visibility or focus change replaces it with EditValue.
        /// </summary>
        private object m_SavedValue = "";


        private void RepositoryItemComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveEdit();
        }

        /// <summary>
        /// Makes the current EditValue the new baseline before notifying, and raises ValueChanged
        /// even when nothing changed.
        /// </summary>
        protected void SaveEdit()
        {
            m_SavedValue = EditValue;
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Goes through the Value setter, so in this class a saved value that is not a DateTime is
        /// ignored and the current date remains.
        /// </summary>
        protected void CancelEdit()
        {
            Value = m_SavedValue;
        }




        /// <summary>
        /// Re-taking the snapshot when the editor is shown or hidden means Escape returns to the
        /// value it had at that moment.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            m_SavedValue = EditValue;

            base.OnVisibleChanged(e);
        }


        protected override void OnGotFocus(EventArgs e)
        {
            m_SavedValue = EditValue;

            base.OnGotFocus(e);
        }


        protected override void OnLostFocus(EventArgs e)
        {
            // Only a difference from the snapshot commits, so leaving the editor without edits
            // raises no ValueChanged.
            if (m_SavedValue != EditValue)
            { //оказывается выбор из комбо вызывает 2 события: 1ое - текст в текстбоксе меняется, но не из-за того что изменился выбранный айтем, 2ое - действительный выбор айтема
                //поэтому мы проверяем что текущее значение не равно последнему сохранённому
                SaveEdit();
            }

            base.OnLostFocus(e);
        }


        /// <summary>
        /// Enter and Ctrl+Enter parse and commit, Escape reverts; returning true consumes the key
        /// so the base control and form do not also handle it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {

                case Keys.Enter:
                case Keys.Control | Keys.Enter:

                    object val = EditValue;

                    // A null EditValue is passed to the parser as an empty string.
                    string txt = val != null ? val.ToString() : "";

                    // The parse target is seeded with the current DateStart and passed by
                    // reference.
                    DateTime date = DateStart;

                    Exception parsError = null;

                    if (lanvaria.Objects.Parser.ParseDateTime(txt, out parsError, ref date))
                    {
                        // Assigned only when parsing succeeds; the commit below runs in either
                        // case.
                        Value = date;
                    }
                    // причина разбиения на 2 результата- после парсинга положено сразу сохранить в любом случае

                    SaveEdit();
                    return true;

                case Keys.Escape:
                    CancelEdit();
                    return true;
            }

            // Any other key keeps the base control's normal handling.
            return base.ProcessCmdKey(ref msg, keyData);
        }


        //IRepositoryItem
        #region IRepositoryItem
        System.Drawing.Rectangle IRepositoryItem.Bounds
        {
            set
            {
                base.Bounds = value;
            }
        }

        bool IRepositoryItem.Visible { get { return base.Visible; } set { base.Visible = value; } }

        System.Windows.Forms.Control IRepositoryItem.Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                base.Parent = value;

            }
        }

        bool IRepositoryItem.Focus()
        {
            return base.Focus();
        }

        event KeyEventHandler IRepositoryItem.KeyDown
        {
            add { base.KeyDown += value; }
            remove { base.KeyDown -= value; }
        }


        string IRepositoryItem.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }
        #endregion
    }




    /// <summary>
    /// Button editor with no border that is read-only and view-only, using the same saved-value
    /// commit and cancel cycle as the date editor.
    /// </summary>
    public class ORepositoryItemButtonEdit : lanvariaButtonEdit2, IRepositoryItem
    {
        public event EventHandler ValueChanged;

        public ORepositoryItemButtonEdit()
        {
            this.BorderWidth = 0;

            this.ReadOnly = true;
            ViewOnly = true;

            // Seeds m_EditValue with the control's current Text at construction.
            m_EditValue = this.Text;
        }

        /// <summary>
        /// Unlike the date editor, the setter raises ValueChanged itself, so Escape (CancelEdit
        /// writing Value) also notifies the host.
        /// </summary>
        public object Value
        {
            get { return EditValue; }

            set
            {
                EditValue = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, new EventArgs());
                }
            }
        }


        private object m_SavedValue = "";

        protected void SaveEdit()
        {
            m_SavedValue = EditValue;
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }
        protected void CancelEdit()
        {
            Value = m_SavedValue;
        }




        protected override void OnVisibleChanged(EventArgs e)
        {
            m_SavedValue = EditValue;

            base.OnVisibleChanged(e);
        }


        protected override void OnGotFocus(EventArgs e)
        {
            m_SavedValue = EditValue;

            base.OnGotFocus(e);
        }


        protected override void OnLostFocus(EventArgs e)
        {
            if (m_SavedValue != EditValue)
            { //оказывается выбор из комбо вызывает 2 события: 1ое - текст в текстбоксе меняется, но не из-за того что изменился выбранный айтем, 2ое - действительный выбор айтема
                //поэтому мы проверяем что текущее значение не равно последнему сохранённому
                SaveEdit();
            }

            base.OnLostFocus(e);
        }


        /// <summary>
        /// Enter commits and Escape reverts without any parsing; both consume the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Enter:
                    SaveEdit();
                    return true;

                case Keys.Escape:
                    CancelEdit();
                    return true;

                default:

                    // Ctrl+Enter is checked in the default branch and commits exactly as plain
                    // Enter does.
                    if (keyData == (Keys.Control | Keys.Enter))
                    {
                        SaveEdit();
                        return true;
                    }

                    break;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }


        //IRepositoryItem
        #region IRepositoryItem
        System.Drawing.Rectangle IRepositoryItem.Bounds
        {
            set
            {
                base.Bounds = value;
            }
        }

        bool IRepositoryItem.Visible { get { return base.Visible; } set { base.Visible = value; } }

        System.Windows.Forms.Control IRepositoryItem.Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                base.Parent = value;

            }
        }

        bool IRepositoryItem.Focus()
        {
            return base.Focus();
        }

        event KeyEventHandler IRepositoryItem.KeyDown
        {
            add { base.KeyDown += value; }
            remove { base.KeyDown -= value; }
        }


        string IRepositoryItem.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }
        #endregion
    }

    /// <summary>
    /// Check box whose Value is its Checked state; it joins the repository-item contract but has no
    /// saved-value cycle or key handling.
    /// </summary>
    public class ORepositoryItemCheckEdit : lanvariaCheckBox, IRepositoryItem
    {
        public event EventHandler ValueChanged;

        public object Value
        {
            get
            {
                return this.Checked;
            }
            set
            {
                // Any value that is not a bool, including null, unchecks the box.
                this.Checked = value is bool ? (bool)value : false;
            }
        }

        /// <summary>
        /// Hides the inherited SelectAll with an empty body, so calling it through this type does
        /// nothing.
        /// </summary>
        public new void SelectAll() { }

        public ORepositoryItemCheckEdit()
        {
        }

        //IRepositoryItem
        #region IRepositoryItem
        System.Drawing.Rectangle IRepositoryItem.Bounds
        {
            set
            {
                base.Bounds = value;
            }
        }

        bool IRepositoryItem.Visible { get { return base.Visible; } set { base.Visible = value; } }

        System.Windows.Forms.Control IRepositoryItem.Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                base.Parent = value;

            }
        }

        bool IRepositoryItem.Focus()
        {
            return base.Focus();
        }

        event KeyEventHandler IRepositoryItem.KeyDown
        {
            add { base.KeyDown += value; }
            remove { base.KeyDown -= value; }
        }


        string IRepositoryItem.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }
        #endregion
    }
}
