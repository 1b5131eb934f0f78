/*
 * Callback signatures for scan, failure and progress events, plus two contracts: one rewrites file
 * and directory names and one decides whether a name passes a filter.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void CompletedFileHandler(object sender, ScanEventArgs e);

    public delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);

    public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);

    public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);

    public delegate void ProcessFileHandler(object sender, ScanEventArgs e);

    public delegate void ProgressHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Files and directories get separate methods, so a transform can treat the two kinds of path
    /// differently.
    /// </summary>
    public interface INameTransform
    {
        string TransformFile(string name);
        string TransformDirectory(string name);
    }

    public interface IScanFilter
    {
        bool IsMatch(string name);
    }
}
