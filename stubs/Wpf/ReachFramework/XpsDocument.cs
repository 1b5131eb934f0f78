// Stand-in for WPF's ReachFramework (System.Windows.Xps.Packaging), which Mono lacks. Reading and
// rendering an XPS document is WPF's work and is not rebuilt: opening one fails, as it does where
// WPF is missing, and the caller's own error path runs.
using System.IO;
using System.Windows.Documents;

namespace System.Windows.Xps.Packaging
{
    public class XpsDocument
    {
        public XpsDocument(string path, FileAccess packageAccess)
        {
            throw new NotSupportedException("XPS documents need WPF, which this runtime lacks: '" + path + "' not opened.");
        }

        public FixedDocumentSequence GetFixedDocumentSequence()
        {
            throw new NotSupportedException("XPS documents need WPF, which this runtime lacks.");
        }

        public void Close()
        {
        }
    }
}
