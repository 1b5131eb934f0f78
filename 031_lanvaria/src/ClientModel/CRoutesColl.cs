using System;
using System.Collections.Generic;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>What a route item of a script object names: a route or an external line by its id, or an argument giving one.</summary>
	public enum ERouteItemType
	{
		Object = 0,
		Argument = 1,
	}

	/// <summary>A route or an external line a script object dials through (Id), or the argument that names one (DataElement).</summary>
	[Serializable]
	public class CRouteItem
	{
		public Guid Id { get; set; }
		public ERouteItemType Type { get; set; } = ERouteItemType.Object;
		/// <summary>The argument (CArgument) of an Argument item.</summary>
		public object DataElement { get; set; }

		public override string ToString()
		{
			return Type == ERouteItemType.Argument ? Convert.ToString(DataElement) : Id.ToString();
		}
	}

	/// <summary>The routes and external lines a script object may dial through.</summary>
	[Serializable]
	public class CRoutesColl
	{
		private List<CRouteItem> m_Items = new List<CRouteItem>();

		public List<CRouteItem> Items { get { return m_Items; } set { m_Items = value ?? new List<CRouteItem>(); } }
		public int Count { get { return m_Items.Count; } }

		public override string ToString()
		{
			return "(" + m_Items.Count + ")";
		}
	}
}
