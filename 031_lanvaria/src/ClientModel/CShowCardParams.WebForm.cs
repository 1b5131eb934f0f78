namespace lanvaria.Objects
{
	/// <summary>What a web form card (020's WebFormPreview) reads besides a talk form card's parameters.</summary>
	public partial class CShowCardCommandParams
	{
		/// <summary>Whether (above 0) the operator may go on to the next card.</summary>
		public int NextMode { get; set; } = 1;
		/// <summary>Whether the page's fields get the script's values again after the operator follows a link.</summary>
		public bool SetDefaultsOnLink { get; set; } = true;
		/// <summary>Whether the card shows the client's data and its buttons beside the page.</summary>
		public bool ShowControls { get; set; } = true;
	}
}
