using System;
using System.Collections;

namespace lanvaria.Service.ControlEvents
{
	/// <summary>
	/// A control event: a rule the server checks on the call centre, and what it does when the rule
	/// fires (the supervisor's window, a notice to the chosen users, a service script).
	/// </summary>
	[Serializable]
	public abstract class CCEBase
	{
		private ArrayList m_NotifiedObjects = new ArrayList();

		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public bool Active { get; set; }
		public EControlEventActionType ActionType { get; set; }
		public string ActionServiceScript { get; set; } = "";
		/// <summary>The ids of the users notified.</summary>
		public ArrayList NotifiedObjects { get { return m_NotifiedObjects; } set { m_NotifiedObjects = value ?? new ArrayList(); } }
		/// <summary>Where the condition comes from.</summary>
		public abstract EControlEventType SrcType { get; }
		/// <summary>The kind within the source: the ECEPredefined value of a predefined event.</summary>
		public int Type2 { get; set; }

		/// <summary>Creates an event of the source and kind, with the parameters of that kind.</summary>
		public static CCEBase CreateCEObject(EControlEventType srctype, int type2)
		{
			if (srctype == EControlEventType.CCESQL) return new CCESQL();
			CCEBase res;
			switch ((ECEPredefined)type2)
			{
				case ECEPredefined.CCEPredefined_MaxTMLTimeExceed:
				case ECEPredefined.CCEPredefined_OperatorTaskStateExceed:
				case ECEPredefined.CCEPredefined_OperatorTaskStateExceed_Pred:
				case ECEPredefined.CCEPredefined_OperatorTaskStateExceed_Back:
				case ECEPredefined.CCEPredefined_OperatorTaskStateExceed_Post:
				case ECEPredefined.CCEPredefined_OperatorLunchExceed:
					res = new CCEOperatorTimeExceed();
					break;
				case ECEPredefined.CCEPredefined_TaskActiveOperatorsLess:
				case ECEPredefined.CCEPredefined_TaskActiveOperatorsLessPerc:
				case ECEPredefined.CCEPredefined_TaskQueueCountMore:
				case ECEPredefined.CCEPredefined_TaskQueueTimeSecMore:
					res = new CCETaskValue();
					break;
				default:
					res = new CCEOperatorAction();
					break;
			}
			res.Type2 = type2;
			return res;
		}
	}

	/// <summary>A predefined event on what operators do in tasks: whom and which tasks it watches.</summary>
	[Serializable]
	public class CCEOperatorAction : CCEBase
	{
		public override EControlEventType SrcType { get { return EControlEventType.CCEPredefined; } }

		[CCEPropertyInfo("#Операторы", ECEEditorType.CheckCombo, ECEFillEditorType.Operators)]
		public ArrayList Operators { get; set; } = new ArrayList();

		[CCEPropertyInfo("#Задачи", ECEEditorType.CheckCombo, ECEFillEditorType.Tasks)]
		public ArrayList Tasks { get; set; } = new ArrayList();
	}

	/// <summary>A predefined event on a time an operator spends in a state, over its limit.</summary>
	[Serializable]
	public class CCEOperatorTimeExceed : CCEOperatorAction
	{
		/// <summary>The limit, seconds.</summary>
		[CCEPropertyInfo("#Допустимое время", ECEEditorType.Time)]
		public int TimeLimit { get; set; } = 300;
	}

	/// <summary>A predefined event on a figure of a task compared with a value.</summary>
	[Serializable]
	public class CCETaskValue : CCEBase
	{
		public override EControlEventType SrcType { get { return EControlEventType.CCEPredefined; } }

		[CCEPropertyInfo("#Задачи", ECEEditorType.CheckCombo, ECEFillEditorType.Tasks)]
		public ArrayList Tasks { get; set; } = new ArrayList();

		[CCEPropertyInfo("#Сравнение", ECEEditorType.Combo, ECEFillEditorType.CompareType)]
		public lanvaria.Objects.ECompareType Compare { get; set; } = lanvaria.Objects.ECompareType.ctHigher;

		[CCEPropertyInfo("#Значение", ECEEditorType.Integer)]
		public int Value { get; set; }
	}
}
