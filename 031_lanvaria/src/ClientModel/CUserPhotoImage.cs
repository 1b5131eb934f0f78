using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A user's photo: the JPEG data, the file it came in (a new one is uploaded to the server's
	/// temporary folder first), and who set it.
	/// </summary>
	[Serializable]
	public class CUserPhotoImage
	{
		public Guid UserId;
		public byte[] Data;
		public CFileData ImageFileInfo = new CFileDataStore();
		public CGuidString ModifiedUser;
	}
}
