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
	}
}
