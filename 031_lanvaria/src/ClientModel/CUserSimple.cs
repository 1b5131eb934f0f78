using System;

namespace lanvaria.Objects
{
	/// <summary>A user in short: id, name, department.</summary>
	[Serializable]
	public class CUserSimple : IComparable
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public string DepartmentName { get; set; } = "";
		/// <summary>Whether the user is in a group (department).</summary>
		public bool HasGroup { get; set; }

		/// <summary>Users sort by name.</summary>
		public int CompareTo(object obj)
		{
			CUserSimple u = obj as CUserSimple;
			return String.Compare(Name, u == null ? null : u.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
