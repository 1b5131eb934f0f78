using System.Drawing;

namespace lanvaria.HAL.Video
{
	/// <summary>Receives a frame a camera captured.</summary>
	public delegate void FrameReadyHandler(Bitmap bmp);

	/// <summary>A network camera (the drivers lanvariaAXISVideo, lanvariaDLINKVideo): its address, authentication and capture.</summary>
	public interface ILanvariaIpCamera
	{
		string Url { get; set; }
		bool BaseAuth { get; set; }
		string AuthUserName { get; set; }
		string AuthPassword { get; set; }
		Size CaptureResolution { get; set; }
		event FrameReadyHandler FrameReady;
		bool StartCapture();
		void StopCapture();
	}

	/// <summary>A local web camera of the client's settings (ClientStatic.HALWebCamDevice).</summary>
	public interface ILanvariaWebCamera
	{
		string VideoDeviceName { get; set; }
		Size CaptureResolution { get; set; }
		int CaptureFrequency { get; set; }
		bool IsInitialized { get; }
		event FrameReadyHandler FrameReady;
		bool Init();
		bool StartCapture();
		void Dispose();
	}
}
