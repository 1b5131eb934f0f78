/*
 * Picks the word form that fits a count and joins it to the number, in Russian or English, and
 * also gives short labels for line types. GetNumberTypeRus sorts a count into one of three Russian
 * plural classes, and the four-string GetNumberRus overload returns the text for that class. The
 * ENumberText overloads first fetch the texts for a unit from Lang by key, then pass them down the
 * same chain. GetLangNumber sits on top: it picks the Russian or English chain from
 * Lang.CurrentLanguage and formats count and word with a format string that is also read from
 * Lang. No state is kept between calls.
 */
namespace lanvaria.Objects
{
	public class TextRuler
	{
		/// <summary>
		/// The class has no fields and every method is static, so an instance is never needed to
		/// call them.
		/// </summary>
		public TextRuler()
		{
		}

		/// <summary>
		/// Returns 0 for the singular class, 1 for the class used after 2 to 4, and 2 for the class
		/// used after 5 and up, judged by the last two digits. Examples: 1, 21 and 101 give 0; 3,
		/// 22 and 104 give 1; 0, 11 through 20 and 25 give 2.
		/// </summary>
		public static int GetNumberTypeRus(int x)
		{
			// The C# remainder keeps the sign, so a negative count gives a negative remainder that
			// matches neither 1 nor 2 to 4 and ends in class 2; -1 gives 2.
			int nRemainder=(x%100);
			int nResult=2;

			// Remainders 5 through 20 skip the last-digit test, which puts 11 to 14 in class 2
			// although their last digit is 1 to 4: 12 gives 2, not 1.
			if(nRemainder<5 || nRemainder>20)
			{
				// Outside that range only the last digit counts: 21 becomes 1 and 34 becomes 4.
				nRemainder %= 10;
				if(nRemainder==1)
				{
					nResult=0;
				}
				else if(nRemainder>1 && nRemainder<5)
				{
					nResult=1;
				}
				else
				{
					nResult = 2;
				}
			}
			return nResult;
		}

		
		/// <summary>
		/// Takes the three Russian forms directly: s1 for class 0, s2 for class 1, s7 for class 2.
		/// For 23 the class is 1, so s2 is returned; 0 falls into class 2 and gets s7.
		/// </summary>
		public static string GetNumberRus(int count, string s1, string s2, string s7)
		{
			switch(GetNumberTypeRus(count))
			{
				case 0: return s1;
				case 1: return s2;
				case 2: return s7;
				default: return "";
			}
		}

		/// <summary>
		/// English has two forms and only exactly 1 is singular, so 0, -1 and 21 all return sN.
		/// </summary>
		public static string GetNumberEng(int count, string s1, string sN)
		{
			if(count==1) return s1;
			else  return sN;
		}

		/// <summary>
		/// Same as the three-argument overload with self0 false, so a zero count gets the class-2
		/// word rather than the separate zero text.
		/// </summary>
		static public string GetNumberRus(int cnt, ENumberText type)
		{
			return GetNumberRus(cnt, false, type);
		}

		/// <summary>
		/// Выдает сообщения о значениях на нужном языке с учетом пола
		/// Пример: 1 месяц, 2 месяца, 5 месяцев
		/// </summary>
		/// <param name="count">Значение, к которому необходимо сформулировать сообщение</param>
		/// <param name="self0">Выдавать отдельный текст для нулевого значения</param>
		/// <param name="type">enum, который определяет вариант предложения</param>
		/// <returns>Сообщение</returns>
		static public string GetLangNumber(int count, bool self0, ENumberText type)
		{
			string msg="";
			// Only Rus selects the Russian chain; any other language goes to the English one.
			if(Lang.CurrentLanguage==Lang.ELanguage.Rus)
			{
				// With the default "{0} {1}" format, 22 months in Russian gives class 1 and so "22
				// месяца".
				string s = Lang.Get("cli.quantities.format", "{0} {1}");
				// With self0 set, a zero count returns the zero text alone, not run through the
				// format, since those texts are whole phrases such as "0 часов" or "нет задач".
				// Without self0, zero goes through the format: "0 месяцев".
				if(count==0 && self0!=false)  msg=GetNumberRus(count,true,type);
				else msg=string.Format(s, count, GetNumberRus(count, false,type));
			}
			else
			{
				// The English branch reads the same format key; if Lang returns the literals
				// passed to it, 1 hour becomes "1 hour" and 0 without self0 becomes "0 hours".
				string s = Lang.Get("cli.quantities.format", "{0} {1}");
				if(count==0 && self0!=false) msg=GetNumberEng(count, true, type);
				else msg=string.Format(s, count, GetNumberEng(count, false, type));
			}
			
			return msg;

		}

