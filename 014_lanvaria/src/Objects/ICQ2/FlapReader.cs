/*
 * Reads framed packets from a stream. Each frame starts with a six-byte header: the byte 0x2a, a
 * channel byte, a sequence id and a body length. The header is followed by exactly that many body
 * bytes.
 */
using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	public sealed class FlapReader : IDisposable
	{
		Stream baseStream;
		/// <summary>
		/// When true, Dispose also disposes the wrapped stream; the one-argument constructor sets
		/// it.
		/// </summary>
		bool ownsStream;

		public FlapReader(Stream stream)
			: this(stream, true)
		{
		}

		public FlapReader(Stream stream, bool ownsStream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			baseStream = stream;
			this.ownsStream = ownsStream;
		}

		#region IDisposable Members
		public void Dispose()
		{
			if (ownsStream)
			{
				((IDisposable)baseStream).Dispose();
			}
		}
		#endregion

		public Stream BaseStream
		{
			get { return baseStream; }
		}

		public Flap Read()
		{
			byte[] data = ReadBytes(6, true);
			if (data == null)
			{
				return null;
			}

			if (data[0] != 0x2a)
			{
				throw new InvalidFlapException("Identification byte was invalid.");
			}

			FlapChannel channel = (FlapChannel)data[1];
			ushort sequenceId = NetworkBitConverter.ToUInt16(data, 2);
			ushort length = NetworkBitConverter.ToUInt16(data, 4);

			// If the stream ends partway through the body, ReadBytes throws instead of returning
			// null, so a truncated frame is never returned.
			byte[] bodyData = ReadBytes(length, false);

			return new Flap(channel, sequenceId, bodyData);
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked. Null means the stream ended
		/// before any byte was read, and only when allowNull is set.
		/// </summary>
		byte[] ReadBytes(int count, bool allowNull)
		{
			byte[] data = new byte[count];
			int offset = 0;
			while (offset < count)
			{
				int count2;
				try
				{
					count2 = baseStream.Read(data, offset, count - offset);
				}
				catch (ObjectDisposedException)
				{
					count2 = 0;
				}
				catch (IOException)
				{
					count2 = 0;
				}
				if (count2 == 0)
				{
					if (allowNull && offset == 0)
					{
						return null;
					}
					else
					{
						throw new IOException("Connection closed, but only " + offset.ToString() + " of " + count.ToString() + " bytes have been read.");
					}
				}
				offset += count2;
			}
			return data;
		}


	}
}
