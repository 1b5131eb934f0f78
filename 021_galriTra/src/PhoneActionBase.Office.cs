using System;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// The phone actions the Office screens ask for (call a client, switch the call to him, invite
	/// him to the conference), carried out by the softphone (PhoneAUX); without a phone on this
	/// workplace a call asked for is written to the log and reported as not made.
	/// </summary>
	public partial class PhoneActionBase
	{
		/// <summary>Whether this client's phone is in a conference now (the screens offer to invite then).</summary>
		public static bool IsConnectedToConference { get; set; }

		/// <summary>The conference this client's phone is in.</summary>
		public static Guid IdConference { get; set; }

		/// <summary>Calls the number from this client's phone; false when no call is made.</summary>
		public static bool Call(string number, EOutcomingDirection direction)
		{
			if (IsPhoneStarted) return PhoneAUX.Call(number);
			ClientStatic.Log("Phone: no phone to call " + number);
			return false;
		}

		/// <summary>Switches the current call to the number; false when nothing is switched.</summary>
		public static bool Switch(string number, EOutcomingDirection direction)
		{
			if (IsPhoneStarted) return PhoneAUX.ReferLine(number);
			ClientStatic.Log("Phone: no phone to switch to " + number);
			return false;
		}
	}
}
