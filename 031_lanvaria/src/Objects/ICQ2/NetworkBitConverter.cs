using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Converts base data types to an array of bytes and bytes to base data types in network byte order.
	/// </summary>
	/// <remarks>
    /// This class works as the .NET Framework <see cref="BitConverter" /> in
	/// network-byte-order-based operation systems and tries to convert the host and network
	/// byte order like network-byte-order-based operation systems.
	/// </remarks>
	public sealed class NetworkBitConverter
	{
		/// <summary>
		/// True on little-endian hosts, which must reverse bytes to reach network (big-endian)
		/// order.
		/// </summary>
		private static readonly bool active = BitConverter.IsLittleEndian;

		private NetworkBitConverter()
		{}

		/// <summary>
		/// Reverses in place and returns the same array; callers pass a fresh array from
		/// BitConverter.GetBytes.
		/// </summary>
		private static byte[] ToNetworkByteOrder(byte[] data)
		{
			if (!active)
			{
				return data;
			}

			// Swaps pairs from both ends; for an odd length the middle byte stays where it is.
			int half = data.Length/2;
			int end = data.Length;

			for (int i = 0; i < half; i++)
			{
				byte b = data[i];
				data[i] = data[--end];
				data[end] = b;
			}

			return data;
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 16-bit integer converted to
		/// network byte order.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A in network byte order array of bytes with length 2.</returns>
		public static byte[] GetBytes(Int16 number)
		{
			return ToNetworkByteOrder(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 32-bit integer converted to
		/// network byte order.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A in network byte order array of bytes with length 4.</returns>
		public static byte[] GetBytes(Int32 number)
		{
			return ToNetworkByteOrder(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 64-bit integer converted to
		/// network byte order.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A in network byte order array of bytes with length 8.</returns>
		public static byte[] GetBytes(Int64 number)
		{
			return ToNetworkByteOrder(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 16-bit unsigned integer
		/// converted to network byte order.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A in network byte order array of bytes with length 2.</returns>
		public static byte[] GetBytes(UInt16 number)
		{
			return ToNetworkByteOrder(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 32-bit unsigned integer
		/// converted to network byte order.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A in network byte order array of bytes with length 4.</returns>
		public static byte[] GetBytes(UInt32 number)
		{
			return ToNetworkByteOrder(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 64-bit unsigned integer
		/// converted to network byte order.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A in network byte order array of bytes with length 8.</returns>
		public static byte[] GetBytes(UInt64 number)
		{
			return ToNetworkByteOrder(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// On little-endian hosts the bytes are written reversed, so the most significant byte
		/// comes first: 0x1234 at offset 0 gives buffer[0]=0x12, buffer[1]=0x34.
		/// </summary>
		private static void PutBytes(byte[] buffer, int offset, byte[] host)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset", offset, "Negative offset not allowed.");
			}
			// The bounds are checked before any byte is written, so a failing call leaves buffer
			// unchanged.
			if (offset + host.Length > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("offset", offset, "Start index is greater than array length minus " + host.Length + '.');
			}

			if (active)
			{
				int end = offset + host.Length;
				for (int i = 0; i < host.Length; i++)
				{
					buffer[--end] = host[i];
				}
			}
			else
			{
				host.CopyTo(buffer, offset);
			}
		}

		/// <summary>
		/// Converts the specified 16-bit integer to network byte order and copies the
		/// resulting 2 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, Int16 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 32-bit integer to network byte order and copies the
		/// resulting 4 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, Int32 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 64-bit integer to network byte order and copies the
		/// resulting 8 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, Int64 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 16-bit unsigned integer to network byte order and
		/// copies the resulting 2 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, UInt16 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 32-bit unsigned integer to network byte order and
		/// copies the resulting 4 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, UInt32 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 64-bit unsigned integer to network byte order and
		/// copies the resulting 8 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, UInt64 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Builds a reversed copy of count bytes so that BitConverter on a little-endian host reads
		/// big-endian input; value itself is not changed.
		/// </summary>
		private static byte[] FromNetworkByteOrder(byte[] value, int startIndex, int count)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (startIndex < 0)
			{
				throw new ArgumentOutOfRangeException("startIndex", startIndex, "Negative start index not allowed.");
			}
			// Checked here because the reversed copy would otherwise fail with a less specific
			// index error.
			if (startIndex + count > value.Length)
			{
				throw new ArgumentOutOfRangeException("startIndex", startIndex, "Start index is greater than array length minus " + count + '.');
			}

			byte[] result = new byte[count];
			int idx = startIndex + count;
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = value[--idx];
			}

			return result;
		}

		/// <summary>
		/// Converts 2 bytes at the specified position to a 16-bit integer in network byte order.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted 16-bit integer in host byte order.</returns>
		public static Int16 ToInt16(byte[] value, int startIndex)
		{
			// On big-endian hosts BitConverter reads network order directly and does its own
			// bounds checks.
			if (active)
			{
				return BitConverter.ToInt16(FromNetworkByteOrder(value, startIndex, 2), 0);
			}
			else
			{
				return BitConverter.ToInt16(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 4 bytes at the specified position to a 32-bit integer in network byte order.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted 32-bit integer in host byte order.</returns>
		public static Int32 ToInt32(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToInt32(FromNetworkByteOrder(value, startIndex, 4), 0);
			}
			else
			{
				return BitConverter.ToInt32(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 8 bytes at the specified position to a 64-bit integer in network byte order.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted 64-bit integer in host byte order.</returns>
		public static Int64 ToInt64(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToInt64(FromNetworkByteOrder(value, startIndex, 8), 0);
			}
			else
			{
				return BitConverter.ToInt64(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 2 bytes at the specified position to a 16-bit unsigned integer in
		/// network byte order.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted 16-bit unsigned integer in host byte order.</returns>
		public static UInt16 ToUInt16(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToUInt16(FromNetworkByteOrder(value, startIndex, 2), 0);
			}
			else
			{
				return BitConverter.ToUInt16(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 4 bytes at the specified position to a 32-bit unsigned integer in
		/// network byte order.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted 32-bit unsigned integer in host byte order.</returns>
		public static UInt32 ToUInt32(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToUInt32(FromNetworkByteOrder(value, startIndex, 4), 0);
			}
			else
			{
				return BitConverter.ToUInt32(value, startIndex);
			}
		}

		/// <summary> 
		/// Converts 8 bytes at the specified position to a 64-bit unsigned integer in network byte order.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted 64-bit unsigned integer in host byte order.</returns>
		public static UInt64 ToUInt64(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToUInt64(FromNetworkByteOrder(value, startIndex, 8), 0);
			}
			else
			{
				return BitConverter.ToUInt64(value, startIndex);
			}
		}
	}
}
