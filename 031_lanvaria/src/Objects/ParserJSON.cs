using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using lanvaria.Classes;

namespace lanvaria.Objects 
{
    public class ParserJSON
    {
        /// <summary>
        /// Tags each stack row in Parse, so a closing bracket knows whether its parent is an array
        /// or an object.
        /// </summary>
        private enum EJSONObject
        {
            None,
            Array,
            Object
        }

        private static string m_DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Characters that get a backslash escape in string values; '/' is among them, so a/b is
        /// written as a\/b.
        /// </summary>
        private static char[] m_EscapeChars = new char[] { '\\', '"', '/', '\t', '\r', '\n', '\b', '\f' };
        private static char m_IndentChar = '\t';
        private static bool m_UseIndents = false;
        private static bool m_UseUnicodeEscape = true;

        static ParserJSON()
        {
            m_UseIndents = AppConfiguration.AppSettings["JsonFormatting"] == "1";
            m_UseUnicodeEscape = AppConfiguration.AppSettings["JsonUhex4"] != "0"; 
        }

        public static string GetString(object obj)
        {
            return GetString(obj, 0, m_UseIndents, m_UseUnicodeEscape);
        }

        public static string GetStringIndented(object obj)
        {
            return GetString(obj, 0, true, false);
        }

        public static string GetString(object obj, bool useindents, bool useuhex)
        {
            return GetString(obj, 0, useindents, useuhex);
        }

        /// <summary>
        /// Setting either property changes the defaults used by the one-argument GetString for
        /// every caller in the process, not only the caller that set it.
        /// </summary>
        public static bool UseIndents
        {
            get
            {
                return m_UseIndents;
            }
            set
            {
                m_UseIndents = value;
            }
        }

        public static bool UseUnicodeEscape
        {
            get
            {
                return m_UseUnicodeEscape;
            }
            set
            {
                m_UseUnicodeEscape = value;
            }
        }

