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
		/// <summary>
		/// The engine keeps a reject reason only while its callback runs; a call rejected while
		/// the event thread is busy still reports its own reason, not the next reject's.
		/// </summary>
		[Fact]
		public void RejectReason_IsKept_WhenTheNextRejectComesBeforeTheEventIsHandled()
		{
			SIP.Initialize();
			SIP_Account alice = SIP.CreateAccount("111", "pbx.local");
			SIP_Account bob = SIP.CreateAccount("112", "pbx.local");
			var gate = new ManualResetEvent(false);
			try
			{
				var registered = new CountdownEvent(2);
				alice.Registered += a => registered.Signal();
				bob.Registered += a => registered.Signal();
				alice.Register();
				bob.Register();
				Assert.True(registered.Wait(5000));

				var incoming = new System.Collections.Concurrent.BlockingCollection<SIP_Trunk>();
				bob.IncomingCall += (a, t) => incoming.Add(t);
				SIP_Trunk first = alice.CreateCall(), second = alice.CreateCall();
				var rejected = new CountdownEvent(2);
				first.CallRejected += t => rejected.Signal();
				second.CallRejected += t => rejected.Signal();
				var ringing = new ManualResetEvent(false);
				first.CallRinging += t => { ringing.Set(); gate.WaitOne(5000); };
				Assert.True(first.Callto("112", "111", "Alice"));
				Assert.True(second.Callto("112", "111", "Alice"));
				SIP_Trunk in1, in2;
				Assert.True(incoming.TryTake(out in1, 5000));
				Assert.True(incoming.TryTake(out in2, 5000));

				// The event thread waits in the ringing handler while both rejects arrive.
				in1.AnswerRinging();
				Assert.True(ringing.WaitOne(5000));
				in1.Reject(486, "Busy Here");
				in2.Reject(603, "Decline");
				gate.Set();
				Assert.True(rejected.Wait(5000));
				Assert.Equal("Busy Here", first.StatusText);
				Assert.Equal("Decline", second.StatusText);
			}
			finally
			{
				gate.Set();
				alice.Destroy();
				bob.Destroy();
			}
		}

		/// <summary>
		/// The "default" entry of the device lists, given to SetAudioDevices, selects the default
		/// device as the single-device setters do.
		/// </summary>
		[Fact]
		public void Media_SetAudioDevices_TakesTheDefaultEntry()
		{
			Media.Create();
			try
			{
				Assert.Equal("default", Media.AudioOutputList[Media.AudioOutputList.Length - 1]);
				Media.SetAudioDevices("default", "default", "default", false);
				Assert.Equal("", Media.RingDevice);
				Assert.Equal("", Media.SpeakerDevice);
				Assert.Equal("", Media.MicrophoneDevice);
			}
			finally
			{
				Media.Destroy();
			}
		}
	}
}
