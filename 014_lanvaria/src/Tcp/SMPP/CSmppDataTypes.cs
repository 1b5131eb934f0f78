/*
 * Models SMPP fields and TLV optional parameters and writes them into a byte buffer the caller
 * supplies. Each type reports its encoded length through GetSize. ToBytes writes exactly that many
 * bytes and returns the count. A caller can therefore size a buffer from the sizes, then write
 * fields one after another by advancing the offset.
 */
using System;
using System.Text;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppParam
	{
		private ESmppParamType m_Type = ESmppParamType.pInt4;
		private ushort m_ValLength = 0;
		private byte[] m_ValBytes = null;
		private object m_Val = null;

		public ESmppParamType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}

		public object Val
		{
			get
			{
				return m_Val;
			}
			set
			{
				// Strings are stored as their UTF-8 bytes and byte arrays as they are. Numbers
				// keep no bytes, so their length stays 0 and they are encoded from m_Val according
				// to Type.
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

				m_ValLength = 0;
				if (m_ValBytes != null)
				{
					// The ushort cast keeps only the low 16 bits, so a 70000-byte value would
					// record 4464.
					m_ValLength += (ushort) m_ValBytes.Length;
				}
			}
		}

		public CSmppParam()
		{
		}

		public CSmppParam(ESmppParamType type)
		{
			m_Type = type;
		}

		public CSmppParam(ESmppParamType type, object val)
		{
			m_Type = type;
			Val = val;
		}

		public uint GetSize()
		{
			switch(m_Type)
			{
				case ESmppParamType.pInt1:
					return 1;

				case ESmppParamType.pInt2:
					return 2;

				case ESmppParamType.pInt4:
					return 4;

				case ESmppParamType.pCString:
					// Adds one for the terminating zero byte: "abc" takes 3 + 1 = 4, and a null or
					// empty value takes 1.
					return m_ValLength + 1u;

				case ESmppParamType.pString:
					return m_ValLength;

				case ESmppParamType.pTlv:
					if (m_Val is CSmppTlv)
					{
						return (m_Val as CSmppTlv).GetSize();
					}
					else
					{
						return 0;
					}

				default:
					return 0;
			}
		}

		public int ToBytes(byte[] bytes, int from)
		{
			switch(m_Type)
			{
				case ESmppParamType.pInt1:
					// A missing numeric value is written as 0 and stays stored as 0 afterwards.
					if (m_Val == null)
					{
						m_Val = 0;
					}
					// Convert.ToByte throws for values outside 0..255, and only the first byte
					// that BitConverter produces is copied.
					byte[] bi1 = BitConverter.GetBytes( Convert.ToByte(m_Val) );
					Array.Copy(bi1, 0, bytes, from, 1);
					return 1;

				case ESmppParamType.pInt2:
					if (m_Val == null)
					{
						m_Val = 0;
					}
					// Multi-byte integers are copied in BitConverter's order, which follows the
					// machine's byte order.
					byte[] bi2 = BitConverter.GetBytes( Convert.ToUInt16(m_Val) );
					Array.Copy(bi2, 0, bytes, from, 2);
					return 2;
                
				case ESmppParamType.pInt4:
					if (m_Val == null)
					{
						m_Val = 0;
					}
					byte[] bi4 = BitConverter.GetBytes( Convert.ToUInt32(m_Val) );
					Array.Copy(bi4, 0, bytes, from, 4);
					return 4;

				case ESmppParamType.pCString:
					if ( m_ValLength > 0 )
					{
						Array.Copy(m_ValBytes, 0, bytes, from, m_ValLength);
					}
					bytes[from + m_ValLength] = 0;
					return m_ValLength + 1;

				case ESmppParamType.pString:
					if ( m_ValLength > 0 )
					{
						Array.Copy(m_ValBytes, 0, bytes, from, m_ValLength);
					}
					return m_ValLength;

				case ESmppParamType.pTlv:
					if (m_Val is CSmppTlv)
					{
						return (m_Val as CSmppTlv).ToBytes(bytes, from);
					}
					else
					{
						return 0;
					}

				default:
					return 0;
			}
		}
	}

	public class CSmppTlv
	{
		private ushort m_Tag = 0;
		private ushort m_Len = 0;
		private byte[] m_ValBytes = null;
		private object m_Val = null;

		public ushort Tag
		{
			get
			{
				return m_Tag;
			}
			set
			{
				m_Tag = value;
			}
		}

		public ushort Len
		{
			get
			{
				return m_Len;
			}
		}

		public object Val
		{
			get
			{
				return m_Val;
			}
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
					m_Len += (ushort) m_ValBytes.Length;
				}
			}
		}

		public CSmppTlv()
		{
		}

		public CSmppTlv(ushort tag)
		{
			m_Tag = tag;
		}

		public ushort GetSize()
		{
			// Four header bytes, two for the tag and two for the length, come before the value: a
			// value of "ab" gives 4 + 2 = 6.
			return (ushort) (4 + m_Len);
		}

		public int ToBytes(byte[] bytes, int from)
		{
			Array.Copy( BitConverter.GetBytes(m_Tag), 0, bytes, from+0, 2);
			Array.Copy( BitConverter.GetBytes(m_Len), 0, bytes, from+2, 2);

			if (m_ValBytes != null)
			{
				Array.Copy(m_ValBytes, 0, bytes, from+4, m_ValBytes.Length);
			}

			return 4 + m_Len;
		}

	}



}
