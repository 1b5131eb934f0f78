/*
 * Turns a key and a value of any type into a Key/Value/Name triple marked Simple or CData, from
 * which item sets are built. Both GetItem factories lowercase the key and choose a text form by
 * the value's runtime type. A string that holds any character outside A-Z, a-z and 0-9, or is
 * longer than 50 characters, is marked CData. A static regex, created on the first GetItem call,
 * is shared by both factories. GetValueName and GetNameValue read back whichever of Value and Name
 * is set, each preferring a different field.
 */
using System;
using System.Text.RegularExpressions;

namespace lanvaria.Classes
{
	/// <summary>
	/// Класс, представляющий элемент в наборе для создания Xml
	/// </summary>
	[Serializable]
	public class CMapperXmlItem
	{
		public enum EItemType : int
		{
			/// <summary>
			/// Простой тип.
			/// Значения записываются в атрибуты
			/// </summary>
			Simple = 0,

			/// <summary>
			/// Поля записываются в секцию CDATA 
			/// для того чтобы символы 
			/// которые могут встречаться в имени 
			/// аттрибутов (например кирилица) 
			/// не вызывали ошибок при работе в Xml
			/// </summary>
			CData = 1
		}

		/// <summary>
		/// Тип элемента
		/// </summary>
		private EItemType m_Type;
		/// <summary>
		/// Read-only: only the constructors assign m_Type, so an item's kind is fixed once it is
		/// built.
		/// </summary>
		public EItemType Type
		{
			get { return m_Type; }
		}

		/// <summary>
		/// Ключ - будет атрибутом name
		/// </summary>
		public string Key;

		/// <summary>
		/// Значение. Записывается в value="".
		/// </summary>
		public string Value;

		/// <summary>
		/// Для типов с данными в CData здесь может хранится значение.
		/// Это значение будет браться в кавычки после value=""  если value != DBNull.Value.
		/// </summary>
		public string Name;

		/// <summary>
		/// Matches one or more characters that are not ASCII letters or digits, so spaces,
		/// punctuation and Cyrillic all count.
		/// </summary>
		private static Regex regex;

		/// <summary>
		/// Stores the arguments as given, with no lowercasing and no CData test; only GetItem
		/// applies those rules.
		/// </summary>
		public CMapperXmlItem(CMapperXmlItem.EItemType type, string key,
				string val, string name)
		{
			m_Type = type;
			Key = key;
			Value = val;
			Name = name;
		}

		public CMapperXmlItem(CMapperXmlItem.EItemType type)
		{
			m_Type = type;
		}

