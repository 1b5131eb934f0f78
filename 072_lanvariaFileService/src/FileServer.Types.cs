/*
 * Plain data holders with public fields and defaults, and no logic of their own. They describe a
 * sub-path category with a close timeout, a known file path with its hash, an open file handle
 * that wraps a FileStream, and an incoming query tied to its connection.
 */
using System.IO;
using System.Collections;

namespace lanvaria.FileService
{
	public class SubPathCategory
	{
		public string Path = "";
		public string BasePath = "";
		public int CloseTimeout = 600000; // 10 min
		public uint LastAccessTick = 0;
	}

	public class FilePath
	{
		public string path = "";
		public string hash = "";
		public uint lastAccess = 0;
	}

	public class FileHandle
	{
		public string path = "";
		public string hash = "";
		public uint lastAccess = 0;
		public FileStream fileStream = null;
		/// <summary>
		/// A handle left at these defaults opens in Create mode with write access, so an existing
		/// file at that path would be truncated.
		/// </summary>
		public FileMode fileMode = FileMode.Create;
		public FileAccess fileAccess = FileAccess.Write;
		public int inactiveTimeout = 600000; // 10 min
	}

	#region class QueryData {...}
	public class QueryData
	{
		public uint rcvTick = 0;
		public lanvaria.Tcp.FileServer.CFileServerConnection conn = null;
		public byte[] content = null;
		public EOperation operation = EOperation.Init;
		public uint qid = 0;
		public string header = "";
		public Hashtable paramhash = null;
		public int datastartidx = 0;
		public EPacketMode packetmode = EPacketMode.JSON;

		/// <summary>
		/// All three parse fields start cleared, so a record counts as not parsed until something
		/// sets isSuccessfullyParsed.
		/// </summary>
		public bool isSuccessfullyParsed = false;
		public bool isErrorParamDetected = false;
		public string parseErrorText = "";

	}
	#endregion
}
