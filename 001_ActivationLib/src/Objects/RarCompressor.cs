/*
 * Extracts an archive into a folder by running the external WinRAR program without prompts or
 * message windows, waiting up to 60 seconds. Success means the process exited with code 0;
 * exceptions are logged and reported as false.
 */
using System;
using System.Diagnostics;

namespace lanvaria.Objects
{
	/// <summary>
	/// Класс для распаковки RAR-архивов. Требуется установленный WinRar
	/// </summary>
	public class RarCompressor
	{
		private RarCompressor(){}

		public static bool Extract(string filepath, string srcdir)
		{
			try
			{
				Process pr= new Process();

				pr.StartInfo.FileName = "WinRAR";
				pr.StartInfo.Arguments = "X -y -inul\t-ibck \"" + filepath + "\" \"" + srcdir + "\"";
				pr.StartInfo.Verb = "Open";

				bool res = pr.Start();
				if (!res)
				{
					return false;
				}
				if (pr.WaitForExit(60000))
					return pr.ExitCode == 0;
				else
					return false;
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write(e.ToString());
				return false;
			}
		}


	}
}
