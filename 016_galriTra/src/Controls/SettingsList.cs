/*
 * Lays out the back panels of a collection of settings folders one below another and scrolls them
 * with a custom vertical bar docked on the right. UpdatePositions is the single layout pass: it
 * places every panel from the current scroll offset, totals the content height and shows, resizes
 * or hides the bar to match. Resizes, bar moves and mouse-wheel messages all funnel into that pass
 * through the shared CurrentOffsetY field. Folder collapse and enlarge events are re-raised to the
 * control's own subscribers, and the font is remapped from localized family and size settings.
 */
using lanvaria;
using lanvaria.Objects;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class SettingsList : System.Windows.Forms.UserControl
    {
        public event CollapsedHandler OnCollapsedItem;
        public event EnlargedHandler OnEnlargedItem;

        private bool m_UseColorGroup;

        public bool UseColorGroup
        {
            get { return m_UseColorGroup; }
            set { m_UseColorGroup = value; }
        }
        EColorGroup m_ColorGroup;

        public EColorGroup ColorGroup
        {
            get { return m_ColorGroup; }
            // The palette is replaced only when UseColorGroup is already true, so that flag must
            // be set first; each color is taken from the ClientColors tables indexed by the
            // group's integer value.
            set
            {
                m_ColorGroup = value;
                if (m_UseColorGroup)
                {
                    c_Back = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
                    c_TextFolder = Color.Black;
                    c_TextItem = Color.Black;
                    c_Triangle = ClientColors.c_MainColor[(int)m_ColorGroup];
                    c_ColorElementBorder = ClientColors.c_MainColor[(int)m_ColorGroup];
                    c_ColorElementText = Color.Gray;
                    c_ColorElementDisabledBack = Color.Gainsboro;
                    v_Scroll.ColorGroup = m_ColorGroup;
                }
            }
        }

        private System.Drawing.Color c_Back;
        private System.Drawing.Color c_Triangle;
        private System.Drawing.Color c_TextFolder;
        private System.Drawing.Color c_TextItem;
        private System.Drawing.Color c_ColorElementBorder = ClientColors.c_MainColor[3];
        private System.Drawing.Color c_ColorElementText = Color.Gray;
        private System.Drawing.Color c_ColorElementDisabledBack = Color.Gainsboro;

        public System.Drawing.Color ColorBack
        {
            get { return c_Back; }
            set
            {
                c_Back = value;
            }
        }

        public System.Drawing.Color ColorTriangle
        {
            get { return c_Triangle; }
            set
            {
                c_Triangle = value;
            }
        }

        public System.Drawing.Color ColorTextFolder
        {
            get { return c_TextFolder; }
            set
            {
                c_TextFolder = value;
            }
        }

        public System.Drawing.Color ColorTextItem
        {
            get { return c_TextItem; }
            set
            {
                c_TextItem = value;
            }
        }

        public System.Drawing.Color ColorElementBorder
        {
            get { return c_ColorElementBorder; }
            set
            {
                c_ColorElementBorder = value;
            }
        }

        public System.Drawing.Color ColorElementText
        {
            get { return c_ColorElementText; }
            set
            {
                c_ColorElementText = value;
            }
        }

        public System.Drawing.Color ColorElementDisabledBack
        {
            get { return c_ColorElementDisabledBack; }
            set
            {
                c_ColorElementDisabledBack = value;
            }
        }

        private System.Drawing.Color c_ColorScrollArrow = ClientColors.c_DisabledColor[3];
        private System.Drawing.Color c_ColorScrollBar = ClientColors.c_ButtonBackColor[3];
        private System.Drawing.Color c_ColorScrollEmpty = ClientColors.c_DisabledColor[3];

        // Измененные цвета скрола
        public System.Drawing.Color ColorScrollArrow
        {
            get { return c_ColorScrollArrow; }
            set { c_ColorScrollArrow = value; ChangeScrollColors(); }
        }

        public System.Drawing.Color ColorScrollBar
        {
            get { return c_ColorScrollBar; }
            set { c_ColorScrollBar = value; ChangeScrollColors(); }
        }

        public System.Drawing.Color ColorScrollEmpty
        {
            get { return c_ColorScrollEmpty; }
            set { c_ColorScrollEmpty = value; ChangeScrollColors(); }
        }

        private lanvariaScrollV_up v_Scroll;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Pushes the three stored scroll colors to the bar; each scroll color setter calls this so
        /// a change reaches the bar at once.
        /// </summary>
        private void ChangeScrollColors()
        {
            v_Scroll.ArrowColor = c_ColorScrollArrow;
            v_Scroll.BarColor = c_ColorScrollBar;
            v_Scroll.EmptyColor = c_ColorScrollEmpty;
        }

        private SettingsFolderCollection m_Folders;

        public SettingsFolderCollection Folders
        {
            get { return m_Folders; }
        }

        private bool m_AlwaysOpened;

        public bool AlwaysOpened
        {
            get { return m_AlwaysOpened; }
            set { m_AlwaysOpened = value; }
        }

        private int m_StartOffsetX;

        public int StartOffsetX
        {
            get { return m_StartOffsetX; }
            set { m_StartOffsetX = value; }
        }

        private int m_StartOffsetY;

        public int StartOffsetY
        {
            get { return m_StartOffsetY; }
            set { m_StartOffsetY = value; }
        }

        private System.Windows.Forms.Panel m_MainPanel;

        public System.Windows.Forms.Panel MainPanel
        {
            get { return m_MainPanel; }
        }

        public SettingsList()
            : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The bar starts hidden so the first layout pass decides whether it is needed.
            v_Scroll.Visible = false;
            m_Folders = new SettingsFolderCollection();
            m_Folders.OnCollapsedItem += new CollapsedHandler(m_Folders_OnCollapsedItem);
            m_Folders.OnEnlargedItem += new EnlargedHandler(m_Folders_OnEnlargedItem);
            this.SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);

            this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
            var fonFamily = Lang.Get("cli.font.fontfamily", "Microsoft Sans Serif");
            m_sizecoef = (float)Utils.IsNullDouble(Lang.Get("cli.font.sizecoef", "1"), 1);
            // A family is created only when the localized family differs from the default name,
            // compared case-insensitively, or the size coefficient is not 1.
            if (fonFamily.ToLower() != "microsoft sans serif" || !m_sizecoef.Equals(1))
            {
                m_family = new System.Drawing.FontFamily(fonFamily);
            }
        }
        /// <summary>
        /// Shared by all instances and written in the constructor after the font assignment above,
        /// so that assignment uses whatever an earlier instance stored.
        /// </summary>
        private static System.Drawing.FontFamily m_family = null;
        private static float m_sizecoef = 1;
        [System.ComponentModel.DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
        public override System.Drawing.Font Font
        {
            get { return base.Font; }
            // With a stored family, the font keeps style and unit but is scaled; a coefficient of
            // 1.2 turns a size of 10 into 12.
            set
            {
                if (m_family != null && value != null)
                {
                    base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
                }
                else
                {
                    base.Font = value;
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.v_Scroll = new lanvariaScrollV_up();
            this.m_MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // v_Scroll
            // 
            this.v_Scroll.ArrowColor = System.Drawing.Color.Empty;
            this.v_Scroll.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
            this.v_Scroll.BarColor = System.Drawing.Color.Empty;
            this.v_Scroll.ColorGroup = EColorGroup.cgOffice;
            this.v_Scroll.Dock = System.Windows.Forms.DockStyle.Right;
            this.v_Scroll.EmptyColor = System.Drawing.Color.Empty;
            this.v_Scroll.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
            this.v_Scroll.FramesPerSecond = 15;
            this.v_Scroll.Horizontal = false;
            this.v_Scroll.LargeChange = 10;
            this.v_Scroll.Location = new System.Drawing.Point(523, 0);
            this.v_Scroll.Maximum = 100;
            this.v_Scroll.Minimum = 0;
            this.v_Scroll.Name = "v_Scroll";
            this.v_Scroll.PageHeight = 100;
            this.v_Scroll.PageTop = 0;
            this.v_Scroll.ScreenHeight = 10;
            this.v_Scroll.ScrollBarAutoSize = true;
            this.v_Scroll.Size = new System.Drawing.Size(13, 352);
            this.v_Scroll.SmallChange = 1;
            this.v_Scroll.TabIndex = 0;
            this.v_Scroll.Value = 0;
            this.v_Scroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.v_Scroll_Scroll);
            // 
            // m_MainPanel
            // 
            this.m_MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_MainPanel.Location = new System.Drawing.Point(0, 0);
            this.m_MainPanel.Name = "m_MainPanel";
            this.m_MainPanel.Size = new System.Drawing.Size(523, 352);
            this.m_MainPanel.TabIndex = 1;
            // 
            // SettingsList
            // 
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.m_MainPanel);
            this.Controls.Add(this.v_Scroll);
            this.Name = "SettingsList";
            this.Size = new System.Drawing.Size(536, 352);
            this.Resize += new System.EventHandler(this.SettingsList_Resize);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Disposes every item's control before emptying each folder's item list and then the
        /// folder collection, so no item control outlives the list.
        /// </summary>
        public void ClearItems()
        {
            for (int i = 0; i < m_Folders.Count; i++)
            {
                for (int j = 0; j < m_Folders[i].Items.Count; j++)
                {
                    ((m_Folders[i].Items[j].Ctrl) as System.Windows.Forms.Control).Dispose();
                }
                m_Folders[i].Items.Clear();
            }
            m_Folders.Clear();
        }

        /// <summary>
        /// Pixels scrolled down, copied from the bar's Value and subtracted from every panel's top.
        /// </summary>
        private int CurrentOffsetY = 0;

        public void UpdatePositions()
        {
            int myheight = 0;
            // Panels start at the top margin minus the scroll offset; with StartOffsetY 5 and
            // offset 20 the first panel sits at -15.
            int c = -CurrentOffsetY + StartOffsetY;

            for (int i = 0; i < m_Folders.Count; i++)
            {
                // Only folders flagged as needing it recompute their size before their height is
                // used.
                if (m_Folders[i].NeedRefreshItems)
                {
                    m_Folders[i].RefreshSize();
                }
                System.Windows.Forms.Control m_backPanel = m_Folders[i].BackPanel;
                m_backPanel.Top = c;
                // Each folder takes its real height plus an 8-pixel gap.
                c += m_Folders[i].RealHeight + (8);
                myheight += m_Folders[i].RealHeight + (8);
            }

            // The top margin is counted again at the bottom; with StartOffsetY 5 and folders of
            // 100 and 50, the total is 108 + 58 + 10 = 176.
            myheight += StartOffsetY * 2;

            // Content taller than the control with the bar hidden sets the bar up: range 0 to the
            // content height, step 10, page equal to the control height, position 0, then shows
            // it.
            if (Height < myheight && !v_Scroll.Visible)
            {
                v_Scroll.Width = 13;
                v_Scroll.Maximum = myheight;
                v_Scroll.Minimum = 0;
                v_Scroll.SmallChange = 10;
                v_Scroll.LargeChange = this.Height;
                v_Scroll.Value = 0;

                v_Scroll.Visible = true;
            }
            else
            {
                // With the bar already visible, only the range and page are refreshed; the Maximum
                // setter pulls Value back if the window now runs past the end.
                if (Height < myheight && v_Scroll.Visible)
                {
                    v_Scroll.Maximum = myheight;
                    v_Scroll.LargeChange = this.Height;
                }
                else
                {
                    // Once the content fits, the bar is hidden, the offset reset and the layout
                    // rerun; the rerun stops because the bar is no longer visible.
                    if (Height >= myheight && v_Scroll.Visible)
                    {
                        v_Scroll.Visible = false;
                        v_Scroll.Width = 0;
                        CurrentOffsetY = 0;
                        UpdatePositions();
                    }
                }
            }
        }

        private void m_Folders_OnCollapsedItem(SettingsFolder sf)
        {
            if (OnCollapsedItem != null)
            {
                OnCollapsedItem(sf);
            }
        }

        private void m_Folders_OnEnlargedItem(SettingsFolder sf)
        {
            if (OnEnlargedItem != null)
            {
                OnEnlargedItem(sf);
            }
        }

        private void v_Scroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // Also called with null arguments by the wheel handler, so it reads only the bar's
            // Value.
            CurrentOffsetY = v_Scroll.Value;
            UpdatePositions();
        }

        #region Drawing code
        /// <summary>
        /// Метод котоырй обрабатывает изменение размера окна
        /// </summary>
        private void SettingsList_Resize(object sender, EventArgs e)
        {
            UpdatePositions();
        }

        #region Mouse Wheel
        // код прокрутки ролика мыши (колеса)

        // готовим для скроллинга
        private void SettingsList_MouseWheel(object sender, MouseEventArgs e)
        {
            this.MouseWheelDetected(sender, e);
        }

        // скроллим ролик
        int WM_MOUSEWHEEL = 0x020A;
        protected override void WndProc(ref Message m)
        {
            // 0x020A is the Windows WM_MOUSEWHEEL message; the wheel delta is the signed high word
            // of WParam, taken by an arithmetic shift of the low 32 bits.
            if (m.Msg == WM_MOUSEWHEEL)
            {
                int wParam;
                if (IntPtr.Size == 8)
                    wParam = (int)m.WParam.ToInt64() >> 16;
                else
                    wParam = m.WParam.ToInt32() >> 16;
                // LParam packs the cursor's screen coordinates, and the Point constructor splits
                // the low word into X and the high word into Y.
                Point lParam = new Point((int)m.LParam.ToInt64());
                // Generate a MouseWheel event
                MouseEventArgs args = new MouseEventArgs(MouseButtons.None, 0, lParam.X, lParam.Y, wParam);
                this.MouseWheelDetected(this, args);
            }
            // Pass along all events
            base.WndProc(ref m);
        }


        // обрабатываем обработку прокрутки ролика мыши
        protected void MouseWheelDetected(object sender, MouseEventArgs e)
        {
            // Wheel input is ignored while the content fits and the bar is hidden.
            if (!this.v_Scroll.Visible)
                return;
            try
            {
                int myWheel = e.Delta;
                // Clamps the new position between Minimum and Maximum minus the page; with Value
                // 20, page 150 and Maximum 176, a delta of 120 gives 0, and a delta of -120 gives
                // 26 instead of 140.
                int val = System.Math.Max(
                                        System.Math.Min(this.v_Scroll.Value - myWheel,
                                                        this.v_Scroll.Maximum - this.v_Scroll.LargeChange),
                                                        this.v_Scroll.Minimum);
                this.v_Scroll.Value = val;
                this.v_Scroll.Update();
                // Repaints the bar first, then reruns the scroll handler so the panels move to the
                // new offset.
                this.v_Scroll_Scroll(null, null);
            }
            catch (Exception ex)
            {
                // Any exception during the wheel scroll is logged and not rethrown, so one failed
                // step does not escape the message loop.
                ClientStatic.Log(ex);
            }
        }
        #endregion
        #endregion
    }
}
