using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Представляет набор элементов Mirabilis TLV.
	/// </summary>
	/// <remarks>Вместо массивов и других классов, применяется
	/// все те же массивы байтов. В этих массивах не учитывается Type и Length,
	/// так что используйте вспомогательные функции MirabilisTlv,
	/// они все сделают сами.
	/// Mirabilis TLV отличается от TLV Oscar'а тем, что длина записана перед
	/// данными, в двух байтах и в LE порядке байт.</remarks>
	[Serializable]
	public sealed class MirabilisTlvChain : IEnumerable, IByteConvertible
	{
		/// <summary>
		/// ListDictionary keeps insertion order, which sets the record order WriteBytes produces.
		/// </summary>
		private ListDictionary hash = new ListDictionary();
		
		#region Constructors
		public MirabilisTlvChain() { }
		
		// parse
		public MirabilisTlvChain(byte[] data)
			: this(data, 0, data.Length) { }
		
		// parse
		public MirabilisTlvChain(byte[] data, int index, int count)
		{
			if(data == null)	throw new ArgumentNullException("data");
			
			if(index < 0 || index > data.Length)	throw new ArgumentOutOfRangeException("index");
			if(count < 0 || count > data.Length - index)	throw new ArgumentOutOfRangeException("count");
			
			int i = index;
			int end = index + count;
			while(i < end)
			{
				// Each record is a 4-byte header, type then length, both little-endian: 01 00 03
				// 00 AA BB CC is type 1 with three data bytes.
				if(end - i < 4)
					throw new ArgumentException("Incomplete TLV header.", "data");
				ushort type = LEBitConverter.ToUInt16(data, i); i += 2;
				ushort length = LEBitConverter.ToUInt16(data, i); i += 2;
				if((int)length > end - i)
					throw new ArgumentException("TLV length exceeds available data.", "data");
				byte[] d = new byte[(int)length];
				Array.Copy(data, i, d, 0, (int)length);
				i += length;
				
				// Add throws on a repeated type, so input holding one type twice is rejected.
				hash.Add(type, d);
			}
			// Если запарсилось неправильно, то тут нам уже ничем не подсобить.
		}
		#endregion
		
		/// <summary>
		/// Позволяет получить и изменить значение элемента TLV
		/// по его типу. При установке null - удаляет элемент из цепочки.
		/// Вспомогательные функции находятся в классе MirabilisTlv.
		/// </summary>
		public byte[] this[ushort type]
		{
			// Returns null for a type that is not present.
			get {return (byte[])hash[type];}
			
			set
			{
				if(value == null) hash.Remove(type);
				else hash[type] = value;
			}
		}
		
		#region IEnumerable Members

		/// <summary>
		/// Yields the data arrays only, not their types.
		/// </summary>
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return hash.Values.GetEnumerator();
		}
		#endregion
		
		#region IByteConvertible Members

		public byte[] GetData(ushort type)
		{
			return this[type];
		}
		
		public void SetData(ushort type, byte[] value)
		{
			this[type] = value;
		}
		
		public void Remove(ushort type)
		{
			this[type] = null;
		}
		
		// Взаимодействует с string в цепи (NUL terminated)
		public string GetString(ushort type)
		{
			// The stored value carries its own 2-byte length before the text, on top of the
			// record's length field.
			return MirabilisTlv.DecodeString(this[type]);
		}
		
		public void SetString(ushort type, string value)
		{
			this[type] = MirabilisTlv.EncodeString(value);
		}
		
		public ushort GetShort(ushort type)
		{
			byte[] data = this[type];
			// A missing record reads as 0, the same as a stored zero.
			if(data == null)
				return 0;
			
			return LEBitConverter.ToUInt16(data, 0);
		}
		
		public void SetShort(ushort type, ushort value)
		{
			this[type] = LEBitConverter.GetBytes(value);
		}
		
		public uint GetInt(ushort type)
		{
			byte[] data = this[type];
			if(data == null)
				return 0;
			
			return LEBitConverter.ToUInt32(data, 0);
		}
		
		public void SetInt(ushort type, uint value)
		{
			this[type] = LEBitConverter.GetBytes(value);
		}
		
		public int GetByteLength()
		{
			int length = 0;
			
			foreach(byte[] data in hash.Values)
				length += 2 + 2 + data.Length;
			
			return length;
		}
		
		// Есть смысл наружу пущать поток
		public void WriteBytes(Stream stream)
		{
			foreach(DictionaryEntry ent in hash)
			{
				byte[] data = (byte[])ent.Value;
				// Keys are only ever inserted as ushort, so this cast holds.
				MirabilisTlv.Write((ushort)ent.Key, data, stream);
			}
		}
		
		/// <summary>
		/// Преобразует цепь в массив байтов.
		/// </summary>
		public byte[] ToByteArray()
		{
			// The buffer is sized exactly by GetByteLength; the non-resizable stream would throw
			// if more were written.
			byte[] buffer = new byte[GetByteLength()];
			
			using(MemoryStream ms = new MemoryStream(buffer, true))
			{
				WriteBytes(ms);
			}
			
			return buffer;
		}
		#endregion
	}
}