		/// <summary>
		/// Fetches the four Russian texts for the unit, then hands them to the six-argument
		/// overload: s0 is the zero text, s1 the class-0 form, sN the class-1 form and s7 the
		/// class-2 form. Keys end in .0, .1, .2 and .5, one per text.
		/// </summary>
		static public string GetNumberRus(int cnt, bool self0, ENumberText type)
		{
			// A type with no case below leaves all four strings empty, so the result is "" and
			// GetLangNumber would give "5 " for 5 with the default format.
			string s0="";
			string s1="";
			string sN="";
			string s7="";
			switch (type)
			{
				// Example: 24 gives class 1 and "часа", 25 gives class 2 and "часов", 21 gives
				// class 0 and "час".
				case ENumberText.Hours:
					s0=Lang.Get("cli.quantities.hour.0", "0 часов");
					s1=Lang.Get("cli.quantities.hour.1", "час");
					sN=Lang.Get("cli.quantities.hour.2", "часа");
					s7=Lang.Get("cli.quantities.hour.5", "часов");
					break;

				case ENumberText.Minutes:
					s0=Lang.Get("cli.quantities.minute.0", "0 минут");
					s1=Lang.Get("cli.quantities.minute.1", "минута");
					sN=Lang.Get("cli.quantities.minute.2", "минуты");
					s7=Lang.Get("cli.quantities.minute.5", "минут");
					break;

				case ENumberText.Seconds:
					s0=Lang.Get("cli.quantities.second.0", "0 секунд");
					s1=Lang.Get("cli.quantities.second.1", "секунда");
					sN=Lang.Get("cli.quantities.second.2", "секунды");
					s7=Lang.Get("cli.quantities.second.5", "секунд");
					break;

				// Example: 1 gives "день", 3 gives "дня", 11 gives "дней" because 11 falls in the
				// 5 to 20 band.
				case ENumberText.Days:
					s0=Lang.Get("cli.quantities.day.0", "0 дней");
					s1=Lang.Get("cli.quantities.day.1", "день");
					sN=Lang.Get("cli.quantities.day.2", "дня");
					s7=Lang.Get("cli.quantities.day.5", "дней");
					break;

				case ENumberText.Months:
					s0=Lang.Get("cli.quantities.month.0", "0 месяцев");
					s1=Lang.Get("cli.quantities.month.1", "месяц");
					sN=Lang.Get("cli.quantities.month.2", "месяца");
					s7=Lang.Get("cli.quantities.month.5", "месяцев");
					break;

				case ENumberText.Years:
					s0=Lang.Get("cli.quantities.year.0", "0 лет");
					s1=Lang.Get("cli.quantities.year.1", "год");
					sN=Lang.Get("cli.quantities.year.2", "года");
					s7=Lang.Get("cli.quantities.year.5", "лет");
					break;

				case ENumberText.Dollars:
					s0=Lang.Get("cli.quantities.dollar.0", "0 долларов");
					s1=Lang.Get("cli.quantities.dollar.1", "доллар");
					sN=Lang.Get("cli.quantities.dollar.2", "доллара");
					s7=Lang.Get("cli.quantities.dollar.5", "долларов");
					break;

				case ENumberText.Cents:
					s0=Lang.Get("cli.quantities.cent.0", "0 центов");
					s1=Lang.Get("cli.quantities.cent.1", "цент");
					sN=Lang.Get("cli.quantities.cent.2", "цента");
					s7=Lang.Get("cli.quantities.cent.5", "центов");
					break;

				// All three count forms are the same word here, so the class makes no difference
				// and only the zero text varies.
				case ENumberText.Eurs:
					s0=Lang.Get("cli.quantities.eur.0", "0 евро");
					s1=Lang.Get("cli.quantities.eur.1", "евро");
					sN=Lang.Get("cli.quantities.eur.2", "евро");
					s7=Lang.Get("cli.quantities.eur.5", "евро");
					break;

				case ENumberText.EurCents:
					s0=Lang.Get("cli.quantities.eurcent.0", "0 евроцентов");
					s1=Lang.Get("cli.quantities.eurcent.1", "евроцент");
					sN=Lang.Get("cli.quantities.eurcent.2", "евроцента");
					s7=Lang.Get("cli.quantities.eurcent.5", "евроцентов");
					break;

				case ENumberText.Roubles:
					s0=Lang.Get("cli.quantities.rouble.0", "0 рублей");
					s1=Lang.Get("cli.quantities.rouble.1", "рубль");
					sN=Lang.Get("cli.quantities.rouble.2", "рубля");
					s7=Lang.Get("cli.quantities.rouble.5", "рублей");
					break;

				case ENumberText.Copecs:
					s0=Lang.Get("cli.quantities.copecs.0", "0 копеек");
					s1=Lang.Get("cli.quantities.copecs.1", "копейка");
					sN=Lang.Get("cli.quantities.copecs.2", "копейки");
					s7=Lang.Get("cli.quantities.copecs.5", "копеек");
					break;

				// The national-currency entries carry the same default texts as Roubles but read
				// their own keys.
				case ENumberText.CurrencyNationalMaj:
					s0=Lang.Get("cli.quantities.currencynationalmajor.0", "0 рублей");
					s1=Lang.Get("cli.quantities.currencynationalmajor.1", "рубль");
					sN=Lang.Get("cli.quantities.currencynationalmajor.2", "рубля");
					s7=Lang.Get("cli.quantities.currencynationalmajor.5", "рублей");
					break;

				case ENumberText.CurrencyNationalMin:
					s0=Lang.Get("cli.quantities.currencynationalminor.0", "0 копеек");
					s1=Lang.Get("cli.quantities.currencynationalminor.1", "копейка");
					sN=Lang.Get("cli.quantities.currencynationalminor.2", "копейки");
					s7=Lang.Get("cli.quantities.currencynationalminor.5", "копеек");
					break;

				// The custom-currency pair also reads its own keys, with defaults unlike the
				// national pair.
				case ENumberText.CurrencyCustomMaj:
					s0=Lang.Get("cli.quantities.currencycustommajor.0", "0 гривен");
					s1=Lang.Get("cli.quantities.currencycustommajor.1", "гривна");
					sN=Lang.Get("cli.quantities.currencycustommajor.2", "гривны");
					s7=Lang.Get("cli.quantities.currencycustommajor.5", "гривен");
					break;

				case ENumberText.CurrencyCustomMin:
					s0=Lang.Get("cli.quantities.currencycustomminor.0", "0 копеек");
					s1=Lang.Get("cli.quantities.currencycustomminor.1", "копейка");
					sN=Lang.Get("cli.quantities.currencycustomminor.2", "копейки");
					s7=Lang.Get("cli.quantities.currencycustomminor.5", "копеек");
					break;

				case ENumberText.Elements:
					s0=Lang.Get("cli.quantities.element.0", "0 элементов");
					s1=Lang.Get("cli.quantities.element.1", "элемент");
					sN=Lang.Get("cli.quantities.element.2", "элемента");
					s7=Lang.Get("cli.quantities.element.5", "элементов");
					break;

				// From here on many zero texts are phrases without a digit, such as "нет
				// операторов", so with self0 the output for 0 holds no number at all.
				case ENumberText.Operators:
					s0=Lang.Get("cli.quantities.operator.0", "нет операторов");
					s1=Lang.Get("cli.quantities.operator.1", "оператор");
					sN=Lang.Get("cli.quantities.operator.2", "оператора");
					s7=Lang.Get("cli.quantities.operator.5", "операторов");
					break;

				case ENumberText.Tasks:
					s0=Lang.Get("cli.quantities.task.0", "нет задач");
					s1=Lang.Get("cli.quantities.task.1", "задача");
					sN=Lang.Get("cli.quantities.task.2", "задачи");
					s7=Lang.Get("cli.quantities.task.5", "задач");
					break;

				case ENumberText.Projects:
					s0=Lang.Get("cli.quantities.project.0", "нет проектов");
					s1=Lang.Get("cli.quantities.project.1", "проект");
					sN=Lang.Get("cli.quantities.project.2", "проекта");
					s7=Lang.Get("cli.quantities.project.5", "проектов");
					break;

				case ENumberText.Lists:
					s0=Lang.Get("cli.quantities.list.0", "нет списков");
					s1=Lang.Get("cli.quantities.list.1", "список");
					sN=Lang.Get("cli.quantities.list.2", "списка");
					s7=Lang.Get("cli.quantities.list.5", "списков");
					break;

				case ENumberText.Tables:
					s0=Lang.Get("cli.quantities.table.0", "нет таблиц");
					s1=Lang.Get("cli.quantities.table.1", "таблица");
					sN=Lang.Get("cli.quantities.table.2", "таблицы");
					s7=Lang.Get("cli.quantities.table.5", "таблиц");
					break;

				case ENumberText.Users:
					s0=Lang.Get("cli.quantities.user.0", "нет пользователей");
					s1=Lang.Get("cli.quantities.user.1", "пользователь");
					sN=Lang.Get("cli.quantities.user.2", "пользователя");
					s7=Lang.Get("cli.quantities.user.5", "пользователей");
					break;

				case ENumberText.Numbers:
					s0=Lang.Get("cli.quantities.number.0", "нет номеров");
					s1=Lang.Get("cli.quantities.number.1", "номер");
					sN=Lang.Get("cli.quantities.number.2", "номера");
					s7=Lang.Get("cli.quantities.number.5", "номеров");
					break;

				case ENumberText.Files:
					s0=Lang.Get("cli.quantities.file.0", "нет файлов");
					s1=Lang.Get("cli.quantities.file.1", "файл");
					sN=Lang.Get("cli.quantities.file.2", "файла");
					s7=Lang.Get("cli.quantities.file.5", "файлов");
					break;

				case ENumberText.Trunk:
					s0=Lang.Get("cli.quantities.trunk.0", "0 транков");
					s1=Lang.Get("cli.quantities.trunk.1", "транк");
					sN=Lang.Get("cli.quantities.trunk.2", "транка");
					s7=Lang.Get("cli.quantities.trunk.5", "транков");
					break;

				case ENumberText.Lines:
					s0=Lang.Get("cli.quantities.line.0", "нет линий");
					s1=Lang.Get("cli.quantities.line.1", "линия");
					sN=Lang.Get("cli.quantities.line.2", "линии");
					s7=Lang.Get("cli.quantities.line.5", "линий");
					break;

				case ENumberText.Scripts:
					s0=Lang.Get("cli.quantities.script.0", "нет сценариев");
					s1=Lang.Get("cli.quantities.script.1", "сценарий");
					sN=Lang.Get("cli.quantities.script.2", "сценария");
					s7=Lang.Get("cli.quantities.script.5", "сценариев");
					break;

				case ENumberText.Rows:
					s0=Lang.Get("cli.quantities.row.0", "0 строк");
					s1=Lang.Get("cli.quantities.row.1", "строка");
					sN=Lang.Get("cli.quantities.row.2", "строки");
					s7=Lang.Get("cli.quantities.row.5", "строк");
					break;

				case ENumberText.Columns:
					s0=Lang.Get("cli.quantities.column.0", "0 столбцов");
					s1=Lang.Get("cli.quantities.column.1", "столбец");
					sN=Lang.Get("cli.quantities.column.2", "столбца");
					s7=Lang.Get("cli.quantities.column.5", "столбцов");
					break;

				// The adjective changes with the class as well, so each text is the whole phrase:
				// "рабочий день" for 1 but "рабочих дня" for 3.
				case ENumberText.WorkDays:
					s0=Lang.Get("cli.quantities.workday.0", "0 рабочих дней");
					s1=Lang.Get("cli.quantities.workday.1", "рабочий день");
					sN=Lang.Get("cli.quantities.workday.2", "рабочих дня");
					s7=Lang.Get("cli.quantities.workday.5", "рабочих дней");
					break;

				case ENumberText.WorkDaysShort:
					s0=Lang.Get("cli.quantities.workdayshort.0", "0 раб. дней");
					s1=Lang.Get("cli.quantities.workdayshort.1", "раб. день");
					sN=Lang.Get("cli.quantities.workdayshort.2", "раб. дня");
					s7=Lang.Get("cli.quantities.workdayshort.5", "раб. дней");
					break;

				// Every count form is "дн", so only the zero text depends on the count.
				case ENumberText.DaysExtraShort:
					s0=Lang.Get("cli.quantities.dayextrashort.0", "0 дн");
					s1=Lang.Get("cli.quantities.dayextrashort.1", "дн");
					sN=Lang.Get("cli.quantities.dayextrashort.2", "дн");
					s7=Lang.Get("cli.quantities.dayextrashort.5", "дн");
					break;

				// The zero text is a capitalised sentence that GetLangNumber returns alone when
				// self0 is set.
				case ENumberText.Operations:
					s0=Lang.Get("cli.quantities.operation.0", "Операции не назначены");
					s1=Lang.Get("cli.quantities.operation.1", "операция");
					sN=Lang.Get("cli.quantities.operation.2", "операции");
					s7=Lang.Get("cli.quantities.operation.5", "операций");
					break;

				case ENumberText.Routes:
					s0=Lang.Get("cli.quantities.route.0", "Направления не назначены");
					s1=Lang.Get("cli.quantities.route.1", "направление");
					sN=Lang.Get("cli.quantities.route.2", "направления");
					s7=Lang.Get("cli.quantities.route.5", "направлений");
					break;
				// Example: 21 gives class 0 and so "новость", the same form as 1.
				case ENumberText.News:
					s0=Lang.Get("cli.quantities.news.0", "Новостей нет");
					s1=Lang.Get("cli.quantities.news.1", "новость");
					sN=Lang.Get("cli.quantities.news.2", "новости");
					s7=Lang.Get("cli.quantities.news.5", "новостей");
					break;
			}

			// The six-argument overload deals with the zero text first; any other count, or 0
			// without self0, goes on to class selection.
			return GetNumberRus(cnt, self0, s0, s1, sN, s7);
		}

