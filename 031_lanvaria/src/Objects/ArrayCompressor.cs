using System;
using System.IO;
using System.IO.Compression;

namespace lanvaria.Objects
{
	/// <summary>
	/// Packs an OKTCP payload (header byte 29 tells the receiver it is packed) and unpacks it.
	/// </summary>
	public static class ArrayCompressor
	{
		public static byte[] Encode(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
					ds.Write(data, 0, data.Length);
				return ms.ToArray();
			}
		}

		public static byte[] Decode(byte[] data)
		{
			using (MemoryStream src = new MemoryStream(data))
			using (DeflateStream ds = new DeflateStream(src, CompressionMode.Decompress))
			using (MemoryStream dst = new MemoryStream())
			{
				ds.CopyTo(dst);
				return dst.ToArray();
			}
		}
	}

	/// <summary>
	/// Called with a hashtable of results (web request answers, delayed notifications).
	/// </summary>
	public delegate void MethodInvokerHash(System.Collections.Hashtable hash);
}
