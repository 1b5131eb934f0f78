using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Snac sent from server to client with version information for that
	/// client about the servers protocol for the different families.
	/// </summary>
    public sealed class ServerVersionsSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0018;
        #endregion

        #region Private fields

		/// <summary>
		/// An array of objects indicating the protocol versions supported by this server.
		/// </summary>
		private FamilyVersion[] versions;

        #endregion

        /// <summary>
        /// Creates a new <see cref="ServerVersionsSnac"/> instance.
        /// </summary>
        /// <param name="versions">An array of objects indicating the protocol versions supported by this server.</param>
        public ServerVersionsSnac(FamilyVersion[] versions) : base (SnacFamily, SnacType)
        {
            // The setter rejects null; an empty array is allowed.
            Versions = versions;
        }

        /// <summary>
        /// Constructs a new <see cref="ServerVersionsSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public ServerVersionsSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="ServerVersionsSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public ServerVersionsSnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // Version pairs start right after the base snac header.
            int position = index + base.GetByteLength();
            // Remaining bytes divided by 4 gives the pair count; 20 remaining bytes give 5 pairs,
            // and a partial trailing pair is dropped.
            versions = new FamilyVersion[(count + index - position) / FamilyVersion.FixedSize];
            for (int i = 0; i < versions.Length; i++)
            {
                // Each pair consumes exactly four bytes regardless of the count passed.
                versions[i] = new FamilyVersion (data, position, count + index - position);
                position += versions[i].GetByteLength();
            }
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus 4 bytes per pair; 5 pairs add 20 bytes.
            return base.GetByteLength() + (versions.Length * FamilyVersion.FixedSize);
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(Stream stream)
        {
            base.WriteBytes (stream);
            foreach (FamilyVersion version in versions)
            {
                // No count prefix is written; the length of the snac alone gives the number of
                // pairs.
                version.WriteBytes (stream);
            }
        }

        /// <summary>
        /// An array of objects indicating the protocol versions supported by this server.
        /// </summary>
        public FamilyVersion[] Versions
        {
            get
            {
                return versions;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("versions");
                }
                versions = value;
            }
        }
    }
}
