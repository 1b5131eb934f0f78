// Stand-in for Microsoft Word (a host program this machine lacks), as FaxHelperXps's WordConverter
// drives it through COM: open a document, print it to a file, close it, quit. Not Word: a document
// is only checked to exist, and printing writes the plain XPS printout of XpsPrintout. The application
// is created through COM, so its interface is the COM contract of the caller's interop declarations
// (same IID, member order and marshalling); the objects it hands back are reached through LateBound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Office
{
    public enum WdPaperSize
    {
        wdPaperA4 = 7
    }

    [ComVisible(true), Guid("00020970-0000-0000-C000-000000000046")]
    public interface IWordApplication
    {
        object Documents { [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        bool Visible { get; [param: In] set; }
        void Quit([Optional, MarshalAs(UnmanagedType.Struct), In] ref object SaveChanges, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object OriginalFormat, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object RouteDocument);
        void PrintOut([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Background, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Append, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Range, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object OutputFileName, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object From, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object To, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Item, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Copies, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Pages, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object PageType, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object PrintToFile, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Collate, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object FileName, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object ActivePrinterMacGX, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object ManualDuplexPrint, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object PrintZoomColumn, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object PrintZoomRow, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object PrintZoomPaperWidth, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object PrintZoomPaperHeight);
    }

    [ComVisible(true)]
    [Guid("000209FF-0000-0000-C000-000000000046")]
    [ProgId("Word.Application")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WordApplication : IWordApplication
    {
        readonly WordDocuments m_documents = new WordDocuments();

        public object Documents { get { return LateBound.For(m_documents); } }
        public bool Visible { get; set; }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            m_documents.Opened.Clear();
        }

        /// <summary>Prints the active (last opened) document; with OutputFileName the printout goes to that file.</summary>
        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From, ref object To,
            ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile, ref object Collate, ref object FileName,
            ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn, ref object PrintZoomRow,
            ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
        {
            if (m_documents.Opened.Count == 0)
                throw new COMException("No document is open.");
            string output = OutputFileName as string;
            if (string.IsNullOrEmpty(output))
                throw new COMException("No printer: the printout needs an OutputFileName.");
            XpsPrintout.Write(output);
        }
    }

    public class WordDocuments
    {
        internal readonly List<WordDocument> Opened = new List<WordDocument>();

        public WordDocument Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string file = FileName as string;
            if (file == null || !File.Exists(file))
                throw new COMException("File not found: '" + file + "'.");
            var doc = new WordDocument(this);
            Opened.Add(doc);
            return doc;
        }
    }

    public class WordDocument
    {
        readonly WordDocuments m_owner;

        internal WordDocument(WordDocuments owner) { m_owner = owner; }

        public WordPageSetup PageSetup { get; set; } = new WordPageSetup();

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            m_owner.Opened.Remove(this);
        }
    }

    public class WordPageSetup
    {
        public WdPaperSize PaperSize { get; set; } = WdPaperSize.wdPaperA4;
    }
}
