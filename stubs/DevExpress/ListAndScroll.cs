// Stand-in for DevExpress (not served): XtraEditors ListBoxControl and the HScrollBar/VScrollBar
// controls, as the client uses them, built on WinForms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    /// <summary>A list of items in a framed WinForms ListBox; Items is the item store.</summary>
    public class ListBoxControl : BaseControl
    {
        private readonly ListBox m_List = new ListBox();
        private readonly ListBoxItemCollection m_Items = new ListBoxItemCollection();
        private readonly AppearanceObject m_Appearance = new AppearanceObject("Appearance");
        private BorderStyles m_BorderStyle = BorderStyles.Default;
        private SortOrder m_SortOrder = SortOrder.None;

        public event EventHandler SelectedIndexChanged;

        public ListBoxControl()
        {
            m_List.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_List.IntegralHeight = false;
            m_List.SelectedIndexChanged += delegate { if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty); };
            m_List.DoubleClick += delegate(object s, EventArgs e) { OnDoubleClick(e); };
            m_List.Click += delegate(object s, EventArgs e) { OnClick(e); };
            m_List.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
            m_List.MouseDown += delegate(object s, MouseEventArgs e) { OnMouseDown(e); };
            m_Items.CollectionChanged += delegate { Reload(); };
            m_Appearance.Changed += delegate { LayoutList(); Invalidate(); };
            Controls.Add(m_List);
            Size = new Size(120, 95);
        }

        public ListBoxItemCollection Items { get { return m_Items; } }
        public AppearanceObject Appearance { get { return m_Appearance; } }
        public BorderStyles BorderStyle { get { return m_BorderStyle; } set { m_BorderStyle = value; LayoutList(); Invalidate(); } }
        public int ItemHeight { get { return m_List.ItemHeight; } set { m_List.ItemHeight = value; } }
        public SelectionMode SelectionMode { get { return m_List.SelectionMode; } set { m_List.SelectionMode = value; } }
        public int ItemCount { get { return m_Items.Count; } }

        /// <summary>Ascending or Descending shows the items sorted by their text; Items keeps its order.</summary>
        public SortOrder SortOrder { get { return m_SortOrder; } set { m_SortOrder = value; Reload(); } }

        public object SelectedItem { get { return m_List.SelectedItem; } set { m_List.SelectedItem = value; } }
        public int SelectedIndex
        {
            get { return m_List.SelectedItem == null ? -1 : m_Items.IndexOf(m_List.SelectedItem); }
            set { m_List.SelectedItem = value >= 0 && value < m_Items.Count ? m_Items[value] : null; }
        }

        private void Reload()
        {
            object sel = m_List.SelectedItem;
            List<object> items = new List<object>();
            foreach (object o in m_Items) items.Add(o);
            if (m_SortOrder != SortOrder.None)
            {
                items.Sort((a, b) => string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture));
                if (m_SortOrder == SortOrder.Descending) items.Reverse();
            }
            m_List.BeginUpdate();
            m_List.Items.Clear();
            foreach (object o in items) m_List.Items.Add(o);
            m_List.EndUpdate();
            if (sel != null && m_Items.Contains(sel)) m_List.SelectedItem = sel;
        }

        private void LayoutList()
        {
            int b = m_BorderStyle == BorderStyles.NoBorder ? 0 : 1;
            Rectangle r = ClientRectangle;
            r.Inflate(-b, -b);
            m_List.Bounds = r;
            if (m_Appearance.HasFont) m_List.Font = m_Appearance.Font;
            if (!m_Appearance.BackColor.IsEmpty) m_List.BackColor = m_Appearance.BackColor;
            if (!m_Appearance.ForeColor.IsEmpty) m_List.ForeColor = m_Appearance.ForeColor;
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutList(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_BorderStyle == BorderStyles.NoBorder) return;
            Color c = m_Appearance.BorderColor.IsEmpty ? SystemColors.ControlDark : m_Appearance.BorderColor;
            using (Pen p = new Pen(c)) e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
    }

    /// <summary>A scroll bar painted by itself: two arrow buttons, a track and a thumb that can be dragged.</summary>
    public abstract class ScrollBarBase : Control
    {
        private int m_Minimum, m_Maximum = 100, m_Value, m_SmallChange = 1, m_LargeChange = 10;
        private int m_DragOffset = -1;
        private Timer m_Repeat;

        public event ScrollEventHandler Scroll;
        public event EventHandler ValueChanged;

        protected ScrollBarBase()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            TabStop = false;
        }

        protected abstract bool Horizontal { get; }

        public int Minimum { get { return m_Minimum; } set { m_Minimum = value; if (m_Maximum < value) m_Maximum = value; Value = m_Value; Invalidate(); } }
        public int Maximum { get { return m_Maximum; } set { m_Maximum = value; if (m_Minimum > value) m_Minimum = value; Value = m_Value; Invalidate(); } }
        public int SmallChange { get { return m_SmallChange; } set { m_SmallChange = Math.Max(0, value); } }
        public int LargeChange { get { return m_LargeChange; } set { m_LargeChange = Math.Max(0, value); Value = m_Value; Invalidate(); } }

        /// <summary>The top value reachable by scrolling: Maximum - LargeChange + 1.</summary>
        private int MaxReachable { get { return Math.Max(m_Minimum, m_Maximum - Math.Max(1, m_LargeChange) + 1); } }

        public int Value
        {
            get { return m_Value; }
            set
            {
                int v = Math.Max(m_Minimum, Math.Min(MaxReachable, value));
                if (v == m_Value) return;
                m_Value = v;
                Invalidate();
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        private int Length { get { return Horizontal ? Width : Height; } }
        private int Thick { get { return Horizontal ? Height : Width; } }
        private int ArrowSize { get { return Math.Min(Thick, Length / 2); } }

        private Rectangle ThumbRect
        {
            get
            {
                int track = Length - 2 * ArrowSize;
                int range = m_Maximum - m_Minimum + 1;
                int size = range <= 0 ? track : Math.Max(8, Math.Min(track, track * Math.Max(1, m_LargeChange) / range));
                int span = MaxReachable - m_Minimum;
                int pos = ArrowSize + (span <= 0 ? 0 : (track - size) * (m_Value - m_Minimum) / span);
                return Horizontal ? new Rectangle(pos, 0, size, Height) : new Rectangle(0, pos, Width, size);
            }
        }

        private void DoScroll(ScrollEventType type, int newValue)
        {
            Value = newValue;
            if (Scroll != null) Scroll(this, new ScrollEventArgs(type, m_Value, Horizontal ? ScrollOrientation.HorizontalScroll : ScrollOrientation.VerticalScroll));
        }

        private void StepAt(Point p)
        {
            int at = Horizontal ? p.X : p.Y;
            Rectangle t = ThumbRect;
            int thumbStart = Horizontal ? t.Left : t.Top, thumbEnd = Horizontal ? t.Right : t.Bottom;
            if (at < ArrowSize) DoScroll(ScrollEventType.SmallDecrement, m_Value - m_SmallChange);
            else if (at >= Length - ArrowSize) DoScroll(ScrollEventType.SmallIncrement, m_Value + m_SmallChange);
            else if (at < thumbStart) DoScroll(ScrollEventType.LargeDecrement, m_Value - m_LargeChange);
            else if (at >= thumbEnd) DoScroll(ScrollEventType.LargeIncrement, m_Value + m_LargeChange);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            Rectangle t = ThumbRect;
            if (t.Contains(e.Location)) { m_DragOffset = Horizontal ? e.X - t.Left : e.Y - t.Top; return; }
            StepAt(e.Location);
            if (m_Repeat == null)
            {
                m_Repeat = new Timer { Interval = 80 };
                m_Repeat.Tick += delegate { if ((MouseButtons & MouseButtons.Left) != 0) StepAt(PointToClient(MousePosition)); else m_Repeat.Stop(); };
            }
            m_Repeat.Start();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_DragOffset < 0) return;
            Rectangle t = ThumbRect;
            int size = Horizontal ? t.Width : t.Height;
            int track = Length - 2 * ArrowSize - size;
            if (track <= 0) return;
            int pos = (Horizontal ? e.X : e.Y) - m_DragOffset - ArrowSize;
            DoScroll(ScrollEventType.ThumbTrack, m_Minimum + (int)Math.Round((double)pos * (MaxReachable - m_Minimum) / track));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_Repeat != null) m_Repeat.Stop();
            if (m_DragOffset >= 0) { m_DragOffset = -1; DoScroll(ScrollEventType.ThumbPosition, m_Value); }
            if (Scroll != null) Scroll(this, new ScrollEventArgs(ScrollEventType.EndScroll, m_Value, Horizontal ? ScrollOrientation.HorizontalScroll : ScrollOrientation.VerticalScroll));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            DoScroll(e.Delta > 0 ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement, m_Value - Math.Sign(e.Delta) * m_SmallChange * 3);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(SystemColors.ControlLight);
            int a = ArrowSize;
            Rectangle first = Horizontal ? new Rectangle(0, 0, a, Height) : new Rectangle(0, 0, Width, a);
            Rectangle last = Horizontal ? new Rectangle(Width - a, 0, a, Height) : new Rectangle(0, Height - a, Width, a);
            DrawArrow(g, first, true);
            DrawArrow(g, last, false);
            Rectangle t = ThumbRect;
            t.Inflate(Horizontal ? 0 : -2, Horizontal ? -2 : 0);
            g.FillRectangle(SystemBrushes.ControlDark, t);
            base.OnPaint(e);
        }

        private void DrawArrow(Graphics g, Rectangle r, bool first)
        {
            g.FillRectangle(SystemBrushes.Control, r);
            int cx = r.Left + r.Width / 2, cy = r.Top + r.Height / 2, s = Math.Max(2, Math.Min(r.Width, r.Height) / 4);
            Point[] pts = Horizontal
                ? (first ? new[] { new Point(cx - s, cy), new Point(cx + s, cy - s * 2), new Point(cx + s, cy + s * 2) }
                         : new[] { new Point(cx + s, cy), new Point(cx - s, cy - s * 2), new Point(cx - s, cy + s * 2) })
                : (first ? new[] { new Point(cx, cy - s), new Point(cx - s * 2, cy + s), new Point(cx + s * 2, cy + s) }
                         : new[] { new Point(cx, cy + s), new Point(cx - s * 2, cy - s), new Point(cx + s * 2, cy - s) });
            g.FillPolygon(SystemBrushes.ControlText, pts);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_Repeat != null) m_Repeat.Dispose();
            base.Dispose(disposing);
        }
    }

    public class HScrollBar : ScrollBarBase
    {
        public HScrollBar() { Size = new Size(80, 17); }
        protected override bool Horizontal { get { return true; } }
    }

    public class VScrollBar : ScrollBarBase
    {
        public VScrollBar() { Size = new Size(17, 80); }
        protected override bool Horizontal { get { return false; } }
    }
}
