using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A file that goes with a plugin (a library, data) on the server: where it lies, what the
	/// admin did with it, and its contents when they are sent.
	/// </summary>
	[Serializable]
	public class CPluginFile
	{
		/// <summary>The file's state in the editor's list.</summary>
		public enum EType
		{
			ActiveNorm = 0,
			Updated = 1,
			LibrUpdated = 2,
			ActiveLibrUpdated = 3,
		}

		/// <summary>What the server is to do with the file.</summary>
		public enum EModifyType
		{
			None = 0,
			Add = 1,
			Delete = 2,
			Move = 3,
			Update = 4,
		}

		public string FileName = "";
		public string FilePath = "";
		/// <summary>The folder under the plugin's folder.</summary>
		public string Location = "";
		/// <summary>Where the file lay before it was moved.</summary>
		public string PreviousLocation = "";
		public EType Type;
		public EModifyType ModifyType;
		public CFileData FileData;

		public CPluginFile()
		{
		}

		public CPluginFile(CPluginFile other)
		{
			FileName = other.FileName;
			FilePath = other.FilePath;
			Location = other.Location;
			PreviousLocation = other.PreviousLocation;
			Type = other.Type;
			ModifyType = other.ModifyType;
			FileData = other.FileData;
		}

		public override string ToString()
		{
			return FileName;
		}
	}
}
