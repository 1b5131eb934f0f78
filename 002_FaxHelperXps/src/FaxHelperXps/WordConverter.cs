using System;
using System.Text;

namespace FaxHelperXps
{
    /// <summary>
    /// Owns one hidden word processor instance; call Init before ConvertToXps and Dispose once
    /// finished, or the process keeps running.
    /// </summary>
    class WordConverter
    {
        Microsoft.Office.Interop.Word.Application m_word;

        public WordConverter()
        {
        }

        /// <summary>
        /// Returns true when an instance already exists, so repeated calls start no second process;
        /// returns false and logs if creating it throws.
        /// </summary>
        public bool Init()
        {
            bool result = false;

            try
            {
                if (m_word == null)
                {
                    Log.Write("WordConverter.Init -- initializing...");
                    // CoCreate GUID is ApplicationClass.ClsId is {000209FF-0000-0000-C000-000000000046}
                    m_word = new Microsoft.Office.Interop.Word.Application();
                    // Kept hidden so the document never shows on screen while it is opened and
                    // printed.
                    m_word.Visible = false;
                    Log.Write("WordConverter.Init -- ok.");
                }
                result = true;
            }
            catch (Exception e)
            {
                Log.Write("WordConverter.Init -- EXCEPTION:\n" + e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Quits without saving; any document still open from a failed conversion is discarded
        /// rather than prompting. Exceptions are logged and swallowed, so Dispose never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_word != null)
                {
                    Log.Write("WordConverter.Dispose -- disposing...");
                    // Quit takes ref parameters, so each value must live in an object variable.
                    object doNotSaveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                    object doNotRoute = Microsoft.Office.Interop.Word.WdOriginalFormat.wdWordDocument;
                    object routeDocument = false;
                    m_word.Quit(ref doNotSaveChanges, ref doNotRoute, ref routeDocument);
                    // Only the reference is dropped here; the COM object is released later by the
                    // runtime, not at this point.
                    m_word = null; // GC should release this object and free associated resources
                    Log.Write("WordConverter.Dispose -- ok.");
                }
            }
            catch (Exception e)
            {
                Log.Write("WordConverter.Dispose -- EXCEPTION:\n" + e.ToString());
            }
        }

        /// <summary>
        /// Opens docFile, prints it into xpsFile, then closes it unsaved. Returns false when Init
        /// has not succeeded or any step throws; failures are logged, never rethrown.
        /// </summary>
        public bool ConvertToXps(string docFile, string xpsFile)
        {
            try
            {
                if (m_word == null)
                {
                    Log.Write("WordConverter.ConvertToXps -- ERROR word not initialized!");
                    return false;
                }

                Microsoft.Office.Interop.Word.Document doc;
                object doNotSaveChanges, doNotRoute, routeDocument;


                Log.Write("WordConverter.ConvertToXps -- opening '" + docFile + "' ...");
                // Open takes its file name by ref, so the string is boxed into an object first.
                object objFileToOpen = docFile;
                doc = m_word.Documents.Open(ref objFileToOpen, // string FileName
                    Type.Missing, // ref object ConfirmConversions
                    Type.Missing, // ref object ReadOnly
                    Type.Missing, // ref object AddToRecentFiles
                    Type.Missing, // ref object PasswordDocument
                    Type.Missing, // ref object PasswordTemplate
                    Type.Missing, // ref object Revert
                    Type.Missing, // ref object WritePasswordDocument
                    Type.Missing, // ref object WritePasswordTemplate
                    Type.Missing, // ref object Format
                    Type.Missing, // ref object Encoding
                    Type.Missing, // ref object Visible
                    Type.Missing, // ref object OpenAndRepair
                    Type.Missing, // ref object DocumentDirection
                    Type.Missing, // ref object NoEncodingDialog
                    Type.Missing // ref object XMLTransform 
                );
                // PaperSize is logged as the enum value, which helps explain page-size differences
                // in the output.
                Log.Write("WordConverter.ConvertToXps -- ok. paperSize = " + doc.PageSetup.PaperSize);





                Log.Write("WordConverter.ConvertToXps -- printing to '" + xpsFile + "' ...");
                // Background is 0 (false), so PrintOut returns only after printing completes and
                // the file exists before the document is closed.
                object objStart = 0;
                // Append is 0 (false), so an existing xpsFile is overwritten instead of extended.
                object objEnd = 0;
                object objRange = 0;
                object objOutput = xpsFile;
                m_word.PrintOut(ref objStart, // ref object Background - Specifies whether printing occurs as a background process and control returns to you immediately; otherwise, Microsoft Word completes printing of the print job before control returns to you.
                    ref objEnd, // ref object Append - Specifies whether the document is appended to the file given by OutputFileName. 
                    ref objRange, // ref object Range - Specifies the page range; 0 prints the whole document.
                    ref objOutput, // ref object OutputFileName - Specifies the name of the file for the document. 
                    Type.Missing, // ref object From - Specifies the first page in the specified range of pages to be printed. 
                    Type.Missing, // ref object To - Specifies the last page in the specified range of pages to be printed. 
                    Type.Missing, // ref object Item - Specifies an element from the print items collection. Can be one of these WdPrintOutItem constants: wdPrintDocumentWithMarkup, wdPrintDocumentContent, wdPrintDocumentWithHiddenFormatting, or wdPrintBusinessCardStorage. 
                    Type.Missing, // ref object Copies - Specifies the number of copies to print. 
                    Type.Missing, // ref object Pages - Specifies the pages within the print range to be printed. 
                    Type.Missing, // ref object PageType - Specifies the format of pages printed. Can be one of these WdPrintOutPages constants: wdPrintAllPages, wdPrintEvenPagesOnly, or wdPrintOddPagesOnly.
                    Type.Missing, // ref object PrintToFile - Specifies whether a range specified by Pages or Item is printed to a file. 
                    Type.Missing, // ref object Collate - Specifies whether to print multiple copies of a document collated. Can be either True or False. 
                    Type.Missing, // ref object FileName - Determines the location to which a print job will be sent if OutputFileName isn't specified when you call the PrintOut method.
                    Type.Missing, // ref object ActivePrinterMacGX - Macintosh computers only.
                    Type.Missing, //ref object ManualDuplexPrint - Specifies whether to allow manual printing on second side.
                    Type.Missing, // ref object PrintZoomColumn - Specifies the number of document pages across that are printed on each page. 
                    Type.Missing, // ref object PrintZoomRow - Specifies the number of document pages down that are printed on each page. 
                    Type.Missing, // ref object PrintZoomPaperWidth - Specifies the width of the sheets used when zoom printing. 
                    Type.Missing // ref object PrintZoomPaperHeight - Specifies the height of the sheets used when zoom printing. 
                );

                // If anything above throws, this close is skipped and the document stays open
                // until Dispose quits the application.
                doNotSaveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                doNotRoute = Microsoft.Office.Interop.Word.WdOriginalFormat.wdWordDocument;
                routeDocument = false;
                // Closing without saving leaves the source file untouched even if opening or
                // printing changed the document.
                doc.Close(ref doNotSaveChanges, ref doNotRoute, ref routeDocument);

                Log.Write("WordConverter.ConvertToXps -- ok.");

                return true;
            }
            catch (Exception e)
            {
                Log.Write("WordConverter.ConvertToXps -- EXCEPTION:\n" + e.ToString());
            }

            return false;
        }
    }
}
