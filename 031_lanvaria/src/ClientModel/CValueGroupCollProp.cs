using System;
using System.Collections;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>A phrase (value) and the code of the group it falls into.</summary>
	[Serializable]
	public class CValueGroup
	{
		private string m_ItemValue = "";
		private string m_GroupValue = "";

		public CValueGroup()
		{
		}

		public CValueGroup(string itemvalue, string groupvalue)
		{
			ItemValue = itemvalue;
			GroupValue = groupvalue;
		}

		public string ItemValue { get { return m_ItemValue; } set { m_ItemValue = value ?? ""; } }
		public string GroupValue { get { return m_GroupValue; } set { m_GroupValue = value ?? ""; } }
	}

	/// <summary>The values a script object groups, each with its group's code (CValueGroup).</summary>
	[Serializable]
	public class CValueGroupCollProp
	{
		private ArrayList m_Pairs = new ArrayList();

		public ArrayList Pairs { get { return m_Pairs; } set { m_Pairs = value ?? new ArrayList(); } }

		public override string ToString()
		{
			return "(" + m_Pairs.Count + ")";
		}
	}
}
