using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Type class holding information about the different rate
	/// limit classes supported and how it affects the client.
	/// </summary>
    public sealed class RateClassInfo : IByteConvertible
    {
        /// <summary>
        /// Constant representing the fixed size requirements of this
        /// structure.
        /// </summary>
        public const int FixedSize = sizeof(System.UInt16) + sizeof(System.UInt32) + sizeof(System.UInt32) + 
            sizeof(System.UInt32) + sizeof(System.UInt32) + sizeof(System.UInt32) + sizeof(System.UInt32) + sizeof(System.UInt32);

        #region Private fields

		/// <summary>
		/// The rate class value.
		/// </summary>
		private ushort rateClass;

		/// <summary>
		/// Position widow for rate alerts.
		/// </summary>
		private uint windowSize;

		/// <summary>
		/// The server will begin automatically increasing the
		/// current class average when the class average is above
		/// this limit.
		/// </summary>
		private uint clearAverage;

		/// <summary>
		/// The class average value must exceed this value for 
		/// an alert to be sent.
		/// </summary>
		private uint warnAverage;

        /// <summary>
        /// The server will request to the client to slow down when
        /// the current class average is below this value.
        /// </summary>
		private uint limitedAverage;

        /// <summary>
        /// The server will force to the client to slow down when
        /// the current class average is below this value, if extra
        /// sends exceed the clients buffer space it will be disconnected.
        /// </summary>
		private uint disconnectAverage;

        /// <summary>
        /// The current operating average of sends for this class.
        /// </summary>
		private uint currentAverage;

        /// <summary>
        /// Maximum allowed average level.
        /// </summary>
		private uint maximalAverage;

        #endregion

        /// <summary>
        /// Creates a new <see cref="RateClassInfo"/> instance.
        /// </summary>
        /// <param name="rateClass">The rate class value.</param>
        /// <param name="windowSize">Position widow for rate alerts.</param>
        /// <param name="clearAverage">The server will begin automatically increasing the
        /// current class average when the class average is above this limit.</param>
        /// <param name="warnAverage">The class average value must exceed this value for 
        /// an alert to be sent.</param>
        /// <param name="limitedAverage">The server will request to the client to slow down when
        /// the current class average is below this value.</param>
        /// <param name="disconnectAverage">The server will force to the client to slow down when
        /// the current class average is below this value, if extra sends exceed the clients buffer 
        /// space it will be disconnected.</param>
        /// <param name="currentAverage">The current operating average of sends for this class.</param>
        /// <param name="maximalAverage">Maximum allowed average level.</param>
        public RateClassInfo(ushort rateClass, uint windowSize, uint clearAverage, uint warnAverage, 
            uint limitedAverage, uint disconnectAverage, uint currentAverage, uint maximalAverage)
        {
            // All eight values go through plain setters with no range checks, so any combination
            // of thresholds is accepted.
            RateClass = rateClass;
            WindowSize = windowSize;
            ClearAverage = clearAverage;
            WarnAverage = warnAverage;
            LimitedAverage = limitedAverage;
            DisconnectAverage = disconnectAverage;
            CurrentAverage = currentAverage;
            MaximalAverage = maximalAverage;
        }

        /// <summary>
        /// Constructs a new <see cref="RateClassInfo"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public RateClassInfo(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="RateClassInfo"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public RateClassInfo(byte[] data, int index, int count)
        {
            // The fields are read in a fixed order that WriteBytes must match: a 2-byte class,
            // then seven 4-byte values.
            int position = index;
            // Count is not used; the caller must ensure 30 bytes remain from index.
            this.rateClass = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            // From here every field is 32-bit, so position advances by 4 each time.
            this.windowSize = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.clearAverage = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.warnAverage = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.limitedAverage = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.disconnectAverage = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.currentAverage = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.maximalAverage = NetworkBitConverter.ToUInt32(data, position);
            // Ends 30 bytes past index, matching FixedSize: 2 + 7 × 4 = 30.
            position += 0x0004;
        }

        #region IByteConvertible Members

		/// <summary>
		/// Gets the total of bytes represented by this object.
		/// </summary>
		/// <returns>The total of bytes represented by this object.</returns>
        public int GetByteLength()
        {
            // Always 30 bytes.
            return FixedSize;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public void WriteBytes(Stream stream)
        {
            // Write order must mirror the read order in the constructor, or a round trip will
            // shuffle the averages.
            stream.Write (NetworkBitConverter.GetBytes (this.rateClass), 0, 0x0002);
            // Each of the seven 32-bit values is written as four big-endian bytes.
            stream.Write (NetworkBitConverter.GetBytes (this.windowSize), 0, 0x0004);
            stream.Write (NetworkBitConverter.GetBytes (this.clearAverage), 0, 0x0004);
            stream.Write (NetworkBitConverter.GetBytes (this.warnAverage), 0, 0x0004);
            stream.Write (NetworkBitConverter.GetBytes (this.limitedAverage), 0, 0x0004);
            stream.Write (NetworkBitConverter.GetBytes (this.disconnectAverage), 0, 0x0004);
            stream.Write (NetworkBitConverter.GetBytes (this.currentAverage), 0, 0x0004);
            stream.Write (NetworkBitConverter.GetBytes (this.maximalAverage), 0, 0x0004);
        }

		#endregion

		/// <summary>
		/// The rate class value.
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
		/// Position widow for rate alerts.
		/// </summary>
		public uint WindowSize
		{
			get
			{
				return windowSize;
			}
			set
			{
				windowSize = value;
			}
		}

		/// <summary>
		/// The server will begin automatically increasing the
        /// current class average when the class average is above
		/// this limit.
		/// </summary>
		public uint ClearAverage
		{
			get
			{
				return clearAverage;
			}
			set
			{
				clearAverage = value;
			}
		}

		/// <summary>
		/// The class average value must exceed this value for 
		/// an alert to be sent.
		/// </summary>
		public uint WarnAverage
		{
			get
			{
				return warnAverage;
			}
			set
			{
				warnAverage = value;
			}
		}

		/// <summary>
		/// The server will request to the client to slow down when
        /// the current class average is below this value.
		/// </summary>
		public uint LimitedAverage
		{
			get
			{
				return limitedAverage;
			}
			set
			{
				limitedAverage = value;
			}
		}

		/// <summary>
		/// The server will force to the client to slow down when
        /// the current class average is below this value, if extra
        /// sends exceed the clients buffer space it will be disconnected.
		/// </summary>
		public uint DisconnectAverage
		{
			get
			{
				return disconnectAverage;
			}
			set
			{
				disconnectAverage = value;
			}
		}

		/// <summary>
		/// The current operating average of sends for this class.
		/// </summary>
		public uint CurrentAverage
		{
			get
			{
				return currentAverage;
			}
			set
			{
				currentAverage = value;
			}
		}

		/// <summary>
		/// Maximum allowed average level.
		/// </summary>
		public uint MaximalAverage
		{
			get
			{
				return maximalAverage;
			}
			set
			{
				maximalAverage = value;
			}
		}
    }
}
