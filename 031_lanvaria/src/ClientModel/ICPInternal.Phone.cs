using System;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the phone panel (023): the files the other side sends into a call.</summary>
	public partial interface ICPInternal
	{
		#region files of a call (PhoneSubcontrols.FileList)
		void IncomingFiles_Delete(Guid idchain, string filename);
		void IncomingFiles_AbortDownload(Guid idchain, string filename);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region files of a call (PhoneSubcontrols.FileList)
		public void IncomingFiles_Delete(Guid idchain, string filename)
		{
			Exec("IncomingFiles_Delete", new object[] { idchain, filename });
		}

		public void IncomingFiles_AbortDownload(Guid idchain, string filename)
		{
			Exec("IncomingFiles_AbortDownload", new object[] { idchain, filename });
		}
		#endregion
	}
}
