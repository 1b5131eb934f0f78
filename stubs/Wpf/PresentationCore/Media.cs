// Stand-in for WPF's PresentationCore (System.Windows.Media), which Mono lacks: only the members
// FaxHelperXps calls, drawing with System.Drawing. Not WPF: no layout, animation or dependency properties.
using System;
using System.Collections.Generic;

namespace System.Windows.Media
{
    /// <summary>Pixel layout of a bitmap; the stand-in knows 32-bit colour and 1-bit black and white.</summary>
    public struct PixelFormat
    {
        internal readonly string Name;
        internal PixelFormat(string name) { Name = name; }
        public static bool operator ==(PixelFormat a, PixelFormat b) { return a.Name == b.Name; }
        public static bool operator !=(PixelFormat a, PixelFormat b) { return a.Name != b.Name; }
        public override bool Equals(object o) { return o is PixelFormat && ((PixelFormat)o).Name == Name; }
        public override int GetHashCode() { return (Name ?? "").GetHashCode(); }
        public override string ToString() { return Name ?? "Default"; }
    }

    public static class PixelFormats
    {
        public static PixelFormat Default { get { return new PixelFormat("Default"); } }
        public static PixelFormat BlackWhite { get { return new PixelFormat("BlackWhite"); } }
        public static PixelFormat Bgra32 { get { return new PixelFormat("Bgra32"); } }
    }

    public struct Color
    {
        internal byte A, R, G, B;
        internal Color(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
    }

    public static class Colors
    {
        public static Color White { get { return new Color(255, 255, 255, 255); } }
    }

    public abstract class Brush
    {
        internal abstract System.Drawing.Color DrawingColor { get; }
    }

    public sealed class SolidColorBrush : Brush
    {
        readonly Color m_color;
        public SolidColorBrush(Color color) { m_color = color; }
        internal override System.Drawing.Color DrawingColor
        {
            get { return System.Drawing.Color.FromArgb(m_color.A, m_color.R, m_color.G, m_color.B); }
        }
    }

    public sealed class Pen
    {
    }

    /// <summary>Maps a bitmap to the size and orientation it takes after the transform.</summary>
    public abstract class Transform
    {
        internal abstract System.Drawing.Bitmap Apply(System.Drawing.Bitmap src);
    }

    public sealed class ScaleTransform : Transform
    {
        readonly double m_x, m_y;
        public ScaleTransform(double scaleX, double scaleY) { m_x = scaleX; m_y = scaleY; }

        internal override System.Drawing.Bitmap Apply(System.Drawing.Bitmap src)
        {
            int w = Math.Max(1, (int)Math.Round(src.Width * Math.Abs(m_x)));
            int h = Math.Max(1, (int)Math.Round(src.Height * Math.Abs(m_y)));
            var res = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(res))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawImage(src, new System.Drawing.Rectangle(0, 0, w, h));
            }
            return res;
        }
    }

    /// <summary>Rotation clockwise in degrees; the stand-in turns by whole quarter turns.</summary>
    public sealed class RotateTransform : Transform
    {
        readonly double m_angle;
        public RotateTransform(double angle) { m_angle = angle; }

        internal override System.Drawing.Bitmap Apply(System.Drawing.Bitmap src)
        {
            var res = (System.Drawing.Bitmap)src.Clone();
            int quarters = ((int)Math.Round(m_angle / 90.0) % 4 + 4) % 4;
            if (quarters == 1) res.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
            else if (quarters == 2) res.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
            else if (quarters == 3) res.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
            return res;
        }
    }

    public abstract class ImageSource
    {
        internal abstract System.Drawing.Bitmap GetBitmap();
    }

    public abstract class Visual
    {
        internal readonly List<Action<System.Drawing.Graphics>> Drawing = new List<Action<System.Drawing.Graphics>>();
    }

    public class DrawingVisual : Visual
    {
        public DrawingContext RenderOpen() { return new VisualDrawingContext(this); }
    }

    /// <summary>Records drawing into a visual; coordinates are device-independent pixels (1/96 inch).</summary>
    public abstract class DrawingContext : IDisposable
    {
        public abstract void DrawRectangle(Brush brush, Pen pen, Rect rectangle);
        public abstract void DrawImage(ImageSource imageSource, Rect rectangle);
        public abstract void Close();
        void IDisposable.Dispose() { Close(); }
    }

    sealed class VisualDrawingContext : DrawingContext
    {
        readonly Visual m_visual;
        internal VisualDrawingContext(Visual visual) { m_visual = visual; }

        static System.Drawing.RectangleF ToRect(Rect r)
        {
            return new System.Drawing.RectangleF((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);
        }

        public override void DrawRectangle(Brush brush, Pen pen, Rect rectangle)
        {
            if (brush == null) return;
            var color = brush.DrawingColor;
            var rect = ToRect(rectangle);
            m_visual.Drawing.Add(g => { using (var b = new System.Drawing.SolidBrush(color)) g.FillRectangle(b, rect); });
        }

        public override void DrawImage(ImageSource imageSource, Rect rectangle)
        {
            var bmp = imageSource.GetBitmap();
            var rect = ToRect(rectangle);
            m_visual.Drawing.Add(g => g.DrawImage(bmp, rect));
        }

        public override void Close() { }
    }
}

namespace System.Windows.Documents
{
    /// <summary>Pages of a fixed (XPS) document. WPF lays them out; under Mono there are none to paginate.</summary>
    public abstract class DocumentPaginator
    {
        public abstract int PageCount { get; }
        public abstract DocumentPage GetPage(int pageNumber);
    }

    public abstract class DocumentPage : IDisposable
    {
        public abstract Size Size { get; }
        public abstract System.Windows.Media.Visual Visual { get; }
        public virtual void Dispose() { }
    }
}