        /// <summary>
        /// level is the nesting depth. With indenting on, the members of a container at level L get
        /// L + 1 tabs and its closing bracket gets L, so [1,2] at level 0 becomes
        /// "[\r\n\t1,\r\n\t2\r\n]". Without indenting it is [1,2]. An empty indented list still
        /// gets the CRLF before ].
        /// </summary>
        public static string GetString(object obj, int level, bool useindents, bool useuhex)
        {
            if (obj == null)
            {
                return "null";
            }
            // IList is tested before IDictionary and the scalar types. Arrays implement IList, so
            // they become JSON arrays too; strings are not IList and reach the escaping at the
            // end.
            if (obj is IList)
            {
                IList list = (IList)obj;
                StringBuilder res = new StringBuilder();
                res.Append("[");
                string pref = useindents ? new string(m_IndentChar, level + 1) : "";
                
                // The collection's SyncRoot is held while the collection is read, so code that
                // changes it under the same lock cannot do so mid-write. Nested collections take
                // their own locks in the recursive calls.
                lock (list.SyncRoot)
                {
                    for (int n = 0; n < list.Count; n++)
                    {
                        object val = list[n];
                        if (n > 0)
                        {
                            res.Append(",");
                        }
                        if (useindents)
                        {
                            res.Append("\r\n");
                        }
                        res.Append(pref);
                        res.Append(GetString(val, level + 1, useindents, useuhex));
                    }
                }

                if (useindents)
                {
                    res.Append("\r\n");
                    res.Append(new string(m_IndentChar, level));
                }
                res.Append("]");
                return res.ToString();
            }
            if (obj is IDictionary)
            {
                StringBuilder res = new StringBuilder();
                res.Append("{");
                string pref = useindents ? new string(m_IndentChar, level + 1) : "";
                bool first = true;
                IDictionary dict = (IDictionary)obj;

                // Entries come out in the dictionary's own enumeration order, which for a
                // Hashtable is not insertion order. Keys are written from ToString as they are;
                // only values go through the escaping below.
                lock(dict.SyncRoot)
                { 
                    IDictionaryEnumerator en = dict.GetEnumerator();
                    while (en.MoveNext())
                    {
                        if (!first)
                        {
                            res.Append(",");
                        }
                        else
                        {
                            first = false;
                        }
                        if (useindents)
                        {
                            res.Append("\r\n");
                        }
                        res.Append(pref);
                        res.Append("\"");
                        res.Append(en.Key.ToString());
                        res.Append("\":");
                        if (useindents)
                        {
                            res.Append(" ");
                        }
                        res.Append(GetString(en.Value, level + 1, useindents, useuhex));
                    }
                }

                if (useindents)
                {
                    res.Append("\r\n");
                    res.Append(new string(m_IndentChar, level));
                }
                res.Append("}");
                return res.ToString();
            }
            // Integers use ToString directly. Numeric types not listed here, such as byte, short
            // or sbyte, fall through to the string path and are written quoted, so (byte)5 becomes
            // "5".
            if (obj is System.Int32)
            {
                return obj.ToString();
            }
            if (obj is System.UInt32)
            {
                return obj.ToString();
            }
            if (obj is System.Int64)
            {
                return obj.ToString();
            }
            if (obj is System.UInt64)
            {
                return obj.ToString();
            }
            if (obj is System.Boolean)
            {
                // Boolean.ToString gives True or False, which is lowered to the JSON literals true
                // and false.
                return obj.ToString().ToLower();
            }
            if (obj is System.Single)
            {
                // Floating-point and decimal ToString follow the current culture. Replacing a
                // comma with a dot means 1,5 under a comma culture comes out as 1.5.
                return obj.ToString().Replace(",", ".");
            }
            if (obj is System.Double)
            {
                return obj.ToString().Replace(",", ".");
            }
            if (obj is System.Decimal)
            {
                return obj.ToString().Replace(",", ".");
            }
            if (obj is System.DateTime)
            {
                // Dates are written as quoted strings to the second, with no time zone and no
                // fraction.
                string val = ((DateTime)obj).ToString(m_DateTimeFormat);
                return string.Format("\"{0}\"", val);
            }
            if (obj is IJSON)
            {
                // IJSON values write themselves. They receive the current flags, the indent
                // character and the level, so their output can line up with the surrounding
                // container.
                return ((IJSON)obj).ToJSON(useindents, useuhex, m_IndentChar, level);
            }

            string R = obj.ToString();

            #region Standard escape
            // A string with none of the escape characters is left as it is. Otherwise the text
            // between special characters is copied in runs, and each special character is replaced
            // by its two-character form, so a"b\c becomes a\"b\\c.
            int q = R.IndexOfAny(m_EscapeChars);
            if (q >= 0)
            {
                int pos = 0;
                int length = R.Length;
                StringBuilder tmp = new StringBuilder(length);
                do
                {
                    tmp.Append(R.Substring(pos, q - pos));
                    pos = q;
                    char ch = R[q];
                    switch (ch)
                    { 
                        case '\"':
                        case '/':
                        case '\\':
                            tmp.Append('\\');
                            tmp.Append(ch);
                            pos = q + 1;
                            break;
                        case '\t':
                            tmp.Append('\\');
                            tmp.Append('t');
                            pos = q + 1;
                            break;
                        case '\n':
                            tmp.Append('\\');
                            tmp.Append('n');
                            pos = q + 1;
                            break;
                        case '\r':
                            tmp.Append('\\');
                            tmp.Append('r');
                            pos = q + 1;
                            break;
                        case '\b':
                            tmp.Append('\\');
                            tmp.Append('b');
                            pos = q + 1;
                            break;
                        case '\f':
                            tmp.Append('\\');
                            tmp.Append('f');
                            pos = q + 1;
                            break;
                        default:
                            pos = q + 1;
                            break;
                    }
                    q = R.IndexOfAny(m_EscapeChars, pos);
                }
                while (q >= 0);
                // Copies the tail after the last escaped character, if there is one.
                if (pos < length)
                {
                    tmp.Append(R.Substring(pos, R.Length - pos));
                }
                R = tmp.ToString();
            }
            #endregion

            #region Unicode escape
            if (useuhex)
            {
                StringBuilder tmp = new StringBuilder();
                foreach (char ch in R)
                {
                    if (ch > '\x007E' || ch < '\x0020')
                    {
                        tmp.Append(@"\u");
                        tmp.Append(((ushort)ch).ToString("x4"));
                    }
                    else
                    {
                        tmp.Append(ch);
                    }
                }
                R = tmp.ToString();
            }
            #endregion

            return string.Format("\"{0}\"", R);
        }

