using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Converts base data types to an array of bytes and bytes to base data types in
	/// little-endian.
	/// </summary>
	/// <remarks>
	/// This class works as the .NET Framework <see cref="BitConverter" /> in
	/// little-endian-based operation systems and as a little-endian version of BitConverter
	/// on big-endian-base systems.
	/// </remarks>
	public sealed class LEBitConverter
	{
		/// <summary>
		/// True only on big-endian hosts, where bytes must be reversed; on little-endian hosts
		/// BitConverter already gives the wire order.
		/// </summary>
		private static readonly bool active = !BitConverter.IsLittleEndian;

		private LEBitConverter()
		{}

		/// <summary>
		/// Reverses in place and returns the same array, so callers must pass a fresh array such as
		/// one from BitConverter.GetBytes.
		/// </summary>
		private static byte[] ToLE(byte[] data)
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
		/// little-endian.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A little-endian array of bytes with length 2.</returns>
		public static byte[] GetBytes(Int16 number)
		{
			return ToLE(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 32-bit integer converted to
		/// little-endian.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A little-endian array of bytes with length 4.</returns>
		public static byte[] GetBytes(Int32 number)
		{
			return ToLE(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 64-bit integer converted to
		/// little-endian.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A little-endian array of bytes with length 8.</returns>
		public static byte[] GetBytes(Int64 number)
		{
			return ToLE(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 16-bit unsigned integer converted
		/// to little-endian.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A little-endian array of bytes with length 2.</returns>
		public static byte[] GetBytes(UInt16 number)
		{
			return ToLE(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 32-bit unsigned integer converted
		/// to little-endian.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A little-endian array of bytes with length 4.</returns>
		public static byte[] GetBytes(UInt32 number)
		{
			return ToLE(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Returns an array with the bytes of the specified 64-bit unsigned integer converted
		/// to little-endian.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>A little-endian array of bytes with length 8.</returns>
		public static byte[] GetBytes(UInt64 number)
		{
			return ToLE(BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Writes host-order bytes into buffer at offset; on reversing hosts the last host byte
		/// lands at offset. For example, host bytes 12 34 at offset 4 give buffer[4]=34 and
		/// buffer[5]=12.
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
				throw new ArgumentOutOfRangeException("offset", offset, "Start index is greater than array length minus " + host.Length + ".");
			}

			// The bytes are reversed straight into the buffer instead of through ToLE, which
			// avoids a temporary array.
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
		/// Converts the specified 16-bit integer to little-endian and copies the resulting 2
		/// bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, Int16 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 32-bit integer to little-endian and copies the resulting 4
		/// bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, Int32 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 64-bit integer to little-endian and copies the resulting 8
		/// bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, Int64 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 16-bit unsigned integer to little-endian and copies the
		/// resulting 2 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, UInt16 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary> 
		/// Converts the specified 32-bit unsigned integer to little-endian and copies the
		/// resulting 4 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, UInt32 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Converts the specified 64-bit unsigned integer to little-endian and copies the
		/// resulting 8 bytes to buffer at the specified position.
		/// </summary>
		/// <param name="buffer">An array of bytes.</param>
		/// <param name="offset">The starting position within buffer.</param>
		/// <param name="number">The number to convert.</param>
		public static void PutBytes(byte[] buffer, int offset, UInt64 number)
		{
			PutBytes(buffer, offset, BitConverter.GetBytes(number));
		}

		/// <summary>
		/// Copies count bytes from value in reverse order, so BitConverter on a reversing host
		/// reads them as little-endian. Only the reversing branches call it.
		/// </summary>
		private static byte[] FromLE(byte[] value, int startIndex, int count)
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
				throw new ArgumentOutOfRangeException("startIndex", startIndex, "Start index is greater than array length minus " + count + ".");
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
		/// Converts 2 bytes at the specified position to a 16-bit integer in little-endian.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted little-endian 16-bit integer.</returns>
		public static Int16 ToInt16(byte[] value, int startIndex)
		{
			// On hosts that need no reversing, BitConverter reads the bytes directly and does its
			// own bounds checks.
			if (active)
			{
				return BitConverter.ToInt16(FromLE(value, startIndex, 2), 0);
			}
			else
			{
				return BitConverter.ToInt16(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 4 bytes at the specified position to a 32-bit integer in little-endian.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted little-endian 32-bit integer.</returns>
		public static Int32 ToInt32(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToInt32(FromLE(value, startIndex, 4), 0);
			}
			else
			{
				return BitConverter.ToInt32(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 8 bytes at the specified position to a 64-bit integer in little-endian.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted little-endian 64-bit integer.</returns>
		public static Int64 ToInt64(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToInt64(FromLE(value, startIndex, 8), 0);
			}
			else
			{
				return BitConverter.ToInt64(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 2 bytes at the specified position to a 16-bit unsigned integer in
		/// little-endian.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted little-endian 16-bit unsigned integer.</returns>
		public static UInt16 ToUInt16(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToUInt16(FromLE(value, startIndex, 2), 0);
			}
			else
			{
				return BitConverter.ToUInt16(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 4 bytes at the specified position to a 32-bit unsigned integer in
		/// little-endian.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted little-endian 32-bit unsigned integer.</returns>
		public static UInt32 ToUInt32(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToUInt32(FromLE(value, startIndex, 4), 0);
			}
			else
			{
				return BitConverter.ToUInt32(value, startIndex);
			}
		}

		/// <summary>
		/// Converts 8 bytes at the specified position to a 64-bit unsigned integer in
		/// little-endian.
		/// </summary>
		/// <param name="value">An array of bytes.</param>
		/// <param name="startIndex">The starting position in value.</param>
		/// <returns>The converted little-endian 64-bit unsigned integer.</returns>
		public static UInt64 ToUInt64(byte[] value, int startIndex)
		{
			if (active)
			{
				return BitConverter.ToUInt64(FromLE(value, startIndex, 8), 0);
			}
			else
			{
				return BitConverter.ToUInt64(value, startIndex);
			}
		}
	}
}
