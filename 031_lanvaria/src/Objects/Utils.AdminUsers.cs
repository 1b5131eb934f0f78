using System;

namespace lanvaria.Objects
{
	public static partial class Utils
	{
		/// <summary>
		/// A strong password, as GenerageStrongPassword makes them: at least eight characters,
		/// with upper- and lower-case letters and digits.
		/// </summary>
		public static bool CheckStrongPassword(string pass)
		{
			if (pass == null || pass.Length < 8) return false;
			bool upper = false, lower = false, digit = false;
			foreach (char c in pass)
			{
				if (Char.IsUpper(c)) upper = true;
				else if (Char.IsLower(c)) lower = true;
				else if (Char.IsDigit(c)) digit = true;
			}
			return upper && lower && digit;
		}
	
		/// <summary>The value as an unsigned number (a number or its text), else def.</summary>
		public static uint IsNullUInt(object val, uint def)
		{
			if (val == null || val is DBNull) return def;
			if (val is uint) return (uint)val;
			uint res;
			return uint.TryParse(val.ToString(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out res) ? res : def;
		}
	}
}
