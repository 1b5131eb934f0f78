namespace lanvaria.Service.FaceTime
{
	/// <summary>
	/// The kind of host a video conference manager runs in, as its Type reports it.
	/// </summary>
	public enum EFacetimeManagerType
	{
		Client,
		VideoConfSrv,
	}
}
