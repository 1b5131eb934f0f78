/*
 * Request form of the ICQ meta information SNAC, using SnacType 0x02. Constructors either build a
 * request from owner, info type and payload, or parse one from a byte range. InfoSubType exposes
 * the base numeric subtype as IcqMetaRequestSubType.
 */
using System.Diagnostics.CodeAnalysis;

namespace lanvaria.Objects.ICQ2
{
	public class IcqMetaInfoRequestSnac : IcqMetaInfoSnac
	{
		public static ushort SnacType = 0x02;

		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaInfoType infoType, byte[] infoData)
			: base(ownerUin, infoType, infoData, SnacType)
		{
		}

		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaInfoType infoType, IByteConvertible infoData)
			: base(ownerUin, infoType, infoData, SnacType)
		{
		}

		/// <summary>
		/// These overloads fix the info type to InformationRequest, then store the subtype after
		/// the base constructor runs.
		/// </summary>
		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaRequestSubType infoSubType, byte[] infoData)
			: this(ownerUin, IcqMetaInfoType.InformationRequest, infoData)
		{
			InfoSubType = infoSubType;
		}

		public IcqMetaInfoRequestSnac(int ownerUin, IcqMetaRequestSubType infoSubType, IByteConvertible infoData)
			: this(ownerUin, IcqMetaInfoType.InformationRequest, infoData)
		{
			InfoSubType = infoSubType;
		}

		public IcqMetaInfoRequestSnac(byte[] data, int index, int count)
			: base(data, index, count)
		{
		}

		/// <summary>
		/// Hides the base ushort property, casting both ways over the same stored value.
		/// </summary>
		public new IcqMetaRequestSubType InfoSubType
		{
			get { return (IcqMetaRequestSubType)base.InfoSubType; }
			set { base.InfoSubType = (ushort)value; }
		}
	}
}
