using System;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Controls.PhoneSubcontrols;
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
	}
}
