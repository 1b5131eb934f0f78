using System;

namespace Lanvaria.WebServerLibrary.Objects
{
    /// <summary>
    /// Описание файла (в т.ч. для отправки на сервер)
    /// </summary>
    [Serializable]
    public class CFileData
    {
        private long m_Size; // размер в байтах

        public long Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        private DateTime m_LastWrite;

        public DateTime LastWrite
        {
            get { return m_LastWrite; }
            set { m_LastWrite = value; }
        }

        private byte[] m_Bytes; // для передачи образа файла

        public byte[] Bytes
        {
            get { return m_Bytes; }
            set { m_Bytes = value; }
        }

        private string m_Name = "";

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        private string m_Location = "";

        public string Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }
    }


    /// <summary>
    /// Описание файла на сервере (сохранённого временно)
    /// </summary>
    [Serializable]
    public class CFileDataStore : CFileData
    {
        /// <summary>
        /// Идентификатор сохранённого файла
        /// </summary>
        private string m_StoreId = "";

        public string StoreId
        {
            get { return m_StoreId; }
            set { m_StoreId = value; }
        }

        /// <summary>
        /// Момент сохранения файла (Environment.TickCount)
        /// </summary>
        private uint m_StoreTick;

        public uint StoreTick
        {
            get { return m_StoreTick; }
            set { m_StoreTick = value; }
        }

        /// <summary>
        /// Время хранения файла (в милисекундах)
        /// </summary>
        private uint m_StoreInterval;

        public uint StoreInterval
        {
            get { return m_StoreInterval; }
            set { m_StoreInterval = value; }
        }

        /// <summary>
        /// Флаг, удалять ли файл после скачивания
        /// </summary>
        private bool m_DeleteAfterDownload;

        public bool DeleteAfterDownload
        {
            get { return m_DeleteAfterDownload; }
            set { m_DeleteAfterDownload = value; }
        }

        /// <summary>
        /// Каталог, который нужно удалить после скачивания
        /// </summary>
        private string m_DirectoryForDelete = "";

        public string DirectoryForDelete
        {
            get { return m_DirectoryForDelete; }
            set { m_DirectoryForDelete = value; }
        }


        public CFileDataStore()
        {
            // Every new store entry gets a fresh Guid id, including entries built from a
            // CFileData.
            m_StoreId = Guid.NewGuid().ToString();

            // Environment.TickCount is a signed int that wraps. The cast keeps the bits, so an
            // unsigned difference of two such ticks still gives the elapsed milliseconds across
            // the wrap.
            m_StoreTick = (uint)Environment.TickCount;
            // 10 * 60000 = 600000 milliseconds.
            m_StoreInterval = 10 * (1000 * 60); // 10 минут

            // By default the stored file is deleted after the first download.
            m_DeleteAfterDownload = true;

            m_DirectoryForDelete = "";
        }

        /// <summary>
        /// Создать на базе базовой информации о файле
        /// </summary>
        public CFileDataStore(CFileData fd)
            : this()
        {
            // Copy Basic Properties
            LastWrite = fd.LastWrite;
            // Only LastWrite, Location, Name and Size are copied from fd, and fd must not be null.
            // Bytes stays null, and the id, tick, interval and delete flag come from the chained
            // constructor.
            Location = fd.Location;
            Name = fd.Name;
            Size = fd.Size;
        }
    }
}
