using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>A group of users (a department) in short, with its users (CUserSimple).</summary>
	[Serializable]
	public class CGroupSimple : IComparable
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public ArrayList Users { get; set; } = new ArrayList();

		public int CompareTo(object obj)
		{
			CGroupSimple g = obj as CGroupSimple;
			return String.Compare(Name, g == null ? null : g.Name, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
