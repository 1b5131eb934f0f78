// Stand-in for WPF's PresentationCore (System.Windows.Media.Imaging), which Mono lacks: decoders,
// transformed and converted bitmaps, render targets and the BMP encoder FaxHelperXps calls,
// done with System.Drawing (libgdiplus under Mono).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using SD = System.Drawing;
using SDI = System.Drawing.Imaging;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0
    }

    public enum BitmapCacheOption
    {
        Default = 0
    }

    /// <summary>A bitmap: its pixels are worked out once, on first use, as a System.Drawing bitmap.</summary>
    public abstract class BitmapSource : ImageSource
    {
        SD.Bitmap m_bitmap;

        internal abstract SD.Bitmap CreateBitmap();

        internal override SD.Bitmap GetBitmap()
        {
            if (m_bitmap == null)
                m_bitmap = CreateBitmap();
            return m_bitmap;
        }

        public virtual int PixelWidth { get { return GetBitmap().Width; } }
        public virtual int PixelHeight { get { return GetBitmap().Height; } }
        public virtual double DpiX { get { return GetBitmap().HorizontalResolution; } }
        public virtual double DpiY { get { return GetBitmap().VerticalResolution; } }

        public virtual PixelFormat Format
        {
            get { return GetBitmap().PixelFormat == SDI.PixelFormat.Format1bppIndexed ? PixelFormats.BlackWhite : PixelFormats.Bgra32; }
        }
    }

    public class BitmapFrame : BitmapSource
    {
        readonly SD.Bitmap m_frame;
        readonly BitmapSource m_source;

        internal BitmapFrame(SD.Bitmap frame, BitmapSource source)
        {
            m_frame = frame;
            m_source = source;
        }

        public static BitmapFrame Create(BitmapSource source)
        {
            return new BitmapFrame(null, source);
        }

        internal override SD.Bitmap CreateBitmap()
        {
            return m_frame ?? m_source.GetBitmap();
        }
    }

    /// <summary>Reads every frame (page) of an image file; System.Drawing picks the codec from the content.</summary>
    public abstract class BitmapDecoder
    {
        readonly ReadOnlyCollection<BitmapFrame> m_frames;

        internal BitmapDecoder(Uri bitmapUri)
        {
            var frames = new List<BitmapFrame>();
            using (var img = SD.Image.FromFile(bitmapUri.LocalPath))
            {
                var dimension = new SDI.FrameDimension(img.FrameDimensionsList[0]);
                int count = img.GetFrameCount(dimension);
                for (int i = 0; i < count; i++)
                {
                    img.SelectActiveFrame(dimension, i);
                    var copy = new SD.Bitmap(img.Width, img.Height, SDI.PixelFormat.Format32bppArgb);
                    // A file without a resolution counts as 96 dpi, as in WPF.
                    copy.SetResolution(img.HorizontalResolution > 0 ? img.HorizontalResolution : 96f,
                                       img.VerticalResolution > 0 ? img.VerticalResolution : 96f);
                    using (var g = SD.Graphics.FromImage(copy))
                        g.DrawImage(img, new SD.Rectangle(0, 0, img.Width, img.Height));
                    frames.Add(new BitmapFrame(copy, null));
                }
            }
            m_frames = new ReadOnlyCollection<BitmapFrame>(frames);
        }

        public virtual ReadOnlyCollection<BitmapFrame> Frames { get { return m_frames; } }
    }

    public sealed class BmpBitmapDecoder : BitmapDecoder
    {
        public BmpBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) : base(bitmapUri) { }
    }

    public sealed class JpegBitmapDecoder : BitmapDecoder
    {
        public JpegBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) : base(bitmapUri) { }
    }

    public sealed class TiffBitmapDecoder : BitmapDecoder
    {
        public TiffBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) : base(bitmapUri) { }
    }

    public sealed class PngBitmapDecoder : BitmapDecoder
    {
        public PngBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) : base(bitmapUri) { }
    }

    public sealed class GifBitmapDecoder : BitmapDecoder
    {
        public GifBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) : base(bitmapUri) { }
    }

    public sealed class TransformedBitmap : BitmapSource
    {
        public TransformedBitmap() { }

        public TransformedBitmap(BitmapSource source, Transform newTransform)
        {
            Source = source;
            Transform = newTransform;
        }

        public BitmapSource Source { get; set; }
        public Transform Transform { get; set; }
        public void BeginInit() { }
        public void EndInit() { }

        internal override SD.Bitmap CreateBitmap()
        {
            var src = Source.GetBitmap();
            var res = Transform.Apply(src);
            res.SetResolution(src.HorizontalResolution, src.VerticalResolution);
            return res;
        }
    }

    /// <summary>Converts to 1 bit per pixel: a pixel is white when its luminance over white is at least half.</summary>
    public sealed class FormatConvertedBitmap : BitmapSource
    {
        public BitmapSource Source { get; set; }
        public PixelFormat DestinationFormat { get; set; }
        public void BeginInit() { }
        public void EndInit() { }

        internal override SD.Bitmap CreateBitmap()
        {
            var src = Source.GetBitmap();
            if (DestinationFormat != PixelFormats.BlackWhite)
                return src;

            int w = src.Width, h = src.Height;
            var argb = new SD.Bitmap(w, h, SDI.PixelFormat.Format32bppArgb);
            using (var g = SD.Graphics.FromImage(argb))
                g.DrawImage(src, new SD.Rectangle(0, 0, w, h));
            var res = new SD.Bitmap(w, h, SDI.PixelFormat.Format1bppIndexed);
            res.SetResolution(src.HorizontalResolution, src.VerticalResolution);
            var palette = res.Palette;
            palette.Entries[0] = SD.Color.Black;
            palette.Entries[1] = SD.Color.White;
            res.Palette = palette;

            var rect = new SD.Rectangle(0, 0, w, h);
            var sd = argb.LockBits(rect, SDI.ImageLockMode.ReadOnly, SDI.PixelFormat.Format32bppArgb);
            var dd = res.LockBits(rect, SDI.ImageLockMode.WriteOnly, SDI.PixelFormat.Format1bppIndexed);
            var srow = new byte[w * 4];
            var drow = new byte[dd.Stride];
            for (int y = 0; y < h; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(sd.Scan0 + y * sd.Stride, srow, 0, srow.Length);
                Array.Clear(drow, 0, drow.Length);
                for (int x = 0; x < w; x++)
                {
                    int b = srow[x * 4], gr = srow[x * 4 + 1], r = srow[x * 4 + 2], a = srow[x * 4 + 3];
                    double lum = (0.299 * r + 0.587 * gr + 0.114 * b) * a / 255.0 + (255 - a);
                    if (lum >= 128)
                        drow[x >> 3] |= (byte)(0x80 >> (x & 7));
                }
                System.Runtime.InteropServices.Marshal.Copy(drow, 0, dd.Scan0 + y * dd.Stride, drow.Length);
            }
            argb.UnlockBits(sd);
            res.UnlockBits(dd);
            argb.Dispose();
            return res;
        }
    }

    /// <summary>A bitmap a visual is drawn into; it starts transparent.</summary>
    public sealed class RenderTargetBitmap : BitmapSource
    {
        readonly SD.Bitmap m_target;
        readonly double m_dpiX, m_dpiY;

        public RenderTargetBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat)
        {
            m_dpiX = dpiX;
            m_dpiY = dpiY;
            m_target = new SD.Bitmap(pixelWidth, pixelHeight, SDI.PixelFormat.Format32bppArgb);
            m_target.SetResolution((float)dpiX, (float)dpiY);
        }

        public void Render(Visual visual)
        {
            using (var g = SD.Graphics.FromImage(m_target))
            {
                g.ScaleTransform((float)(m_dpiX / 96.0), (float)(m_dpiY / 96.0));
                foreach (var draw in visual.Drawing)
                    draw(g);
            }
        }

        internal override SD.Bitmap CreateBitmap() { return m_target; }
    }

    public abstract class BitmapEncoder
    {
        readonly List<BitmapFrame> m_frames = new List<BitmapFrame>();
        internal abstract SDI.ImageFormat ImageFormat { get; }

        public virtual IList<BitmapFrame> Frames { get { return m_frames; } }

        public virtual void Save(Stream stream)
        {
            m_frames[0].GetBitmap().Save(stream, ImageFormat);
        }
    }

    public sealed class BmpBitmapEncoder : BitmapEncoder
    {
        internal override SDI.ImageFormat ImageFormat { get { return SDI.ImageFormat.Bmp; } }
    }
}
