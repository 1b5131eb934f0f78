using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a reader that allows you to read <see cref="Flap">FLAP</see>
	/// packets from an underlying <see cref="Stream"/>.
	/// </summary>
	public sealed class FlapReader : IDisposable
	{
		Stream baseStream;
		bool ownsStream;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlapReader"/> class,
		/// using the specified stream and owning the stream.
		/// </summary>
		/// <param name="stream">
		/// The <see cref="Stream"/> object to read data from.
		/// </param>
		public FlapReader(Stream stream) : this(stream, true) { }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlapReader"/> class,
		/// using the specified stream.
		/// </summary>
		/// <param name="stream">
		/// The <see cref="Stream"/> object to read data from.
		/// </param>
		/// <param name="ownsStream">
		/// An value specifying if this object owns the specified <see cref="Stream"/>.
		/// true if this instance owns the stream or false if this instance doesn't
		/// own the stream. If this argument is true, the stream is closed (if it
		/// provides this service) when this instance is disposed.
		/// </param>
		public FlapReader(Stream stream, bool ownsStream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			
			this.baseStream = stream;
			this.ownsStream = ownsStream;
		}

		/// <summary>
		/// Releases all resources used by this instance and the underlying stream
		/// </summary>
		public void Dispose()
		{
			if (this.ownsStream)
				this.baseStream.Dispose();
		}
		
		/// <summary>
		/// Gets the underlying <see cref="Stream"/>.
		/// </summary>
		public Stream BaseStream
		{
			get { return this.baseStream; }
		}
		
		/// <summary>
		/// Reads a FLAP packet from the underlying stream.
		/// </summary>
		/// <returns>A <see cref="Flap"/> object read.</returns>
		/// <exception cref="InvalidFlapException">
		/// The stream doesn't contain a valid FLAP frame.
		/// </exception>
		/// <exception cref="IOException">
		/// The connection has been closed.
		/// </exception>
		public Flap Read()
		{
			// The header read may return null, so a stream that ends between frames yields null
			// instead of an exception.
			byte[] header = this.ReadBytes(6, true);
			if (header == null)
				return null;

			// Every FLAP frame starts with the byte 0x2a.
			if (header[0] != 0x2a)
				throw new InvalidFlapException("Identification byte was invalid.");

			FlapChannel channel = (FlapChannel)header[1];
			ushort sequence = NetworkBitConverter.ToUInt16(header, 2);
			// The length is a big-endian 16-bit value from 0 to 65535. A length of zero gives an
			// empty data array.
			ushort dataLength = NetworkBitConverter.ToUInt16(header, 4);
			// The payload read may not return null, so a stream that ends inside the payload
			// throws even when the header was complete.
			byte[] data = this.ReadBytes(dataLength, false);

			return new Flap(channel, sequence, data);
		}

		/// <summary>
		/// This loops because Stream.Read may return fewer bytes than asked for. A disposed or
		/// failing stream counts as end of stream, so a Close on another thread surfaces as null or
		/// IOException.
		/// </summary>
		private byte[] ReadBytes(int count, bool allowNull)
		{
			byte[] data = new byte[count];
			int index = 0;

			while (index < count)
			{
				int read;
				try
				{
					read = this.baseStream.Read(data, index, count - index);
				}
				catch (ObjectDisposedException)
				{
					read = 0;
				}
				catch (IOException)
				{
					read = 0;
				}

				if (read == 0)
				{
					// Null is returned only when not a single byte of this block has been read.
					if (allowNull && index == 0)
						return null;
					else
						throw new IOException("Connection closed, but only " + index +
							" of " + count + " bytes have been read.");
				}
				
				index += read;
			}

			return data;
		}
	}
}
