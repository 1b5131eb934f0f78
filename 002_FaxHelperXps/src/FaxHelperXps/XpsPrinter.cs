/*
 * Makes the XPS document printer the system default printer for the run and restores the previous
 * default afterward. Init checks that the XPS printer is installed, reads the current default
 * through the winspool GetDefaultPrinter call and keeps it in a static field, then sets the XPS
 * printer as default. Dispose sets the saved name back. Both methods log failures with the last
 * Win32 error and catch exceptions, and Init reports failure by returning false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;

namespace FaxHelperXps
{
    static class XpsPrinter
    {
        //=========================================================================
        public const string XPS_PRINTER_NAME = "Microsoft XPS Document Writer";

        //=========================================================================
        [DllImport("winspool.drv", CharSet = CharSet.Unicode)]
        private static extern bool GetDefaultPrinter(StringBuilder printer, ref uint size);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode)]
        private static extern bool SetDefaultPrinter(string printer);

        //=========================================================================
        public static bool Init()
        {
            try
            {
                Log.Write("XpsPrinter.Init -- initializing...");
                // Without the XPS printer there is nothing to switch to, so Init fails before
                // touching the system default.
                if (!IsXpsPrinterInstalled())
                {
                    Log.Write("XpsPrinter.Init -- ERROR xps printer isn't installed");
                    return false;
                }

                // get default printer for return back

                uint size = 1024;
                // The buffer holds 1024 characters, and size tells the API that capacity. If the
                // name is longer, the call fails rather than writing past the buffer.
                StringBuilder builder = new StringBuilder((int)size);
                if (!GetDefaultPrinter(builder, ref size))
                {
                    Log.Write("XpsPrinter.Init -- ERROR GetDefaultPrinter() failed! GLE: " + 
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // Saved before the switch so that Dispose can restore it.
                m_defaultPrinter = builder.ToString();
                Log.Write("XpsPrinter.Init -- default printer: '" + m_defaultPrinter + "'");

                // set default printer for xps conversion

                if (!SetDefaultPrinter(XPS_PRINTER_NAME))
                {
                    Log.Write("XpsPrinter.Init -- ERROR SetDefaultPrinter() failed! GLE: " +
                        Marshal.GetLastWin32Error());
                    return false;
                }

                Log.Write("XpsPrinter.Init -- ok");
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("XpsPrinter.Init -- EXCEPTION:\n" + ex.ToString());
            }
            return false;
        }
        public static void Dispose()
        {
            try
            {
                // Dispose restores whatever name Init saved, so it belongs after a successful
                // Init.
                Log.Write("XpsPrinter.Dispose -- disposing...");

                // reset default printer

                if (!SetDefaultPrinter(m_defaultPrinter))
                {
                    Log.Write("XpsPrinter.Dispose -- ERROR SetDefaultPrinter() failed! GLE: "
                        + Marshal.GetLastWin32Error());
                }

                Log.Write("XpsPrinter.Dispose -- ok");
            }
            catch (Exception ex)
            {
                Log.Write("XpsPrinter.Dispose -- EXCEPTION:\n" + ex.ToString());
            }
        }

        //=========================================================================
        static bool IsXpsPrinterInstalled()
        {
            // check installed printer

            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                // Names must match exactly, including case.
                if (printerName == XPS_PRINTER_NAME)
                    return true;
            }
            return false;
        }

        //=========================================================================
        static string m_defaultPrinter = "";
    }
}
