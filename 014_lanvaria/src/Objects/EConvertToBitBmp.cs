/*
 * Four conversion modes, from ContrastValue = 0 to Random = 3.
 */
using System;

namespace lanvaria.Objects
{
    public enum EConvertToBitBmp
    {
        ContrastValue,
        PercentValue,
        FillValue,
        Random,
    }
}
