using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// Kind of the phone a workplace item stands for.
	/// </summary>
	public enum EWorkPlaceType
	{
		None = 0,
		ATSPhone,
		Hardware,
		SIPPhone,
		TAPI_MultiLine,
	}

	/// <summary>
	/// A workplace (the operator's place) and its phone items.
	/// </summary>
	[Serializable]
	public class CWorkPlace
	{
		private Guid m_Id;
		private string m_Name = "";
		private string m_Number = "";
		private EWorkPlaceType m_WPType;
		private WorkPlaceCollection m_ChildItems = new WorkPlaceCollection();

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// The internal number of the phone item.
		/// </summary>
		public string Number
		{
			get { return m_Number; }
			set { m_Number = value; }
		}

		public EWorkPlaceType WPType
		{
			get { return m_WPType; }
			set { m_WPType = value; }
		}

		public WorkPlaceCollection ChildItems
		{
			get { return m_ChildItems; }
			set { m_ChildItems = value; }
		}

		public override string ToString()
		{
			return m_Name;
		}
	}

	[Serializable]
	public class WorkPlaceCollection : List<CWorkPlace>
	{
	}
}
