/*
 * Reads and writes delimited text. Parse splits a string already in memory into rows of fields by
 * hand. The ParseLumen overloads read a file or StreamReader through the LumenWorks
 * CachedCsvReader into a DataTable, taking column names from the header row or naming them
 * Column1, Column2 and so on. ExportToCsv writes a DataTable out as UTF-8 with CRLF line ends, and
 * quotes any cell that holds a line break, tab, quote or the delimiter. The two file overloads of
 * ParseLumen only open and close the reader; the StreamReader overload does the parsing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;

using LumenWorks.Framework.IO.Csv;

namespace lanvaria.Objects 
{
    public class ParserCSV
    {
        #region Parse

        #region Fields

        private static char[] servicecharsMin = new char[] { '\t', '\r', '\n', '"' };
        private static char[] servicecharsAll = new char[] { '\t', '\r', '\n', '"', ';', ',', ' ' };

        /// <summary>
        /// ExportToCsv picks one of these four sets by delimiter. Each holds tab, CR, LF and the
        /// quote, which always force quoting, plus the delimiter itself; the tab set needs no extra
        /// character because tab is already in it.
        /// </summary>
        private static char[] servicecharsTab = new char[] { '\t', '\r', '\n', '"' };
        private static char[] servicecharsComma = new char[] { '\t', '\r', '\n', '"', ',' };
        private static char[] servicecharsSpace = new char[] { '\t', '\r', '\n', '"', ' ' };
        private static char[] servicecharsSemicolon = new char[] { '\t', '\r', '\n', '"', ';' };

        #endregion

        /// <summary>
        /// Splits csv into rows on rn and into fields on separator. Quoted fields may contain both,
        /// with "" read as one quote. A last row without rn is kept as well. Example: "a,b\r\nc"
        /// with "," and "\r\n" gives [[a,b],[c]].
        /// </summary>
        public static List<List<string>> Parse(string csv, string separator, string rn)
        {
            List<List<string>> R = new List<List<string>>();
            
            // starnum is the width of the window at n, so the longer of the two markers can be
            // tested with one Substring call. Near the end the window is shorter, and a marker
            // that no longer fits simply fails to match.
            int starnum = Math.Max(separator.Length, rn.Length);
            int len = csv.Length;
            int n = 0;
            List<string> row = new List<string>();
            string hit = null;

            do
            {
                string c = csv.Substring(n, Math.Min(len - n, starnum));
                // The window is empty only on the first pass over an empty csv, or when both
                // separator and rn are empty, because afterwards the loop condition stops at n ==
                // len; Parse then returns an empty list.
                if (c.Length == 0)
                {
                    break;
                }
                // The row break is tested before the separator, so when both match at n the row
                // ends; with rn "\r\n" and separator "\r", for example, a CRLF ends the row.
                if (c.StartsWith(rn))
                {
                    // hit is reset after a row break, so the next row starts as the first one did.
                    row.Add(hit);
                    R.Add(row);
                    row = new List<string>();
                    hit = null;
                    n += rn.Length;
                }
                else if (c.StartsWith(separator))
                {
                    // hit is the pending value of the current field: null before any content in a
                    // row, and "" after a separator. An empty first field therefore comes out null
                    // and an empty later field comes out "", so ",x,\r\n" gives [null, x, ""].
                    row.Add(hit);
                    hit = "";
                    n += separator.Length;
                }
                else if (c.StartsWith("\""))
                {
                    // Scans for the closing quote and hops over each doubled quote. In "a""b",c
                    // the pair after a is skipped and the quote after b closes the field, which
                    // gives a"b. n then moves just past the closing quote, so the separator or row
                    // break that follows is handled on the next pass.
                    int next = n + 1;
                    int ne = 0;
                    while (true)
                    {
                        ne = csv.IndexOf("\"", next);
                        next = ne;
                        if (ne > 0 && csv.Length > ne + 1 && csv[ne + 1] == '"')
                        {
                            next = ne + 2;
                            continue;
                        }
                        break;
                    }
                    hit = csv.Substring(n + 1, next - n - 1).Replace("\"\"", "\"");
                    n = next + 1;
                }
                else
                {
                    // An unquoted field runs up to whichever marker comes first. In "ab\r\nc,d"
                    // from n = 0, the row break at 2 is nearer than the separator at 5, so the
                    // field is ab.
                    int nextsep = csv.IndexOf(separator, n);
                    int nextrn = csv.IndexOf(rn, n);
                    // When neither marker follows, the field runs to the end of the text.
                    int next = int.MaxValue;
                    if (nextsep >= 0)
                    {
                        next = nextsep;
                    }
                    if (nextrn >= 0 && nextrn < next)
                    {
                        next = nextrn;
                    }
                    if (next == int.MaxValue)
                    {
                        next = len;
                    }
                    hit = csv.Substring(n, next - n);
                    n = next;
                }
            }
            while (n < len);

            // Text that does not end with rn leaves a row or a pending field here. Text that does
            // end with rn leaves both empty, so no extra empty row is added: "a\r\n" and "a" both
            // give [[a]].
            if (row.Count > 0 || hit != null)
            {
                row.Add(hit);
                R.Add(row);
            }

            return R;
        }
        #endregion

        #region Parse (Lumen)
        /// <summary>
        /// Returns null when the file does not exist. The reader detects the encoding from a byte
        /// order mark, and the StreamReader overload does the parsing. The finally block closes the
        /// file whether parsing returns or throws, and ignores any error from Close itself.
        /// </summary>
        public static DataTable ParseLumen(string filepath, bool hasheader, char delimiter)
        {
            StreamReader stream = null;
            if (!File.Exists(filepath))
            {
                return null;
            }
            try
            {
                stream = new StreamReader(filepath, true);
                return ParseLumen(stream, hasheader, delimiter);
            }
            finally
            {
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                } catch
                {
                }
            }
        }

	    /// <summary>
	    /// Works like the overload above, except that defaultencoding is used when the file has no
	    /// byte order mark.
	    /// </summary>
	    public static DataTable ParseLumen(string filepath, 
		    System.Text.Encoding defaultencoding,
		    bool hasheader, 
		    char delimiter)
	    {
		    StreamReader stream = null;
		    if (!File.Exists(filepath))
		    {
			    return null;
		    }
		    try
		    {
			    stream = new StreamReader(filepath, defaultencoding, true);
			    return ParseLumen(stream, hasheader, delimiter);
		    }
		    finally
		    {
			    try
			    {
				    if (stream != null)
				    {
					    stream.Close();
				    }
			    } catch
			    {
			    }
		    }
	    }

        /// <summary>
        /// Builds the table in two steps. Columns come first, from the header row when hasheader is
        /// set or else named Column1 to ColumnN from the field count; then one row is added per
        /// record. A null stream gives null rather than an empty table.
        /// </summary>
        public static DataTable ParseLumen(StreamReader stream, bool hasheader, char delimiter)
        {
            if (stream == null)
            {
                return null;
            }

            DataTable table = null;
			using (CachedCsvReader csv = new CachedCsvReader(stream, hasheader, delimiter))
            {
                table = new DataTable();
                int fieldCount = csv.FieldCount;
                if (csv.HasHeaders)
                {
                    string[] headers = csv.GetFieldHeaders();
                    for (int n = 0; n < headers.Length; n++)
                    {
                        table.Columns.Add(headers[n]);
                    }
                }
                else
                {
                    for (int n = 0; n < fieldCount; n++)
                    {
                        table.Columns.Add(string.Format("Column{0}", n + 1));
                    }
                }
                // Reading FieldCount and the headers can move the reader into the data.
                // MoveToStart puts the cached reader back before the first record, so the loop
                // below still copies every record.
                csv.MoveToStart();
                while (csv.ReadNextRecord())
                {
                    // Each record is copied into an array of fieldCount strings, one per column,
                    // and DataTable.Rows.Add takes that array as the row's item array.
                    string[] row = new string[fieldCount];
                    csv.CopyCurrentRecordTo(row);
                    table.Rows.Add(row);
                }
            }
            
            return table;
        }

        /// <summary>
        /// Writes the header line and then one line per row, each ending in CRLF, into a new or
        /// overwritten UTF-8 file. A null table throws ArgumentException before the file is opened.
        /// </summary>
        public static void ExportToCsv(DataTable table, string filepath, char delimiter)
        {
            if (table == null)
            {
                throw new ArgumentException("Table cannot be null on ExportToCsv");
            }

            // Only a single character can arrive here. Tab, comma, semicolon and space each pick
            // their own set; any other delimiter, such as '|', is written as a tab.
            string symbol = delimiter.ToString();

            // servicecharsMin is only a starting value, and every branch of the switch replaces
            // it.
            char[] srvchars = servicecharsMin;
            switch (symbol)
            {
                case "tab":
                case "\t":
                    srvchars = servicecharsTab;
                    symbol = "\t";
                    break;
                case "comma":
                case ",":
                    srvchars = servicecharsComma;
                    symbol = ",";
                    break;
                case "semicolon":
                case ";":
                    srvchars = servicecharsSemicolon;
                    symbol = ";";
                    break;
                case "space":
                case " ":
                    srvchars = servicecharsSpace;
                    symbol = " ";
                    break;
                default:
                    srvchars = servicecharsTab;
                    symbol = "\t";
                    break;
            }

            StreamWriter stream = null;
            try
            {
                stream = new StreamWriter(filepath, false, System.Text.Encoding.UTF8, 65536);
                
                // Headers
                for (int n = 0; n < table.Columns.Count; n++)
                {
                    string cell = table.Columns[n].ColumnName;
                    
                    // A cell is quoted only if it holds one of the service characters. Inside the
                    // quotes, the text between quotes is copied and "" is written in place of each
                    // quote, so say "hi" becomes "say ""hi""". All other cells are written as they
                    // are.
                    if (cell.IndexOfAny(srvchars) >= 0)
                    {
                        stream.Write("\"");
                        int from = cell.IndexOf("\"");
                        int prefrom = 0;
                        while (from >= 0)
                        {
                            stream.Write(cell.Substring(prefrom, from - prefrom));
                            stream.Write("\"\"");
                            prefrom = from + 1;
                            from = cell.IndexOf("\"", prefrom);
                        }
                        stream.Write(cell.Substring(prefrom, cell.Length - prefrom));
                        stream.Write("\"");
                    }
                    else
                    {
                        stream.Write(cell);
                    }
                    // The last column ends the line with CRLF; every other column is followed by
                    // the delimiter.
                    stream.Write(n == table.Columns.Count - 1 ? "\r\n" : symbol);
                }

                // Table data
                int rowcount = table.Rows.Count;
                for (int rown = 0; rown < rowcount; rown++)
                {
                    for (int coln = 0; coln < table.Columns.Count; coln++)
                    {
                        object cellobj = table.Rows[rown][coln];
                        // Null and DBNull cells write nothing, which leaves an empty field between
                        // delimiters. Other values go through ToString and then the same quoting
                        // as the headers.
                        if (cellobj != null && !(cellobj is DBNull))
                        {
                            string cell = cellobj.ToString();
                            
                            if (cell.IndexOfAny(srvchars) >= 0)
                            {
                                stream.Write("\"");
                                int from = cell.IndexOf("\"");
                                int prefrom = 0;
                                while (from >= 0)
                                {
                                    stream.Write(cell.Substring(prefrom, from - prefrom));
                                    stream.Write("\"\"");
                                    prefrom = from + 1;
                                    from = cell.IndexOf("\"", prefrom);
                                }
                                stream.Write(cell.Substring(prefrom, cell.Length - prefrom));
                                stream.Write("\"");
                            }
                            else
                            {
                                stream.Write(cell);
                            }
                        }
                        stream.Write(coln == table.Columns.Count - 1 ? "\r\n" : symbol);
                    }
                }
                // If the table has no columns, neither loop writes anything, so the file holds no
                // lines.
                stream.Flush();
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        #endregion
    }
}
