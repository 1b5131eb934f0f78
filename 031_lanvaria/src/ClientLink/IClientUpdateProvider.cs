using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// The server's live-update calls that the client's Updater makes: the list of update files,
	/// the version check, and the update archives whole or packet by packet.
	/// </summary>
	public interface IClientUpdateProvider
	{
		string[] GetLiveUpdateFilesInfo();
		string[] CheckVersions(string[] versions);
		int GetUpdaterVersion();
		long GetUpdateFileArchiveCab(string hostname, string[] paths, ref byte[] data, ref DateTime dt);
		long GetUpdateFileArchiveFC(string hostname, string[] paths, ref byte[] data, ref DateTime dt);
		long GetUpdateFileArchiveZip(string hostname, string[] paths, ref byte[] data, ref DateTime dt);
		long GetUpdateFileArchivePartialCab(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt);
		long GetUpdateFileArchivePartialFC(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt);
		long GetUpdateFileArchivePartialZip(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt);
		long GetUpdateFileArchivePartialZipNoDT(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data);
	}
}
