/*
 * Maps ELogType values to log labels, padding Exception to Information's width; other values give
 * empty.
 */
using System;

namespace lanvaria.LogServer
{	
	public class LogType
	{
		private LogType()
		{
		}

		public static string ToString(ELogType llt)
		{
			switch (llt)
			{
				case ELogType.Exception : return "Exception  ";
				case ELogType.Information	: return "Information";
				default: return "";
			}
		}
	}
}
