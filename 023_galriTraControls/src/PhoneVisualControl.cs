using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls.PhoneSubcontrols;
using lanvaria.HAL.SipClient;
using lanvaria.Objects;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;

namespace galriTra.Controls
{
	/// <summary>
	/// The phone panel of a SIP-phone workplace, shown in the main window when the phone layer
	/// loads: the number field and keypad on top, under them the part of the current state of the
	/// phone (no phone, ringing, waiting for the answer, busy, talking, the other side's video, the held call, the files
	/// of the call). It starts the softphone (PhoneActionBase.StartPhone), follows the state of the
	/// SIP account and its calls, and carries out the buttons of its parts through PhoneAUX. The
	/// layout constants are the ones its parts read.
	/// </summary>
	public class PhoneVisualControl : UserControl
	{
		#region layout of the parts
		public static int LeftMargin = 8;
		public static int TopMargin = 6;
		public static int RightMargin = 8;
		public static int TopButtonMargin = 6;
		public static int OffsetBtnLeft = 48;
		public static int SizeHeader = 11;
		public static int SizeAbonent = 15;
		public static int OffsetHeaderAbonent = 2;
		public static int SizeCallingInfo = 11;
		public static int SizeCallingNumber = 15;
		public static int BtnCmdSizeCoef = 3;
		public static int BtnDigitSizeCoef = 2;
		/// <summary>Below these widths the parts narrow their indents (1) and more (2).</summary>
		public static int WidthToLowIndents1 = 300;
		public static int WidthToLowIndents2 = 240;
		/// <summary>The notice that shows the abonent's full text; the parts hide the last one before a new one.</summary>
		public static Guid GuidNotifyAbonentText = Guid.Empty;

		/// <summary>The text of the other side: name and number, or the number alone.</summary>
		public static string GetAbonentText(CAbonentInfo caller)
		{
			if (caller == null) return "";
			if (String.IsNullOrEmpty(caller.callername) || caller.callername == caller.callerid) return caller.callerid;
			return caller.callername + " (" + caller.callerid + ")";
		}
		#endregion

		/// <summary>The states of the phone, each showing its part.</summary>
		public enum EState
		{
			NoPhone,
			Ready,
			Ringing,
			Waiting,
			Busy,
			Connected,
		}

		string m_LangPref = "cli.modules.phone.";
		EState m_State = EState.NoPhone;
		TextBox m_Number;
		Numpad m_Numpad;
		NoPhone m_NoPhone;
		Ringing m_Ringing;
		Waiting m_Waiting;
		Busy m_Busy;
		Connected m_Connected;
		Video m_Video;
		Flashing m_Flashing;
		FileList m_FileList;
		RingPopupForm m_RingPopup;
		Timer m_Timer;
		int m_Ticks;
		uint m_BusyUntil;
		/// <summary>The abonents of the calls, by the SIP call.</summary>
		Dictionary<SIP_Trunk, CAbonentInfo> m_Abonents = new Dictionary<SIP_Trunk, CAbonentInfo>();
		SIP_Trunk m_ShownTrunk;
		SrvCallback m_Callback;
		CommonHandler m_FileReceived;

		public PhoneVisualControl()
		{
			BackColor = Color.White;
			m_Number = new TextBox();
			m_Number.Dock = DockStyle.Top;
			m_Number.Font = CGraphic.GetFontInPixel(SizeAbonent);
			m_Number.KeyDown += new KeyEventHandler(Number_KeyDown);
			m_Numpad = new Numpad();
			m_Numpad.Dock = DockStyle.Top;
			m_Numpad.OnButtonClicked += new NumpadButtonPressedInvoker(Numpad_OnButtonClicked);

			m_NoPhone = Part(new NoPhone());
			m_Ringing = Part(new Ringing());
			m_Ringing.OnButtonClicked += new RingingButtonPressedInvoker(Ringing_OnButtonClicked);
			m_Waiting = Part(new Waiting());
			m_Waiting.OnButtonClicked += new WaitingButtonPressedInvoker(Waiting_OnButtonClicked);
			m_Busy = Part(new Busy());
			m_Busy.OnButtonClicked += new BusyButtonPressedInvoker(Busy_OnButtonClicked);
			m_Connected = Part(new Connected());
			m_Connected.OnButtonClicked += new ConnectedButtonPressedInvoker(Connected_OnButtonClicked);
			m_Video = Part(new Video());
			m_Flashing = Part(new Flashing());
			m_Flashing.OnButtonClicked += new FlashingButtonPressedInvoker(Flashing_OnButtonClicked);
			m_FileList = Part(new FileList());

			// Docked Top in reverse: the number field first, the keypad under it, then the parts.
			Controls.Add(m_FileList);
			Controls.Add(m_Flashing);
			Controls.Add(m_Video);
			Controls.Add(m_Connected);
			Controls.Add(m_Busy);
			Controls.Add(m_Waiting);
			Controls.Add(m_Ringing);
			Controls.Add(m_NoPhone);
			Controls.Add(m_Numpad);
			Controls.Add(m_Number);
			Width = 320;

			m_Timer = new Timer();
			m_Timer.Interval = 250;
			m_Timer.Tick += new EventHandler(Timer_Tick);
			ShowState(EState.NoPhone);
		}

