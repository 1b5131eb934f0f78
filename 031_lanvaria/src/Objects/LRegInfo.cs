/*
 * Serializable data holder for registration details: serial, dongle, hardware-mode and product
 * numbers, plus company contact strings. It has no behaviour.
 */
using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// Summary description for LRegInfo.
	/// </summary>
	[Serializable]
	public class LRegInfo {

		public int Serial;
		public int Dongle;
		public int HWMode;
		public int ProductCode;
		public int ProductType;

		public string CompanyName = "";
		public string CompanyCity = "";
		public string CompanyPhone = "";
		public string CompanyEmail = "";
	}


} // namespace