		/// <summary>
		/// Создает CMapperXmlItem из обычного объекта 
		/// в зависимости от типа объекта выбирает подходящую секцию
		/// </summary>
		/// <param name="key">имя поля</param>
		/// <param name="val">значение</param>
		/// <returns></returns>
		public static CMapperXmlItem GetItem(string key, object val)
		{
			if (regex == null)
				regex = new Regex("[^A-Za-z0-9]+");

			// A null value skips every type test and falls through to the item with an empty Value
			// at the end.
			if (val != null)
			{
				if (val is Guid)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						val.ToString(), null);
				}
				if (val is bool)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						((bool)val == true) ? "1" : "0", null);
				}
				// Value gets the number and Name the member name, e.g. DayOfWeek.Monday gives
				// Value "1" and Name "Monday"; an enum value that does not fit in int makes
				// Convert.ToInt32 throw.
				if (val is Enum)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						Convert.ToInt32(val).ToString(),
						val.ToString());
				}
				if (val is DateTime)
				{
					DateTime dt = (DateTime)val;
					// Dates from 1905 on are written as dd.MM.yyyy HH:mm:ss; earlier ones are read
					// as a duration counted from DateTime.MinValue, e.g. 0001-01-02 02:03:04 has
					// the ticks of 1 day 2:03:04, giving "26:03:04".
					if (dt.Year >= 1905)
						return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
							key.ToLower(),
							dt.ToString("dd.MM.yyyy HH:mm:ss"), null);
					else
					{
						TimeSpan ts = new TimeSpan(dt.Ticks);
						// Hours are floored from TotalHours, so they keep counting past 24; "00"
						// pads to two digits but allows more, e.g. "123".
						string h = ((int)Math.Floor(ts.TotalHours)).ToString("00");
						string m = ts.Minutes.ToString("00");
						string s = ts.Seconds.ToString("00");

						return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
							key.ToLower(),
							h + ":" + m + ":" + s, null);
					}
				}
				if (val is TimeSpan)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						((TimeSpan)val).TotalMilliseconds.ToString(), null);
				}
				if (val is string)
				{
					string s = val as string;
					// Example: "abc12" stays Simple with Value "abc12", while "a b" becomes CData
					// with Value null and the text moved to Name. An empty string matches nothing
					// and stays Simple.
					if (regex.IsMatch(s) || s.Length > 50)
					{
						return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
							key.ToLower(),
							null, s);
					}
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						s, null);
				}

				// Any other type, such as a number, goes through ToString and is always Simple
				// with no regex test, so "-1" or "3.5" stays in Value.
				return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						val.ToString(), null);
			}

			return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						String.Empty, null);
		}
		/// <summary>
		/// Uses the same type mapping, but the caller supplies Name. When the name fails the
		/// alphanumeric test or exceeds 50 characters, the item is CData for every value type and
		/// Value keeps the text form. Unlike the two-argument overload, bool has no case here and
		/// falls to ToString ("True"), and dates before 1905 are not turned into durations.
		/// </summary>
		public static CMapperXmlItem GetItem(string key, object val, string name)
		{
			if (regex == null)
				regex = new Regex("[^A-Za-z0-9]+");

			if (val != null)
			{
				if (name != null)
				{
					if(regex.IsMatch(name) || name.Length > 50)
					{
						if (val is Guid)
						{
							return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
								key.ToLower(),
								val.ToString(), name);
						}
						if (val is Enum)
						{
							return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
								key.ToLower(),
								Convert.ToInt32(val).ToString(),
								name);
						}
						if (val is DateTime)
						{
							return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
								key.ToLower(), 
								((DateTime)val).ToString("dd.MM.yyyy HH:mm:ss"), 
								name);
						}
						if (val is TimeSpan)
						{
							return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
								key.ToLower(), 
								((TimeSpan)val).TotalMilliseconds.ToString(),
								name);
						}
						if (val is string)
						{
							string s = val as string;
							// A string value that needs CData replaces the caller's name: Name
							// becomes the string and Value is null, so the name that was passed in
							// is not kept.
							if (regex.IsMatch(s) || s.Length > 50)
							{
								return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
									key.ToLower(),
									null, s);
							}
							// Both Value and Name are kept; the item is CData only because of the
							// name.
							return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
								key.ToLower(), 
								s, name);
						}

						return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
							key.ToLower(), 
							val.ToString(), name);
					}
				}

				if (val is Guid)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						val.ToString(), name);
				}
				if (val is Enum)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						Convert.ToInt32(val).ToString(),
						name);
				}
				if (val is DateTime)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						((DateTime)val).ToString("dd.MM.yyyy HH:mm:ss"), name);
				}
				if (val is TimeSpan)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						((TimeSpan)val).TotalMilliseconds.ToString(), name);
				}
				if (val is string)
				{
					string s = val as string;
					if (regex.IsMatch(s) || s.Length > 50)
					{
						return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
							key.ToLower(),
							null, s);
					}
					return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						s, name);
				}

				return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						val.ToString(), name);
			}

			// With no value, the item carries only the name and Value is null.
			if (name != null)
			{
				if (regex.IsMatch(name) || name.Length > 50)
				{
					return new CMapperXmlItem(CMapperXmlItem.EItemType.CData,
							key.ToLower(),
							null, name);
				}
				return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						null, name);
			}

			// Both inputs are null: Name is "" and Value is null, so GetNameValue returns "".
			return new CMapperXmlItem(CMapperXmlItem.EItemType.Simple,
						key.ToLower(),
						null, "");
		}

		/// <summary>
		/// Возвращает значение объекта. Если его нет, возвращает имя.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static string GetValueName(CMapperXmlItem item)
		{
			// Value wins when both fields are set, e.g. an enum item with Value "1" and Name
			// "Monday" gives "1". A CData string item has a null Value, so its text comes from
			// Name.
			if(item.Value != null)
			{
				return item.Value;
			}
			else
			{
				return item.Name;
			}
		}

		/// <summary>
		/// Возвращает имя объекта. Если его нет, то возвращает значение.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static string GetNameValue(CMapperXmlItem item)
		{
			if(item.Name != null)
			{
				return item.Name;
			}
			else
			{
				return item.Value;
			}
		}
	}
}