		/// <summary>
		/// Returns s0 only for exactly 0 with self0 set; otherwise it delegates to the three-form
		/// overload, where s0 plays no part.
		/// </summary>
		static public string GetNumberRus(int count, bool self0, string s0, string s1, string s2, string s7)
		{
			if(self0==true && count==0)  return s0;
			else return GetNumberRus(count, s1, s2, s7);
		}

		/// <summary>
		/// Выдает сообщения о значениях на нужном языке с учетом пола
		/// Пример: 1 месяц, 2 месяца, 5 месяцев
		/// </summary>
		/// <param name="cnt">Значение, к которому необходимо сформулировать сообщение</param>
		/// <param name="self0">Выдавать отдельный текст для нулевого значения</param>
		/// <param name="type">enum, который определяет вариант предложения</param>
		/// <returns>Сообщение</returns>
		static public string GetNumberEng(int cnt, bool self0, ENumberText type)
		{
			// English uses only zero, singular and plural texts; plural keys end in .N where the
			// Russian ones use .2 and .5, while the .0 and .1 keys are the same keys the Russian
			// method reads.
			string s0="";
			string s1="";
			string sN="";
			// A type with no case here leaves all three strings empty and yields "".
			switch (type)
			{
				case ENumberText.Hours:
					s0=Lang.Get("cli.quantities.hour.0", "0 hours");
					s1=Lang.Get("cli.quantities.hour.1", "hour");
					sN=Lang.Get("cli.quantities.hour.N", "hours");
					break;

				case ENumberText.Minutes:
					s0=Lang.Get("cli.quantities.minute.0", "0 minutes");
					s1=Lang.Get("cli.quantities.minute.1", "minute");
					sN=Lang.Get("cli.quantities.minute.N", "minutes");
					break;

				case ENumberText.Seconds:
					s0=Lang.Get("cli.quantities.second.0", "0 seconds");
					s1=Lang.Get("cli.quantities.second.1", "second");
					sN=Lang.Get("cli.quantities.second.N", "seconds");
					break;

				case ENumberText.Days:
					s0=Lang.Get("cli.quantities.day.0", "0 days");
					s1=Lang.Get("cli.quantities.day.1", "day");
					sN=Lang.Get("cli.quantities.day.N", "days");
					break;

				case ENumberText.Months:
					s0=Lang.Get("cli.quantities.month.0", "0 months");
					s1=Lang.Get("cli.quantities.month.1", "month");
					sN=Lang.Get("cli.quantities.month.N", "months");
					break;

				case ENumberText.Years:
					s0=Lang.Get("cli.quantities.year.0", "0 years");
					s1=Lang.Get("cli.quantities.year.1", "year");
					sN=Lang.Get("cli.quantities.year.N", "years");
					break;

				// Every form is the code "RUR", so singular and plural read the same.
				case ENumberText.Roubles:
					s0=Lang.Get("cli.quantities.rouble.0", "0 RUR");
					s1=Lang.Get("cli.quantities.rouble.1", "RUR");
					sN=Lang.Get("cli.quantities.rouble.N", "RUR");
					break;

				case ENumberText.Eurs:
					s0=Lang.Get("cli.quantities.eur.0", "0 eurs");
					s1=Lang.Get("cli.quantities.eur.1", "eur");
					sN=Lang.Get("cli.quantities.eur.N", "eurs");
					break;

				case ENumberText.EurCents:
					s0=Lang.Get("cli.quantities.eurcent.0", "0 eurocents");
					s1=Lang.Get("cli.quantities.eurcent.1", "eurocent");
					sN=Lang.Get("cli.quantities.eurcent.N", "eurocents");
					break;

				case ENumberText.Dollars:
					s0=Lang.Get("cli.quantities.dollar.0", "0 dollars");
					s1=Lang.Get("cli.quantities.dollar.1", "dollar");
					sN=Lang.Get("cli.quantities.dollar.N", "dollars");
					break;

				case ENumberText.Cents:
					s0=Lang.Get("cli.quantities.cent.0", "0 cents");
					s1=Lang.Get("cli.quantities.cent.1", "cent");
					sN=Lang.Get("cli.quantities.cent.N", "cents");
					break;

				case ENumberText.Elements:
					s0=Lang.Get("cli.quantities.element.0", "0 elements");
					s1=Lang.Get("cli.quantities.element.1", "element");
					sN=Lang.Get("cli.quantities.element.N", "elements");
					break;

				case ENumberText.Operators:
					s0=Lang.Get("cli.quantities.operator.0", "no operators");
					s1=Lang.Get("cli.quantities.operator.1", "operator");
					sN=Lang.Get("cli.quantities.operator.N", "operators");
					break;

				case ENumberText.Tasks:
					s0=Lang.Get("cli.quantities.task.0", "no tasks");
					s1=Lang.Get("cli.quantities.task.1", "task");
					sN=Lang.Get("cli.quantities.task.N", "tasks");
					break;

				case ENumberText.Projects:
					s0=Lang.Get("cli.quantities.project.0", "no projects");
					s1=Lang.Get("cli.quantities.project.1", "project");
					sN=Lang.Get("cli.quantities.project.N", "projects");
					break;

				case ENumberText.Lists:
					s0=Lang.Get("cli.quantities.list.0", "no lists");
					s1=Lang.Get("cli.quantities.list.1", "list");
					sN=Lang.Get("cli.quantities.list.N", "lists");
					break;

				case ENumberText.Tables:
					s0=Lang.Get("cli.quantities.table.0", "no tables");
					s1=Lang.Get("cli.quantities.table.1", "table");
					sN=Lang.Get("cli.quantities.table.N", "tables");
					break;

				case ENumberText.Users:
					s0=Lang.Get("cli.quantities.user.0", "no users");
					s1=Lang.Get("cli.quantities.user.1", "user");
					sN=Lang.Get("cli.quantities.user.N", "users");
					break;

				case ENumberText.Numbers:
					s0=Lang.Get("cli.quantities.number.0", "no numbers");
					s1=Lang.Get("cli.quantities.number.1", "number");
					sN=Lang.Get("cli.quantities.number.N", "numbers");
					break;

				case ENumberText.Files:
					s0=Lang.Get("cli.quantities.file.0", "no files");
					s1=Lang.Get("cli.quantities.file.1", "file");
					sN=Lang.Get("cli.quantities.file.N", "files");
					break;

				// The zero text keeps the digit, unlike the "no ..." texts used for several other
				// types.
				case ENumberText.Trunk:
					s0=Lang.Get("cli.quantities.trunk.0", "0 trunks");
					s1=Lang.Get("cli.quantities.trunk.1", "trunk");
					sN=Lang.Get("cli.quantities.trunk.N", "trunks");
					break;

				case ENumberText.Lines:
					s0=Lang.Get("cli.quantities.line.0", "no lines");
					s1=Lang.Get("cli.quantities.line.1", "line");
					sN=Lang.Get("cli.quantities.line.N", "lines");
					break;

				case ENumberText.Scripts:
					s0=Lang.Get("cli.quantities.script.0", "no scripts");
					s1=Lang.Get("cli.quantities.script.1", "script");
					sN=Lang.Get("cli.quantities.script.N", "scripts");
					break;

				case ENumberText.Rows:
					s0=Lang.Get("cli.quantities.row.0", "0 rows");
					s1=Lang.Get("cli.quantities.row.1", "row");
					sN=Lang.Get("cli.quantities.row.N", "rows");
					break;

				case ENumberText.Columns:
					s0=Lang.Get("cli.quantities.column.0", "0 columns");
					s1=Lang.Get("cli.quantities.column.1", "column");
					sN=Lang.Get("cli.quantities.column.N", "columns");
					break;

				case ENumberText.WorkDays:
					s0=Lang.Get("cli.quantities.workday.0", "0 workdays");
					s1=Lang.Get("cli.quantities.workday.1", "workday");
					sN=Lang.Get("cli.quantities.workday.N", "workdays");
					break;

				// The defaults match WorkDays word for word; only the keys differ.
				case ENumberText.WorkDaysShort:
					s0=Lang.Get("cli.quantities.workdayshort.0", "0 workdays");
					s1=Lang.Get("cli.quantities.workdayshort.1", "workday");
					sN=Lang.Get("cli.quantities.workdayshort.N", "workdays");
					break;

				case ENumberText.DaysExtraShort:
					s0=Lang.Get("cli.quantities.dayextrashort.0", "0 d");
					s1=Lang.Get("cli.quantities.dayextrashort.1", "d");
					sN=Lang.Get("cli.quantities.dayextrashort.N", "d");
					break;

				case ENumberText.Operations:
					s0=Lang.Get("cli.quantities.operation.0", "Operations not set");
					s1=Lang.Get("cli.quantities.operation.1", "operation");
					sN=Lang.Get("cli.quantities.operation.N", "operations");
					break;

				case ENumberText.Routes:
					s0=Lang.Get("cli.quantities.route.0", "Routes not set");
					s1=Lang.Get("cli.quantities.route.1", "route");
					sN=Lang.Get("cli.quantities.route.N", "routes");
					break;

				// The singular default is "news message" and the plural "news": 1 gives "news
				// message", 2 gives "news".
				case ENumberText.News:
					s0=Lang.Get("cli.quantities.news.0", "No news");
					s1=Lang.Get("cli.quantities.news.1", "news message");
					sN=Lang.Get("cli.quantities.news.N", "news");
					break;
			}

			// Same delegation as the Russian chain: the five-argument overload deals with the zero
			// text, then the two-form rule applies.
			return GetNumberEng(cnt, self0, s0, s1, sN);
		}

