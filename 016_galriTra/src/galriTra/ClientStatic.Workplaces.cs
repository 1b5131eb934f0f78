using System;
using lanvaria.Objects;

namespace galriTra
{
	public static partial class ClientStatic
	{
		/// <summary>The audio codecs an IP phone may use, by their RTP payload type.</summary>
		public static CIntString[] Admin_WP_GetIPCodecs()
		{
			return new CIntString[]
			{
				new CIntString(0, "G.711 u-law (PCMU)"),
				new CIntString(8, "G.711 A-law (PCMA)"),
				new CIntString(3, "GSM"),
				new CIntString(9, "G.722"),
				new CIntString(18, "G.729"),
			};
		}
	}
}
