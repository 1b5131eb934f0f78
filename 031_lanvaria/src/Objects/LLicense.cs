using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// Summary description for LLicense.
	/// </summary>
	[Serializable]
	public class LLicense : IComparable {
		
		/// <summary> Параметры лицензии </summary>
		public LLicensedParams LicenseParams = new LLicensedParams();

		/// <summary>
		/// Index starts at -1 and Id at Guid.Empty until the licence is given real values.
		/// </summary>
		public int Index = -1;
		public Guid Id = Guid.Empty;
		public int ProductId;
		public string ProductName = "";
		public int TypeId;
		public string Name = "";
		public string PublicString = "";
		public string XmlParamsValue = "";
		public DateTime CreationDate = DateTime.MinValue;
		public DateTime DownloadDate = DateTime.MinValue;
		public bool TypeIsMain = false;
		public bool IsBlocked = false;
		public bool IsDeleted = false;


		// ==========================================================
		//   Для сортировки
		// ==========================================================
		/// <summary>
		/// Дата, по которой сортируются лицензии одинаковой категории:
		/// для периодических лицензий - дата начала действия
		/// для бессрочных - дата создания
		/// </summary>
		public DateTime SortDate {
			// Periodical licences sort by PeriodStart, perpetual ones by CreationDate, so both
			// kinds fall on one timeline within a category.
			get {
				if (LicenseParams.Periodical)
					return LicenseParams.PeriodStart;
				else
					return CreationDate;
			}
		}
		/// <summary>
		/// Категория для сортировки: идентификатор типа лицензии
		/// </summary>
		public int SortCategory {
			get {return TypeId;}
		}
		/// <summary>
		/// The order is ProductId first, then TypeId, then SortDate. A null or a non-LLicense
		/// always compares as -1, so it is never reported equal, even to itself.
		/// </summary>
		public int CompareTo (object obj) {
			LLicense license = obj as LLicense;
			if (license != null) {
				if (ProductId != license.ProductId)
					return ProductId.CompareTo(license.ProductId);
				else if (SortCategory != license.SortCategory)
					return SortCategory.CompareTo(license.SortCategory);
				else
					return SortDate.CompareTo(license.SortDate);
			} else
				return -1;
		}
	}

} // namespace