		T Part<T>(T part) where T : Control
		{
			part.Dock = DockStyle.Top;
			part.Visible = false;
			return part;
		}

		/// <summary>The state the panel shows.</summary>
		public EState State { get { return m_State; } }

		/// <summary>The number typed in the panel.</summary>
		public string Number { get { return m_Number.Text; } set { m_Number.Text = value; } }

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (PhoneActionBase.StartPhone())
			{
				// The phone layer clears every handler at its start: the panel subscribes after it.
				PhoneSIP.OnRegistered += new MethodInvokerSimple(Phone_Changed);
				PhoneSIP.OnUnregistered += new MethodInvokerSimple(Phone_Changed);
				PhoneSIP.OnIncomingCall += new MethodInvokerSimple(Phone_Changed);
				PhoneSIP.OnHoldStateChanged += new Action<bool>(Phone_HoldChanged);
				PhoneAUX.OnGetFieldText += new Func<string>(AUX_GetFieldText);
				PhoneAUX.OnClearFieldText += new Action(AUX_ClearFieldText);
				PhoneAUX.OnSetFieldText += new Action<string>(AUX_SetFieldText);
				PhoneAUX.OnAddSymbolToFieldText += new Action<string>(AUX_AddSymbol);
				PhoneAUX.OnRemoveSymbolFromFieldText += new Action(AUX_RemoveSymbol);
				PhoneAUX.OnLightenBtn += new Action<string>(AUX_LightenBtn);
			}
			m_Callback = ClientStatic.Callback;
			if (m_Callback != null)
			{
				m_FileReceived = new CommonHandler(Server_FileReceived);
				m_Callback.HandleEvent(EMessageFromServerToClient.FileReceived, m_FileReceived);
			}
			m_Timer.Start();
			UpdateState();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_Timer.Stop();
				m_Timer.Dispose();
				if (m_RingPopup != null) m_RingPopup.Dispose();
				if (m_FileReceived != null) m_Callback.UnhandleEvent(EMessageFromServerToClient.FileReceived, m_FileReceived);
				PhoneActionBase.StopPhone();
			}
			base.Dispose(disposing);
		}

		#region the phone's events (from the phone layer's threads)
		void Phone_Changed()
		{
			if (IsHandleCreated) BeginInvoke(new MethodInvoker(UpdateState));
		}

		void Phone_HoldChanged(bool hold)
		{
			Phone_Changed();
		}

		/// <summary>The server's FileReceived (its CIncomingStreamData): a file the other side sent into a call, listed with the current call's files.</summary>
		void Server_FileReceived(object[] args)
		{
			if (IsHandleCreated) BeginInvoke(new Action<CIncomingStreamData>(AddIncomingFile), args[0] as CIncomingStreamData);
		}

		void AddIncomingFile(CIncomingStreamData data)
		{
			CAbonentInfo a = PhoneActionBase.CallerConnected;
			if (data == null || a == null || a.idchain != data.idchain) return;
			if (a.incomingfiles == null) a.incomingfiles = new ArrayList();
			a.incomingfiles.Add(new object[] { data.filename, data });
			m_FileList.UpdateFileInfo();
		}

		string AUX_GetFieldText()
		{
			if (InvokeRequired) return (string)Invoke(new Func<string>(AUX_GetFieldText));
			return m_Number.Text;
		}

		void AUX_ClearFieldText()
		{
			AUX_SetFieldText("");
		}

		void AUX_SetFieldText(string text)
		{
			if (InvokeRequired) { BeginInvoke(new Action<string>(AUX_SetFieldText), text); return; }
			m_Number.Text = text;
		}

		void AUX_AddSymbol(string symbol)
		{
			if (InvokeRequired) { BeginInvoke(new Action<string>(AUX_AddSymbol), symbol); return; }
			m_Number.AppendText(symbol);
		}

		void AUX_RemoveSymbol()
		{
			if (InvokeRequired) { BeginInvoke(new Action(AUX_RemoveSymbol)); return; }
			if (m_Number.Text.Length > 0) m_Number.Text = m_Number.Text.Substring(0, m_Number.Text.Length - 1);
		}

		void AUX_LightenBtn(string command)
		{
			if (InvokeRequired) { BeginInvoke(new Action<string>(AUX_LightenBtn), command); return; }
			m_Numpad.LightenBtn(command);
			m_Ringing.LightenBtn(command);
			m_Waiting.LightenBtn(command);
		}
		#endregion

		#region state
		void Timer_Tick(object sender, EventArgs e)
		{
			UpdateState();
			if (++m_Ticks % 4 != 0) return;
			m_NoPhone.SecondTick();
			m_Waiting.SecondTick();
			m_Connected.SecondTick();
			m_Flashing.SecondTick();
			m_Video.SecondTick();
		}

		CAbonentInfo AbonentOf(SIP_Trunk trunk, bool incoming)
		{
			CAbonentInfo a;
			if (!m_Abonents.TryGetValue(trunk, out a))
			{
				a = incoming ? new CRingCallerInfo() : new CAbonentInfo();
				a.idchain = Guid.NewGuid();
				a.callerid = incoming ? trunk.CallerId : trunk.CalledId;
				a.callername = incoming ? trunk.CallerName : trunk.CalledName;
				m_Abonents[trunk] = a;
			}
			return a;
		}

		/// <summary>Reads the state of the SIP account and its calls and shows it.</summary>
		public void UpdateState()
		{
			SIP_Account account = PhoneSIP.CurrentSipAccount;
			SIP_Trunk trunk = PhoneSIP.CurrentSipTrunk;
			EState state;
			if (!PhoneActionBase.IsPhoneStarted || account == null || !account.IsRegistered)
				state = EState.NoPhone;
			else if (trunk == null)
				state = unchecked((int)(m_BusyUntil - (uint)Environment.TickCount)) > 0 ? EState.Busy : EState.Ready;
			else
			{
				switch (trunk.TrunkState)
				{
					case SIP_TrunkState.IncomingCall:
					case SIP_TrunkState.AnswerRinging:
					case SIP_TrunkState.AnswerProgress:
						state = EState.Ringing;
						break;
					case SIP_TrunkState.NewCall:
					case SIP_TrunkState.Calling:
					case SIP_TrunkState.RemoteRinging:
					case SIP_TrunkState.RemoteProgress:
					case SIP_TrunkState.RemoteAnswered:
						state = EState.Waiting;
						break;
					case SIP_TrunkState.InCall:
					case SIP_TrunkState.AnswerConnect:
						state = EState.Connected;
						break;
					default:
						state = EState.Ready;
						break;
				}
			}
			// A call that ended before it was answered leaves the line busy for a moment.
			if (m_State == EState.Waiting && state == EState.Ready)
			{
				m_BusyUntil = (uint)Environment.TickCount + 3000;
				state = EState.Busy;
			}
			if (state == EState.NoPhone)
				m_NoPhone.Reason = account == null ? NoPhone.EReasons.NotConnected : NoPhone.EReasons.LineDisconnect;

			if (state != m_State || trunk != m_ShownTrunk)
			{
				m_ShownTrunk = trunk;
				switch (state)
				{
					case EState.Ringing:
						m_Ringing.Caller = (CRingCallerInfo)AbonentOf(trunk, true);
						m_Ringing.SetupProperties(PhoneActionBase.IsHeadset, true, PhoneSIP.ActiveSipTrunks.Count > 1);
						m_Ringing.Prepare();
						break;
					case EState.Waiting:
						m_Waiting.Caller = AbonentOf(trunk, false);
						m_Waiting.Prepare();
						m_Waiting.StartTime();
						break;
					case EState.Connected:
						CAbonentInfo a = AbonentOf(trunk, trunk.TrunkState == SIP_TrunkState.AnswerConnect || m_State == EState.Ringing);
						if (PhoneActionBase.CallerConnected != a) m_Connected.StartTime();
						PhoneActionBase.CallerConnected = a;
						m_Connected.Caller = a;
						m_FileList.Caller = a;
						m_FileList.Start();
						break;
				}
				ShowState(state);
			}
			if (state == EState.Connected)
				m_Connected.IsHoldState = trunk.IsCallHolded;
			// The other side's video, while the talking call has a video session.
			bool video = state == EState.Connected && trunk.IsVideoOn;
			if (video && !m_Video.Visible) m_Video.Start();
			m_Video.Visible = video;
			UpdateFlashed(state == EState.Connected ? trunk : null);
			m_Numpad.CanCall = state == EState.Ready || state == EState.Busy || (state == EState.Connected && trunk.IsCallHolded);
		}

		/// <summary>Shows the other call, held while the current one talks.</summary>
		void UpdateFlashed(SIP_Trunk current)
		{
			SIP_Trunk other = null;
			if (current != null && PhoneSIP.ActiveSipTrunks != null)
				foreach (SIP_Trunk t in PhoneSIP.ActiveSipTrunks.ToArray())
					if (t != current) other = t;
			CAbonentInfo flashed = other == null ? null : AbonentOf(other, false);
			if (flashed != PhoneActionBase.CallerFlashed)
			{
				PhoneActionBase.CallerFlashed = flashed;
				if (flashed != null)
				{
					m_Flashing.VisualMode = Flashing.EVisualMode.Commutated;
					m_Flashing.Caller = flashed;
					m_Flashing.StartTime(flashed);
				}
			}
			m_Flashing.Visible = flashed != null;
		}

		void ShowState(EState state)
		{
			EState old = m_State;
			m_State = state;
			SuspendLayout();
			m_NoPhone.Visible = state == EState.NoPhone;
			m_Ringing.Visible = state == EState.Ringing;
			m_Waiting.Visible = state == EState.Waiting;
			m_Busy.Visible = state == EState.Busy;
			m_Connected.Visible = state == EState.Connected;
			m_FileList.Visible = state == EState.Connected;
			if (state != EState.Connected) PhoneActionBase.CallerConnected = null;
			ResumeLayout();
			if (state == EState.Ringing) ShowRingPopup();
			else if (old == EState.Ringing && m_RingPopup != null) m_RingPopup.StartClosing();
		}

		/// <summary>The ring popup: shown beside the screen's corner without taking the focus.</summary>
		void ShowRingPopup()
		{
			if (m_RingPopup == null)
			{
				m_RingPopup = new RingPopupForm(this);
				m_RingPopup.StartPosition = FormStartPosition.Manual;
				m_RingPopup.AutoScale = false;
				m_RingPopup.OnButtonClicked += new RingingButtonPressedInvoker(Ringing_OnButtonClicked);
			}
			CRingCallerInfo caller = m_Ringing.Caller;
			m_RingPopup.Header = Lang.Get(m_LangPref + "ringing.header", "Входящий звонок");
			m_RingPopup.UserNumber = caller == null ? "" : caller.callerid;
			m_RingPopup.UserName = caller == null ? "" : caller.callername;
			m_RingPopup.Prepare();
			Rectangle wa = Screen.PrimaryScreen.WorkingArea;
			m_RingPopup.Location = new Point(wa.Right - m_RingPopup.Width - 8, wa.Bottom - m_RingPopup.Height - 8);
			m_RingPopup.Show();
			m_RingPopup.StartAppear(500, 3000, 500);
		}

		/// <summary>The ring popup of the current incoming call, or null.</summary>
		public RingPopupForm RingPopup { get { return m_RingPopup; } }
		#endregion

		#region buttons of the parts
		void Number_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) Numpad_OnButtonClicked(Numpad.ECmdButtons.Call, null);
		}

		void Numpad_OnButtonClicked(Numpad.ECmdButtons btn, object param)
		{
			switch (btn)
			{
				case Numpad.ECmdButtons.Digit:
					// The phone layer puts the digit into the field, or sends it into a talking call.
					if (!PhoneAUX.Digit((char)param, true)) m_Number.AppendText(param.ToString());
					break;
				case Numpad.ECmdButtons.Call:
					PhoneAUX.Call();
					break;
			}
			UpdateState();
		}

		void Ringing_OnButtonClicked(Ringing.ECmdButtons btn)
		{
			if (btn == Ringing.ECmdButtons.Answer) PhoneAUX.AnswerCall();
			else PhoneAUX.DeclineCall();
			UpdateState();
		}

		void Waiting_OnButtonClicked(Waiting.ECmdButtons btn)
		{
			PhoneAUX.CloseCall();
			UpdateState();
		}

		void Busy_OnButtonClicked(Busy.ECmdButtons btn)
		{
			m_BusyUntil = (uint)Environment.TickCount;
			UpdateState();
		}

		void Connected_OnButtonClicked(Connected.ECmdButtons btn, object extra)
		{
			switch (btn)
			{
				case Connected.ECmdButtons.Hookdown: PhoneAUX.HookdownLine(); break;
				case Connected.ECmdButtons.Hold: PhoneAUX.HoldLine(); break;
				case Connected.ECmdButtons.Unhold: PhoneAUX.UnholdLine(); break;
			}
			UpdateState();
		}

		void Flashing_OnButtonClicked(Flashing.ECmdButtons btn)
		{
			switch (btn)
			{
				case Flashing.ECmdButtons.Connect: PhoneAUX.ReferLine(); break;
				case Flashing.ECmdButtons.SwitchBetween: PhoneAUX.FlashLine(); break;
			}
			UpdateState();
		}
		#endregion
	}
}
