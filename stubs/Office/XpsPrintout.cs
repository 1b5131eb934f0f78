// Stand-in for what Word and Excel print to the XPS writer. Not a layout engine: a document is not
// read, and each printout is an XPS package (the fixed-document container) of one empty A4 page.
using System;
using System.IO;
using System.IO.Packaging;
using System.Text;

namespace Office
{
    static class XpsPrintout
    {
        const string FixedRepresentation = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";

        public static void Write(string xpsFile)
        {
            using (Package package = Package.Open(xpsFile, FileMode.Create))
            {
                Part(package, "/FixedDocSeq.fdseq", "application/vnd.ms-package.xps-fixeddocumentsequence+xml",
                    "<FixedDocumentSequence xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><DocumentReference Source=\"/Documents/1/FixedDoc.fdoc\"/></FixedDocumentSequence>");
                Part(package, "/Documents/1/FixedDoc.fdoc", "application/vnd.ms-package.xps-fixeddocument+xml",
                    "<FixedDocument xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><PageContent Source=\"Pages/1.fpage\"/></FixedDocument>");
                Part(package, "/Documents/1/Pages/1.fpage", "application/vnd.ms-package.xps-fixedpage+xml",
                    "<FixedPage xmlns=\"http://schemas.microsoft.com/xps/2005/06\" Width=\"793.76\" Height=\"1122.56\" xml:lang=\"und\"/>");
                package.CreateRelationship(new Uri("/FixedDocSeq.fdseq", UriKind.Relative), TargetMode.Internal, FixedRepresentation);
            }
        }

        static void Part(Package package, string name, string contentType, string xml)
        {
            PackagePart part = package.CreatePart(new Uri(name, UriKind.Relative), contentType);
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            using (Stream stream = part.GetStream())
                stream.Write(bytes, 0, bytes.Length);
        }
    }
}
