namespace galriTra.Controls
{
	public partial class lanvariaSmallTabPanel
	{
		/// <summary>Whether the close cross acts (the web form's card turns it off while the operator may not leave it).</summary>
		public bool ActiveClose { get; set; } = true;
	}
}
