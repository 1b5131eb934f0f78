/*
 * Wraps System.IO file and directory calls so that failures are swallowed and the caller gets
 * false, an empty array or no action. Move deletes its target before moving. The emptiness check
 * builds on the listing helpers. The startup directory is resolved once under a lock and then
 * cached.
 */
using System;
using System.IO;
using System.Reflection;

namespace Lanvaria.Common.Utils
{
	public static class FileSystem
	{
		#region File Operations

		public static bool File_Exists(string filePath)
		{
			try
			{
				return File.Exists(filePath);
			}
			catch { }

			return false;
		}
		public static void File_Delete(string filePath)
		{
			try
			{
				if (File.Exists(filePath)) File.Delete(filePath);
			}
			catch
			{ }
		}
		/// <summary>
		/// Nothing happens when the source is missing; otherwise any existing target is deleted
		/// first, because File.Move fails when the destination already exists.
		/// </summary>
		public static void File_Move(string from, string to)
		{
			try
			{
				if (File_Exists(from))
				{
					File_Delete(to);
					File.Move(from, to);
				}
			}
			catch { }
		}
		/// <summary>
		/// Returns true and sets date only when the creation time was read; otherwise date keeps
		/// whatever value the caller passed in.
		/// </summary>
		public static bool File_GetCreationDate(string filePath, ref DateTime date)
		{
			try
			{
				if (File.Exists(filePath))
				{
					date = File.GetCreationTime(filePath);
					return true;
				}
			}
			catch { }

			return false;
		}
		#endregion

		#region Directory Operations

		public static bool Directory_Exists(string path)
		{
			try
			{
				return Directory.Exists(path);
			}
			catch { }

			return false;
		}
		public static void Directory_Create(string path)
		{
			try
			{
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}
			catch { }
		}
		public static void Directory_Delete(string path)
		{
			try
			{
				if (Directory.Exists(path))
					Directory.Delete(path, true);
			}
			catch { }
		}
		/// <summary>
		/// A missing or unreadable path yields empty listings, so it also counts as empty.
		/// </summary>
		public static bool Directory_Empty(string path)
		{
			string[] files = Directory_GetFiles(path);
			if (files.Length > 0) return false;

			string[] dirs = Directory_GetDirectories(path);
			if (dirs.Length > 0) return false;

			return true;
		}

		public static string[] Directory_GetFiles(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					string[] files = Directory.GetFiles(path);
					return files;
				}
			}
			catch { }

			return new string[0];
		}

		public static string[] Directory_GetFiles(string path, string mask)
		{
			try
			{
				if (Directory.Exists(path))
				{
					string[] files = Directory.GetFiles(path, mask);
					return files;
				}
			}
			catch { }

			return new string[0];
		}

		public static string[] Directory_GetDirectories(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					string[] dirs = Directory.GetDirectories(path);
					return dirs;
				}
			}
			catch { }

			return new string[0];
		}

		/// <summary>
		/// An empty string marks the path as not yet resolved.
		/// </summary>
		static object m_StartupPathLock = new object();
		static string m_StartupPath = "";
		public static string StartupPath
		{
			get
			{
				// Checked again inside the lock so only the first caller resolves the path; if
				// resolution throws, the value stays empty and later calls try again.
				if (m_StartupPath == "")
					lock (m_StartupPathLock)
					{
						if (m_StartupPath == "")
						{
							try
							{
								string path = Assembly.GetEntryAssembly().Location;
								path = Path.GetFullPath(path);
								path = Path.GetDirectoryName(path);
								m_StartupPath = path;
							}
							catch { }
						}
					}
				return m_StartupPath;
			}
		}
		#endregion
	}

}
