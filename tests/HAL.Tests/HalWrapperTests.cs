using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using lanvaria.HAL;
using Xunit;

namespace HAL.Tests
{
	public class HalWrapperTests
	{
		/// <summary>
		/// The server wrapper opens the stand-in board: its channels log in through Login at
		/// BeginWork, a hook-up reaches the channel and comes back as an Action event, and stopping
		/// the service logs the point off.
		/// </summary>
		[Fact]
		public void HALServerSvc_OpensBoard_ChannelsLogIn_AndHookEventsFlow()
		{
			var logins = new List<PointInfo>();
			var actions = new List<ChannelEvent>();
			var logoffs = new List<nuint>();
			LoginHandler login = p => { lock (logins) logins.Add(p); return true; };
			ActionHandler action = (c, e) => { lock (actions) actions.Add(e); };
			LogoffHandler logoff = p => { lock (logoffs) logoffs.Add(p); };
			HALServerSvc.Login += login;
			HALServerSvc.Action += action;
			HALServerSvc.Logoff += logoff;
			try
			{
				HALServerSvc.StartService("", "");
				HALServerSvc.BeginWork();

				ChannelDescription[] channels = HALServerSvc.GetChannelDescription();
				Assert.Equal(4, channels.Length);
				Assert.Equal(4, logins.Count);
				Assert.Equal(ChannelType.InnerAnalog, logins[0].Type);
				HALChannelId inner = channels[0].Address;

				Assert.False(HALServerSvc.IsHookUp(inner));
				HALServerSvc.HookUp(inner);
				Assert.True(HALServerSvc.IsHookUp(inner));
				HALServerSvc.HookDown(inner);
				for (int i = 0; i < 50 && actions.Count < 2; i++) Thread.Sleep(100);
				Assert.Equal(new[] { ChannelEvent.HookUp, ChannelEvent.HookDown }, actions.ToArray());

				var bad = new HALChannelId(inner.PointId, 99);
				HALException error = Assert.Throws<HALException>(() => HALServerSvc.HookUp(bad));
				Assert.Equal(Result.ErrChannelBadHandle, error.Code);
			}
			finally
			{
				HALServerSvc.StopService();
				HALServerSvc.Login -= login;
				HALServerSvc.Action -= action;
				HALServerSvc.Logoff -= logoff;
			}
			Assert.Equal(4, logoffs.Count);
		}

		/// <summary>
		/// The client wrapper starts the stand-in softphone with an account, hears it registered,
		/// and a hook-up command comes back as a phone event.
		/// </summary>
		[Fact]
		public void HALClientSvc_StartsSoftphone_RegistersAndReportsHook()
		{
			var registered = new ManualResetEvent(false);
			var hooked = new ManualResetEvent(false);
			RegSuccessHandler reg = () => registered.Set();
			PhoneEventHandler phone = (hookUp, ringing) => { if (hookUp) hooked.Set(); };
			HALClientSvc.RegSuccess += reg;
			HALClientSvc.PhoneEvent += phone;
			try
			{
				HALClientSvc.StartClient("101");
				Assert.True(registered.WaitOne(5000));
				Assert.Equal("Stand-in sound card", HALClientSvc.GetDeviceName(0));

				HALClientSvc.SoftPhoneCommand(HALSoftCommand.HOOK_UP, HALStdSignal.SignalNone);
				Assert.True(hooked.WaitOne(5000));
				bool hookUp = false, ringing = true;
				HALClientSvc.GetPhoneState(ref hookUp, ref ringing);
				Assert.True(hookUp);
				Assert.False(ringing);
			}
			finally
			{
				HALClientSvc.StopService();
				HALClientSvc.RegSuccess -= reg;
				HALClientSvc.PhoneEvent -= phone;
			}
		}

		/// <summary>
		/// A subscribe handler that puts a body into the info: the write-back to the native layout
		/// carries the body and its length.
		/// </summary>
		[Fact]
		public void SubscribeInfo_WritesBackTheContentAHandlerSets()
		{
			int bodyAt = 520 + 14 * 512, size = bodyAt + IntPtr.Size + 12 + 512;
			IntPtr mem = Marshal.AllocHGlobal(size);
			IntPtr body = Marshal.AllocHGlobal(64);
			try
			{
				for (int i = 0; i < size; i++) Marshal.WriteByte(mem, i, 0);
				Marshal.WriteIntPtr(mem, bodyAt, body);
				Marshal.WriteInt32(mem, bodyAt + IntPtr.Size, 64);

				var info = new SubscribeInfo(mem);
				info.Content = Encoding.ASCII.GetBytes("<presence/>");
				info.Write(mem);

				Assert.Equal(11, Marshal.ReadInt32(mem, bodyAt + IntPtr.Size + 4));
				Assert.Equal("<presence/>", Encoding.ASCII.GetString(new SubscribeInfo(mem).Content));
			}
			finally
			{
				Marshal.FreeHGlobal(body);
				Marshal.FreeHGlobal(mem);
			}
		}
	}
}
