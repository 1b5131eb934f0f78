using System.IO;

namespace SevenZip
{
    /// <summary>
    /// Writes coder properties
    /// </summary>
    public interface IWriteCoderProperties
    {
        /// <summary>
        /// Writes coder properties to the specified output stream.
        /// </summary>
        void WriteCoderProperties(Stream outStream);
    }
}
