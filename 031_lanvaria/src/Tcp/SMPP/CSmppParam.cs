/*
 * Encodes SMPP body fields into a byte buffer. CSmppParam holds a typed value: a 1, 2 or 4-byte
 * integer, a zero-terminated string, a raw string or a nested TLV; CSmppTlv holds a tag, a length
 * and value bytes. Setting Val turns strings into UTF-8 and caches the bytes and length, so
 * GetSize can size the buffer before ToBytes writes at a given offset and returns the count
 * written. Integers and TLV headers go through BitConverter in machine byte order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppParam
	{
		/// <summary>
		/// A parameter built without a type is a 4-byte integer.
		/// </summary>
		private ESmppParamType m_Type = ESmppParamType.pInt4;
		public ESmppParamType Type
		{
			get {return m_Type;}
			set {m_Type = value;}
		}

		private ushort  m_ValLength;
		private byte[]  m_ValBytes;
		private object  m_Val;
		public object Val
		{
			get {return m_Val;}
			set
			{
				m_Val   = value;
				
				// Only strings and byte arrays produce bytes; other values leave length 0 and are
				// used only by the integer cases through Convert.
				if (m_Val is string)
				{
					m_ValBytes = Encoding.UTF8.GetBytes(m_Val as string);
				}
				else if (m_Val is byte[])
				{
					m_ValBytes = m_Val as byte[];
				}
				else
				{
					m_ValBytes = null;
				}

				m_ValLength = 0;
				if (m_ValBytes != null)
				{
					m_ValLength += (ushort)m_ValBytes.Length;
				}
			}
		}

		public CSmppParam()
		{}

		public CSmppParam(ESmppParamType type)
		{
			m_Type = type;
		}
		public CSmppParam(ESmppParamType type, object val)
		{
			m_Type  = type;
			Val     = val;
		}

		public uint GetSize()
		{
			switch (m_Type)
			{
				case ESmppParamType.pInt1:
					return 1;

				case ESmppParamType.pInt2:
					return 2;

				case ESmppParamType.pInt4:
					return 4;

				case ESmppParamType.pCString:
					// Example: "abc" takes 3 bytes plus the terminator, 4 in all.
					return (uint)(this.m_ValLength+1);

				case ESmppParamType.pString:
					return m_ValLength;

				case ESmppParamType.pTlv:
					if (m_Val is CSmppTlv)
					{
						return (m_Val as CSmppTlv).GetSize();
					}
					// A pTlv whose value is not a CSmppTlv contributes no bytes.
					return 0;
			}
			return 0;
		}

		public int ToBytes(byte[] bytes, int from)
		{
			switch (m_Type)
			{
				case ESmppParamType.pInt1:
					if (m_Val == null)
					{
						// A null value is stored back as 0, so Val returns 0 after encoding.
						m_Val = 0;
					}

					byte v1a = Convert.ToByte(m_Val);
					byte[] d1a = BitConverter.GetBytes(v1a);
					Array.Copy(d1a, 0, bytes, from, 1);
					return 1;

				case ESmppParamType.pInt2:
					if (m_Val == null)
					{
						m_Val = 0;
					}

					// Convert.ToUInt16 throws OverflowException for values outside 0 to 65535,
					// such as 70000.
					ushort v2a = Convert.ToUInt16(m_Val);
					byte[] d2a = BitConverter.GetBytes(v2a);
					Array.Copy(d2a, 0, bytes, from, 2);
					return 2;

				case ESmppParamType.pInt4:
					if (m_Val == null)
					{
						m_Val = 0;
					}

					uint v4a = Convert.ToUInt32(m_Val);
					byte[] d4a = BitConverter.GetBytes(v4a);
					Array.Copy(d4a, 0, bytes, from, 4);
					return 4;

				case ESmppParamType.pCString:
					if (m_ValLength>0)
					{
						Array.Copy(m_ValBytes, 0, bytes, from, m_ValLength);
					}
					// The terminator is written even when empty, so an empty pCString takes one
					// zero byte.
					bytes[from+m_ValLength] = 0;
					return m_ValLength + 1;
				
				case ESmppParamType.pString:
					if (m_ValLength>0)
					{
						Array.Copy(m_ValBytes, 0, bytes, from, m_ValLength);
					}
					// No terminator or length prefix, so the reader must learn the length
					// elsewhere.
					return m_ValLength;
				
				case ESmppParamType.pTlv:
					if (m_Val is CSmppTlv)
					{
						return (m_Val as CSmppTlv).ToBytes(bytes, from);
					}
					return 0;
			}
			
			return 0;
		}
	}

	public class CSmppTlv
	{
		private ushort m_Tag;
		public  ushort Tag
		{
			get {return m_Tag;}
			set {m_Tag = value;}
		}
		private ushort m_Len;
		public  ushort Len
		{
			get {return m_Len;}
		}

		private byte[] m_ValBytes;
		private object m_Val;
		public  object Val
		{
			get {return m_Val;}
			set
			{
				m_Val = value;			
				if (m_Val is string)
				{
					m_ValBytes = Encoding.UTF8.GetBytes(m_Val as string);
				}
				else if (m_Val is byte[])
				{
					m_ValBytes = m_Val as byte[];
				}
				else
				{
					m_ValBytes = null;
				}

				m_Len = 0;
				if (m_ValBytes != null)
				{
					m_Len += (ushort)m_ValBytes.Length;
				}
			}
		}

		public CSmppTlv()
		{}
		public CSmppTlv(ushort tag)
		{
			m_Tag = tag;
		}

		public ushort GetSize()
		{
			// Example: a 3-byte value gives 7 bytes: 2 for the tag, 2 for the length, 3 for the
			// value.
			return (ushort)(4 + m_Len);
		}
		public int ToBytes(byte[] bytes, int from)
		{
			Array.Copy(BitConverter.GetBytes(m_Tag), 0, bytes, from, 2);
			Array.Copy(BitConverter.GetBytes(m_Len), 0, bytes, from + 2, 2);

			if (m_ValBytes != null)
			{
				Array.Copy(m_ValBytes, 0, bytes, from + 4, m_ValBytes.Length);
			}

			return 4+m_Len;
		}
	}
}
