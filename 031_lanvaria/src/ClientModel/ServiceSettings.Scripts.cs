namespace lanvaria.Service
{
	public partial class ServiceSettings
	{
		/// <summary>Whether a screen asks to save changed properties before another tab is shown (the general settings' option).</summary>
		public static bool b_AskSavePropsWhenTabChange = true;
	}
}
