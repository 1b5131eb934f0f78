using System;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Класс для получения имен и кодов
    /// </summary>
    public class CKeyName : IComparable
    {
        private string m_Key = "";
        /// <summary>
        /// код
        /// </summary>
        public string Key
        {
            get { return m_Key; }
            set
            {
                m_Key = value;
            }
        }
        /// <summary>
        /// The field is public, so Name can change without the setter; sorting still reads whatever
        /// it holds.
        /// </summary>
        public string m_Name = "";
        /// <summary>
        /// Имя
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public CKeyName()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">код</param>
        /// <param name="name">имя</param>
        public CKeyName(string key, string name)
        {
            m_Key = key;
            m_Name = name;
        }

        /// <summary>
        /// Переопределение метода ToString
        /// </summary>
        /// <returns>Возвращает имя</returns>
        public override string ToString()
        {
            return m_Name;
        }

        /// <summary>
        /// Перегрузка этого метода для сортировки
        /// </summary>
        public int CompareTo(object obj)
        {
            // Sorts by name only; the key is ignored, so two items with equal names compare as 0
            // whatever their codes. Another CKeyName is compared through its ToString, which is
            // its name. A null obj, or a null m_Name, throws NullReferenceException.
            // string.CompareTo uses the current culture.
            return m_Name.CompareTo(obj.ToString());
        }
    }


}
