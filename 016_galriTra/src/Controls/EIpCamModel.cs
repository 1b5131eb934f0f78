namespace galriTra.Controls
{
	/// <summary>The network camera models of the camera settings (ClientStatic.HALIpCamModel).</summary>
	public enum EIpCamModel
	{
		AxisCamera = 0,
		DLINK = 1,
	}
}
