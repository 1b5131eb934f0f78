/*
 * Entry point that parses the command line into a Task and runs it, returning 1 for invalid
 * arguments and 0 otherwise.
 */
using System;
using System.Windows;
using System.Printing;
using System.Printing.IndexedProperties;

namespace FaxHelperXps
{
    class Program
    {
        private const int ERROR_INVALID_PARAMS = 1;

        /// <summary>
        /// WPF rendering and Office COM interop, both used by the converters, need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Task task = new Task();
            if(!task.Parse(args))
            {
                return ERROR_INVALID_PARAMS;
            }

            task.Run();
            return 0;
        }
    }
}
