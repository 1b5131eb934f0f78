/*
 * Rewrites a string one character at a time, replacing each listed code point with a Latin string
 * and leaving every other character unchanged.
 */
using System.Text;
using System.Collections;

namespace Lanvaria.WebServerLibrary.Objects {
	#region class Translit
	public class Translit {
		/// <summary>
		/// The private constructor blocks instances; TranslitString is used statically.
		/// </summary>
		private Translit () {}

		public static string TranslitString ( string strInput ) {
			int i;
			// A null input yields an empty builder, so the method then returns an empty string.
			StringBuilder strIn = new StringBuilder( strInput );
			StringBuilder TranslitText = new StringBuilder();
			// The lookup table is rebuilt on every call, and keys are int code points, not chars.
			Hashtable Hash = new Hashtable ();

			Hash.Add ( 1025, "YO" );
			Hash.Add ( 1105, "yo" );
			Hash.Add ( 1040, "A" );
			Hash.Add ( 1041, "B" );
			Hash.Add ( 1042, "V" );
			Hash.Add ( 1043, "G" );
			Hash.Add ( 1044, "D" );
			Hash.Add ( 1045, "E" );
			Hash.Add ( 1046, "ZH" );
			Hash.Add ( 1047, "Z" );
			Hash.Add ( 1048, "I" );
			Hash.Add ( 1049, "Y" );
			Hash.Add ( 1050, "K" );
			Hash.Add ( 1051, "L" );
			Hash.Add ( 1052, "M" );
			Hash.Add ( 1053, "N" );
			Hash.Add ( 1054, "O" );
			Hash.Add ( 1055, "P" );
			Hash.Add ( 1056, "R" );
			Hash.Add ( 1057, "S" );
			Hash.Add ( 1058, "T" );
			Hash.Add ( 1059, "U" );
			Hash.Add ( 1060, "F" );
			Hash.Add ( 1061, "KH" );
			Hash.Add ( 1062, "TS" );
			Hash.Add ( 1063, "CH" );
			Hash.Add ( 1064, "SH" );
			Hash.Add ( 1065, "SHCH" );
			// This code point and 1068, 1098 and 1100 map to an empty string, so they vanish from
			// the output.
			Hash.Add ( 1066, "" );
			Hash.Add ( 1067, "Y" );
			Hash.Add ( 1068, "" );
			Hash.Add ( 1069, "E" );
			Hash.Add ( 1070, "U" );
			Hash.Add ( 1071, "YA" );
			Hash.Add ( 1072, "a" );
			Hash.Add ( 1073, "b" );
			Hash.Add ( 1074, "v" );
			Hash.Add ( 1075, "g" );
			Hash.Add ( 1076, "d" );
			Hash.Add ( 1077, "e" );
			Hash.Add ( 1078, "zh" );
			Hash.Add ( 1079, "z" );
			Hash.Add ( 1080, "i" );
			Hash.Add ( 1081, "y" );
			Hash.Add ( 1082, "k" );
			Hash.Add ( 1083, "l" );
			Hash.Add ( 1084, "m" );
			Hash.Add ( 1085, "n" );
			Hash.Add ( 1086, "o" );
			Hash.Add ( 1087, "p" );
			Hash.Add ( 1088, "r" );
			Hash.Add ( 1089, "s" );
			Hash.Add ( 1090, "t" );
			Hash.Add ( 1091, "u" );
			Hash.Add ( 1092, "f" );
			Hash.Add ( 1093, "kh" );
			Hash.Add ( 1094, "ts" );
			Hash.Add ( 1095, "ch" );
			Hash.Add ( 1096, "sh" );
			Hash.Add ( 1097, "shch" );
			Hash.Add ( 1098, "" );
			Hash.Add ( 1099, "y" );
			Hash.Add ( 1100, "" );
			Hash.Add ( 1101, "e" );
			Hash.Add ( 1102, "u" );
			Hash.Add ( 1103, "ya" );

			// Each character is cast to int for lookup, so the output can grow: 1065 alone becomes
			// "SHCH", four characters. For example, 1046 followed by 'x' gives "ZHx".
			for ( i=0; i < strIn.Length; i ++ ) {
				if ( Hash.ContainsKey ( (int)strIn[i] ) == true) {
					TranslitText.Append (Hash[(int)strIn[i]]);
				} else {
					TranslitText.Append (strIn[i]);
				}
			}
			return TranslitText.ToString();
		}
	}
	#endregion

}
