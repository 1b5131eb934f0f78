/*
 * Reads the clipboard's "XML Spreadsheet" data and turns it into a two-dimensional object array. A
 * streaming XmlTextReader walks the document once. At a Table element it sizes the array from the
 * expanded row and column counts, then tracks the current 1-based row and cell numbers, honoring
 * ss:Index jumps. Each cell's Data text is converted by its ss:Type into a string, int, double or
 * DateTime; empty cells, other types and failed conversions stay null. The result is null when the
 * clipboard has no data object or lacks that format.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace galriTra
{
    /// <summary>
    /// Класс для разбора XML-таблицы из буфера обмена
    /// </summary>
    public class XMLparser
    {
        /// <summary>
        /// Запрет создавать экземпляры этого класса
        /// </summary>
        private XMLparser()
        {
        }

        /// <summary>
        /// Метод, разбирающий таблицу в формате "XML Spreadsheet" из буфера обмена
        /// </summary>
        /// <returns>Двумерный массив значений ячеек таблицы или null</returns>
        public static object ParseClipboardFromExcel()
        {
            // Stays null when the XML Spreadsheet data contains no Table element.
            object[,] values = null;

            IDataObject iData = Clipboard.GetDataObject();
            if (iData != null)
            {
                string[] s = iData.GetFormats();
                // Only the "XML Spreadsheet" clipboard format is read; without it the method
                // returns null.
                if (iData.GetDataPresent("XML Spreadsheet"))
                {
                    object obj = iData.GetData("XML Spreadsheet");
                    MemoryStream ms = (MemoryStream)obj;

                    int cCount = 0;
                    int rCount = 0;

                    // With XmlResolver set to null the reader does not fetch external resources
                    // referenced by the document.
                    XmlTextReader xmlR = new XmlTextReader(ms);
                    xmlR.XmlResolver = null;

                    // Outer pass over the whole document; each Table element found starts a new
                    // array, so with several tables only the last one's cells are returned.
                    while (xmlR.Read())
                    {
                        XmlNodeType xmlRT = xmlR.NodeType;
                        if (xmlRT == XmlNodeType.Element)
                        {
                            if (xmlR.Name == "Table")
                            {
                                #region Чтение атрибутов
                                // ExpandedColumnCount and ExpandedRowCount give the array size; a
                                // missing one keeps its previous value, 0 at first, and a
                                // non-numeric one makes int.Parse throw out of the method.
                                if (xmlR.AttributeCount > 0)
                                {
                                    while (xmlR.MoveToNextAttribute())
                                    {
                                        if (xmlR.Name == "ss:ExpandedColumnCount")
                                        {
                                            cCount = int.Parse(xmlR.Value);
                                        }
                                        else if (xmlR.Name == "ss:ExpandedRowCount")
                                        {
                                            rCount = int.Parse(xmlR.Value);
                                        }
                                    }
                                }
                                #endregion

                                // Rows run along the first dimension and columns along the second,
                                // e.g. ExpandedRowCount 3 and ExpandedColumnCount 2 give values[3,
                                // 2].
                                values = new object[rCount, cCount];

                                int eRow = 0;
                                // The local node type is still Element here, so the loop runs
                                // until the reader reaches the closing Table tag; child elements
                                // other than Row, such as Column, are read past and ignored.
                                while (xmlRT != XmlNodeType.EndElement || xmlR.Name != "Table")
                                {
                                    xmlR.Read();
                                    xmlRT = xmlR.NodeType;
                                    if (xmlRT == XmlNodeType.Element)
                                    {
                                        if (xmlR.Name == "Row")
                                        {
                                            // Row numbers are 1-based and follow the previous row
                                            // unless ss:Index sets them; for example, rows 1 and 2
                                            // followed by a Row with ss:Index="5" make that row 5
                                            // and the next one 6.
                                            eRow++;
                                            // IsEmptyElement must be read now, while the reader is
                                            // on the element; once it moves onto an attribute the
                                            // value no longer describes the Row.
                                            bool emptyRow = xmlR.IsEmptyElement;

                                            #region Чтение атрибутов
                                            if (xmlR.AttributeCount > 0)
                                            {
                                                while (xmlR.MoveToNextAttribute())
                                                {
                                                    if (xmlR.Name == "ss:Index")
                                                    {
                                                        eRow = int.Parse(xmlR.Value);
                                                        break;
                                                    }
                                                }
                                            }
                                            #endregion

                                            // Cell numbers restart at 0 for each row and, like
                                            // rows, advance by one per Cell unless ss:Index jumps
                                            // ahead.
                                            int eCell = 0;
                                            // A self-closing Row has no children and no end tag,
                                            // so it is skipped entirely; it still counts toward
                                            // the row number.
                                            while (!emptyRow && (xmlRT != XmlNodeType.EndElement || xmlR.Name != "Row"))
                                            {
                                                xmlR.Read();
                                                xmlRT = xmlR.NodeType;

                                                if (xmlRT == XmlNodeType.Element)
                                                {
                                                    if (xmlR.Name == "Cell")
                                                    {
                                                        eCell++;
                                                        // Captured before moving onto attributes, for the
                                                        // same reason as emptyRow.
                                                        bool emptyCell = xmlR.IsEmptyElement;

                                                        #region Чтение атрибутов
                                                        if (xmlR.AttributeCount > 0)
                                                        {
                                                            while (xmlR.MoveToNextAttribute())
                                                            {
                                                                if (xmlR.Name == "ss:Index")
                                                                {
                                                                    eCell = int.Parse(xmlR.Value);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        #endregion

                                                        // An empty Cell holds no Data but still advances the
                                                        // column, so the next cell lands one position
                                                        // further.
                                                        if (emptyCell)
                                                            continue;

                                                        // Moves to the cell's first child, expected to be
                                                        // the Data element, whose ss:Type decides the
                                                        // conversion; without that attribute the text is
                                                        // kept as a string.
                                                        xmlR.Read();
                                                        xmlRT = xmlR.NodeType;

                                                        string cType = "String";

                                                        #region Чтение атрибутов
                                                        if (xmlR.AttributeCount > 0)
                                                        {
                                                            while (xmlR.MoveToNextAttribute())
                                                            {
                                                                if (xmlR.Name == "ss:Type")
                                                                {
                                                                    cType = xmlR.Value;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        #endregion


                                                        // Moves to the Data element's text; the code expects
                                                        // that text node to follow Data directly.
                                                        xmlR.Read();
                                                        xmlRT = xmlR.NodeType;
                                                        string value = xmlR.Value;

                                                        object t_val = null;
                                                        // Conversion by ss:Type: String text is kept as is;
                                                        // types not handled below, such as Boolean, leave
                                                        // t_val null so nothing is stored.
                                                        if (cType == "String")
                                                        {
                                                            t_val = value;
                                                        }
                                                        else if (cType == "Number")
                                                        {
                                                            bool isNumber = false;
                                                            
                                                            // Text with neither '.' nor ',' is tried as an int
                                                            // first, e.g. "42" becomes int 42; text with a
                                                            // separator, or digits int.Parse cannot hold such as
                                                            // "3000000000", go to ParseDouble instead.
                                                            if(value.IndexOf(".", 0, value.Length) < 0 && value.IndexOf(",", 0, value.Length) < 0)
                                                            {
                                                                int iVal = 0;
                                                                try
                                                                {
                                                                    iVal = int.Parse(value);
                                                                    t_val = iVal;
                                                                    isNumber = true;
                                                                }
                                                                catch
                                                                {
                                                                    isNumber = false;
                                                                }
                                                            }

                                                            if (isNumber == false)
                                                            {
                                                                double dVal = 0;
                                                                // Text such as "3.5" never reaches int.Parse, so
                                                                // whatever it yields is stored as a double, and only
                                                                // when ParseDouble returns true.
                                                                if (lanvaria.Objects.Parser.ParseDouble(value, ref dVal))
                                                                {
                                                                    t_val = dVal;
                                                                    isNumber = true;
                                                                }
                                                                else
                                                                {
                                                                    isNumber = false;
                                                                }
                                                            }
                                                            
                                                            // Text that is neither an int nor a double leaves
                                                            // the cell null.
                                                            if (isNumber == false)
                                                            {
                                                                t_val = null;
                                                            }
                                                        }
                                                        else if (cType == "DateTime")
                                                        {
                                                            bool isDateTime = false;

                                                            DateTime dVal = DateTime.MinValue;
                                                            try
                                                            {
                                                                // DateTime.Parse uses the current culture's formats;
                                                                // text it rejects leaves the cell null rather than
                                                                // throwing out of the method.
                                                                dVal = DateTime.Parse(value);
                                                                t_val = dVal;
                                                                isDateTime = true;
                                                            }
                                                            catch
                                                            {
                                                                isDateTime = false;
                                                            }

                                                            if (isDateTime == false)
                                                            {
                                                                t_val = null;
                                                            }
                                                        }

                                                        #region The End of Cell
                                                        // Steps past the Data text onto its closing tag; the
                                                        // row loop then reads on through the end of the
                                                        // Cell.
                                                        xmlR.Read();
                                                        xmlRT = xmlR.NodeType;
                                                        #endregion

                                                        // Converts the 1-based row and cell numbers to array
                                                        // indices, e.g. row 2, cell 3 goes to values[1, 2];
                                                        // a number beyond the Expanded counts makes the
                                                        // assignment throw IndexOutOfRangeException.
                                                        if (t_val != null)
                                                            values[eRow - 1, eCell - 1] = t_val;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else
                    return null;
            }
            else
                return null;

            // Declared as object but holds an object[,] array, or null when no Table was read.
            return values;
        }
    }
}
