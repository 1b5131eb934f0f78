namespace galriTra.Office.Personal
{
	/// <summary>How the user keeps one object of the staff board: shown or not, and its place.</summary>
	public class CPersonalSettings
	{
		public bool Visible = true;
		/// <summary>The view mode (EPersonalViewMode) the place was arranged for.</summary>
		public int View = -1;
		public int X;
		public int Y;
	}
}
