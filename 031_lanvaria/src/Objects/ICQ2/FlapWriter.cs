using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a writer that allows you to write <see cref="Flap">FLAP</see>
	/// packets onto an underlying <see cref="Stream"/>.
	/// </summary>
	public sealed class FlapWriter : IDisposable
	{
		Stream baseStream;
		bool ownsStream;
		/// <summary>
		/// The number is incremented before each frame, so the first frame carries 1. As a ushort,
		/// it wraps from 65535 to 0.
		/// </summary>
		ushort sequenceNumber;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlapWriter"/> class,
		/// using the specified stream and owning the stream.
		/// </summary>
		/// <param name="stream">
		/// The <see cref="Stream"/> object to write data to.
		/// </param>
		public FlapWriter(Stream stream) : this(stream, true) { }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlapWriter"/> class,
		/// using the specified stream.
		/// </summary>
		/// <param name="stream">
		/// The <see cref="Stream"/> object to write data to.
		/// </param>
		/// <param name="ownsStream">
		/// An value specifying if this object owns the specified <see cref="Stream"/>.
		/// true if this instance owns the stream or false if this instance doesn't
		/// own the stream. If this argument is true, the stream is closed (if it
		/// provides this service) when this instance is disposed.
		/// </param>
		public FlapWriter(Stream stream, bool ownsStream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			
			this.baseStream = stream;
			this.ownsStream = ownsStream;
			this.writeDelegate = new WriteDelegate(this.Write);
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
		/// Writes a specified <see cref="Flap"/> instance to the underlying stream.
		/// </summary>
		/// <param name="flap">The <see cref="Flap"/> instance to send.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="flap"/> is <c>null</c>.
		/// </exception>
		public void Write(Flap flap)
		{
			if (flap == null)
				throw new ArgumentNullException("flap");
			
			this.Write(flap.Channel, flap.Data);
		}
		
		/// <summary>
		/// Writes a FLAP packet with the specified <see cref="FlapChannel"/> and data
		/// to the underlying stream.
		/// </summary>
		/// <param name="channel">The <see cref="FlapChannel"/> of the packet.</param>
		/// <param name="data">The data of the packet.</param>
		public void Write(FlapChannel channel, byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			
			// The frame's length field is 16 bits wide.
			if (data.Length > ushort.MaxValue)
				throw new ArgumentException("data.Length must be <= " + ushort.MaxValue);
	
			// Locking the stream keeps sequence numbers in the same order as the frames on the
			// wire. It also stops concurrent Write and BeginWrite calls from interleaving their
			// bytes.
			lock (this.baseStream)
			{
				// The whole frame is built in one array and written with a single call. For
				// example, 3 data bytes give a 9-byte frame with the length field set to 0x0003.
				byte[] flapData = new byte[6 + data.Length];
				flapData[0] = 0x2a;
				flapData[1] = (byte)channel;
	
				// increase sequence number
				++this.sequenceNumber;
	
				NetworkBitConverter.PutBytes(flapData, 2, sequenceNumber);
				NetworkBitConverter.PutBytes(flapData, 4, (ushort)data.Length);
	
				// copy user-data to array
				data.CopyTo(flapData, 6);
	
				// send it away...
				this.baseStream.Write(flapData, 0, flapData.Length);
			}
		}
		
		/// <summary>
		/// Flushes all writes to the underlying stream.
		/// </summary>
		public void Flush()
		{
			lock (this.baseStream)
				this.baseStream.Flush();
		}
		
		// used for async writes
		WriteDelegate writeDelegate;
		
		private delegate void WriteDelegate(FlapChannel channel, byte[] data);
		
		/// <summary>
		/// Begins an asynchronously write to the underlying stream.
		/// </summary>
		/// <param name="channel">The <see cref="FlapChannel"/> of the packet.</param>
		/// <param name="data">The data of the packet.</param>
		/// <param name="callback">
		/// A delegate that will be called when the send has finished.
		/// </param>
		/// <param name="state">
		/// A user defined state object that will be provided to <see cref="EndWrite"/>
		/// in the <see cref="IAsyncResult"/> object.
		/// </param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> object that represents the asynchronous
		/// send operation.
		/// </returns>
		public IAsyncResult BeginWrite(FlapChannel channel, byte[] data,
			AsyncCallback callback, object state)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			
			// This is checked here as well so that bad input throws on the caller's thread rather
			// than later at EndWrite.
			if (data.Length > ushort.MaxValue)
				throw new ArgumentException("data.Length must be <= " + ushort.MaxValue);
			
			// Delegate BeginInvoke runs Write on a thread-pool thread. Any exception from it is
			// rethrown by EndWrite.
			return this.writeDelegate.BeginInvoke(channel, data, callback, state);
		}
		
		/// <summary>
		/// Completes an asynchronously send operation.
		/// </summary>
		/// <param name="result">
		/// The <see cref="IAsyncResult"/> returned from <see cref="BeginWrite"/>.
		/// </param>
		public void EndWrite(IAsyncResult result)
		{
			// The result must come from this writer's own BeginWrite, because EndInvoke is tied to
			// this delegate.
			this.writeDelegate.EndInvoke(result);
		}
	}
}
