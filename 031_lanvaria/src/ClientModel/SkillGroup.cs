using System;
using System.Collections.Generic;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>Skill tags: a comma-separated set of words that operators and abonents carry.</summary>
	public static class SkillGroup
	{
		/// <summary>The tags trimmed, lower case, without repeats or empties, sorted, joined by ", ".</summary>
		public static string GetSkillTagCanonicalString(string tags)
		{
			if (string.IsNullOrEmpty(tags)) return "";
			SortedSet<string> set = new SortedSet<string>(StringComparer.Ordinal);
			foreach (string t in tags.Split(new char[] { ',', ';' }))
			{
				string s = t.Trim().ToLowerInvariant();
				if (s.Length > 0) set.Add(s);
			}
			return string.Join(", ", set);
		}
	}
}
