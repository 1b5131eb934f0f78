namespace galriTra.Controls
{
	/// <summary>
	/// The phone actions of the client through the HAL client: the camera library and the HAL
	/// client's stop, as the start uses them.
	/// </summary>
	public partial class PhoneActionBase
	{
		/// <summary>Starts the camera library of the HAL client.</summary>
		public static void CapLibInit()
		{
			ClientStatic.HALClientMethodA("CapLibInit");
		}

		public static void CapLibFree()
		{
			ClientStatic.HALClientMethodA("CapLibFree");
		}

		public static void StopHALClient()
		{
			ClientStatic.HALClientMethodA("StopService");
		}
	}
}
