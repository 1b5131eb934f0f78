using System;
using System.IO;
using System.Collections;

namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from server to client containing detailed information
    /// about the rate limits imposed at logon.
    /// </summary>
    public sealed class RateInfoSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0007;
        #endregion

        #region Private fields

		/// <summary>
		/// An array of rate class information.
		/// </summary>
		private RateClassInfo[] infoBlocks;

		/// <summary>
		/// An array of rate class commands.
		/// </summary>
		private RateClassCommand[] commandsBlocks;

        #endregion

        /// <summary>
        /// Creates a new <see cref="RateInfoSnac"/> instance.
        /// </summary>
        /// <param name="infoBlocks">An array of rate class information.</param>
        /// <param name="commandsBlocks">An array of rate class commands.</param>
        public RateInfoSnac(RateClassInfo[] infoBlocks, RateClassCommand[] commandsBlocks) : base (SnacFamily, SnacType)
        {
            // Both setters reject null; empty arrays are allowed.
            InfoBlocks = infoBlocks;
            CommandsBlocks = commandsBlocks;
        }

        /// <summary>
        /// Constructs a new <see cref="RateInfoSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public RateInfoSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="RateInfoSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public RateInfoSnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // The body starts with a 16-bit count of info blocks after the base snac header.
            int position = index + base.GetByteLength();
            // This count, not the snac length, decides how many 30-byte info blocks are read; for
            // example 00 02 reads 60 bytes.
            this.infoBlocks = new RateClassInfo [NetworkBitConverter.ToUInt16(data, position)];
            position += 0x0002;
            for (int i = 0; i < this.infoBlocks.Length; ++i)
            {
                this.infoBlocks[i] = new RateClassInfo (data, position, count + index - position);
                position += this.infoBlocks[i].GetByteLength();
            }
            // Command blocks carry no overall count, so they are read until the snac's end.
            ArrayList list = new ArrayList();
            // Stops once position reaches index + count; a block that runs past the end throws
            // while parsing.
            while (position < index + count)
            {
                list.Add (new RateClassCommand (data, position, count + index - position));
                // Advances by the length just parsed; a block with two commands moves 4 + 2 × 4 =
                // 12 bytes.
                position += ((RateClassCommand)list[list.Count -1]).GetByteLength();
            }
            this.commandsBlocks = (RateClassCommand[]) list.ToArray(typeof(RateClassCommand));
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus the 2-byte count plus 30 bytes per info block; command blocks are added
            // in the loop.
            int total = base.GetByteLength() + sizeof(System.UInt16) + (this.infoBlocks.Length * RateClassInfo.FixedSize);
            foreach (RateClassCommand command in this.commandsBlocks)
            {
                total += command.GetByteLength();
            }
            return total;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(Stream stream)
        {
            base.WriteBytes (stream);
            // Only the info block count is written; command blocks follow with no count and are
            // recovered by reading to the end.
            stream.Write (NetworkBitConverter.GetBytes ((ushort)this.infoBlocks.Length), 0, sizeof(System.UInt16));
            foreach (RateClassInfo info in this.infoBlocks)
            {
                info.WriteBytes (stream);
            }
            // Command blocks must come after all info blocks, as the parser expects.
            foreach (RateClassCommand command in this.commandsBlocks)
            {
                command.WriteBytes (stream);
            }
        }

        /// <summary>
        /// An array of rate class information.
        /// </summary>
        public RateClassInfo[] InfoBlocks
        {
            get
            {
                return infoBlocks;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("infoBlocks");
                }
                infoBlocks = value;
            }
        }

        /// <summary>
        /// An array of rate class commands.
        /// </summary>
        public RateClassCommand[] CommandsBlocks
        {
            get
            {
                return commandsBlocks;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("commandsBlocks");
                }
                commandsBlocks = value;
            }
        }
    }
}
