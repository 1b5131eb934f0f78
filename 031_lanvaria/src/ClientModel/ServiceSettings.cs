using System;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server's settings as the client keeps them (the Office screens' part).</summary>
	public partial class ServiceSettings
	{
		/// <summary>The office's working time: periods on days of the week.</summary>
		public static CTimePeriods o_WorkTime = new CTimePeriods();
		/// <summary>The price of a minute of a mobile call (the mobile calls summary).</summary>
		public static double d_PriceMobile;
	}
}
