using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanvaria.AntiRobot.Core
{
    /// <summary>
    /// Идентификация звука
    /// </summary>
    public static class VoiceIdentification
    { 
        #region Работа с массивами

        /// <summary>
        /// Операции с массивами
        /// </summary>
        public static class ArrayMethods
        { 
            #region Операции с матрицами

            /// <summary>
            /// обрезает матрицу
            /// </summary>
            /// <param name="array">матрица</param>
            /// <param name="startindex">индекс строки с которой начинается область выреза</param>
            /// <param name="width">количество строк</param>
            /// <returns>вырезанную матрицу</returns>
            public static double[,] Crop(double[,] array, int startindex, int width)
            {
                // Dimension 0 is the frame index and dimension 1 is the band. Rows are contiguous
                // in memory, so whole frames are copied as one block. For example, with height 20,
                // startindex 3 and width 5, elements 60 to 159 are copied. Throws if the range
                // exceeds the source.
                int height = array.GetLength(1);
                double[,] result = new double[width, height];
                Array.Copy(array, startindex * height, result, 0, width * height);
                return result;
            }

            /// <summary>
            /// сцепляет две матрицы
            /// </summary>
            /// <param name="array1">первая матрица</param>
            /// <param name="array2">вторая матрица</param>
            /// <returns></returns>
            public static double[,] Concatenate(double[,] array1, double[,] array2)
            {
                // Both matrices must have the same dimension 1 size. Only array1's height is used,
                // so a different height in array2 misaligns the copy or makes it throw.
                int height = array1.GetLength(1);
                int width1 = array1.GetLength(0);
                int width2 = array2.GetLength(0);
                double[,] result = new double[width1 + width2, height];
                Array.Copy(array1, 0, result, 0, width1 * height);
                Array.Copy(array2, 0, result, width1 * height, width2 * height);
                return result;
            }
            #endregion

            #region Конвертация

            /// <summary>
            /// Получает матрицу из текстового файла
            /// </summary>
            /// <param name="filename">Имя файла</param>
            /// <returns>матрицу из текстового файла</returns>
            public static double[,] FromFile(string filename)
            {
                byte[] _buffer = null;
                using (FileStream stream = new FileStream(filename, FileMode.Open, System.IO.FileAccess.Read))
                {
                    _buffer = new byte[stream.Length];
                    stream.Read(_buffer, 0, _buffer.Length);
                }

                // The first two lines are skipped as a header. Each remaining line becomes one
                // index of dimension 1, and its columns become dimension 0. Trim drops trailing
                // newlines so that no empty last line is counted.
                string[] strdata = Encoding.ASCII.GetString(_buffer).Trim().Split('\n');
                int width = 0;
                int height = 1;
                // Both '.' and ',' are replaced with the current culture's decimal separator, so
                // the file parses the same way under any locale.
                string separator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                double[,] data = null;
                // height starts at 1 so that the loop body runs once. The first data line then
                // fixes the width and the real height, which ends the loop at the last line. Every
                // line must have at least as many fields as the first.
                for (int y = 2; y < height + 2; y++)
                {
                    string[] strnumbers = reg.Split(strdata[y].Trim());
                    if (data == null)
                    {
                        width = strnumbers.Length;
                        height = strdata.Length - 2;
                        data = new double[width, height];
                    }
                    for (int x = 0; x < width; x++)
                    {
                        data[x, y - 2] = double.Parse(strnumbers[x].Replace(".", separator).Replace(",", separator));
                    }
                }
                return data;
            }

            /// <summary>
            /// Fields are split where a tab is followed by one or more whitespace characters.
            /// </summary>
            private static System.Text.RegularExpressions.Regex reg = new Regex(@"\t\s+", RegexOptions.Compiled);
            
            /// <summary>
            /// Обрезает матрицу из текстового файла
            /// </summary>
            /// <param name="filename">Имя файла</param>
            /// <param name="startindex">индекс строки с которой начинается область выреза</param>
            /// <param name="width">количество строк</param>
            /// <returns>вырезанную матрицу</returns>
            public static double[,] FromFile(string filename, int startindex, int width)
            {
                double[,] result = Crop(FromFile(filename), startindex, width);
                return result;
            }
            

            public static double[,] FromArray(double[] array, int height)
            {
                return null;
            }

            public static double[] ToArray(double[,] array)
            {
                return null;
            }
            #endregion

            #region Получение данных

            /// <summary>
            /// Получить сумму элементов по строкам
            /// </summary>
            /// <param name="array">матрица</param>
            /// <returns>сумму элементов по строкам</returns>
            public static double[] GetColumnSum(double[,] array)
            {
                // Returns one total per dimension 0 index, summing over all of dimension 1.
                int width = array.GetLength(0);
                int height = array.GetLength(1);
                double[] result = new double[width];
                for (int x = 0; x < width; x++)
                {
                    double sum = 0;
                    for (int y = 0; y < height; y++)
                    {
                        sum += array[x, y];
                    }
                    result[x] = sum;
                }
                return result;
            }

            /// <summary>
            /// Получить сумму элементов
            /// </summary>
            /// <param name="array">матрица</param>
            /// <param name="startindex">строка с которой начинается область суммирования</param>
            /// <param name="width">размер области по горизонтали</param>
            /// <param name="height">размер области по вертикали</param>
            /// <returns>сумму элементов по области</returns>
            public static double GetArraySum(double[,] array, int startindex, int width, int height)
            {
                double sum = 0;
                // Sums the frames from startindex to startindex+width-1, taking the first height
                // bands of each.
                for (int x = startindex + width - 1; x >= startindex; x--)
                {
                    for (int y = 0; y < height; y++)
                    {
                        sum += array[x, y];
                    }
                }
                return sum;
            }
            #endregion

            #region Сортировки
            /// <summary>
            /// Сортировка массива
            /// </summary>
            /// <param name="array">Массив</param>
            public static void Sort(double[] array)
            {
                if (array.Length > 1)
                {
                    _Sort(array, 0, array.Length - 1);
                }
            }

            /// <summary>
            /// Сортировка массива
            /// </summary>
            /// <param name="keys">Ключи</param>
            /// <param name="items">Значения</param>
            public static void Sort(double[] keys, int[] items)
            {
                if (keys.Length > 1)
                {
                    _Sort(keys, items, 0, keys.Length - 1);
                }
            }

            /// <summary>
            /// Сортировка массива
            /// </summary>
            /// <param name="keys">Ключи</param>
            /// <param name="items">Значения</param>
            /// <param name="index">индекс начала сортировки</param>
            /// <param name="length">количество элементов для сортировки</param>
            public static void Sort(double[] keys, int[] items, int index, int length)
            {
                if (length > 1)
                {
                    _Sort(keys, items, index, index + length - 1);
                }
            }

            /// <summary>
            /// Обратная сортировка массива
            /// </summary>
            /// <param name="array">массив</param>
            public static void RSort(double[] array)
            {
                if (array.Length > 1)
                {
                    _RSort(array, 0, array.Length - 1);
                }
            }

            /// <summary>
            /// Обратная сортировка массива
            /// </summary>
            /// <param name="keys">ключи</param>
            /// <param name="items">значения</param>
            public static void RSort(double[] keys, int[] items)
            {
                if (keys.Length > 1)
                {
                    _RSort(keys, items, 0, keys.Length - 1);
                }
            }

            /// <summary>
            /// Обратная сортировка массива
            /// </summary>
            /// <param name="keys">ключи</param>
            /// <param name="items">значения</param>
            /// <param name="index">индекс начала сортировки</param>
            /// <param name="length">количество элементов для сортировки</param>
            public static void RSort(double[] keys, int[] items, int index, int length)
            {
                if (length > 1)
                {
                    _RSort(keys, items, index, index + length - 1);
                }
            }

            /// <summary>
            /// In-place quicksort in ascending order. A NaN pivot gets its own scan path because
            /// every comparison with NaN is false and would otherwise stall the index. The sort is
            /// not stable.
            /// </summary>
            private static void _Sort(double[] keys, int index1, int index2)
            {
                double tmp1, tmp2;
                int a, b;
                tmp1 = keys[(index1 + index2) >> 1];
                a = index1;
                b = index2;
                do
                {
                    if (double.IsNaN(tmp1))
                    {
                        while (!double.IsNaN(keys[b]))
                        {
                            b--;
                        }
                    }
                    else
                    {
                        while (keys[a] < tmp1 || double.IsNaN(keys[a]))
                        {
                            a++;
                        }
                        while (keys[b] > tmp1)
                        {
                            b--;
                        }
                    }
                    if (a <= b)
                    {
                        tmp2 = keys[a];
                        keys[a] = keys[b];
                        keys[b] = tmp2;
                        a++;
                        b--;
                    }
                } while (a < b);
                if (index1 < b)
                {
                    _Sort(keys, index1, b);
                }
                if (a < index2)
                {
                    _Sort(keys, a, index2);
                }
            }

            /// <summary>
            /// Same as the single-array version, but each swap of keys also swaps items, so items
            /// remain paired with their keys.
            /// </summary>
            private static void _Sort(double[] keys, int[] items, int index1, int index2)
            {
                double tmp1, tmp2;
                int tmp0;
                int a, b;
                tmp1 = keys[(index1 + index2) >> 1];
                a = index1;
                b = index2;
                do
                {
                    if (double.IsNaN(tmp1))
                    {
                        while (!double.IsNaN(keys[b]))
                        {
                            b--;
                        }
                    }
                    else
                    {
                        while (keys[a] < tmp1 || double.IsNaN(keys[a]))
                        {
                            a++;
                        }
                        while (keys[b] > tmp1)
                        {
                            b--;
                        }
                    }
                    if (a <= b)
                    {
                        tmp2 = keys[a];
                        keys[a] = keys[b];
                        keys[b] = tmp2;
                        tmp0 = items[a];
                        items[a] = items[b];
                        items[b] = tmp0;
                        a++;
                        b--;
                    }
                } while (a < b);
                if (index1 < b)
                {
                    _Sort(keys, items, index1, b);
                }
                if (a < index2)
                {
                    _Sort(keys, items, a, index2);
                }
            }

            /// <summary>
            /// Descending counterpart of _Sort: the comparisons are reversed and the NaN scan runs
            /// from the left.
            /// </summary>
            private static void _RSort(double[] keys, int index1, int index2)
            {
                double tmp1, tmp2;
                int a, b;
                tmp1 = keys[(index1 + index2) >> 1];
                a = index1;
                b = index2;
                do
                {
                    if (double.IsNaN(tmp1))
                    {
                        while (!double.IsNaN(keys[a]))
                        {
                            a++;
                        }
                    }
                    else
                    {
                        while (keys[a] > tmp1)
                        {
                            a++;
                        }
                        while (keys[b] < tmp1 || double.IsNaN(keys[b]))
                        {
                            b--;
                        }
                    }
                    if (a <= b)
                    {
                        tmp2 = keys[a];
                        keys[a] = keys[b];
                        keys[b] = tmp2;
                        a++;
                        b--;
                    }
                } while (a < b);
                if (index1 < b)
                {
                    _RSort(keys, index1, b);
                }
                if (a < index2)
                {
                    _RSort(keys, a, index2);
                }
            }
            private static void _RSort(double[] keys, int[] items, int index1, int index2)
            {
                double tmp1, tmp2;
                int tmp0;
                int a, b;
                tmp1 = keys[(index1 + index2) >> 1];
                a = index1;
                b = index2;
                do
                {
                    if (double.IsNaN(tmp1))
                    {
                        while (!double.IsNaN(keys[a]))
                        {
                            a++;
                        }
                    }
                    else
                    {
                        while (keys[a] > tmp1)
                        {
                            a++;
                        }
                        while (keys[b] < tmp1 || double.IsNaN(keys[b]))
                        {
                            b--;
                        }
                    }
                    if (a <= b)
                    {
                        tmp2 = keys[a];
                        keys[a] = keys[b];
                        keys[b] = tmp2;
                        tmp0 = items[a];
                        items[a] = items[b];
                        items[b] = tmp0;
                        a++;
                        b--;
                    }
                } while (a < b);
                if (index1 < b)
                {
                    _RSort(keys, items, index1, b);
                }
                if (a < index2)
                {
                    _RSort(keys, items, a, index2);
                }
            }
            #endregion
        }
        #endregion

        public static int _tmpIndex = -1;

        /// <summary>
        /// множитель
        /// </summary>
        public static double[] _tempCoef =
            {
                1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
                1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
            };

        /// <summary>
        /// This exponent makes LimToMes return exactly 50 when the root-mean-square residual ratio
        /// is 0.4, because 0.5 * (1 - cos(π/2 * (1 - cos(0.6π)))) raised to pow equals 0.5.
        /// </summary>
        private static double pow = Math.Log(0.5) / Math.Log(0.5 * (1 - Math.Cos(Math.PI / 2 * (1 - Math.Cos(Math.PI * 0.6)))));

        /// <summary>
        /// The number of leading frames used for the coarse first pass when the pattern is shorter
        /// than the source.
        /// </summary>
        private const int _ConstTryWidth = 10;
        #region Расчет

        /// <summary>
        /// Вычисление расхождения между примером и эталоном в процентах
        /// </summary>
        /// <param name="patternfilename">Имя файла-примера</param>
        /// <param name="sourcefilename">Имя файла-эталона</param>
        /// <param name="limit">Предел расхождения</param>
        /// <returns>Расхождение, процент</returns>
        public static double Measure(string patternfilename, string sourcefilename, double limit)
        {
            return Measure(ArrayMethods.FromFile(patternfilename), ArrayMethods.FromFile(sourcefilename), limit);
        }

        /// <summary>
        /// Вычисление расхождения между примером и эталоном в процентах
        /// </summary>
        /// <param name="pattern">Матрица-пример</param>
        /// <param name="source">Матрица-эталон</param>
        /// <param name="limit">Предел расхождения</param>
        /// <returns>Расхождение, процент</returns>
        public static double Measure(double[,] pattern, double[,] source, double limit)
        {
            double[] array = ArrayMethods.GetColumnSum(source);
            int patternwidth = pattern.GetLength(0);
            int patternheight = pattern.GetLength(1);
            int sourcewidth = source.GetLength(0);
            int sourceheight = source.GetLength(1);
            // When the pattern is at least as wide as the source, only one alignment exists: the
            // first sourcewidth frames of the pattern against the whole source.
            if (patternwidth >= sourcewidth)
            {
                int width = sourcewidth;
                // This is the reciprocal of the window's area. Multiplying the summed source
                // window by it gives the window average, so pattern and source averages use the
                // same scale.
                double patternAvg0 = 1.0 / (width * sourceheight);
                double patternAvg = ArrayMethods.GetArraySum(pattern, 0, width, sourceheight) * patternAvg0;
                double sourceAvg0 = 0.0;
                int q;
                for (q = 0; q < width; q++)
                {
                    sourceAvg0 += array[q];
                }

                double limit2 = MesToLim(limit, width, sourceheight, patternAvg);
                return Measure(pattern, source, patternAvg, sourceAvg0 * patternAvg0, 0, width, limit2, true);
            }
            else
            {
                int q;
                int tryWidth = Math.Min(_ConstTryWidth, patternwidth);

                // рассчитываем все варианты 
                int mcY = sourcewidth - patternwidth + 1;
                q = mcY;
                double patternAvg0 = 1.0 / (tryWidth * sourceheight);
                double patternAvg1 = ArrayMethods.GetArraySum(pattern, 0, tryWidth, sourceheight);
                double patternAvg = patternAvg1 * patternAvg0;
                double sourceAvg = 0;
                int dY;
                for (dY = 0; dY < tryWidth; dY++)
                {
                    sourceAvg += array[dY];
                }

                // A pattern of at most _ConstTryWidth frames is scored at every offset in full.
                if (patternwidth == tryWidth)
                {
                    double limit2 = MesToLim(limit, tryWidth, sourceheight, patternAvg);
                    double maxResult = Measure(pattern, source, patternAvg, sourceAvg * patternAvg0, 0, tryWidth, limit2, true);
                    int maxResultIndex = 0;
                    int offset = 1, leaving = 0, entering = tryWidth;
                    while (offset < mcY)
                    {
                        // The sliding-window sum adds the frame that enters the window and
                        // subtracts the one that leaves, so each step costs O(1) instead of a new
                        // sum.
                        sourceAvg += array[entering] - array[leaving];
                        double tmpResult = Measure(pattern, source, patternAvg, sourceAvg * patternAvg0, offset, tryWidth, limit2, true);
                        if (maxResult < tmpResult)
                        {
                            maxResult = tmpResult;
                            maxResultIndex = offset;
                        }
                        offset++; leaving++; entering++;
                    }
                    _tmpIndex = maxResultIndex;
                    return maxResult;
                }
                else
                {
                    double[] measures = new double[mcY];
                    int[] indexes = new int[mcY];
                    // The coarse pass scores only the first tryWidth frames, against a looser
                    // limit of 0.8 × limit, to rank the candidate offsets cheaply.
                    double avgLimit = MesToLim(limit * 0.8, tryWidth, sourceheight, patternAvg);
                    indexes[0] = 0;
                    measures[0] = Measure(pattern, source, patternAvg, sourceAvg * patternAvg0, 0, tryWidth, avgLimit, true);
                    int offset = 1, leaving = 0, entering = tryWidth;
                    while (offset < mcY)
                    {
                        sourceAvg += array[entering] - array[leaving];
                        indexes[offset] = offset;
                        measures[offset] = Measure(pattern, source, patternAvg, sourceAvg * patternAvg0, offset, tryWidth, avgLimit, true);
                        offset++; leaving++; entering++;
                    }
                    // Sorts in descending order so that the most promising offsets are refined
                    // first.
                    ArrayMethods.RSort(measures, indexes);

                    // Дорасчитываем остальные
                    patternAvg1 += ArrayMethods.GetArraySum(pattern, tryWidth, patternwidth - tryWidth, sourceheight);
                    // From here on the full pattern width is used. The sums are rebuilt to cover
                    // every pattern frame.
                    tryWidth = patternwidth;
                    patternAvg0 = 1.0 / (tryWidth * sourceheight);
                    patternAvg = patternAvg1 * patternAvg0;

                    avgLimit = MesToLim(limit, tryWidth, sourceheight, patternAvg);
                    double avgLimit2 = limit * 0.8;
                    int qw = 0;
                    double result;
                    double coarseResult;
                    do
                    {
                        int curIndex = indexes[qw];

                        coarseResult = measures[qw];
                        sourceAvg = 0;
                        // The window sum is computed fresh because the candidates are no longer in
                        // sequential offset order.
                        for (int index = tryWidth + curIndex - 1; index >= curIndex; index--)
                        {
                            sourceAvg += array[index];
                        }
                        result = Measure(pattern, source, patternAvg, sourceAvg * patternAvg0, curIndex, tryWidth, avgLimit, true);
                        measures[qw] = result;
                        qw++;
                    } while (result != 100 && qw < q && (qw < 5 || coarseResult > avgLimit2 || result > avgLimit2));
                    // Only the refined entries are re-sorted. Coarse scores at index qw and beyond
                    // are left out of the result.
                    ArrayMethods.RSort(measures, indexes, 0, qw);
                    _tmpIndex = indexes[0];
                    return measures[0];
                }
            }
        }

        /// <summary>
        /// Inverse of LimToMes: it converts a percentage into the squared-residual threshold. For
        /// example, 50% gives 0.4² = 0.16 × width × height × patternAvg.
        /// </summary>
        private static double MesToLim(double measure, int width, int height, double patternAvg)
        {
            double n = measure * 0.01;
            n = Math.Pow(n, 1 / pow);

            n = Math.Acos(1 - (2 * Math.Acos(1 - (2 * n)) / Math.PI)) / Math.PI;
            n = 1 - n;
            n = n * n * width * height * patternAvg;
            return n;
        }

        private static double LimToMes(double limit, int width, int height, double patternAvg)
        {
            double n = Math.Sqrt(limit / (width * height * patternAvg));
            // The clamp keeps the score at 0% when the residual meets or exceeds width × height ×
            // patternAvg, because the square root would otherwise push n below zero.
            n = Math.Max(0, 1 - n);
            n = 0.5 * (1 - Math.Cos(Math.PI / 2 * (1 - Math.Cos(Math.PI * n))));
            n = Math.Pow(n, pow);
            n *= 100;
            return n;
        }

        private static double Measure(double[,] pattern, double[,] source, double patternAvg, double sourceAvg, int startindex, int width, double limit, bool autobreak)
        {
            // рассчитать множитель
            int height = source.GetLength(1);
            // Scales the source window to the pattern's average level so that loudness differences
            // are not counted as mismatch. An all-zero source window makes this infinite or NaN.
            double coef = patternAvg / sourceAvg;

            // сложить квадраты разностей
            double values = 0.0;
            int maxx = width - 1;
            int i = 0;
            int x = startindex;
            while (i < width)
            {
                for (int y = 0; y < height; y++)
                {
                    double value = pattern[i, y] - coef * source[x, y];
                    values += value * value;
                }
                // Early exit: once the running residual passes the limit before the last frame,
                // the remaining frames are skipped and the partial sum is extrapolated. For
                // example, passing the limit after 3 of 10 frames multiplies it by 10/3. The score
                // is then an estimate.
                if (autobreak && values > limit && i < maxx)
                {
                    values *= width / ((double)i + 1);
                    break;
                }
                i++; x++;
            }

            // перевести квадратичную сумму в проценты
            return LimToMes(values, width, height, patternAvg);
        }
        #endregion
    }
}
