using System;

namespace galriTra.Controls
{
	/// <summary>
	/// Grid row for one policy subject. Sorting puts higher type priority first, then orders by
	/// subject name within the same priority.
	/// </summary>
	public class GridRow : IComparable
	{
		#region Поля
		public int subjectType;			// тип объекта в списке субъектов (ECPolicySubjectType)
		public int subjectTypePriority; // приоритет типа
		public Guid idSubject= Guid.Empty; // идентификатор субъекта (роли/пользователя/отдела)
		public Guid subjectExtraId = Guid.Empty; // Доп идентификатор (если не пустой, то идентификатор породившего объекта)
		public bool isDefault;			// является ли данный вариант вариантом по умолчанию
		public bool isHigherPrivilege;	// является ли данный вариант более значимым по отношению к предыдущему
		private string m_SubjectName;	// название субъекта
		private lanvaria.Objects.CPolicyPrivilege m_Privilege; // операция и варианты её политики
		#endregion Поля

		#region Свойства
		public string SubjectName
		{
			get { return m_SubjectName; }
			set { m_SubjectName = value; }
		}
		public string SubjectTypeName
		{
			get
			{
				string langPref = "cli.controls.policy.";
				switch (subjectType)
				{
					case 0:
                        return lanvaria.Objects.Lang.Get(langPref + "types.notset", "Не назначен");
					case 1:
                        return lanvaria.Objects.Lang.Get(langPref + "types.user", "Пользователь");
					case 2:
                        return lanvaria.Objects.Lang.Get(langPref + "types.department", "Отдел");
					case 3:
                        return lanvaria.Objects.Lang.Get(langPref + "types.role", "Роль");
				}
				return "";
			}
			// Setter is empty, so the value is always derived from subjectType. Values outside
			// 0..3 give an empty string.
			set {}
		}

		public int Priority
		{
			get { return subjectTypePriority; }
			// Setter is empty; the value always comes from subjectTypePriority.
			set {}
		}
		public lanvaria.Objects.CPolicyPrivilege Privilege
		{
			get {  return m_Privilege; }
			set { m_Privilege = value; }
		}
		#endregion Свойства

		public GridRow()
		{}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj is GridRow)
			{
				// The result is negated so rows sort by descending priority, e.g. priority 3 comes
				// before priority 1.
				int prio = subjectTypePriority.CompareTo((obj as GridRow).subjectTypePriority);
                if (prio != 0)
                {
                    return (-prio);
                }
                else
                {
                    // Throws if this row's name is null. A null name on the other row sorts it
                    // first.
                    return m_SubjectName.CompareTo((obj as GridRow).SubjectName);
                }
			}
			// Any non-GridRow object, null included, ranks after this row.
			return -1;
		}

		#endregion
	}

}
