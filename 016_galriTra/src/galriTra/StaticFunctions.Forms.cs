namespace galriTra
{
	public static partial class StaticFunctions
	{
		/// <summary>The folder of the client forms (043), relative to the client's folder and to the server's files.</summary>
		public static string GetClientFormsPath()
		{
			return System.IO.Path.DirectorySeparatorChar + "ClientForms";
		}
	}
}
