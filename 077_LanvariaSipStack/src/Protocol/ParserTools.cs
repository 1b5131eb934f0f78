using System;

namespace Lanvaria.SipStack.Protocol
{
    public static class ParserTools
    {
        public static bool IsQuotingStarts(char c)
        {
            return ((c == '"') || (c == '<'));
        }

        /// <summary>
        /// Advances pos past a quoted or bracketed section that starts at pos. Nested sections
        /// inside are skipped recursively, so "&lt;a\"b&gt;c\"&gt;" is passed over as one unit. An
        /// unterminated section moves pos to the end of the string. If pos is not on a '"' or
        /// '&lt;', pos is left unchanged.
        /// </summary>
        public static void SkipQuoted(string str, ref int pos)
        {
            if (str == null || pos >= str.Length)
                return;

            bool bracket = str[pos] == '<';
            bool apostroph = str[pos] == '"';

            if (!bracket && !apostroph)
                return;

            pos++;

            while (pos < str.Length)
            {
                if (apostroph && str[pos] == '"')
                {
                    pos++;
                    return;
                }

                if (bracket && str[pos] == '>')
                {
                    pos++;
                    return;
                }

                // A '<' inside quotes also opens a nested section, so quoted text must balance its
                // angle brackets to be skipped correctly.
                if (str[pos] == '<')
                    SkipQuoted(str, ref pos);
                else if (str[pos] == '"')
                    SkipQuoted(str, ref pos);
                else
                    pos++;
            }
        }

        public static void SkipWhiteSpace(string str, ref int pos)
        {
            if (str == null)
                return;

            while (pos >= 0 && pos < str.Length && Char.IsWhiteSpace(str[pos]))
                pos++;
        }

        public static string Unquote(string str)
        {
            if (str == null)
                return null;

            // A string shorter than two characters cannot have both an opening and a closing
            // quote, so a lone '"' is returned unchanged.
            if (str.Length < 2)
                return str;

            if (str[0] != '"' || str[str.Length - 1] != '"')
                return str;

            return str.Substring(1, str.Length - 2);
        }

        public static bool StringsAreEqual(bool caseSensitive, string str1, string str2)
        {
            if (str1 == null || str2 == null)
                return false;

            if (!caseSensitive)
                return str1.Equals(str2, StringComparison.OrdinalIgnoreCase);

            return str1.Equals(str2);
        }

        /// <summary>
        /// Returns the index of the first c that lies outside quotes and angle brackets, or -1 if
        /// there is none. Searching for '"' or '&lt;' itself succeeds only when that character is
        /// at begin.
        /// </summary>
        public static int FindOutsideOfQuoted(string str, char c, int begin)
        {
            if (str == null)
                return -1;

            while (begin < str.Length)
            {
                if (str[begin] == c)
                    return begin;

                if (ParserTools.IsQuotingStarts(str[begin]))
                    ParserTools.SkipQuoted(str, ref begin);
                else
                    begin++;
            }
            
            return -1;
        }

        public static int FindWhiteSpace(string str, int pos)
        {
            if (str != null)
            {
                while (pos < str.Length)
                {
                    if (Char.IsWhiteSpace(str[pos]))
                        return pos;

                    pos++;
                }
            }

            return -1;
        }
    }
}
