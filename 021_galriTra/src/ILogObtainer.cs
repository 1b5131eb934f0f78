using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// Gives out a log file of this program on the server's request (the client's LoginForm).
	/// </summary>
	public interface ILogObtainer
	{
		/// <summary>
		/// Reads the log file filepath (the part from date, between tstart and tstop when they are
		/// set) into byteArray; returns its size.
		/// </summary>
		long Log_Obtain(string filepath, DateTime date, DateTime tstart, DateTime tstop, out String filename, out DateTime lastwritetime, out byte[] byteArray);
	}
}
