namespace SevenZip
{
    /// <summary>
    /// Property ID for compressing (used with ICompressSetCoderProperties)
    /// </summary>
    public enum CoderPropID
    {
        /// <summary>
        /// Specifies size of dictionary
        /// </summary>
        DictionarySize = 1024, // 0x00000400
        /// <summary>
        /// Specifies size of memory for PPM*
        /// </summary>
        UsedMemorySize = 1025, // 0x00000401
        /// <summary>
        /// Specifies order for PPM methods
        /// </summary>
        Order = 1026, // 0x00000402
        /// <summary>
        /// Specifies Number of postion state bits for LZMA (0 &lt;= x &lt;= 4)
        /// </summary>
        PosStateBits = 1088, // 0x00000440
        /// <summary>
        /// Specifies Number of literal context bits for LZMA (0 &lt;= x &lt;= 8)
        /// </summary>
        LitContextBits = 1089, // 0x00000441
        /// <summary>
        /// Specifies Number of literal position bits for LZMA (0 &lt;= x &lt;= 4)
        /// </summary>
        LitPosBits = 1090, // 0x00000442
        /// <summary>
        /// Specifies number of fast bytes for LZ*
        /// </summary>
        NumFastBytes = 1104, // 0x00000450
        /// <summary>
        /// Specifies match finder. LZMA: "BT2", "BT4" or "BT4B"
        /// </summary>
        MatchFinder = 1105, // 0x00000451
        /// <summary>
        /// Specifies the number of algorithm passes for PPMd
        /// </summary>
        NumPasses = 1120, // 0x00000460
        /// <summary>
        /// Specifies used algorithm
        /// </summary>
        Algorithm = 1136, // 0x00000470
        /// <summary>
        /// Specifies the number of threads
        /// </summary>
        MultiThread = 1152, // 0x00000480
        /// <summary>
        /// Specifies mode with end marker
        /// </summary>
        EndMarker = 1168, // 0x00000490
    }
}
