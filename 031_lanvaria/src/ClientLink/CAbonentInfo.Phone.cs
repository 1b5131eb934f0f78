namespace lanvaria.Objects
{
	public partial class CAbonentInfo
	{
		/// <summary>The photo of the other side when it is a user of the server, or null (the phone panel's video part shows it).</summary>
		public CUserPhotoImage calleruserphoto;
	}
}
