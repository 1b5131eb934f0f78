using System;

namespace lanvaria.Objects
{
	/// <summary>A plugin the server knows: its module id, file, how and where it loads, its state here.</summary>
	[Serializable]
	public class CPluginInfo
	{
		public enum EState { NotInitialized, Enabled, Loaded, Damaged, NoLink, NotFoundOnDisk, FileWrongType, FailedByLicense, Unavailable }
		public enum EDestination { MainField, Server }
		public enum ELoadMoment { OnStartClient, OnStartMain, OnFirstCall }
		public enum ELoadType { Local, Far, Proc }
		public enum ELogMode { None, Interfaces, Full }
		public enum EPluginType { Net }

		public Guid Id { get; set; } = Guid.Empty;
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public string Version { get; set; } = "";
		/// <summary>The plugin's file, relative to the plugins' folder.</summary>
		public string Path { get; set; } = "";
		public EState State { get; set; }
		public EDestination Destination { get; set; }
		public ELoadMoment LoadMoment { get; set; }
		public ELoadType LoadType { get; set; }
		public ELogMode LogMode { get; set; }
		public EPluginType PluginType { get; set; }
		public bool VisibleAllDefault { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
