using System;
using System.Drawing;
using System.Text;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// Функции для работы с текстом
	/// Выделено из CGraphic
	/// </summary>
	public class TextFunctions
	{
		private TextFunctions()
		{
		}

		#region Text_Width_Operations

		/// <summary>
		/// возвращает текст который вмещается в ширину
		/// </summary>
		public static string GetTextInWidth(Graphics G, string Text, Font Fnt, float Width)
		{	
			StringFormat StrF=new StringFormat();
			StrF.Alignment=StringAlignment.Near;
			// Measured with a 10000 px layout width, so the text is treated as one unwrapped line.
			SizeF measured=G.MeasureString(Text,Fnt,10000,StrF);
			if(measured.Width<Width)
				return Text;
			//надо кусочками проверять
			StringBuilder CompleteText=new StringBuilder();
			int low=0;
			int high=Text.Length;
			// Binary search over the prefix length of the text cut with "..." appended.
			int mid=(low+high)/2;
			while(low<high-1)
			{
				CompleteText.Remove(0,CompleteText.Length);
				string prefix=Text.Substring(0,mid);
				CompleteText.Append(prefix);
				CompleteText.Append("...");
				measured=G.MeasureString(CompleteText.ToString(),Fnt,10000,StrF);
				// Accepts a fit within 1 px of Width, or up to 10 px narrower, to stop early.
				if(Math.Abs(measured.Width-Width)<1.0f ||
					measured.Width<Width && measured.Width+10>=Width)
				{
					return CompleteText.ToString();
				}
				if(measured.Width>Width)
				{//уменьщ
					high=mid;
				}
				else
				{
					low=mid;
				}
				mid=(low+high)/2;
			}
			// If the search ends without a fit, the last measured candidate is returned, and it
			// may still be wider than Width.
			return CompleteText.ToString();
		}
		
		/// <summary>
		/// Возвращает текст, который вмещается в указанное количество строк
		/// </summary>
		public static string GetTextInWidthLines(Graphics G, string Text, Font Fnt, float Width, int LineCnt)
		{
			string CurrentText = Text;
			StringFormat StrF = new StringFormat();
			StrF.Alignment=StringAlignment.Near;
			int cf, ll;
			SizeF sz = new SizeF(Width, 10000);
			G.MeasureString(CurrentText, Fnt, sz, StrF, out cf, out ll);
			int stepper = 0;
			while(ll > LineCnt)
			{
				// Large overflows jump by an estimate of the characters in the excess lines; one extra line
				// trims one character at a time.
				if(ll > LineCnt+1)
					stepper += (ll - LineCnt - 1) * CurrentText.Length / ll;
				else
					stepper ++;

				// When everything would be cut, the result is empty and no "..." is added.
				if(stepper > Text.Length) {
					CurrentText = "";break;}

				// Always trimmed from the full original text, so the cut grows with stepper rather
				// than repeating.
				CurrentText = Text.Remove(Text.Length - stepper, stepper)+"...";
				G.MeasureString(CurrentText, Fnt, sz, StrF, out cf, out ll);
			}
			return CurrentText;		
		}
	
		/// <summary>
		/// просто пишет текст
		/// </summary>
		public static void WriteTextOnPictureBox(Graphics gr,RectangleF rect,string str,Color color,float SZ)
		{
			gr.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			gr.TextRenderingHint=galriTra.Controls.CGraphic.TextRenderingHint;
			Font testFont=galriTra.Controls.CGraphic.GetFont(SZ);
			Brush brush=new SolidBrush(color);
			gr.DrawString(str,testFont,brush,rect.X,rect.Y+3);
			// The font comes from GetFont and is disposed here, so GetFont must return a new
			// instance each time.
			testFont.Dispose();
			brush.Dispose();
		}
		#endregion

		#region StringFeed

		/// <summary>
		/// возвращает строку в зависимости от переданного числа и количества символов после 
		/// </summary>
		public static string GetValueDigitsAfterDot(float k, int dig)
		{			
			string dot="";
			int remaining=dig;
			while(remaining>0)
			{
				remaining--;
				dot+="#";
			}
			string res="";
			// Whole numbers use "#", which gives an empty string for 0; fractions keep up to dig
			// digits, for example 2.5 with dig 2 gives "2.5".
			if((k-Math.Floor(k))>0)
			{				
				res=k.ToString("0."+dot);
			}
			else
			{				
				res=k.ToString("#");
			}
			return res;
		}
	

		/// <summary>
		/// возвращает строку в зависимости от переданного числа и количества символов 
		/// </summary>
		public static string GetValueDigits(int k, int dig)
		{			
			string result=k.ToString();
			// Pads with zeros only; for a negative number the zeros go before the sign, so -5 with
			// 3 gives "0-5".
			while(result.Length<dig)
			{
				result="0"+result;
			}
			return result;
		}
		#endregion
		#region сравнение строк (по алфавиту с учетом расположения русских букв перед английскими)
		/// <summary>
		/// Сравнивает два строковых значения, с учетом того, что русский алфавит 
		/// идет перед английским
		/// </summary>
		public static bool Compare(string str1, string str2)
		{
			// Returns true when str1 goes first or is equal; null and then empty sort before
			// anything else.
			if(str1 == null) return true;
			if(str2 == null) return false;
			if(str1 == "") return true;
			if(str2 == "") return false;
			str1 = str1.ToLower().Replace('ё','е');
			str2 = str2.ToLower().Replace('ё','е');
			
			int Count = Math.Min(str1.Length, str2.Length);
			for(int i = 0; i < Count; i++)
			{
				char left = str1[i], right = str2[i];
				// Only lowercase а..я after ToLower count as Cyrillic; with 'ё' mapped to 'е'
				// these sort before every other character.
				if(left >= 'а' && left <= 'я')
				{
					if(right >= 'а' && right <= 'я')
					{
						if(left < right) return true;
						else if(left > right) return false;
					}
					else
					{
						return true;
					}
				}
				else
				{
					if(right >= 'а' && right <= 'я')
					{
						return false;
					}
					else
					{
						if(left < right) return true;
						else if(left > right) return false;
					}
				}
			}
			return str1.Length <= str2.Length;
		}

		/// <summary>
		/// Same ordering as Compare, but returns -1, 0 or 1, so it suits sort comparers.
		/// </summary>
		public static int CompareInt(string str1, string str2)
		{
			if (str1==null) {
				if (str2==null) return 0;
				return -1;
			}
			if (str2==null) return 1;
			if(str1 == "")  {
				if (str2=="") return 0;
				return -1;
			}
			if(str2 == "") return 1;
			str1 = str1.ToLower().Replace('ё','е');
			str2 = str2.ToLower().Replace('ё','е');
			
			int Count = Math.Min(str1.Length, str2.Length);
			for(int i = 0; i < Count; i++)
			{
				char left = str1[i], right = str2[i];
				if(left >= 'а' && left <= 'я')
				{
					if(right >= 'а' && right <= 'я')
					{
						if(left < right) return -1;
						else if(left > right) return 1;
					}
					else
					{
						return -1;
					}
				}
				else
				{
					if(right >= 'а' && right <= 'я')
					{
						return 1;
					}
					else
					{
						if(left < right) return -1;
						else if(left > right) return 1;
					}
				}
			}
			if (str1.Length==str2.Length) return 0;
			else if (str1.Length<str2.Length) return -1;
			return 1;
		}
		#endregion

		#region склонение слов по числительному
		/// <summary>
		/// получает тип склонения слов в зависимости от числа
		/// </summary>
		public static int GetNumberType(int x)
		{
			return TextRuler.GetNumberTypeRus(x);
		}

		/// <summary>
		/// получает склоненное слово
		/// </summary>
		/// <param name="cnt">число</param>
		public static string GetNumberRus(int cnt, ENumberText type)
		{
			return TextRuler.GetNumberRus(cnt, false, type);
		}

		/// <param name="count">количество</param>
		/// <param name="s1">предмет в единственном числе именительном падеже</param>
		/// <param name="s2">предмет во множественном числе родительном падеже</param>
		/// <param name="s7">предмет в единственном числе творительном падеже</param>
		public static string GetNumberRus(int count, string s1, string s2, string s7)
		{
			return TextRuler.GetNumberRus(count, false, "", s1, s2, s7);
		}

		/// <param name="count">количество</param>
		/// <param name="s1">предмет в единственном числе</param>
		/// <param name="sN">предмет во множественном числе</param>
		public static string GetNumberEng(int count, string s1, string sN)
		{
			return TextRuler.GetNumberEng(count, false, "", s1, sN);
		}

		/// <summary>
		/// получает число прописью с учетом текущего языка
		/// </summary>
		/// <param name="count">число</param>
		/// <param name="self0">выводить ноль отдельно</param>
		/// <param name="type">тип окончаний</param>
		public static string GetLangNumber(int count, bool self0, ENumberText type)
		{
			return lanvaria.Objects.TextRuler.GetLangNumber(count, self0, type);
		}
		#endregion
		#region форматирование времени (мм:сс, hh:mm:ss)
		/// <summary>
		/// преобразует время в строку
		/// первая цифра - количество часов, если их нет - ничего, потом делитель ':'
		/// 2 цифры количество минут, разделитель ':', две цифры количество секунд
		/// </summary>
		/// <param name="ms">время в миллисекундах</param>
		public static string GetTimeString_hMS(int ms, string nostr)
		{
			string str="";
			int s=ms/1000;
			// Zero or negative gives nostr; under one second gives "00:00".
			if (ms>0) {
				int h=s/3600;
				s=s%3600;
				int m=s/60;
				s=s%60;

				// Hours are shown only when there is at least one, for example 3725000 ms gives
				// "1:02:05" and 125000 ms gives "02:05".
				if (h>=1) str+=h.ToString()+":";
				str+=m.ToString("00")+":";
				str+=s.ToString("00");
			} else {
				str=nostr;
			}
			return str;
		}

		/// <summary>
		/// преобразует время в строку
		/// 1 цифра количество часов, потом делитель ':'
		/// 2 цифры количество минут, разделитель ':', две цифры количество секунд
		/// </summary>
		/// <param name="ms">время в миллисекундах</param>
		public static string GetTimeString_HMS(int ms, string nostr)
		{
			string str="";
			int s=ms/1000;
			if (ms>0) {
				int h=s/3600;
				s=s%3600;
				int m=s/60;
				s=s%60;

				str+=h.ToString()+":";
				str+=m.ToString("00")+":";
				str+=s.ToString("00");
			} else {
				str=nostr;
			}
			return str;
		}

		/// <summary>
		/// преобразует время в строку
		/// первая цифра - количество часов, если их нет - ничего, потом делитель ':'
		/// 2 цифры количество минут, разделитель ':', две цифры количество секунд
		/// </summary>
		public static string GetTimeString_hMS(TimeSpan sp, string nostr)
		{
			string str="";
			if (sp.TotalSeconds>0) {
				// TotalHours is floored, so durations of a day or more show the full hour count,
				// such as 26:00:00.
				if (sp.TotalHours>=1) str+=Math.Floor(sp.TotalHours).ToString()+":";
				str+=sp.Minutes.ToString("00")+":";
				str+=sp.Seconds.ToString("00");
			} else {
				str=nostr;
			}
			return str;
		}

		/// <summary>
		/// преобразует время в строку
		/// 1 цифра количество часов, потом делитель ':'
		/// 2 цифры количество минут, разделитель ':', две цифры количество секунд
		/// </summary>
		public static string GetTimeString_HMS(TimeSpan sp, string nostr)
		{
			string str="";
			if (sp.TotalSeconds>0) {
				str+=Math.Floor(sp.TotalHours).ToString()+":";
				str+=sp.Minutes.ToString("00")+":";
				str+=sp.Seconds.ToString("00");
			} else {
				str=nostr;
			}
			return str;
		}

		/// <summary>
		/// возвращает время в виде строки типа "10 часов 5 минут"
		/// </summary>
		public static string GetTimeString_HMtext(TimeSpan sp, string nostr)
		{
			double tms=sp.TotalMilliseconds;
			tms=tms/1000;
			string str="";
			int h=0;
			int m=(int)tms/60;
			int s=(int)tms%60;
			if (m==0 && s==0) {
				str=nostr;
			} else {
				// Rounds to the nearest minute; 90 seconds gives 2 minutes, since s is 30 only for
				// exact halves.
				if (s>30) m++;
				// Exactly 60 minutes is shown as 60 minutes, not as 1 hour.
				if (m>60) {
					h=m / 60;
					m=m % 60;
					str=TextRuler.GetLangNumber(h, false, ENumberText.Hours);
					if (m>0)str+=" "+TextRuler.GetLangNumber(m, false, ENumberText.Minutes);
				} else if (m==0) {
					str=Lang.Get("cli.quantities.minute.less1", "менее минуты");
				} else {
					str=TextRuler.GetLangNumber(m, false, ENumberText.Minutes);
				}
			}
			return str;
		}
		#endregion

		public static string GetLineTypeNameLower(lanvaria.Objects.ELineType ltype)
		{
			return TextRuler.GetLineTypeNameLower(ltype);
		}
	}
}
