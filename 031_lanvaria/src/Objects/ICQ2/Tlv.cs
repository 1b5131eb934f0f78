/*
 * Stores and serializes type-length-value records. TlvChain keeps each record's value bytes in a
 * ListDictionary keyed by its ushort type, and fills it either by parsing a byte range or through
 * typed setters. Tlv.Write emits one record as a four-byte header (type, then length, via
 * NetworkBitConverter) followed by the value. ToByteArray sizes its buffer with GetByteLength and
 * then writes through WriteBytes, so both must count four header bytes per entry.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace lanvaria.Objects.ICQ2 {

    #region TlvChain

    [Serializable]
    public sealed class TlvChain : System.Collections.IEnumerable, IByteConvertible {
        private ListDictionary hash = new ListDictionary();
        /// <summary>
        /// SetFlag stores this zero-length value, so a flag entry takes only its four header bytes.
        /// </summary>
        public static readonly byte[] EmptyByteArray = new byte[0];

        #region Constructors
        public TlvChain() {
        }

        public TlvChain(byte[] data) : this(data, 0, data.Length) {}
        /// <summary>
        /// Reads records back to back until the position reaches index + byteCount, so byteCount
        /// limits bytes, not records. A repeated type makes ListDictionary.Add throw an
        /// ArgumentException, and a length running past the array makes Array.Copy throw.
        /// </summary>
        public TlvChain(byte[] data, int index, int byteCount) {
            if(data == null)
                throw new ArgumentNullException("data");

            int index2 = index, x = index + byteCount;
            ushort type;
            ushort length;
            byte[] value;

            while(index2 < x) {
                type       = NetworkBitConverter.ToUInt16(data, index2);
                index2    += 2;

                length     = NetworkBitConverter.ToUInt16(data, index2);
                index2    += 2;

                value      = new byte[length];
                Array.Copy(data, index2, value, 0, length);
                index2    += length;
                
                hash.Add(type, value);
            }
        }
	
        /// <summary>
        /// Unlike the constructor, this reads exactly tlvCount records with no end bound, so the
        /// caller must supply the count, as UserInfo does.
        /// </summary>
        public static TlvChain FromData(byte[] data, int index, int tlvCount) {
            if(data == null)
                throw new ArgumentNullException("data");

            TlvChain chain = new TlvChain();
            ushort type;
            ushort length;
            byte[] value;
            int index2 = index;

            for(int i = 0; i < tlvCount; i++) {
                type       = NetworkBitConverter.ToUInt16(data, index2);
                index2    += 2;

                length     = NetworkBitConverter.ToUInt16(data, index2);
                index2    += 2;

                value      = new byte[length];
                System.Array.Copy(data, index2, value, 0, length);
                index2    += length;

                chain.hash.Add(type, value);
            }

            return chain;
        }
        #endregion

        /// <summary>
        /// Getting an absent type returns null, as ListDictionary does for a missing key. Setting
        /// null removes the entry, which Remove and SetString rely on.
        /// </summary>
        public byte[] this[ushort type] {
            get {
                return (byte[]) hash[type];
            }

            set {
                if(value == null)
                    hash.Remove(type);
                else
                    hash[type] = value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return hash.Values.GetEnumerator();
        }

        public byte[] GetData(ushort type) {
            return this[type];
        }

        public void SetData(ushort type, byte[] value) {
            this[type] = value;
        }

        public void SetFlag(ushort type) {
            this[type] = EmptyByteArray;
        }

        public void Remove(ushort type) {
            this[type] = null;
        }

        public string GetString(ushort type) {
            byte[] value = this[type];
            if(value == null)
                return null;
            else
                return Tlv.Encoding.GetString(value);
        }

        /// <summary>
        /// Looks for embedded text: a two-byte big-endian length, a two-byte charset, a flags byte,
        /// a status byte, then the text. Only the first 14 bytes are scanned for a length that
        /// equals the bytes after it. If nothing matches, the whole value is decoded with
        /// Tlv.Encoding.
        /// </summary>
        public string GetMessageString(ushort type) {
            byte[] value = this[type];
            if(value == null) {
                return null;
            }
            else {
                int indexf = Math.Min(14, value.Length);
                byte prevc = 0;
                int startb = 0;
                // If bytes 8–9, read in platform byte order by BitConverter, equal the bytes after
                // offset 10, the scan starts at 8. prevc is still 0 there, so the first candidate
                // length is the byte at 8 alone.
                if(value.Length >= 10 && BitConverter.ToUInt16(value, 8) == value.Length - 10) {
                    startb = 8;
                }
                for(int i = startb; i < indexf; i++) {
                    byte c1 = value[i];
                    int v1 = prevc * 256 + c1;
                    int v2 = value.Length - i - 1;
                    // Example: in a 20-byte value with bytes 2 and 3 holding 0 and 16, at i = 3 v1
                    // = 16 and v2 = 20 - 3 - 1 = 16. The charset is read from bytes 4–5, and 12
                    // bytes of text run from index 8 to the end. v2 >= 4 ensures the four fields
                    // fit.
                    if(v1 == v2 && v2 >= 4) {
                        int cs = value[i + 1] * 256 + value[i + 2];
                        byte flags = value[i + 3];
                        byte status = value[i + 4];
                        int cindex = i + 4 + 1;
                        string message = "";
                        // Only charset 2 decodes as big-endian UCS-2, and every other value uses
                        // Encoding.Default.
                        switch (cs) {
                            
                            case 0:
                            case 3: // Default
                                message = Encoding.Default.GetString(value, cindex, v2 - 4);
                                return message;
                            case 2: // ucs-2
                                message = Encoding.BigEndianUnicode.GetString(value, cindex, v2 - 4);
                                return message;

                            default: // Default
                                message = Encoding.Default.GetString(value, cindex, v2 - 4);
                                return message;
                        }
                    }
                    prevc = c1;
                }
                return Tlv.Encoding.GetString(value);
            }
        }

        public void SetString(ushort type, string value) {
            if(value == null)
                this[type] = null;
            else
                this[type] = Tlv.Encoding.GetBytes(value);
        }

        /// <summary>
        /// An absent type yields 0, the same as a stored zero.
        /// </summary>
        public ushort GetShort(ushort type) {
            byte[] value = this[type];
            if(value == null)
                return 0;
            else
                return NetworkBitConverter.ToUInt16(value, 0);
        }

        public void SetShort(ushort type, ushort value) {
            this[type] = NetworkBitConverter.GetBytes(value);
        }

        public uint GetInt(ushort type) {
            byte[] value = this[type];
            if(value == null)
                return 0;
            else
                return NetworkBitConverter.ToUInt32(value, 0);
        }

        public void SetInt(ushort type, uint value) {
            this[type] = NetworkBitConverter.GetBytes(value);
        }

        public int GetByteLength() {
            int byteCount = 0;
            foreach(byte[] value in hash.Values) {
                byteCount += 4 + value.Length;
            }
            return byteCount;		
        }

        public int Count {
            get {
                return hash.Count;
            }
        }

        #region Read/Write
        public void WriteBytes(Stream stream) {
            foreach(DictionaryEntry de in hash) {
                byte[] value = (byte[]) de.Value;
                Tlv.Write((ushort) de.Key, value, stream);
            }
        }

        public byte[] ToByteArray() {
            byte[] data = new byte[GetByteLength()];
            // The MemoryStream wraps the preallocated array at a fixed size, so WriteBytes fills
            // data directly.
            using(MemoryStream ms = new MemoryStream(data, true)) {
                WriteBytes(ms);
            }
            return data;
        }
        #endregion
    }
    #endregion

    #region Tlv

    public sealed class Tlv {
        /// <summary>
        /// Static, so changing it affects the string methods of every chain and UserInfo's screen
        /// name.
        /// </summary>
        internal static Encoding Encoding = Encoding.Default;
        public static readonly DateTime NullDate = new DateTime(1970, 1, 1);
        #region Constructors
        private Tlv() {}
		#endregion

        /// <summary>
        /// Throws on null data before writing, so target is left untouched. The length field is
        /// data.Length cast to ushort.
        /// </summary>
        public static void Write(ushort type, byte[] data, Stream target) {
            if(data == null)
                throw new ArgumentNullException("data");

            byte[] b = new byte[4];
            NetworkBitConverter.PutBytes(b, 0, type);
            NetworkBitConverter.PutBytes(b, 2, (ushort) data.Length);
            target.Write(b, 0, b.Length);
            target.Write(data, 0, data.Length);
        }
    }
    #endregion
}
