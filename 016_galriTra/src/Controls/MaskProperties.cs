/*
 * Holds a serializable text mask (pattern string, mask type, placeholder character and
 * display-format flag) and checks a candidate string against it. CheckValid picks a regular
 * expression by mask type: a fixed numeric or date pattern, the stored mask used directly as a
 * regex, or a pattern built character by character from a simple mask. None and unlisted types
 * accept any input. The placeholder and display-format flag are only stored here.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;

namespace galriTra.Controls
{
	/// <summary>
	/// Содержит свойства маски, которая применяется к тексту и функции
	/// из соответствующего класса, осуществляющие манипуляции с маской
	/// </summary>
	/// 
	[Serializable]
	public class MaskProperties
	{
		string m_EditMask="";

		EMaskType m_MaskType;
		char m_PlaceHolder;
		bool m_UseMaskAsDisplayFormat;


		public MaskProperties()
		{
		}


		public string EditMask
		{
			set
			{
				m_EditMask=value;
			}
			get
			{
				return m_EditMask;
			}
		}

		public EMaskType MaskType
		{
			set
			{
				m_MaskType=value;
			}
			get
			{
				return m_MaskType;
			}
		}

		public char PlaceHolder
		{
			set
			{
				m_PlaceHolder=value;
			}
			get
			{
				return m_PlaceHolder;
			}
		}
		
		public bool UseMaskAsDisplayFormat
		{
			set
			{
				m_UseMaskAsDisplayFormat=value;
			}
			get
			{
				return m_UseMaskAsDisplayFormat;
			}
		}



		#region func for text

		/// <summary>
		/// For Regex and Regular the stored mask is matched without added anchors, so a match
		/// anywhere in the string is enough unless the mask itself contains ^ and $.
		/// </summary>
		public bool CheckValid(string newvalue)
		{
			Regex reg=null;
			switch(m_MaskType)
			{
				case EMaskType.None:
					return true;
				case EMaskType.Numeric:
					// Optional sign, digits, and an optional fraction after a dot: "-12.5" passes,
					// while "12." and ".5" fail.
					reg=new Regex(@"^[+-]?\d+(\.\d+)?$");
					break;
				case EMaskType.Regex:
				case EMaskType.Regular:
					reg=new Regex(m_EditMask);
					break;
				case EMaskType.DateTime:
					// Accepts dd.MM.yyyy, optionally followed by one space and HH:mm or HH:mm:ss.
					reg=new Regex(@"^(\d{2}\.\d{2}\.\d{4})( \d{2}:\d{2}(:\d{2})?)?$");
					if (!reg.IsMatch(newvalue)) 
						return false;
					//проверяем, что дата корректна, т.е. такого 30.02.2003 не должно быть
					if (lanvaria.Objects.Utils.IsNullDateTime(newvalue, DateTime.MinValue)==DateTime.MinValue)
						return false;
					return true;
				case EMaskType.Simple:
					StringBuilder sbe=new StringBuilder();
					sbe.Append("^");
					// Each mask character becomes one regex fragment and the result is anchored,
					// so the input needs one position per mask character except where '#', '?',
					// 'a' or 'C' match nothing; mask "00-00" builds ^\d\d[-]\d\d$, which matches
					// "12-34".
					for (int i=0; i<m_EditMask.Length; i++)
					{
						char mskc=m_EditMask[i];
						switch(mskc)
						{
							case '0':
								sbe.Append(@"\d");
							break;
							case '9':
								sbe.Append(@"[\d ]");
							break;
							case '#':
								sbe.Append(@"[+\-\d ]?");
							break;
							case 'L':
								// Only uppercase Latin and Russian letters match; 'A' and 'a' also
								// take lowercase letters and digits.
								sbe.Append(@"[A-ZА-Я]");
							break;
							case '?':
								sbe.Append(@"[A-ZА-Я]?");
							break;
							case 'A':
								sbe.Append(@"[A-Za-zА-Яа-я0-9]");
							break;
							case 'a':
								sbe.Append(@"[A-Za-zА-Яа-я0-9]?");
							break;
							case '&':
								sbe.Append(@"\.");
							break;
							case 'C':
								sbe.Append(@"\.?");
							break;
							case '(':
								sbe.Append(@"[(]");
							break;
							case ')':
								sbe.Append(@"[)]");
							break;
							case '+':
								sbe.Append(@"[+]");
							break;
							case '-':
								sbe.Append(@"[-]");
							break;
							case ' ':
								sbe.Append(" ");
							break;
							case '[':
								sbe.Append(@"\[");
							break;
							case ']':
								sbe.Append(@"\]");
							break;
							case '{':
								sbe.Append("[{]");
							break;
							case '}':
								sbe.Append("[}]");
							break;
							default:
								// Any other character matches itself through a one-character
								// class, so '/' becomes [/].
								sbe.Append("["+m_EditMask[i]+"]");
							break;
						}
					}
					sbe.Append("$");
					reg=new Regex(sbe.ToString());
				break;
				default:
					return true;
			}
			return reg.IsMatch(newvalue);
		}

		#endregion
	}}
