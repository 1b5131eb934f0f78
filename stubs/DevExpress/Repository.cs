// Stand-in for DevExpress (not served): repository items (the settings objects behind each editor's
// Properties), the editor registry, editor view infos and editor painters, as the client uses them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings shared by every editor: appearances, border, read-only and value events.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private readonly AppearanceObject m_Appearance = new AppearanceObject("Appearance");
        private readonly AppearanceObject m_AppearanceDisabled = new AppearanceObject("AppearanceDisabled");
        private readonly AppearanceObject m_AppearanceFocused = new AppearanceObject("AppearanceFocused");
        private BorderStyles m_BorderStyle = BorderStyles.Default;
        private bool m_AutoHeight = true, m_ReadOnly, m_AllowFocused = true;
        private string m_NullText = "";
        private int m_LockCount;

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        public RepositoryItem()
        {
            EventHandler changed = delegate { OnPropertiesChanged(); };
            m_Appearance.Changed += changed;
            m_AppearanceDisabled.Changed += changed;
            m_AppearanceFocused.Changed += changed;
        }

        public virtual string EditorTypeName { get { return "BaseEdit"; } }
        public BaseEdit OwnerEdit { get; internal set; }
        public string Name { get; set; }
        public object Tag { get; set; }

        public AppearanceObject Appearance { get { return m_Appearance; } }
        public AppearanceObject AppearanceDisabled { get { return m_AppearanceDisabled; } }
        public AppearanceObject AppearanceFocused { get { return m_AppearanceFocused; } }

        public BorderStyles BorderStyle { get { return m_BorderStyle; } set { m_BorderStyle = value; OnPropertiesChanged(); } }
        public bool AutoHeight { get { return m_AutoHeight; } set { m_AutoHeight = value; OnPropertiesChanged(); } }
        public bool ReadOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; OnPropertiesChanged(); } }
        public bool AllowFocused { get { return m_AllowFocused; } set { m_AllowFocused = value; OnPropertiesChanged(); } }
        public string NullText { get { return m_NullText; } set { m_NullText = value ?? ""; OnPropertiesChanged(); } }

        public bool IsLockUpdate { get { return m_LockCount > 0; } }
        public virtual void BeginUpdate() { m_LockCount++; }
        public virtual void EndUpdate() { if (--m_LockCount <= 0) { m_LockCount = 0; OnPropertiesChanged(); } }
        public virtual void BeginInit() { BeginUpdate(); }
        public virtual void EndInit() { EndUpdate(); }

        /// <summary>Tells the owning editor to lay out and repaint after a setting changed.</summary>
        protected internal virtual void OnPropertiesChanged()
        {
            if (m_LockCount == 0 && OwnerEdit != null) OwnerEdit.OnPropertiesChangedCore();
        }

        protected internal virtual void RaiseEditValueChanged(EventArgs e)
        {
            if (EditValueChanged != null) EditValueChanged(OwnerEdit, e);
        }

        protected internal virtual void RaiseEditValueChanging(ChangingEventArgs e)
        {
            if (EditValueChanging != null) EditValueChanging(OwnerEdit, e);
        }

        /// <summary>The text shown for a value.</summary>
        public virtual string GetDisplayText(object editValue)
        {
            if (editValue == null || editValue is DBNull) return m_NullText;
            return editValue.ToString();
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private char m_PasswordChar;
        private int m_MaxLength;
        private bool m_HideSelection = true;

        public override string EditorTypeName { get { return "TextEdit"; } }
        public char PasswordChar { get { return m_PasswordChar; } set { m_PasswordChar = value; OnPropertiesChanged(); } }
        public int MaxLength { get { return m_MaxLength; } set { m_MaxLength = value; OnPropertiesChanged(); } }
        public bool HideSelection { get { return m_HideSelection; } set { m_HideSelection = value; OnPropertiesChanged(); } }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        private ScrollBars m_ScrollBars = ScrollBars.Vertical;
        private bool m_WordWrap = true, m_AcceptsTab, m_AcceptsReturn = true;

        public RepositoryItemMemoEdit() { AutoHeight = false; }
        public override string EditorTypeName { get { return "MemoEdit"; } }
        public ScrollBars ScrollBars { get { return m_ScrollBars; } set { m_ScrollBars = value; OnPropertiesChanged(); } }
        public bool WordWrap { get { return m_WordWrap; } set { m_WordWrap = value; OnPropertiesChanged(); } }
        public bool AcceptsTab { get { return m_AcceptsTab; } set { m_AcceptsTab = value; OnPropertiesChanged(); } }
        public bool AcceptsReturn { get { return m_AcceptsReturn; } set { m_AcceptsReturn = value; OnPropertiesChanged(); } }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private readonly EditorButtonCollection m_Buttons = new EditorButtonCollection();
        private BorderStyles m_ButtonsStyle = BorderStyles.Default;
        private TextEditStyles m_TextEditStyle = TextEditStyles.Standard;

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        public RepositoryItemButtonEdit()
        {
            m_Buttons.Add(new EditorButton(DefaultButtonKind));
            m_Buttons.CollectionChanged += delegate { OnPropertiesChanged(); };
        }

        protected virtual ButtonPredefines DefaultButtonKind { get { return ButtonPredefines.Ellipsis; } }
        public override string EditorTypeName { get { return "ButtonEdit"; } }
        public EditorButtonCollection Buttons { get { return m_Buttons; } }
        public BorderStyles ButtonsStyle { get { return m_ButtonsStyle; } set { m_ButtonsStyle = value; OnPropertiesChanged(); } }
        public TextEditStyles TextEditStyle { get { return m_TextEditStyle; } set { m_TextEditStyle = value; OnPropertiesChanged(); } }

        protected internal virtual void RaiseButtonPressed(ButtonPressedEventArgs e) { if (ButtonPressed != null) ButtonPressed(OwnerEdit, e); }
        protected internal virtual void RaiseButtonClick(ButtonPressedEventArgs e) { if (ButtonClick != null) ButtonClick(OwnerEdit, e); }
    }

    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        private readonly AppearanceObject m_AppearanceDropDown = new AppearanceObject("AppearanceDropDown");
        private bool m_ShowPopupShadow = true;
        private PopupBorderStyles m_PopupBorderStyle = PopupBorderStyles.Default;

        public event ClosedEventHandler Closed;
        public event EventHandler Popup;

        protected override ButtonPredefines DefaultButtonKind { get { return ButtonPredefines.Combo; } }
        public override string EditorTypeName { get { return "PopupBaseEdit"; } }
        public AppearanceObject AppearanceDropDown { get { return m_AppearanceDropDown; } }
        public bool ShowPopupShadow { get { return m_ShowPopupShadow; } set { m_ShowPopupShadow = value; } }
        public PopupBorderStyles PopupBorderStyle { get { return m_PopupBorderStyle; } set { m_PopupBorderStyle = value; } }

        protected internal virtual void RaiseClosed(ClosedEventArgs e) { if (Closed != null) Closed(OwnerEdit, e); }
        protected internal virtual void RaisePopup(EventArgs e) { if (Popup != null) Popup(OwnerEdit, e); }
    }

    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        private readonly ComboBoxItemCollection m_Items = new ComboBoxItemCollection();
        private int m_DropDownRows = 7;

        public event ListBoxDrawItemEventHandler DrawItem;
        public event EventHandler SelectedIndexChanged;

        public RepositoryItemComboBox()
        {
            m_Items.CollectionChanged += delegate { OnPropertiesChanged(); };
        }

        public override string EditorTypeName { get { return "ComboBoxEdit"; } }
        public ComboBoxItemCollection Items { get { return m_Items; } }
        public int DropDownRows { get { return m_DropDownRows; } set { m_DropDownRows = Math.Max(1, value); } }

        protected internal virtual void RaiseDrawItem(ListBoxDrawItemEventArgs e) { if (DrawItem != null) DrawItem(OwnerEdit, e); }
        protected internal virtual void RaiseSelectedIndexChanged(EventArgs e) { if (SelectedIndexChanged != null) SelectedIndexChanged(OwnerEdit, e); }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal m_MinValue, m_MaxValue, m_Increment = 1;
        private bool m_IsFloatValue = true;

        protected override ButtonPredefines DefaultButtonKind { get { return ButtonPredefines.SpinUp; } }
        public override string EditorTypeName { get { return "SpinEdit"; } }
        /// <summary>With MinValue and MaxValue both 0 the value is not limited.</summary>
        public decimal MinValue { get { return m_MinValue; } set { m_MinValue = value; OnPropertiesChanged(); } }
        public decimal MaxValue { get { return m_MaxValue; } set { m_MaxValue = value; OnPropertiesChanged(); } }
        public decimal Increment { get { return m_Increment; } set { m_Increment = value; } }
        public bool IsFloatValue { get { return m_IsFloatValue; } set { m_IsFloatValue = value; OnPropertiesChanged(); } }

        public decimal CheckValue(decimal value)
        {
            if (!m_IsFloatValue) value = Math.Round(value);
            if (m_MinValue == 0 && m_MaxValue == 0) return value;
            if (value < m_MinValue) value = m_MinValue;
            if (value > m_MaxValue) value = m_MaxValue;
            return value;
        }
    }
}

