using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// The calendar exceptions of the work week: days off and days worked as another weekday.
	/// Default entries repeat every year; the others hold for their date only.
	/// </summary>
	[Serializable]
	public class CHolidaysObject
	{
		/// <summary>The entries (CHolidaysField).</summary>
		public ArrayList Holidays = new ArrayList();
	}

	/// <summary>
	/// One calendar exception: the date, a day off (Type) or a day worked as the weekday
	/// AsDayOfWeek (0 Sunday … 6 Saturday), its description, whether it repeats every year.
	/// </summary>
	[Serializable]
	public class CHolidaysField
	{
		public DateTime Date;
		public bool Type;
		public int AsDayOfWeek = -1;
		public string Description = "";
		public bool Default;
		/// <summary>Added in the editor and not yet changed (shown apart).</summary>
		[NonSerialized]
		public bool IsNew;

		public CHolidaysField()
		{
		}

		public CHolidaysField(DateTime date, bool type, int asdayofweek, string description, bool isdefault)
		{
			Date = date;
			Type = type;
			AsDayOfWeek = asdayofweek;
			Description = description;
			Default = isdefault;
		}

		/// <summary>The kind of the day as the table shows it; set from the kinds' list (an id: -1 a day off, else the weekday).</summary>
		public object TypeField
		{
			get { return GetTypeString(Type, AsDayOfWeek); }
			set
			{
				int id = value is CIntString ? ((CIntString)value).Id : value is int ? (int)value : Type ? -1 : AsDayOfWeek;
				Type = id == -1;
				AsDayOfWeek = id;
			}
		}

		/// <summary>"Day off", or "worked as" the weekday.</summary>
		public static string GetTypeString(bool type, int asdayofweek)
		{
			if (type || asdayofweek < 0 || asdayofweek > 6) return Lang.Get("cli.holidays.dayoff", "Выходной");
			string[] days = { "воскресенье", "понедельник", "вторник", "среду", "четверг", "пятницу", "субботу" };
			return String.Format(Lang.Get("cli.holidays.workas", "Рабочий, как в {0}"), Lang.Get("cli.holidays.dow" + asdayofweek, days[asdayofweek]));
		}
	}
}
