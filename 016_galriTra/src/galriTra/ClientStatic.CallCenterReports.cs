using System.IO;

namespace galriTra
{
	public static partial class ClientStatic
	{
		#region User settings
		/// <summary>A setting of the user kept on the server (the indicators watched, say), or null when none is saved.</summary>
		public static MemoryStream UserSetting_Get(string name)
		{
			byte[] data = CP.UserSetting_Get(name);
			return data == null ? null : new MemoryStream(data);
		}

		/// <summary>Saves a setting of the user on the server: what the stream holds (it may be closed).</summary>
		public static void UserSetting_Save(string name, MemoryStream value)
		{
			CP.UserSetting_Save(name, value == null ? null : value.ToArray());
		}
		#endregion
	}
}