namespace DevExpress.XtraEditors.Registrator
{
    using DevExpress.XtraEditors.Repository;

    /// <summary>Marks a repository item whose named static method registers its editor.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UserRepositoryItemAttribute : Attribute
    {
        public UserRepositoryItemAttribute(string registerMethodName) { RegisterMethodName = registerMethodName; }
        public string RegisterMethodName { get; private set; }
    }

    /// <summary>Ties an editor name to its control, repository item, view info and painter.</summary>
    public class EditorClassInfo
    {
        public EditorClassInfo(string name, Type editorType, Type propertiesType, Type viewInfoType, BaseEditPainter painter, bool designTimeVisible)
        {
            Name = name; EditorType = editorType; PropertiesType = propertiesType; ViewInfoType = viewInfoType;
            Painter = painter; DesignTimeVisible = designTimeVisible;
        }

        public string Name { get; private set; }
        public Type EditorType { get; private set; }
        public Type PropertiesType { get; private set; }
        public Type ViewInfoType { get; private set; }
        public BaseEditPainter Painter { get; private set; }
        public bool DesignTimeVisible { get; private set; }

        public virtual RepositoryItem CreateRepositoryItem() { return (RepositoryItem)Activator.CreateInstance(PropertiesType); }
        public virtual BaseEditViewInfo CreateViewInfo(RepositoryItem item) { return (BaseEditViewInfo)Activator.CreateInstance(ViewInfoType, item); }
    }

