using System;
using System.Drawing;
using lanvaria;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// Работа с текстом
	/// </summary>
	public class TextFunctions
	{
		private TextFunctions()
		{
		}

		/// <summary>
		/// Получить в указанном объекте текст Text таким, чтобы его длина в пикселях не была больше width
		/// </summary>
		/// <param name="G">Объект Graphics</param>
		/// <param name="Text">Текст</param>
		/// <param name="Fnt">Шрифт</param>
		/// <param name="Width">Ш. фрейма куда втиснуть текст</param>
		/// <returns>Текст с возможно обрезанным окончанием</returns>
		public static string GetTextInWidth(Graphics G, string Text, Font Fnt, float Width)
		{
			string retText = Text;

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
					
			// The 10000 layout width keeps MeasureString from wrapping, so sz.Width is the
			// single-line width of the text.
			SizeF  sz = G.MeasureString(retText, Fnt, 10000, sf);

			int cnt = 0;
			while(sz.Width > Width)
			{
				cnt++;
				// Stops when the whole Text is gone; with Width below the width of "..." this
				// returns "" rather than looping forever.
				if(cnt > Text.Length)
				{
					retText = "";
					break;
				}
				retText = Text.Remove(Text.Length-cnt, cnt)+"...";
				
				sz = G.MeasureString(retText, Fnt, 10000, sf);
			}

			return retText;
		}
		
		/// <summary>
		/// Получить в указанном объекте текст Text таким, чтобы его длина в пикселях не была больше width и длина текста в строках не превышала строк
		/// </summary>
		/// <param name="G">Объект Graphics</param>
		/// <param name="Text">Текст</param>
		/// <param name="Fnt">Шрифт</param>
		/// <param name="Width">Ш. фрейма куда втиснуть текст</param>
		/// <param name="LineCnt">Кол-во строк, в которых нужно поместить текст</param>
		/// <returns>Текст с возможно обрезанным окончанием</returns>
		public static string GetTextInWidthLines(Graphics G, string Text, Font Fnt, float Width, int LineCnt)
		{
			string retText = Text;

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
					
			int charsFit, lines;

			// Width is fixed and the height of 10000 is large enough that lines reports how many
			// lines the text wraps into.
			SizeF  sz = new SizeF(Width, 10000);
			G.MeasureString(retText, Fnt, sz, sf, out charsFit, out lines);
			int cnt = 0;
			while(lines > LineCnt)
			{
				if(lines > LineCnt+1)
				{
					// Jumps ahead by the chars of the excess lines but one: e.g. LineCnt 2, 5
					// lines, 100 chars adds 2*100/5 = 40 chars; within one line over it trims one
					// char at a time.
					cnt += ((lines - LineCnt - 1) * retText.Length) / lines;
				}
				else
				{
					cnt++;
				}
				// Once every character is removed the loop gives up and returns an empty string,
				// so a width or line count too small for even "..." yields "".
				if(cnt > Text.Length)
				{
					retText = "";
					break;
				}
				// Always cuts from the untouched Text, not from the previous result, so cnt is the
				// total number of chars dropped and "..." never stacks.
				retText = Text.Remove(Text.Length-cnt, cnt) + "...";
				
				G.MeasureString(retText, Fnt, sz, sf, out charsFit, out lines);	
			}
			return retText;
		}

		/// <summary>
		/// Получить значение k в формате с плавающей точной, но не более точности, указанной в параметре dig
		/// </summary>
		/// <param name="k">Значение</param>
		/// <param name="dig">Точность</param>
		/// <returns>Строка</returns>
		public static string GetValueDigitsAfterDot(float k, int dig)
		{
			string stf = "";
			int cnt = dig;
			while(cnt > 0)
			{
				cnt--;
				stf += "#";
			}
			string strF = "";
        
			// Whole numbers use "#", which gives "" for 0; fractions keep at most dig places, e.g.
			// 2.5 with dig 3 gives "2.5".
			if(k - Math.Floor(k) > 0)
			{
				strF = k.ToString("0."+stf);
			}
			else
			{
				strF = k.ToString("#");
			}
			return strF;
		}


		/// <summary>
		/// Получить число k в формате десятичной строки, размерность которой не менее указанной в dig
		/// </summary>
		/// <param name="k">Значение</param>
		/// <param name="dig">Точность</param>
		/// <returns>Строка</returns>
		public static string GetValueDigits(int k, int dig)
		{
			string strK = k.ToString();
			while(strK.Length < dig)
			{
				// Pads with leading zeros to at least dig characters; for a negative k the zeros
				// go before the minus sign.
				strK = "0"+strK;
			}
			return strK;
		}


		/// <summary>
		/// Получить слово, склоняемое для указанного кол-ва
		/// </summary>
		/// <param name="cnt">Кол-во</param>
		/// <param name="type">Тип слова</param>
		/// <returns>Слово</returns>
		public static string GetNumberRus(int cnt, ENumberText type)
		{
			return lanvaria.Objects.TextRuler.GetNumberRus(cnt, type);
		}			


		/// <summary>
		/// Получить слово, склоняемое для указанного кол-ва
		/// </summary>
		/// <param name="cnt">Кол-во</param>
		/// <param name="s1">Вариант для 1</param>
		/// <param name="s25">Вариант для 2-5</param>
		/// <param name="sother">Вариант для других чисел</param>
		/// <returns>Слово</returns>
		public static string GetNumberRus(int cnt, string s1, string s25, string sother)
		{
			return lanvaria.Objects.TextRuler.GetNumberRus(cnt, s1, s25, sother);
		}			

		/// <summary>
		/// Получить текстовое отображение временного интервала
		/// 
		/// </summary>
		/// <param name="sp">Временной интервал</param>
		/// <param name="nostr">Текст, если временной интервал нулевой </param>
		/// <returns>Строка</returns>
		public static string GetTimeString_hMS(TimeSpan sp, string nostr)
		{
			string strRet = "";
			// Zero and negative spans show nostr instead of a time.
			if(sp.TotalSeconds > 0)
			{
				if(sp.TotalHours >= 1)
				{
					// Hours are shown only from one hour up and are not capped at 24, e.g. 26.5
					// hours gives "26:30:00".
					strRet += Math.Floor(sp.TotalHours).ToString()+":";
				}

				strRet += sp.Minutes.ToString("00")+":";
				strRet += sp.Seconds.ToString("00");
			}
			else
			{
				strRet = nostr;
			}
			return strRet;
		}

		/// <summary>
		/// Получить текстовое отображение временного интервала
		/// 
		/// </summary>
		/// <param name="sp">Временной интервал</param>
		/// <param name="nostr">Текст, если временной интервал нулевой </param>
		/// <returns>Строка</returns>
		public static string GetTimeString_HMS(TimeSpan sp, string nostr)
		{
			string strRet = "";
			if(sp.TotalSeconds > 0)
			{
				// Always shows hours, e.g. 5 minutes 3 seconds gives "0:05:03".
				strRet = strRet + Math.Floor(sp.TotalHours).ToString()+":";

				strRet += sp.Minutes.ToString("00")+":";
				strRet += sp.Seconds.ToString("00");
			}
			else
			{
				strRet = nostr;
			}
			return strRet;
		}


		public static string GetTimeString_HMtext(TimeSpan sp, string nostr)
		{
			double dsecs = sp.TotalMilliseconds;
			dsecs /= (double)1000;
			string retStr = "";
			int hourlessIfOne = 0;
			int minutes = (int)dsecs / 60;
			int seconds = (int)dsecs % 60;
			// Spans under one second, and negative spans whose parts truncate to zero, show nostr.
			if(minutes == 0 && seconds == 0)
			{
				retStr = nostr;
			}
			else
			{
				// Rounds to the nearest minute; exactly 30 seconds rounds down, e.g. 90 s gives 1
				// minute, 91 s gives 2.
				if(seconds > 30)
				{
					minutes++;					
				}
				// Exactly 60 minutes is not split and shows as 60 minutes; only 61 and above
				// become hours plus minutes.
				if(minutes > 60)
				{
					hourlessIfOne = minutes / 60;
					minutes  = minutes % 60;
					retStr = (hourlessIfOne).ToString()+" "+GetNumberRus(hourlessIfOne, ENumberText.Hourless);
					if(minutes > 0)
					{
						retStr += " "+minutes.ToString()+" "+GetNumberRus(minutes, ENumberText.Minuteless);
					}
				}
				else
				{
					if(minutes != 0)
					{
						retStr = minutes.ToString()+" "+GetNumberRus(minutes, ENumberText.Minuteless);
					}
					else
					{
						retStr = Lang.Get("cli.quantities.minute.less1", "менее минуты");
					}
				}
			}
			return retStr;
		}
		
		/// <summary>
		/// Получить отображаемое имя типа линии, находящегося в конце фразы
		/// </summary>
		/// <param name="ltype">Тип линии</param>
		/// <returns>Текст</returns>
		public static string GetLineTypeNameLower(lanvaria.Objects.ELineType ltype)
		{
			
			return lanvaria.Objects.TextRuler.GetLineTypeNameLower(ltype);
		}
	}

	public class RecordedFileObtainer
	{
		/// <summary>
		/// .ctor
		/// </summary>
		public RecordedFileObtainer()
		{
		}
	}
}
