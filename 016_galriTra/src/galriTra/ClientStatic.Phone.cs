using System.Windows.Forms;
using lanvaria.HAL.Video;

namespace galriTra
{
	public static partial class ClientStatic
	{
		/// <summary>
		/// The outermost control holding ctrl (its form, when it is on one): the control whose
		/// handle marshals work from other threads to the window's thread.
		/// </summary>
		public static Control GetParentCtrl(Control ctrl)
		{
			Control c = ctrl;
			while (c.Parent != null) c = c.Parent;
			return c;
		}

		/// <summary>Calls a static method of the HAL client with the arguments given (none for null).</summary>
		public static object HALClientMethod(string method, object[] args)
		{
			return HALClientMethodA(method, args ?? new object[0]);
		}

		#region the camera of this workplace (023 Camera, 016 CameraShell)
		/// <summary>A network camera (model 0 Axis, 1 D-Link) at this address, with basic authentication when set.</summary>
		public static bool HALUseIpCamera;
		public static int HALIpCamModel;
		public static string HALIpCamUrl = "";
		public static bool HALIpCamBaseAuth;
		public static string HALIpCamLogin = "";
		public static string HALIpCamPass = "";
		/// <summary>Frames a second asked of the camera.</summary>
		public static int HALIpCamFreq = 10;
		/// <summary>A local web camera through the capture device of this name (HALWebCamDevice drives it).</summary>
		public static bool HALUseDxWebCam;
		public static ILanvariaWebCamera HALWebCamDevice;
		public static string HALWebCamName = "";
		public static CameraShell.EVideoQuality HALVideoQuality = CameraShell.EVideoQuality.Medium;
		#endregion
	}
}