    public class EditorClassInfoCollection
    {
        private readonly Dictionary<string, EditorClassInfo> m_Items = new Dictionary<string, EditorClassInfo>();

        /// <summary>A second registration under the same name replaces the first.</summary>
        public void Add(EditorClassInfo info) { lock (m_Items) m_Items[info.Name] = info; }
        public bool Contains(string name) { lock (m_Items) return m_Items.ContainsKey(name); }
        public int Count { get { lock (m_Items) return m_Items.Count; } }
        public EditorClassInfo this[string name]
        {
            get { EditorClassInfo ci; lock (m_Items) m_Items.TryGetValue(name ?? "", out ci); return ci; }
        }

        /// <summary>The registration for an editor name, else the nearest one for the editor's class or its bases.</summary>
        public EditorClassInfo Find(string name, Type editorType)
        {
            EditorClassInfo ci = this[name];
            if (ci != null) return ci;
            lock (m_Items)
                for (Type t = editorType; t != null; t = t.BaseType)
                    foreach (EditorClassInfo c in m_Items.Values)
                        if (c.EditorType == t) return c;
            return null;
        }
    }

    public class EditorRegistrationInfo
    {
        private static readonly EditorRegistrationInfo s_Default = new EditorRegistrationInfo();
        private readonly EditorClassInfoCollection m_Editors = new EditorClassInfoCollection();

