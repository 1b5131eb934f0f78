/*
 * Decodes a raster image file into bitmaps that are resized and prepared for faxing, one bitmap
 * per page. The decoder is chosen from the file extension. Each frame's physical size in
 * millimetres comes from its pixel count and DPI. ImageHelper.CalculateResolution turns that size
 * into target pixel dimensions, ChangeSize scales the frame to them, and ImageHelper.PrepareForFax
 * finishes the bitmap. Only TIFF files can produce more than one bitmap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;

namespace FaxHelperXps
{    
    static class ImageConverter
    {
        public static List<BitmapSource> LoadAndConvert(string inFile)
        {
            List<BitmapSource> res = new List<BitmapSource>();
            try
            {
                Log.Write("ImageConverter.LoadAndConvert -- opening file '" + inFile + "' ...");

                BitmapDecoder decoder = null;
                // Uri needs an absolute path. A relative path throws, and the catch then returns
                // an empty list.
                Uri uri = new Uri(inFile);
                // The extension comparison ignores case, so ".JPG" gets the same decoder as ".jpg".
                string ext = Path.GetExtension(inFile).ToLowerInvariant();
                // Any other extension leaves the decoder null. That case is logged and returns an
                // empty list.
                if (ext == ".bmp")
                    decoder = new BmpBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);
                else if ((ext == ".jpg") || (ext == ".jpeg"))
                    decoder = new JpegBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);
                else if ((ext == ".tif") || (ext == ".tiff"))
                    decoder = new TiffBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);
                else if (ext == ".png")
                    decoder = new PngBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);
                else if (ext == ".gif")
                    decoder = new GifBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);

                if (decoder != null)
                {
                    for (int i = 0; i < decoder.Frames.Count; i++)
                    {
                        BitmapFrame frame = decoder.Frames[i];
                        Log.Write("ImageConverter.LoadAndConvert -- frame " + i +
                                                ". w = " + frame.PixelWidth + ", h = " + frame.PixelHeight + ", pixel = " + frame.Format);

                        Log.Write("ImageConverter.LoadAndConvert -- preparing for fax...");

                        // calculate size in milimeters
                        double w = 25.4 * (frame.PixelWidth / frame.DpiX);
                        // For example, 2480 pixels at 300 DPI give 25.4 × 8.267 = 210 mm.
                        // PixelWidth is an int but DpiX is a double, so the division keeps its
                        // fraction.
                        double h = 25.4 * (frame.PixelHeight / frame.DpiY);

                        // check min rsolution
                        double minRsX = 0;
                        double minRsY = 0;
                        // Both refs start at zero and receive the target width and height, which
                        // ChangeSize then uses directly as pixel counts.
                        ImageHelper.CalculateResolution(w, h, ref minRsX, ref minRsY);
                        
                        // change bitmap size
                        BitmapSource bsp = ChangeSize(frame, minRsX, minRsY);
                        // Fax preparation runs on the resized bitmap, not on the original frame.
                        bsp = ImageHelper.PrepareForFax(bsp);
                                                
                        res.Add(bsp);

                        // only one frame for non tiff
                        if (!(decoder is TiffBitmapDecoder))
                            break;
                    }
                    Log.Write("ImageConverter.LoadAndConvert -- ok.");
                }
                else
                {
                    Log.Write("ImageConverter.LoadAndConvert -- unable to create decoder.");
                }
            }
            catch(Exception ex)
            {
                // Frames converted before the exception stay in the list, because res is still
                // returned after the catch.
                Log.Write("ImageConverter.Convert -- EXCEPTION:\n" + ex.ToString());
            }

            return res;
        }

        private static BitmapSource ChangeSize(BitmapSource bmp, double width, double height)
        {
            // Scaling is skipped when the size already matches. Otherwise each axis is scaled by
            // target divided by current: going from 2480 to 1728 pixels uses a factor of about
            // 0.697. The two axes can scale by different factors, which changes the aspect ratio.
            if (bmp.PixelWidth != width || bmp.PixelHeight != height)
            {
                TransformedBitmap res = new TransformedBitmap();
                // With the parameterless constructor, Source and Transform must be assigned
                // between BeginInit and EndInit for the TransformedBitmap to take them.
                res.BeginInit();
                res.Source = bmp;
                res.Transform = new ScaleTransform(
                    width / bmp.PixelWidth,
                    height / bmp.PixelHeight);
                res.EndInit();
                bmp = res;
            }

            return bmp;
        }
    }
}
