// Stand-in for DevExpress (not served): the XtraEditors editors the client uses (TextEdit, MemoEdit,
// ButtonEdit, ComboBoxEdit, SpinEdit), built on a WinForms TextBox inside a painted frame.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors
{
    public class BaseControl : Control, ISupportInitialize
    {
        public virtual void BeginInit() { }
        public virtual void EndInit() { }

        public BaseControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }
    }

    /// <summary>
    /// An editor: holds EditValue, reports its changes, and paints itself through the painter and view
    /// info registered under its EditorTypeName.
    /// </summary>
    public class BaseEdit : BaseControl
    {
        private readonly RepositoryItem m_Properties;
        private object m_EditValue;
        private BaseEditViewInfo m_ViewInfo;

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        public BaseEdit()
        {
            m_Properties = CreateRepositoryItem();
            m_Properties.OwnerEdit = this;
        }

        public virtual string EditorTypeName { get { return "BaseEdit"; } }

        protected virtual RepositoryItem CreateRepositoryItem()
        {
            EditorClassInfo ci = EditorRegistrationInfo.Default.Editors.Find(EditorTypeName, GetType());
            return ci != null ? ci.CreateRepositoryItem() : new RepositoryItem();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RepositoryItem Properties { get { return m_Properties; } }

        public BorderStyles BorderStyle { get { return m_Properties.BorderStyle; } set { m_Properties.BorderStyle = value; } }

        public virtual bool IsModified { get; set; }

        public virtual object EditValue
        {
            get { return m_EditValue; }
            set { SetEditValue(value, true); }
        }

        /// <summary>Stores a new value: raises EditValueChanging (which may cancel), then EditValueChanged.</summary>
        protected bool SetEditValue(object value, bool updateDisplay)
        {
            if (Equals(m_EditValue, value)) return true;
            ChangingEventArgs ce = new ChangingEventArgs(m_EditValue, value);
            OnEditValueChanging(ce);
            if (ce.Cancel) { if (updateDisplay) UpdateDisplayText(); else OnEditValueRejected(); return false; }
            m_EditValue = ce.NewValue;
            if (updateDisplay || !Equals(ce.NewValue, value)) UpdateDisplayText();
            IsModified = true;
            OnEditValueChanged();
            return true;
        }

        protected virtual void OnEditValueChanging(ChangingEventArgs e)
        {
            m_Properties.RaiseEditValueChanging(e);
            if (EditValueChanging != null) EditValueChanging(this, e);
        }

        protected virtual void OnEditValueChanged()
        {
            m_Properties.RaiseEditValueChanged(EventArgs.Empty);
            if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
        }

        /// <summary>Shows the stored value again after a change was cancelled.</summary>
        protected virtual void OnEditValueRejected() { UpdateDisplayText(); }

        protected virtual void UpdateDisplayText() { Invalidate(); }

        public virtual string DisplayText { get { return m_Properties.GetDisplayText(m_EditValue); } }

        /// <summary>The text the painter draws in the text area, or null when a child control shows it.</summary>
        protected virtual string PaintText { get { return DisplayText; } }

        /// <summary>The view info for the current bounds and state.</summary>
        public BaseEditViewInfo ViewInfo
        {
            get
            {
                if (m_ViewInfo == null)
                {
                    EditorClassInfo ci = EditorRegistrationInfo.Default.Editors.Find(EditorTypeName, GetType());
                    m_ViewInfo = ci != null ? ci.CreateViewInfo(m_Properties) : CreateDefaultViewInfo();
                }
                m_ViewInfo.CalcViewInfo(ClientRectangle, Enabled);
                m_ViewInfo.PaintText = PaintText;
                return m_ViewInfo;
            }
        }

        protected virtual BaseEditViewInfo CreateDefaultViewInfo() { return new BaseEditViewInfo(m_Properties); }

        protected virtual BaseEditPainter Painter
        {
            get
            {
                EditorClassInfo ci = EditorRegistrationInfo.Default.Editors.Find(EditorTypeName, GetType());
                return ci != null && ci.Painter != null ? ci.Painter : new BaseEditPainter();
            }
        }

        /// <summary>Called by the repository item when one of its settings changed.</summary>
        internal void OnPropertiesChangedCore() { OnPropertiesChanged(); }

        protected virtual void OnPropertiesChanged()
        {
            LayoutEditor();
            Invalidate();
        }

        protected virtual void LayoutEditor() { }

        protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutEditor(); }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys k = keyData & Keys.KeyCode;
            return k == Keys.Up || k == Keys.Down || k == Keys.Left || k == Keys.Right || base.IsInputKey(keyData);
        }
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); OnPropertiesChanged(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); OnPropertiesChanged(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (GraphicsCache cache = new GraphicsCache(e.Graphics))
                Painter.Draw(new ControlGraphicsInfoArgs(ViewInfo, cache, ClientRectangle));
            base.OnPaint(e);
        }
    }

    /// <summary>A one-line text editor; its EditValue is the text typed or the value set.</summary>
    public class TextEdit : BaseEdit
    {
        private readonly TextBox m_Box;
        private bool m_Updating;

        public TextEdit()
        {
            m_Box = CreateTextBox();
            m_Box.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_Box.TextChanged += Box_TextChanged;
            m_Box.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
            m_Box.KeyUp += delegate(object s, KeyEventArgs e) { OnKeyUp(e); };
            m_Box.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
            m_Box.Click += delegate(object s, EventArgs e) { OnClick(e); };
            m_Box.DoubleClick += delegate(object s, EventArgs e) { OnDoubleClick(e); };
            m_Box.MouseDown += delegate(object s, MouseEventArgs e) { OnMouseDown(ToEdit(e)); };
            m_Box.MouseUp += delegate(object s, MouseEventArgs e) { OnMouseUp(ToEdit(e)); };
            m_Box.GotFocus += delegate(object s, EventArgs e) { InvokeGotFocus(this, e); };
            m_Box.LostFocus += delegate(object s, EventArgs e) { InvokeLostFocus(this, e); };
            Controls.Add(m_Box);
            Size = new Size(100, 20);
            ApplyProperties();
        }

        protected virtual TextBox CreateTextBox() { return new TextBox(); }

        private MouseEventArgs ToEdit(MouseEventArgs e)
        {
            return new MouseEventArgs(e.Button, e.Clicks, e.X + m_Box.Left, e.Y + m_Box.Top, e.Delta);
        }

        public override string EditorTypeName { get { return "TextEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemTextEdit Properties { get { return (RepositoryItemTextEdit)base.Properties; } }

        /// <summary>The inner text box.</summary>
        protected TextBox MaskBox { get { return m_Box; } }

        public override string Text
        {
            get { return m_Box == null ? base.Text : m_Box.Text; }
            set { if (m_Box == null) base.Text = value; else m_Box.Text = value ?? ""; }
        }

        public int SelectionStart { get { return m_Box.SelectionStart; } set { m_Box.SelectionStart = value; } }
        public int SelectionLength { get { return m_Box.SelectionLength; } set { m_Box.SelectionLength = value; } }
        public string SelectedText { get { return m_Box.SelectedText; } set { m_Box.SelectedText = value; } }
        public void SelectAll() { m_Box.SelectAll(); }
        public void Select(int start, int length) { m_Box.Select(start, length); }
        public void DeselectAll() { m_Box.SelectionLength = 0; }
        public void ScrollToCaret() { m_Box.ScrollToCaret(); }

        /// <summary>Whether the text is shown at all.</summary>
        protected virtual bool TextVisible { get { return true; } }
        /// <summary>Whether the text box is up for typing; otherwise the painter draws the text.</summary>
        protected virtual bool TextBoxShown { get { return Enabled && TextVisible; } }

        protected override string PaintText
        {
            get
            {
                if (m_Box == null || TextBoxShown || !TextVisible) return null;
                return Properties.PasswordChar != '\0' ? new string(Properties.PasswordChar, m_Box.Text.Length) : m_Box.Text;
            }
        }

        private void Box_TextChanged(object sender, EventArgs e)
        {
            if (!m_Updating) OnTextTyped(m_Box.Text);
            OnTextChanged(e);
        }

        /// <summary>The user changed the text: by default the text becomes the EditValue.</summary>
        protected virtual void OnTextTyped(string text) { SetEditValue(text, false); }

        protected override void UpdateDisplayText()
        {
            if (m_Box == null) return;
            m_Updating = true;
            try { m_Box.Text = DisplayText; }
            finally { m_Updating = false; }
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            if (TextBoxShown && m_Box.CanFocus && !m_Box.Focused) { m_Box.Focus(); return; }
            base.OnGotFocus(e);
        }

        protected override void OnPropertiesChanged()
        {
            ApplyProperties();
            base.OnPropertiesChanged();
        }

        private void ApplyProperties()
        {
            if (m_Box == null) return;
            RepositoryItemTextEdit p = Properties;
            AppearanceObject a = Enabled ? p.Appearance : p.AppearanceDisabled;
            m_Box.PasswordChar = p.PasswordChar;
            m_Box.MaxLength = p.MaxLength > 0 ? p.MaxLength : 32767;
            m_Box.HideSelection = p.HideSelection;
            m_Box.ReadOnly = p.ReadOnly;
            m_Box.Visible = TextBoxShown;
            m_Box.Font = p.Appearance.Options.UseFont || p.Appearance.HasFont ? p.Appearance.Font : Font;
            m_Box.BackColor = !a.BackColor.IsEmpty ? a.BackColor : !p.Appearance.BackColor.IsEmpty ? p.Appearance.BackColor : (Enabled ? SystemColors.Window : SystemColors.Control);
            m_Box.ForeColor = !a.ForeColor.IsEmpty ? a.ForeColor : ForeColor;
            ApplyMultiline(m_Box);
            LayoutEditor();
        }

        protected virtual void ApplyMultiline(TextBox box) { }

        protected override void OnForeColorChanged(EventArgs e) { base.OnForeColorChanged(e); ApplyProperties(); }
        protected override void OnBackColorChanged(EventArgs e) { base.OnBackColorChanged(e); ApplyProperties(); }

        protected override void LayoutEditor()
        {
            if (m_Box == null) return;
            Rectangle r = ViewInfo.TextRect;
            r.Inflate(-2, 0);
            if (m_Box.Multiline) r.Inflate(0, -1);
            else
            {
                int h = m_Box.PreferredHeight;
                r = new Rectangle(r.X, r.Y + Math.Max(0, (r.Height - h) / 2), r.Width, Math.Min(h, r.Height));
            }
            m_Box.Bounds = r;
        }
    }

    /// <summary>A multi-line text editor.</summary>
    public class MemoEdit : TextEdit
    {
        public override string EditorTypeName { get { return "MemoEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }

        public string[] Lines { get { return MaskBox.Lines; } set { MaskBox.Lines = value; } }

        protected override void ApplyMultiline(TextBox box)
        {
            RepositoryItemMemoEdit p = Properties;
            box.Multiline = true;
            box.ScrollBars = p.ScrollBars;
            box.WordWrap = p.WordWrap;
            box.AcceptsTab = p.AcceptsTab;
            box.AcceptsReturn = p.AcceptsReturn;
        }
    }

    /// <summary>A text editor with buttons; a click on a button raises ButtonPressed and ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        private EditorButton m_Pressed;

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        public override string EditorTypeName { get { return "ButtonEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }

        protected override bool TextVisible { get { return Properties.TextEditStyle != TextEditStyles.HideTextEditor; } }
        protected override bool TextBoxShown { get { return base.TextBoxShown && Properties.TextEditStyle == TextEditStyles.Standard; } }

        public bool ReadOnly { get { return Properties.ReadOnly; } set { Properties.ReadOnly = value; } }

        protected override BaseEditViewInfo CreateDefaultViewInfo() { return new ButtonEditViewInfo(base.Properties); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            ButtonEditViewInfo vi = ViewInfo as ButtonEditViewInfo;
            EditorButton b = vi == null ? null : vi.ButtonAt(e.Location);
            if (b == null || !b.Enabled) return;
            m_Pressed = b;
            vi.PressedButton = b;
            Invalidate();
            OnPressButton(b, e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            EditorButton b = m_Pressed;
            m_Pressed = null;
            ButtonEditViewInfo vi = ViewInfo as ButtonEditViewInfo;
            if (vi != null) vi.PressedButton = null;
            Invalidate();
            if (b != null && vi != null && vi.ButtonAt(e.Location) == b) OnClickButton(b);
        }

        /// <summary>A button went down: raises ButtonPressed.</summary>
        protected virtual void OnPressButton(EditorButton button, Point location)
        {
            ButtonPressedEventArgs a = new ButtonPressedEventArgs(button);
            Properties.RaiseButtonPressed(a);
            if (ButtonPressed != null) ButtonPressed(this, a);
        }

        /// <summary>A button was clicked: raises ButtonClick.</summary>
        protected virtual void OnClickButton(EditorButton button)
        {
            ButtonPressedEventArgs a = new ButtonPressedEventArgs(button);
            Properties.RaiseButtonClick(a);
            if (ButtonClick != null) ButtonClick(this, a);
        }
    }

    /// <summary>A button editor that opens a drop-down window below itself.</summary>
    public class PopupBaseEdit : ButtonEdit
    {
        private ToolStripDropDown m_Popup;
        private PopupCloseMode m_CloseMode;
        private int m_ClosedAt = Environment.TickCount - 1000;

        public event ClosedEventHandler Closed;

        public override string EditorTypeName { get { return "PopupBaseEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemPopupBase Properties { get { return (RepositoryItemPopupBase)base.Properties; } }

        public bool IsPopupOpen { get { return m_Popup != null && m_Popup.Visible; } }

        /// <summary>The control shown in the drop-down; null shows nothing.</summary>
        protected virtual Control GetPopupContent() { return null; }
        protected virtual Size GetPopupSize(Control content) { return new Size(Width, content.Height); }
        protected virtual void OnPopupShown(Control content) { }

        public virtual void ShowPopup()
        {
            // A click on the editor that has just closed the popup does not open it again.
            if (IsPopupOpen || Properties.ReadOnly || !Enabled || unchecked(Environment.TickCount - m_ClosedAt) < 200) return;
            Control content = GetPopupContent();
            if (content == null) return;
            Size size = GetPopupSize(content);
            content.Size = size;
            ToolStripControlHost host = new ToolStripControlHost(content) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = size };
            m_Popup = new ToolStripDropDown { Padding = Padding.Empty, AutoSize = false, Size = size, DropShadowEnabled = Properties.ShowPopupShadow };
            m_Popup.Items.Add(host);
            m_CloseMode = PopupCloseMode.Normal;
            ToolStripDropDown popup = m_Popup;
            popup.Closed += delegate
            {
                popup.Items.Clear();
                if (m_Popup == popup) m_Popup = null;
                m_ClosedAt = Environment.TickCount;
                OnPopupClosed(m_CloseMode);
            };
            Properties.RaisePopup(EventArgs.Empty);
            popup.Show(this, new Point(0, Height));
            OnPopupShown(content);
        }

        public void ClosePopup() { ClosePopup(PopupCloseMode.Normal); }
        public void CancelPopup() { ClosePopup(PopupCloseMode.Cancel); }

        protected void ClosePopup(PopupCloseMode mode)
        {
            if (!IsPopupOpen) return;
            m_CloseMode = mode;
            m_Popup.Close();
        }

        protected virtual void OnPopupClosed(PopupCloseMode mode)
        {
            ClosedEventArgs a = new ClosedEventArgs(mode);
            Properties.RaiseClosed(a);
            if (Closed != null) Closed(this, a);
        }

        protected override void OnPressButton(EditorButton button, Point location)
        {
            base.OnPressButton(button, location);
            if (button == Properties.Buttons[0]) { if (IsPopupOpen) ClosePopup(); else ShowPopup(); }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // With the text editor disabled, a click on the text opens the popup as well.
            if (e.Button == MouseButtons.Left && Properties.TextEditStyle != TextEditStyles.Standard
                && ViewInfo.TextRect.Contains(e.Location) && !IsPopupOpen)
                ShowPopup();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down)) { ShowPopup(); e.Handled = true; }
        }
    }

    /// <summary>A drop-down list editor: EditValue is the item picked from Properties.Items.</summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        private int m_LastIndex = -1;
        private ListBox m_List;

        public event EventHandler SelectedIndexChanged;

        public override string EditorTypeName { get { return "ComboBoxEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)base.Properties; } }

        public int SelectedIndex
        {
            get { return EditValue == null ? -1 : Properties.Items.IndexOf(EditValue); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value] : null; }
        }

        public object SelectedItem
        {
            get { int i = SelectedIndex; return i >= 0 ? Properties.Items[i] : null; }
            set { EditValue = value; }
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            int i = SelectedIndex;
            if (i != m_LastIndex)
            {
                m_LastIndex = i;
                Properties.RaiseSelectedIndexChanged(EventArgs.Empty);
                if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Typed text that names an item selects that item.</summary>
        protected override void OnTextTyped(string text)
        {
            foreach (object item in Properties.Items)
                if (item != null && item.ToString() == text) { SetEditValue(item, false); return; }
            SetEditValue(text, false);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || IsPopupOpen || e.Alt || Properties.ReadOnly) return;
            int n = Properties.Items.Count;
            if (n == 0) return;
            if (e.KeyCode == Keys.Down) { SelectedIndex = Math.Min(n - 1, SelectedIndex + 1); e.Handled = true; }
            else if (e.KeyCode == Keys.Up) { SelectedIndex = Math.Max(0, SelectedIndex - 1); e.Handled = true; }
        }

        protected override Control GetPopupContent()
        {
            m_List = new ListBox { BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle, IntegralHeight = false, DrawMode = DrawMode.OwnerDrawFixed };
            m_List.Font = MaskBox.Font;
            m_List.ItemHeight = Math.Max(m_List.Font.Height + 2, 16);
            foreach (object item in Properties.Items) m_List.Items.Add(item ?? "");
            m_List.DrawItem += List_DrawItem;
            m_List.MouseMove += delegate(object s, MouseEventArgs e)
            {
                int i = m_List.IndexFromPoint(e.Location);
                if (i >= 0 && i != m_List.SelectedIndex) m_List.SelectedIndex = i;
            };
            m_List.MouseClick += delegate(object s, MouseEventArgs e)
            {
                int i = m_List.IndexFromPoint(e.Location);
                if (i >= 0) { SelectedIndex = i; ClosePopup(); }
            };
            m_List.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter) { if (m_List.SelectedIndex >= 0) SelectedIndex = m_List.SelectedIndex; ClosePopup(); }
                else if (e.KeyCode == Keys.Escape) CancelPopup();
            };
            return m_List;
        }

        protected override Size GetPopupSize(Control content)
        {
            int rows = Math.Max(1, Math.Min(Properties.Items.Count, Properties.DropDownRows));
            return new Size(Width, rows * m_List.ItemHeight + 2);
        }

        protected override void OnPopupShown(Control content)
        {
            m_List.SelectedIndex = SelectedIndex;
            m_List.Focus();
        }

        private void List_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) return;
            object item = m_List.Items[e.Index];
            AppearanceObject app = AppearanceObject.Combine(Properties.AppearanceDropDown, Properties.Appearance);
            if (app.ForeColor.IsEmpty) app.ForeColor = SystemColors.WindowText;
            app.Font = m_List.Font;
            using (GraphicsCache cache = new GraphicsCache(e.Graphics))
            {
                ListBoxDrawItemEventArgs a = new ListBoxDrawItemEventArgs(cache, app, e.Bounds, item, e.Index, e.State);
                Properties.RaiseDrawItem(a);
                if (a.Handled) return;
                bool sel = (e.State & DrawItemState.Selected) != 0;
                e.Graphics.FillRectangle(cache.GetSolidBrush(sel ? SystemColors.Highlight : SystemColors.Window), e.Bounds);
                TextRenderer.DrawText(e.Graphics, item.ToString(), app.Font, e.Bounds, sel ? SystemColors.HighlightText : app.ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
        }
    }

    /// <summary>A number editor: the first button steps the value up (upper half) or down (lower half).</summary>
    public class SpinEdit : ButtonEdit
    {
        public SpinEdit() { EditValue = 0m; }

        public override string EditorTypeName { get { return "SpinEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)base.Properties; } }

        public decimal Value
        {
            get
            {
                object v = EditValue;
                if (v == null || v is DBNull) return 0m;
                try { return Convert.ToDecimal(v, CultureInfo.CurrentCulture); }
                catch (FormatException) { return 0m; }
            }
            set { EditValue = Properties.CheckValue(value); }
        }

        /// <summary>Typed text is kept as text until it parses as a number.</summary>
        protected override void OnTextTyped(string text)
        {
            decimal d;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out d)) SetEditValue(d, false);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            decimal v = Properties.CheckValue(Value);
            EditValue = v;
            UpdateDisplayText();
        }

        protected override void OnPressButton(EditorButton button, Point location)
        {
            base.OnPressButton(button, location);
            if (button != Properties.Buttons[0] || Properties.ReadOnly) return;
            ButtonEditViewInfo vi = ViewInfo as ButtonEditViewInfo;
            Rectangle r = vi.ButtonInfoCollection.Count > 0 ? vi.ButtonInfoCollection[0].Bounds : ClientRectangle;
            Step(location.Y < r.Top + r.Height / 2 ? 1 : -1);
        }

        private void Step(int dir)
        {
            Value = Value + dir * Properties.Increment;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || Properties.ReadOnly) return;
            if (e.KeyCode == Keys.Up) { Step(1); e.Handled = true; }
            else if (e.KeyCode == Keys.Down) { Step(-1); e.Handled = true; }
        }
    }

    public class ListBoxDrawItemEventArgs : EventArgs
    {
        public ListBoxDrawItemEventArgs(GraphicsCache cache, AppearanceObject appearance, Rectangle bounds, object item, int index, DrawItemState state)
        {
            Cache = cache; Appearance = appearance; Bounds = bounds; Item = item; Index = index; State = state;
        }
        public GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public AppearanceObject Appearance { get; private set; }
        public Rectangle Bounds { get; private set; }
        public object Item { get; private set; }
        public int Index { get; private set; }
        public DrawItemState State { get; private set; }
        public bool Handled { get; set; }
    }
    public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);
}
