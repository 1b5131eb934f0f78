/*
 * Keeps CFileDataStore entries in one shared TemporarilyStorage, created with 60000 and a delete
 * callback. Callers register and delete entries only through the static methods. When the storage
 * removes an entry, OnDeleteItem deletes that entry's file and directory from disk, but only for
 * entries flagged DeleteAfterDownload.
 */
using System.IO;
using ActivationLib;
namespace ActivationLib.Objects {
    class FileStore:TemporarilyStorage{
        static FileStore m_Manager;
        private static StorageDeleteInvoker h_DeleteInvoker;
        private static void OnDeleteItem(IStorageItem item, bool bytimeout) {
            CFileDataStore dat = item as CFileDataStore;
            if (dat != null && dat.DeleteAfterDownload) {
                // Each deletion has its own empty catch, so a failed file delete still lets the
                // directory delete run.
                try {
                    if (dat.Location != "" && File.Exists(dat.Location)) {
                        File.Delete(dat.Location);
                    }
                }
                catch { }
                try {
                    if (dat.DirectoryForDelete != "") {
                        FileOperator.DirectoryDelete(dat.DirectoryForDelete);
                    }
                }
                catch { }
            }
        }
        private FileStore():base(60000,h_DeleteInvoker) {
        }
        public static void RegisterFile(CFileDataStore fd) {
            m_Manager.AddItem(fd);
        }
        public static void DeleteFile(string storeid) {
            m_Manager.DeleteItem(storeid);
        }
        public static void DeleteFile(CFileDataStore fd) {
            m_Manager.DeleteItem(fd);
        }
        /// <summary>
        /// The invoker must be assigned before the instance is built, because the private
        /// constructor passes h_DeleteInvoker to the base; reversing these lines would hand the
        /// base null.
        /// </summary>
        static FileStore() {
            h_DeleteInvoker = new StorageDeleteInvoker(OnDeleteItem);
            m_Manager = new FileStore();
        }
    }
}
