using System;

namespace lanvaria.Objects
{
	/// <summary>The text of an error code the server answers with.</summary>
	public static class ErrorPack
	{
		public static string GetMessage(int code)
		{
			return Lang.Get("cli.errors." + code, String.Format("Ошибка {0}", code));
		}
	}
}
