using System;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;
using lanvaria.Objects;

namespace lanvaria.Plugins.Connection
{
	public delegate void CommStoppedHandler();

	/// <summary>
	/// The phone events of this client for the plugins (PluginQueryHandler re-raises them to the
	/// plugins): the line, chain, flash and conference events come from the server's phone events
	/// of the session; the ring, communication, fax and ACM events from the client's phone layer.
	/// </summary>
	public static class HAL
	{
		public static event MethodInvokerSimple OnACMStarted;
		public static event MethodInvokerSimple OnACMFinished;
		public static event CommStartedHandler OnCommStarted;
		public static event CommStoppedHandler OnCommStopped;
		public static event FaxStartedHandler OnFaxStarted;
		public static event MethodInvokerSimple OnFaxStopped;
		public static event FaxFilesReceivedHandler OnFaxFilesReceived;
		public static event FlashHoldHandler OnFlashHold;
		public static event LineStateHandler OnLineStateChange;
		public static event ChainStateHandler OnChainStateChange;
		public static event RingStartedHandler OnRingStarted;
		public static event MethodInvokerSimple OnRingFinished;
		public static event CommonHandler OnConference;

		private static CommonHandler h_LineState, h_ChainState, h_FlashState, h_Conference;

		/// <summary>Takes the server's phone events of the session (once).</summary>
		public static void StartHandlePhoneEvents()
		{
			if (h_LineState != null || galriTra.ClientStatic.Callback == null) return;
			h_LineState = delegate(object[] p) { LineStateHandler h = OnLineStateChange; if (h != null) h((Guid)p[0], (ELineState)p[1]); };
			h_ChainState = delegate(object[] p) { ChainStateHandler h = OnChainStateChange; if (h != null) h((Guid)p[0], (Guid)p[1], (bool)p[2], (bool)p[3]); };
			h_FlashState = delegate(object[] p) { FlashHoldHandler h = OnFlashHold; if (h != null) h((EFlashHoldType)p[0]); };
			h_Conference = delegate(object[] p) { CommonHandler h = OnConference; if (h != null) h(p); };
			galriTra.ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.ExtraPhoneEvent_LineState, h_LineState);
			galriTra.ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.ExtraPhoneEvent_ChainState, h_ChainState);
			galriTra.ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.ExtraPhoneEvent_FlashState, h_FlashState);
			galriTra.ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.Conference, h_Conference);
		}

		/// <summary>Drops every subscriber of the events.</summary>
		public static void ClearStaticEvents()
		{
			OnACMStarted = null;
			OnACMFinished = null;
			OnCommStarted = null;
			OnCommStopped = null;
			OnFaxStarted = null;
			OnFaxStopped = null;
			OnFaxFilesReceived = null;
			OnFlashHold = null;
			OnLineStateChange = null;
			OnChainStateChange = null;
			OnRingStarted = null;
			OnRingFinished = null;
			OnConference = null;
		}
	}
}
