using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// An internal number of the server's number plan: the digits dialled (Prefix), its
	/// description, whether it shows on the staff panel, and what a call to it does (Actions,
	/// the first one used).
	/// </summary>
	[Serializable]
	public class CNumberPlan : IComparable
	{
		public Guid ID;
		public string Prefix = "";
		public string Description = "";
		public bool Visible = true;
		public List<CNumberAction> Actions = new List<CNumberAction>();

		/// <summary>Whether the admin may change or delete the number: the server's own service numbers are fixed.</summary>
		public bool CanEditNumber()
		{
			return Actions.Count == 0 || Actions[0].Type != EIntNumberType.intRuleExtSrv;
		}

		/// <summary>Numbers sort by their digits.</summary>
		public int CompareTo(object obj)
		{
			CNumberPlan np = obj as CNumberPlan;
			return String.Compare(Prefix, np == null ? null : np.Prefix, StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return Prefix;
		}
	}

	[Serializable]
	public class NumberPlanCollection : List<CNumberPlan>
	{
		public CNumberPlan GetById(Guid id)
		{
			return Find(delegate(CNumberPlan np) { return np.ID == id; });
		}
	}

	/// <summary>
	/// What a call to a number does: its kind, and the object it reaches (a rule of whom to ring,
	/// an IVR scenario or a number by Address, a department by ReactID, a service action by
	/// SpecialType).
	/// </summary>
	[Serializable]
	public class CNumberAction
	{
		public Guid ID;
		public EIntNumberType Type;
		public Guid ReactID;
		public object ReactObject;
		public string Address = "";
		public int SpecialType;
		public bool AllowShare;
		public CNumberPlan NumberPlan;
	}

	/// <summary>A rule of whom a number rings, in which time intervals, and how the hunt goes.</summary>
	[Serializable]
	public class CRule
	{
		/// <summary>The hunt modes, in the order the number editor lists them.</summary>
		public enum EMode
		{
			Table = 0,
			Direct = 1,
			Circle = 2,
			Random = 3,
			MaxFree = 4,
			MinTalkDay = 5,
			MinTalkDayHunt = 6,
			/// <summary>The names the number list gives the time-table mode.</summary>
			Default = Table,
			Sequence = Table,
		}

		public Guid ID;
		public string Name = "";
		public EMode HuntMode = EMode.Default;
		public RuleRecordCollection RuleRec = new RuleRecordCollection();
	}

	/// <summary>One object a rule rings (a user, line, number, stream or outside number) and its time interval.</summary>
	[Serializable]
	public class CRuleRecord
	{
		public Guid ID;
		public EInnerPhAddress AddrType;
		public Guid ReactID;
		public object ReactObject;
		/// <summary>The outside number, or the account in a stream.</summary>
		public string Account = "";
		public string Caption = "";
		public int StartTime;
		public int FinishTime;
	}

	[Serializable]
	public class RuleRecordCollection : List<CRuleRecord>
	{
	}
}
