/*
 * Scrolls a set of child controls vertically inside a panel by moving them itself, with an OScroll
 * child pinned along the right edge. Each child's bounds are kept in BoundsHash in page
 * coordinates, meaning the current scroll offset PageTop (zero or negative) is taken out.
 * MoveControls then places every child at its stored top plus PageTop. pageHeight is the lowest
 * bottom among visible children, and UpdateScroll compares it with the panel height to show or
 * hide the bar and clamp the offset. Child add, remove, move, resize and visibility events keep
 * the stored bounds and pageHeight current, while eventLock mutes them during the panel's own
 * moves.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace galriTra.Activation.Components
{
    public class OPanelScroll : OPanel

    {
        /// <summary>
        /// The handlers are created once and kept, so that the same delegate instances can be
        /// detached in OnControlRemoved.
        /// </summary>
        EventHandler h_VisibleChanged;
        EventHandler h_LocationChanged;
        EventHandler h_SizeChanged;

        /// <summary>
        /// The bar has no entry in BoundsHash, and every child loop either skips it or relies on
        /// that absence.
        /// </summary>
        OScroll scroll = new OScroll();
        /// <summary>
        /// Maps each child control to its Rectangle in page coordinates. Every non-scroll child
        /// gets an entry in OnControlAdded, and MoveControls casts that entry without checking it.
        /// </summary>
        Hashtable BoundsHash = new Hashtable();

        public OPanelScroll()
        {
            // Selectable lets the panel take focus, so that it can receive the mouse wheel input
            // handled in OnMouseWheel.
            SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse,
                     true);

            h_VisibleChanged = new EventHandler(Control_VisibleChanged);
            h_LocationChanged = new EventHandler(Control_LocationChanged);
            h_SizeChanged = new EventHandler(Control_SizeChanged);

            scroll.OnScroll += scroll_OnScroll;
            scroll.Parent = this;
            UpdateScroll();
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the bar pinned to the right edge at full height before the page range is
            // rechecked against the new Height.
            scroll.Bounds = new Rectangle(Width - scroll.Width, 0, scroll.Width, Height);

            UpdateScroll();
            base.OnResize(e);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            if (e.Control != scroll)
            {
                e.Control.VisibleChanged -= h_VisibleChanged;
                e.Control.LocationChanged -= h_LocationChanged;
                e.Control.SizeChanged -= h_SizeChanged;

                BoundsHash.Remove(e.Control);
                // Reused as a full recompute of pageHeight over the remaining children, so
                // removing the lowest child can shrink the page.
                Control_VisibleChanged(this, EventArgs.Empty);
            }

            base.OnControlRemoved(e);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            if (e.Control != scroll)
            {
                if (e.Control.Visible)
                {
                    // Adding a child can only grow pageHeight. Bottom minus PageTop converts the
                    // on-screen bottom to page coordinates, e.g. Bottom 80 with PageTop -100 gives
                    // 180.
                    var height = Math.Max(pageHeight, e.Control.Bottom - scroll.PageTop);
                    if (pageHeight != height)
                    {
                        pageHeight = height;
                        UpdateScroll();
                    }
                }

                // Hidden children are stored too, so they count toward pageHeight once
                // Control_VisibleChanged sees them shown.
                BoundsHash[e.Control] = new Rectangle(e.Control.Left, e.Control.Top - scroll.PageTop, e.Control.Width, e.Control.Height);

                e.Control.VisibleChanged += h_VisibleChanged;
                e.Control.LocationChanged += h_LocationChanged;
                e.Control.SizeChanged += h_SizeChanged;
            }

            base.OnControlAdded(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (scroll.Visible)
            {
                var v = scroll.PageTop;
                if (e.Delta > 0)
                    v += 10;
                else
                    v -= 10;

                // a is the lowest allowed offset. For example, Height 200 and pageHeight 500 give
                // -300, so the offset stays within -300..0, and a positive Delta moves 10 pixels
                // toward the top of the page.
                var a = Height - pageHeight;
                var b = Math.Min(0, Math.Max(a, v));

                // Children are moved only when the clamped value actually differs.
                if (scroll.PageTop != b)
                {
                    scroll.PageTop = b;
                    scroll_OnScroll();
                }
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Bottom of the lowest visible child in page coordinates, or 0 when no child is visible.
        /// </summary>
        int pageHeight;
        /// <summary>
        /// True while MoveControls sets child bounds, so the child handlers ignore the
        /// LocationChanged and SizeChanged events those assignments raise.
        /// </summary>
        bool eventLock;

        /// <summary>
        /// Jumps back to the top without recomputing pageHeight or the bar's visibility.
        /// </summary>
        public void ResetScroll()
        {
            scroll.PageTop = 0;
            MoveControls();
        }

        void UpdateScroll()
        {
            if (pageHeight <= Height)
            {
                scroll.Visible = false;

                var d = 0;
                if (scroll.PageTop != d)
                {
                    scroll.PageTop = d;
                    MoveControls();
                }
            }
            else
            {
                // When the panel grows or the page shrinks, an offset below Height minus
                // pageHeight would leave empty space under the last child, so the offset is raised
                // to that limit.
                var d = Height - pageHeight;
                var ns = Math.Max(scroll.PageTop, d);

                if (scroll.PageTop != ns)
                {
                    scroll.PageTop = ns;
                    MoveControls();
                }

                scroll.PageHeight = pageHeight;
                scroll.ScreenHeight = Height;
                scroll.Visible = true;
            }
        }

        void MoveControls()
        {
            eventLock = true;
            SuspendLayout();

            for (var i = 0; i < Controls.Count; i++)
            {
                var c = Controls[i];
                if (c != scroll)
                {
                    var r = (Rectangle)BoundsHash[c];

                    c.Bounds = new Rectangle(r.Left, r.Top + scroll.PageTop, r.Width, r.Height);
                }
            }

            ResumeLayout();
            eventLock = false;
        }

        void scroll_OnScroll()
        {
            MoveControls();
        }

        void Control_VisibleChanged(object sender, EventArgs e)
        {
            if (eventLock)
                return;

            // Starts below any real bottom, so a set with no visible child ends at int.MinValue
            // and is clamped to 0 below.
            var height = int.MinValue;
            for (var i = 0; i < Controls.Count; i++)
            {
                var c = Controls[i];
                // The scroll bar has no entry, so it is skipped here.
                if (BoundsHash.Contains(c))
                {
                    var r = (Rectangle)BoundsHash[c];

                    if (c.Visible)
                        height = Math.Max(height, r.Bottom);
                }
            }

            height = Math.Max(0, height);
            if (pageHeight != height)
            {
                pageHeight = height;
                UpdateScroll();
            }
        }

        void Control_LocationChanged(object sender, EventArgs e)
        {
            if (eventLock)
                return;

            var c = sender as Control;
            // Records the new position in page coordinates so that it survives later scrolling.
            BoundsHash[c] = new Rectangle(c.Left, c.Top - scroll.PageTop, c.Width, c.Height);

            // A hidden child does not count toward pageHeight, so its move only updates the stored
            // bounds.
            if (c.Visible)
            {
                var height = int.MinValue;
                for (var i = 0; i < Controls.Count; i++)
                {
                    var cc = Controls[i];
                    if (BoundsHash.Contains(cc))
                    {
                        var r = (Rectangle)BoundsHash[cc];

                        if (cc.Visible)
                            height = Math.Max(height, r.Bottom);
                    }
                }

                height = Math.Max(0, height);
                if (pageHeight != height)
                {
                    pageHeight = height;
                    UpdateScroll();
                }
            }
        }

        void Control_SizeChanged(object sender, EventArgs e)
        {
            if (eventLock)
                return;

            var c = sender as Control;
            // Same bookkeeping as Control_LocationChanged, applied to size changes.
            BoundsHash[c] = new Rectangle(c.Left, c.Top - scroll.PageTop, c.Width, c.Height);

            if (c.Visible)
            {
                var height = int.MinValue;
                for (var i = 0; i < Controls.Count; i++)
                {
                    var cc = Controls[i];
                    if (BoundsHash.Contains(cc))
                    {
                        var r = (Rectangle)BoundsHash[cc];

                        if (cc.Visible)
                            height = Math.Max(height, r.Bottom);
                    }
                }

                height = Math.Max(0, height);
                if (pageHeight != height)
                {
                    pageHeight = height;
                    UpdateScroll();
                }
            }
        }
    }
}
