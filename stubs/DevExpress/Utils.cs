// Stand-in for DevExpress (not served): appearance objects, text options, the drawing cache and the
// sort order enum that the client's editors and grids use. Written from the client's calls only.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }

    /// <summary>Which appearance values are in force.</summary>
    public class AppearanceOptions
    {
        private readonly AppearanceObject m_Owner;
        private bool m_UseBackColor, m_UseForeColor, m_UseBorderColor, m_UseFont, m_UseTextOptions, m_UseImage;
        internal AppearanceOptions(AppearanceObject owner) { m_Owner = owner; }
        public bool UseBackColor { get { return m_UseBackColor; } set { m_UseBackColor = value; m_Owner.OnChanged(); } }
        public bool UseForeColor { get { return m_UseForeColor; } set { m_UseForeColor = value; m_Owner.OnChanged(); } }
        public bool UseBorderColor { get { return m_UseBorderColor; } set { m_UseBorderColor = value; m_Owner.OnChanged(); } }
        public bool UseFont { get { return m_UseFont; } set { m_UseFont = value; m_Owner.OnChanged(); } }
        public bool UseTextOptions { get { return m_UseTextOptions; } set { m_UseTextOptions = value; m_Owner.OnChanged(); } }
        public bool UseImage { get { return m_UseImage; } set { m_UseImage = value; m_Owner.OnChanged(); } }
    }

    public class TextOptions
    {
        private readonly AppearanceObject m_Owner;
        private HorzAlignment m_HAlignment;
        private VertAlignment m_VAlignment;
        private WordWrap m_WordWrap;
        internal TextOptions(AppearanceObject owner) { m_Owner = owner; }
        public HorzAlignment HAlignment { get { return m_HAlignment; } set { m_HAlignment = value; m_Owner.OnChanged(); } }
        public VertAlignment VAlignment { get { return m_VAlignment; } set { m_VAlignment = value; m_Owner.OnChanged(); } }
        public WordWrap WordWrap { get { return m_WordWrap; } set { m_WordWrap = value; m_Owner.OnChanged(); } }

        /// <summary>The string format these options stand for.</summary>
        public StringFormat GetStringFormat()
        {
            StringFormat sf = new StringFormat();
            sf.Alignment = m_HAlignment == HorzAlignment.Center ? StringAlignment.Center : m_HAlignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
            sf.LineAlignment = m_VAlignment == VertAlignment.Top ? StringAlignment.Near : m_VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
            sf.Trimming = StringTrimming.EllipsisCharacter;
            if (m_WordWrap != WordWrap.Wrap) sf.FormatFlags |= StringFormatFlags.NoWrap;
            return sf;
        }
    }

    /// <summary>Colours, font and text options of one painted element.</summary>
    public class AppearanceObject
    {
        private Color m_BackColor = Color.Empty, m_BackColor2 = Color.Empty, m_ForeColor = Color.Empty, m_BorderColor = Color.Empty;
        private Font m_Font;
        private Image m_Image;
        private readonly AppearanceOptions m_Options;
        private readonly TextOptions m_TextOptions;
        private int m_LockCount;

        public event EventHandler Changed;

        public AppearanceObject() : this("") { }
        public AppearanceObject(string name)
        {
            Name = name;
            m_Options = new AppearanceOptions(this);
            m_TextOptions = new TextOptions(this);
        }

        public string Name { get; set; }
        public AppearanceOptions Options { get { return m_Options; } }
        public TextOptions TextOptions { get { return m_TextOptions; } }

        public Color BackColor { get { return m_BackColor; } set { m_BackColor = value; OnChanged(); } }
        public Color BackColor2 { get { return m_BackColor2; } set { m_BackColor2 = value; OnChanged(); } }
        public Color ForeColor { get { return m_ForeColor; } set { m_ForeColor = value; OnChanged(); } }
        public Color BorderColor { get { return m_BorderColor; } set { m_BorderColor = value; OnChanged(); } }
        public Font Font { get { return m_Font ?? System.Windows.Forms.Control.DefaultFont; } set { m_Font = value; OnChanged(); } }
        public Image Image { get { return m_Image; } set { m_Image = value; OnChanged(); } }

        internal bool HasFont { get { return m_Font != null; } }

        public void BeginUpdate() { m_LockCount++; }
        public void EndUpdate() { if (--m_LockCount <= 0) { m_LockCount = 0; OnChanged(); } }

        internal void OnChanged()
        {
            if (m_LockCount == 0 && Changed != null) Changed(this, EventArgs.Empty);
        }

        /// <summary>Copies every value of another appearance into this one.</summary>
        public virtual void Assign(AppearanceObject source)
        {
            if (source == null) return;
            BeginUpdate();
            m_BackColor = source.m_BackColor; m_BackColor2 = source.m_BackColor2; m_ForeColor = source.m_ForeColor;
            m_BorderColor = source.m_BorderColor; m_Font = source.m_Font; m_Image = source.m_Image;
            m_Options.UseBackColor = source.Options.UseBackColor; m_Options.UseForeColor = source.Options.UseForeColor;
            m_Options.UseBorderColor = source.Options.UseBorderColor; m_Options.UseFont = source.Options.UseFont;
            m_Options.UseTextOptions = source.Options.UseTextOptions; m_Options.UseImage = source.Options.UseImage;
            m_TextOptions.HAlignment = source.TextOptions.HAlignment; m_TextOptions.VAlignment = source.TextOptions.VAlignment;
            m_TextOptions.WordWrap = source.TextOptions.WordWrap;
            EndUpdate();
        }

        /// <summary>A copy in which the unset values are taken from the next appearances, in order.</summary>
        public static AppearanceObject Combine(params AppearanceObject[] layers)
        {
            AppearanceObject r = new AppearanceObject();
            bool back = false, fore = false, border = false, font = false, text = false;
            foreach (AppearanceObject a in layers)
            {
                if (a == null) continue;
                if (!back && !a.m_BackColor.IsEmpty) { r.m_BackColor = a.m_BackColor; r.m_BackColor2 = a.m_BackColor2; back = true; }
                if (!fore && !a.m_ForeColor.IsEmpty) { r.m_ForeColor = a.m_ForeColor; fore = true; }
                if (!border && !a.m_BorderColor.IsEmpty) { r.m_BorderColor = a.m_BorderColor; border = true; }
                if (!font && a.m_Font != null) { r.m_Font = a.m_Font; font = true; }
                if (!text && (a.TextOptions.HAlignment != HorzAlignment.Default || a.Options.UseTextOptions))
                {
                    r.m_TextOptions.HAlignment = a.TextOptions.HAlignment; r.m_TextOptions.VAlignment = a.TextOptions.VAlignment;
                    r.m_TextOptions.WordWrap = a.TextOptions.WordWrap; text = true;
                }
                if (r.Name == "") r.Name = a.Name;
            }
            return r;
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }

    /// <summary>A Graphics with cached pens and brushes by colour.</summary>
    public class GraphicsCache : IDisposable
    {
        private readonly Dictionary<Color, SolidBrush> m_Brushes = new Dictionary<Color, SolidBrush>();
        private readonly Dictionary<Color, Pen> m_Pens = new Dictionary<Color, Pen>();

        public GraphicsCache(Graphics g) { Graphics = g; }

        public Graphics Graphics { get; private set; }

        public Brush GetSolidBrush(Color color)
        {
            SolidBrush b;
            if (!m_Brushes.TryGetValue(color, out b)) { b = new SolidBrush(color); m_Brushes[color] = b; }
            return b;
        }

        public Pen GetPen(Color color)
        {
            Pen p;
            if (!m_Pens.TryGetValue(color, out p)) { p = new Pen(color); m_Pens[color] = p; }
            return p;
        }

        public void Dispose()
        {
            foreach (SolidBrush b in m_Brushes.Values) b.Dispose();
            foreach (Pen p in m_Pens.Values) p.Dispose();
            m_Brushes.Clear();
            m_Pens.Clear();
        }
    }

    /// <summary>Bounds, state and drawing surface of one painted object.</summary>
    public class ObjectInfoArgs
    {
        public Rectangle Bounds { get; set; }
        public ObjectState State { get; set; }
        public GraphicsCache Cache { get; set; }
        public Graphics Graphics { get { return Cache != null ? Cache.Graphics : null; } }
    }
}
