/*
 * Serializable pair of a numeric codec code and its name.
 */
using System;

namespace lanvaria.HAL
{
    [Serializable]
    public struct HALCodecInfo
    {
        public int code;
        public string name;
    }
}
