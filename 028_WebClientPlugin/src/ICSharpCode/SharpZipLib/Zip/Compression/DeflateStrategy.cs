/*
 * Deflate compression strategies; Default is 0, so an unset field means Default.
 */
namespace ICSharpCode.SharpZipLib.Zip.Compression
{
    public enum DeflateStrategy
    {
        Default,
        Filtered,
        HuffmanOnly
    }
}
