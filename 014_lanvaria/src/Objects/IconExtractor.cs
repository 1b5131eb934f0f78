/*
 * Finds an icon to show for a file path, mostly from the file-type entries under
 * HKEY_CLASSES_ROOT. GetIconByFileName follows the extension to its ProgID, CLSID or MIME type to
 * reach a DefaultIcon value of the form "file,index". It asks the two extract helpers for a small
 * and then a large icon from that file. If that fails, it falls back to the file itself, fixed
 * SHELL32.dll icons or the application's own icon. GetManagedIcon turns each native handle into a
 * managed Icon and destroys the handle. Success is set true only when the icon came from registry
 * entries or the file itself.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace lanvaria.Objects
{
	public class IconExtractor
	{
		[DllImport("shell32.dll")]
		private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

		/// <summary>
		/// With index -1 and both arrays null, this returns the number of icons in the file.
		/// Otherwise it fills the arrays with up to nIcons handles, starting at nIconIndex.
		/// </summary>
		[DllImport("shell32.dll")]
		internal static extern int ExtractIconEx([MarshalAs(UnmanagedType.LPStr)][In] string lpszFile, int nIconIndex, [In][Out] IntPtr[] phIconLarge, [In][Out] IntPtr[] phIconSmall, int nIcons);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hObject);

		/// <summary>
		/// Returns one small-icon handle at index, or IntPtr.Zero when the file holds no icons. The
		/// count call comes first so that files without icons are never extracted from. The caller
		/// owns the returned handle.
		/// </summary>
		private static IntPtr GetSourceSmallHIcon(string path, int index)
		{
			int iconCount = ExtractIconEx(path, -1, null, null, 0);
			if (iconCount > 0)
			{
				IntPtr[] smallIcons = new IntPtr[1];
				ExtractIconEx(path, index, null, smallIcons, 1);
				return smallIcons[0];
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Returns the large-icon handle from ExtractIcon unchanged; it is passed to
		/// GetManagedIcon, which destroys it.
		/// </summary>
		private static IntPtr GetSourceLargeHIcon(string path, int index)
		{
			return ExtractIcon(IntPtr.Zero, path, index);
		}

		/// <summary>
		/// Icon.FromHandle does not take ownership of the handle. The icon is therefore cloned into
		/// an independent managed copy and the wrapper is disposed. The native handle is destroyed
		/// for every non-zero input, even when wrapping failed. Returns null for a zero handle or a
		/// failed wrap.
		/// </summary>
		private static Icon GetManagedIcon(IntPtr hicon)
		{
			Icon result = null;
			if (hicon != IntPtr.Zero)
			{
				Icon icon = null;
				try
				{
					icon = Icon.FromHandle(hicon);
				}
				catch
				{
				}
				if (icon != null)
				{
					result = (icon.Clone() as Icon);
					icon.Dispose();
				}
				DestroyIcon(hicon);
			}
			return result;
		}

		/// <summary>
		/// Every registry read is wrapped, so a missing or unreadable key just moves on to the next
		/// source. Any other exception ends in null with Success false.
		/// </summary>
		public static Icon GetIconByFileName(string path, ref bool Success)
		{
			try
			{
				RegistryKey registryKey = null;
				string regValue = "";
				string contentType = "";
				try
				{
					// The extension's key holds the ProgID as its default value, and may hold a
					// Content Type that is used later for the MIME lookup.
					registryKey = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(path));
					if (registryKey != null)
					{
						regValue = (string)registryKey.GetValue(null, "");
						string progId = regValue;
						contentType = (string)registryKey.GetValue("Content Type", "");
						registryKey.Close();
						if (progId != "")
						{
							try
							{
								registryKey = Registry.ClassesRoot.OpenSubKey(progId + "\\DefaultIcon");
								if (registryKey != null)
								{
									regValue = (string)registryKey.GetValue(null, "");
									registryKey.Close();
								}
							}
							catch
							{
								if (registryKey != null)
								{
									registryKey.Close();
								}
								regValue = "";
							}
							// When the ProgID has no DefaultIcon, its CLSID is read, and the icon
							// is looked up under CLSID\{that id}\DefaultIcon instead. regValue is
							// reused at each step, so it ends up holding whatever the last
							// successful read returned.
							if (regValue == "")
							{
								try
								{
									registryKey = Registry.ClassesRoot.OpenSubKey(progId + "\\CLSID");
									if (registryKey != null)
									{
										regValue = (string)registryKey.GetValue(null, "");
										registryKey.Close();
										try
										{
											registryKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + regValue + "\\DefaultIcon");
											if (registryKey != null)
											{
												regValue = (string)registryKey.GetValue(null, "");
												registryKey.Close();
											}
										}
										catch
										{
											if (registryKey != null)
											{
												registryKey.Close();
											}
											regValue = "";
										}
									}
								}
								catch
								{
									if (registryKey != null)
									{
										registryKey.Close();
									}
									regValue = "";
								}
							}
						}
					}
				}
				catch
				{
					if (registryKey != null)
					{
						registryKey.Close();
					}
					regValue = "";
				}
				if (regValue != null && regValue != "")
				{
					// Strips leading and trailing runs made of optional whitespace, a double quote
					// and optional apostrophes. The rest is then split at the last comma that is
					// followed by an integer, which may be negative. Example: "C:\dir\app.exe",1
					// loses its opening quote and matches with the file group C:\dir\app.exe" and
					// index 1. The file group is then trimmed again to drop the closing quote.
					regValue = Regex.Replace(regValue, "^(\\s*\"'*)*", "");
					regValue = Regex.Replace(regValue, "(\\s*\"'*)*$", "");
					Match match = Regex.Match(regValue, "^(.*)\\,(\\-?[0-9]+)$");
					if (match.Success)
					{
						string iconFile = match.Groups[1].ToString();
						iconFile = Regex.Replace(iconFile, "(\\s*\"'*)*$", "");
						int iconIndex = int.Parse(match.Groups[2].ToString().Trim());
						IntPtr sourceSmallHIcon = GetSourceSmallHIcon(iconFile, iconIndex);
						Icon managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
						sourceSmallHIcon = GetSourceLargeHIcon(iconFile, iconIndex);
						managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
					}
					else if (regValue.IndexOf("%") != 0)
					{
						// With no ",index" suffix, the whole value is used as the file with index
						// 0, unless the value starts with %.
						IntPtr sourceSmallHIcon = GetSourceSmallHIcon(regValue, 0);
						Icon managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
						sourceSmallHIcon = GetSourceLargeHIcon(regValue, 0);
						managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
					}
				}
				// Next tries icons stored in the file itself, at index 0.
				if (File.Exists(path))
				{
					IntPtr sourceSmallHIcon = GetSourceSmallHIcon(path, 0);
					Icon managedIcon = GetManagedIcon(sourceSmallHIcon);
					if (managedIcon != null)
					{
						Success = true;
						return managedIcon;
					}
					sourceSmallHIcon = GetSourceLargeHIcon(path, 0);
					managedIcon = GetManagedIcon(sourceSmallHIcon);
					if (managedIcon != null)
					{
						Success = true;
						return managedIcon;
					}
				}
				// The MIME database entry for the Content Type may name a CLSID and an Extension.
				// The CLSID's DefaultIcon replaces regValue, and the Extension is used for a
				// second lookup.
				string mimeExtension = "";
				if (contentType != "")
				{
					try
					{
						registryKey = Registry.ClassesRoot.OpenSubKey("MIME\\Database\\Content Type\\" + contentType);
						if (registryKey != null)
						{
							regValue = (string)registryKey.GetValue("CLSID", "");
							mimeExtension = (string)registryKey.GetValue("Extension", "");
							registryKey.Close();
							if (regValue != "")
							{
								try
								{
									registryKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + regValue + "\\DefaultIcon");
									if (registryKey != null)
									{
										regValue = (string)registryKey.GetValue(null, "");
										registryKey.Close();
									}
								}
								catch
								{
									if (registryKey != null)
									{
										registryKey.Close();
									}
								}
							}
						}
					}
					catch
					{
						if (registryKey != null)
						{
							registryKey.Close();
						}
					}
				}
				// Calls itself with the MIME type's extension as the path when that differs from
				// this file's extension, ignoring case, so the icon of that extension can be used.
				// A result is used only if it reports Success, so the inner call's generic
				// fallbacks never win here.
				if (mimeExtension != "" && mimeExtension.ToLower() != Path.GetExtension(path).ToLower())
				{
					bool success = false;
					Icon iconByFileName = IconExtractor.GetIconByFileName(mimeExtension, ref success);
					if (iconByFileName != null && success)
					{
						Success = true;
						return iconByFileName;
					}
				}
				// Tries regValue again with the same parsing as above; it may now hold the MIME
				// CLSID's DefaultIcon.
				if (regValue != null && regValue != "")
				{
					regValue = Regex.Replace(regValue, "^(\\s*\"'*)*", "");
					regValue = Regex.Replace(regValue, "(\\s*\"'*)*$", "");
					Match match2 = Regex.Match(regValue, "^(.*)\\,(\\-?[0-9]+)$");
					if (match2.Success)
					{
						string iconFile = match2.Groups[1].ToString();
						iconFile = Regex.Replace(iconFile, "(\\s*\"'*)*$", "");
						int iconIndex = int.Parse(match2.Groups[2].ToString().Trim());
						IntPtr sourceSmallHIcon = GetSourceSmallHIcon(iconFile, iconIndex);
						Icon managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
						sourceSmallHIcon = GetSourceLargeHIcon(iconFile, iconIndex);
						managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
					}
					else if (regValue.IndexOf("%") != 0)
					{
						IntPtr sourceSmallHIcon = GetSourceSmallHIcon(regValue, 0);
						Icon managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
						sourceSmallHIcon = GetSourceLargeHIcon(regValue, 0);
						managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = true;
							return managedIcon;
						}
					}
				}
				string extension;
				// Last resorts, all with Success false: fixed icon indices in SHELL32.dll under
				// the system root for .exe, .lnk and .ttf, and the running application's own icon
				// for .oscr and .pr. Other extensions go straight to the generic icon below.
				if ((extension = Path.GetExtension(path).ToLower()) != null)
				{
					Icon managedIcon;
					if (!(extension == ".exe"))
					{
						if (!(extension == ".lnk"))
						{
							if (!(extension == ".ttf"))
							{
								if (extension == ".oscr" || extension == ".pr")
								{
									IntPtr sourceSmallHIcon = GetSourceSmallHIcon(Application.ExecutablePath, 0);
									managedIcon = GetManagedIcon(sourceSmallHIcon);
									if (managedIcon != null)
									{
										Success = false;
										return managedIcon;
									}
									sourceSmallHIcon = GetSourceLargeHIcon(Application.ExecutablePath, 0);
									managedIcon = GetManagedIcon(sourceSmallHIcon);
									if (managedIcon != null)
									{
										Success = false;
										return managedIcon;
									}
								}
							}
							else
							{
								IntPtr sourceSmallHIcon = GetSourceSmallHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 74);
								managedIcon = GetManagedIcon(sourceSmallHIcon);
								if (managedIcon != null)
								{
									Success = false;
									return managedIcon;
								}
								sourceSmallHIcon = GetSourceLargeHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 74);
								managedIcon = GetManagedIcon(sourceSmallHIcon);
								if (managedIcon != null)
								{
									Success = false;
									return managedIcon;
								}
							}
						}
						else
						{
							IntPtr sourceSmallHIcon = GetSourceSmallHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 29);
							managedIcon = GetManagedIcon(sourceSmallHIcon);
							if (managedIcon != null)
							{
								Success = false;
								return managedIcon;
							}
							sourceSmallHIcon = GetSourceLargeHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 29);
							managedIcon = GetManagedIcon(sourceSmallHIcon);
							if (managedIcon != null)
							{
								Success = false;
								return managedIcon;
							}
						}
					}
					else
					{
						IntPtr sourceSmallHIcon = GetSourceSmallHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 2);
						managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = false;
							return managedIcon;
						}
						sourceSmallHIcon = GetSourceLargeHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 2);
						managedIcon = GetManagedIcon(sourceSmallHIcon);
						if (managedIcon != null)
						{
							Success = false;
							return managedIcon;
						}
					}
				}
				// Generic fallback for every remaining case: the icon at index 0 of SHELL32.dll.
				IntPtr sourceSmallHIcon2 = GetSourceSmallHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 0);
				Icon managedIcon2 = GetManagedIcon(sourceSmallHIcon2);
				if (managedIcon2 != null)
				{
					Success = false;
					return managedIcon2;
				}
				sourceSmallHIcon2 = GetSourceLargeHIcon(Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\SHELL32.dll"), 0);
				managedIcon2 = GetManagedIcon(sourceSmallHIcon2);
				if (managedIcon2 != null)
				{
					Success = false;
					return managedIcon2;
				}
			}
			catch
			{
			}
			// Reached when every source failed or an exception was caught.
			Success = false;
			return null;
		}
	}
}
