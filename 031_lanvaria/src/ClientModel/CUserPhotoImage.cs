using System;

namespace lanvaria.Objects
{
	/// <summary>A user's photo as the server keeps it: the picture file and its bytes.</summary>
	[Serializable]
	public class CUserPhotoImage
	{
		public CFileData ImageFileInfo;
		public byte[] Data;
	}
}
