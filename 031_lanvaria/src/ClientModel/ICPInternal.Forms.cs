using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the client forms (043): the forms' records, their files, users and groups.</summary>
	public partial interface ICPInternal
	{
		void Admin_ClientForms_GetAll(out ArrayList forms);
		void Admin_ClientForms_Save(CClientForm form);
		void Admin_Forms_Delete(Guid id);
		void Admin_UserGroup_GetAll(ref CUserCollection users, ref CGroupCollection groups);
		long GetFileFromRelativePath(string path, out DateTime lastwrite, out byte[] data);
		void PutFileToRelativePath(string path, DateTime lastwrite, byte[] data);
		void FileRelativeDelete(string path);
		/// <summary>A web form card's data (DataWebForm) by its id, or its page's MHT archive (last write, size, bytes) by the archive's id.</summary>
		object Card_Client_GetFormMetadata(Guid id);
	}

	public partial class SCProvider_B
	{
		public void Admin_ClientForms_GetAll(out ArrayList forms)
		{
			object[] args = new object[] { null };
			Exec("Admin_ClientForms_GetAll", args);
			forms = (ArrayList)args[0];
		}

		public void Admin_ClientForms_Save(CClientForm form)
		{
			Exec("Admin_ClientForms_Save", new object[] { form });
		}

		public void Admin_Forms_Delete(Guid id)
		{
			Exec("Admin_Forms_Delete", new object[] { id });
		}

		public void Admin_UserGroup_GetAll(ref CUserCollection users, ref CGroupCollection groups)
		{
			object[] args = new object[] { users, groups };
			Exec("Admin_UserGroup_GetAll", args);
			users = (CUserCollection)args[0];
			groups = (CGroupCollection)args[1];
		}

		public long GetFileFromRelativePath(string path, out DateTime lastwrite, out byte[] data)
		{
			object[] args = new object[] { path, DateTime.MinValue, null };
			long res = (long)Exec("GetFileFromRelativePath", args);
			lastwrite = (DateTime)args[1];
			data = (byte[])args[2];
			return res;
		}

		public void PutFileToRelativePath(string path, DateTime lastwrite, byte[] data)
		{
			Exec("PutFileToRelativePath", new object[] { path, lastwrite, data });
		}

		public void FileRelativeDelete(string path)
		{
			Exec("FileRelativeDelete", new object[] { path });
		}
	
		public object Card_Client_GetFormMetadata(Guid id)
		{
			return Exec("Card_Client_GetFormMetadata", new object[] { id });
		}
	}
}
