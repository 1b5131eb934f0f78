// Stand-in for the LZMA SDK's C# coder (SevenZip.Compression.LZMA, the public-domain SDK that
// FolderCompressor was written against; not served by the package registry here): the members
// FolderCompressor calls, handing the work on to SharpCompress's LZMA coder. The stream format is
// the SDK's: 5 bytes of coder properties, then the raw LZMA data.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
	public interface ICodeProgress
	{
		void SetProgress(long inSize, long outSize);
	}
}

namespace SevenZip.Compression.LZMA
{
	public class Encoder
	{
		private readonly LzmaEncoderProperties m_Properties = new LzmaEncoderProperties();

		/// <summary>Writes the 5 bytes of the coder properties.</summary>
		public void WriteCoderProperties(Stream outStream)
		{
			using (LzmaStream lz = new LzmaStream(m_Properties, false, new MemoryStream()))
				outStream.Write(lz.Properties, 0, lz.Properties.Length);
		}

		/// <summary>Compresses the rest of inStream onto outStream (sizes are not used).</summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (LzmaStream lz = new LzmaStream(m_Properties, false, new KeepOpen(outStream)))
				inStream.CopyTo(lz);
		}

		/// <summary>Leaves the caller's stream open when the coder is closed.</summary>
		private sealed class KeepOpen : Stream
		{
			private readonly Stream m_Stream;
			public KeepOpen(Stream s) { m_Stream = s; }
			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { return m_Stream.Length; } }
			public override long Position { get { return m_Stream.Position; } set { m_Stream.Position = value; } }
			public override void Flush() { m_Stream.Flush(); }
			public override int Read(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
			public override void SetLength(long value) { throw new System.NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { m_Stream.Write(buffer, offset, count); }
		}
	}

	public class Decoder
	{
		private readonly SharpCompress.Compressors.LZMA.Decoder m_Decoder = new SharpCompress.Compressors.LZMA.Decoder();

		public void SetDecoderProperties(byte[] properties)
		{
			m_Decoder.SetDecoderProperties(properties);
		}

		/// <summary>Decompresses outSize bytes from inSize bytes of inStream onto outStream.</summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			m_Decoder.Code(inStream, outStream, inSize, outSize, null);
		}
	}
}
