using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Type class representing a rate class supported by the server
	/// along with an array of snacs within that rate class.
	/// </summary>
    public sealed class RateClassCommand : IByteConvertible
    {
        #region Private fields

		/// <summary>
		/// The rate class value.
		/// </summary>
		private ushort rateClass;

		/// <summary>
		/// An array of snacs within this rate class.
		/// </summary>
		private FamilyType[] commands;

        #endregion

        /// <summary>
        /// Creates a new <see cref="RateClassCommand"/> instance.
        /// </summary>
        /// <param name="rateClass">The rate class value.</param>
        /// <param name="commands">An array of snacs within this rate class.</param>
        public RateClassCommand(ushort rateClass, FamilyType[] commands)
        {
            // The setter rejects a null commands array; an empty one writes a zero count.
            RateClass = rateClass;
            Commands = commands;
        }

        /// <summary>
        /// Constructs a new <see cref="RateClassCommand"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public RateClassCommand(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="RateClassCommand"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public RateClassCommand(byte[] data, int index, int count)
        {
            // Layout is a 2-byte class, a 2-byte command count, then that many 4-byte family/type
            // pairs.
            int position = index;
            this.rateClass = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            // The count comes from the data, not from count; for example 00 03 reads three pairs,
            // 12 bytes.
            this.commands = new FamilyType[NetworkBitConverter.ToUInt16(data, position)];
            position += 0x0002;
            for (int i = 0; i < this.commands.Length; i++)
            {
                // Each pair reads its fixed 4 bytes from the current position.
                this.commands[i] = new FamilyType (data, position, count + index - position);
                position += this.commands[i].GetByteLength();
            }
        }

        #region IByteConvertible Members

		/// <summary>
		/// Gets the total of bytes represented by this object.
		/// </summary>
		/// <returns>The total of bytes represented by this object.</returns>
        public int GetByteLength()
        {
            // 4 bytes of header plus 4 per command; three commands make 16 bytes.
            return sizeof(System.UInt16) + sizeof(System.UInt16) + (this.commands.Length * (sizeof(System.UInt16) + sizeof(System.UInt16)));
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public void WriteBytes(Stream stream)
        {
            stream.Write (NetworkBitConverter.GetBytes (this.rateClass), 0, sizeof(System.UInt16));
            // The count is cast to ushort, so more than 65535 commands would write a wrapped
            // count.
            stream.Write (NetworkBitConverter.GetBytes ((ushort)this.commands.Length), 0, sizeof(System.UInt16));
            foreach (FamilyType familyType in this.commands)
            {
                    familyType.WriteBytes (stream);
            }
        }

        #endregion

        /// <summary>
        /// The rate class represented by this object.
        /// </summary>
        public ushort RateClass
        {
            get
            {
                return rateClass;
            }
            set
            {
                rateClass = value;
            }
        }

        /// <summary>
        /// The commands defined within this rate class.
        /// </summary>
        public FamilyType[] Commands
        {
            get
            {
                return commands;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("commands");
                }
                commands = value;
            }
        }
    }
}
