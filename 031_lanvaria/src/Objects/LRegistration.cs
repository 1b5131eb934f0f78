/*
 * Serializable data record for one registration: activation and period dates, product and hardware
 * codes, company contact details, and flags for the blocked and deleted states. It has no methods.
 */
using System;

namespace lanvaria.Objects
{
	[Serializable]
	public class LRegistration {
    
		public int Serial;
		public bool CompanyTrial;
		public bool IsBlocked = false;
		public bool IsDeleted = false;

		public int HWType;
		public int GeneralProductCode;
		public int GeneralProductType;
		public int CoderVersion;

		public string ActivationCode = "";
		public DateTime StartPeriod = DateTime.MinValue;
		public DateTime StopPeriod = DateTime.MinValue;
		public DateTime SrvLastConfirmDate = DateTime.MinValue;

		public string CompanyName = "";
		public string CompanyCity = "";
		public string CompanyPhone = "";
		public string CompanyEmail = "";
		public string RegInfo = "";
		public string DongleId9 = "";
		public DateTime ActivationDate = DateTime.MinValue;
		public DateTime CreationDate = DateTime.MinValue;
		public string GeneralProductName = "";

		/// <summary>
		/// The byte-array fields start as one-element arrays and the Guid fields as Guid.Empty, so
		/// none of them is null on a new instance.
		/// </summary>
		public byte[] CodeS = new byte[1];
		public byte[] CodeW = new byte[1];
		public Guid CodeG = Guid.Empty;
		public Guid CodeU = Guid.Empty;
		public byte[] CodeF = new byte[1];
		public byte[] CodeM = new byte[1];
		public byte[] CodeP = new byte[1];
		public byte[] CodeQ = new byte[1];

  }

} // namespace
