using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A plugin registered on the server: its assembly (Path, under the server's plugin files),
	/// and how and when the clients load it and log its calls.
	/// </summary>
	[Serializable]
	public class CPluginInfo
	{
		/// <summary>Where the plugin is loaded: a domain of its own, the client's domain, a process of its own (PluginWrapper's load types 0, 1, 2).</summary>
		public enum ELoadType
		{
			Far = 0,
			Local = 1,
			Proc = 2,
		}

		public enum ELoadMoment
		{
			OnStartClient = 0,
			OnStartMain = 1,
			OnFirstCall = 2,
		}

		/// <summary>How much of the plugin's calls is logged (PluginWrapper's log modes).</summary>
		public enum ELogMode
		{
			None = 0,
			Interfaces = 1,
			Full = 2,
		}

		/// <summary>Where the plugin's forms show: the client's main field, the server.</summary>
		[Flags]
		public enum EDestination
		{
			None = 0,
			MainField = 1,
			Server = 2,
		}

		public enum EPluginType
		{
			Net = 0,
		}

		/// <summary>What the client found when it checked the plugin.</summary>
		public enum EState
		{
			NotInitialized = 0,
			Loaded = 1,
			NoLink = 2,
			NotFoundOnDisk = 3,
			FileWrongType = 4,
			FailedByLicense = 5,
			// The states the script editor's plugin list (018) sets after its own check.
			Enabled = 6,
			Damaged = 7,
			Unavailable = 8,
		}

		public Guid Id;
		public string Name = "";
		public string Description = "";
		public string Path = "";
		public string Version = "";
		public EState State;
		public ELoadType LoadType = ELoadType.Local;
		public ELoadMoment LoadMoment = ELoadMoment.OnFirstCall;
		public ELogMode LogMode;
		public EDestination Destination;
		public EPluginType Type;

		public CPluginInfo()
		{
		}

		/// <summary>A copy (the editor works on one).</summary>
		public CPluginInfo(CPluginInfo other)
		{
			Id = other.Id;
			Name = other.Name;
			Description = other.Description;
			Path = other.Path;
			Version = other.Version;
			State = other.State;
			LoadType = other.LoadType;
			LoadMoment = other.LoadMoment;
			LogMode = other.LogMode;
			Destination = other.Destination;
			Type = other.Type;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
