using System;

namespace lanvaria.Objects
{
	/// <summary>A change of an operator's state, as the state journal lists it.</summary>
	[Serializable]
	public class CUserStateInfo
	{
		public EUserState state;
		public DateTime date;
		/// <summary>The note of the change.</summary>
		public string info = "";
		/// <summary>Whether the operator made the change himself.</summary>
		public bool self;
	}
}
