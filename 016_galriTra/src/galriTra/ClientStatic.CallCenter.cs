using System;
using System.Drawing;
using System.IO;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>The call centre's members of the client's static hub.</summary>
	public static partial class ClientStatic
	{
		private static galriTra.Controls.LoadingForm sm_LF;

		/// <summary>The wait form screens show over themselves while they load.</summary>
		public static galriTra.Controls.LoadingForm LF
		{
			get
			{
				if (sm_LF == null || sm_LF.IsDisposed) sm_LF = new galriTra.Controls.LoadingForm();
				return sm_LF;
			}
		}

		public static readonly StringFormat SF_CenterCenter = SF(StringAlignment.Center, StringAlignment.Center, false);

		/// <summary>Calls a user (the address is "U" and the user's id) through the phone.</summary>
		public static bool Call(Guid iduser, string number, EOutcomingDirection direction)
		{
			return PhoneActionBase.Call(number, direction);
		}

		/// <summary>The logged-in user's state in the call centre, as the server has it.</summary>
		public static EUserState CurrentUserState
		{
			get { return CP.CallCenter_GetUserState(User.ID); }
		}

		/// <summary>Writes a file got from the server (its bytes and time) to the path.</summary>
		public static void PutFileToPath(string path, CFileData file)
		{
			PutFileToPath(path, file.LastWrite, file.Bytes);
		}

		/// <summary>A file of this computer as it is sent to the server.</summary>
		public static CFileData GetFileFromPath(string path)
		{
			CFileData fd = new CFileData();
			fd.Name = Path.GetFileName(path);
			fd.Location = path;
			fd.Bytes = File.ReadAllBytes(path);
			fd.Size = fd.Bytes.Length;
			fd.LastWrite = File.GetLastWriteTime(path);
			return fd;
		}
	}
}
