/*
 * Holds the program's version string and a date as constants.
 */
using System;

namespace FaxHelperXps
{
    static class Version
    {
        public const string Value = "1.0.4.0";
        public const string Date = "13.10.2011";
    }
}
