/*
 * Holds one user record as a screen name, a warning level and a TlvChain of further attributes.
 * Its wire layout is a one-byte name length, the name in Tlv.Encoding, a two-byte warning level, a
 * two-byte TLV count, then the TLVs. The byte-array constructor parses this layout, WriteBytes
 * emits it, and GetByteLength must sum the same fields. UserFlags, IdleMins and IcqStatus map to
 * TLV types 1, 4 and 6 in the chain.
 */
using System;
using System.Security;
using System.IO;

namespace lanvaria.Objects.ICQ2 {
    public sealed class UserInfo : IByteConvertible {
        private TlvChain chain;
        private string screenname;
        private ushort warningLevel;

        #region Constructors
        /// <summary>
        /// Assigning through Screenname makes a null name throw before the chain is created.
        /// </summary>
        public UserInfo(string screenname) {
            Screenname = screenname;
            chain = new TlvChain();
        }
		
        public UserInfo(byte[] data, int index, int count) {
			int index2 = index;

			// The first byte gives the name's length in bytes, and the name is decoded from the
			// bytes after it.
			screenname   = Tlv.Encoding.GetString(data, index2 + 1, data[index2]);
			index2      += 1 + data[index2];
			warningLevel = NetworkBitConverter.ToUInt16(data, index2);
			index2      += 2;
			
			// we only need to read 1 TlvChain which succeeds this UserInfo instance.
			chain        = TlvChain.FromData(data, index2 + 2, NetworkBitConverter.ToUInt16(data, index2));

        }
		#endregion

        /// <summary>
        /// Example: a 5-byte name and one TLV with a 4-byte value give 1 + 5 + 4 + (4 + 4) = 18
        /// bytes.
        /// </summary>
        public int GetByteLength() {
			return 1 +
				Tlv.Encoding.GetByteCount(screenname) + // actual length
				4 +                                     // warning + tlvCount
				chain.GetByteLength();                  // TLV data
        }
		
        public void WriteBytes(Stream stream) {
			// Write the user info header
			byte[] nameData = Tlv.Encoding.GetBytes(screenname);
			stream.WriteByte((byte) nameData.Length);
			stream.Write(nameData, 0, nameData.Length);
			// Write the warning level and TLV count (number of top level TLVs in this user info)
			stream.Write(NetworkBitConverter.GetBytes(warningLevel), 0, 2);
			stream.Write(NetworkBitConverter.GetBytes((ushort) chain.Count), 0, 2);
			// Write the user info data
			chain.WriteBytes(stream);
        }
		
		public string Screenname {
			get {
				return screenname;
			}

			set {
				if(value == null) {
					throw new ArgumentNullException("screenname");
				}
				else {
					screenname = value;
				}
			}
        }

        public ushort WarningLevel {
            get {
                return warningLevel;
            }

            set {
                warningLevel = value;
            }
        }

        public UserClass UserFlags {
            get {
                // An absent type 1 reads as 0, since GetInt returns 0 for missing entries.
                return (UserClass) chain.GetInt(1);
            }

            set {
                chain.SetInt(1, (uint) value);
            }
        }

        public ushort IdleMins {
            get {
                return chain.GetShort(4);
            }

            set {
                chain.SetShort(4, value);
            }
        }

        public IcqStatus IcqStatus {
            get {
                return (IcqStatus)chain.GetInt(6);
            }
            set {
                chain.SetInt(6, (uint) value);
            }
        }
    }
}
