// Stand-in for the IP camera drivers lanvariaAXISVideo and lanvariaDLINKVideo (devices whose
// drivers are not in the repository): while capturing, each asks the camera's address (Url) for a
// JPEG picture over HTTP, with basic authentication when set, and hands each picture it gets on as a
// frame (FrameReady). No MJPEG stream, no camera controls, no model-specific paths.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;

namespace lanvaria.HAL.Video
{
	/// <summary>The common capture loop of the two drivers.</summary>
	public abstract class IpCameraStandIn : ILanvariaIpCamera
	{
		private Thread m_Thread;
		private volatile bool m_Stop;

		public string Url { get; set; }
		public bool BaseAuth { get; set; }
		public string AuthUserName { get; set; }
		public string AuthPassword { get; set; }
		public Size CaptureResolution { get; set; }
		public event FrameReadyHandler FrameReady;

		/// <summary>Starts asking the camera for pictures; false without an address.</summary>
		public bool StartCapture()
		{
			if (String.IsNullOrEmpty(Url) || m_Thread != null) return false;
			m_Stop = false;
			m_Thread = new Thread(Capture) { IsBackground = true, Name = "IpCamera" };
			m_Thread.Start();
			return true;
		}

		public void StopCapture()
		{
			m_Stop = true;
			Thread t = m_Thread;
			m_Thread = null;
			if (t != null && t != Thread.CurrentThread) t.Join(2000);
		}

		private void Capture()
		{
			while (!m_Stop)
			{
				try
				{
					HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(Url);
					rq.Timeout = 5000;
					if (BaseAuth) rq.Credentials = new NetworkCredential(AuthUserName, AuthPassword);
					using (WebResponse rs = rq.GetResponse())
					using (Stream s = rs.GetResponseStream())
					using (MemoryStream ms = new MemoryStream())
					{
						s.CopyTo(ms);
						ms.Position = 0;
						Bitmap bmp = new Bitmap(ms);
						FrameReadyHandler h = FrameReady;
						if (h != null && !m_Stop) h(bmp);
					}
				}
				catch (Exception)
				{
					// The camera did not answer: asked again after the pause.
				}
				Thread.Sleep(100);
			}
		}
	}

	/// <summary>An Axis network camera; its picture size and compression are asked with the picture.</summary>
	public class lanvariaAXISVideo : IpCameraStandIn
	{
		public Size Resolution { get; set; }
		public int Compression { get; set; }
	}

	/// <summary>A D-Link network camera.</summary>
	public class lanvariaDLINKVideo : IpCameraStandIn
	{
	}
}
