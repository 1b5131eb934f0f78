/*
 * Defines serializable data records for files and directories. CFileData carries a file's name,
 * location, size, last write time and optional content bytes. CFileDataStore adds storage
 * bookkeeping (an id, a creation tick, an interval and delete-after-download settings) and exposes
 * the first three through IStorageItem. CDirInfo describes a directory with optional arrays of
 * file and subdirectory names.
 */
using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// описатель файла
	/// </summary>
	[Serializable]
	public class CFileData {
		public CFileData() {
		}

		/// <summary>
		/// Name and Location start as empty strings, so they read as non-null until a caller
		/// assigns null.
		/// </summary>
		private string m_Name = "";
		public string Name {
			get { return m_Name; }
			set { m_Name = value; }
		}
		
		private string m_Location = "";
		public string Location {
			get { return m_Location; }
			set { m_Location = value; }
		}
		
		private long m_Size;
		public long Size {
			get { return m_Size; }
			set { m_Size = value; }
		}
		
		private DateTime m_LastWrite;
		public DateTime LastWrite {
			get { return m_LastWrite; }
			set { m_LastWrite = value; }
		}
		
		/// <summary>
		/// Bytes stays null until it is set.
		/// </summary>
		private byte[] m_Bytes;
		public byte[] Bytes {
			get { return m_Bytes; }
			set { m_Bytes = value; }
		}
	}

	/// <summary>
	/// описатель файла, находящегося в сторе
	/// </summary>
	[Serializable]
	public class CFileDataStore : CFileData, IStorageItem {
		private string m_StoreId = "";
		private uint m_StoreTick;
		private uint m_StoreInterval;
		/// <summary>
		/// The parameterless constructor, which both constructors run, overwrites this false
		/// initializer, so new store items start with DeleteAfterDownload true.
		/// </summary>
		private bool m_DeleteAfterDownload = false;
		private string m_DirectoryForDelete = "";

		public CFileDataStore() {
			// Each item gets a fresh GUID string as its store id, so two items built from the same
			// file still have different ids.
			this.StoreId = Guid.NewGuid().ToString();
			// TickCount counts milliseconds since system start. In the default unchecked context,
			// a negative value (reached after about 24.9 days of uptime) wraps to a large uint
			// instead of throwing.
			this.StoreTick = (uint)System.Environment.TickCount;
			this.StoreInterval = 600000;
			this.DeleteAfterDownload = true;
			this.DirectoryForDelete = "";
		}

		/// <summary>
		/// The chained this() call runs first, so the copy gets new storage settings. Only
		/// LastWrite, Location, Name and Size are taken from fd; Bytes is left null.
		/// </summary>
		public CFileDataStore(CFileData fd) : this() {
			this.LastWrite = fd.LastWrite;
			this.Location = fd.Location;
			this.Name = fd.Name;
			this.Size = fd.Size;
		}

		#region implementation of IStorage member
		public string StoreId {
			get { return m_StoreId; }
			set { this.m_StoreId = value; }
		}
		
		public uint StoreTick {
			get { return this.m_StoreTick; }
			set { this.m_StoreTick = value; }
		}
		
		public uint StoreInterval {
			get { return this.m_StoreInterval; }
			set { this.m_StoreInterval = value; }
		}

		#region IStorageItem Members

		/// <summary>
		/// These explicit implementations return the same backing fields as the public properties
		/// above, but through IStorageItem the values can only be read.
		/// </summary>
		string IStorageItem.StoreId {
            get { return this.m_StoreId; }
        }

        uint IStorageItem.StoreTick {
            get { return this.m_StoreTick; }
        }

        uint IStorageItem.StoreInterval {
            get { return this.m_StoreInterval; }
        }

        #endregion

		#endregion
		
		public bool DeleteAfterDownload {
			get { return m_DeleteAfterDownload; }
			set { m_DeleteAfterDownload = value; }
		}

		public string DirectoryForDelete {
			get { return m_DirectoryForDelete; }
			set { m_DirectoryForDelete = value; }
		}
	}

	/// <summary>
	/// Информация о директории
	/// </summary>
	[Serializable]
	public class CDirInfo {
		public CDirInfo() {
		}

		private string m_Name = "";
		public string Name {
			get { return m_Name; }
			set { m_Name = value; }
		}

		private string m_AbsolutePath = "";
		public string AbsolutePath {
			get { return m_AbsolutePath; }
			set { m_AbsolutePath = value; }
		}

		private string m_SearchPattern = "";
		public string SearchPattern {
			get { return m_SearchPattern; }
			set { m_SearchPattern = value; }
		}

		private bool m_DirectoryExists;
		public bool DirectoryExists {
			get { return m_DirectoryExists; }
			set { m_DirectoryExists = value; }
		}
		
		private bool m_ShowFiles;
		public bool ShowFiles {
			get { return m_ShowFiles; }
			set { m_ShowFiles = value; }
		}
		
		/// <summary>
		/// Files and Directories stay null until they are assigned. The ShowFiles and
		/// ShowDirectories flags are stored separately and neither clear nor fill these arrays.
		/// </summary>
		private string[] m_Files;
		public string[] Files {
			get { return m_Files; }
			set { m_Files = value; }
		}
		
		private bool m_ShowDirectories;
		public bool ShowDirectories {
			get { return m_ShowDirectories; }
			set { m_ShowDirectories = value; }
		}
		
		private string[] m_Directories;
		public string[] Directories {
			get { return m_Directories; }
			set { m_Directories = value; }
		}
		
	}
}
