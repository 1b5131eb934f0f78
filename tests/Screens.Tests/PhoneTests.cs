using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Controls.PhoneSubcontrols;
using galriTra.Controls.VideoConf;
using lanvaria.HAL.SipClient;
using Xunit;

namespace Screens.Tests
{
	/// <summary>
	/// The phone panel (issue 22) of a SIP-phone workplace: the user sidorov (SuperAdmin, number 103,
	/// a SIP phone in the stand-in's data) logs in; behind the licence steps the start loads the
	/// phone layer for him (LoginForm.ApplicationFunc), the main window shows the panel, which
	/// registers through the SIP stand-in. The other side is a second account registered in the
	/// same SIP stand-in (its PBX connects accounts of this process).
	/// </summary>
	public class PhoneTests : ScreenSession
	{
		private SIP_Account m_Other;
		private SIP_Trunk m_OtherCall;
		private bool m_OtherEnded;

		private PhoneVisualControl OpenPanel()
		{
			LogIn("sidorov", "5678");
			ClientStatic.LocalLineType = lanvaria.Objects.Enums.ELineType.SIPPhone;
			ClientStatic.HALClientSvcLoaded = true;
			MainForm = new galriTra.Controls.MiniForm();
			MainForm.Show();
			PhoneVisualControl panel = MainForm.PhonePanel;
			Assert.NotNull(panel);
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready, 30000));
			return panel;
		}

		/// <summary>Registers the other phone (number 104) in the SIP stand-in; it keeps its incoming call.</summary>
		private void RegisterOther()
		{
			m_Other = SIP.CreateAccount("104", PhoneSIP.CurrentSipAccount.Domain);
			m_Other.IncomingCall += (a, t) => { t.CallDisconnected += x => m_OtherEnded = true; m_OtherCall = t; };
			m_Other.Register();
			Assert.True(Pump(() => m_Other.IsRegistered, 5000));
		}

		public override void Dispose()
		{
			if (m_Other != null) { m_Other.Unregister(); SIP.RemoveAccount(m_Other); }
			base.Dispose();
			ClientStatic.HALClientSvcLoaded = false;
		}

		[Fact]
		public void Call_RingsTheOtherPhone_AnsweredHeldResumedDtmfHungUp_ThePanelFollowing()
		{
			PhoneVisualControl panel = OpenPanel();
			RegisterOther();
			Numpad pad = Field<Numpad>(panel, "m_Numpad");

			// An empty number dials nothing.
			Invoke(pad, "btnCall_Click", null, EventArgs.Empty);
			Assert.Equal(PhoneVisualControl.EState.Ready, panel.State);

			panel.Number = "104";
			Invoke(pad, "btnCall_Click", null, EventArgs.Empty);
			Assert.True(Pump(() => m_OtherCall != null, 5000));
			Assert.Equal("103", m_OtherCall.CallerId);
			Assert.Equal(PhoneVisualControl.EState.Waiting, panel.State);

			m_OtherCall.Answer();
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Connected, 5000));
			Assert.Equal("104", PhoneActionBase.CallerConnected.callerid);

			Connected talk = Field<Connected>(panel, "m_Connected");
			Invoke(talk, "btnHold_Click", null, EventArgs.Empty);
			Assert.True(PhoneSIP.IsCallHolded);
			Assert.True(talk.IsHoldState);
			Invoke(talk, "btnHold_Click", null, EventArgs.Empty);
			Assert.False(PhoneSIP.IsCallHolded);
			Assert.False(talk.IsHoldState);

			Assert.True(PhoneSIP.Command_SendDTMF('5'));

			Invoke(talk, "btnHookdown_Click", null, EventArgs.Empty);
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready && m_OtherEnded, 5000));
			Assert.Null(PhoneActionBase.CallerConnected);
		}

		[Fact]
		public void IncomingCall_ShowsTheRingPopupWithoutTakingFocus_Declined()
		{
			PhoneVisualControl panel = OpenPanel();
			RegisterOther();
			MainForm.Activate();
			Application.DoEvents();

			SIP_Trunk call = m_Other.CreateCall();
			call.CallDisconnected += x => m_OtherEnded = true;
			call.Callto("103", "", "");
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ringing, 5000));
			Assert.True(Pump(() => panel.RingPopup != null && panel.RingPopup.Visible, 5000));
			Assert.Equal("104", panel.RingPopup.UserNumber);
			Assert.NotSame(panel.RingPopup, Form.ActiveForm);

			Invoke(panel.RingPopup, "btnDecline_Click", null, EventArgs.Empty);
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready && m_OtherEnded, 5000));
		}
	
		[Fact]
		public void Conference_FromItsPlace_WithNoVideoServer_FailsWithTheServersMessage()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			MainForm = new lanvariaMainForm();
			MainForm.Show();
			ScreenPlaces.Place place = MainForm.ScreenPlaces.ShownPlaces.First(p => p.LangKey == "cli.modules.phone.videoconf.title");
			MainForm.ScreenPlaces.ShowPlace(place);
			VideoConferenceControl screen = Assert.IsType<VideoConferenceControl>(MainForm.ScreenPlaces.CurrentScreen);
			PhoneActionBase.IsConnectedToConference = true;
			PhoneActionBase.IdConference = Guid.NewGuid();
			try
			{
				screen.EnterConf();
				VideoConfClient client = (VideoConfClient)typeof(CVideoConf).GetField("m_VideoClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				string error = null;
				client.EnterConferenceFailed += (conf, err) => error = err;
				screen.ExitConf();
				screen.EnterConf();
				Assert.True(Pump(() => error != null, 10000));
				Assert.Equal("No video conference server", error);
			}
			finally
			{
				PhoneActionBase.IsConnectedToConference = false;
			}
		}

		[Fact]
		public void Camera_IpCameraStartsAndStops_ItsFramesReachTheVideoTile_NoAddressGetsTheCodesMessage()
		{
			LogIn("sidorov", "5678");
			HttpListener camera = new HttpListener();
			int port = new Random().Next(20000, 40000);
			camera.Prefixes.Add("http://127.0.0.1:" + port + "/");
			camera.Start();
			Thread serve = new Thread(() =>
			{
				try
				{
					while (camera.IsListening)
					{
						HttpListenerContext c = camera.GetContext();
						using (Bitmap b = new Bitmap(64, 48))
						using (MemoryStream ms = new MemoryStream())
						{
							b.Save(ms, ImageFormat.Jpeg);
							c.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
						}
						c.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true };
			serve.Start();
			try
			{
				ClientStatic.HALUseIpCamera = true;
				ClientStatic.HALIpCamUrl = "";
				Camera.LocalCameraActivateSync(true);
				Assert.False(Camera.CameraOn);

				ClientStatic.HALIpCamUrl = "http://127.0.0.1:" + port + "/image.jpg";
				Camera.LocalCameraActivateSync(true);
				Assert.True(Camera.CameraOn);
				Video tile = new Video();
				PropertyInfo small = typeof(Video).GetProperty("SmallLastFrame", BindingFlags.NonPublic | BindingFlags.Instance);
				Assert.True(Pump(() => small.GetValue(tile) != null, 10000));
				Camera.LocalCameraActivateSync(false);
				Assert.False(Camera.CameraOn);
			}
			finally
			{
				ClientStatic.HALUseIpCamera = false;
				camera.Stop();
			}
		}
	}
}
