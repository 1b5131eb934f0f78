/*
 * Chooses and wraps the headset driver used for call control. The static Headset class holds one
 * active IHeadset, which starts as a do-nothing NullIface. Create swaps it for a Jabra17 or
 * Plantronics wrapper by name, disposing the old object first, and falls back to NullIface when
 * the name is unknown or the driver fails to initialize. Each wrapper forwards commands straight
 * to its static driver class and, once initialized, relays the driver's hold and hook events as
 * its own Headset_On events. Callers subscribe to the object that Create or Active returns,
 * because a later Create replaces it.
 */
using System;
using lanvaria.LogServer;

namespace lanvaria.HAL.HeadsetAPI {
	/// <summary>
	/// Used when no headset driver is selected or one failed to start: every command returns at
	/// once, Initialize reports success, the device is always reported attached with "default"
	/// audio devices, and none of its events is raised here.
	/// </summary>
	internal class NullIface : IHeadset
	{
		
		public bool Headset_Initialize (string parameters)
		{
			return true;
		}
		
		public void Headset_Dispose ()
		{
		}
		
		public bool Headset_IsAttached
		{
			get {
				return true;
			}
		}

		public void Headset_StartRinging ()
		{
		}
		
		public void Headset_StopRinging ()
		{
		}
		
		public void Headset_HookUp ()
		{
		}
		
		public void Headset_HookDown ()
		{
		}
		
		public void Headset_Hold ()
		{
		}
		
		public void Headset_Unhold ()
		{
		}
		
		public void Headset_Mute ()
		{
		}
		
		public void Headset_Unmute ()
		{
		}

		public string Headset_AudioInput
		{
			get {
				return "default";
			}
		}
		
		public string Headset_AudioOutput
		{
			get {
				return "default";
			}
		}
		
		
		public event Action Headset_OnHookup;
		public event Action Headset_OnHookdown;
		public event Action Headset_OnHold;
		public event Action Headset_OnUnhold;
		public event Action Headset_OnMute;
		public event Action Headset_OnUnmute;

	}
		
		
	internal class Jabra17Iface : IHeadset
	{
		/// <summary>
		/// Set only after the driver started and its four events were hooked, and read and written
		/// under locker, so Initialize and Dispose each do their work once per cycle.
		/// </summary>
		private bool initialized;

		private object locker = new object();

		internal Jabra17Iface()
			{	
			}
	
