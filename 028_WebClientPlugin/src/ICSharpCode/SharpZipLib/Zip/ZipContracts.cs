/*
 * Enums and contracts for ZIP handling: compression method codes, update and test options, and a
 * test-result callback. It also holds interfaces that supply streams for archive storage and entry
 * data, and an internal factory that builds tagged extra data from a byte range.
 */
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    /// <summary>
    /// Values are explicit and non-contiguous, so casting any other number yields an unnamed
    /// method.
    /// </summary>
    public enum CompressionMethod
    {
        Stored = 0,
        Deflated = 8,
        Deflate64 = 9,
        BZip2 = 12,
        WinZipAES = 99
    }

    public enum FileUpdateMode
    {
        Safe,
        Direct
    }

    public enum TestOperation
    {
        Initialising,
        EntryHeader,
        EntryData,
        EntryComplete,
        MiscellaneousTests,
        Complete
    }

    public enum TestStrategy
    {
        FindFirstError,
        FindAllErrors
    }

    public enum UseZip64
    {
        Off,
        On,
        Dynamic
    }

    public delegate void ZipTestResultHandler(TestStatus status, string message);

    public interface IArchiveStorage
    {
        FileUpdateMode UpdateMode { get; }
        Stream GetTemporaryOutput();
        Stream ConvertTemporaryToFinal();
        Stream MakeTemporaryCopy(Stream stream);
        Stream OpenForDirectUpdate(Stream stream);
        void Dispose();
    }

    public interface IDynamicDataSource
    {
        Stream GetSource(ZipEntry entry, string name);
    }

    public interface IStaticDataSource
    {
        Stream GetSource();
    }

    internal interface ITaggedDataFactory
    {
        ITaggedData Create(short tag, byte[] data, int offset, int count);
    }
}
