using System;
using System.Collections;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A call recording rule, applied in order of Number: whether calls between the abonents of
	/// Abonent1 and Abonent2 (RecordRuleTreeInfo each), in the direction, are recorded.
	/// </summary>
	[Serializable]
	public class RecordRuleInfo : IComparable
	{
		public enum DirectionType
		{
			AllCalls = 0,
			Incoming = 1,
			Outcoming = 2,
		}

		public int Number;
		public bool Record;
		public DirectionType Direction;
		public ArrayList Abonent1 = new ArrayList();
		public ArrayList Abonent2 = new ArrayList();

		/// <summary>Rules go in the order of their numbers.</summary>
		public int CompareTo(object obj)
		{
			RecordRuleInfo r = obj as RecordRuleInfo;
			return r == null ? 1 : Number.CompareTo(r.Number);
		}
	}

	/// <summary>An abonent of a recording rule: a user, a department, a line, or one of the groups of all of them.</summary>
	[Serializable]
	public class RecordRuleTreeInfo
	{
		public enum IDGroupType
		{
			AllAbonents = 0,
			AllUsers = 1,
			Group = 2,
			User = 3,
			UsersOutDep = 4,
			AllIntLines = 5,
			IntLine = 6,
			AllExtLines = 7,
			ExtLine = 8,
		}

		public Guid ID;
		public IDGroupType Type;

		public RecordRuleTreeInfo()
		{
		}

		public RecordRuleTreeInfo(Guid id, IDGroupType type)
		{
			ID = id;
			Type = type;
		}
	}
}
