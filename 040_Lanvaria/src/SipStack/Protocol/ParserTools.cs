using System;

namespace Lanvaria.SipStack.Protocol
{
    /// <summary>
    /// Contains parsing functions for SIP protocol.
    /// </summary>
    public static class ParserTools
    {
        #region ParserTools methods

        /// <summary>
        /// Returns true if the specified char is sip's header value quotating begin.
        /// </summary>
        public static bool IsQuotingStarts(char c)
        {
            return c == DOUBLE_QUOTE_CHAR || c == LAQUOT_CHAR;
        }

        /// <summary>
        /// Skips quated sip header value.
        /// </summary>
        /// <param name="str">Input - message string, Output - message string.</param>
        /// <param name="pos">input - Offset from begining of string to begining of quated sip header value
        /// output - <paramref name="pos"/> plus length of valid quoted string.</param>
        public static void SkipQuoted(string str, ref int pos)
        {
            if (null == str || pos >= str.Length) {
                return; //Nothing
            }

            // Only a double quote or '<' starts a quoted span; any other char leaves pos
            // unchanged.
            bool leftAngledQuoted = (str[pos] == LAQUOT_CHAR);
            bool doubleQuoted = (str[pos] == DOUBLE_QUOTE_CHAR);

            if (!leftAngledQuoted && !doubleQuoted) {
                return; //Nothing
            }

            ++pos; //Skip first quote character
            while (pos < str.Length) {
                if (doubleQuoted && str[pos] == DOUBLE_QUOTE_CHAR) {
                    pos = pos + 1;
                    return;
                }

                if (leftAngledQuoted && str[pos] == RAQUOT_CHAR) {
                    pos = pos + 1;
                    return;
                }

                // Quotes nest, so "<a \"x>\" b>" ends at the last '>' and not at the one inside
                // the double quotes.
                if (str[pos] == LAQUOT_CHAR) {
                    SkipQuoted(str, ref pos);
                    continue;
                }

                if (str[pos] == DOUBLE_QUOTE_CHAR) {
                    SkipQuoted(str, ref pos);
                    continue;
                }

                // An unterminated quote runs pos to str.Length, so callers see the rest of the
                // string as quoted.
                ++pos;
            }
        }

        /// <summary>
        /// Skips white space characters beginning from specified position.
        /// </summary>
        /// <param name="str">Input - message string.</param>
        /// <param name="pos">input - Offset from begining of string to begining of quated sip header value
        /// output - <paramref name="pos"/> plus length of valid quoted string.</param>
        /// <returns>nothing.</returns>
        public static void SkipWhiteSpace(string str, ref int pos)
        {
            if (null == str) {
                return; //Nothing
            }

            // A negative pos stops at once and stays unchanged.
            while (pos >= 0 && pos < str.Length && Char.IsWhiteSpace(str[pos])) {
                ++pos;
            }
        }

        public static string Unquote(string str)
        {
            // A single char like "\"" is returned as is, not unquoted.
            if (null == str || str.Length < 2) {
                return str;
            }

            // Only double quotes are stripped; "<x>" is returned unchanged.
            if (!((str[0] == DOUBLE_QUOTE_CHAR) && (str[str.Length - 1] == DOUBLE_QUOTE_CHAR))) {
                return str;
            }

            return str.Substring(1, str.Length - 2);
        }

        public static bool StringsAreEqual(bool caseSensitive, string str1, string str2)
        {
            // Null never equals anything, including another null.
            if (null == str1 || null == str2) {
                return false;
            }

            if (!caseSensitive) {
                return str1.Equals(str2, StringComparison.OrdinalIgnoreCase);
            }

            return str1.Equals(str2);
        }

        public static int FindOutsideOfQuoted(string str, char c, int begin)
        {
            if (null != str) {
                while (begin < str.Length) {
                    if (str[begin] == c) {
                        return begin;
                    }

                    // The target char is tested before quoting, so searching for '"' or '<' finds
                    // the first one, even where it opens a quote.
                    if (IsQuotingStarts(str[begin])) {
                        SkipQuoted(str, ref begin);
                    }
                    else {
                        ++begin;
                    }
                }
            }
            return -1;
        }

        public static int FindWhiteSpace(string str, int pos)
        {
            if (null != str) {
                while (pos < str.Length) {
                    if (Char.IsWhiteSpace(str[pos])) {
                        return pos;
                    }
                    ++pos;
                }
            }
            return -1;
        }

        public const char SP_CHAR = ' ';
        public const char COMMA_CHAR = ',';
        public const char COLON_CHAR = ':';
        public const char SEMI_CHAR = ';';
        public const char EQUAL_CHAR = '=';
        public const char SLASH_CHAR = '/';
        public const char LAQUOT_CHAR = '<';
        public const char RAQUOT_CHAR = '>';
        public const char DOUBLE_QUOTE_CHAR = '"';
        #endregion
    }
}
