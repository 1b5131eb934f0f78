using lanvaria.Objects;
using System.Collections;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Параметр запроса: направление, варианты и подсказка
    /// </summary>
    public class ConnPar
    {
        /// <summary>
        /// Set only from an int cast in the constructors; the cast does not check that the value is
        /// a defined ESQLDirection member.
        /// </summary>
        private ESQLDirection m_SqlDir;

        public ESQLDirection SqlDir
        {
            get { return m_SqlDir; }
            set
            {
                m_SqlDir = value;
            }
        }

        /// <summary>
        /// Holds the selectable names in the order given to the constructor; the first one is what
        /// ToString and Caption show. The setter can replace the list with null, after which
        /// ToString throws.
        /// </summary>
        private ArrayList m_Variants = new ArrayList();                // Наименования выбираемых параметров
        public System.Collections.ArrayList Variants
        {
            get { return m_Variants; }
            set
            {
                m_Variants = value;
            }
        }

        private string m_Help;
        public string Help
        {
            get { return m_Help; }
            set
            {
                m_Help = value;
            }
        }


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dir">Direction - тип направления</param>
        /// <param name="var">Переменная запроса,которую можно изменить</param>
        public ConnPar(ESQLDirection dir, string var, string help)
        {
            // Each constructor adds exactly its arguments, so a null argument is stored as a null
            // entry and still counts toward Count.
            m_SqlDir = dir;
            m_Variants.Add(var);
            m_Help = help;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dir">Direction - тип направления</param>
        /// <param name="var1">Первая переменная запроса, которую можно изменить</param>
        /// <param name="var2">Вторая переменная запроса, которую можно изменить</param>
        public ConnPar(ESQLDirection dir, string var1, string var2, string help)
        {
            m_SqlDir = dir;
            m_Variants.Add(var1);
            m_Variants.Add(var2);
            m_Help = help;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dir">Direction - тип направления</param>
        /// <param name="var1">Первая переменная запроса, которую можно изменить</param>
        /// <param name="var2">Вторая переменная запроса, которую можно изменить</param>
        /// <param name="var3">Третья переменная запроса, которую можно изменить</param>
        public ConnPar(ESQLDirection dir, string var1, string var2, string var3, string help)
        {
            m_SqlDir = dir;
            m_Variants.Add(var1);
            m_Variants.Add(var2);
            m_Variants.Add(var3);
            m_Help = help;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dir">Direction - тип направления</param>
        /// <param name="var1">Первая переменная запроса, которую можно изменить</param>
        /// <param name="var2">Вторая переменная запроса, которую можно изменить</param>
        /// <param name="var3">Третья переменная запроса, которую можно изменить</param>
        /// <param name="var4">Четвертая переменная запроса, которую можно изменить</param>
        public ConnPar(ESQLDirection dir, string var1, string var2, string var3, string var4, string help)
        {
            m_SqlDir = dir;
            m_Variants.Add(var1);
            m_Variants.Add(var2);
            m_Variants.Add(var3);
            m_Variants.Add(var4);
            m_Help = help;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dir">Direction - тип направления</param>
        /// <param name="var1">Первая переменная запроса, которую можно изменить</param>
        /// <param name="var2">Вторая переменная запроса, которую можно изменить</param>
        /// <param name="var3">Третья переменная запроса, которую можно изменить</param>
        /// <param name="var4">Четвертая переменная запроса, которую можно изменить</param>
        /// <param name="var5">Пятая переменная запроса, которую можно изменить</param>
        public ConnPar(ESQLDirection dir, string var1, string var2, string var3, string var4, string var5, string help)
        {
            m_SqlDir = dir;
            m_Variants.Add(var1);
            m_Variants.Add(var2);
            m_Variants.Add(var3);
            m_Variants.Add(var4);
            m_Variants.Add(var5);
            m_Help = help;

        }

        /// <summary>
        /// Выводит текующее значение объекта
        /// </summary>
        /// <returns>возвращает текущее значение Variant[0]</returns>
        public override string ToString()
        {
            // The cast to string throws if the first entry was replaced by a non-string through
            // Variants; a null first entry returns null, not "".
            if (m_Variants.Count > 0) return (string)m_Variants[0];
            else return "";
        }

        /// <summary>
        /// Read-only in effect: the setter discards the value, so a bound editor can write to it
        /// without error while the text always follows the first variant.
        /// </summary>
        public string Caption
        {
            get
            {
                return this.ToString();
            }

            set
            {
            }
        }
    }
}
