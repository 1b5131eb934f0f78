namespace SevenZip
{
    /// <summary> 
    /// Provides the fields that represent properties idenitifiers for decompressing.
    /// </summary>
    public interface ISetDecoderProperties
    {
        /// <summary>
        /// Takes the raw property bytes as written by IWriteCoderProperties, so both sides must
        /// agree on the byte layout.
        /// </summary>
        void SetDecoderProperties(byte[] properties);
    }
}
