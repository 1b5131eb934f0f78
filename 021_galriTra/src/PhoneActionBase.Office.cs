namespace galriTra.Controls
{
	public partial class PhoneActionBase
	{
		/// <summary>Whether this client's phone is in a conference now (the staff board offers to invite then).</summary>
		public static bool IsConnectedToConference { get; set; }
	}
}