        /// <summary>
        /// Returns the first value the text opens: the root array or object, a leading quoted
        /// string, or, when the text has no structural character at all, ParseVal of the whole
        /// text. So "42" gives 42, and both an empty string and the word null give null. Whitespace
        /// or other unquoted text left after the root closes is ignored. Malformed structure throws
        /// ParserException.
        /// </summary>
        public static object Parse(string s)
        {
            int len = s.Length;
            int pos = 0;

            int amemo = 8;
            
            // Holds one row per open container. Column 0 is its kind, column 1 is the ArrayList or
            // Hashtable, and column 2 is the key under which that object's next value will go. A
            // nested container is attached to its parent only when it closes, using the parent's
            // kind and saved key from this stack.
            object[,] amemory = new object[amemo, 3];
            int deep = -1;
            ArrayList cont = null;
            Hashtable ht = null;
            // lastkey is the key of the top object that is still waiting for its value. It is also
            // stored in amemory, so it survives while a nested container is open.
            object lastkey = null;
            // hit is a decoded string waiting for the ',', ':' or closing bracket that places it;
            // a second string before then is an error.
            string hit = null;
            // nexthit is set when a container closes. The container has already been attached to
            // its parent, so the next ',' or closing bracket must not add another value.
            bool nexthit = false;

            object R = null;

            // Only these characters stop the scan; numbers, true, false and null are the raw text
            // between two of them.
            char[] jsonsrv = new char[] { ',', '"', '[', '{', ']', '}', ':' };

