using System;
using System.Collections;
using System.IO;
using System.Text;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// A message block to send to other peers.
	/// </summary>
	public sealed class MessageBlock : IByteConvertible
	{
		/// <summary>
		/// Fragments keep their wire order; ToByteArray and WriteBytes emit them in this order.
		/// </summary>
		private ArrayList fragments = new ArrayList();

		/// <summary>
		/// Creates a new message block and sets the text to the specified one.
		/// </summary>
		/// <param name="text">The text of the message.</param>
		/// <exception cref="ArgumentNullException">text is null (<i>Nothing</i> in Visual
		/// Basic).</exception>
		public MessageBlock(string text)
		{
			// Every block built from text starts with a fragment of identifier 5 holding the
			// single byte 1, placed before the text fragment.
			fragments.Add(new MessageFragment(5, new byte[] {1}));

			AddText(text);
		}

		/// <summary>
		/// Creates a new message block and sets the contents to the ones of the byte array
		/// specified.
		/// </summary>
		/// <param name="data">The data of the message block.</param>
		/// <exception cref="ArgumentNullException">data is null (<i>Nothing</i> in Visual
		/// Basic).</exception>
		public MessageBlock(byte[] data) : this(data, 0, data.Length)
		{}

		/// <summary>
		/// Creates a new message block and sets the contents to the ones of the byte array
		/// specified.
		/// </summary>
		/// <param name="data">The data of the message block.</param>
		/// <param name="offset">The offset in <i>data</i>.</param>
		/// <param name="length">The lenght to copy from <i>data</i> to get the message
		/// block.</param>
		/// <exception cref="ArgumentNullException">data is null (<i>Nothing</i> in Visual
		/// Basic).</exception>
		/// <exception cref="ArgumentOutOfRangeException"><i>Offset</i> and/or <i>length</i>
		/// are too large or small according to <i>data</i>.</exception>
		public MessageBlock(byte[] data, int offset, int length)
		{
		    // The loop relies on each fragment reporting its own byte length, so the fragments
		    // together must cover exactly length bytes. A fragment of length zero would never let
		    // the loop end.
		    int idx = offset;
		    int end = offset + length;
			while (idx < end)
			{
				MessageFragment fragment = new MessageFragment(data, idx, end - idx);
				idx += fragment.GetByteLength();
				fragments.Add(fragment);
			}
		}

		/// <summary>
		/// Sets the text of the message block.
		/// </summary>
		/// <param name="text">The new text of this message block.</param>
		/// <exception cref="ArgumentNullException">text is null (<i>Nothing</i> in Visual
		/// Basic).</exception>
		public void SetText(string text)
		{
			// remove old text
			for (int i = 0; i < fragments.Count; i++)
			{
				MessageFragment element = (MessageFragment)fragments[i];
				if (element.Identifier == 1 && element.Version == 1)
				{
					// Stepping i back after a removal keeps the element that moved into slot i
					// from being skipped.
					fragments.RemoveAt(i--);
				}
			}

			// add new text
			AddText(text);
		}

		/// <summary>
		/// The text goes after a 4-byte prefix whose first two bytes hold charset 1, the TLV
		/// encoding used for the text; GetText reads the charset from them.
		/// </summary>
		private void AddText(string text)
		{
			// A null text is handed straight to the encoder.
			byte[] textBytes = Tlv.Encoding.GetBytes(text);
			byte[] data = new byte[4 + textBytes.Length];
			data[1] = 1;
			textBytes.CopyTo(data, 4);
			fragments.Add(new MessageFragment(1, data));
		}

		/// <summary>
		/// Gets the text of the message block.
		/// </summary>
		/// <returns>The text.</returns>
		public string GetText()
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < fragments.Count; i++)
			{
				MessageFragment fragment = (MessageFragment)fragments[i];
				if (fragment.Identifier == 1 && fragment.Version == 1)
				{
					byte[] data = fragment.Data;
					// The charset number is big-endian; the next two bytes of the prefix are
					// skipped when the text is read.
					UInt16 charset = NetworkBitConverter.ToUInt16(data, 0);
					Encoding encoding;
					switch (charset)
					{
						case 0: // ASCII
							encoding = Encoding.ASCII;
							break;
						case 2: // UCS-2
							encoding = Encoding.BigEndianUnicode;
							break;
						// Charset 1 and any unknown value fall back to the TLV encoding, so
						// decoding never fails on an unknown charset.
						case 1:
						default:
							encoding = Tlv.Encoding;
							break;
					}
					// Text from several text fragments is joined with nothing in between.
					builder.Append(encoding.GetString(data, 4, data.Length - 4));
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Returns the byte length needed when converting this object to an array of bytes.
		/// </summary>
		/// <returns>The minimum length of the buffer needed.</returns>
		public int GetByteLength()
		{
			int result = 0;
			for (int i = 0; i < fragments.Count; i++)
			{
				MessageFragment fragment = (MessageFragment)fragments[i];
				result += fragment.GetByteLength();
			}

			return result;
		}

		/// <summary>
		/// Writes the byte array-representation of the object to the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <exception cref="ArgumentNullException">stream is null reference.</exception>
		/// <exception cref="IOException">Writing to stream failed.</exception>
		public void WriteBytes(Stream stream)
		{
			for (int i = 0; i < fragments.Count; i++)
			{
				MessageFragment fragment = (MessageFragment)fragments[i];
				fragment.WriteBytes(stream);
			}
		}

		/// <summary>
		/// Returns the byte array-representation of the object.
		/// </summary>
		/// <returns>The byte array.</returns>
		public byte[] ToByteArray()
		{
			// The stream wraps a buffer of fixed size, so GetByteLength must match exactly what
			// WriteBytes writes, or the write fails.
			byte[] result = new byte[GetByteLength()];
			using (MemoryStream stream = new MemoryStream(result, true))
			{
				WriteBytes(stream);
			}
			return result;
		}
	}
}