		/// <summary>
		/// A second call under the lock returns true without touching the driver. If
		/// Jabra17.Initialize fails it returns false with initialized still false, so no handlers
		/// are attached and a later call tries again.
		/// </summary>
		public bool Headset_Initialize (string parameters)
		{
			lock (locker) {
				if (!initialized) {
					if (!Jabra17.Initialize (true)) {
						return false;
					}
					Jabra17.OnHold += new Action(Jabra_OnHold);
					Jabra17.OnUnhold += new Action(Jabra_OnUnhold);
					Jabra17.OnHookdown += new Action(Jabra_OnHookdown);
					Jabra17.OnHookup += new Action(Jabra_OnHookup);

					initialized = true;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Detaching with newly built delegates works because delegate removal matches on target
		/// and method. The handlers are removed before the driver is disposed, and clearing the
		/// flag lets Initialize run again; when not initialized the call does nothing.
		/// </summary>
		public void Headset_Dispose ()
		{
			lock (locker) {
				if (!initialized) {
					return;
				}
				Jabra17.OnHold -= new Action(Jabra_OnHold);
				Jabra17.OnUnhold -= new Action(Jabra_OnUnhold);
				Jabra17.OnHookdown -= new Action(Jabra_OnHookdown);
				Jabra17.OnHookup -= new Action(Jabra_OnHookup);

				Jabra17.Dispose ();
				initialized = false;
			}
		}
		
		
		
		/// <summary>
		/// These commands and properties call the driver directly, without the lock or any check of
		/// initialized.
		/// </summary>
		public void Headset_StartRinging ()
		{
			Jabra17.StartRinging ();
		}
		
		public void Headset_StopRinging ()
		{
			Jabra17.StopRinging ();
		}
		
		public void Headset_HookUp ()
		{
			Jabra17.HookUp ();
		}
		
		public void Headset_HookDown ()
		{
			Jabra17.HookDown ();
		}
		
		public void Headset_Hold ()
		{
			Jabra17.Hold ();
		}
		
		public void Headset_Unhold ()
		{
			Jabra17.Unhold ();
		}
		
		public void Headset_Mute ()
		{
			Jabra17.Mute ();
		}
		
		public void Headset_Unmute ()
		{
			Jabra17.Unmute ();
		}


		public bool Headset_IsAttached {
			get {
				return Jabra17.HasDevice;
			}
		}
		
		public string Headset_AudioInput {
			get {
				return Jabra17.AudioInput;
			}
		}
		
		public string Headset_AudioOutput {
			get {
				return Jabra17.AudioOutput;
			}
		}



		public event Action Headset_OnHookup;
		public event Action Headset_OnHookdown;
		public event Action Headset_OnHold;
		public event Action Headset_OnUnhold;
		public event Action Headset_OnMute;
		public event Action Headset_OnUnmute;

		
		/// <summary>
		/// Relays a driver event to this object's subscribers. It logs under "JabraIf" whether
		/// anyone is listening and logs again after the handlers return; with no subscriber the
		/// event is only logged.
		/// </summary>
		private void Jabra_OnHookup() {
			lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnHookup() -> raising {0}", Headset_OnHookup != null));
			if (Headset_OnHookup != null) {
				Headset_OnHookup();
				lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnHookup() -> returned"));
			}
		}

		private void Jabra_OnHookdown() {
			lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnHookdown() -> raising {0}", Headset_OnHookdown != null));
			if(Headset_OnHookdown != null) {
				Headset_OnHookdown();
				lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnHookdown() -> returned"));
			}
		}

		private void Jabra_OnUnhold() {
			lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnUnhold() -> raising {0}", Headset_OnUnhold != null));
			if(Headset_OnUnhold != null) {
				Headset_OnUnhold();
				lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnUnhold() -> returned"));
			}
		}

		private void Jabra_OnHold() {
			lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnHold() -> raising {0}", Headset_OnHold != null));
			if(Headset_OnHold != null) {
				Headset_OnHold();
				lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnHold() -> returned"));
			}
		}

		private void Jabra_OnMute() {
			lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnMute() -> raising {0}", Headset_OnMute != null));
			if(Headset_OnMute != null) {
				Headset_OnMute();
				lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnMute() -> returned"));
			}
		}

		private void Jabra_OnUnmute() {
			lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnUnmute() -> raising {0}", Headset_OnUnmute != null));
			if(Headset_OnUnmute != null) {
				Headset_OnUnmute();
				lanvaria.LogServer.CommonLog.Write ("JabraIf", string.Format ("event Jabra_OnUnmute() -> returned"));
			}
		}

	}



	internal class PlantronicsIface : IHeadset
	{
		/// <summary>
		/// Follows the same initialize and dispose cycle as the Jabra wrapper, guarded by locker.
		/// </summary>
		private bool initialized;
		
		private object locker = new object();
		
		internal PlantronicsIface()
		{	
		}
		
		/// <summary>
		/// Under the lock, a failed Plantronics.Initialize returns false and leaves initialized
		/// false so a later call retries; success hooks the driver's hold and hook events exactly
		/// once.
		/// </summary>
		public bool Headset_Initialize (string parameters)
		{
			lock (locker) {
				if (!initialized) {
					if (!Plantronics.Initialize ()) {
						return false;
					}
					Plantronics.OnHold += new Action(Plantronics_OnHold);
					Plantronics.OnUnhold += new Action(Plantronics_OnUnhold);
					Plantronics.OnHookdown += new Action(Plantronics_OnHookdown);
					Plantronics.OnHookup += new Action(Plantronics_OnHookup);

					initialized = true;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Does nothing unless initialized; otherwise it detaches the four handlers before
		/// disposing the driver and clearing the flag.
		/// </summary>
		public void Headset_Dispose ()
		{
			lock (locker) {
				if (!initialized) {
					return;
				}
				Plantronics.OnHold -= new Action(Plantronics_OnHold);
				Plantronics.OnUnhold -= new Action(Plantronics_OnUnhold);
				Plantronics.OnHookdown -= new Action(Plantronics_OnHookdown);
				Plantronics.OnHookup -= new Action(Plantronics_OnHookup);

				Plantronics.Dispose ();
				initialized = false;
			}
		}
		
		
		
		public void Headset_StartRinging ()
		{
			Plantronics.StartRinging ();
		}
		
		public void Headset_StopRinging ()
		{
			Plantronics.StopRinging ();
		}
		
		public void Headset_HookUp ()
		{
			Plantronics.HookUp ();
		}
		
		public void Headset_HookDown ()
		{
			Plantronics.HookDown ();
		}
		
		public void Headset_Hold ()
		{
			Plantronics.Hold ();
		}
		
		public void Headset_Unhold ()
		{
			Plantronics.Unhold ();
		}
		
		public void Headset_Mute ()
		{
			Plantronics.Mute ();
		}
		
		public void Headset_Unmute ()
		{
			Plantronics.Unmute ();
		}


		public bool Headset_IsAttached {
			get {
				return Plantronics.HasDevice;
			}
		}
		
		public string Headset_AudioInput {
			get {
				return Plantronics.AudioInput;
			}
		}
		
		public string Headset_AudioOutput {
			get {
				return Plantronics.AudioOutput;
			}
		}



		public event Action Headset_OnHookup;
		public event Action Headset_OnHookdown;
		public event Action Headset_OnHold;
		public event Action Headset_OnUnhold;
		public event Action Headset_OnMute;
		public event Action Headset_OnUnmute;

		
		/// <summary>
		/// Unlike the Jabra relays, these hook and hold relays write no log; each raises the
		/// matching event only when it has subscribers.
		/// </summary>
		private void Plantronics_OnHookup() {
			if(Headset_OnHookup != null) {
				Headset_OnHookup();
			}
		}

		private void Plantronics_OnHookdown() {
			if(Headset_OnHookdown != null) {
				Headset_OnHookdown();
			}
		}

		private void Plantronics_OnHold() {
			if(Headset_OnHold != null) {
				Headset_OnHold();
			}
		}

		private void Plantronics_OnUnhold() {
			if(Headset_OnUnhold != null) {
				Headset_OnUnhold();
			}
		}

		private void Plantronics_OnMute() {
			lanvaria.LogServer.CommonLog.Write ("PlantronicsIf", string.Format ("event Plantronics_OnMute() -> raising {0}", Headset_OnMute != null));
			if(Headset_OnMute != null) {
				Headset_OnMute();
				lanvaria.LogServer.CommonLog.Write ("PlantronicsIf", string.Format ("event Plantronics_OnMute() -> returned"));
			}
		}

		private void Plantronics_OnUnmute() {
			lanvaria.LogServer.CommonLog.Write ("PlantronicsIf", string.Format ("event Plantronics_OnUnmute() -> raising {0}", Headset_OnUnmute != null));
			if(Headset_OnUnmute != null) {
				Headset_OnUnmute();
				lanvaria.LogServer.CommonLog.Write ("PlantronicsIf", string.Format ("event Plantronics_OnUnmute() -> returned"));
			}
		}
		
	}




	/// <summary>
	/// Holds the process-wide active headset. _object and _name are assigned together, and _name is
	/// "none" whenever a NullIface is installed.
	/// </summary>
	public static class Headset {
		
		static Headset()
		{
			_object = new NullIface();
			_name = "none";
		}
		
		static IHeadset _object;
		/// <summary>
		/// Normally returns the object set by the static constructor or the last Create;
		/// Create("none", "") covers a null _object.
		/// </summary>
		public static IHeadset Active
		{
			get {
				return _object ??  Create("none", "");
			}
		}
		
		static string _name;

		
		/// <summary>
		/// Returns the current object when name equals _name exactly, so repeated calls keep the
		/// same instance and its subscribers. Otherwise the old object is disposed before anything
		/// new is built. Type matching ignores case, but the early-return check does not: after
		/// Create("Jabra", ...), a call to Create("jabra", ...) disposes and rebuilds the Jabra
		/// wrapper and stores "jabra". Unknown names give a NullIface named "none", which needs no
		/// initialization.
		/// </summary>
		public static IHeadset Create(string name, string parameters)
		{
			if (name == _name) {
				return _object;
			}
			
			if (_object != null)
			{
				_object.Headset_Dispose();
				_object = null;
			}

			
			if (String.Compare (name, "Jabra", true) == 0) {
				_object = new Jabra17Iface();
				_name = name;
			} else if (String.Compare (name, "Plantronics", true) == 0) {
				_object = new PlantronicsIface();
				_name = name;
			} else {
				_object = new NullIface();
				_name = "none";
				return _object;
			}
			
			// If the driver fails to start, the wrapper is replaced by a NullIface and _name is
			// reset to "none", so ActiveName reports the driver that is actually in use.
			if (!_object.Headset_Initialize (""))
			{
				_object = new NullIface();
				_name = "none";
			} 
			
			return _object;
		}
		
		public static string ActiveName {
			get {
				return _name;
			}
		}
		

	}

}
