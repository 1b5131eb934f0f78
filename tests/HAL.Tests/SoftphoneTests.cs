using System;
using System.IO;
using System.Threading;
using lanvaria.HAL.SipClient;
using Xunit;

namespace HAL.Tests
{
	public class SoftphoneTests
	{
		/// <summary>
		/// Two accounts of the SIP softphone register on the stand-in PBX; a call from one rings the
		/// other, answering connects both trunks, and hanging up ends the call on the other side.
		/// </summary>
		[Fact]
		public void SipAccounts_Register_CallAnswerAndHangUp()
		{
			SIP.Initialize();
			SIP_Account alice = SIP.CreateAccount("101", "pbx.local");
			SIP_Account bob = SIP.CreateAccount("102", "pbx.local");
			try
			{
				var registered = new CountdownEvent(2);
				alice.Registered += a => registered.Signal();
				bob.Registered += a => registered.Signal();
				alice.Register();
				bob.Register();
				Assert.True(registered.Wait(5000));

				SIP_Trunk incoming = null;
				var rung = new ManualResetEvent(false);
				bob.IncomingCall += (a, t) => { incoming = t; rung.Set(); };
				SIP_Trunk call = alice.CreateCall();
				var connected = new ManualResetEvent(false);
				call.CallConnected += t => connected.Set();
				Assert.True(call.Callto("102", "101", "Alice"));
				Assert.True(rung.WaitOne(5000));
				Assert.Equal("101", incoming.CallerId);

				var ended = new ManualResetEvent(false);
				incoming.CallDisconnected += t => ended.Set();
				incoming.Answer();
				Assert.True(connected.WaitOne(5000));
				call.Disconnect();
				Assert.True(ended.WaitOne(5000));
				Assert.Equal(SIP_CallDisconnectReason.RecvBye, incoming.DisconnectReason);

				SIP_Trunk nobody = alice.CreateCall();
				var rejected = new ManualResetEvent(false);
				nobody.CallRejected += t => rejected.Set();
				nobody.Callto("999", "101", "Alice");
				Assert.True(rejected.WaitOne(5000));
				Assert.Equal(404, nobody.StatusCode);
			}
			finally
			{
				alice.Destroy();
				bob.Destroy();
			}
		}

		/// <summary>
		/// The sound library lists the stand-in sound card, keeps the chosen ring device and volume,
		/// and a played file ends with PlayStopped.
		/// </summary>
		[Fact]
		public void Media_PicksDevices_AndPlaysFile()
		{
			Media.Create();
			string file = Path.GetTempFileName();
			var stopped = new ManualResetEvent(false);
			Action onStop = () => stopped.Set();
			Media.PlayStopped += onStop;
			try
			{
				Assert.Contains("Stand-in sound card", Media.AudioOutputList);
				Media.RingDevice = "Stand-in sound card";
				Media.RingVolume = 40;
				Assert.Equal("Stand-in sound card", Media.RingDevice);
				Assert.Equal(40, Media.RingVolume);

				Assert.True(Media.StartPlayFile(file, false));
				Assert.True(stopped.WaitOne(5000));
				Assert.False(Media.StartPlayFile(file + ".missing", false));
			}
			finally
			{
				Media.PlayStopped -= onStop;
				Media.Destroy();
				File.Delete(file);
			}
		}
	}
}
