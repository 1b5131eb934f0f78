/*
 * Produces syntax-highlighting data for one text buffer. On first construction it merges six
 * static keyword groups into one sorted array, with a parallel array of color codes.
 * SelectKeywords then walks the text once, looks each word up in that array by binary search, and
 * emits colored spans for keywords, operators, quoted strings and bracketed sections. The same
 * pass records where each CR LF pair starts, and both lists go into one CMultilineSettings object
 * that every scan overwrites and returns. LineOfCaret reads those line breaks, so it depends on
 * SelectKeywords having run first, and UpdateKeywords reruns the full scan whenever the text
 * changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using static lanvaria.UI.Classes.CStatic;

namespace lanvaria.UI
{
    public class LanvariaKeywords : IKeywords
    {
        /// <summary>
        /// Indexed by color code minus one, so the codes 1, 2 and 3 stored in Colors select Blue,
        /// Fuchsia and Maroon.
        /// </summary>
        static Color[] ColorTable =
            new Color[]
            {
                Color.Blue,
                Color.Fuchsia,
                Color.Maroon
            };

        /// <summary>
        /// The constructor gives this group color code 1, as it does keywords2 and keywords3. Every
        /// entry in all six groups is lowercase, which the case-folding Compare needs because it
        /// lowers only the text side.
        /// </summary>
        static string[] keywords1 = new string[]
                {
                    "abc",
                    "ceil",
                    "floor",
                    "cos",
                    "exp",
                    "lg",
                    "ln",
                    "log",
                    "max",
                    "min",
                    "random",
                    "round",
                    "sin",
                    "sqr",
                    "sqrt",
                    "tan"
                };

        static string[] keywords2 = new string[]
                {
                    "indexof",
                    "len",
                    "lower",
                    "newid",
                    "regexreplace",
                    "regreplace",
                    "remove",
                    "replace",
                    "substr",
                    "substring",
                    "trim",
                    "trimend",
                    "trimstart",
		            "scriptfunc",
                    "upper"
                };

        static string[] keywords3 = new string[]
                {
                    "date",
                    "datetime",
                    "day",
                    "dayofweek",
                    "dayofyear",
                    "hour",
                    "millisecond",
                    "minute",
                    "month",
                    "now",
                    "second",
                    "year",
                    "datediff",
                    "dateformat",
                    "nowtick",
                    "tickcount",
                    "tick"
                };

        /// <summary>
        /// The constructor gives this group color code 2 (Fuchsia).
        /// </summary>
        static string[] keywords4 = new string[]
                {
                    "char",
                    "dechex",
                    "eval",
                    "guidtoint",
                    "hexdec",
                    "if",
                    "num",
                    "numval",
                    "str",
                    "md5",
                    "md5utf8",
                    "strhex",
                    "hexstr",
                    "translit",
                    "base64encode",
                    "base64decode",
                    "base64encodeutf8",
                    "base64decodeutf8",
                    "urlencode",
                    "urldecode",
                    "urlencodeutf8",
                    "urldecodeutf8",
                    "jsonescape"
                };

        /// <summary>
        /// The constructor gives keywords5 and keywords6 color code 3 (Maroon).
        /// </summary>
        static string[] keywords5 = new string[]
                {
                    "tab",
                    "endline",
                    "quot",
                    "dblquot"
                };

        /// <summary>
        /// The entry "day" also appears in keywords3, and the constructor keeps both copies in the
        /// sorted array. Which code a lookup returns therefore depends on which copy the binary
        /// search lands on.
        /// </summary>
        static string[] keywords6 = new string[]
                {
                    "e",
                    "fi",
                    "pi",
                    "ms",
                    "ss",
                    "s",
                    "mi",
                    "n",
                    "hh", 
                    "day", "dd", "d", 
                    "dy", "y",
                    "weekday", "dw", 
                    "week", "wk", "ww", 
                    "mm", "m", 
                    "quarter", "qq", "q", 
                    "yy", "yyyy"
                };

        /// <summary>
        /// Shared by all instances. They hold the sorted keywords and their color codes at the same
        /// positions, and stay null until the first constructor call fills them.
        /// </summary>
        static string[] KWords = null;
        static byte[]   Colors = null;

        /// <summary>
        /// Reused for every scan: SelectKeywords overwrites its Lights and CRLFs and returns this
        /// same object, so a caller holding an earlier result sees it change.
        /// </summary>
        CMultilineSettings settings = new CMultilineSettings();

        /// <summary>
        /// Builds the shared tables only on the first instance created; later instances reuse them.
        /// </summary>
        public LanvariaKeywords()
        {
            if (KWords == null)
            {
                // Concatenates the groups into keywords, with a parallel colors array, writing
                // each group's code over its slice and advancing i by that group's length.
                string[] keywords = new string[keywords1.Length + keywords2.Length + keywords3.Length + keywords4.Length + keywords5.Length + keywords6.Length];
                byte[] colors = new byte[keywords.Length];

                int i = 0;

                string[] kw = keywords1;
                kw.CopyTo(keywords, i);

                for (int j = 0; j < kw.Length; j++)
                    colors[i + j] = 1;

                i += kw.Length;

                kw = keywords2;
                kw.CopyTo(keywords, i);

                for (int j = 0; j < kw.Length; j++)
                    colors[i + j] = 1;

                i += kw.Length;

                kw = keywords3;
                kw.CopyTo(keywords, i);

                for (int j = 0; j < kw.Length; j++)
                    colors[i + j] = 1;

                i += kw.Length;

                kw = keywords4;
                kw.CopyTo(keywords, i);

                for (int j = 0; j < kw.Length; j++)
                    colors[i + j] = 2;

                i += kw.Length;

                kw = keywords5;
                kw.CopyTo(keywords, i);

                for (int j = 0; j < kw.Length; j++)
                    colors[i + j] = 3;

                i += kw.Length;

                kw = keywords6;
                kw.CopyTo(keywords, i);

                for (int j = 0; j < kw.Length; j++)
                    colors[i + j] = 3;

                i += kw.Length;

                // Sorts by insertion: for each keyword, a binary search over the already sorted
                // kwords finds the first entry not less than it. The keyword and its code are
                // inserted there together, so the two lists stay aligned.
                ArrayList kwords = new ArrayList();
                ArrayList colo = new ArrayList();

                string str;

                int index;
                int iMin, iMax;

                for (i = 0; i < keywords.Length; i++)
                {
                    str = keywords[i];

                    // The window (iMin, iMax) starts as the whole list, with the probe on its last
                    // entry; for i = 0 the window already has width 1, so the first keyword goes
                    // in at 0. Example: inserting "cos" into ["abc", "ceil", "floor"] probes
                    // "floor" (iMax = 2), then "abc" (iMin = 0), then "ceil" (iMin = 1), and
                    // inserts at 2.
                    iMin = -1;
                    iMax = i;
                    index = iMax - 1;

                    while (iMax - iMin > 1)
                    {

                        // An equal entry moves iMax down, so a repeated word is inserted ahead of
                        // the copy already present.
                        if (Compare((string)kwords[index], str) < 0)
                            iMin = index;
                        else
                            iMax = index;

                        index = (iMax + iMin) / 2;
                    }

                    kwords.Insert(iMax, str);
                    colo.Insert(iMax, colors[i]);
                }


                KWords = (string[])kwords.ToArray(typeof(string));
                Colors = (byte[])colo.ToArray(typeof(byte));
            }
        }

        /// <summary>
        /// Ordinal comparison by UTF-16 code unit, and this is the order KWords is sorted in. When
        /// one string is a prefix of the other, the shorter sorts first, e.g. "day" before
        /// "dayofweek".
        /// </summary>
        private static int Compare(string str1, string str2)
        {

            int c1, c2;
            int len = Math.Min(str1.Length, str2.Length);

            for (int i = 0; i < len; i++)
            {
                c1 = str1[i];
                c2 = str2[i];

                if (c1 < c2)
                    return -1;

                else if (c1 > c2)
                    return 1;
            }

            if (str1.Length == str2.Length)
                return 0;

            else if (str1.Length < str2.Length)
                return -1;

            else
                return 1;
        }

        /// <summary>
        /// Compares count characters of str1, starting at index, against str2, folding only ASCII A
        /// to Z in the slice to lowercase, so "SIN" in the text matches "sin". The final length
        /// check makes a slice that is a proper prefix of str2 sort first, matching the other
        /// overload's ordering, which the lookup's binary search relies on.
        /// </summary>
        private static int Compare(string str1, int index, int count, string str2)
        {
            int i, c1, c2;
            int len = Math.Min(count, str2.Length);

            for (i = 0; i < len; i++)
            {
                c1 = str1[i + index];
                if (c1 >= 65 && c1 <= 90)
                    c1 = 32 + c1;

                c2 = str2[i];

                if (c1 < c2)
                    return -1;

                else if (c1 > c2)
                    return 1;
            }

            if (count == str2.Length)
                return 0;

            else if (count < str2.Length)
                return -1;

            else
                return 1;
        }

        /// <summary>
        /// Returns the zero-based line of caretPos by binary search over settings.CRLFs, where each
        /// line starts two characters after a recorded '\r'. Example: for "ab\r\ncd", CRLFs is [2,
        /// -1], so caret 4 gives 1 and caret 3 gives 0. The search never reads the final -1 entry,
        /// and SelectKeywords must already have filled settings.CRLFs.
        /// </summary>
        private int LineOfCaret(int caretPos)
        {
            int index = 0;
            int find = settings.CRLFs.Length;
            int mid;

            while (find - index > 1)
            {
                mid = (find + index) / 2;

                if (caretPos >= settings.CRLFs[mid - 1] + 2)
                    index = mid;

                else
                    find = mid;
            }

            return index;
        }

        /// <summary>
        /// Makes one left-to-right pass. Runs of ASCII letters and char.IsDigit digits form a word,
        /// and any other character ends the pending word, is checked for CR LF, and may then open
        /// an operator, string or bracket span. Lights are appended in increasing Index order and
        /// do not overlap.
        /// </summary>
        public CMultilineSettings SelectKeywords(string text, bool rntoo)
        {
            int ticks = Environment.TickCount;

            ArrayList crlfs = new ArrayList();
            ArrayList lights = new ArrayList();

            int start = -1;

            int len = text.Length;

            int iMin, iMax, mid;
            bool find;


            char c;
            for (int i = 0; i < len; i++)
            {
                c = text[i];

                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || char.IsDigit(c))
                {
                    if (start == -1)
                        start = i;
                }

                else
                {
                    // The pending word spans start to i - 1; it is looked up in KWords with the
                    // folding Compare, and a match gets the color its group code selects. Example:
                    // in "SQRT(x)" the '(' ends "SQRT", which matches "sqrt" with code 1 and is
                    // colored Blue, and then the '(' gets its own Gray light.
                    if (start != -1)
                    {
                        iMin = -1;
                        iMax = KWords.Length;

                        find = false;

                        // The do-while probes at least once; cm > 0 means the text word sorts
                        // after KWords[mid].
                        do
                        {
                            mid = (iMax + iMin) / 2;

                            int cm = Compare(text, start, i - start, KWords[mid]);

                            if (cm > 0)
                                iMin = mid;

                            else if (cm < 0)
                                iMax = mid;

                            else
                            {
                                find = true;
                                break;
                            }

                        } while (iMax - iMin > 1);

                        if (find != false)
                        {
                            StrMeasure.CLight light = new StrMeasure.CLight();
                            light.Index = start;
                            light.Count = i - start;
                            light.Color = ColorTable[Colors[mid] - 1];
                            lights.Add(light);
                        }
                    }

                    // Only a '\n' right after '\r' counts, and the position of the '\r' is what
                    // gets stored; a lone '\n' records nothing.
                    if (c == '\n' && i > 0 && text[i - 1] == '\r')
                        crlfs.Add(i - 1);

                    else if (c == '=' || c == '<' || c == '>' || c == '-' || c == '/' ||
                             c == '.' || c == ',' || c == '+' || c == '~' || c == '*' || 
                             c == '&' || c == '|' || c == '^' || c == '%' || c == '(' || 
                             c == ')')
                    {
                        StrMeasure.CLight light = new StrMeasure.CLight();
                        light.Index = i;
                        light.Count = 1;
                        light.Color = Color.Gray;
                        lights.Add(light);
                    }

                    else if (c == '"')
                    {
                        // A quote consumes everything up to the next matching quote, with no
                        // escape handling, and records CR LF pairs found inside. The span includes
                        // both quotes, e.g. strStart 2 with the closing quote at 5 gives Count 4;
                        // without a closing quote it runs to the end of text. The outer loop's i++
                        // then steps past the closing quote.
                        int strStart = i;
                        i++;

                        for ( ; i < len; i++)
                        {
                            c = text[i];

                            if (c == '"')
                                break;

                            if (c == '\n' && text[i - 1] == '\r')
                                crlfs.Add(i - 1);
                        }

                        StrMeasure.CLight light = new StrMeasure.CLight();
                        light.Index = strStart;
                        light.Count = i < len ? i - strStart + 1 : len - strStart;
                        light.Color = Color.Red;
                        lights.Add(light);
                    }
                    else if (c == '\'')
                    {
                        // Handles single quotes exactly as the double-quote case does.
                        int strStart = i;
                        i++;

                        for (; i < len; i++)
                        {
                            c = text[i];

                            if (c == '\'')
                                break;

                            if (c == '\n' && text[i - 1] == '\r')
                                crlfs.Add(i - 1);
                        }

                        StrMeasure.CLight light = new StrMeasure.CLight();
                        light.Index = strStart;
                        light.Count = i < len ? i - strStart + 1 : len - strStart;
                        light.Color = Color.Red;
                        lights.Add(light);
                    }
                    else
                    if (c == '[')
                    {
                        // Text up to the next ']' becomes one teal span, built like a quoted
                        // string. Nesting is not tracked, so the first ']' ends it.
                        int codeStart = i;
                        i++;

                        for (; i < len; i++)
                        {
                            c = text[i];

                            if (c == ']')
                                break;

                            if (c == '\n' && text[i - 1] == '\r')
                                crlfs.Add(i - 1);
                        }

                        StrMeasure.CLight light = new StrMeasure.CLight();
                        light.Index = codeStart;
                        light.Count = i < len ? i - codeStart + 1 : len - codeStart;
                        light.Color = Color.FromArgb(0, 128, 128);
                        lights.Add(light);
                    }

                    // Resetting here means a word can start only after a non-word character,
                    // including right after a string or bracket span.
                    start = -1;
                }
            }

            // A word that reaches the end of text has no terminator, so it is looked up here with
            // length len - start.
            if (start != -1)
            {
                iMin = -1;
                iMax = KWords.Length;

                find = false;

                do
                {
                    mid = (iMax + iMin) / 2;

                    int cm = Compare(text, start, len - start, KWords[mid]);

                    if (cm > 0)
                        iMin = mid;

                    else if (cm < 0)
                        iMax = mid;

                    else
                    {
                        find = true;
                        break;
                    }

                } while (iMax - iMin > 1);

                if (find != false)
                {
                    StrMeasure.CLight light = new StrMeasure.CLight();
                    light.Index = start;
                    light.Count = len - start;
                    light.Color = ColorTable[Colors[mid] - 1];
                    lights.Add(light);
                }
            }

            // A -1 entry is always appended, so CRLFs is never empty, even for text with no line
            // breaks.
            crlfs.Add(-1);

            // Lights is null, not an empty array, when nothing was highlighted.
            settings.Lights = lights.Count == 0 ? null : (StrMeasure.CLight[])lights.ToArray(typeof(StrMeasure.CLight));
            settings.CRLFs = (int[])crlfs.ToArray(typeof(int));
            
            ticks = Environment.TickCount - ticks;

            return settings;
        }

        /// <summary>
        /// Returns the stored settings untouched when the edit changed nothing. Any other edit,
        /// including a pure insertion where oldValue is empty, rescans all of text, so the result
        /// does not depend on index.
        /// </summary>
        public CMultilineSettings UpdateKeywords(string text, string oldValue, string newValue, int index)
        {

            if (oldValue == newValue)
                return settings;

            if (oldValue == "")
                return SelectKeywords(text, false);

            return SelectKeywords(text, false);
        }
    }
}
