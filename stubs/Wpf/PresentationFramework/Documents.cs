// Stand-in for WPF's PresentationFramework (System.Windows.Documents), which Mono lacks: the type the
// XPS path of FaxHelperXps names. An XPS document is never opened here (see ReachFramework's XpsDocument).
namespace System.Windows.Documents
{
    public abstract class FixedDocumentSequence
    {
        public abstract DocumentPaginator DocumentPaginator { get; }
    }
}
