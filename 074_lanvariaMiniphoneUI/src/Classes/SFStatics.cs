using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lanvaria.Miniphone.UI.Classes
{
    /// <summary>
    /// Painting helpers shared by the Miniphone's rounded controls and dialogs.
    /// </summary>
    public static class SFStatics
    {
        /// <summary>
        /// Smooth edges for the rounded shapes.
        /// </summary>
        public static void SetGraphicsMode(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        }

        /// <summary>
        /// Paints what lies outside shape in the colour behind the control, so the control shows
        /// only inside its rounded shape.
        /// </summary>
        public static void FillBackground(Control control, Graphics graphics, GraphicsPath shape)
        {
            using (Region outside = new Region(control.ClientRectangle))
            {
                outside.Exclude(shape);
                using (SolidBrush brush = new SolidBrush(BackgroundOf(control.Parent)))
                    graphics.FillRegion(brush, outside);
            }
        }

        /// <summary>
        /// The first opaque back colour from control up through its parents; the dialog colour
        /// when none is.
        /// </summary>
        public static Color BackgroundOf(Control control)
        {
            for (; control != null; control = control.Parent)
            {
                if (control.BackColor.A == 255)
                    return control.BackColor;
            }
            return SystemColors.Control;
        }
    }
}
