/*
 * Keeps one shared store of file records and, when the store deletes a record marked for deletion
 * after download, also removes that record's file and folder from disk. The static methods only
 * forward to that single instance.
 */
using System;
using System.IO;

using lanvaria.Objects;

namespace lanvaria.Objects
{
	public class FileStore : TemporarilyStorage
	{
		private static FileStore m_Manager = null;
		private static StorageDeleteInvoker h_DeleteInvoker = null;


		static FileStore()
		{
			// The handler must exist before the instance is built, because the private constructor
			// hands it to the base class.
			h_DeleteInvoker = new StorageDeleteInvoker(OnDeleteItem);

			m_Manager = new FileStore();
		}


		private static void OnDeleteItem(IStorageItem item, bool bytimeout)
		{
			CFileDataStore f = item as CFileDataStore;
			if ( f == null )
			{
				return;
			}
			if ( !f.DeleteAfterDownload)
			{
				return;
			}

			try
			{
				if ( f.Location != "" && File.Exists(f.Location))
				{
					File.Delete(f.Location);
				}
			}
			catch(Exception ex)
			{
				ex.ToString();
			}

			// Each removal has its own try block, so the folder is still removed when deleting the
			// file throws.
			try
			{
				if ( f.DirectoryForDelete != "")
				{
					FileOperator.DirectoryDelete(f.DirectoryForDelete);
				}
			}
			catch(Exception ex)
			{
				ex.ToString();
			}

		}

		private FileStore():base(60*1000, h_DeleteInvoker)
		{
		}

		public static void RegisterFile(CFileDataStore fd)
		{
			m_Manager.AddItem(fd);
		}

		public static void DeleteFile(string storeid)
		{
			m_Manager.DeleteItem(storeid);
		}

		public static void DeleteFile(CFileDataStore fd)
		{
			m_Manager.DeleteItem(fd);
		}
	}
}