        static EditorRegistrationInfo()
        {
            EditorClassInfoCollection e = s_Default.m_Editors;
            e.Add(new EditorClassInfo("BaseEdit", typeof(BaseEdit), typeof(RepositoryItem), typeof(BaseEditViewInfo), new BaseEditPainter(), false));
            e.Add(new EditorClassInfo("TextEdit", typeof(TextEdit), typeof(RepositoryItemTextEdit), typeof(BaseEditViewInfo), new BaseEditPainter(), true));
            e.Add(new EditorClassInfo("MemoEdit", typeof(MemoEdit), typeof(RepositoryItemMemoEdit), typeof(BaseEditViewInfo), new BaseEditPainter(), true));
            e.Add(new EditorClassInfo("ButtonEdit", typeof(ButtonEdit), typeof(RepositoryItemButtonEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter(), true));
            e.Add(new EditorClassInfo("PopupBaseEdit", typeof(PopupBaseEdit), typeof(RepositoryItemPopupBase), typeof(ButtonEditViewInfo), new ButtonEditPainter(), false));
            e.Add(new EditorClassInfo("ComboBoxEdit", typeof(ComboBoxEdit), typeof(RepositoryItemComboBox), typeof(ButtonEditViewInfo), new ButtonEditPainter(), true));
            e.Add(new EditorClassInfo("SpinEdit", typeof(SpinEdit), typeof(RepositoryItemSpinEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter(), true));
        }

        public static EditorRegistrationInfo Default { get { return s_Default; } }
        public EditorClassInfoCollection Editors { get { return m_Editors; } }
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    using DevExpress.XtraEditors.Repository;

    /// <summary>What an editor looks like now: bounds, the appearance in force, the text area.</summary>
    public class BaseEditViewInfo
    {
        public BaseEditViewInfo(RepositoryItem item) { Item = item; }

        public RepositoryItem Item { get; private set; }
        public BaseEdit OwnerEdit { get { return Item.OwnerEdit; } }
        public Rectangle Bounds { get; protected set; }
        public Rectangle ClientRect { get; protected set; }
        public Rectangle TextRect { get; protected set; }
        public bool Enabled { get; set; }
        /// <summary>The repository appearance for the current state.</summary>
        public AppearanceObject Appearance { get; protected set; }
        /// <summary>The appearance to paint with: state values over the defaults.</summary>
        public AppearanceObject PaintAppearance { get; protected set; }

        public int BorderWidth { get { return Item.BorderStyle == BorderStyles.NoBorder ? 0 : 1; } }
        /// <summary>The text to paint in TextRect; null when the editor's text box shows it.</summary>
        public string PaintText { get; set; }

        public virtual void CalcViewInfo(Rectangle bounds, bool enabled)
        {
            Bounds = bounds;
            Enabled = enabled;
            Appearance = enabled ? Item.Appearance : Item.AppearanceDisabled;
            AppearanceObject defaults = new AppearanceObject("Default");
            defaults.BackColor = enabled ? SystemColors.Window : SystemColors.Control;
            defaults.ForeColor = enabled ? SystemColors.WindowText : SystemColors.GrayText;
            defaults.BorderColor = SystemColors.ControlDark;
            if (OwnerEdit != null) defaults.Font = OwnerEdit.Font;
            PaintAppearance = AppearanceObject.Combine(enabled ? null : Item.AppearanceDisabled, Item.Appearance, defaults);
            Rectangle client = bounds;
            client.Inflate(-BorderWidth, -BorderWidth);
            ClientRect = client;
            TextRect = client;
        }
    }

    public class ButtonEditViewInfo : BaseEditViewInfo
    {
        public const int DefaultButtonWidth = 18;
        private readonly EditorButtonObjectCollection m_Buttons = new EditorButtonObjectCollection();

        public ButtonEditViewInfo(RepositoryItem item) : base(item) { }

        public EditorButtonObjectCollection ButtonInfoCollection { get { return m_Buttons; } }
        public EditorButton PressedButton { get; set; }
        public EditorButton HotButton { get; set; }

        public override void CalcViewInfo(Rectangle bounds, bool enabled)
        {
            base.CalcViewInfo(bounds, enabled);
            m_Buttons.Clear();
            RepositoryItemButtonEdit item = Item as RepositoryItemButtonEdit;
            if (item == null) return;
            Rectangle text = ClientRect;
            foreach (EditorButton b in item.Buttons)
            {
                if (!b.Visible) continue;
                int w = b.Width > 0 ? b.Width : DefaultButtonWidth;
                Rectangle r;
                if (b.IsLeft) { r = new Rectangle(text.Left, text.Top, w, text.Height); text.X += w; text.Width -= w; }
                else { r = new Rectangle(text.Right - w, text.Top, w, text.Height); text.Width -= w; }
                EditorButtonObjectInfoArgs a = new EditorButtonObjectInfoArgs(b);
                a.Bounds = r;
                a.State = !enabled || !b.Enabled ? ObjectState.Disabled : b == PressedButton ? ObjectState.Pressed : b == HotButton ? ObjectState.Hot : ObjectState.Normal;
                m_Buttons.Add(a);
            }
            if (text.Width < 0) text.Width = 0;
            TextRect = text;
        }

        /// <summary>The button under a point, or null.</summary>
        public EditorButton ButtonAt(Point p)
        {
            foreach (EditorButtonObjectInfoArgs a in m_Buttons) if (a.Bounds.Contains(p)) return a.Button;
            return null;
        }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    using DevExpress.XtraEditors.ViewInfo;

    public class ControlGraphicsInfoArgs
    {
        public ControlGraphicsInfoArgs(BaseEditViewInfo viewInfo, GraphicsCache cache, Rectangle bounds)
        {
            ViewInfo = viewInfo; Cache = cache; Bounds = bounds;
        }
        public BaseEditViewInfo ViewInfo { get; private set; }
        public GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public Rectangle Bounds { get; private set; }
    }

    public class EditorButtonObjectInfoArgs : ObjectInfoArgs
    {
        public EditorButtonObjectInfoArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }

    public class EditorButtonObjectCollection : System.Collections.CollectionBase
    {
        public EditorButtonObjectInfoArgs this[int index] { get { return (EditorButtonObjectInfoArgs)List[index]; } }
        public int Add(EditorButtonObjectInfoArgs info) { return List.Add(info); }
    }

    /// <summary>Paints an editor's background and border.</summary>
    public class BaseEditPainter
    {
        public virtual void Draw(ControlGraphicsInfoArgs info)
        {
            BaseEditViewInfo vi = info.ViewInfo;
            info.Graphics.FillRectangle(info.Cache.GetSolidBrush(vi.PaintAppearance.BackColor), info.Bounds);
            DrawBorder(info);
            DrawText(info);
        }

        protected virtual void DrawText(ControlGraphicsInfoArgs info)
        {
            BaseEditViewInfo vi = info.ViewInfo;
            if (string.IsNullOrEmpty(vi.PaintText)) return;
            Rectangle r = vi.TextRect;
            r.Inflate(-2, 0);
            TextFormatFlags f = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            if (vi.PaintAppearance.TextOptions.HAlignment == HorzAlignment.Center) f |= TextFormatFlags.HorizontalCenter;
            else if (vi.PaintAppearance.TextOptions.HAlignment == HorzAlignment.Far) f |= TextFormatFlags.Right;
            TextRenderer.DrawText(info.Graphics, vi.PaintText, vi.PaintAppearance.Font, r, vi.PaintAppearance.ForeColor, f);
        }

        protected virtual void DrawBorder(ControlGraphicsInfoArgs info)
        {
            BaseEditViewInfo vi = info.ViewInfo;
            if (vi.BorderWidth == 0) return;
            Rectangle r = info.Bounds;
            r.Width -= 1; r.Height -= 1;
            info.Graphics.DrawRectangle(info.Cache.GetPen(vi.PaintAppearance.BorderColor), r);
        }
    }

    /// <summary>Paints a button editor: background, border, then its buttons in two passes.</summary>
    public class ButtonEditPainter : BaseEditPainter
    {
        public override void Draw(ControlGraphicsInfoArgs info)
        {
            base.Draw(info);
            ButtonEditViewInfo vi = info.ViewInfo as ButtonEditViewInfo;
            if (vi == null) return;
            DrawButtons(info, vi.ButtonInfoCollection, true);
            DrawButtons(info, vi.ButtonInfoCollection, false);
        }

        /// <summary>
        /// Called once for the buttons in the normal or disabled state (drawNormalDisabled true) and
        /// once for the hot and pressed ones.
        /// </summary>
        protected virtual void DrawButtons(ControlGraphicsInfoArgs info, EditorButtonObjectCollection collection, bool drawNormalDisabled)
        {
            foreach (EditorButtonObjectInfoArgs b in collection)
            {
                bool normalDisabled = b.State == ObjectState.Normal || b.State == ObjectState.Disabled;
                if (normalDisabled == drawNormalDisabled) DrawButton(info, b);
            }
        }

        protected virtual void DrawButton(ControlGraphicsInfoArgs info, EditorButtonObjectInfoArgs b)
        {
            Graphics g = info.Graphics;
            Rectangle r = b.Bounds;
            Color back = b.State == ObjectState.Pressed ? SystemColors.ControlDark : b.State == ObjectState.Hot ? SystemColors.ControlLight : SystemColors.Control;
            g.FillRectangle(info.Cache.GetSolidBrush(back), r);
            Color fore = b.State == ObjectState.Disabled ? SystemColors.GrayText : SystemColors.ControlText;
            Brush br = info.Cache.GetSolidBrush(fore);
            int cx = r.Left + r.Width / 2, cy = r.Top + r.Height / 2;
            switch (b.Button.Kind)
            {
                case ButtonPredefines.Combo:
                case ButtonPredefines.DropDown:
                case ButtonPredefines.Down:
                    g.FillPolygon(br, new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) });
                    break;
                case ButtonPredefines.Up:
                    g.FillPolygon(br, new[] { new Point(cx - 4, cy + 2), new Point(cx + 4, cy + 2), new Point(cx, cy - 2) });
                    break;
                case ButtonPredefines.SpinUp:
                case ButtonPredefines.SpinDown:
                    g.FillPolygon(br, new[] { new Point(cx - 3, cy - 2), new Point(cx + 3, cy - 2), new Point(cx, cy - 5) });
                    g.FillPolygon(br, new[] { new Point(cx - 3, cy + 2), new Point(cx + 3, cy + 2), new Point(cx, cy + 5) });
                    break;
                case ButtonPredefines.Ellipsis:
                    for (int i = -1; i <= 1; i++) g.FillRectangle(br, cx + i * 4 - 1, cy, 2, 2);
                    break;
                default:
                    if (b.Button.Image != null)
                        g.DrawImage(b.Button.Image, cx - b.Button.Image.Width / 2, cy - b.Button.Image.Height / 2);
                    else if (b.Button.Caption.Length > 0)
                        using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                            g.DrawString(b.Button.Caption, info.ViewInfo.PaintAppearance.Font, br, r, sf);
                    break;
            }
        }
    }
}
