/*
 * Option enums for a CSV reader; ValueTrimmingOptions is a bit-flag set in which All is both bits,
 * value 3.
 */
using System;

namespace LumenWorks.Framework.IO.Csv
{
    public enum MissingFieldAction
    {
        ParseError,
        ReplaceByEmpty,
        ReplaceByNull
    }

    public enum ParseErrorAction
    {
        RaiseEvent,
        AdvanceToNextLine,
        ThrowException
    }

    [Flags]
    public enum ValueTrimmingOptions
    {
        None = 0,
        UnquotedOnly = 1,
        QuotedOnly = 2,
        All = UnquotedOnly | QuotedOnly
    }
}
