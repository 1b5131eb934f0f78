using System;

namespace galriTra.Office.Monitoring.Sub
{
    /// <summary>
    /// Holds a pair of subscriber numbers and a level as plain fields, with no checks on their
    /// values.
    /// </summary>
    public class Link
    {
        public int N1, N2, Level;

        public Link(int n1, int n2, int L)
        {
            N1 = n1; N2 = n2; Level = L;
        }
    }

    /// <summary>
    /// Структура данных для промежуточного хранения линий при их подготовке к отображению
    /// </summary>
    public class CPreparedLink : IComparable
    {
        /// <summary>
        /// Номер верхней строки линий
        /// </summary>
        public static int TopRow = 0;

        /// <summary>
        /// Номер нижней строки линий
        /// </summary>
        public static int BottomRow = 0;

        /// <summary>
        /// Признак пунктирной линии
        /// </summary>
        public bool Dashed = false;

        /// <summary>
        /// Цвет линии
        /// </summary>
        public System.Drawing.Color ColorL;

        /// <summary>
        /// Номер в списке индексов первого абонента линии
        /// </summary>
        public int N1 = -1;

        /// <summary>
        /// Номер в списке индексов второго абонента линии
        /// </summary>
        public int N2 = -1;

        /// <summary>
        /// Наименьший номер абонента в линии
        /// </summary>
        public int Minimal = -1;

        /// <summary>
        /// Расстояние между абонентами линии
        /// </summary>
        public int Distance = 0;

        /// <summary>
        /// Признак того, что линия находится между уже позиционированными абонентами
        /// </summary>
        public bool HasInside = false;

        /// <summary>
        /// Абоненты, учавствующие в линии
        /// </summary>
        private int[] m_Indexes;

        /// <summary>
        /// Конструктор по-умолчанию
        /// </summary>
        public CPreparedLink()
        {
        }

        /// <summary>
        /// Индексы абонентов линии; при записи пересчитывает N1, N2, Minimal и Distance.
        /// </summary>
        public int[] Indexes
        {
            get { return m_Indexes; }
            set
            {
                m_Indexes = value;
                // With fewer than two indexes the array is still stored, but N1, N2 and Minimal
                // drop to -1 and Distance to 0, which marks the link as having no usable span.
                if (value.Length < 2)
                {
                    // сбой при записи данных
                    N1 = -1;
                    N2 = -1;
                    Minimal = -1;
                    Distance = 0;
                    return;
                }

                // With exactly two indexes, N1 and N2 keep their given order and only Distance is
                // made positive. For example, {7, 3} gives N1 7, N2 3, Minimal 3 and Distance 4.
                if (value.Length == 2)
                {
                    // только одна пара
                    N1 = value[0];
                    N2 = value[1];
                    Minimal = N1 < N2 ? N1 : N2;
                    Distance = N2 - N1;
                    // позитивное расстояние
                    if (Distance < 0) Distance = -Distance;
                    return;
                }

                // With three or more indexes, N1 and N2 become the lowest and highest index, so
                // the span covers every subscriber. For example, {5, 2, 9} gives N1 2, N2 9 and
                // Distance 7.
                int tMin = 100000;
                int tMax = -100000;

                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] > tMax) tMax = value[i];
                    if (value[i] < tMin) tMin = value[i];
                }

                N1 = tMin;
                N2 = tMax;
                Minimal = tMin;
                Distance = N2 - N1;
            }
        }

        /// <summary>
        /// Сравение двух линий по расстоянию между абонентами
        /// </summary>
        /// <param name="obj">Объект для сравнения</param>
        /// <returns>-1, 0 или 1</returns>
        public int CompareTo(Object obj)
        {
            // An object that is not a CPreparedLink compares as equal.
            if (obj is CPreparedLink == false) return 0;
            // A link without HasInside reports itself as greater than any link that has it.
            if (HasInside != ((CPreparedLink)obj).HasInside) return HasInside ? -1 : 1;

            CPreparedLink other = obj as CPreparedLink;

            // Otherwise links are ordered by shorter span first, and equal spans by the lower
            // starting index.
            int ret = Distance.CompareTo(other.Distance);
            if (ret != 0) return ret;

            return Minimal.CompareTo(other.Minimal);
        }
    }
}
