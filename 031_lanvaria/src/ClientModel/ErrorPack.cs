namespace lanvaria.Objects
{
	/// <summary>The texts of the error codes the server's commands answer with.</summary>
	public static class ErrorPack
	{
		/// <summary>The text of the code, in the client's language ("cli.errors.&lt;code&gt;").</summary>
		public static string GetMessage(int code)
		{
			return Lang.Get("cli.errors." + code, "Ошибка " + code);
		}
	}
}
