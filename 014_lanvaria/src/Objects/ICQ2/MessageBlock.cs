using System;
using System.Collections;
using System.IO;
using System.Text;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Ordered fragment list; visible text lives in fragments with identifier 0x01 and version
	/// 0x0001.
	/// </summary>
	public sealed class MessageBlock : IByteConvertible
	{
		/// The actual fragments
		private ArrayList	fragments = new ArrayList();
		
		/// Constructs a new message block from the specified text.
		public MessageBlock(string text)
		{
			// Must have this
			fragments.Add(new MessageFragment((byte)MessageFragment.EFragment.AcksReqd, new byte[] {1}));
			
			AddText(text);
		}
		
		/// Parses a message block from the specified array of data.
		public MessageBlock(byte[] data) : this(data, 0, data.Length)
		{
		}
		
		/// Parses a message block from the specified array of data.
		public MessageBlock(byte[] data, int offset, int length)
		{
			// Fragments are consecutive; each one's GetByteLength advances to the next, and the
			// remaining length bounds its parse.
			int start  = offset;
			int finish = offset + length;
			
			while(start < finish)
			{
				MessageFragment fragment = new MessageFragment(data, start, finish - start);
				start += fragment.GetByteLength();
				fragments.Add(fragment);
			}
		}
		
		/// Sets the visible text of the message block
		public void SetText(string text)
		{
			// Delete all visible text fragments
			for(int x = 0; x < fragments.Count; x++)
			{
				MessageFragment fragment = (MessageFragment)fragments[x];
				
				if(fragment.Identifier == 0x01 && fragment.Version == 0x0001)
				{
					// x-- compensates for RemoveAt shifting the next fragment into index x.
					fragments.RemoveAt(x--);
				}
			}
			
			AddText(text);
		}
		
		/// Adds the visible text to this message block
		private void AddText(string text)
		{
			byte[] textData    = Tlv.Encoding.GetBytes(text);
			// Layout is a two-byte charset, two more bytes, then text; two text bytes give 00 01
			// 00 00 plus the text, six bytes.
			byte[] textFragData = new byte[textData.Length + 4];
			textFragData[1] = 1;
			textData.CopyTo(textFragData, 4);
			
			fragments.Add(new MessageFragment((byte)MessageFragment.EFragment.Data, textFragData));
		}
		
		/// Returns the visible text in this message block
		public string GetText()
		{
			StringBuilder result = new StringBuilder();
			
			foreach(MessageFragment fragment in fragments)
			{
				if(fragment.Identifier == 0x01 && fragment.Version == 0x0001)
				{
					byte[] data = fragment.Data;
					// The charset is the first two data bytes; text starts at offset 4.
					ushort charset = NetworkBitConverter.ToUInt16(data, 0);
					
					// Make sure we use the encoding type the sender originally wanted us to use
					Encoding encoder;
					switch(charset)
					{
						case(0):
							encoder = Encoding.ASCII;
							break;
						case(2):
							encoder = Encoding.BigEndianUnicode;
							break;
						case(1):
						// Unknown charsets fall back to Tlv.Encoding, the same as charset 1.
						default:
							encoder = Tlv.Encoding;
							break;
					}

					result.Append(encoder.GetString(data, 4, data.Length - 4));
				}
			}
			
			return result.ToString();
		}
		
		public int GetByteLength()
		{
			int size = 0;
			
			for(int x = 0; x < fragments.Count; x++)
			{
				MessageFragment fragment = (MessageFragment)fragments[x];
				size += fragment.GetByteLength();
			}
			
			return size;
		}
		
		public void WriteBytes(Stream stream)
		{
			for(int x = 0; x < fragments.Count; x++)
			{
				MessageFragment fragment = (MessageFragment)fragments[x];
				fragment.WriteBytes(stream);
			}
		}
		
		public byte[] ToByteArray()
		{
			// The buffer is fixed at GetByteLength, so each fragment must write exactly its
			// reported length or the non-expandable stream throws.
			byte[] data = new byte[GetByteLength()];
			
			using(MemoryStream stream = new MemoryStream(data, true))
			{
				this.WriteBytes(stream);
			}
			
			return data;
		}
	}
}
