namespace Lanvaria.AntiRobot.Core
{
    /// <summary>
    /// Вырезание участка со звуком
    /// </summary>
    public static class VoiceCropper
    {
        /// <summary>
        /// Вырезает кусок тишины в начале и конце
        /// </summary>
        /// <param name="array">Матрица</param>
        public static void CutSilence(ref double[,] array)
        {
            int width = array.GetLength(0);
            int height = array.GetLength(1);
            int begin = 0;
            int end = 0;
            for (begin = 0; begin < width; begin++)
            {
                if (!IsSilenceFrame(array, begin))
                {
                    break;
                }
            }
            // Stopping at begin keeps end from crossing begin. If every frame is silent, begin
            // ends at width.
            for (end = width - 1; end > begin; end--)
            {
                if (!IsSilenceFrame(array, end))
                {
                    break;
                }
            }
            int DistansesToSave = 1;
            begin += DistansesToSave;
            end -= (DistansesToSave - 1);
            
            // When the span is empty or every frame is silent, this makes width 0 and returns an
            // empty array with the same height.
            if (end < begin)
            {
                end = begin;
            }            
            
            width = end - begin;
            double[,] result = new double[width, height];

            int x = 0, y = 0;
            
            try
            {
                if (width > 0)
                {
                    for (x = begin; x < end; x++)
                    {
                        for (y = 0; y < height; y++)
                        {
                            result[x - begin, y] = array[x, y];
                        }
                    }
                }
            }
            catch 
            { }
            
            array = result;
        }

        private static double GetAverage(double[,] array, int index)
        {
            double avg = 0;
            int height = array.GetLength(1);
            for (int y = 0; y < height; y++)
            {
                avg += array[index, y];
            }
            avg /= height;
            return avg;
        }

        private static double GetMax(double[,] array, int index)
        {
            // The maximum starts at 0, so a frame whose values are all negative reports 0.
            double maxval = 0;
            int height = array.GetLength(1);
            for (int y = 0; y < height; y++)
            {
                double tempval = array[index, y];
                if (tempval > maxval)
                {
                    maxval = tempval;
                }
            }
            return maxval;
        }

        /// <summary>
        /// A frame counts as silence when its mean is below 20 and its peak is below 24. If height
        /// is 0, the mean is NaN and the frame never counts as silence.
        /// </summary>
        private static bool IsSilenceFrame(double[,] array, int index)
        {
            double avg = GetAverage(array, index);
            double maxval = GetMax(array, index);
            return (avg < 20) && (maxval < 24);
        }
    }
}
