/*
 * Callback that reports a text message about one entry of a tar archive.
 */
namespace ICSharpCode.SharpZipLib.Tar
{
    public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
