/*
 * Response form of the ICQ meta information SNAC, using SnacType 0x03, with InfoSubType typed as
 * IcqMetaResponseSubType.
 */
using System.Diagnostics.CodeAnalysis;

namespace lanvaria.Objects.ICQ2
{
	public class IcqMetaInfoResponseSnac : IcqMetaInfoSnac
	{
		public static ushort SnacType = 0x03;

		public IcqMetaInfoResponseSnac(int ownerUin, IcqMetaInfoType infoType, byte[] infoData)
			: base(ownerUin, infoType, infoData, SnacType)
		{
		}

		/// <summary>
		/// Fixes the info type to InformationResponse before setting the subtype.
		/// </summary>
		public IcqMetaInfoResponseSnac(int ownerUin, IcqMetaResponseSubType infoSubType, byte[] infoData)
			: this(ownerUin, IcqMetaInfoType.InformationResponse, infoData)
		{
			InfoSubType = infoSubType;
		}

		public IcqMetaInfoResponseSnac(byte[] data, int index, int count)
			: base(data, index, count)
		{
		}

		public new IcqMetaResponseSubType InfoSubType
		{
			get { return (IcqMetaResponseSubType)base.InfoSubType; }
			set { base.InfoSubType = (ushort)value; }
		}
	}
}
