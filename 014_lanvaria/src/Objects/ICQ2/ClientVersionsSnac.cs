using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Snac sent from client to server with information about the snac
	/// protocol version supported by the client.
	/// </summary>
    public sealed class ClientVersionsSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0017;
        #endregion

        #region Private fields

		/// <summary>
		/// An array of objects indicating the supported protocol versions.
		/// </summary>
		private FamilyVersion[] versions;
        #endregion

        /// <summary>
        /// Creates a new <see cref="ClientVersionsSnac"/> instance.
        /// </summary>
        /// <param name="versions">An array of objects indicating the supported protocol versions.</param>
        public ClientVersionsSnac(FamilyVersion[] versions) : base (SnacFamily, SnacType)
        {
            // The setter rejects null; an empty array sends a snac with only the header.
            Versions = versions;
        }

        /// <summary>
        /// Constructs a new <see cref="ClientVersionsSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public ClientVersionsSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="ClientVersionsSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public ClientVersionsSnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // Version pairs start right after the base snac header.
            int position = index + base.GetByteLength();
            // The pair count is the remaining length divided by 4; for example 12 remaining bytes
            // give 3 pairs, and leftover bytes under 4 are ignored.
            versions = new FamilyVersion[(count + index - position) / FamilyVersion.FixedSize];
            for (int i = 0; i < versions.Length; i++)
            {
                // Each pair reads its fixed 4 bytes; the remaining count is passed but
                // FamilyVersion does not use it.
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
            // Header plus 4 bytes per pair; 3 pairs add 12 bytes.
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
                // Pairs are written in array order with no count prefix, so the reader must infer
                // the count from the snac length.
                version.WriteBytes (stream);
            }
        }

        /// <summary>
        /// An array of objects indicating the supported protocol versions.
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
