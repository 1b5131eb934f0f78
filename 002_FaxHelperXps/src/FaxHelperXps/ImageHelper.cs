/*
 * Holds the fax page geometry as shared static state and turns page images into 1-bit fax pages.
 * The page is described in millimetres (A4, 210 by 297) and in pixels. Setting A4_P_WIDTH derives
 * the pixel height from the A4 aspect ratio and both DPI values, so the DPI setters must run
 * before it. PrepareForFax rotates an oversized image, pads an undersized one onto a white
 * page-sized canvas, then converts it to black and white. SaveAsBmp writes the result to disk.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace FaxHelperXps
{
    static class ImageHelper
    {
        static double m_a4_mm_width = 210.0;
        static double m_a4_mm_height = 297.0;
        static double m_a4_mm_proportion = m_a4_mm_width / m_a4_mm_height;

        static double m_a4_dpix = 200.0; //default
        static double m_a4_dpiy = 200.0; //default

        // These will be calculated on depending A4_P_WIDTH and A4_DPIX/Y
        static double m_a4_p_width = 1728.0; // 1728 * 200dpi (without rotation)
        static double m_a4_p_height = 2444.0;

        /// <summary>
        /// Pixel aspect ratio; only the A4_P_WIDTH setter refreshes it, so it stays 1728/2444 until
        /// that setter runs.
        /// </summary>
        static double m_a4_p_proportion = m_a4_p_width / m_a4_p_height;

        public static double A4_MM_WIDTH
        {
            get { return m_a4_mm_width; }
        }

        public static double A4_MM_HEIGHT
        {
            get { return m_a4_mm_height; }
        }

        public static double A4_MM_PROPORTION
        {
            get { return m_a4_mm_proportion; }
        }

        public static double A4_P_PROPORTION
        {
            get { return m_a4_p_proportion; }
        }

        public static double A4_P_WIDTH
        {
            get { return m_a4_p_width; }
            set 
            { 
                m_a4_p_width = value;

                // The height follows the A4 proportion, scaled by dpiy/dpix, and is rounded up to
                // a whole pixel. Example: 1728 at 200 x 200 gives 1728 / 0.70707 = 2443.89,
                // ceiling 2444; with dpiy 100 it gives 1221.94, ceiling 1222.
                m_a4_p_height = m_a4_p_width / m_a4_mm_proportion;

                m_a4_p_height *= m_a4_dpiy / m_a4_dpix;
                m_a4_p_height = Math.Ceiling(m_a4_p_height);

                m_a4_p_proportion = m_a4_p_width / m_a4_p_height;
            }
        }

        public static double A4_P_HEIGHT
        {
            get { return m_a4_p_height; }
        }

        public static double A4_DPIX
        {
            get { return m_a4_dpix; }
            // Changing a DPI does not recompute A4_P_HEIGHT; it takes effect only at the next
            // A4_P_WIDTH assignment.
            set { m_a4_dpix = value; }
        }

        public static double A4_DPIY
        {
            get { return m_a4_dpiy; }
            set { m_a4_dpiy = value; }
        }

        /// <summary>
        /// Fits a paper size in millimetres onto the fax page in pixels and returns it through the
        /// ref parameters. Portrait sizes within A4 scale linearly, so 105 x 148.5 mm gives 864 x
        /// 1222. Larger portrait sizes fill the page on the limiting side and scale the other side
        /// by the ratio of the proportions.
        /// </summary>
        public static void CalculateResolution(double mm_width, double mm_height, ref double p_width, ref double p_height)
        {
            double proportion;
            if (mm_height >= mm_width)
            {
                proportion = mm_width / mm_height;
                if (mm_width <= A4_MM_WIDTH && mm_height <= A4_MM_HEIGHT)
                {
                    p_width = A4_P_WIDTH * (mm_width / A4_MM_WIDTH);
                    p_height = A4_P_HEIGHT * (mm_height / A4_MM_HEIGHT);

                    return;
                }

                if (proportion >= A4_MM_PROPORTION)
                {
                    p_width = A4_P_WIDTH;
                    p_height = A4_P_HEIGHT * (A4_MM_PROPORTION / proportion);
                }
                else
                {
                    p_height = A4_P_HEIGHT;
                    p_width = A4_P_WIDTH * (proportion / A4_MM_PROPORTION);
                }
            }
            else
            {
                // Landscape case: proportion is now height over width. A size that fits when
                // turned on its side maps onto the swapped page axes, so 297 x 210 mm gives 2444 x
                // 1728.
                proportion = mm_height / mm_width;
                if (mm_width <= A4_MM_WIDTH)
                {
                    p_width = A4_P_WIDTH * (mm_width / A4_MM_WIDTH);
                    p_height = A4_P_HEIGHT * (mm_height / A4_MM_HEIGHT);
                }
                else if (mm_width <= A4_MM_HEIGHT && mm_height <= A4_MM_WIDTH)
                {
                    p_width = A4_P_HEIGHT * (mm_width / A4_MM_HEIGHT);
                    p_height = A4_P_WIDTH * (mm_height / A4_MM_WIDTH);
                }
                else if (proportion >= A4_MM_PROPORTION)
                {
                    p_height = A4_P_WIDTH;
                    p_width = A4_P_HEIGHT * (A4_MM_PROPORTION / proportion);
                }
                else
                {
                    p_width = A4_P_HEIGHT;
                    p_height = A4_P_WIDTH * (proportion / A4_MM_PROPORTION);
                }
            }
        }

        /// <summary>
        /// Rotation comes first so the size check in GetFaxSizedImage sees the final orientation.
        /// Conversion comes last so the white padding is part of the 1-bit image.
        /// </summary>
        public static BitmapSource PrepareForFax(BitmapSource bmp)
        {            
            bmp = Rotate(bmp);
            bmp = GetFaxSizedImage(bmp);
            bmp = GetBlackAndWhite(bmp);
            return bmp;
        }

        /// <summary>
        /// Turns the image 90 degrees when either pixel dimension exceeds the page, e.g. a 2444 x
        /// 1728 render becomes 1728 x 2444; images that already fit are returned unchanged.
        /// </summary>
        static BitmapSource Rotate(BitmapSource bmp)
        {
            if (bmp.PixelWidth <= A4_P_WIDTH && bmp.PixelHeight <= A4_P_HEIGHT)
                return bmp;
                                
            return new TransformedBitmap(bmp, new RotateTransform(90.0));
        }

        static BitmapSource GetFaxSizedImage(BitmapSource bmp)
        {
            // if image is smaller then required - put in the center
            if (bmp.PixelWidth < A4_P_WIDTH || bmp.PixelHeight < A4_P_HEIGHT)
            {
                // new object with required size and put bmp into the center
                double m1 = (A4_P_WIDTH - bmp.PixelWidth) / 2.0;
                // Offsets that centre the image, e.g. an 864 x 1222 image on a 1728 x 2444 page
                // gets 432 and 611.
                double m2 = (A4_P_HEIGHT - bmp.PixelHeight) / 2.0;

                DrawingVisual vis = new DrawingVisual();
                DrawingContext ctx = null;
                try
                {
                    ctx = vis.RenderOpen();

                    Brush brush = new SolidColorBrush(Colors.White);
                    ctx.DrawRectangle(brush, null, new System.Windows.Rect(0.0, 0.0, A4_P_WIDTH, A4_P_HEIGHT));

                    ctx.DrawImage(bmp, new System.Windows.Rect(m1, m2, bmp.PixelWidth, bmp.PixelHeight));
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    if (ctx != null)
                        ctx.Close();
                }

                // Rendering at 96 DPI makes one device-independent unit equal one pixel, so the
                // rectangles drawn above land on exact pixel positions.
                RenderTargetBitmap bmpSize = new RenderTargetBitmap((int)A4_P_WIDTH, (int)A4_P_HEIGHT, 96.0, 96.0, PixelFormats.Default);
                bmpSize.Render(vis);

                bmp = bmpSize;
                
            }

            return bmp;
        }

        static BitmapSource GetBlackAndWhite(BitmapSource bmp)
        {
            if (bmp.Format != PixelFormats.BlackWhite)
            {
                FormatConvertedBitmap fmtConverter = new FormatConvertedBitmap();
                fmtConverter.BeginInit();
                fmtConverter.DestinationFormat = PixelFormats.BlackWhite;
                fmtConverter.Source = bmp;
                fmtConverter.EndInit();

                bmp = fmtConverter;
            }

            return bmp;
        }

        public static bool SaveAsBmp(BitmapSource bmp, string outFile)
        {
            bool ret = false;
            try
            {
                Log.Write("ImageHelper.SaveAsBmp -- saving image to file '" + outFile + "' ...");
                // Attributes are cleared first so an existing read-only file can still be deleted
                // and replaced.
                if (File.Exists(outFile))
                {
                    File.SetAttributes(outFile, FileAttributes.Normal);
                    File.Delete(outFile);
                }

                using (FileStream fs = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                {
                    BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    encoder.Save(fs);

                    ret = true;
                }
                Log.Write("ImageHelper.SaveAsBmp -- ok.");
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and reported as false instead of being thrown.
                Log.Write("ImageHelper.SaveAsBmp -- EXCEPTION:\n" + ex.ToString());
            }

            return ret;
        }
    }
}
