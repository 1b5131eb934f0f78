using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>How a transfer line is drawn: straight, as a broken line, or curved; Over is drawn above the objects.</summary>
	public enum ETransferLineType
	{
		Straight = 0,
		Line = 1,
		Curved = 2,
		Over = 3,
	}

	/// <summary>
	/// The sense of a transfer line: which way out of its first object it stands for (the property
	/// of that object holding the second object), and so how it is drawn.
	/// </summary>
	public enum ETransferLineSense
	{
		Unknown = 0,
		Transfer,
		TransferTrue,
		TransferFalse,
		TransferBack,
		TransferBusy,
		TransferNotRespond,
		TransferTimeout,
		TransferMaxCountExceed,
		TransferOutPeriod,
		TransferOutTimeTable,
		TransferTaskNotFound,
		TransferParameters,
		TransferError,
		Pairs,
		MenuPair,
		Call,
		NoCondition,
		Normal,
		True,
		False,
		Menu,
	}

	/// <summary>
	/// A transfer line of a script's scheme: from object1 to object2, with its sense, its caption,
	/// the property of object1 it stands for, how it is drawn, and the points it is drawn through.
	/// </summary>
	[Serializable]
	public class CTransferLine
	{
		public CObject object1;
		public CObject object2;
		private ETransferLineSense m_Sense;
		private string m_Title = "";
		private string m_PropertyName = "";
		private ETransferLineType m_Type = ETransferLineType.Straight;
		private ArrayList m_Points = new ArrayList();

		public CTransferLine()
		{
		}

		public CTransferLine(CObject obj1, CObject obj2, ETransferLineSense sense, string title, string propertyname)
		{
			object1 = obj1;
			object2 = obj2;
			m_Sense = sense;
			Title = title;
			PropertyName = propertyname;
		}

		public ETransferLineSense Sense { get { return m_Sense; } set { m_Sense = value; } }
		public string Title { get { return m_Title; } set { m_Title = value ?? ""; } }
		public string PropertyName { get { return m_PropertyName; } set { m_PropertyName = value ?? ""; } }
		public ETransferLineType Type { get { return m_Type; } set { m_Type = value; } }
		/// <summary>The points (System.Drawing.Point) the line is drawn through, from object1 to object2.</summary>
		public ArrayList Points { get { return m_Points; } set { m_Points = value ?? new ArrayList(); } }
	}
}
