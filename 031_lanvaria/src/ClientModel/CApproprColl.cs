using System;
using System.Collections.Generic;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>One assignment: a variable and the value (argument) it is given.</summary>
	[Serializable]
	public class CApproprPair
	{
		public CApproprPair()
		{
		}

		public CApproprPair(CVariable variable, CArgument argument)
		{
			Variable = variable;
			Argument = argument;
		}

		public CVariable Variable { get; set; }
		public CArgument Argument { get; set; }
	}

	/// <summary>The assignments a script object makes, in their order.</summary>
	[Serializable]
	public class CApproprColl
	{
		private List<CApproprPair> m_Pairs = new List<CApproprPair>();

		public List<CApproprPair> Pairs { get { return m_Pairs; } set { m_Pairs = value ?? new List<CApproprPair>(); } }

		public override string ToString()
		{
			return "(" + m_Pairs.Count + ")";
		}
	}
}
