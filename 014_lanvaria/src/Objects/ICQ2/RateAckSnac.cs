using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Snac sent from client to server acknowledging the rate limit
	/// and accepting to be bound to them.
	/// </summary>
    public sealed class RateAckSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0008;
        #endregion

        #region Private fields

		/// <summary>
		/// An array of ushorts indicating the rate classes that the client
		/// accepts to be bound to.
		/// </summary>
		private ushort[] classes;

        #endregion

        /// <summary>
        /// Creates a new <see cref="RateAckSnac"/> instance.
        /// </summary>
        /// <param name="classes">An array of ushorts indicating the rate classes 
        /// that the client accepts to be bound to.</param>
        public RateAckSnac(ushort[] classes) : base (SnacFamily, SnacType)
        {
            // The setter rejects null; an empty array sends a snac with only the header.
            this.Classes = classes;
        }

        /// <summary>
        /// Constructs a new <see cref="RateAckSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public RateAckSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="RateAckSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public RateAckSnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // calculate the position of the data buffer of this snac.
            int position = index + base.GetByteLength();
            // The class count is the remaining bytes divided by 2; 8 remaining bytes give 4
            // classes, and an odd trailing byte is dropped.
            classes = new ushort[(count + index - position)/sizeof(System.UInt16)];
            for (int i = 0; i < classes.Length; i++)
            {
                // Each class is a big-endian 16-bit value.
                classes[i] = NetworkBitConverter.ToUInt16(data, position);
                position += sizeof(System.UInt16);
            }
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus 2 bytes per class; 4 classes add 8 bytes.
            return base.GetByteLength() + (this.classes.Length * sizeof(System.UInt16));
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(Stream stream)
        {
            base.WriteBytes (stream);
            foreach (ushort c in classes)
            {
                // No count prefix is written; the snac length alone carries the number of classes.
                stream.Write (NetworkBitConverter.GetBytes (c), 0, sizeof(System.UInt16));
            }
        }

        /// <summary>
        /// An array of ushorts indicating the rate classes that the client
        /// accepts to be bound to.
        /// </summary>
        public ushort[] Classes
        {
            get
            {
                return classes;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("classes");
                }
                classes = value;
            }
        }
    }
}
