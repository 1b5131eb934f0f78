using System;
using System.Drawing;
using lanvaria.HAL.SipClient;
using lanvaria.Objects;
using ELineType = lanvaria.Objects.Enums.ELineType;

namespace galriTra.Controls
{
	/// <summary>
	/// The softphone of a SIP-phone workplace (loaded at login, LoginForm.ApplicationFunc): its
	/// start and stop through 025's PhoneAUX (devices) and PhoneSIP (the SIP account), what the
	/// phone panel's parts read of it, and the files of the current call.
	/// </summary>
	public partial class PhoneActionBase
	{
		/// <summary>The kind of phone line of this workplace.</summary>
		public static ELineType LineType { get { return ClientStatic.LocalLineType; } }

		/// <summary>The phone works through a headset (answering from the panel is possible).</summary>
		public static bool IsHeadset { get { return PhoneAUX.IsHeadset; } }

		/// <summary>This workplace's camera is on, or starting or stopping (023 Camera).</summary>
		public static bool CameraOn { get { return Camera.CameraOn; } }
		public static bool CameraProcessing { get { return Camera.CameraProcessing; } }
		/// <summary>The camera's last frame and when it came.</summary>
		public static Bitmap LastCameraFrame { get { return Camera.LastCameraFrame; } }
		public static uint LastCameraFrameTick { get { return Camera.LastCameraFrameTick; } }
		/// <summary>The last frame of the other side's video (the SIP call's video session) and when it came.</summary>
		public static Bitmap LastNetFrame { get; private set; }
		public static uint LastNetFrameTick { get; private set; }

		static void PhoneSIP_OnVideoFrameReady(SIP_Trunk trunk, Bitmap frame)
		{
			LastNetFrame = frame;
			LastNetFrameTick = (uint)Environment.TickCount;
		}

		/// <summary>Set once StartPhone has started the devices and the SIP account.</summary>
		public static bool IsPhoneStarted { get; private set; }

		/// <summary>
		/// Starts the softphone when the HAL client is loaded for this workplace: the sound devices
		/// (PhoneAUX), then the SIP account of the login data on the server of the current
		/// connection (PhoneSIP registers it). False when no phone is loaded.
		/// </summary>
		public static bool StartPhone()
		{
			if (IsPhoneStarted) return true;
			if (!ClientStatic.HALClientSvcLoaded) return false;
			try
			{
				SipClientStatic.TerminalAddress = ClientStatic.TerminalAddress;
				SipClientStatic.ConnectionIdx = LoginForm.CurrentConnectionIdx;
				SipClientStatic.SetServerAddress(Utils.IsNullString(LoginForm.GetConfigSetting("LogicServerAddress"), "127.0.0.1"));
				SipClientStatic.SetLoginData(LoginForm.CurrentLoginData);
				SipClientStatic.HALUseKeyHook = ClientStatic.HALUseKeyHook;
				PhoneAUX.StartAUX(false);
				PhoneSIP.StartSIP();
				PhoneSIP.OnVideoFrameReady += PhoneSIP_OnVideoFrameReady;
				IsPhoneStarted = true;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			return IsPhoneStarted;
		}

		/// <summary>Ends the calls, unregisters the SIP account and frees the devices.</summary>
		public static void StopPhone()
		{
			if (!IsPhoneStarted) return;
			IsPhoneStarted = false;
			try
			{
				PhoneSIP.StopSIP();
				PhoneAUX.StopAUX();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			CallerConnected = null;
			CallerFlashed = null;
		}

		/// <summary>The video conference of the phone: the conference it is in, else the current call's chain.</summary>
		public static Guid GetFaceTimeId()
		{
			if (IsConnectedToConference) return IdConference;
			CAbonentInfo a = CallerConnected;
			return a == null ? Guid.Empty : a.idchain;
		}

		/// <summary>Deletes a file the other side sent into the call from the server's chain and from the call's files.</summary>
		public static void IncomingFiles_Delete(Guid idchain, CIncomingStreamData data)
		{
			ClientStatic.CP.IncomingFiles_Delete(idchain, data.filename);
			if (CallerConnected != null && CallerConnected.incomingfiles != null)
				for (int i = CallerConnected.incomingfiles.Count - 1; i >= 0; i--)
					if ((string)((object[])CallerConnected.incomingfiles[i])[0] == data.filename) CallerConnected.incomingfiles.RemoveAt(i);
		}

		/// <summary>Stops the server receiving a file the other side is still sending.</summary>
		public static void IncomingFiles_AbortDownload(Guid idchain, CIncomingStreamData data)
		{
			ClientStatic.CP.IncomingFiles_AbortDownload(idchain, data.filename);
		}
	}
}
