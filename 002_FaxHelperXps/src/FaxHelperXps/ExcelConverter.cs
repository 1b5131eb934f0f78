/*
 * Drives a hidden Excel instance through Office COM interop to turn a spreadsheet into an XPS file
 * by printing it to the XPS printer. Init must succeed before ConvertToXps runs. ConvertToXps
 * opens the workbook, prints it to the target path and closes it without saving. Dispose quits
 * Excel and clears the shared instance, so a later Init starts a fresh one. Each method logs its
 * progress and catches exceptions, reporting failure through a false result or the log instead of
 * throwing.
 */
using System;
using System.Windows.Xps.Packaging;
using Microsoft.Office.Interop.Excel;
using System.Windows;
using System.Printing;
using System.Windows.Xps;
using System.Reflection;
using System.Security.Principal;

namespace FaxHelperXps
{
    class ExcelConverter
    {
        //==========================================================================================
        private Microsoft.Office.Interop.Excel.Application m_excel;

        //==========================================================================================
        public ExcelConverter()
        {
        }

        //==========================================================================================
        public bool Init()
        {
            bool res = false;
            try
            {
                // Calling Init again while Excel is running keeps the same instance and still
                // returns true.
                if (m_excel == null)
                {
                    Log.Write("ExcelConverter.Init -- initializing...");
                    m_excel = new Microsoft.Office.Interop.Excel.Application();
                    // The Excel window stays hidden, so conversions run without showing anything
                    // on screen.
                    m_excel.Visible = false;
                    Log.Write("ExcelConverter.Init -- ok.");
                    
                }
                res = true;
            }
            catch (Exception ex)
            {
                Log.Write("ExcelConverter.Init -- EXCEPTION:\n" + ex.ToString());
            }

            return res;
        }
        public void Dispose()
        {
            try
            {
                if (m_excel != null)
                {
                    Log.Write("ExcelConverter.Dispose -- disposing...");
                    // Quit closes the Excel application. The field is then cleared, so
                    // ConvertToXps reports failure until Init runs again.
                    m_excel.Quit();
                    m_excel = null;
                    Log.Write("ExcelConverter.Dispose -- ok.");
                }
            }
            catch (Exception ex)
            {
                Log.Write("ExcelConverter.Init -- EXCEPTION:\n" + ex.ToString());
            }
        }

        public bool ConvertToXps(string docFile, string xpsFile)
        {
            try
            {
                // Without a running Excel instance the conversion stops here and returns false.
                if (m_excel == null)
                {
                    Log.Write("ExcelConverter.ConvertToXps -- ERROR word not initialized!");
                    return false;
                }

                Log.Write("ExcelConverter.ConvertToXps -- opening '" + docFile + "' ...");
                // Only the path is given. The other fourteen optional Open parameters are passed
                // as Missing, so Excel applies its own defaults.
                Workbook book = m_excel.Workbooks.Open(
                    docFile,
                    Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                Log.Write("WordConverter.ConvertToXps -- ok");

                Log.Write("ExcelConverter.ConvertToXps -- printing  to '" + xpsFile + "' ...");
                object from = Type.Missing;
                object to = Type.Missing;
                object copies = Type.Missing;
                object collate = Type.Missing;
                object printer = XpsPrinter.XPS_PRINTER_NAME;
                object inFile = true;
                object outFile = Type.Missing;
                // Only the fifth, sixth and eighth positions carry real values: the XPS printer
                // name, true for printing to a file, and the target path. The rest stay missing,
                // so Excel uses its defaults.
                book.PrintOut(from, to, copies, collate, printer, inFile, outFile, xpsFile);

                // The first argument, false, discards changes, so the conversion does not save the
                // source workbook.
                book.Close(false, "", false);
                Log.Write("ExcelConverter.ConvertToXps -- ok.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("ExcelConverter.ConvertToXps -- EXCEPTION:\n" + ex.ToString());
            }
            return false;
        }
    }
}
