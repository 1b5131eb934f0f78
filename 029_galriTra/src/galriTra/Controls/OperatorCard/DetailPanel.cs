/*
 * Clips the panel to a shape with rounded top corners of radius 9 and square bottom corners. The
 * shape is rebuilt when the handle is created and again whenever the parent resizes, because the
 * outline depends on the panel's current Width and Height.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls.OperatorCard
{
    public class DetailPanel : Panel
    {
        /// <summary>
        /// The corner radius in pixels. Each arc is drawn inside a square twice this size.
        /// </summary>
        private const int CutRadius = 9;
        private const int CutDiameter = CutRadius * 2;

        public DetailPanel()
        {
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Parent != null)
                Parent.Resize += Parent_Resize;
            // Layout failures are logged rather than thrown, so handle creation still completes.
            try
            {
                RecalcLayout(true);
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unhooks from the current parent so the resize handler does not outlive the handle.
            if (Parent != null)
                Parent.Resize -= Parent_Resize;
            base.OnHandleDestroyed(e);
        }

        private void Parent_Resize(object sender, EventArgs e)
        {
            RecalcLayout(true);
        }

        private void RecalcLayout(bool resize)
        {
            // A zero-sized panel gets no path.
            if (Width == 0 || Height == 0)
                return;

            if (resize)
            {
                if (Parent != null)
                {
                    Parent.SuspendLayout();
                    SuspendLayout();
                }
                var arcRect = new Rectangle(0, 0, CutDiameter, CutDiameter);
                var path = new GraphicsPath(FillMode.Winding);

                path.StartFigure();
                //left top
                path.AddArc(arcRect, 180, 90);
                // With Width 100, this line runs from x 10 to 89, joining the two 18-pixel arc
                // squares.
                path.AddLine(CutRadius + 1, 0, Width - CutRadius - 1, 0);
                //right top
                arcRect.Offset(Width - CutDiameter, 0);
                // After the offset, the arc square spans x 82 to 100.
                path.AddArc(arcRect, 270, 90);
                path.AddLine(Width, CutRadius + 1, Width, Height - CutRadius - 1);
                //right bottom
                arcRect.Offset(0, Height - 1);
                path.AddLine(Width - 1, Height - 1, 0, Height - 1);
                //left bottom
                path.AddLine(0, Height - 1, 0, CutRadius + 1);
                path.CloseFigure();

                // Assigning Region limits painting and mouse input to the path.
                Region = new Region(path);

                if (Parent != null)
                {
                    Parent.ResumeLayout();
                    ResumeLayout();
                }
            }
        }
    }
}
