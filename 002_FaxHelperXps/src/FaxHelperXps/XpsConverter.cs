/*
 * Renders the pages of an XPS document one at a time into bitmaps prepared for faxing. Open loads
 * the document and its fixed document sequence. ConvertNextPage then walks the sequence's
 * paginator using a page counter, which ResetPages sets back to zero. Close releases the document.
 * For each page, the size is turned into millimetres, ImageHelper.CalculateResolution gives the
 * pixel dimensions, the page visual is rendered at the matching DPI, and ImageHelper.PrepareForFax
 * finishes the bitmap.
 */
using System;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;

namespace FaxHelperXps
{
    class XpsConverter
    {
        //===========================================================================
        // 1 inch = 96 device independent pixels
        // pixels per millimeter
        private const double MAGIC_NUM = 3.78;

        //===========================================================================
        XpsDocument m_document;
        FixedDocumentSequence m_docseq;
        int m_current_page;

        //===========================================================================
        public XpsConverter()
        {
        }

        //===========================================================================
        public bool Open(string xpsFile)
        {
            bool res = false;
            try
            {
                // Only one document is held at a time, so a second Open returns false.
                if (m_document != null)
                    return false;

                // open
                Log.Write("XpsConverter.Open -- opening file '" + xpsFile + "' ...");
                m_document = new XpsDocument(xpsFile, FileAccess.Read);
                // The sequence supplies the paginator that ConvertNextPage steps through.
                m_docseq = m_document.GetFixedDocumentSequence();
                Log.Write("XpsConverter.Open -- ok.");

                res = true;
            }
            catch (Exception ex)
            {
                Log.Write("XpsConverter.Open -- EXCEPTION:\n" + ex.ToString());
            }

            return res;
        }

        //===========================================================================
        public void Close()
        {
            if (m_document == null)
                return;

            try
            {
                Log.Write("XpsConverter.Close -- closing...");
                m_docseq = null;
                m_document.Close();
                Log.Write("XpsConverter.Close -- ok.");
            }
            catch (Exception ex)
            {
                Log.Write("XpsConverter.Close -- EXCEPTION:\n" + ex.ToString());
            }
        }

        //===========================================================================
        public void ResetPages()
        {
            m_current_page = 0;
        }
        public BitmapSource ConvertNextPage()
        {
            if ((m_document == null) || (m_docseq == null))
                return null;

            // Null is returned both for an unopened document and past the last page, so callers
            // can loop until they get null.
            if (m_current_page >= m_docseq.DocumentPaginator.PageCount)
                return null;

            BitmapSource res = null;
            try
            {
                DocumentPaginator pg = m_docseq.DocumentPaginator;
                // The counter advances when the page is fetched, before rendering. A page that
                // throws is therefore not retried, and the call returns null for it.
                using (DocumentPage page = pg.GetPage(m_current_page++))
                {
                    Log.Write("XpsConverter.ConvertNextPage -- converting page " + (m_current_page - 1) + " to bitmap...");
                    res = DocumentToImage(page);
                    Log.Write("XpsConverter.ConvertNextPage -- ok.");

                    Log.Write("XpsConverter.ConvertNextPage -- preparing bitmap for fax...");
                    res = ImageHelper.PrepareForFax(res);
                    Log.Write("XpsConverter.ConvertNextPage -- ok.");
                }
            }
            catch (Exception ex)
            {
                Log.Write("XpsConverter.ConvertNextPage -- EXCEPTION:\n" + ex.ToString());
            }

            return res;
        }

        private BitmapSource DocumentToImage(DocumentPage docPage)
        {
            // document size in millimeters
            double wPt = Math.Round(docPage.Size.Width / MAGIC_NUM);
            // Page sizes are in device-independent pixels, 96 per inch, so dividing by 3.78 gives
            // millimetres. An A4 page of about 793.7 by 1122.5 gives 209.97 and 296.96, which
            // round to 210 by 297.
            double hPt = Math.Round(docPage.Size.Height / MAGIC_NUM);

            // calculate min resolution
            double minRsX = 0;
            double minRsY = 0;
            // The refs receive the target pixel width and height, which later become the bitmap's
            // pixel size.
            ImageHelper.CalculateResolution(wPt, hPt, ref minRsX, ref minRsY);

            // convert width and height from millimeters to inches
            double wInch = wPt / 25.4;
            double hInch = hPt / 25.4;

            // calculate image pixel size
            double w = minRsX / wInch;
            // Pixel count divided by inches gives the DPI at which the page fills exactly that
            // many pixels. For example, 1728 pixels across 210 mm (8.27 inches) renders at about
            // 209 DPI.
            double h = minRsY / hInch;

            // rener docPage to RenderTargetBitmap
            RenderTargetBitmap resultBmp = new RenderTargetBitmap(
                (int)Math.Round(minRsX),
                (int)Math.Round(minRsY),
                w, h,
                PixelFormats.Default
            );
            // The visual is drawn at the computed DPI, so the whole page maps onto the target
            // pixel grid.
            resultBmp.Render(docPage.Visual);

            return resultBmp;
        }
    }
}
