/*
 * Serializable holder that describes one directory: its name, absolute path, search pattern,
 * whether it exists, and arrays of file and subdirectory names, each with a flag saying whether to
 * show it. Each property only reads or writes its backing field, with no checks.
 */
using System;
using Lanvaria.Common.Objects;


namespace Lanvaria.WebServerLibrary.Objects
{
	/// <summary>
	/// Описание директории 
	/// </summary>
	[Serializable]
	public class CDirInfo
	{
		/// <summary>
		/// The string fields start as empty strings rather than null, while the two array fields
		/// start as null until something assigns them.
		/// </summary>
		private string m_Name = "";
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		private string m_AbsolutePath = "";
		public string AbsolutePath
		{
			get { return m_AbsolutePath; }
			set { m_AbsolutePath = value; }
		}

		private string m_SearchPattern = "";
		public string SearchPattern
		{
			get { return m_SearchPattern; }
			set { m_SearchPattern = value; }
		}

		private bool m_DirectoryExists;
		public bool DirectoryExists
		{
			get { return m_DirectoryExists; }
			set { m_DirectoryExists = value; }
		}

		private bool m_ShowFiles;
		public bool ShowFiles
		{
			get { return m_ShowFiles; }
			set { m_ShowFiles = value; }
		}

		private string[] m_Files;
		public string[] Files
		{
			get { return m_Files; }
			set { m_Files = value; }
		}

		private bool m_ShowDirectories;
		public bool ShowDirectories
		{
			get { return m_ShowDirectories; }
			set { m_ShowDirectories = value; }
		}

		private string[] m_Directories;
		public string[] Directories
		{
			get { return m_Directories; }
			set { m_Directories = value; }
		}
	}
}
