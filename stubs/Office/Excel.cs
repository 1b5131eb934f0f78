// Stand-in for Microsoft Excel (a host program this machine lacks), as FaxHelperXps's ExcelConverter
// drives it through COM: open a workbook, print it to a file, close it, quit. Not Excel: a workbook
// is only checked to exist, and printing writes the plain XPS printout of XpsPrintout. The application
// is created through COM, so its interface is the COM contract of the caller's interop declarations
// (same IID, member order and marshalling); the objects it hands back are reached through LateBound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Office
{
    [ComVisible(true), Guid("000208D5-0000-0000-C000-000000000046")]
    public interface IExcelApplication
    {
        object Workbooks { [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        void Quit();
        bool Visible { [LCIDConversion(0)] get; [LCIDConversion(0)] [param: In] set; }
    }

    [ComVisible(true)]
    [Guid("00024500-0000-0000-C000-000000000046")]
    [ProgId("Excel.Application")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ExcelApplication : IExcelApplication
    {
        readonly ExcelWorkbooks m_workbooks = new ExcelWorkbooks();

        public object Workbooks { get { return LateBound.For(m_workbooks); } }
        public bool Visible { get; set; }
        public void Quit() { m_workbooks.Opened.Clear(); }
    }

    public class ExcelWorkbooks
    {
        internal readonly List<ExcelWorkbook> Opened = new List<ExcelWorkbook>();

        public ExcelWorkbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify,
            object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            if (Filename == null || !File.Exists(Filename))
                throw new COMException("File not found: '" + Filename + "'.");
            var book = new ExcelWorkbook(this);
            Opened.Add(book);
            return book;
        }
    }

    public class ExcelWorkbook
    {
        readonly ExcelWorkbooks m_owner;

        internal ExcelWorkbook(ExcelWorkbooks owner) { m_owner = owner; }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            m_owner.Opened.Remove(this);
        }

        /// <summary>With PrintToFile true the printout goes to PrToFileName; there is no printer otherwise.</summary>
        public void PrintOut(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile, object Collate, object PrToFileName)
        {
            string output = PrToFileName as string;
            if (!(PrintToFile is bool) || !(bool)PrintToFile || string.IsNullOrEmpty(output))
                throw new COMException("No printer: the printout needs PrintToFile and PrToFileName.");
            XpsPrintout.Write(output);
        }
    }
}