		/// <summary>
		/// Returns s0 only for 0 with self0 set; otherwise exactly 1 gets s1 and every other count,
		/// 0 included, gets sN.
		/// </summary>
		static public string GetNumberEng(int count, bool self0, string s0, string s1, string sN)
		{
			if(self0==true && count==0)  return s0;
			else return GetNumberEng(count, s1, sN);
		}

		/// <summary>
		/// Maps a line type to a short label read from Lang under a fixed prefix plus a suffix for
		/// each type; the second Lang.Get argument is the literal given for that type.
		/// </summary>
		static public string GetLineTypeNameLower(ELineType ltype)
		{
			string ltypename="";
			// Each case appends its suffix to this prefix, giving keys such as
			// "cli.enums.linetypesshort.gsm".
			string stxt = "cli.enums.linetypesshort.";
			switch(ltype)
			{
				case ELineType.ltExtLine:
					ltypename=Lang.Get(stxt+"fxo","fxo");
					break;
				
				case ELineType.ltGSMLine:
					ltypename=Lang.Get(stxt+"gsm","gsm");
					break;
				
				// Both E1 types share one key and so one label.
				case ELineType.ltE1:	
				case ELineType.ltE1native:
					ltypename=Lang.Get(stxt+"e1","e1");
					break;
				
				// This default and the one for ltIntVirtual are Russian text, while the other
				// defaults are Latin.
				case ELineType.ltIntIPGate:
					ltypename=Lang.Get(stxt+"sipgatestream","sip-поток");
					break;
				
				case ELineType.ltIntAnalog:
					ltypename=Lang.Get(stxt+"fxs","fxs");
					break;
				
				// ltIntIP and ltOutIP both default to "sip" but read different keys, sipint and
				// sipout, so their labels can differ.
				case ELineType.ltIntIP:
					ltypename=Lang.Get(stxt+"sipint","sip");
					break;
				
				case ELineType.ltOutIP:
					ltypename=Lang.Get(stxt+"sipout","sip");
					break;
				
				case ELineType.ltOutSipXML:
					ltypename=Lang.Get(stxt+"sipxml","com");
					break;

				case ELineType.ltDynamicSip:
					ltypename=Lang.Get(stxt+"dynamic","dyn");
					break;

				case ELineType.ltExchangeSip:
					ltypename=Lang.Get(stxt+"sipexch","xch");
					break;

				case ELineType.ltIntUSB:
					ltypename=Lang.Get(stxt+"usb","usb");
					break;
				case ELineType.ltIntVirtual:
					ltypename=Lang.Get(stxt+"virtual","вирт.");
					break;

				// Any other value, including an integer not named in the enum, gives an empty
				// label.
				default:
					ltypename="";
					break;
			}
			return ltypename;
		}
	}
}
