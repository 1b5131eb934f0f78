/*
 * Drives one run from command-line arguments to a multi-page fax TIFF. Parse collects the input
 * files and settings and pushes the page geometry into ImageHelper. Run converts document inputs
 * to XPS, reads their pages back as images, loads image inputs directly and saves every page as a
 * numbered temporary BMP. BitmapsToTiff then merges those BMPs, in the order they were saved, into
 * one LZW-compressed TIFF. The bitmap list and the temp-file counter are the state shared across
 * these steps, so Parse must succeed before Run, and the conversions must run before the merge.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Forms;

namespace FaxHelperXps
{
    class Task
    {
        /// <summary>
        /// Records the switch seen last; it decides what the following plain arguments are stored
        /// as.
        /// </summary>
        enum ECommand
        {
            None,
            InFile,
            OutFile,
            WorkDir,
            LogDir,
            Width,
            DpiX,
            DpiY,
            NRemXps,
            NRemBmp
        }

        /// <summary>
        /// Input paths in command-line order; each conversion step filters this list by extension.
        /// </summary>
        List<string> m_input = new List<string>(16);
        string m_output = "";
        string m_workdir = "";
        string m_logdir = "";
        /// <summary>
        /// Page width in pixels, equal to ImageHelper's default; Parse passes it to A4_P_WIDTH.
        /// </summary>
        double m_width = 1728.0;
        double m_dpix = 200;
        double m_dpiy = 200;
        bool m_remove_xps = true;
        bool m_remove_bitmaps = true;

        /// <summary>
        /// Shared by every GetTempFile call, so XPS and BMP temporaries draw from one increasing
        /// sequence for the whole run.
        /// </summary>
        int m_tempfile_counter = 0;
        /// <summary>
        /// First 8 characters of a new GUID, added to temp-file names so files from different runs
        /// in one work directory don't collide.
        /// </summary>
        string m_task_id = System.Guid.NewGuid().ToString().Substring(0, 8);

        /// <summary>
        /// Paths of the saved page bitmaps in save order, which becomes the page order of the TIFF.
        /// </summary>
        List<string> m_bitmaps = new List<string>(16);

        ECommand m_command = ECommand.None;

        /// <summary>
        /// Arguments are read as switches, each followed by its values, e.g. '-i a.doc b.png -o
        /// out.tiff' gives two inputs and one output. Returns false when no input is given, when
        /// any input file is missing, or when anything throws. By default the work directory is the
        /// application's startup folder and the output is &lt;first input name&gt;.tiff in it, so
        /// 'a.doc' gives 'a.tiff'.
        /// </summary>
        public bool Parse(string[] args)
        {
            try
            {
                for (int i = 0; i < args.Length; ++i)
                {
                    if (ParseCommand(args[i]))
                        continue;

                    ProcessTextParam(args[i]);
                }

                if (m_input.Count == 0)
                    return false;

                foreach (string in_file in m_input)
                {
                    if (!File.Exists(in_file))
                        return false;
                }

                if (m_workdir.Length == 0)
                    m_workdir = Application.StartupPath;

                if (m_output.Length == 0)
                    m_output = Path.Combine(m_workdir, Path.GetFileNameWithoutExtension(m_input[0]) + ".tiff");

                // DPI must be set before the width, because the A4_P_WIDTH setter is what derives
                // the page height from them.
                ImageHelper.A4_DPIX = m_dpix;
                ImageHelper.A4_DPIY = m_dpiy;
                ImageHelper.A4_P_WIDTH = m_width;

                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        // true - if command
        bool ParseCommand(string cmd)
        {
            // Matching is exact and case-sensitive. The two flag switches change their setting at
            // once and take no value; the other switches only choose where the next values go.
            switch (cmd)
            {
                case "-i":
                case "-infile":
                    m_command = ECommand.InFile;
                    return true;
                case "-o":
                case "-outfile":
                    m_command = ECommand.OutFile;
                    return true;
                case "-workdir":
                    m_command = ECommand.WorkDir;
                    return true;
                case "-logdir":
                    m_command = ECommand.LogDir;
                    return true;
                case "-width":
                    m_command = ECommand.Width;
                    return true;
                case "-dpix":
                    m_command = ECommand.DpiX;
                    return true;
                case "-dpiy":
                    m_command = ECommand.DpiY;
                    return true;
                case "-nremxps":
                    m_command = ECommand.NRemXps;
                    m_remove_xps = false;
                    return true;
                case "-nrembmp":
                    m_command = ECommand.NRemBmp;
                    m_remove_bitmaps = false;
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Values given before any switch, or after -nremxps or -nrembmp, match no case and are
        /// dropped. Only input files accumulate; every other setting keeps the last value given. A
        /// number that fails to parse stores 0, since TryParse writes 0 on failure.
        /// </summary>
        void ProcessTextParam(string param)
        {
            switch (m_command)
            {
                case ECommand.None:
                    return;
                case ECommand.InFile:
                    m_input.Add(param);        
                    return;
                case ECommand.OutFile:
                    m_output = param;
                    return;
                case ECommand.WorkDir:
                    m_workdir = param;
                    return;
                case ECommand.LogDir:
                    m_logdir = param;
                    return;
                case ECommand.Width:
                    double.TryParse(param, out m_width);
                    return;
                case ECommand.DpiX:
                    double.TryParse(param, out m_dpix);
                    return;
                case ECommand.DpiY:
                    double.TryParse(param, out m_dpiy);
                    return;
            }
        }

        /// <summary>
        /// The order of the steps sets the page order: all .doc/.docx inputs first, then .xls/.xlsx
        /// inputs, then image files. Each group keeps command-line order, however the types were
        /// mixed on the command line.
        /// </summary>
        public void Run()
        {
            if (m_logdir.Length > 0)
            {
                // A log file is created only when -logdir was given.
                Log.Create(m_logdir, "faxhlp_");
            }

            LogSettings();

            try
            {
                // A failure to create the work directory is logged but does not stop the run.
                if (!Directory.Exists(m_workdir))
                {
                    Directory.CreateDirectory(m_workdir);
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.Run -- EXCEPTION:\n" + ex.ToString());
            }

            try
            {
                // Nothing is converted if XpsPrinter cannot be initialised; the log is still
                // closed below.
                if (!XpsPrinter.Init())
                {
                    return;
                }

                ConvertWordFiles();
                ConvertExcelFiles();
                ConvertImageFiles();
                BitmapsToTiff();

                XpsPrinter.Dispose();
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.Run -- EXCEPTION:\n" + ex.ToString());
            }

            Log.Close();
        }

        /// <summary>
        /// Handles inputs ending in .doc or .docx, compared case-sensitively. Each one is converted
        /// to a temporary XPS file, and its pages are rendered one by one into temporary bitmaps.
        /// The XPS files are deleted afterwards unless -nremxps was given.
        /// </summary>
        void ConvertWordFiles()
        {
            try
            {
                List<string> word_list = new List<string>();
                string ext;
                foreach (string file in m_input)
                {
                    ext = Path.GetExtension(file);
                    if (ext == ".doc" || ext == ".docx")
                        word_list.Add(file);
                }

                if (word_list.Count == 0)
                    return;

                foreach (string file in word_list)
                {
                    string xps_file = ConvertWordToXps(file);
                    if (xps_file.Length > 0)
                    {
                        XpsConverter conv = new XpsConverter();
                        string file_to_open = "";
                        int start_tick = Environment.TickCount;
                        bool b_error = false;
                        // Open is retried every 500 ms until it succeeds or 10 seconds have
                        // passed; after that the copy fallback below is tried.
                        while (!conv.Open(xps_file))
                        {
                            int cur_tick = Environment.TickCount;
                            if (cur_tick - start_tick >= 10000)
                            {
                                b_error = true;
                                break;
                            }

                            System.Threading.Thread.Sleep(500);
                        }

                        if (b_error)
                        {
                            try
                            {
                                // Fallback: copy the XPS next to itself under a name with '.copy'
                                // added and open the copy instead. file_to_open remembers the copy
                                // so the cleanup below deletes it too.
                                string xps_file_dir = Path.GetDirectoryName(xps_file);
                                string xps_file_name = Path.GetFileNameWithoutExtension(xps_file) + ".copy";
                                string xps_file_ext = Path.GetExtension(xps_file);
                                string new_xpath_file = Path.Combine(xps_file_dir, xps_file_name + "." + xps_file_ext);

                                Log.Write("Task.ConvertWordFiles -- unable to open file, try copy to '" + new_xpath_file + "'");
                                File.Copy(xps_file, new_xpath_file, true);
                                Log.Write("Task.ConvertWordFiles -- ok");

                                file_to_open = new_xpath_file;
                                if (conv.Open(file_to_open))
                                    b_error = false;
                                else
                                    b_error = true;
                            }
                            catch (System.Exception ex)
                            {
                                Log.Write("Task.ConvertWordFiles -- EXCEPTION on file copying:\n" + ex.ToString());
                                b_error = true;
                            }
                        }
                        if (b_error)
                        {
                            Log.Write("Task.ConvertWordFiles -- ERROR unable to open '" + file_to_open + "'!");
                        }

                        if (!b_error)
                        {
                            BitmapSource bmp;
                            // ConvertNextPage returns one page per call and null after the last;
                            // each page becomes the next temporary bitmap.
                            while ((bmp = conv.ConvertNextPage()) != null)
                            {
                                SaveNextTempBitmap(bmp, file);
                            }
                        }

                        // The converter is closed before its files are deleted below.
                        conv.Close();

                        if (m_remove_xps)
                        {
                            try
                            {
                                File.Delete(xps_file);
                                if (file_to_open.Length > 0)
                                    File.Delete(file_to_open);
                            }
                            catch (System.Exception ex)
                            {
                                Log.Write("Task.ConvertWordFiles -- EXCEPTION on deleting files:\n" + ex.ToString());
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.ConvertWordFiles -- EXCEPTION:\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Same flow as ConvertWordFiles for .xls and .xlsx inputs, with a 5-second limit on the
        /// open retries.
        /// </summary>
        void ConvertExcelFiles()
        {
            try
            {
                List<string> excel_list = new List<string>();
                string ext;
                foreach (string file in m_input)
                {
                    ext = Path.GetExtension(file);
                    if (ext == ".xls" || ext == ".xlsx")
                        excel_list.Add(file);
                }

                if (excel_list.Count == 0)
                    return;

                foreach (string file in excel_list)
                {
                    string xps_file = ConvertExcelToXps(file);
                    if (xps_file.Length > 0)
                    {
                        XpsConverter conv = new XpsConverter();
                        string file_to_open = "";
                        int start_tick = Environment.TickCount;
                        bool b_error = false;
                        while (!conv.Open(xps_file))
                        {
                            int cur_tick = Environment.TickCount;
                            if (cur_tick - start_tick >= 5000)
                            {
                                b_error = true;
                                break;
                            }
                            
                            System.Threading.Thread.Sleep(500);
                        }

                        if (b_error)
                        {
                            try
                            {
                                string xps_file_dir = Path.GetDirectoryName(xps_file);
                                string xps_file_name = Path.GetFileNameWithoutExtension(xps_file) + ".copy";
                                string xps_file_ext = Path.GetExtension(xps_file);
                                string new_xpath_file = Path.Combine(xps_file_dir, xps_file_name + "." + xps_file_ext);

                                Log.Write("Task.ConvertExcelFiles -- unable to open file, try copy to '" + new_xpath_file + "'");
                                File.Copy(xps_file, new_xpath_file, true);
                                Log.Write("Task.ConvertExcelFiles -- ok");

                                file_to_open = new_xpath_file;
                                if (conv.Open(file_to_open))
                                    b_error = false;
                                else
                                    b_error = true;
                            }
                            catch (System.Exception ex)
                            {
                                Log.Write("Task.ConvertExcelFiles -- EXCEPTION on file copying:\n" + ex.ToString());
                                b_error = true;
                            }
                        }
                        if (b_error)
                        {
                            Log.Write("Task.ConvertExcelFiles -- ERROR unable to open '" + file_to_open + "'!");
                        }

                        // Pages are read until ConvertNextPage returns null.
                        BitmapSource bmp;
                        while ((bmp = conv.ConvertNextPage()) != null)
                        {
                            SaveNextTempBitmap(bmp, file);
                        }

                        conv.Close();

                        if (m_remove_xps)
                        {
                            try
                            {
                                File.Delete(xps_file);                                
                                if (file_to_open.Length > 0)
                                    File.Delete(file_to_open);
                            }
                            catch (System.Exception ex)
                            {
                                Log.Write("Task.ConvertExcelFiles -- EXCEPTION on deleting files:\n" + ex.ToString());
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.ConvertExcelFiles -- EXCEPTION:\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Image inputs skip XPS. Extensions are compared in lower case, so .JPG is accepted. Every
        /// bitmap that ImageConverter.LoadAndConvert returns is saved as its own temporary page. An
        /// empty result is logged, and that file adds no pages.
        /// </summary>
        void ConvertImageFiles()
        {
            try
            {
                List<string> image_list = new List<string>();
                string ext;
                foreach (string file in m_input)
                {
                    ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext == ".bmp")
                        image_list.Add(file);
                    else if (ext == ".jpg" || ext == ".jpeg")
                        image_list.Add(file);
                    else if (ext == ".tif" || ext == ".tiff")
                        image_list.Add(file);
                    else if (ext == ".png")
                        image_list.Add(file);
                    else if (ext == ".gif")
                        image_list.Add(file);
                }

                if (image_list.Count == 0)
                    return;

                List<BitmapSource> bmps;
                foreach (string file in image_list)
                {
                    bmps = ImageConverter.LoadAndConvert(file);
                    if (bmps.Count == 0)
                        Log.Write("Task.ConvertImageFiles -- ERROR file '" + file + "' not converted!");
                    else
                    {
                        foreach (BitmapSource bmp in bmps)
                        {
                            SaveNextTempBitmap(bmp, file);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.ConvertImageFiles -- EXCEPTION:\n" + ex.ToString());
            }
        } 

        /// <summary>
        /// Builds the multi-page TIFF with GDI+. The first bitmap is saved with the MultiFrame
        /// flag, each later one is appended with SaveAdd and FrameDimensionPage, and a final
        /// SaveAdd with Flush completes the file. The first-page bitmap must therefore stay alive
        /// until the flush, and it is disposed only in the finally block. With a single bitmap, the
        /// save and the flush happen in the same iteration.
        /// </summary>
        void BitmapsToTiff()
        {
            if (m_bitmaps.Count == 0)
                return;

            System.Drawing.Bitmap bitmap = null;
            try
            {
                // An existing output is removed first, with read-only attributes cleared so Delete
                // can succeed.
                if (File.Exists(m_output))
                {
                    File.SetAttributes(m_output, FileAttributes.Normal);
                    File.Delete(m_output);
                }

                // The TIFF encoder is found by its MIME type; without it nothing is written.
                System.Drawing.Imaging.ImageCodecInfo[] info = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                if (info == null || info.Length == 0)
                {
                    Log.Write("Task.BitmapsToTiff -- unable to get encoders!");
                    return;
                }

                System.Drawing.Imaging.ImageCodecInfo info_tiff = null;
                foreach (System.Drawing.Imaging.ImageCodecInfo ii in info)
                {
                    if (ii.MimeType.Equals("image/tiff"))
                    {
                        info_tiff = ii;
                        break;
                    }
                }
                if (info_tiff == null)
                {
                    Log.Write("Task.BitmapsToTiff -- unable to get tiff codec info!");
                    return;
                }

                int i = 0;
                long tiff_compression = (long)System.Drawing.Imaging.EncoderValue.CompressionLZW;
                System.Drawing.Bitmap cur_bmp;
                System.Drawing.Imaging.EncoderParameters ep;
                System.Drawing.Bitmap tmp_bmp;
                System.Drawing.Imaging.EncoderParameters ep2;
                System.Drawing.Imaging.EncoderParameters ep3;
                foreach (string file in m_bitmaps)
                {
                    Log.Write("Task.BitmapsToTiff -- opening bitmap '" + file + "' ...");
                    // Image.FromFile keeps the file locked until the image is disposed. Each page
                    // is therefore copied into a fresh bitmap, and the loaded one is disposed at
                    // the end of the iteration, so the temporary BMPs can be deleted afterwards.
                    cur_bmp = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(file);
                    try
                    {
                        Log.Write("Task.BitmapsToTiff -- ok.");

                        if (i == 0)
                        {
                            Log.Write("Task.BitmapsToTiff -- saving to tiff '" + m_output + "' ...");
                            bitmap = CopyBitmap(cur_bmp);
                            // Stamps the resolution from the command line (200 x 200 by default)
                            // into the page so the TIFF records it.
                            bitmap.SetResolution((float)m_dpix, (float)m_dpiy);
                            ep = new System.Drawing.Imaging.EncoderParameters(2);
                            ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Compression, tiff_compression);
                            ep.Param[1] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.MultiFrame);
                            bitmap.Save(m_output, info_tiff, ep);
                            Log.Write("Task.BitmapsToTiff -- ok.");
                        }
                        else
                        {
                            Log.Write("Task.BitmapsToTiff -- adding to tiff...");
                            tmp_bmp = CopyBitmap(cur_bmp);
                            try
                            {
                                tmp_bmp.SetResolution((float)m_dpix, (float)m_dpiy);
                                ep2 = new System.Drawing.Imaging.EncoderParameters(2);
                                ep2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Compression, tiff_compression);
                                ep2.Param[1] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.FrameDimensionPage);
                                bitmap.SaveAdd(tmp_bmp, ep2);
                            }
                            finally
                            {
                                if (tmp_bmp != null)
                                    tmp_bmp.Dispose();
                            }
                            Log.Write("Task.BitmapsToTiff -- ok.");
                        }

                        // This is also true in the first iteration when there is only one bitmap.
                        if (i == m_bitmaps.Count - 1) //last one
                        {
                            Log.Write("Task.BitmapsToTiff -- flushing tiff...");
                            ep3 = new System.Drawing.Imaging.EncoderParameters(2);
                            ep3.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Compression, tiff_compression);
                            ep3.Param[1] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.Flush);
                            bitmap.SaveAdd(ep3);
                            Log.Write("Task.BitmapsToTiff -- ok.");
                        }
                    }
                    finally
                    {
                        if (cur_bmp != null)
                        {
                            cur_bmp.Dispose();
                        }
                    }

                    ++i;
                }

                // Temporary bitmaps are removed only when every page was written; an exception
                // above skips this and leaves them in the work directory.
                if (m_remove_bitmaps)
                {
                    foreach (string file in m_bitmaps)
                    {
                        File.Delete(file);
                    }
                }

                // Emptying the list makes a later call return at once.
                m_bitmaps.Clear();
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.BitmapsToTiff -- EXCEPTION:\n" + ex.ToString());
            }
            finally
            {
                if (bitmap != null)
                {                    
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a fresh converter for each file, writes the XPS to a new temp path and returns
        /// that path. It returns an empty string on any failure, which callers test with Length.
        /// The converter is disposed in finally whenever it was created.
        /// </summary>
        string ConvertWordToXps(string docFile)
        {
            WordConverter conv = null;
            string ret = "";
            try
            {
                conv = new WordConverter();
                if (!conv.Init())
                {
                    Log.Write("Task.ConvertWordToXps -- ERROR unable to initialize WordConverter!");
                    return "";
                }

                string xpsfile = GetTempFile(docFile, "xps");
                // Removes a file already at the target path, clearing read-only attributes first.
                if (File.Exists(xpsfile))
                {
                    File.SetAttributes(xpsfile, FileAttributes.Normal);
                    File.Delete(xpsfile);
                }
                if (conv.ConvertToXps(docFile, xpsfile))
                {
                    ret = xpsfile;
                }
                else
                {
                    Log.Write("Task.ConvertWordToXps -- ERROR file '" + docFile + "' not converted to xps!");
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.ConvertWordToXps -- EXCEPTION:\n" + ex.ToString());
            }
            finally
            {
                if (conv != null)
                {
                    conv.Dispose();
                    conv = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Spreadsheet counterpart of ConvertWordToXps with the same contract: the temp XPS path on
        /// success, an empty string otherwise.
        /// </summary>
        string ConvertExcelToXps(string xlsFile)
        {
            ExcelConverter conv = null;
            string ret = "";
            try
            {
                conv = new ExcelConverter();
                if (!conv.Init())
                {
                    Log.Write("Task.ConvertExcelToXps -- ERROR unable to initialize WordConverter!");
                    return "";
                }

                string xpsfile = GetTempFile(xlsFile, "xps");
                if (File.Exists(xpsfile))
                {
                    File.SetAttributes(xpsfile, FileAttributes.Normal);
                    File.Delete(xpsfile);
                }
                if (conv.ConvertToXps(xlsFile, xpsfile))
                {
                    ret = xpsfile;
                }
                else
                {
                    Log.Write("Task.ConvertExcelToXps -- ERROR file '" + xlsFile + "' not converted to xps!");
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("Task.ConvertExcelToXps -- EXCEPTION:\n" + ex.ToString());
            }
            finally
            {
                if (conv != null)
                {
                    conv.Dispose();
                    conv = null;
                }
            }
            return ret;            
        }

        /// <summary>
        /// Only bitmaps whose save reported success are added to m_bitmaps, so BitmapsToTiff opens
        /// only those. A temp name is still used up, and the counter advanced, when the save fails.
        /// </summary>
        void SaveNextTempBitmap(BitmapSource bmp, string originalFile)
        {
            string outfile = GetTempFile(originalFile, "bmp");
            if (ImageHelper.SaveAsBmp(bmp, outfile))
            {
                m_bitmaps.Add(outfile);
            }
            else
            {
                Log.Write("Task.ConvertImageFiles -- ERROR unable write to file '" + outfile + "'!");
            }
        }

        /// <summary>
        /// Joins the four-digit counter, task id, original file name and extension with dots,
        /// inside the work directory. For example, counter 3 with report.docx and 'bmp' gives
        /// '0003.&lt;id&gt;.report.docx.bmp'. The counter is read before being incremented, so the
        /// first name uses 0000.
        /// </summary>
        string GetTempFile(string input_file, string extension)
        {
            string tmpfile = m_tempfile_counter.ToString("D4") + "." + m_task_id + "." + Path.GetFileName(input_file) + "." + extension;
            m_tempfile_counter++;
            tmpfile = Path.Combine(m_workdir, tmpfile);
            return tmpfile;
        }

        /// <summary>
        /// Copies the pixel data byte by byte into a new bitmap of the same size and pixel format,
        /// so the result no longer depends on the source or its file. Both bitmaps share width and
        /// format, so Height * Stride bytes covers every row of either one.
        /// </summary>
        System.Drawing.Bitmap CopyBitmap(System.Drawing.Bitmap bmpSrc)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bmpSrc.Width, bmpSrc.Height, bmpSrc.PixelFormat);
            System.Drawing.Imaging.BitmapData bmd1 = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
            System.Drawing.Imaging.BitmapData bmd2 = bmpSrc.LockBits(new System.Drawing.Rectangle(0, 0, bmpSrc.Width, bmpSrc.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmpSrc.PixelFormat);

            System.IntPtr ptr1 = bmd1.Scan0;
            System.IntPtr ptr2 = bmd2.Scan0;

            int n = bmd2.Height * bmd2.Stride;
            for (int i = 0; i < n; ++i)
            {
                byte b = System.Runtime.InteropServices.Marshal.ReadByte(ptr2, i);
                System.Runtime.InteropServices.Marshal.WriteByte(ptr1, i, b);
            }

            bitmap.UnlockBits(bmd1);
            bmpSrc.UnlockBits(bmd2);
            return bitmap;
        }

        /// <summary>
        /// Writes the parsed settings to the log at the start of Run, after the log file is
        /// created.
        /// </summary>
        void LogSettings()
        {
            Log.Write("Version -- 1.0.4.0 (13.10.2011)");
            Log.Write("Input files count: " + m_input.Count);
            foreach (string s in m_input)
            {
                Log.Write(s);
            }
            Log.Write("Output file: " + m_output);
            Log.Write("Work directory: " + m_workdir);
            Log.Write("Width: " + m_width);
            Log.Write("DpiX: " + m_dpix);
            Log.Write("DpiY: " + m_dpiy);
            Log.Write("Remove XPS: " + m_remove_xps);
            Log.Write("Remove BMP: " + m_remove_bitmaps);
        }
    }
}
