/*
 * Shows two video panes for a call: a large pane and a small inset in its top-right corner, where
 * one shows the remote (net) frame and the other the local camera frame, swapped by
 * m_SelfLargeVideo. Frames and their arrival ticks are read from static PhoneActionBase fields at
 * paint time, and the Refresh methods post repaints to the UI thread through the parent control
 * when called from elsewhere. A pane whose frame is missing or older than one second shows the
 * caller's photo or animated grey noise instead. The noise flags start and stop a 70 ms timer that
 * keeps repainting those panes, and Start resets the layout and the photo cache.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using lanvaria.Objects;
using MethodInvokerBool = Lanvaria.Common.Utils.MethodInvokerBool;
using System.Runtime.InteropServices;

namespace galriTra.Controls.PhoneSubcontrols
{
	public class Video : System.Windows.Forms.UserControl
	{
		string m_LangPref = "cli.modules.phone.video.";

		private System.Windows.Forms.PictureBox VideoBox;
		private System.Windows.Forms.PictureBox MicroBox;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True puts the own camera in the large pane and the net frame in the inset; the paint
		/// handlers, size logic and frame properties all branch on it.
		/// </summary>
		private bool m_SelfLargeVideo = false;
		/// <summary>
		/// Inset size step: 0 is the normal inset and 1 the reduced one, applied only while the net
		/// frame is large.
		/// </summary>
		private int m_SelfSmallSize = 0;
		/// <summary>
		/// Cleared once a remote frame is drawn, so the photo is not used as a fallback again until
		/// Start.
		/// </summary>
		private bool m_ShowUserPhoto = true;

		/// <summary>
		/// Decoded caller photo, built lazily by the first paint that needs it and disposed in
		/// Start.
		/// </summary>
		private Bitmap m_PhotoFrame = null;

		private bool m_NetNoise = false;
		private bool m_CamNoise = false;
		/// <summary>
		/// Created only when noise mode is on, so the noise setters must check it for null.
		/// </summary>
		private System.Windows.Forms.Timer m_NoiseTimer;
		bool m_UseNoiseMode = true;

		private int fn;

		/// <summary>
		/// Packed 3-byte-per-pixel buffers for 176x144 and 88x72 grey noise images, reused on every
		/// noise paint.
		/// </summary>
		private byte[] m_NoiseBuffLarge = new byte[176 * 144 * 3];
		private byte[] m_NoiseBuffSmall = new byte[88 * 72 * 3];

		private Random m_Rnd = new Random();

		public Video()
		{
			InitializeComponent();

			SetLanguage();

			// A missing or empty setting counts as "1"; any value other than "0" enables noise.
			string s = lanvaria.Classes.AppConfiguration.AppSettings["ShowVideoNoise"];
			if (s == null || s == "")
				s = "1";
			m_UseNoiseMode = (s != "0");

			if (m_UseNoiseMode)
			{
				m_NoiseTimer = new System.Windows.Forms.Timer();
				m_NoiseTimer.Interval = 70;
				m_NoiseTimer.Tick += new System.EventHandler(this.m_NoiseTimer_Tick);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.VideoBox = new System.Windows.Forms.PictureBox();
			this.MicroBox = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// VideoBox
			// 
			this.VideoBox.Location = new System.Drawing.Point(16, 8);
			this.VideoBox.Name = "VideoBox";
			this.VideoBox.Size = new System.Drawing.Size(272, 184);
			this.VideoBox.TabIndex = 0;
			this.VideoBox.TabStop = false;
			this.VideoBox.Paint += new System.Windows.Forms.PaintEventHandler(this.VideoBox_Paint);
			// 
			// MicroBox
			// 
			this.MicroBox.Location = new System.Drawing.Point(208, 8);
			this.MicroBox.Name = "MicroBox";
			this.MicroBox.Size = new System.Drawing.Size(72, 50);
			this.MicroBox.TabIndex = 1;
			this.MicroBox.TabStop = false;
			this.MicroBox.Click += new System.EventHandler(this.MicroBox_Click);
			this.MicroBox.Paint += new System.Windows.Forms.PaintEventHandler(this.MicroBox_Paint);
			// 
			// Video
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.MicroBox);
			this.Controls.Add(this.VideoBox);
			this.Name = "Video";
			this.Size = new System.Drawing.Size(304, 200);
			this.SizeChanged += new System.EventHandler(this.Video_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		void SetLanguage()
		{
		}

		public void SetColors(Color back)
		{
			// Color.Empty leaves the current background unchanged.
			if (back != Color.Empty)
				this.BackColor = back;
		}

		public void Start()
		{
			m_SelfLargeVideo = false;
			m_SelfSmallSize = 0;
			SetMicroBoxSize();

			m_ShowUserPhoto = true;
			if (m_PhotoFrame != null)
			{
				m_PhotoFrame.Dispose();
				m_PhotoFrame = null;
			}
		}

		public void UpdateOwnVisible()
		{
			SetOwnCameraVisible(PhoneActionBase.CameraOn || PhoneActionBase.CameraProcessing);
		}
		public IntPtr GetVideoOutHandle()
		{
			return VideoBox.Handle;
		}

		public System.Windows.Forms.Control GetVideoOutCtrl()
		{
			return VideoBox;
		}

		public void SetOwnCameraVisible(bool visible)
		{
			// When the calling thread has no message loop, the call is posted through the parent's
			// BeginInvoke, and it is dropped if the parent's handle does not exist yet.
			if (Application.MessageLoop)
				SetOwnCameraVisible_thread(visible);
			else
			{
				if (ClientStatic.GetParentCtrl(this).IsHandleCreated)
					ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvokerBool(this.SetOwnCameraVisible_thread), new object[] { visible });
			}
		}

		void SetOwnCameraVisible_thread(bool visible)
		{
			MicroBox.Visible = visible;
			// Hiding the inset while the own camera is large swaps back, so the remote video does
			// not stay in a hidden pane.
			if (!visible)
				if (m_SelfLargeVideo)
				{
					m_SelfLargeVideo = false;
					VideoBox.Refresh();
					MicroBox.Refresh();
				}
		}

		public void RefreshNetFrame()
		{
			if (Application.MessageLoop)
				RefreshNetFrame_thread();
			else
			{
				if (ClientStatic.GetParentCtrl(this).IsHandleCreated)
					ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(this.RefreshNetFrame_thread));
			}
		}

		void RefreshNetFrame_thread()
		{
			// The net frame is drawn in whichever pane the swap flag assigns to it.
			if (m_SelfLargeVideo)
				MicroBox.Refresh();
			else
				VideoBox.Refresh();
		}

		public void RefreshCameraFrame()
		{
			if (Application.MessageLoop)
				RefreshCameraFrame_thread();
			else
			{
				if (ClientStatic.GetParentCtrl(this).IsHandleCreated)
					ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(this.RefreshCameraFrame_thread));
			}
		}

		void RefreshCameraFrame_thread()
		{
			if (m_SelfLargeVideo)
				VideoBox.Refresh();
			else
				MicroBox.Refresh();
		}


		public void SecondTick()
		{
			// Unsigned subtraction gives the right elapsed time across TickCount wrap in the
			// default unchecked context: last 4294967000, now 200 gives dt 496.
			uint dt = (uint)Environment.TickCount - PhoneActionBase.LastCameraFrameTick;
			// A source silent for over a second gets one repaint, so its pane moves to the photo
			// or noise fallback.
			if (dt > 1000)
				RefreshCameraFrame();

			dt = (uint)Environment.TickCount - PhoneActionBase.LastNetFrameTick;
			if (dt > 1000)
				RefreshNetFrame();
		}

		/// <summary>
		/// These four properties map each pane to its source, so the paint handlers need no swap
		/// logic of their own.
		/// </summary>
		uint LargeLastFrameTick
		{
			get
			{
				if (m_SelfLargeVideo)
					return PhoneActionBase.LastCameraFrameTick;
				else
					return PhoneActionBase.LastNetFrameTick;
			}
		}
		uint SmallLastFrameTick
		{
			get
			{
				if (m_SelfLargeVideo)
					return PhoneActionBase.LastNetFrameTick;
				else
					return PhoneActionBase.LastCameraFrameTick;
			}
		}
		Bitmap LargeLastFrame
		{
			get
			{
				if (m_SelfLargeVideo)
					return PhoneActionBase.LastCameraFrame;
				else
					return PhoneActionBase.LastNetFrame;
			}
		}
		Bitmap SmallLastFrame
		{
			get
			{
				if (m_SelfLargeVideo)
					return PhoneActionBase.LastNetFrame;
				else
					return PhoneActionBase.LastCameraFrame;
			}
		}

		void Video_SizeChanged(object sender, EventArgs e)
		{
			int VideoSize_X, VideoSize_Y;
			VideoSize_X = this.Width;
			// Width is capped at 352 and height keeps the 352:288 ratio: width 304 gives height
			// 304*288/352 = 248.
			if (VideoSize_X > 352)
				VideoSize_X = 352;
			VideoSize_Y = (VideoSize_X * 288)/352;

			this.SuspendLayout();

			VideoBox.Top = 0;
			VideoBox.Height = VideoSize_Y;
			VideoBox.Width = VideoSize_X;
			if (this.Width > VideoSize_X)
				VideoBox.Left = (this.Width-VideoSize_X)/2;
			else
				VideoBox.Left = 0;

			// Must follow the VideoBox placement, because the inset is right-aligned to
			// VideoBox.Right.
			SetMicroBoxSize();

			MicroBox.BringToFront();

			this.Height = VideoSize_Y;

			this.ResumeLayout();
		}
		/// <summary>
		/// Sets the inset to 35% of the video width (at least 60) or, at step 1 with the net frame
		/// large, 15% (at least 25), keeping 352:288. Two extra pixels hold the border. Width 352
		/// gives 123x100 content in a 125x102 box, 4 px inside the video's top-right corner.
		/// </summary>
		void SetMicroBoxSize()
		{
			int VideoSize_X;
			int VideoSize_Y;
			VideoSize_X = this.Width;
			if (VideoSize_X > 352)
				VideoSize_X = 352;
			VideoSize_Y = (VideoSize_X * 288)/352;

			// This default covers the own-camera-large case, where the step switch is skipped.
			int SmallSize_X = (int)(VideoSize_X * 0.35f);
			if (SmallSize_X < 60)
				SmallSize_X = 60;
			if (!m_SelfLargeVideo)
			{
				switch(m_SelfSmallSize)
				{
					case 0:
						SmallSize_X = (int)(VideoSize_X * 0.35f);
						if (SmallSize_X < 60)
							SmallSize_X = 60;
						break;
					case 1:
						SmallSize_X = (int)(VideoSize_X * 0.15f);
						if (SmallSize_X < 25)
							SmallSize_X = 25;
						break;
				}
			}
			int SmallSize_Y = (SmallSize_X * 288)/352;

			MicroBox.Width = SmallSize_X + 2;
			MicroBox.Height = SmallSize_Y + 2;
			MicroBox.Top = 4;
			MicroBox.Left = VideoBox.Right - 4 - MicroBox.Width;
		}

		bool NetNoise
		{
			// The timer runs while either source is flagged as noisy and stops once both are
			// clear.
			set
			{
				m_NetNoise = value;
				if (m_NoiseTimer != null)
				{
					if (m_NetNoise || m_CamNoise)
						m_NoiseTimer.Start();
					else
						m_NoiseTimer.Stop();
				}
			}
		}
		bool CamNoise
		{
			set
			{
				m_CamNoise = value;
				if (m_NoiseTimer != null)
				{
					if (m_NetNoise || m_CamNoise)
						m_NoiseTimer.Start();
					else
						m_NoiseTimer.Stop();
				}
			}
		}
		bool LargeDrawNoise
		{
			get
			{
				if (!m_SelfLargeVideo)
					return m_NetNoise;
				else
					return m_CamNoise;
			}
		}
		bool SmallDrawNoise
		{
			get
			{
				if (!m_SelfLargeVideo)
					return m_CamNoise;
				else
					return m_NetNoise;
			}
		}

		void m_NoiseTimer_Tick(object sender, EventArgs e)
		{
			// Stops when the control is hidden; a later paint that falls back to noise sets a flag
			// and restarts it.
			if (!this.Visible)
				m_NoiseTimer.Stop();

			if (LargeDrawNoise)
				VideoBox.Refresh();
			if (SmallDrawNoise)
				MicroBox.Refresh();
		}

		/// <summary>
		/// Copies packed RGB bytes into a 24bpp view of a new bitmap and returns null on any
		/// failure. The single contiguous copy relies on rows having no padding, which holds for
		/// widths 176 and 88 (528 and 264 bytes are multiples of 4).
		/// </summary>
		Bitmap ArrayToBmp(byte[] rgbValues, int width, int height)
		{
			try
			{
				Bitmap bmp = new Bitmap(width, height);
				
				System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
				Rectangle rec = new Rectangle(0, 0, width, height);
				System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rec, System.Drawing.Imaging.ImageLockMode.ReadWrite, format);
				
				IntPtr ptr = bmpData.Scan0;
				Marshal.Copy(rgbValues, 0, ptr, width * height * 3);
				
				bmp.UnlockBits(bmpData);
				return bmp;
			}
			catch
			{
				return null;
			}
		}

		void DrawNoiseLarge(Graphics g, Rectangle r)
		{
			int i, j;
			byte c;
			// Each pixel gets one random value in all three channels, giving grey noise that is
			// stretched to the target rectangle.
			for (i= 0; i < 176*144; i++)
			{
				j = i * 3;
				c = (byte)m_Rnd.Next(256);
				m_NoiseBuffLarge[j] = c;
				m_NoiseBuffLarge[j + 1] = c;
				m_NoiseBuffLarge[j + 2] = c;
			}
				
			Bitmap img = ArrayToBmp(m_NoiseBuffLarge, 176, 144);
			g.DrawImage(img, r);
			img.Dispose();
		}

		void DrawNoiseSmall(Graphics g, Rectangle r)
		{
			int i, j;
			byte c;
			for (i= 0; i < 88*72; i++)
			{
				j = i * 3;
				c = (byte)m_Rnd.Next(256);
				m_NoiseBuffSmall[j] = c;
				m_NoiseBuffSmall[j + 1] = c;
				m_NoiseBuffSmall[j + 2] = c;
			}
				
			Bitmap img = ArrayToBmp(m_NoiseBuffSmall, 88, 72);
			g.DrawImage(img, r);
			img.Dispose();
		}
		
		void VideoBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				Bitmap Frame = LargeLastFrame;
				uint dt = (uint)Environment.TickCount - LargeLastFrameTick;
				Rectangle rr = VideoBox.ClientRectangle;
				if (Frame != null && dt < 1000)
				{
					Rectangle rt = rr;
					if (m_SelfLargeVideo)
					{
						// Own camera video is mirrored: the negative width flips it horizontally
						// and the 1 px translation realigns it.
						e.Graphics.TranslateTransform(1, 0);
						rt = new Rectangle(rr.Right - 1, rr.Top, -rr.Width-1, rr.Height);
					}
					else
					{
						m_ShowUserPhoto = false;
					}
					
					CGraphic.DrawResourceImage(e.Graphics, Frame, rt);

					e.Graphics.ResetTransform();
					if (m_SelfLargeVideo)
					{
						// A fresh frame clears that source's noise flag, which can stop the timer.
						this.CamNoise = false;
					}
					else
					{
						this.NetNoise = false;
					}
				}
				else
				{
					e.Graphics.FillRectangle(Brushes.Black, rr);
	
					// The photo fallback applies only to the net frame in the large pane, before
					// any remote frame has been drawn.
					if (!m_SelfLargeVideo && m_ShowUserPhoto && PhoneActionBase.CallerConnected.calleruserphoto != null && PhoneActionBase.CallerConnected.calleruserphoto.ImageFileInfo != null)
					{
						if (m_PhotoFrame == null)
						{
							byte[] Buff = PhoneActionBase.CallerConnected.calleruserphoto.Data;
							MemoryStream ms = new MemoryStream(Buff);
							Bitmap tmp = new Bitmap(ms);
							m_PhotoFrame = new Bitmap(tmp);
							tmp.Dispose();
							ms.Close();
						}
						int srcWidth = m_PhotoFrame.Width;
						int srcHeight = m_PhotoFrame.Height;
						int dstWidth = VideoBox.Width;
						int dstHeight = VideoBox.Height;
	
						// Fits the photo without upscaling: height is capped at the pane height
						// and width follows the aspect ratio, then width is capped if it is still
						// too wide. A 200x300 photo in 352x288 becomes 192x288, centered at
						// (80,0).
						int newHeight = dstHeight < srcHeight?dstHeight:srcHeight;
						int newWidth = (newHeight * srcWidth)/srcHeight;
						if (newWidth > dstWidth)
						{
							newWidth = dstWidth;
							newHeight = (newWidth * srcHeight)/srcWidth;
						}
						
						Rectangle rect = new Rectangle((rr.Width - newWidth)/2, (rr.Height - newHeight)/2, newWidth, newHeight);
						CGraphic.DrawResourceImage(e.Graphics, m_PhotoFrame, rect);
					}
					else
					{
						// The flag is set even with noise drawing off; the setter then does
						// nothing because there is no timer.
						if (m_UseNoiseMode)
							DrawNoiseLarge(e.Graphics, rr);
						if (m_SelfLargeVideo)
						{
							this.CamNoise = true;
						}
						else
						{
							this.NetNoise = true;
						}
					}
				}
			}
			catch (Exception err)
			{
				ClientStatic.Log(err);
			}
		}

		void MicroBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				Bitmap Frame = SmallLastFrame;
				uint dt = (uint)Environment.TickCount - SmallLastFrameTick;
				Rectangle rr = MicroBox.ClientRectangle;
				// Content is inset by one pixel, so the white border drawn at the end is not
				// overwritten.
				rr.Inflate(-1, -1);

				if (Frame != null && dt < 1000)
				{
					Rectangle rt = rr;
					if (m_SelfLargeVideo)
						m_ShowUserPhoto = false;
					else
					{
						e.Graphics.TranslateTransform(1, 0);
						// Here the own camera is in the inset, so this is where it is mirrored.
						rt = new Rectangle(rr.Right - 1, rr.Top, -rr.Width-1, rr.Height);
					}
					CGraphic.DrawResourceImage(e.Graphics, Frame, rt);

					e.Graphics.ResetTransform();
					if (m_SelfLargeVideo)
					{
						this.NetNoise = false;
					}
					else
					{
						this.CamNoise = false;
					}
				}
				else
				{
					e.Graphics.FillRectangle(Brushes.Black, rr);

					if (m_SelfLargeVideo && m_ShowUserPhoto && PhoneActionBase.CallerConnected.calleruserphoto != null && PhoneActionBase.CallerConnected.calleruserphoto.Data != null)
					{
						if (m_PhotoFrame == null)
						{
							byte[] Buff = PhoneActionBase.CallerConnected.calleruserphoto.Data;
							MemoryStream ms = new MemoryStream(Buff);
							Bitmap tmp = new Bitmap(ms);
							m_PhotoFrame = new Bitmap(tmp);
							tmp.Dispose();
							ms.Close();
						}
						int srcWidth = m_PhotoFrame.Width;
						int srcHeight = m_PhotoFrame.Height;
						int dstWidth = MicroBox.Width;
						int dstHeight = MicroBox.Height;
	
						int newHeight = dstHeight < srcHeight?dstHeight:srcHeight;
						int newWidth = (newHeight * srcWidth)/srcHeight;
						if (newWidth > dstWidth)
						{
							newWidth = dstWidth;
							newHeight = (newWidth * srcHeight)/srcWidth;
						}
						
						Rectangle rect = new Rectangle((rr.Width - newWidth)/2, (rr.Height - newHeight)/2, newWidth, newHeight);
						CGraphic.DrawResourceImage(e.Graphics, m_PhotoFrame, rect);
					}
					else
					{
						if (m_UseNoiseMode)
							DrawNoiseSmall(e.Graphics, rr);
						if (m_SelfLargeVideo)
						{
							this.NetNoise = true;
						}
						else
						{
							this.CamNoise = true;
						}
					}
				}

				// The border is drawn after either branch, so the inset always has its white
				// frame.
				Pen p = new Pen(Color.White, 1);
				rr = new Rectangle(0, 0, MicroBox.ClientRectangle.Width - 1, MicroBox.ClientRectangle.Height - 1);
				e.Graphics.DrawRectangle(p, rr);
				p.Dispose();
			}
			catch (Exception err)
			{
				ClientStatic.Log(err);
			}
		}

		/// <summary>
		/// Each click moves through a cycle: net large with normal inset, then net large with small
		/// inset, then own camera large, then back to the start.
		/// </summary>
		void MicroBox_Click(object sender, System.EventArgs e)
		{
			if (m_SelfLargeVideo)
			{
				m_SelfLargeVideo = !m_SelfLargeVideo;
				m_SelfSmallSize = 0;
			}
			else
			{
				m_SelfSmallSize++;
				if (m_SelfSmallSize > 1)
				{
					m_SelfLargeVideo = !m_SelfLargeVideo;
					m_SelfSmallSize = 0;
				}
			}
			SetMicroBoxSize();
			VideoBox.Refresh();
			MicroBox.Refresh();
		}
	}
}
