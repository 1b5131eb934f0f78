// Stand-in for DevExpress (not served): the editor enums, editor buttons, item collections and
// event argument types of DevExpress.XtraEditors.Controls, as the client uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum PopupBorderStyles { Default, NoBorder, Simple, Flat, Style3D }
    public enum PopupCloseMode { Normal, Cancel, Immediate, CloseUpKey, ButtonClick }
    public enum ButtonPredefines { Glyph, Ellipsis, Combo, Close, OK, Delete, Plus, Minus, Left, Right, Up, Down, DropDown, SpinUp, SpinDown, Search, Clear }

    /// <summary>One button of a button editor.</summary>
    public class EditorButton
    {
        private ButtonPredefines m_Kind = ButtonPredefines.Ellipsis;
        private string m_Caption = "";
        private bool m_Visible = true, m_Enabled = true, m_IsLeft;
        private int m_Width = -1;
        private Image m_Image;
        internal EditorButtonCollection Collection;

        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) { m_Kind = kind; }
        public EditorButton(ButtonPredefines kind, string caption) { m_Kind = kind; m_Caption = caption ?? ""; }

        public ButtonPredefines Kind { get { return m_Kind; } set { m_Kind = value; Changed(); } }
        public string Caption { get { return m_Caption; } set { m_Caption = value ?? ""; Changed(); } }
        public bool Visible { get { return m_Visible; } set { m_Visible = value; Changed(); } }
        public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; Changed(); } }
        public bool IsLeft { get { return m_IsLeft; } set { m_IsLeft = value; Changed(); } }
        /// <summary>Width in pixels; -1 takes the default width.</summary>
        public int Width { get { return m_Width; } set { m_Width = value; Changed(); } }
        public Image Image { get { return m_Image; } set { m_Image = value; Changed(); } }
        public object Tag { get; set; }
        public int Index { get { return Collection == null ? -1 : Collection.IndexOf(this); } }

        private void Changed() { if (Collection != null) Collection.OnChanged(); }
    }

    public class EditorButtonCollection : CollectionBase
    {
        public event EventHandler CollectionChanged;

        public EditorButton this[int index] { get { return (EditorButton)List[index]; } }
        public int Add(EditorButton button) { return List.Add(button); }
        public void AddRange(EditorButton[] buttons) { foreach (EditorButton b in buttons) Add(b); }
        public void Insert(int index, EditorButton button) { List.Insert(index, button); }
        public void Remove(EditorButton button) { List.Remove(button); }
        public int IndexOf(EditorButton button) { return List.IndexOf(button); }
        public bool Contains(EditorButton button) { return List.Contains(button); }

        protected override void OnInsertComplete(int index, object value) { ((EditorButton)value).Collection = this; OnChanged(); }
        protected override void OnRemoveComplete(int index, object value) { ((EditorButton)value).Collection = null; OnChanged(); }
        protected override void OnClearComplete() { OnChanged(); }
        internal void OnChanged() { if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(PopupCloseMode closeMode) { CloseMode = closeMode; }
        public PopupCloseMode CloseMode { get; private set; }
    }
    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; private set; }
        public object NewValue { get; set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    /// <summary>Items of a list or combo editor; changes are reported to the owner.</summary>
    public class ListBoxItemCollection : CollectionBase
    {
        private int m_LockCount;
        public event EventHandler CollectionChanged;

        public object this[int index] { get { return List[index]; } set { List[index] = value; } }
        public int Add(object item) { return List.Add(item); }
        public void AddRange(object[] items) { BeginUpdate(); foreach (object o in items) List.Add(o); EndUpdate(); }
        public void Insert(int index, object item) { List.Insert(index, item); }
        public void Remove(object item) { List.Remove(item); }
        public int IndexOf(object item) { return List.IndexOf(item); }
        public bool Contains(object item) { return List.Contains(item); }
        public void BeginUpdate() { m_LockCount++; }
        public void EndUpdate() { if (--m_LockCount <= 0) { m_LockCount = 0; OnChanged(); } }

        protected override void OnInsertComplete(int index, object value) { OnChanged(); }
        protected override void OnRemoveComplete(int index, object value) { OnChanged(); }
        protected override void OnSetComplete(int index, object oldValue, object newValue) { OnChanged(); }
        protected override void OnClearComplete() { OnChanged(); }
        private void OnChanged() { if (m_LockCount == 0 && CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); }
    }

    public class ComboBoxItemCollection : ListBoxItemCollection { }
}

namespace DevExpress.XtraEditors.ButtonPanel
{
    /// <summary>Alignment of buttons on a button panel; the client imports this namespace.</summary>
    public enum ButtonPanelAlignment { Default, Left, Right }
}