            while (pos < len)
            {
                // Everything from pos up to statpos is the unquoted text of the value that this
                // character closes.
                int statpos = s.IndexOfAny(jsonsrv, pos);
                if (statpos >= 0)
                {
                    char stat = s[statpos];
                    switch (stat)
                    {
                        case ',':
                            {
                                object obj = null;
                                // With no pending string, the value is ParseVal of the raw text.
                                // In {"a":1,"b":2}, for example, the first ',' sees 1 and stores
                                // int 1 under a.
                                if (!nexthit)
                                {
                                    if (hit != null)
                                    {
                                        obj = hit;
                                        hit = null;
                                    }
                                    else
                                    {
                                        string substr = s.Substring(pos, statpos - pos);
                                        obj = ParseVal(substr);
                                    }
                                }
                                // In an object each ',' also ends the key/value pair, so lastkey
                                // is cleared and the next key must come through ':'. A ',' with no
                                // open container, for example after a root that has already
                                // closed, throws.
                                if (cont != null)
                                {
                                    if (nexthit)
                                    {
                                        nexthit = false;
                                    }
                                    else
                                    {
                                        cont.Add(obj);
                                    }
                                }
                                else if (ht != null)
                                {
                                    if (nexthit)
                                    {
                                        nexthit = false;
                                    }
                                    else if (lastkey != null)
                                    {
                                        ht[lastkey] = obj;
                                    }
                                    else
                                    {
                                        throw new ParserException(
                                            string.Format(
                                                "JSON parser found invalid sequence. Expected object key. Position: {0}",
                                                pos));
                                    }
                                    lastkey = null;
                                }
                                else
                                {
                                    throw new ParserException(
                                            string.Format(
                                                "JSON parser found invalid sequence. Position: {0}",
                                                pos));
                                }
                                pos = statpos + 1;
                            }
                            break;
                        case '"':
                            {
                                // SearchEndOfString skips quotes preceded by an odd number of
                                // backslashes. It returns -1 when there is no closing quote, which
                                // leads to the exception below.
                                int end = SearchEndOfString(s, statpos + 1);
                                if (end >= 0)
                                {
                                    string substr = s.Substring(statpos + 1, end - statpos - 1);
                                    #region Unescape
                                    int quot = substr.IndexOf(@"\");
                                    if (quot >= 0)
                                    {
                                        int startfrom = 0;
                                        int length = substr.Length;
                                        StringBuilder sb = new StringBuilder(length);
                                        do
                                        {
                                            sb.Append(substr.Substring(startfrom, quot - startfrom));
                                            startfrom = quot;
                                            if (quot + 1 < length)
                                            {
                                                char sl = substr[quot + 1];
                                                switch (sl)
                                                {
                                                    case '\"':
                                                    case '/':
                                                    case '\\':
                                                        sb.Append(sl);
                                                        startfrom = quot + 2;
                                                        break;
                                                    case 't':
                                                        sb.Append('\t');
                                                        startfrom = quot + 2;
                                                        break;
                                                    case 'n':
                                                        sb.Append('\n');
                                                        startfrom = quot + 2;
                                                        break;
                                                    case 'r':
                                                        sb.Append('\r');
                                                        startfrom = quot + 2;
                                                        break;
                                                    case 'b':
                                                        sb.Append('\b');
                                                        startfrom = quot + 2;
                                                        break;
                                                    case 'f':
                                                        sb.Append('\f');
                                                        startfrom = quot + 2;
                                                        break;
                                                    case 'u':
                                                        // The four hex digits must all lie inside the
                                                        // string. If they are not hex, ushort.Parse throws
                                                        // FormatException rather than ParserException.
                                                        if (quot + 5 < length)
                                                        {
                                                            string num = substr.Substring(quot + 2, 4);
                                                            char newchar = (char)ushort.Parse(num , System.Globalization.NumberStyles.HexNumber);
                                                            sb.Append(newchar);
                                                            
                                                        }
                                                        startfrom = quot + 6;
                                                        break;
                                                    default:
                                                        startfrom = quot + 2;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                startfrom = (quot + 1);
                                            }
                                            quot = substr.IndexOf(@"\", startfrom);
                                        }
                                        while (quot >= 0);
                                        if (startfrom < length)
                                        {
                                            sb.Append(substr.Substring(startfrom, substr.Length - startfrom));
                                        }
                                        substr = sb.ToString();
                                    }
                                    #endregion

                                    pos = end + 1;
                                    // The string waits in hit until a ',', ':' or closing bracket
                                    // decides whether it is a key or a value.
                                    if (hit == null)
                                    {
                                        hit = substr;
                                    }
                                    else
                                    {
                                        throw new ParserException(
                                            string.Format(
                                                "JSON parser found invalid sequence. Expected nonstring after end of string. Position: {0}",
                                                pos));
                                    }
                                    // A string that comes before any container becomes the result,
                                    // so the input "a" in quotes returns the string a.
                                    if (R == null)
                                    {
                                        R = hit;
                                    }
                                }
                                else
                                {
                                    throw new ParserException(
                                        string.Format(
                                            "JSON parser found invalid sequence. Expected \" end of string. Position: {0}",
                                            pos));
                                }
                            }
                            break;
                        case '[':
                            {
                                // The new array becomes the current container. The parent stays on
                                // the stack and receives this array only when the matching ']' is
                                // reached.
                                cont = null;
                                ht = null;

                                deep++;
                                // The stack grows by doubling. Array.Copy treats both rectangular
                                // arrays as flat in row order, and since both have three columns
                                // each old row lands in the same row; going from 8 to 16 rows
                                // copies the 24 old slots into rows 0 to 7.
                                if (deep >= amemo)
                                {
                                    amemo *= 2;
                                    object[,] tmp = amemory;
                                    amemory = new object[amemo, 3];
                                    Array.Copy(tmp, 0, amemory, 0, tmp.Length);
                                }
                                cont = new ArrayList();
                                amemory[deep, 0] = EJSONObject.Array;
                                amemory[deep, 1] = cont;
                                if (R == null)
                                {
                                    R = cont;
                                }
                                pos = statpos + 1;
                            }
                            break;
                        case '{':
                            {
                                cont = null;
                                ht = null;
                                // lastkey is cleared for the new object; the parent's pending key
                                // stays in the parent's own stack row.
                                lastkey = null;

                                deep++;
                                if (deep >= amemo)
                                {
                                    amemo *= 2;
                                    object[,] tmp = amemory;
                                    amemory = new object[amemo, 3];
                                    Array.Copy(tmp, 0, amemory, 0, tmp.Length);
                                }
                                ht = new Hashtable();
                                amemory[deep, 0] = EJSONObject.Object;
                                amemory[deep, 1] = ht;
                                if (R == null)
                                {
                                    R = ht;
                                }
                                pos = statpos + 1;
                            }
                            break;
                        case ']':
                            {
                                #region Array object
                                // The last element is added unless it was a container already
                                // attached (nexthit) or the raw text is blank. So [] gives an
                                // empty list and [1,] gives [1], while [null] gives a list holding
                                // one null because its text is not blank.
                                object obj = null;
                                bool nothit = false;
                                if (nexthit)
                                {
                                    nothit = true;
                                    nexthit = false;
                                }
                                else
                                {
                                    if (hit != null)
                                    {
                                        obj = hit;
                                        hit = null;
                                    }
                                    else
                                    {
                                        string substr = s.Substring(pos, statpos - pos);
                                        obj = ParseVal(substr);
                                        if (obj == null)
                                        {
                                            if (substr.Trim() == "")
                                            {
                                                nothit = true;
                                            }
                                        }
                                    }
                                }

                                if (cont != null)
                                {
                                    if (!nothit)
                                    {
                                        cont.Add(obj);
                                    }

                                    // Pops the finished array, makes its parent current again and
                                    // attaches the array there: appended to a parent array, or
                                    // stored under the parent's saved key. When this array was the
                                    // root, nothing is current afterwards, so any later ',', ':'
                                    // or closing bracket throws.
                                    ArrayList contobj = cont;
                                    cont = null;
                                    nexthit = true;
                                    amemory[deep, 0] = null;
                                    amemory[deep, 1] = null;
                                    amemory[deep, 2] = null;
                                    deep--;
                                    if (deep >= 0)
                                    {
                                        switch ((EJSONObject)amemory[deep, 0])
                                        {
                                            case EJSONObject.Array:
                                                cont = amemory[deep, 1] as ArrayList;
                                                cont.Add(contobj);
                                                break;
                                            case EJSONObject.Object:
                                                ht = amemory[deep, 1] as Hashtable;
                                                lastkey = amemory[deep, 2];
                                                ht[lastkey] = contobj;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    throw new ParserException(
                                                string.Format(
                                                    "JSON parser found invalid sequence. Position: {0}",
                                                    pos));
                                }
                                pos = statpos + 1;
                                #endregion
                            }
                            break;
                        case '}':
                            {
                                #region Object object
                                // The final value goes under lastkey when there is one. For {},
                                // both the raw text and lastkey are empty, so nothing is stored
                                // and an empty Hashtable results.
                                object obj = null;
                                bool nothit = false;
                                if (nexthit)
                                {
                                    nothit = true;
                                    nexthit = true;
                                }
                                else
                                {
                                    if (hit != null)
                                    {
                                        obj = hit;
                                        hit = null;
                                    }
                                    else
                                    {
                                        string substr = s.Substring(pos, statpos - pos);
                                        obj = ParseVal(substr);

                                    }
                                }

                                if (ht != null)
                                {
                                    Hashtable htobj = null;
                                    if (!nothit)
                                    {
                                        if (lastkey != null)
                                        {
                                            ht[lastkey] = obj;
                                        }
                                    }
                                    // Pops the finished object and attaches it to its parent the
                                    // same way the ']' case does.
                                    htobj = ht;
                                    ht = null;
                                    lastkey = null;
                                    nexthit = true;
                                    amemory[deep, 0] = null;
                                    amemory[deep, 1] = null;
                                    amemory[deep, 2] = null;
                                    deep--;
                                    if (deep >= 0)
                                    {
                                        switch ((EJSONObject)amemory[deep, 0])
                                        {
                                            case EJSONObject.Array:
                                                cont = amemory[deep, 1] as ArrayList;
                                                cont.Add(htobj);
                                                break;
                                            case EJSONObject.Object:
                                                ht = amemory[deep, 1] as Hashtable;
                                                lastkey = amemory[deep, 2];
                                                ht[lastkey] = htobj;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    throw new ParserException(
                                                string.Format(
                                                    "JSON parser found invalid sequence. Found wrong object ending. Position: {0}",
                                                    pos));
                                }
                                pos = statpos + 1;
                                #endregion
                            }
                            break;
                        case ':':
                            {
                                #region Object key

                                // The key is the pending string, or ParseVal of the raw text for
                                // an unquoted key. So {1:"x"} uses int 1 as the key, while an
                                // unquoted word throws from ParseVal. The key is saved in the
                                // stack row, so a nested container under this key can be attached
                                // when it closes.
                                object obj = null;
                                if (hit != null)
                                {
                                    obj = hit;
                                    hit = null;
                                }
                                else
                                {
                                    string substr = s.Substring(pos, statpos - pos);
                                    obj = ParseVal(substr);
                                }

                                if (ht != null)
                                {
                                    if (lastkey == null)
                                    {
                                        lastkey = obj;
                                        amemory[deep, 2] = lastkey;
                                    }
                                    else
                                    {
                                        throw new ParserException(
                                                    string.Format(
                                                        "JSON parser found invalid sequence. ':' allowed only once for parameter. Position: {0}",
                                                        pos));
                                    }
                                }
                                else
                                {
                                    throw new ParserException(
                                                string.Format(
                                                    "JSON parser found invalid sequence. ':' allowed only in dictionaries. Position: {0}",
                                                    pos));
                                }
                                pos = statpos + 1;
                                
                                #endregion
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // No structural character remains. If something has already been parsed, the
                    // rest is ignored; otherwise the text had no structural character at all and
                    // is read as a single scalar.
                    if (R != null)
                    {
                        break;
                    }

                    return ParseVal(s);
                }
            }
            return R;
        }

        /// <summary>
        /// Parse object like number/string
        /// </summary>
        /// <param name="s">String object</param>
        /// <returns>New object</returns>
        private static object ParseVal(string s)
        {
            // Whitespace is trimmed and case is ignored, so " TRUE " gives true. Empty text and
            // null both give null, which the ']' case uses to recognise an empty array.
            string ws = s.Trim(new char[] { ' ', '\t', '\r', '\n' }).ToLower();
            switch (ws)
            {
                case "":
                    return null;
                case "null":
                    return null;
                case "true":
                    return true;
                case "false":
                    return false;
                default:
                    break;
            }
            // A dot marks a decimal. The dot is mapped to the current culture's decimal separator
            // before decimal.Parse, so "1.5" gives 1.5m under both dot and comma cultures.
            // Exponent forms such as 1e5 or 1.5e3 are rejected by these parses and throw
            // ParserException.
            if (ws.IndexOf(".") >= 0)
            {
                // float
                string decsym = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                switch (decsym)
                {
                    case ",":
                        ws = ws.Replace(".", decsym);
                        break;
                    case ".":
                        ws = ws.Replace(",", decsym);
                        break;
                    default:
                        ws = ws.Replace(".", decsym).Replace(",", decsym);
                        break;
                }
                
                try
                {
                    return decimal.Parse(ws);
                }
                catch
                {
                    throw new ParserException(
                                string.Format(
                                    "JSON parser found invalid parameter: {0}",
                                    s));
                }
            }
            else
            {
                // long
                try
                {
                    // A value that fits in an int comes back as an int and a larger one as a long,
                    // so 42 gives int 42 and 3000000000 gives a long. Beyond the range of long the
                    // parse fails and ParserException is thrown.
                    long R = long.Parse(ws);
                    if (R > int.MaxValue || R < int.MinValue)
                    {
                        return R;
                    }
                    return (int)R;
                }
                catch
                {
                    throw new ParserException(
                                string.Format(
                                    "JSON parser found invalid parameter: {0}",
                                    s));
                }
            }
        }

        /// <summary>
        /// Starting after an opening quote, moves on to each next quote until it finds one that is
        /// not escaped. When no quote is left, IndexOf returns -1, which the check accepts because
        /// no characters precede it, so -1 is returned instead of looping.
        /// </summary>
        private static int SearchEndOfString(string s, int startfrom)
        {
            int next = startfrom;
            int end = s.IndexOf("\"", next);
            while (!internal_CheckNonEscapedQuote(s, end))
            {
                next = end + 1;
                end = s.IndexOf("\"", next);
            }
            return end;
        }

        private static bool internal_CheckNonEscapedQuote(string s, int quot)
        {
            // A quote is real when an even number of backslashes directly precede it. In a\\" (two
            // backslashes) the quote ends the string; in a\" (one backslash) it is escaped.
            int count = 0;
            while (((quot - count - 1) >= 0) && (s[quot - count - 1] == '\\'))
            {
                count++;
            }
            return (count % 2) == 0;
        }
    }
}
