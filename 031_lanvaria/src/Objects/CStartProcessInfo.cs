/*
 * Serializable description of a process launch: file path with a relative-path flag, arguments,
 * verb, window mode, which console streams to use with input text and an output slot, file data,
 * priority, and flags to check, wait and run asynchronously. Fields left unset keep the defaults
 * below.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;

namespace lanvaria.Objects
{
	#region CStartProcessInfo
	[Serializable]
	public class CStartProcessInfo
	{
		public enum EMode { ShellExecute, HideWindow, NormalWindow }
		public enum EConsoleIO { None, Input, Output, InputOutput }

		public EMode Mode = EMode.ShellExecute;

		public EConsoleIO ConsoleIO = EConsoleIO.None;

		public string ConsoleInput = null;

		public CFileDataStore[] FilesData = null;

		public string ConsoleOutput = null;

		public object Tag = null;

		public Guid m_Id = Guid.Empty;

		public string FilePath = "";

		public string Arguments = "";

		public string Verb = "";

		public bool IsRelativePath = true;

		public bool CheckExec = true;

		public bool WaitExec = true;

		public ProcessPriorityClass ProcessPriority = ProcessPriorityClass.Normal;

		public bool Asynchronously = true;
	}
	#endregion
}
