/*
 * Builds a typed Snac from raw SNAC bytes by reading the family and subtype words at the start of
 * the header and comparing them with each known class's static SnacFamily and SnacType. The tests
 * run in a fixed order, and the first match builds that class from the same data, index and count,
 * so the class's own constructor reads the header again and then its body. A pair that matches no
 * class falls through to DataSnac. The static fields are read on every call, so changing one
 * changes where that pair goes.
 */
using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Factury to create <see cref="Snac"/> instances depending on supplied data.
	/// </summary>
	public sealed class SnacFactory
	{
		/// <summary>
		/// Creates an appropriate, initialized <see cref="Snac"/> instance from the
		/// specified array of bytes. The SNAC header must be present.
		/// </summary>
		/// <param name="data">An array of bytes</param>
		/// <param name="index">
		/// A zero-based array-position indicating the start of the contained
		/// data.
		/// </param>
		/// <param name="count">
		/// The number of bytes in the array available for reading.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="data" /> is <c>null</c>.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para>
		/// <paramref name="index" /> is less than zero.
		/// </para>
		/// <para>
		/// -or-
		/// </para>
		/// <para>
		/// <paramref name="count" /> is less than zero.
		/// </para>
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="index" /> + <paramref name="count" /> is greater than
		/// the length of <paramref name="data" />.
		/// </exception>
		/// <exception cref="InvalidSnacException">
		/// <paramref name="data"/>, <paramref name="index"/> and <paramref name="count"/>
		/// does not represent a valid SNAC.
		/// </exception>
		public Snac CreateSnac(byte[] data, int index, int count)
		{
			// NetworkBitConverter reads in network (big-endian) order: the family is the first two
			// bytes at index and the subtype the next two, the same offsets Snac's byte
			// constructor uses. For example, bytes 00 17 00 06 give family 0x17 and subtype 0x06,
			// which selects KeyRequestSnac.
			ushort family = NetworkBitConverter.ToUInt16(data, index);
			ushort subType = NetworkBitConverter.ToUInt16(data, index + 0x02);
			
			// Family 0x17 is shared by the key and authentication classes, so only the subtype
			// separates them: 0x02 authentication request, 0x03 authentication response, 0x06 key
			// request, 0x07 key response.
			if (family == KeyRequestSnac.SnacFamily && subType == KeyRequestSnac.SnacType)
				return new KeyRequestSnac(data, index, count);
			
			// KeyResponseSnac reads a two-byte key length right after the header and copies that
			// many bytes; it does not compare that length with count.
			if (family == KeyResponseSnac.SnacFamily && subType == KeyResponseSnac.SnacType)
				return new KeyResponseSnac(data, index, count);
			
			if (family == AuthenticationRequestSnac.SnacFamily &&
				subType == AuthenticationRequestSnac.SnacType)
			{
				// As a TlvBasedSnac, this reads every byte after the header, count minus the
				// header length, as its TLV chain; the properties then look up tags in that chain.
				return new AuthenticationRequestSnac(data, index, count);
			}
			
			if (family == AuthenticationResponseSnac.SnacFamily &&
				subType == AuthenticationResponseSnac.SnacType)
			{
				return new AuthenticationResponseSnac(data, index, count);
			}
			
			// Family 0x0001 is shared with ClientVersionsSnac; subtype 0x03 selects this branch
			// and 0x17 the next.
			if (family == ServerReadySnac.SnacFamily &&
				subType == ServerReadySnac.SnacType)
			{
				// ServerReadySnac takes the bytes left after the header as two-byte family numbers
				// and drops an odd trailing byte. For example, 15 bytes with a 10-byte header give
				// 5 / 2 = 2 families.
				return new ServerReadySnac(data, index, count);
			}

			// ClientVersionsSnac divides the remaining bytes by FamilyVersion.FixedSize (4). For
			// example, 18 bytes with a 10-byte header give 8 / 4 = 2 entries, and any remainder is
			// ignored.
			if (family == ClientVersionsSnac.SnacFamily &&
				subType == ClientVersionsSnac.SnacType)
			{
				return new ClientVersionsSnac(data, index, count);
			}

			if (family == ServerVersionsSnac.SnacFamily &&
				subType == ServerVersionsSnac.SnacType)
			{
				return new ServerVersionsSnac(data, index, count);
			}
			
			if (family == MessageOfTheDaySnac.SnacFamily &&
				subType == MessageOfTheDaySnac.SnacType)
			{
				return new MessageOfTheDaySnac(data, index, count);
			}
			
			if (family == RateInfoRequestSnac.SnacFamily &&
				subType == RateInfoRequestSnac.SnacType)
			{
				return new RateInfoRequestSnac(data, index, count);
			}
			
			if (family == RateInfoSnac.SnacFamily &&
				subType == RateInfoSnac.SnacType)
			{
				return new RateInfoSnac(data, index, count);
			}
			
			if (family == RateAckSnac.SnacFamily &&
				subType == RateAckSnac.SnacType)
			{
				return new RateAckSnac(data, index, count);
			}
			
			if (family == IcbmRequestParameterInfoSnac.SnacFamily &&
				subType == IcbmRequestParameterInfoSnac.SnacType)
			{
				return new IcbmRequestParameterInfoSnac(data, index, count);
			}
			
			if (family == IcbmParameterInfoSnac.SnacFamily &&
				subType == IcbmParameterInfoSnac.SnacType)
			{
				return new IcbmParameterInfoSnac(data, index, count);
			}

			if (family == IcbmSetParameterInfoSnac.SnacFamily &&
				subType == IcbmSetParameterInfoSnac.SnacType)
			{
				return new IcbmSetParameterInfoSnac(data, index, count);
			}
			
			if (family == LocationRightsRequestSnac.SnacFamily &&
				subType == LocationRightsRequestSnac.SnacType)
			{
				return new LocationRightsRequestSnac (data, index, count);
			}
			
			if (family == LocationRightsSnac.SnacFamily &&
				subType == LocationRightsSnac.SnacType)
			{
				return new LocationRightsSnac (data, index, count);
			}
			
			if (family == SsiRightsRequestSnac.SnacFamily &&
				subType == SsiRightsRequestSnac.SnacType)
			{
				return new SsiRightsRequestSnac (data, index, count);
			}
			
			if (family == SsiRightsSnac.SnacFamily &&
				subType == SsiRightsSnac.SnacType)
			{
				return new SsiRightsSnac (data, index, count);
			}
			
			if (family == ActivateSsiSnac.SnacFamily &&
				subType == ActivateSsiSnac.SnacType)
			{
				return new ActivateSsiSnac(data, index, count);
			}
			
			if (family == MyInfoRequestSnac.SnacFamily &&
				subType == MyInfoRequestSnac.SnacType)
			{
				return new MyInfoRequestSnac(data, index, count);
			}
			
			if (family == ClientReadySnac.SnacFamily &&
				subType == ClientReadySnac.SnacType)
			{
				return new ClientReadySnac(data, index, count);
			}
			
			if (family == OutgoingIcbmSnac.SnacFamily &&
				subType == OutgoingIcbmSnac.SnacType)
			{
				return new OutgoingIcbmSnac(data, index, count);
			}
			
			if (family == IncomingIcbmSnac.SnacFamily &&
				subType == IncomingIcbmSnac.SnacType)
			{
				return new IncomingIcbmSnac(data, index, count);
			}
			
			if (family == IcbmErrorSnac.SnacFamily &&
				subType == IcbmErrorSnac.SnacType)
			{
				return new IcbmErrorSnac(data, index, count);
			}
			
			if (family == ImAckSnac.SnacFamily &&
				subType == ImAckSnac.SnacType)
			{
				return new ImAckSnac(data, index, count);
			}
			
			if (family == SendTypingStateSnac.SnacFamily &&
				subType == SendTypingStateSnac.SnacType)
			{
				return new SendTypingStateSnac(data, index, count);
			}
			
			// Both meta-info branches compare the family with IcqMetaInfoSnac.SnacFamily and take
			// only the subtype from the request or response class.
			if (family == IcqMetaInfoSnac.SnacFamily &&
				subType == IcqMetaInfoRequestSnac.SnacType)
			{
				return new IcqMetaInfoRequestSnac(data, index, count);
			}
			
			if (family == IcqMetaInfoSnac.SnacFamily &&
				subType == IcqMetaInfoResponseSnac.SnacType)
			{
				return new IcqMetaInfoResponseSnac(data, index, count);
			}
			
			if (family == SsiDataRequestSnac.SnacFamily &&
				subType == SsiDataRequestSnac.SnacType)
			{
				return new SsiDataRequestSnac(data, index, count);
			}
			
			if (family == SsiDataSnac.SnacFamily &&
				subType == SsiDataSnac.SnacType)
			{
				return new SsiDataSnac(data, index, count);
			}
			
			if (family == SsiDataCheckSnac.SnacFamily &&
				subType == SsiDataCheckSnac.SnacType)
			{
				return new SsiDataCheckSnac(data, index, count);
			}
			
			if (family == SsiUnchangedSnac.SnacFamily &&
				subType == SsiUnchangedSnac.SnacType)
			{
				return new SsiUnchangedSnac(data, index, count);
			}
			
			if (family == SsiCreateItemsSnac.SnacFamily &&
				subType == SsiCreateItemsSnac.SnacType)
			{
				return new SsiCreateItemsSnac(data, index, count);
			}
			
			if (family == SsiModifyItemsSnac.SnacFamily &&
				subType == SsiModifyItemsSnac.SnacType)
			{
				return new SsiModifyItemsSnac(data, index, count);
			}
			
			if (family == SsiDeleteItemsSnac.SnacFamily &&
				subType == SsiDeleteItemsSnac.SnacType)
			{
				return new SsiDeleteItemsSnac(data, index, count);
			}
			
			if (family == SsiAckSnac.SnacFamily &&
				subType == SsiAckSnac.SnacType)
			{
				return new SsiAckSnac(data, index, count);
			}

			// When two classes share both the family and the subtype, the earlier test wins, so
			// moving a block can change which class a pair produces.
			if (family == AuthorizationRequestSnac.SnacFamily &&
				subType == AuthorizationRequestSnac.SnacType)
			{
				return new AuthorizationRequestSnac (data, index, count);
			}
			
			if (family == UserMovedOnlineSnac.SnacFamily &&
				subType == UserMovedOnlineSnac.SnacType)
			{
				return new UserMovedOnlineSnac (data, index, count);
			}
			
			if (family == UserMovedOfflineSnac.SnacFamily &&
				subType == UserMovedOfflineSnac.SnacType)
			{
				return new UserMovedOfflineSnac (data, index, count);
			}
			
			// Every unmatched pair lands here, so the method never returns null. Exceptions thrown
			// by the chosen constructor on malformed data reach the caller unchanged.
			return new DataSnac(data, index, count);
		}
	}
}
