/*
 * Holds one serializable license record and orders licenses by product id, then type id, then a
 * date taken from its attached parameters.
 */
using System;
namespace lanvaria.Objects {
	/// <summary>
	/// Summary description for LLicense.
	/// </summary>
	[System.Serializable()]
	public class LLicense : IComparable {
		public int ProductId;
		public int TypeId;
		public bool TypeIsMain;
		public bool IsBlocked;
		public bool IsDeleted;
		public int SortCategory { get { return TypeId; } }
		/// <summary>
		/// Periodical licenses sort by their period start and all others by their creation date.
		/// </summary>
		public DateTime SortDate { get { return LicenseParams.Periodical ? LicenseParams.PeriodStart : CreationDate; } }

		public int CompareTo(object obj) {
			LLicense l = obj as LLicense;
			// A null or non-license argument returns -1, so this instance sorts before it.
			if (l == null) return -1;
			if (ProductId != l.ProductId) return ProductId.CompareTo(l.ProductId);
			if (SortCategory != l.SortCategory) return SortCategory.CompareTo(l.SortCategory);
			return SortDate.CompareTo(l.SortDate);
		}

		public int Index = -1;
		public System.Guid Id = System.Guid.Empty;
		public string ProductName = "";
		public string Name = "";
		public string PublicString = "";
		public string XmlParamsValue = "";
		public DateTime CreationDate = DateTime.MinValue;
		public LLicensedParams LicenseParams = new LLicensedParams();
	}
}
